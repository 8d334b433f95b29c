/*
 * Helpers for dialog windows. Activate gets the top-level form's window handle by briefly taking
 * mouse capture and reading it back, then brings that window to the foreground. SetCaption and
 * ResetCaption move the parent's title onto the dialog and back, blanking whichever form gave it
 * up.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ZalbeRio.GoPPC.Controls
{
	public class Dialogs
	{
		#region Win32
		[DllImport("coredll.dll", EntryPoint="GetCapture")]
		public static extern IntPtr GetCapture();

		[DllImport("coredll.dll", EntryPoint="SetForegroundWindow")]
		public static extern bool SetForegroundWindow(IntPtr hwnd);
		#endregion

		private Dialogs()
		{
		}

		public static void Activate(Control parent)
		{
			Form topLevel = (Form)parent.TopLevelControl;

			// hack to get around lack of access to Form.m_hWNd

			topLevel.Capture = true;
			// Capture must still be held here, or GetCapture would not return this form's handle.
			IntPtr hWnd = GetCapture();
			topLevel.Capture = false;

			Dialogs.SetForegroundWindow(hWnd);
		}


		public static void SetCaption(Form dialog, Form parent)
		{
			string cap = parent.Text;
			dialog.Text = cap;
			parent.Text ="";
		}
		public static void ResetCaption(Form dialog, Form parent)
		{
			string cap = dialog.Text;
			parent.Text = cap;
			dialog.Text ="";
		}
	}
}

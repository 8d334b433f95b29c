// Stand-in for Clipboard of the library OpenNETCF.Windows.Forms.
using System;

namespace OpenNETCF.Windows.Forms
{
	/// <summary>
	/// Stand-in for OpenNETCF's Clipboard: hands on to the Windows Forms clipboard.
	/// </summary>
	public class Clipboard
	{
		#region Class Methods
		public static string GetText()
		{
			return System.Windows.Forms.Clipboard.GetText();
		}

		public static bool ContainsText()
		{
			return System.Windows.Forms.Clipboard.ContainsText();
		}
		#endregion
	}
}

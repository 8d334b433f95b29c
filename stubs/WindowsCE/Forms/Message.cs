// Stand-in for Message of the device assembly Microsoft.WindowsCE.Forms (see the struct comment).
using System;

namespace Microsoft.WindowsCE.Forms
{
	/// <summary>
	/// Stand-in for the device's window message, as message filters receive it: the message
	/// number and its WParam.
	/// </summary>
	public struct Message
	{
		#region Properties
		public int Msg
		{
			get { return msg; }
			set { msg = value; }
		}

		public IntPtr WParam
		{
			get { return wParam; }
			set { wParam = value; }
		}
		#endregion

		#region Class Level Variables
		private int msg;
		private IntPtr wParam;
		#endregion
	}
}

// Stand-in for Notification of the device assembly Microsoft.WindowsCE.Forms (see the class comment).
using System;
using System.ComponentModel;

namespace Microsoft.WindowsCE.Forms
{
	/// <summary>
	/// Stand-in for the device's shell notification bubble. A plain component: it keeps its
	/// caption, text, duration and visibility, and this machine's desktop shows no bubble.
	/// </summary>
	public class Notification : Component
	{
		#region Properties
		public string Caption
		{
			get { return caption; }
			set { caption = value; }
		}

		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		/// <summary>
		/// Seconds the bubble stays up once shown.
		/// </summary>
		public int InitialDuration
		{
			get { return initialDuration; }
			set { initialDuration = value; }
		}

		public bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}
		#endregion

		#region Class Level Variables
		private string caption = String.Empty;
		private string text = String.Empty;
		private int initialDuration = 0;
		private bool visible = false;
		#endregion
	}
}

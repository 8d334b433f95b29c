// Stand-in for InputPanel of the device assembly Microsoft.WindowsCE.Forms (see the class comment).
using System;
using System.ComponentModel;

namespace Microsoft.WindowsCE.Forms
{
	/// <summary>
	/// Stand-in for the device's soft input panel (the on-screen keyboard). This machine has a
	/// keyboard of its own, so it is a plain component that keeps its Enabled state and raises
	/// EnabledChanged when the state changes.
	/// </summary>
	public class InputPanel : Component
	{
		#region Events
		public event EventHandler EnabledChanged;
		#endregion

		#region Properties
		public bool Enabled
		{
			get { return enabled; }
			set
			{
				if (enabled == value)
				{
					return;
				}
				enabled = value;
				if (EnabledChanged != null)
				{
					EnabledChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion

		#region Class Level Variables
		private bool enabled = false;
		#endregion
	}
}

// Stand-in for SystemState of the device assembly Microsoft.WindowsMobile.Status (see the class comment).
using System;

namespace Microsoft.WindowsMobile.Status
{
	/// <summary>
	/// Stand-in for the device's system state store. This machine has no phone radio and no
	/// cradle, so the radio is neither present nor switched off, and no cradle is present.
	/// </summary>
	public class SystemState
	{
		#region Properties
		public static bool PhoneRadioPresent
		{
			get { return false; }
		}

		public static bool PhoneRadioOff
		{
			get { return false; }
		}

		public static bool CradlePresent
		{
			get { return false; }
		}
		#endregion
	}
}

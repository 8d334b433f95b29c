using System;

namespace ZalbeRio.GoPPC.Controls
{
	/// <summary>
	/// Tells whether the device has a hardware keyboard; the forms show the soft input panel only
	/// when it has none.
	/// </summary>
	public class Keyboard
	{
		public enum CheckMethod
		{
			kRegistry
		}

		/// <summary>
		/// The program runs on a desktop here, and a desktop always has a hardware keyboard.
		/// </summary>
		public static bool IsKeyboard(CheckMethod method)
		{
			return true;
		}
	}
}

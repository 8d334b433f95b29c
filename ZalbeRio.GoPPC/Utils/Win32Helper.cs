using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ZalbeRio.GoPPC.Utils
{
	/// <summary>
	/// The device's GradientFill and the structures it takes, laid out as the native TRIVERTEX and
	/// GRADIENT_RECT.
	/// </summary>
	public sealed class Win32Helper
	{
		public struct TRIVERTEX
		{
			public int x;
			public int y;
			// Each channel is a 16-bit value whose high byte holds the 8-bit colour.
			public ushort Red;
			public ushort Green;
			public ushort Blue;
			public ushort Alpha;

			public TRIVERTEX(int x, int y, Color color)
			{
				this.x = x;
				this.y = y;
				Red = (ushort)(color.R << 8);
				Green = (ushort)(color.G << 8);
				Blue = (ushort)(color.B << 8);
				Alpha = (ushort)(color.A << 8);
			}
		}

		/// <summary>  Indexes of the upper-left and lower-right vertices. </summary>
		public struct GRADIENT_RECT
		{
			public uint UpperLeft;
			public uint LowerRight;

			public GRADIENT_RECT(uint upperLeft, uint lowerRight)
			{
				UpperLeft = upperLeft;
				LowerRight = lowerRight;
			}
		}

		/// <summary>  Mode 0 fills left to right and 1 top to bottom. </summary>
		[DllImport("coredll.dll")]
		public static extern bool GradientFill(IntPtr hdc, TRIVERTEX[] pVertex, uint dwNumVertex, GRADIENT_RECT[] pMesh, uint dwNumMesh, uint dwMode);

		private Win32Helper()
		{
		}
	}
}

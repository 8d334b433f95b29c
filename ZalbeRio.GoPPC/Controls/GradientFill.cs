/*
 * Paints a two-color gradient over a rectangle through Win32Helper.GradientFill on the Graphics
 * object's device context, releasing that context afterward and returning the call's success flag.
 */
using System;
using System.Drawing;

using ZalbeRio.GoPPC.Utils;

namespace ZalbeRio.GoPPC.Controls
{
	/// <summary>
	/// Fills a rectangle with a two-color gradient.
	/// </summary>
	public sealed class GradientFill
	{
		public enum FillDirection { LeftToRight, TopToBottom }; 
		public static bool Fill(Graphics gr, Rectangle rc,
			Color startColor, Color endColor,
			FillDirection fillDir)
		{
			// The top-left vertex gets the start color and the bottom-right vertex the end color;
			// GRADIENT_RECT(0, 1) joins the two by index.
			Win32Helper.TRIVERTEX[] tvertex = new Win32Helper.TRIVERTEX[]
			{
				new Win32Helper.TRIVERTEX (rc.X, rc.Y, startColor),
				new Win32Helper.TRIVERTEX (rc.Right, rc.Bottom, endColor)
			};
 
			Win32Helper.GRADIENT_RECT[] grect = new Win32Helper.GRADIENT_RECT[]
				{ new Win32Helper.GRADIENT_RECT (0, 1) };
 
			IntPtr hDC = gr.GetHdc();
			bool ret = Win32Helper.GradientFill (hDC,
				tvertex, (uint) tvertex.Length, grect,
				(uint) grect.Length, (uint) fillDir);
 
			gr.ReleaseHdc (hDC);
			return ret;
		}
	}
} // ZalbeRio.GoPPC.Controls

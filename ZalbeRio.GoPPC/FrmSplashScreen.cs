/*
 * Shows a borderless, maximized splash form that centers an embedded splash image on the screen,
 * paints a status line near the image's bottom edge and slides a frame-strip animation across it.
 * SplashForm_Load records the orientation, builds the layout with SetRegions, paints everything
 * once and then starts a System.Threading.Timer whose callback advances the animation. OnPaint
 * repaints the whole form, and Resize rebuilds the layout only when the orientation flips.
 * SetRegions and Draw share the layout rectangles and the clipped Graphics g, and both hold
 * lock(this) while using them. KillMe stops the timer and closes the form.
 */
using System;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;

namespace ZalbeRio.GoPPC
{
	public class FrmSplashScreen : System.Windows.Forms.Form
	{
		/// <summary>
		/// The animation bitmap is one horizontal strip of this many equal-width frames, so each
		/// frame is bmpAnim.Width / 8 pixels wide and curAnimCell cycles from 0 to 7.
		/// </summary>
		private const int  kNumAnimationCells = 8 ;


		private string _statusString = "Fetching NewsGator feed list...";

		public string StatusString
		{
			get {return _statusString;}
			set 
			{
				// Setting the status only raises this flag. The new text appears on the next timer
				// tick or full repaint, not at once.
				newStatusString = true;
				_statusString = value;
			}
		}



		/// <summary>
		/// SetRegions measures the status band's height with this font, and full repaints draw with
		/// it. The timer path draws with a separate Arial font of the same size.
		/// </summary>
		private Font statusStringFont = new Font("Tahoma", 8.0F, FontStyle.Bold);


		private ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation currentOrientation;

		/// <summary>
		/// Screen rectangle of the current animation frame. It moves right 5 px per tick and starts
		/// again at the left edge.
		/// </summary>
		private Rectangle animPos = new Rectangle(0,0,0,0);
		private Rectangle statusStringPos = new Rectangle(0,0,0,0);
		private Rectangle splashRegion = new Rectangle(0,0,0,0);
		/// <summary>
		/// Draw and SetRegions always set this to the whole splash bitmap, and splashRegion is
		/// where that bitmap lands on the screen.
		/// </summary>
		private Rectangle splashSrc = new Rectangle(0,0,0,0);
		private ImageAttributes attr = new ImageAttributes();
		/// <summary>
		/// The part of the splash bitmap that lies under the animation frame. It is copied back
		/// each tick to erase the previous frame.
		/// </summary>
		private Rectangle redrawSrc = new Rectangle(0,0,0,0);

		private Bitmap bmpSplash;
		private Bitmap bmpAnim;

		/// <summary>
		/// Created by SetRegions and clipped to splashRegion. Draw returns at once while this is
		/// null, so it does nothing before the layout exists.
		/// </summary>
		private Graphics g;
		private bool newStatusString;

		/// <summary>
		/// Its callback runs on a thread-pool thread, not the UI thread. The lock in Draw and
		/// SetRegions keeps a tick from overlapping a layout change.
		/// </summary>
		System.Threading.Timer splashTimer;
		private int curAnimCell;

		private int numUpdates=0;
		private int timerInterval_ms;

		/// <summary>
		/// The same interval is both the timer's first delay and its period. A 240- or
		/// 320-pixel-high screen gets the 240 image, and any other height gets the 480 image.
		/// </summary>
		public FrmSplashScreen(int timerInterval)
		{
			InitializeComponent();
			timerInterval_ms = timerInterval;
			Assembly assembly = Assembly.GetExecutingAssembly();


			// UCK!!! FOR DIFFERENT SCREEN RESOLUTIONS

			if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height == 240 ||System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height == 320)
			{
				bmpSplash = new System.Drawing.Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ZalbeRio.GoPPC.Images.splash-240x240.png"));
			}
			else 
			{
				bmpSplash = new System.Drawing.Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ZalbeRio.GoPPC.Images.splash-480x480.png"));
			}

			bmpAnim = new System.Drawing.Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ZalbeRio.GoPPC.Images.animation.bmp"));
		}
		

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}




		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.ClientSize = new System.Drawing.Size(240, 294);

			this.Resize += new System.EventHandler(this.FrmSplashScreen_Resize);
			this.Load += new System.EventHandler(this.SplashForm_Load);
		}
		#endregion



		/// <summary>
		/// Returns ticks × interval. For example, 12 ticks at 250 ms gives 3000 ms. This is an
		/// estimate from the tick count, not a measured clock.
		/// </summary>
		public int GetUpMilliseconds()
		{
			return numUpdates * timerInterval_ms;
		}

		private void SplashForm_Load(object sender, System.EventArgs e)
		{
			// save current screen orientation

			if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width > System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height) 
			{
				currentOrientation = ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation.Landscape;
			}
			else 
			{
				currentOrientation = ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation.Portrait;
			}


			this.Text = "";

			this.MaximizeBox = false;
			this.MinimizeBox= false;
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;

			this.WindowState = FormWindowState.Maximized;

			this.Menu = null;  // get rid of menu bars


			// SetRegions must run before the first Draw, because it creates g and Draw returns
			// early while g is null. The timer starts only after this, so every tick finds a
			// layout.
			SetRegions();

			
			Draw(true, false);

		
			TimerCallback timerCallback = new TimerCallback(this.Draw);
			splashTimer = new System.Threading.Timer(timerCallback, null, timerInterval_ms, timerInterval_ms);
		}



		/// <summary>
		/// Every paint request redraws the full form and ignores the clip rectangle in e.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Draw(true, false);
		}


		/// <summary>
		/// Left empty so the background is not erased. Draw fills the screen white itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}


		/// <summary>
		/// Has an EventHandler signature so it can be wired to an event. It needs the timer that
		/// Load creates, so it can only be called after Load has run.
		/// </summary>
		public void KillMe(object o, EventArgs e)
		{

			splashTimer.Dispose();
			this.Close();		
		}


		/// <summary>
		/// The timer's callback. It counts the tick for GetUpMilliseconds and draws an
		/// animation-only update; state is always null.
		/// </summary>
		protected void Draw(Object state)
		{
			numUpdates++;

			Draw(false, true);
		}


		/// <summary>
		/// bFullImage repaints the white background, the splash image and the status line.
		/// bUpdateAnim erases the old frame by copying splash pixels back, moves the frame and
		/// draws the next cell.
		/// </summary>
		protected void Draw(bool bFullImage, bool bUpdateAnim)
		{
			if (g == null) 
			{
				return;
			}

			lock (this)
			{
				if (bFullImage)  // splash image + animation + text
				{
					Rectangle screenRect = new Rectangle(0,0,System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height);
					// A separate, unclipped Graphics is used here because g is clipped to
					// splashRegion. Only g0 can paint white over the whole screen around the
					// image.
					Graphics g0 = this.CreateGraphics();

					g0.Clip = new Region(screenRect);

					SolidBrush white = new SolidBrush(Color.White);
					g0.FillRectangle(white, screenRect);
					white.Dispose();
					g0.Dispose();

					// When the screen is smaller than the bitmap, splashRegion is only
					// screen-sized and the image is scaled down into it.
					g.DrawImage(bmpSplash, splashRegion, splashSrc, System.Drawing.GraphicsUnit.Pixel);


					// A full repaint already draws the current status, so any pending update is
					// cleared.
					newStatusString = false;
					g.FillRectangle(new SolidBrush(Color.LightBlue), statusStringPos);
					g.DrawString(_statusString, statusStringFont, new SolidBrush(Color.DarkBlue), statusStringPos);


				}
				else if (bUpdateAnim)  // animation only
				{
					
					// Converts the frame's screen position to splash-bitmap coordinates. For
					// example, splashRegion.X = 120 and animPos.X = 150 gives source X = 30. While
					// the frame is still left of the image the value is negative, and g's clip
					// keeps output inside splashRegion.
					redrawSrc.X = animPos.X - splashRegion.X;
					redrawSrc.Y = animPos.Y - splashRegion.Y;

					g.DrawImage(bmpSplash, animPos, redrawSrc, System.Drawing.GraphicsUnit.Pixel);

				}

				if (bUpdateAnim)
				{
					curAnimCell ++;

					// Wraps from the last cell back to cell 0.
					if (curAnimCell >= kNumAnimationCells)
					{
						curAnimCell = 0;
					}

					animPos.X+=5;
					
					// Once the frame's left edge passes the image's right edge, the frame restarts
					// one frame-width left of the image. For example, with splashRegion 0..240,
					// reaching X = 245 resets X to −frameWidth.
					if (animPos.X > splashRegion.X + splashRegion.Width)
					{
						animPos.X = splashRegion.X - bmpAnim.Width / kNumAnimationCells;
					}
				}
				
				// Only the timer path can reach this with the flag still set, because a full
				// repaint cleared it above.
				if (newStatusString)
				{					
					newStatusString=false;
					string fname = "Arial";
					float fsize = 8;
					g.FillRectangle(new SolidBrush(Color.LightBlue), statusStringPos);
					g.DrawString(_statusString, new Font(fname, fsize, FontStyle.Bold), new SolidBrush(Color.DarkBlue), statusStringPos);
				}

				// Source X = curAnimCell × frame width picks the cell. For example, cell 3 of a
				// 160-px strip starts at 60. attr makes the color-key color transparent.
				g.DrawImage(bmpAnim, animPos, curAnimCell * bmpAnim.Width / kNumAnimationCells, 0, bmpAnim.Width / kNumAnimationCells, bmpAnim.Height, System.Drawing.GraphicsUnit.Pixel, attr);
			}
		}

		/// <summary>
		/// Rebuilds the layout only when width-versus-height orientation changes, and does not
		/// repaint by itself. Any exception is swallowed.
		/// </summary>
		private void FrmSplashScreen_Resize(object sender, System.EventArgs e)
		{
			try 
			{
				ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation orientation;

				if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width > System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height) 
				{
					orientation = ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation.Landscape;
				}
				else 
				{
					orientation = ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation.Portrait;
				}


				if (orientation != this.currentOrientation)
				{
					currentOrientation = orientation;

					SetRegions();
				}
			}
			catch (Exception)
			{
			}	
		}

		/// <summary>
		/// In each dimension, the image is centered when the screen is larger than the bitmap;
		/// otherwise it is pinned at 0 and sized to the screen. For example, a 480×640 screen with
		/// the 480 image gives X = 0, width 480, Y = (640−480)/2 = 80, height 480.
		/// </summary>
		private void SetRegions()
		{
			lock (this)
			{
				// sets the splashRegion and splashSrc regions

				

				if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width > bmpSplash.Width)
				{
					splashRegion.X = (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width - bmpSplash.Width) / 2;
					splashRegion.Width = bmpSplash.Width;
				}
				else 
				{
					splashRegion.X = 0;
					splashRegion.Width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
				}

				if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height > bmpSplash.Height)
				{
					splashRegion.Y = (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - bmpSplash.Height) / 2;
					splashRegion.Height = bmpSplash.Height;

				}
				else 
				{
					splashRegion.Y = 0;
					splashRegion.Height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;

				}

				splashSrc.X = 0;
				splashSrc.Y = 0;
				splashSrc.Width = bmpSplash.Width;
				splashSrc.Height = bmpSplash.Height;




				Graphics measure = this.CreateGraphics();
				// The status band's height is the measured height of the current status text,
				// converted to an int.
				int txtHgt = System.Convert.ToInt32(measure.MeasureString(_statusString, statusStringFont).Height);
				measure.Dispose();

				statusStringPos.X = splashRegion.X + 4;
				// The status band sits directly above the animation strip, which runs along the
				// bottom of splashRegion. It is inset 4 px on each side.
				statusStringPos.Y = splashRegion.Y + splashRegion.Height - bmpAnim.Height - txtHgt;
				statusStringPos.Width = splashRegion.Width - 8;
				statusStringPos.Height = txtHgt;


				// Every layout change restarts the animation with the frame fully left of the
				// image.
				animPos.X = splashRegion.X - bmpAnim.Width / kNumAnimationCells;
				animPos.Y = splashRegion.Y + splashRegion.Height - bmpAnim.Height;
				animPos.Width = bmpAnim.Width / kNumAnimationCells;
				animPos.Height = bmpAnim.Height;

				redrawSrc.Width = bmpAnim.Width / kNumAnimationCells;
				redrawSrc.Height = bmpAnim.Height;

				// The animation strip's top-left pixel color is the transparent key for every
				// frame.
				attr.SetColorKey(bmpAnim.GetPixel(0,0), bmpAnim.GetPixel(0,0));
				
				// The graphics of the previous orientation is released before it is replaced.
				if (g != null)
				{
					g.Dispose();
				}
				g = this.CreateGraphics();

				// Keeps all animation and status drawing inside the image area.
				g.Clip = new Region(splashRegion);
			}
		}


	}
}

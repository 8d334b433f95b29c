namespace ZalbeRio.SmartReadPPC
{
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Threading;
using ZalbeRio.SmartReadPPC.Utils;

    public class FrmSplashScreen : System.Windows.Forms.Form
    {
		private	const int				kNumAnimationCells				= 8;

		private Globals.ScreenOrientation		currentOrientation;

		// Splash screen dynamic data 
		private		bool				newStatusString;

		// Splash screen static data  
		private		string				statusString;
		private		Font				statusStringFont;

		private		Bitmap			bmpSplash;
		private		Bitmap			bmpAnim;

		private		Rectangle		animPos;					// x, y, width, height
		private		Rectangle		statusStringPos;			// x, y, width, height

		private		Graphics		g;							// for drawing to our splash  screen

		private		Rectangle		splashRegion;		// x, y, width, height
		private		Rectangle		splashSrc;			// x, y, width, height
		private		ImageAttributes	attr;				// Set the transparent color of the bitmap

		private		System.Threading.Timer			splashTimer;				// kickoff splash screen update threads

		private		Rectangle		redrawSrc;			// Region area of the splash screen to redisplay when the animation plays
		private		int				curAnimCell;		// the cell of the animation sequence that is being displayed at this time
		private		int				numUpdates;
		private		int				timerInterval_ms;

	    #region Windows Form Designer generated code

	    private void InitializeComponent() 
	    {
		    this.ClientSize = new System.Drawing.Size(240, 294);
		    this.Resize += new System.EventHandler(this.FrmSplashScreen_Resize);
		    this.Load += new System.EventHandler(this.SplashForm_Load);
	    }
	    #endregion


	    public string StatusString
	    {
		    get
		    {
			    return statusString;
		    }
		    set
		    {
			    newStatusString = true;
			    statusString = value;
		    }
	    }

		protected override void Dispose( bool disposing ) 
		{
			lock(this)
			{
				// The timer's Draw finds no graphics object any more and draws nothing.
				if (disposing && g != null)
				{
					g.Dispose();
					g = null;
				}
			}
			base.Dispose( disposing );
		}

	    public int GetUpMilliseconds()
	    {
		    return numUpdates*timerInterval_ms;
	    }

	    //====================================   Form Event Listeners  ============================
	    private void SplashForm_Load(object sender, EventArgs e) 
	    {
		    currentOrientation = Globals.ScreenOrientation.Portrait;
		    if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
		    {
			    currentOrientation = Globals.ScreenOrientation.Landscape;
		    }

		    Text = "";
		    MaximizeBox = false;
		    MinimizeBox = false;
		    ControlBox = false;
		    FormBorderStyle = FormBorderStyle.None;
		    WindowState = FormWindowState.Maximized;
		    Menu = null;

		    SetRegions();

		    // Start off by drawing the entire image, then let the timer handle the re-drawing of the
		    // splash screen with the animated graphic
		    Draw(true, false);

		    TimerCallback cb = new TimerCallback(Draw);
		    splashTimer = new System.Threading.Timer(cb, null, timerInterval_ms, timerInterval_ms);
	    }

	    protected override void OnPaint(PaintEventArgs e)
	    {
		    Draw(true, false);
	    }

	    protected override void OnPaintBackground(PaintEventArgs e)
	    {
		    // OVERRIDE to supress displaying the background and minimize flashes
	    }

	    //======================================   Public Methods   ===============================
	    public void KillMe(object o, EventArgs e)
	    {
		    splashTimer.Dispose();
		    Close();
	    }

	    //======================================   Private Methods   ==============================
	    protected void Draw(object state)
	    {
		    numUpdates++;
		    Draw(false, true);
	    }

	    protected void Draw(bool bFullImage, bool bUpdateAnim)
	    {
		    if (g == null)
		    {
			    return;
		    }

		    lock(this)
		    {
			    if (bFullImage)				//  Paint the entire screen at initialization...
			    {
				    Rectangle form = new Rectangle(0, 0, Screen.PrimaryScreen.Bounds.Width, 
					    Screen.PrimaryScreen.Bounds.Height);
				    Graphics screenGraphics = this.CreateGraphics();
				    screenGraphics.Clip = new Region(form);
				    screenGraphics.FillRectangle(new SolidBrush(Color.White), form);
				    screenGraphics.Dispose();
				    g.DrawImage(bmpSplash, splashRegion, splashSrc, GraphicsUnit.Pixel);

				    newStatusString = false;

				    // Splash Image
				    g.FillRectangle(new SolidBrush(Color.LightBlue), statusStringPos);
				    g.DrawString(statusString, statusStringFont, 
					    new SolidBrush(Color.DarkBlue), statusStringPos);
			    } else if (bUpdateAnim)		//  Just update the cell of the animation sequence.
			    {
				    redrawSrc.X = animPos.X - splashRegion.X;
				    redrawSrc.Y = animPos.Y - splashRegion.Y;

				    // Since the cell is overwriting a portion of the splash image, we need to refresh the 
				    // background image behind the cell before refreshing the animation cell.  This insures
				    // that we are able to see the background though the transparent pixels... and we can't 
				    // draw a transparent image without clearing a background, can we?
				    g.DrawImage(bmpSplash, animPos, redrawSrc, GraphicsUnit.Pixel);
			    }

			    if (bUpdateAnim)
			    {
				    // Display the next animation cell.  For this animation, the images are laid out 
				    // horizontally
				    curAnimCell++;

				    if (curAnimCell >= kNumAnimationCells)
				    {						// Restart the animation when the last cell has been drawn.
					    curAnimCell = 0;
				    }

				    animPos.X += 5;
				    if (animPos.X > (splashRegion.X + splashRegion.Width))
				    {						// Restart animation at right end of splash region when the 
					    // animation has progressed off the glass
					    animPos.X = splashRegion.X - bmpAnim.Width/kNumAnimationCells;
				    }
			    }

			    if (newStatusString)
			    {
				    newStatusString = false;
				    string fontName = "Arial";
				    float emSize = 8;

				    g.FillRectangle(new SolidBrush(Color.LightBlue), statusStringPos);
				    g.DrawString(statusString, new Font(fontName, emSize, FontStyle.Bold), 
					    new SolidBrush(Color.DarkBlue), statusStringPos);
			    }

			    g.DrawImage(bmpAnim, animPos, 
				    curAnimCell*bmpAnim.Width/kNumAnimationCells,
				    0, 
				    bmpAnim.Width/kNumAnimationCells, 
				    bmpAnim.Height,
				    GraphicsUnit.Pixel, 
				    attr);
		    }
	    }

	    private void FrmSplashScreen_Resize(object sender, System.EventArgs e)
	    {
		    Globals.ScreenOrientation oldOrientation = currentOrientation;
		    currentOrientation = Globals.ScreenOrientation.Portrait;
		    if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
		    {
			    currentOrientation = Globals.ScreenOrientation.Landscape;
		    }

		    if (oldOrientation != currentOrientation)
		    {
			    SetRegions();
		    }
	    }

	    // Set the region for drawing the splash screen to, including the animation, and the status
	    // display text.  Image byte 0 pixel (0, 0) is the default color used for transparency
	    private void SetRegions()
	    {
		    lock(this)
		    {
			    splashRegion.X = (Screen.PrimaryScreen.Bounds.Width - bmpSplash.Width)/2;
			    splashRegion.Y = (Screen.PrimaryScreen.Bounds.Height - 
				    bmpSplash.Height)/2;
			    splashRegion.Width = bmpSplash.Width;
			    splashRegion.Height = bmpSplash.Height;

			    // splashSrc uses the source bitmap coordinates, not the form coordinates
			    splashSrc.X = 0;
			    splashSrc.Y = 0;
			    splashSrc.Width = bmpSplash.Width;
			    splashSrc.Height = bmpSplash.Height;

			    Graphics measureGraphics = CreateGraphics();
			    int statusStringHeight = Convert.ToInt32(measureGraphics.
				    MeasureString(statusString,
				    statusStringFont).Height);
			    measureGraphics.Dispose();

			    statusStringPos.X = splashRegion.X + 4;
			    statusStringPos.Y = splashRegion.Y + splashRegion.Height - 
				    bmpAnim.Height - statusStringHeight;
			    statusStringPos.Width = splashRegion.Width - 8; // 4 pixels margin on left and right
			    statusStringPos.Height = statusStringHeight;

			    animPos.X = splashRegion.X - bmpAnim.Width/kNumAnimationCells;
			    animPos.Y = splashRegion.Y + 
				    splashRegion.Height - bmpAnim.Height;
			    animPos.Width = bmpAnim.Width/kNumAnimationCells;
			    animPos.Height = bmpAnim.Height;
			    redrawSrc.Width = bmpAnim.Width/kNumAnimationCells;
			    redrawSrc.Height = bmpAnim.Height;

			    attr.SetColorKey(bmpAnim.GetPixel(0, 0), bmpAnim.GetPixel(0, 0));

			    // Setup globals for drawing; the one of the previous orientation is released
			    if (g != null)
			    {
				    g.Dispose();
			    }
			    g = this.CreateGraphics();
			    g.Clip = new Region(splashRegion);
		    }
	    }
    }
}

/*
 * Settings dialog for three yes/no options: opening links in an external browser, limiting each
 * feed to 50 posts, and sorting posts newest first. The caller passes the current values to the
 * constructor. Load copies them into the check boxes and shows the assembly version. Closing
 * copies the check boxes back into the fields that the properties expose. It does this for Cancel
 * as well as Done, so only the returned DialogResult tells the two apart.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZalbeRio.SmartReadPPC.Utils;

namespace ZalbeRio.SmartReadPPC
{
	/// <summary>
    /// Summary description for FrmSettings.
	/// </summary>
	public class FrmSettings:Form
	{
        //members        
        private bool launchExternalBrowser;        
        private bool maximumPostsPerFeedEnabled;        
        private bool sortPostsDescendingDate;
        
        private System.Windows.Forms.MenuItem mnuDone;
        private System.Windows.Forms.MenuItem mnuCancel;
        private System.Windows.Forms.Panel pnlHeading;
        private System.Windows.Forms.Label lblBrowser;
		private System.Windows.Forms.CheckBox chkLaunchExternalBrowser;
		private System.Windows.Forms.CheckBox chkMaxPostsPerFeed;		
        private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.CheckBox chkPostsDescending;

		#region Properties        
        /// <summary>
        /// The properties are plain pass-throughs with no checks; setting one after Load does not
        /// change the check boxes, and Closing overwrites it.
        /// </summary>
        public bool LaunchExternalBrowser
        {
            get
            {
                return this.launchExternalBrowser;
            }
            set
            {
                this.launchExternalBrowser = value;
            }
        }//end of LaunchExternalBrowser property

        public bool MaximumPostsPerFeedEnabled
        {
            get
            {
                return this.maximumPostsPerFeedEnabled;
            }
            set
            {
                this.maximumPostsPerFeedEnabled = value;
            }
        }//end of MaximumPostsPerFeedEnabled property

        public bool SortPostsDescendingDate
        {
            get
            {
                return this.sortPostsDescendingDate;
            }
            set
            {
                this.sortPostsDescendingDate = value;
            }
        }//end oof SortPostsDescendingDate property
		#endregion
        
        //private members
		private Globals.ScreenOrientation  currentOrientation = Globals.ScreenOrientation.Portrait;


        #region Constructor/Deconstructor
        public FrmSettings( bool launchExternalBrowser, bool maximumPostsPerFeedEnabled, bool sortPostsDescendingDate)
		{
			InitializeComponent();
	
			// Form Creation settings
            this.launchExternalBrowser = launchExternalBrowser;
            this.maximumPostsPerFeedEnabled = maximumPostsPerFeedEnabled;
            this.sortPostsDescendingDate = sortPostsDescendingDate;
		}

		protected override void Dispose(bool disposing)
		{
			
			base.Dispose(disposing);
		}//end of Dispose destructor
		#endregion
        
        #region Designer generated code
        private void InitializeComponent()
		{
            this.mainMenu1 = new MainMenu();
            this.mnuDone = new MenuItem();
            this.mnuCancel = new MenuItem();
            this.pnlHeading = new Panel();
            this.lblBrowser = new Label();
            this.chkLaunchExternalBrowser = new CheckBox();
            this.chkMaxPostsPerFeed = new CheckBox();
            this.lblVersion = new Label();
            this.chkPostsDescending = new CheckBox();
            
            // menu
            this.mainMenu1.MenuItems.Add(this.mnuDone);
            this.mainMenu1.MenuItems.Add(this.mnuCancel);
            
            //menu item
            this.mnuDone.Text = "Done";
            this.mnuDone.Click += new EventHandler(mnuDone_Click);

            this.mnuCancel.Text = "Cancel";
            this.mnuCancel.Click += new EventHandler(mnuCancel_Click);

            //panel heading
            this.pnlHeading.BackColor = Color.Black;
            this.pnlHeading.Location = new Point(0, 24);
            this.pnlHeading.Size = new Size(240, 1);

            //label heading
            this.lblBrowser.ForeColor = System.Drawing.SystemColors.Highlight;
            this.lblBrowser.Location = new Point(4, 4);
            this.lblBrowser.Size = new Size(100, 20);	
            this.lblBrowser.Text = "Settings";

			this.chkLaunchExternalBrowser.Checked = true;
			this.chkLaunchExternalBrowser.CheckState = CheckState.Checked;
			this.chkLaunchExternalBrowser.Location = new Point(4, 47);
			this.chkLaunchExternalBrowser.Size = new Size(199, 20);	
			this.chkLaunchExternalBrowser.Text = "Launch external browser";

			this.chkMaxPostsPerFeed.Checked = true;
			this.chkMaxPostsPerFeed.CheckState = CheckState.Checked;
			this.chkMaxPostsPerFeed.Location = new Point(4, 73);
			this.chkMaxPostsPerFeed.Size = new Size(199, 20);
			this.chkMaxPostsPerFeed.Text = "Maximum of 50 posts per feed";

			// <lblVersion>						
			this.lblVersion.Location = new Point(20, 137);
			this.lblVersion.Size = new Size(200, 20);
			this.lblVersion.Text = "<version>";
			this.lblVersion.TextAlign = ContentAlignment.TopCenter;
            
            
            this.chkPostsDescending.Checked = true;
			this.chkPostsDescending.CheckState = CheckState.Checked;
			this.chkPostsDescending.Location = new Point(4, 100);
			this.chkPostsDescending.Size = new Size(199, 20);
			this.chkPostsDescending.Text = "Sort posts by descending date";

			// frmSettings
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.chkLaunchExternalBrowser);
			this.Controls.Add(this.chkMaxPostsPerFeed);
			this.Controls.Add(this.chkPostsDescending);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.pnlHeading);
			this.Controls.Add(this.lblBrowser);
			this.Menu = this.mainMenu1;
			this.Text = "NewsGator Mobile";
			this.Resize += new System.EventHandler(this.FrmSettings_Resize);
			this.Closing += new CancelEventHandler(this.FrmSettings_Closing);
			this.Load += new System.EventHandler(this.FrmSettings_Load);
			this.GotFocus += new EventHandler(this.FrmSettings_GotFocus);
        }
        #endregion

        private void FrmSettings_Load(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;

				SizeForm();

				// The designer starts every box checked; these lines replace that with the values
				// given to the constructor.
				chkLaunchExternalBrowser.Checked = launchExternalBrowser;
				chkMaxPostsPerFeed.Checked = this.maximumPostsPerFeedEnabled;
				chkPostsDescending.Checked = this.sortPostsDescendingDate;				
				
				System.Reflection.AssemblyName assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName();
				System.Version version = assemblyName.Version;
				lblVersion.Text = "Version " + version.Major +"."+version.Minor+"."+version.Revision;
			}
			catch( Exception )
			{
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
	
		}//end of FrmSettings_Load method

		private void FrmSettings_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Runs on every close, Cancel included, and is the only place the fields take the
			// user's choices.
			launchExternalBrowser = chkLaunchExternalBrowser.Checked;            
            maximumPostsPerFeedEnabled = chkMaxPostsPerFeed.Checked;
            sortPostsDescendingDate  = chkPostsDescending.Checked;
		}//end of FrmSettings_Closing method

		private void FrmSettings_Resize(object sender, EventArgs e)
		{
			try
			{
				Globals.ScreenOrientation  currentOrientation = Globals.ScreenOrientation.Portrait;
				
				if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
				{
					currentOrientation = Globals.ScreenOrientation.Landscape;
				}
				
				if (currentOrientation != this.currentOrientation)
				{
					this.currentOrientation = currentOrientation;					
					this.SizeForm();
				}			
			}
			catch( Exception)
			{
			}
		}//end of FrmSettings_Resize method

		private void FrmSettings_GotFocus(object sender, EventArgs e)
		{
			// Each time the form gains focus, focus moves to the first check box.
			if (chkLaunchExternalBrowser != null)
			{
				chkLaunchExternalBrowser.Focus();
			}		
		}//end of FrmSettings_GotFocus method

		private void mnuDone_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}//end of mnuDone_Click method


		private void mnuCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}//end of mnuCancel_Click method


		private void SizeForm()
		{
            foreach(Control oControl in this.Controls)
			{
				// Unlike the other forms' SizeForm, labels are not stretched here; check boxes at
				// Left 4 get width 240 - 8 = 232 on a 240-wide client.
				if ((oControl is TextBox) || (oControl is CheckBox) || (oControl is ComboBox))
				{
					oControl.Width = (this.ClientSize.Width - oControl.Left*2);					
					
				}
			}	

			// The heading rule spans the full client width with no margin.
			this.pnlHeading.Width = this.ClientSize.Width;
			// Keeps the version label 4 pixels above the bottom edge: a client height of 268 and a
			// label height of 20 give Top 244.
			this.lblVersion.Top = (this.ClientSize.Height - this.lblVersion.Height) - 4;
		}//end of SizeForm method
	}//end of FrmSettings class
}//end of namespace

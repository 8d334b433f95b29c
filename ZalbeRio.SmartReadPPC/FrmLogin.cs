/*
 * Runs the login dialog on a Windows CE device. It loads the stored user name, password, Remember
 * Me flag, feed storage folder and location name from the shared Settings object, lets the user
 * edit them, and writes them back when the form closes with any result but Cancel. The caller's
 * Settings, Sync, TreeView and location list are kept by reference and changed in place. Enter in
 * either text box sets DialogResult to OK, which closes the dialog and runs the checks and saving
 * in FrmLogin_Closing. The menu picks a storage folder, edits display options, or fetches the
 * location list again through Sync.
 */
namespace ZalbeRio.SmartReadPPC
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.IO;
	using System.Net;
	using System.Reflection;
	using System.Windows.Forms;
	using System.Xml;

	using ZalbeRio.NewsGatorAPI;
	using ZalbeRio.NewsGatorAPI.com.newsgator.services.location;
	using ZalbeRio.SmartReadPPC.Utils;
	using Microsoft.WindowsCE.Forms;

	/// <summary>
	/// FrmLogin allows a NewsGator user to login using the "Remember Me" option.  The settings, credentials, 
	/// subscription list, and locations are saved for subsequent login attempts.
	/// </summary>
	public class FrmLogin : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblNewsgatorLogin;
		private System.Windows.Forms.Label lblUsername;
		private System.Windows.Forms.TextBox txtUserName;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Panel pnlHeading;
		private System.Windows.Forms.MainMenu mainMenu1;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
		private System.Windows.Forms.MenuItem mnuExit;
		private System.Windows.Forms.CheckBox chkRememberMe;
		private System.Windows.Forms.MenuItem mnuMenu;
		private System.Windows.Forms.MenuItem mnuStorage;
		private System.Windows.Forms.ComboBox cboLocations;
		private System.Windows.Forms.MenuItem mnuLocations;
		private System.Windows.Forms.MenuItem mnuOptions;

		/// <summary>
		/// Set to true by mnuLocations_Click after a fetch succeeds, even when it returns no
		/// locations, and read through SaveLocations; nothing in this form sets it back to false.
		/// </summary>
		private bool saveLocations = false;

		/// <summary>
		/// Loaded in FrmLogin_Load, changed only by an OK in mnuStorage_Click, and written to the
		/// "FeedStorage" setting in FrmLogin_Closing.
		/// </summary>
		private string storageLocation=string.Empty;

		private XmlElement subscriptionList=null;

		/// <summary>
		/// The last orientation seen, so FrmLogin_Resize can lay the form out again only when the
		/// width/height order flips.
		/// </summary>
		private Globals.ScreenOrientation currentOrientation= Globals.ScreenOrientation.Portrait;

		private Settings settings=null;

		private Sync sync=null;

		private TreeView tree=null;

		/// <summary>
		/// The caller's list of Location objects; its contents are replaced in mnuLocations_Click
		/// and cleared or given a default entry in FrmLogin_Closing.
		/// </summary>
		private ArrayList locations=null;

		public FrmLogin(ref Settings settings, ref Sync sync, ref TreeView tree, ref ArrayList locations,
			                bool initialLogin)
		{
			// Must run first, because the steps below use mnuExit and cboLocations.
			InitializeComponent();

			this.settings=settings;
			this.sync=sync;
			this.tree=tree;
			this.locations=locations;

			// A first login disables Exit and hides the location box. A later login enables Exit
			// and fills the box from the shared list; with an empty list the box keeps its default
			// visibility and stays empty.
			if (!initialLogin)
			{
				//Set the Exit button ability
				this.mnuExit.Enabled=true;
				//if we have some locations to show, show them
				if (locations.Count>0)
				{
					this.cboLocations.Visible=true;
					this.cboLocations.Items.Clear();
					foreach (Location loc in locations)
					{
						// Items are Location objects; DisplayMember "name" gives the shown text
						// and ValueMember "id" gives the value.
						this.cboLocations.Items.Add(loc);
					}
				}
			}
			else
			{
				//Do not allow the Exit button, and do not show the locations dropdown
				this.mnuExit.Enabled=false;
				this.cboLocations.Visible=false;
			}
		}

		public bool SaveLocations
		{
			get
			{
				return this.saveLocations;
			}
			set
			{
				this.saveLocations=value;
			}
		}

		public XmlElement SubscriptionList
		{
			get
			{
				return this.subscriptionList;
			}
			set
			{
				this.subscriptionList=value;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}


		//===========================================================================
		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblNewsgatorLogin = new System.Windows.Forms.Label();
			this.pnlHeading = new System.Windows.Forms.Panel();
			this.lblUsername = new System.Windows.Forms.Label();
			this.txtUserName = new System.Windows.Forms.TextBox();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.mnuExit = new System.Windows.Forms.MenuItem();
			this.mnuMenu = new System.Windows.Forms.MenuItem();
			this.mnuStorage = new System.Windows.Forms.MenuItem();
			this.mnuOptions = new System.Windows.Forms.MenuItem();
			this.mnuLocations = new System.Windows.Forms.MenuItem();
			this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			this.chkRememberMe = new System.Windows.Forms.CheckBox();
			this.cboLocations = new System.Windows.Forms.ComboBox();
			// 
			// lblNewsgatorLogin
			// 
			this.lblNewsgatorLogin.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lblNewsgatorLogin.Location = new System.Drawing.Point(4, 4);
			this.lblNewsgatorLogin.Size = new System.Drawing.Size(100, 20);
			this.lblNewsgatorLogin.Text = "NewsGator Login";
			// 
			// pnlHeading
			// 
			this.pnlHeading.BackColor = System.Drawing.Color.Black;
			this.pnlHeading.Location = new System.Drawing.Point(0, 24);
			this.pnlHeading.Size = new System.Drawing.Size(240, 1);
			// 
			// lblUsername
			// 
			this.lblUsername.Location = new System.Drawing.Point(4, 36);
			this.lblUsername.Size = new System.Drawing.Size(233, 20);
			this.lblUsername.Text = "Username / Password:";
			// 
			// txtUserName
			// 
			this.txtUserName.Location = new System.Drawing.Point(4, 54);
			this.txtUserName.Size = new System.Drawing.Size(193, 21);
			this.txtUserName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtUserName_KeyDown);
			this.txtUserName.GotFocus += new System.EventHandler(this.txtUserName_GotFocus);
			this.txtUserName.LostFocus += new System.EventHandler(this.txtUserName_LostFocus);
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(4, 80);
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(193, 21);
			this.txtPassword.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtPassword_KeyDown);
			this.txtPassword.GotFocus += new System.EventHandler(this.txtPassword_GotFocus);
			this.txtPassword.LostFocus += new System.EventHandler(this.txtPassword_LostFocus);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.mnuExit);
			this.mainMenu1.MenuItems.Add(this.mnuMenu);
			// 
			// mnuExit
			// 
			this.mnuExit.Text = "Exit";
			this.mnuExit.Click += new System.EventHandler(this.mnuCancel_Click);
			// 
			// mnuMenu
			// 
			this.mnuMenu.MenuItems.Add(this.mnuStorage);
			this.mnuMenu.MenuItems.Add(this.mnuOptions);
			this.mnuMenu.MenuItems.Add(this.mnuLocations);
			this.mnuMenu.Text = "Menu";
			// 
			// mnuStorage
			// 
			this.mnuStorage.Text = "Storage Location";
			this.mnuStorage.Click += new System.EventHandler(this.mnuStorage_Click);
			// 
			// mnuOptions
			// 
			this.mnuOptions.Text = "Options";
			this.mnuOptions.Click += new System.EventHandler(this.mnuOptions_Click);
			// 
			// mnuLocations
			// 
			this.mnuLocations.Text = "Update Locationss";
			this.mnuLocations.Click += new System.EventHandler(this.mnuLocations_Click);
			// 
			// inputPanel
			// 
			this.inputPanel.EnabledChanged += new System.EventHandler(this.inputPanel_EnabledChanged);
			// 
			// chkRememberMe
			// 
			this.chkRememberMe.Location = new System.Drawing.Point(3, 107);
			this.chkRememberMe.Size = new System.Drawing.Size(232, 20);
			this.chkRememberMe.Text = "Remember Me";
			this.chkRememberMe.KeyDown += new System.Windows.Forms.KeyEventHandler(this.chkRememberMe_KeyDown);
			// 
			// cboLocations
			// 
			this.cboLocations.DisplayMember = "name";
			this.cboLocations.Location = new System.Drawing.Point(4, 133);
			this.cboLocations.Size = new System.Drawing.Size(193, 22);
			this.cboLocations.ValueMember = "id";
			this.cboLocations.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cboLocations_KeyDown);
			// 
			// FrmLogin
			// 
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.cboLocations);
			this.Controls.Add(this.txtUserName);
			this.Controls.Add(this.txtPassword);
			this.Controls.Add(this.chkRememberMe);
			this.Controls.Add(this.lblUsername);
			this.Controls.Add(this.pnlHeading);
			this.Controls.Add(this.lblNewsgatorLogin);
			this.Menu = this.mainMenu1;
			this.Text = "NewsGator Mobile";
			this.Resize += new System.EventHandler(this.FrmLogin_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmLogin_Closing);
			this.Load += new System.EventHandler(this.FrmLogin_Load);

		}
		#endregion

		//===========================================================================
		#region Form Events

		private void FrmLogin_Load(object sender, System.EventArgs e)
		{
			// Any exception is swallowed, so a failure partway through leaves the remaining
			// controls and fields with their earlier values. The finally block always puts the
			// cursor back.
			try
			{
				Cursor.Current=Cursors.WaitCursor;

				currentOrientation = Globals.ScreenOrientation.Portrait;
				if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
				{
					currentOrientation = Globals.ScreenOrientation.Landscape;
				}

				this.txtUserName.Text = settings.GetSetting("UserName", "<NewsGator Username>");
				this.txtPassword.Text = settings.GetSetting("Password", "");

				// When only the placeholder was loaded, all of it is selected so typing replaces
				// it. Otherwise the name is known, and focus goes straight to the password.
				if (txtUserName.Text == "<NewsGator Username>")
				{
					txtUserName.Focus();
					txtUserName.SelectAll();
				}
				else
				{
					txtPassword.Focus();
				}

				//Default to remembering
				this.chkRememberMe.Checked=true;
				//If something is wrong from the registry, unchecked it
				if (settings.GetSetting("RememberMe", "true").ToUpper()== "FALSE")
				{
					// Only "false", in any letter case, clears the box. Any other stored value,
					// such as "no", leaves it checked.
					chkRememberMe.Checked = false;
				}

				//If the location dropdown is visible, get the previously selected location
				if (cboLocations.Visible && 
					cboLocations.Items.Count > 0)
				{
					cboLocations.Text = settings.GetSetting("NewsGatorLocation", 
						                                      "NewsGator Web Edition");
				}

				// Default is the folder of the running assembly's first module.
				storageLocation = 
					settings.GetSetting("FeedStorage", 
						                  Path.GetDirectoryName(Assembly.GetExecutingAssembly().
							                                      GetModules()[0].FullyQualifiedName));
				SizeForm();
			}
			catch (Exception)
			{}
			finally
			{
				Cursor.Current=Cursors.Default;
			}
		}

		private void FrmLogin_Resize(object sender, System.EventArgs e)
		{
			try
			{
				// Example: rotating a 240x320 screen to 320x240 turns Portrait into Landscape and
				// calls SizeForm. Equal width and height count as Portrait.
				Globals.ScreenOrientation oldOrientation = currentOrientation;
				currentOrientation = Globals.ScreenOrientation.Portrait;
				{
					if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
					{
						currentOrientation = Globals.ScreenOrientation.Landscape;
					}
				}

				if (oldOrientation != currentOrientation)
				{
					SizeForm();
				}
			}	
			catch (Exception)
			{}
		}

		/// <summary>
		/// Runs for every close that is not Cancel, including the OK set by Enter, so it both
		/// validates and saves.
		/// </summary>
		private void FrmLogin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			//No need to do anything if the user hit exit
			if (this.DialogResult != DialogResult.Cancel)
			{
				string tmpStr = string.Empty;
				try
				{
					//Can't go on without user credentials
					if (txtPassword.Text.Length == 0 ||
						  txtUserName.Text.Length == 0)
					{
						tmpStr = "Please enter a user name and password";
						MessageBox.Show(tmpStr,
							"NewsGator Mobile Credentials", 
							MessageBoxButtons.OK, 
							MessageBoxIcon.Hand, 
							MessageBoxDefaultButton.Button1);
						// When both fields are empty, focus goes to the password. e.Cancel keeps
						// the form open.
						if (txtPassword.Text.Length == 0)
						{
							this.txtPassword.Focus();
						}
						else if (txtUserName.Text.Length == 0)
						{
							this.txtUserName.Focus();
						}
						e.Cancel = true;
					}
					else
					{ 
						#region Clear out UserData if a new Username is entered
						// Compares the untrimmed text with the stored name, which was saved
						// trimmed. Any difference resets the sync token, the feed tree and the
						// locations that belong to the previous user.
						if (txtUserName.Text != settings.GetSetting("UserName", 
							"<NewsGator Username>"))
						{
							//Reset the string used for delta syncing
							sync.SyncToken=string.Empty;
							//Clear the local feed list
							tree.Nodes.Clear();
							//Clear the locations
							locations.Clear();
						}
						
						
						// With no locations, one Location with id 0 is added, named from the saved
						// setting. It is selected so that cboLocations.Text holds a name for the
						// saves below.
						if (locations.Count == 0)
						{
							//Default if no locations found
							Location loc = new Location();
							loc.name=settings.GetSetting("NewsGatorLocation", 
								"NewsGator Web Edition");
							loc.id=0;
							locations.Add(loc);
							//reset the combobox
							this.cboLocations.Items.Clear();
							foreach (Location tmpLoc in locations)
							{
								this.cboLocations.Items.Add(tmpLoc);
							}
							this.cboLocations.SelectedIndex=0;
						}

						#endregion

						#region Save setting values
						//Update the registry with the credentials
						settings.SetSetting("UserName", 
							txtUserName.Text.Trim());
						// The password is stored whether or not Remember Me is checked; the check
						// box only decides the RememberMe value.
						settings.SetSetting("Password", 
							txtPassword.Text.Trim());

						//Save the remember me settting
						if (chkRememberMe.Checked)
						{
							settings.SetSetting("RememberMe", "true");
						}
						else
						{
							settings.SetSetting("RememberMe", "false");
						}

						//Save the storage location
						settings.SetSetting("FeedStorage", storageLocation);

						settings.SetSetting("NewsGatorLocation", 
							cboLocations.Text);
						// Writes the settings file after all the SetSetting calls, including any
						// option changes made earlier through mnuOptions_Click.
						settings.UpdateFile();

						// The trimmed credentials and the chosen location name are handed to the
						// shared Sync object for later calls.
						sync.Credentials = new NetworkCredential(txtUserName.Text.Trim(),
							txtPassword.Text.Trim());
						sync.Location=cboLocations.Text;
						#endregion
					}
				}
				catch (Exception)
				{
					// The settings are not all saved: the form stays open.
					MessageBox.Show("Could not save the settings. Please try again.",
						"NewsGator Mobile Credentials",
						MessageBoxButtons.OK,
						MessageBoxIcon.Hand,
						MessageBoxDefaultButton.Button1);
					// Keeps the dialog open so the user can try the save again.
					e.Cancel = true;
				}
			}
		}

		#endregion

		//===========================================================================
		#region Private Methods

		private void GetLocations(ref ArrayList locations)
		{
			// Appends to the given list without clearing it. Any failure from Sync.GetLocations is
			// passed back to the caller.
			try
			{
				Location[] locationArray=sync.GetLocations();
				foreach (Location loc in locationArray)
				{
					locations.Add(loc);
				}
			}
			catch (Exception ex)
			{throw ex;}
		}

		private void SizeForm()
		{
			foreach (Control c in this.Controls)
			{
				if (c is Label ||
					c is TextBox ||
					c is CheckBox ||
					c is ComboBox)
				{
					// Keeps equal margins on both sides. Example: client width 240 and Left 4 give
					// width 232; in landscape, 320 gives 312.
					c.Width=this.ClientSize.Width - c.Left*2;
				}
			}
			this.pnlHeading.Width=this.ClientSize.Width;
		}

		private void txtUserName_GotFocus(object sender, System.EventArgs e)
		{
			// The soft input panel opens only when the keyboard check returns false. Losing focus
			// always closes it.
			if (!ZalbeRio.SmartReadPPC.Controls.Keyboard.IsKeyboard(ZalbeRio.SmartReadPPC.Controls.Keyboard.CheckMethod.kRegistry))
			{
				inputPanel.Enabled = true;
			}
		}

		private void txtUserName_LostFocus(object sender, System.EventArgs e)
		{
			inputPanel.Enabled = false;
		}

		private void txtPassword_GotFocus(object sender, System.EventArgs e)
		{
			if (!ZalbeRio.SmartReadPPC.Controls.Keyboard.IsKeyboard(ZalbeRio.SmartReadPPC.Controls.Keyboard.CheckMethod.kRegistry))
			{
				inputPanel.Enabled = true;
			}
		}

		private void txtPassword_LostFocus(object sender, System.EventArgs e)
		{
			inputPanel.Enabled = false;		
		}

		private void inputPanel_EnabledChanged(object sender, System.EventArgs e)
		{}

		private void mnuStorage_Click(object sender, System.EventArgs e)
		{
			Cursor.Current=Cursors.WaitCursor;

			FrmDirectoryPicker dirPicker = new FrmDirectoryPicker(this, 
				                                                    this.storageLocation);
			// Only an OK result changes the folder. The new folder is saved only when the form
			// closes through FrmLogin_Closing.
			if (dirPicker.ShowDialog()== DialogResult.OK)
			{
				this.storageLocation = dirPicker.Directory;
			}
		}

		private void mnuOptions_Click(object sender, System.EventArgs e)
		{
			Cursor.Current=Cursors.WaitCursor;

			//Will the feeds be launched with an external browser?
			bool launchExternalBrowser=false;
			// These flags are stored as text. A missing value counts as true, and any value other
			// than "true" in any letter case counts as false.
			if (settings.GetSetting("LaunchExternalBrowser", 
				"true").ToUpper() == "TRUE")
			{
				launchExternalBrowser = true;
			}

			//Maximum number of posts per feed are the items read, or a given number?
			bool maximumPostsPerFeedEnabled = false;
			if (settings.GetSetting("MaximumPostsPerFeedEnabled", 
				"true").ToUpper() == "TRUE")
			{
				maximumPostsPerFeedEnabled = true;
			}

			//Should the posts visible in row view be sorted by descending date, or popularity?
			bool sortPostsDescendingDate = false;
			if (settings.GetSetting("SortPostsDescendingDate", 
				"true").ToUpper() == "TRUE")
			{
				sortPostsDescendingDate = true;
			}

			FrmSettings frmSettings = new FrmSettings(launchExternalBrowser,
				                                        maximumPostsPerFeedEnabled,
				                                        sortPostsDescendingDate);
			if (frmSettings.ShowDialog() == DialogResult.OK)
			{
				// Boolean.ToString gives "True" or "False", which the ToUpper comparisons above
				// accept. Nothing is written to the file until FrmLogin_Closing calls UpdateFile.
				settings.SetSetting("LaunchExternalBrowser", 
					frmSettings.LaunchExternalBrowser.ToString());

				settings.SetSetting("MaximumPostsPerFeedEnabled", 
					frmSettings.MaximumPostsPerFeedEnabled.ToString());

				settings.SetSetting("SortPostsDescendingDate", 
					frmSettings.SortPostsDescendingDate.ToString());
			}
		}

		private void mnuCancel_Click(object sender, System.EventArgs e)
		{
			// With Cancel, FrmLogin_Closing skips all checks and saving.
			this.DialogResult = DialogResult.Cancel;
		}

		private void mnuLocations_Click(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;

				// Fetched into a new list first, so a failed call leaves the shared list as it was.
				ArrayList newLocations = new ArrayList();
				this.GetLocations(ref newLocations);

				// The list is refilled in place, so the caller's reference sees the new locations.
				// Nothing is cleared if the fetch above throws.
				locations.Clear();
				locations.AddRange(newLocations);
				if (locations.Count > 0)
				{
					this.cboLocations.Items.Clear();
					foreach (Location loc in locations)
					{
						this.cboLocations.Items.Add(loc);
					}
					// Restores the saved location name after the items are replaced.
					this.cboLocations.Text = settings.GetSetting("NewsGatorLocation", 
						                                           "NewsGator Web Edition");
				}
				//Save the locations when we exit
				saveLocations = true;

				//We'll apply the locations when we exit this form
				//after the user has clicked OK, instead of hitting the
				//back button or Exit on the parent form
			}
			catch (Exception)
			{
				// The cursor is reset before the message box so the wait cursor does not show over
				// it.
				Cursor.Current = Cursors.Default;
				MessageBox.Show("Could not update the locations. Please check your network connection.",
					"NewsGator Mobile Locations",
					MessageBoxButtons.OK,
					MessageBoxIcon.Hand,
					MessageBoxDefaultButton.Button1);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void cboLocations_KeyDown(object sender, 
			System.Windows.Forms.KeyEventArgs e)
		{
			Keys k = e.KeyCode;

			// Left and Right move focus back to the check box or round to the user name box.
			switch (k)
			{
				case Keys.Left :
					chkRememberMe.Focus();
					break;

				case Keys.Right :
					this.txtUserName.Focus();
					break;
			}
		}

		private void txtUserName_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			Keys k = e.KeyCode;

			switch (k)
			{
				case Keys.Enter :
					// Sets OK, which closes the dialog and starts the checks in FrmLogin_Closing.
					DoNavigation(true, true);
					break;
					
				case Keys.Down :
					this.txtPassword.Focus();
					break;					
			}
		}

		private void txtPassword_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			Keys k = e.KeyCode;

			switch (k)
			{
				
				case Keys.Enter :
					DoNavigation(true, true);
					break;

				case Keys.Up :
					this.txtUserName.Focus();
					break;
				
				case Keys.Down :
					this.chkRememberMe.Focus();
					break;					
			}		
		}

		private void chkRememberMe_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			Keys k = e.KeyCode;

			switch (k)
			{
				case Keys.Enter :
					// Enter toggles the box, because Enter here does not submit the form.
					this.chkRememberMe.Checked=!this.chkRememberMe.Checked;
					break;

			}
		}

		/// <summary>
		/// Acts only when forward is true; okay then chooses between OK and Cancel. Every call here
		/// passes true for both.
		/// </summary>
		private void DoNavigation(bool forward, bool okay)
		{
			if (forward)
			{
				if (okay)
				{
					this.DialogResult = DialogResult.OK;
				}
				else
				{
					this.DialogResult = DialogResult.Cancel; 
				}
			}
		}

		#endregion
	}
}

/*
 * Shows a login dialog for a NewsGator user name and password, and returns the result through
 * DialogResult and the objects the caller passed in. On Load the form fills the fields from the
 * saved settings. The menu items and the Enter key only set DialogResult. The Closing handler
 * checks the input, saves the values, puts credentials on the shared sync object, and can cancel
 * the close to keep the dialog open.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;

namespace ZalbeRio.GoPPC
{
	public class FrmLogin : Form
	{

		#region Private Variables

		private bool saveLocations;
		private bool newLocation;
		/// <summary>
		/// Set to true in Closing when the entered name differs from the stored one. This form
		/// never sets it back to false, so it stays true unless the caller resets NewUser.
		/// </summary>
		private bool newUser;
		private Settings settings;
		private NewsGatorAPI.Sync sync;
		private System.Windows.Forms.TreeView tree;
		private System.Collections.ArrayList locations;
		private System.Windows.Forms.Label lblNewsgatorLogin;
		private System.Windows.Forms.Label lblUsername;
		private System.Windows.Forms.TextBox txtUserName;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Panel pnlHeading;
		private System.Windows.Forms.MainMenu mainMenu;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
		private System.Windows.Forms.MenuItem mnuDone;
		private System.Windows.Forms.CheckBox chkRememberMe;
		private System.Windows.Forms.MenuItem mnuMenu;
		private System.Windows.Forms.Label lblFirstTime;
		private System.Windows.Forms.MenuItem mnuExit;

		#endregion

		#region Public Variables

		public bool SaveLocations
		{
			get{return saveLocations;}
			set{saveLocations = value;}
		}

		public bool NewLocation
		{
			get {return newLocation;}
			set {newLocation = value;}
		}

		public bool NewUser
		{
			get{return newUser;}
			set{newUser = value;}
		}

		#endregion	

		#region Constructor
		/// <summary>
		/// The ref arguments are copied into fields. Changes to the shared objects, such as
		/// sync.Credentials, reach the caller, but reassigning the caller's variables later has no
		/// effect here. If initialLogin is false, locations must not be null, because its Count is
		/// read. Example: initialLogin true with three locations gives the caption "Exit" and shows
		/// the first-time label.
		/// </summary>
		public FrmLogin(ref Settings settings,
			ref NewsGatorAPI.Sync sync,
			ref System.Windows.Forms.TreeView tree,
			ref System.Collections.ArrayList locations,
			bool initialLogin)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.settings = settings;
			this.sync = sync;
			this.tree = tree;
			this.locations = locations;

			// "Cancel" is shown only when this is not the first login and locations already exist.
			// Otherwise the item reads "Exit", which makes closing ask for confirmation.
			if(initialLogin == false && locations.Count > 0)
			{
				mnuExit.Text = "Cancel";
				this.lblFirstTime.Visible = false;

			}
			else
			{
				mnuExit.Text ="Exit";
				if(initialLogin == false)
				{
					this.lblFirstTime.Visible = false;
				}
				else
				{
					this.lblFirstTime.Visible = true;
				}
			}

		}
		#endregion

		#region Destructor Code
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
		#endregion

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
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.mnuDone = new System.Windows.Forms.MenuItem();
			this.mnuMenu = new System.Windows.Forms.MenuItem();
			this.mnuExit = new System.Windows.Forms.MenuItem();
			this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			this.chkRememberMe = new System.Windows.Forms.CheckBox();
			this.lblFirstTime = new System.Windows.Forms.Label();
			this.SuspendLayout();
			this.lblNewsgatorLogin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblNewsgatorLogin.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lblNewsgatorLogin.Location = new System.Drawing.Point(4, 4);
			this.lblNewsgatorLogin.Name = "lblNewsgatorLogin";
			this.lblNewsgatorLogin.Size = new System.Drawing.Size(232, 20);
			this.lblNewsgatorLogin.Text = "NewsGator Login";
			this.pnlHeading.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlHeading.BackColor = System.Drawing.Color.Black;
			this.pnlHeading.Location = new System.Drawing.Point(0, 24);
			this.pnlHeading.Name = "pnlHeading";
			this.pnlHeading.Size = new System.Drawing.Size(240, 1);
			this.lblUsername.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblUsername.Location = new System.Drawing.Point(4, 36);
			this.lblUsername.Name = "lblUsername";
			this.lblUsername.Size = new System.Drawing.Size(232, 20);
			this.lblUsername.Text = "Username / Password:";
			this.txtUserName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtUserName.Location = new System.Drawing.Point(4, 54);
			this.txtUserName.Name = "txtUserName";
			this.txtUserName.Size = new System.Drawing.Size(232, 21);
			this.txtUserName.TabIndex = 2;
			this.txtUserName.LostFocus += new System.EventHandler(this.txtUserName_LostFocus);
			this.txtUserName.GotFocus += new System.EventHandler(this.txtUserName_GotFocus);
			this.txtUserName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtUserName_KeyDown);
			this.txtPassword.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtPassword.Location = new System.Drawing.Point(4, 80);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(232, 21);
			this.txtPassword.TabIndex = 3;
			this.txtPassword.LostFocus += new System.EventHandler(this.txtPassword_LostFocus);
			this.txtPassword.GotFocus += new System.EventHandler(this.txtPassword_GotFocus);
			this.txtPassword.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtPassword_KeyDown);
			this.mainMenu.MenuItems.Add(this.mnuDone);
			this.mainMenu.MenuItems.Add(this.mnuMenu);
			this.mnuDone.Text = "OK";
			this.mnuDone.Click += new System.EventHandler(this.mnuDone_Click);
			this.mnuMenu.MenuItems.Add(this.mnuExit);
			this.mnuMenu.Text = "Menu";
			this.mnuExit.Text = "Exit";
			this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
			this.inputPanel.EnabledChanged += new System.EventHandler(this.inputPanel_EnabledChanged);
			this.chkRememberMe.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.chkRememberMe.Location = new System.Drawing.Point(3, 107);
			this.chkRememberMe.Name = "chkRememberMe";
			this.chkRememberMe.Size = new System.Drawing.Size(232, 20);
			this.chkRememberMe.TabIndex = 4;
			this.chkRememberMe.Text = "Remember Me";
			this.chkRememberMe.KeyDown += new System.Windows.Forms.KeyEventHandler(this.chkRememberMe_KeyDown);
			this.lblFirstTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblFirstTime.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lblFirstTime.Location = new System.Drawing.Point(4, 135);
			this.lblFirstTime.Name = "lblFirstTime";
			this.lblFirstTime.Size = new System.Drawing.Size(232, 40);
			this.lblFirstTime.Text = "*Please visit newsgator.com if you do not have an account";
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.lblFirstTime);
			this.Controls.Add(this.txtUserName);
			this.Controls.Add(this.txtPassword);
			this.Controls.Add(this.chkRememberMe);
			this.Controls.Add(this.lblUsername);
			this.Controls.Add(this.pnlHeading);
			this.Controls.Add(this.lblNewsgatorLogin);
			this.Menu = this.mainMenu;
			this.Name = "FrmLogin";
			this.Text = "NewsGator Go!";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmLogin_Closing);
			this.Load += new System.EventHandler(this.FrmLogin_Load);
			this.ResumeLayout(false);

		}
		#endregion

		#region Event handlers
		/// <summary>
		/// Any exception is swallowed, so fields filled before the failure keep their values and
		/// the rest keep their defaults.
		/// </summary>
		private void FrmLogin_Load(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				txtUserName.Text = settings.GetSetting("UserName", "<NewsGator Username>");
				txtPassword.Text = ZalbeRio.GoPPC.Utils.Crypto.Simple.decrypt(settings.GetSetting("Password",""));

				// The placeholder is selected so typing replaces it. With a saved name, focus goes
				// straight to the password.
				if(txtUserName.Text == "<NewsGator Username>")
				{
					txtUserName.Focus();
					txtUserName.SelectAll();
				}
				else
				{
					txtPassword.Focus();
				}

				// Remember Me is checked unless the stored value is "false" in any letter case.
				chkRememberMe.Checked = true;
				// Example: a stored "False" becomes "FALSE" and unchecks the box, while a stored
				// "no" leaves it checked.
				if(settings.GetSetting("RememberMe", "true").ToUpper() == "FALSE")
				{
					chkRememberMe.Checked = false;
				}
			}
			catch(Exception)
			{
			}
			finally
			{
				// The cursor is restored even when loading fails.
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Runs for every close, whether from OK, Enter or the Exit/Cancel item. When DialogResult
		/// is Cancel and the caption reads "Cancel", the form closes without saving anything.
		/// </summary>
		private void FrmLogin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The Exit confirmation is tied to the menu caption "Exit" (compared
			// case-insensitively), so changing that caption changes whether the prompt appears.
			// Declining keeps the dialog open with focus on the user name.
			if(this.DialogResult == DialogResult.Cancel && mnuExit.Text.ToUpper() == "EXIT")
			{
				string error = "Are you sure you want to exit the application?";
				if (MessageBox.Show(error, "NewsGator Go! Exit", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
				{
					this.DialogResult = DialogResult.OK;
					e.Cancel=true;
					txtUserName.Focus();
				}

			}
			else if(this.DialogResult != DialogResult.Cancel)
			{
				string error = string.Empty;
				try
				{
					// The lengths are checked before trimming. A user name of "   " passes here
					// but is then saved as an empty string.
					if(txtPassword.Text.Length == 0 || txtUserName.Text.Length == 0)
					{
						error = "Please enter a user name and password";
						MessageBox.Show(error, "NewsGator Go! Credentials", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
						// The password is checked first, so when both fields are empty the focus
						// goes to the password box.
						if (txtPassword.Text.Length == 0)
						{
							txtPassword.Focus();
						}
						else if (txtUserName.Text.Length == 0)
						{
							txtUserName.Focus();
						}
						e.Cancel=true;
					}
					else
					{
						// The placeholder default makes the first save with no stored name count
						// as a new user.
						if(txtUserName.Text != settings.GetSetting("UserName","<NewsGator Username>"))
						{
							this.newUser = true;
						}
						// Nothing is saved until both fields are non-empty, and the user name and
						// password are stored trimmed.
						settings.SetSetting("UserName", txtUserName.Text.Trim());
						// Load reverses this with Simple.decrypt, so the two calls must stay a
						// matching pair.
						string encPass = ZalbeRio.GoPPC.Utils.Crypto.Simple.encrypt(txtPassword.Text.Trim());
						settings.SetSetting("Password", encPass);

						string org = settings.GetSetting("Organization", string.Empty).Trim();
						string dom = settings.GetSetting("Domain", string.Empty).Trim();
						string user = txtUserName.Text.Trim();
						
						if(org.Length > 0)
						{
							user = org + "\\" + user;
						}

						// The domain goes in its own NetworkCredential field and is never folded
						// into the user name.
						if(dom.Length > 0)
						{
							this.sync.Credentials = new NetworkCredential(user, txtPassword.Text.Trim(), dom);
						}
						else
						{
							this.sync.Credentials = new NetworkCredential(user, txtPassword.Text.Trim());
						}

						// Unlike Load, this writes the lower-case strings "true" or "false".
						if(chkRememberMe.Checked == true)
						{
							settings.SetSetting("RememberMe", "true");
						}
						else
						{
							settings.SetSetting("RememberMe", "false");
						}

						// Settings are only written to the file here, after every value has been
						// set.
						settings.UpdateFile();
					}
				}
				catch(Exception ex)
				{
					// The dialog stays open, since the credentials may be neither set nor saved.
					error = "Could not save the credentials: " + ex.Message;
					MessageBox.Show(error, "NewsGator Go! Credentials", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
					e.Cancel=true;
				}
			}
		}

		/// <summary>
		/// Appends to the caller's list without clearing it, and passes failures on to the caller.
		/// </summary>
		private void GetLocations(ref ArrayList locations)
		{
			try
			{
				NewsGatorAPI.com.newsgator.services.location.Location[] locs;
				// Each service Location is turned into an ngLocation, and only its name and id are
				// copied.
				locs = this.sync.GetLocations();
				NewsGatorAPI.ngLocation loc;
				foreach(NewsGatorAPI.com.newsgator.services.location.Location l in locs)
				{
					loc = new NewsGatorAPI.ngLocation();
					loc.Name = l.name;
					loc.Id = l.id;
					locations.Add(loc);
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		private void txtUserName_GotFocus(object sender, System.EventArgs e)
		{
			// The soft input panel opens only when the registry check finds no hardware keyboard.
			if(ZalbeRio.GoPPC.Controls.Keyboard.IsKeyboard(ZalbeRio.GoPPC.Controls.Keyboard.CheckMethod.kRegistry) == false)
			{
				inputPanel.Enabled = true;
			}
		}

		/// <summary>
		/// The input panel is hidden whenever this box loses focus, including when focus moves to
		/// the checkbox.
		/// </summary>
		private void txtUserName_LostFocus(object sender, System.EventArgs e)
		{
			inputPanel.Enabled = false;
		}

		private void txtPassword_GotFocus(object sender, System.EventArgs e)
		{
			if(ZalbeRio.GoPPC.Controls.Keyboard.IsKeyboard(ZalbeRio.GoPPC.Controls.Keyboard.CheckMethod.kRegistry) == false)
			{
				inputPanel.Enabled = true;
			}

		}

		private void txtPassword_LostFocus(object sender, System.EventArgs e)
		{
			inputPanel.Enabled = false;
		}


		private void inputPanel_EnabledChanged(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Setting Cancel starts closing. Closing then asks for confirmation when the caption is
		/// "Exit", or closes without saving when it is "Cancel".
		/// </summary>
		private void mnuExit_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Setting OK sends Closing into checking and saving the input, and a cancel there keeps
		/// the form open.
		/// </summary>
		private void mnuDone_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}

		private void txtUserName_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				// Enter submits the dialog as OK, so the Closing validation runs.
				case Keys.Enter:
					this.DoNavigation(true,true);
					break;
				// Only Enter and Down are handled here, and Down moves to the password box.
				case Keys.Down:
					this.txtPassword.Focus();
					break;
			}
		}

		private void txtPassword_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				// Enter acts the same as in the user name box. Up and Down move focus to the user
				// name box and the checkbox.
				case Keys.Enter:
					this.DoNavigation(true,true);
					break;
				case Keys.Up:
					this.txtUserName.Focus();
					break;
				case Keys.Down:
					this.chkRememberMe.Focus();
					break;
			}
		}

		private void chkRememberMe_KeyDown(object sender, KeyEventArgs e)
		{
		}


		#endregion

		#region Navigation
		/// <summary>
		/// When forward is false, the dialog result is left unchanged.
		/// </summary>
		private void DoNavigation(bool forward, bool okay)
		{
			// Both callers in this form pass (true, true), so in practice this only sets OK, which
			// starts the Closing checks.
			if(forward)
			{
				if(okay)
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

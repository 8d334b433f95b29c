/*
 * Edits the application's settings in one modal form that switches among views instead of opening
 * more forms. The constructor builds every view's controls hidden and adds them all to the form.
 * BuildView then hides them, rebuilds the soft-key menu and calls the chosen view's Init method,
 * which shows its controls and loads their values from parent.MySettings. Saving runs through the
 * Closing event: from a sub-view the close is cancelled and the view's values are staged with
 * SetSetting, and only a close from HOME writes the settings file. Login edits also rebuild
 * parent.MySync.Credentials, and the Locations view refreshes the shared locations list.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Reflection;
using OpenNETCF.Windows.Forms;
using ZalbeRio.NewsGatorAPI;
using ZalbeRio.NewsGatorAPI.com.newsgator.services.location;
using ZalbeRio.GoPPC.Utils;
using ZalbeRio.GoPPC.Utils.Crypto;
using ZalbeRio.GoPPC.Controls;
using Microsoft.WindowsCE.Forms;

namespace ZalbeRio.GoPPC
{
	/// <summary>
	/// Summary description for FrmAllSettings.
	/// </summary>
	public class FrmAllSettings : System.Windows.Forms.Form
	{
		#region "Windows Controls"
		/// <summary>
		/// Raised by any save. The settings file is written only when this is true and the form
		/// closes from HOME.
		/// </summary>
		private bool persistChanges = false;
		/// <summary>
		/// Gives access to MySettings, the key-and-value store that every view reads on Init and
		/// writes on Save. It also gives access to MySync, which holds the credentials and makes
		/// the network calls for locations and updates. The same object is passed on to the
		/// clippings folder picker.
		/// </summary>
		private FrmHome parent;
		/// <summary>
		/// Nothing in this form resets it. After one changed save it stays true for the rest of the
		/// dialog, even if the old location is chosen again later.
		/// </summary>
		private bool newLocation = false;

		/// <summary>
		/// Raised when a location name different from the stored one is saved. The caller reads it
		/// after the dialog.
		/// </summary>
		public bool NewLocation
		{
			get
			{
				return newLocation;
			}
			set
			{
				newLocation = value;
			}
		}

		/// <summary>
		/// Like newLocation, it is never cleared here. A later save that puts the old name back
		/// still leaves it true.
		/// </summary>
		private bool newUser = false;

		/// <summary>
		/// Raised when a user name different from the stored one is saved. The caller reads it
		/// after the dialog.
		/// </summary>
		public bool NewUser
		{
			get
			{
				return newUser;
			}
			set
			{
				newUser = value;
			}
		}

		//browser settings
		private bool browserChange = false;
		#region "Windows Form Designer generated code"
        private CheckBox chkSqueeze;
        private ComboBox cboSqueezeMethod;
        private CheckBox chkShowImages;
        private CheckBox chkUseDefaultBrowser;

		//media options
        private bool enclosuresChange = false;
        private Label lblEnclosureStorageLocation;
        private TextBox txtEnclosureStorageLocation;
        private ProgressBar pbrEnclosureSpace;
        private bool enclosureOptionsChange = false;
        private CheckBox chkUseDefaultThumbnailBitmap;

		//feed options
        private bool feedsChange = false;
        private Label lblFeedsStorageLocation;
        private TextBox txtFeedsStorageLocation;
        private ProgressBar pbrFeedsSpace;
        private CheckBox chkMarkFeedReadOnNavigation;


		//credentials;
		private bool credsChange = false;
        private TextBox txtUserName;
        private TextBox txtPassword;
        private CheckBox chkRememberMe;
        private Label lblUsername;

		//synchronization
        private bool synchronizationInitComplete = false;
        private bool synchronizationChange = false;
        private CheckBox chkSupressSyncPrompt;
        private CheckBox chkSyncOnExit;
        private CheckBox chkSyncOnStart;
        private CheckBox chkSyncOnCradle;
        private CheckBox chkAutoSync;
        /// <summary>
        /// A container for the three schedule radio buttons, the hour box and its label. Because
        /// these are its children and not the form's, BuildView finds the panel by its name to hide
        /// them.
        /// </summary>
        private Panel pnlSettings;
        private RadioButton rdoEveryHour;
        private RadioButton rdoOnceADay;
        private RadioButton rdoFifteenMinutes;
        private NumericUpDown numSyncHour;
        private Label lbl24Hours;

		//user interface
        private bool uiChange = false;
        private CheckBox chkMaxPostsPerFeed;
        private CheckBox chkPostsDescending;
        private CheckBox chkAutoFetchFeed;
        private CheckBox chkDaySeparatorRiver;
        private CheckBox chkDaySeparatorFeedItems;
        private CheckBox chkScrollArticleTitles;

		//network
        private bool networkChange = false;
        private CheckBox chkSSL;
        private Panel pnlSeparator;
        private Label lblProxy;
        private TextBox txtProxy;
        private Label lblProxyUsername;
        private TextBox txtProxyUsername;
        private TextBox txtProxyPassword;

		//version
        private Label lblVersion;
        private TextBox txtVersion;
        private Label lblPlatform;

		//locations
        private bool locationsChange = false;
        private Label lblLocations;
        private ComboBox cboLocations;
        private LinkLabel lnkCredentials;
        private LinkLabel lnkSynchronization;
        private LinkLabel lnkUserInterface;
        private LinkLabel lnkLocations;
        private LinkLabel lnkWebBrowsing;
        private LinkLabel lnkMedia;
        private LinkLabel lnkFeeds;
        private LinkLabel lnkNetwork;

		//navigation controls
        private ArrayList locations;
        private MenuItem mnuLeft;
        private MenuItem mnuMenu;
        /// <summary>
        /// The soft input panel. The text boxes' GotFocus handlers enable it, and their LostFocus
        /// handlers disable it.
        /// </summary>
        private InputPanel inputPanel;
        private Panel pnlHeading;
        private Label lblHeading;
        private MainMenu mnuMain;
        /// <summary>
        /// The view shown now. Closing and Cancel read it to decide what to save and where to go
        /// next.
        /// </summary>
        private View thisView = View.HOME;
		#endregion
		#endregion

		#region "Construction"

		/// <summary>
		/// The locations list is the caller's own object. A refresh clears and refills it in place,
		/// so the caller sees the new entries. The Create methods must run after
		/// InitializeComponent, because they place controls below pnlHeading and CreateSync sizes
		/// from ClientSize.
		/// </summary>
		public FrmAllSettings(FrmHome parent, ref ArrayList locations)
		{
			InitializeComponent();

			// The form only keeps these references here. Nothing from parent or from the list is
			// read until Load builds the first view.
			this.parent = parent;
			this.locations = locations;

			//create the controls for each view
			this.CreateCredentials();
			// None of the Create methods reads a setting. Each one makes its controls, gives them
			// positions, tab order and handlers, and sets Visible to false, so the values are
			// filled in later by that view's Init.
			this.CreateBrowser();
			this.CreateEnclosureOptions();
			this.CreateFeeds();
			this.CreateLocations();
			this.CreateSync();
			this.CreateEnclosures();
			this.CreateNetwork();
			this.CreateUserInterface();
			this.CreateVersion();
			this.CreateLinks();
			this.CreateFeedsOptions();

			//add the controls to the form
			this.AddCredentialsControls();
			// Adding happens only after every Create call has run. Each control added here stays
			// invisible until its own view's Init sets Visible.
			this.AddBrowserControls();
			this.AddEnclosureOptionsControls();
			this.AddEnclosuresControls();
			this.AddFeedsControls();
			this.AddLocationsControls();
			this.AddSyncControls();
			this.AddEnclosuresControls();
			this.AddNetworkControls();
			this.AddUserInterfaceControls();
			this.AddVersionControls();
			this.AddLinksControls();
			this.AddFeedsOptionsControls();
		}

		/// <summary>
		/// Nothing is released here beyond what the base Form dispose does for the form and the
		/// controls it holds.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds only the parts that all views share: the two soft keys, the input panel and the
		/// heading. pnlHeading is a one-pixel black line at y = 27 under lblHeading, and every view
		/// lays out below it. The handlers wired here for Closing and Load drive saving and the
		/// first view.
		/// </summary>
		private void InitializeComponent()
		{
			this.mnuMain = new System.Windows.Forms.MainMenu();
			this.mnuLeft = new System.Windows.Forms.MenuItem();
			this.mnuMenu = new System.Windows.Forms.MenuItem();
			this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			this.pnlHeading = new System.Windows.Forms.Panel();
			this.lblHeading = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// mnuMain
			// 
			this.mnuMain.MenuItems.Add(this.mnuLeft);
			this.mnuMain.MenuItems.Add(this.mnuMenu);
			// 
			// mnuLeft
			// 
			this.mnuLeft.Text = "Done";
			this.mnuLeft.Click += new System.EventHandler(this.mnuLeft_Click);
			// 
			// mnuMenu
			// 
			this.mnuMenu.Text = "Menu";
			// 
			// pnlHeading
			// 
			this.pnlHeading.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.pnlHeading.BackColor = System.Drawing.Color.Black;
			this.pnlHeading.Location = new System.Drawing.Point(0, 27);
			this.pnlHeading.Name = "pnlHeading";
			this.pnlHeading.Size = new System.Drawing.Size(240, 1);
			// 
			// lblHeading
			// 
			this.lblHeading.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.lblHeading.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lblHeading.Location = new System.Drawing.Point(4, 4);
			this.lblHeading.Name = "lblHeading";
			this.lblHeading.Size = new System.Drawing.Size(232, 20);
			this.lblHeading.Text = "<settings>";
			// 
			// FrmAllSettings
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.lblHeading);
			this.Controls.Add(this.pnlHeading);
			this.Menu = this.mnuMain;
			this.Name = "FrmAllSettings";
			this.Text = "NewsGator Go!";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmAllSettings_Closing);
			this.GotFocus += new System.EventHandler(this.FrmAllSettings_GotFocus);
			this.Load += new System.EventHandler(this.FrmAllSettings_Load);
			this.ResumeLayout(false);
		}

		#endregion

		#region "Views"

		/// <summary>
		/// HOME is the start view and the only one from which FrmAllSettings_Closing lets the form
		/// close.
		/// </summary>
		public enum View
		{
			CREDENTIALS,
			SYNCHRONIZATION,
			USER_INTERFACE,
			LOCATIONS,
			WEB_BROWSER,
			NETWORK,
			/// <summary>
			/// MEDIA and FEEDS have no case in FrmAllSettings_Closing. Their Done key cancels the
			/// close and returns to HOME without staging anything, because their handlers store
			/// storage paths directly.
			/// </summary>
			MEDIA,
			FEEDS,
			/// <summary>
			/// thisView starts as HOME, and nothing changes it before Load. So the dialog always
			/// opens on the list of links.
			/// </summary>
			HOME,
			MEDIA_OPTIONS,
			MEDIA_CHANGE_STORAGE,
			FEEDS_CHANGE,
			/// <summary>
			/// Reached only from the Current item on HOME's menu. BuildMenuOptions has no case for
			/// it, so the Menu key is left empty and the left key keeps the Done label. Pressing it
			/// returns to HOME, because Closing stages nothing for this view.
			/// </summary>
			VERSION,
			FEEDS_OPTIONS
		}

		#endregion

		#region "Event Handlers"

		/// <summary>
		/// Unlike the link handlers, this one drops any error from building the view without
		/// showing a message.
		/// </summary>
		private void mnuVersion_Click(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				this.BuildView(View.VERSION);
			}
			catch(Exception)
			{
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Unlike the other views, this writes the settings file at once. It does not wait for
		/// persistChanges and the close from HOME.
		/// </summary>
		private void mnuClipping_Click(object sender, System.EventArgs e)
		{
			FrmClippingsFolders frm = new FrmClippingsFolders(parent,true);
			if (DialogResult.OK == frm.ShowDialog())
			{
				if (frm.treeView.SelectedNode != null)
				{
					// The selected node's Tag becomes the folder id. With no node selected the old
					// id stays, but the file is still written.
					parent.MySettings.SetSetting("QuickClipFolderId", frm.treeView.SelectedNode.Tag.ToString());
				}

				//persist changes
				parent.MySettings.UpdateFile();

			}
		}

		private void mnuVersionCheckForNew_Click(object sender, System.EventArgs e)
		{
			try
			{
				// An empty string is how GetAppVersion reports that the version could not be read.
				string appVersion = this.GetAppVersion(false);
				if (appVersion.Length == 0)
				{
					// The general catch below catches this and shows it after "Version check
					// failed: ".
					throw new Exception("<could not determine current application version>");
				}

				Cursor.Current = Cursors.WaitCursor;
				// A non-empty reply is shown as the update notice. An empty reply means no newer
				// version is known.
				string newAppInfo = parent.MySync.CheckForUpdates("NewsGator Go! for Windows Mobile", appVersion,"false");
				// Skipped when the call throws, which is why finally also resets the cursor.
				Cursor.Current = Cursors.Default;

				if (newAppInfo.Length > 0)
				{
					MessageBox.Show(newAppInfo, "Version Info", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
				}
				else
				{
					string info = "Your version of NewsGator Go! is current!";
					MessageBox.Show(info, "Version Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				}
			}
			catch(WebException)
			{
				// Network failures get a fixed hint about the connection. Any other exception
				// shows its own message text.
				string info = "Version check failed, please try again. \r\n\r\nCheck your network connection.";
				MessageBox.Show(info, "Version Info", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			}
			catch(Exception ex)
			{
				string info = "Version check failed: " + ex.Message;
				MessageBox.Show(info, "Version Info", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void mnuLocationsRefresh_Click(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				// GetLocations replaces the shared list first. RefreshLocations(true) then reloads
				// the combo box from it and keeps the entry that was selected before, if that
				// entry can still be shown.
				this.GetLocations();
				this.RefreshLocations(true);
			}
			catch(WebException ex)
			{
				// A WebException carrying a Response means the server answered with an error,
				// taken here as a credentials problem. Without a Response no reply came back at
				// all.
				if (ex.Response != null)
				{
					// Each branch resets the cursor before the message box, so the wait cursor is
					// not shown while the box waits for the user.
					Cursor.Current = Cursors.Default;
					string info = "Please check your NewsGator credentials.";
					MessageBox.Show(info, "NewsGator Go!", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				}
				else
				{
					Cursor.Current = Cursors.Default;
					string info = "Please ensure you have a network connection.";
					MessageBox.Show(info, "NewsGator Go!", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				}
			}
			catch(Exception)
			{
				// Reached for any failure that is not a WebException, so the message covers both
				// possible causes.
				Cursor.Current = Cursors.Default;
				string info = "Please check your credentials and ensure you have a network connection.";
				MessageBox.Show(info, "NewsGator Go!", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Serves as both Done and Save. BuildMenuOptions only changes the label per view, while
		/// the action is always this one assignment.
		/// </summary>
		private void mnuLeft_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}

		private void mnuCancel_Click(object sender, System.EventArgs e)
		{
			// Options views return to the view they were opened from, and every other view goes
			// back to HOME. Cancel writes nothing. The controls keep their edits until the view's
			// Init reloads them on the next visit.
			if (this.thisView == View.MEDIA_OPTIONS)
			{
				this.BuildView(View.MEDIA);
			}
			else if (this.thisView == View.FEEDS_OPTIONS)
			{
				this.BuildView(View.FEEDS);
			}
			else
			{
				this.BuildView(View.HOME);
			}
		}


		#endregion

		#region "Helpers"

		/// <summary>
		/// Returns the executing assembly's full name with its last four characters removed. A name
		/// shorter than four characters would make Substring throw.
		/// </summary>
		private string GetAppPlatform()
		{
			string asmName = Assembly.GetExecutingAssembly().GetName().ToString().Trim();
			asmName = asmName.Substring(0, asmName.Length - 4);

			return asmName;
		}

		/// <summary>
		/// Any failure while reading the version is dropped, and the method returns an empty
		/// string. Both callers test for that empty string.
		/// </summary>
		private string GetAppVersion(bool getRevision)
		{
			string currentVersion = string.Empty;
			try
			{
				AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
				System.Version version = assemblyName.Version;
				currentVersion = version.Major + "." + version.Minor + "." + version.Build;
				if (getRevision)
				{
					currentVersion += "." + version.Revision;
				}
			}
			catch{}

			return currentVersion;
		}

		/// <summary>
		/// Replaces the contents of the shared locations list with the server's list and saves it
		/// to locations.dat. Exceptions go back to the caller, which turns them into messages.
		/// </summary>
		private void GetLocations()
		{
			try
			{
				// Uses whatever parent.MySync.Credentials holds at the time. BuildView rebuilds
				// them from the text boxes after login edits, so opening Locations after changing
				// the user name makes the refresh use the typed name and password.
				Location[] loc = parent.MySync.GetLocations();

				// Cleared only after the service call has returned, so a failed call leaves the
				// old list in place.
				locations.Clear();
				// Each Location becomes an ngLocation with the same name and id, in the order the
				// service returned them.
				foreach (Location l in loc )
				{
					ngLocation ngLoc = new ngLocation();
					ngLoc.Name = l.name;
					ngLoc.Id = l.id;
					locations.Add(ngLoc);
				}

				//persist locations
				this.PersistLocations();

			}
			catch(Exception ex)
			{
				// Passes the failure on to mnuLocationsRefresh_Click, which chooses its message by
				// the exception type.
				throw ex;
			}
		}

		/// <summary>
		/// File layout: for each location, its Id followed by its Name, both written by
		/// BinaryWriter. Strings are length-prefixed and ASCII-encoded, so characters outside ASCII
		/// do not survive.
		/// </summary>
		private void PersistLocations()
		{
			/*
			 * binary file with
			 * location id
			 * location name
			 */

			string locationFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\locations.dat";
			// An empty list deletes the file instead of writing an empty one. A null list leaves
			// the file as it is.
			if (locations != null && locations.Count > 0)
			{
				// Both start as null so that finally can tell which of the two was opened before a
				// failure.
				FileStream fs = null;
				BinaryWriter w = null;
				try
				{
					// FileMode.Create truncates any earlier file, so the old entries are never
					// appended to.
					fs = new FileStream(locationFile, FileMode.Create, FileAccess.Write, FileShare.None);
					w = new BinaryWriter(fs, System.Text.Encoding.ASCII);

					foreach (ngLocation loc in this.locations)
					{
						w.Write(loc.Id);
						w.Write(loc.Name);
					}
				}
				catch(Exception){}
				finally
				{
					// Closing the writer flushes it and also closes fs. The separate Close on fs
					// covers the case where the writer was never created.
					if (w != null)
					{
						w.Close();
					}
					
					if (fs != null)
					{
						fs.Close();
					}
				}
			}
			else if (locations != null && locations.Count == 0)
			{
				if (File.Exists(locationFile))
				{
					File.Delete(locationFile);
				}
			}
		}

		/// <summary>
		/// set the width for components that are width dependent
		/// </summary>
		private void SetWidth()
		{
			// Gives each listed control equal margins on both sides; for example, Left 4 on a
			// 240-wide client gives width 232. Controls nested inside panels are not reached.
			foreach(Control c in this.Controls)
			{
				if(c is TextBox || c is CheckBox || c is ComboBox || c is Panel || c is Label || c is ProgressBar)
				{
					c.Width = this.ClientSize.Width - (c.Left * 2);
				}
			}
		}

		private void BuildMenuOptions(View view)
		{
			// The Menu key is rebuilt for each view. The left key reads Save on views whose values
			// FrmAllSettings_Closing writes, and Done on views it saves nothing for.
			this.mnuMenu.MenuItems.Clear();

			#region "Standard Menus"
			//cancel
			MenuItem mnuCancel = new MenuItem();
			// Cancel is built on every call but added only on the views that can save. HOME, MEDIA
			// and FEEDS have no Cancel item.
			mnuCancel.Text = "Cancel";
			mnuCancel.Click += new EventHandler(this.mnuCancel_Click);
			#endregion

			switch(view)
			{
				case View.HOME:
					// HOME leaves lblHeading's text unchanged, because BuildView hides the heading
					// on that view.
					this.mnuLeft.Text = "Done";
					MenuItem mnuVersion = new MenuItem();
					mnuVersion.Text = "Current";
					mnuVersion.Click += new EventHandler(this.mnuVersion_Click);
					this.mnuMenu.MenuItems.Add(mnuVersion);

					MenuItem mnuCheckVersion = new MenuItem();
					mnuCheckVersion.Text = "Check for New";
					mnuCheckVersion.Click += new EventHandler(this.mnuVersionCheckForNew_Click);
					this.mnuMenu.MenuItems.Add(mnuCheckVersion);

					MenuItem mnuClipping = new MenuItem();
					mnuClipping.Text = "Quick Clip Folder";
					mnuClipping.Click += new EventHandler(this.mnuClipping_Click);
					this.mnuMenu.MenuItems.Add(mnuClipping);
					break;
				case View.SYNCHRONIZATION:
					this.mnuLeft.Text = "Save";
					this.lblHeading.Text = "Synchronization";
					this.mnuMenu.MenuItems.Add(mnuCancel);
					break;
				case View.CREDENTIALS:
					this.mnuLeft.Text = "Save";
					this.lblHeading.Text = "Credentials";
					this.mnuMenu.MenuItems.Add(mnuCancel);
					break;
				case View.WEB_BROWSER:
					this.mnuLeft.Text = "Save";
					this.lblHeading.Text = "Web Browser";
					this.mnuMenu.MenuItems.Add(mnuCancel);
					break;
				case View.NETWORK:
					this.mnuLeft.Text = "Save";
					this.lblHeading.Text = "Network";
					this.mnuMenu.MenuItems.Add(mnuCancel);
					break;
				case View.USER_INTERFACE:
					this.mnuLeft.Text = "Save";
					this.lblHeading.Text = "User Interface";
					this.mnuMenu.MenuItems.Add(mnuCancel);
					break;
				// The Refresh item is the only way this form fetches the location list from the
				// server. Entering the view only shows the list it already holds.
				case View.LOCATIONS:
					this.mnuLeft.Text = "Save";
					this.lblHeading.Text = "Locations";
					MenuItem mnuLocationsRefresh = new MenuItem();
					mnuLocationsRefresh.Text = "Refresh";
					mnuLocationsRefresh.Click += new EventHandler(this.mnuLocationsRefresh_Click);
					this.mnuMenu.MenuItems.Add(mnuLocationsRefresh);
					this.mnuMenu.MenuItems.Add(mnuCancel);
					break;
				case View.MEDIA_OPTIONS:
					this.mnuLeft.Text = "Save";
					this.lblHeading.Text = "Media Options";
					this.mnuMenu.MenuItems.Add(mnuCancel);
					break;
				case View.MEDIA:
					// Done rather than Save, because the Media view's values are stored directly
					// by its menu handlers.
					this.mnuLeft.Text = "Done";
					this.lblHeading.Text = "Media";
					MenuItem mnuEnclosuresOptions = new MenuItem();
					mnuEnclosuresOptions.Text = "Options";
					mnuEnclosuresOptions.Click += new EventHandler(this.mnuEnclosuresOptions_Click);
					this.mnuMenu.MenuItems.Add(mnuEnclosuresOptions);

					MenuItem mnuEnclosuresChangeLocation = new MenuItem();
					mnuEnclosuresChangeLocation.Text = "Change Storage Location";
					mnuEnclosuresChangeLocation.Click += new EventHandler(this.mnuEnclosuresChangeLocation_Click);
					this.mnuMenu.MenuItems.Add(mnuEnclosuresChangeLocation);

					MenuItem mnuClearEnclosures = new MenuItem();
					mnuClearEnclosures.Text = "Clear Cache";
					mnuClearEnclosures.Click += new EventHandler(this.mnuClearCache_Click);
					this.mnuMenu.MenuItems.Add(mnuClearEnclosures);
					break;
				case View.FEEDS_OPTIONS:
					this.mnuLeft.Text = "Save";
					this.lblHeading.Text = "Feed Options";
					this.mnuMenu.MenuItems.Add(mnuCancel);
					break;
				case View.FEEDS:
					this.mnuLeft.Text = "Done";
					this.lblHeading.Text = "Feeds";
					MenuItem mnuFeedsOptions = new MenuItem();
					mnuFeedsOptions.Text = "Options";
					mnuFeedsOptions.Click += new EventHandler(this.mnuFeedsOptions_Click);
					this.mnuMenu.MenuItems.Add(mnuFeedsOptions);

					MenuItem mnuFeedsChangeStorage = new MenuItem();
					mnuFeedsChangeStorage.Text = "Change Storage Location";
					mnuFeedsChangeStorage.Click += new EventHandler(this.mnuFeedsChangeStorage_Click);
					this.mnuMenu.MenuItems.Add(mnuFeedsChangeStorage);
					break;
			}
		}	

		/// <summary>
		/// All views' controls sit on the form together. A view is shown by hiding everything and
		/// letting that view's Init method make its own controls visible and load their values from
		/// the settings. The menus are rebuilt first so the soft keys match the new view.
		/// </summary>
		private void BuildView(View view)
		{
			// thisView is set before anything else. The menu handlers and FrmAllSettings_Closing
			// read it, and they see the new view even if a later step throws.
			this.thisView = view;
			this.BuildMenuOptions(view);

			// The heading is made visible here. The loop below then hides it again only on HOME,
			// where the links take its space.
			this.lblHeading.Visible = true;
			this.pnlHeading.Visible = true;
			
			//hide everything
			foreach (Control c in this.Controls)
			{
				//do not hide the heading
				if ((c.Name != this.pnlHeading.Name && c.Name != this.lblHeading.Name) || view == View.HOME)
				{
					c.Visible = false;
				}
				// The schedule controls are children of pnlSettings, not of the form, so the loop
				// does not reach them directly. They are hidden one level down.
				if (c.Name == "pnlSettings")
				{
					foreach (Control control in c.Controls)
					{
						control.Visible = false;
					}
				}
			}

			// Each Init both shows its view's controls and reloads them from the settings. Unsaved
			// edits left from an earlier visit are replaced.
			switch(view)
			{
				// HOME is the only view that does not set lblHeading's text.
				case View.HOME:
					this.InitLinks();
					break;
				case View.SYNCHRONIZATION:
					this.lblHeading.Text = "Synchronization";
					this.InitSync();
					break;
				case View.CREDENTIALS:
					this.lblHeading.Text = "Credentials";
					this.InitCredentials();
					break;
				case View.WEB_BROWSER:
					this.lblHeading.Text = "Web Browser";
					this.InitBrowser();
					break;
				case View.NETWORK:
					this.lblHeading.Text = "Network";
					this.InitNetwork();
					break;
				case View.USER_INTERFACE:
					this.lblHeading.Text = "User Interface";
					this.InitUserInterface();
					break;
				case View.LOCATIONS:
					this.lblHeading.Text = "Locations";
					this.InitLocations();
					break;
				case View.MEDIA:
					this.lblHeading.Text = "Media";
					this.InitEnclosures();
					break;
				case View.MEDIA_OPTIONS:
					this.lblHeading.Text = "Media Options";
					this.InitEnclosureOptions();
					break;
				case View.FEEDS:
					this.lblHeading.Text = "Feeds";
					this.InitFeeds();
					break;
				case View.FEEDS_OPTIONS:
					this.lblHeading.Text = "Feed Options";
					this.InitFeedsOptions();
					break;
				case View.VERSION:
					this.lblHeading.Text = "Version";
					this.InitVersion();
					break;
			}

			#region "Refresh credentials if needed"
			// After any edit of the login fields, each view change rebuilds the sync credentials
			// from the text boxes. It uses the same Organization and Domain rules as the save in
			// FrmAllSettings_Closing.
			if (this.credsChange)
			{
				//recreate the credentials
				string orgName = this.parent.MySettings.GetSetting("Organization", string.Empty).Trim();
				string domainName = this.parent.MySettings.GetSetting("Domain", string.Empty).Trim();
				string userName = this.txtUserName.Text.Trim();

				if (orgName.Length > 0)
				{
					userName = orgName + @"\" + userName;
				}

				if (domainName.Length > 0)
				{
					// A stored Domain goes into the credential's separate domain field. The
					// Organization only changes the user name.
					this.parent.MySync.Credentials = new NetworkCredential(userName,(this.txtPassword.Text.Trim()),domainName);
				}
				else // no domain
				{
					this.parent.MySync.Credentials = new NetworkCredential(userName, this.txtPassword.Text.Trim());
				}
			}
			#endregion
		}
		#endregion

		#region "Form Events"

		/// <summary>
		/// Building the view in Load, and not in the constructor, means the settings are read when
		/// the dialog is first shown.
		/// </summary>
		private void FrmAllSettings_Load(object sender, System.EventArgs e)
		{
			this.BuildView(this.thisView);
		}

		private void FrmAllSettings_GotFocus(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Every Save ends up here. Setting DialogResult in mnuLeft_Click starts a close on the
		/// dialog, but the form only really closes from the HOME view. From any other view the
		/// close is cancelled, that view's controls are written into the settings, and the form
		/// returns to HOME or to the view the options page was opened from.
		/// </summary>
		private void FrmAllSettings_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try 
			{
				Cursor.Current = Cursors.WaitCursor;
				
				// From HOME the close goes ahead, and the caller gets whatever DialogResult the
				// close carries. When the left key started the close, that result is OK.
				if (this.thisView == View.HOME)
				{
					// The settings file is written only here, once, when the whole form closes
					// from HOME. Each sub-view only stages its values with SetSetting and raises
					// persistChanges.
					if (this.persistChanges)
					{
						// If UpdateFile throws, the empty catch at the end drops the exception.
						// The form still closes, because Cancel was never set on this path.
						parent.MySettings.UpdateFile();
					}
				}
				else
				{
					// Because the close is cancelled, the Save key of a sub-view never ends the
					// dialog. Only Done on HOME does.
					e.Cancel = true;
					// The options sub-views replace this so that saving returns to their parent
					// view instead of HOME.
					View targetView = View.HOME;
					switch(this.thisView)
					{
						case View.SYNCHRONIZATION:
							// Stored codes are 0 = off, 1 = every 15 minutes, 2 = every hour and 3
							// = once a day. With auto sync unchecked the code is 0 whichever radio
							// is checked. InitSync reads the same codes back.
							int frequency = (int)Globals.SyncInterval.None;
							if (this.chkAutoSync.Checked)
							{
								if (this.rdoFifteenMinutes.Checked)
								{
									frequency = (int)Globals.SyncInterval.EveryFifteenMinutes;
								}
								else if (this.rdoEveryHour.Checked)
								{
									frequency = (int)Globals.SyncInterval.EveryHour;
								}
								else if (this.rdoOnceADay.Checked)
								{
									frequency = (int)Globals.SyncInterval.OnceADay;
								}
							}
							// For example, auto sync on with Once a day and hour 6 stores
							// SyncFrequency "3" and SyncHour "6".
							parent.MySettings.SetSetting("SyncFrequency",frequency.ToString());
							// The hour is saved in every mode, not only once a day. It is always 0
							// to 23, because numSyncHour has Maximum 23 and the default Minimum of
							// 0.
							parent.MySettings.SetSetting("SyncHour",this.numSyncHour.Value.ToString());

							// The four checkboxes are stored as the literal strings "true" and
							// "false". InitSync compares them in upper case when it reads them
							// back.
							if (this.chkSyncOnStart.Checked)
							{
								parent.MySettings.SetSetting("SyncOnStart","true");
							}
							else
							{
								parent.MySettings.SetSetting("SyncOnStart","false");
							}

							if (this.chkSyncOnExit.Checked)
							{
								parent.MySettings.SetSetting("SyncOnExit","true");
							}
							else
							{
								parent.MySettings.SetSetting("SyncOnExit","false");
							}

							if (this.chkSyncOnCradle.Checked)
							{
								parent.MySettings.SetSetting("SyncOnCradle","true");
							}
							else
							{
								parent.MySettings.SetSetting("SyncOnCradle","false");
							}

							if (this.chkSupressSyncPrompt.Checked)
							{
								parent.MySettings.SetSetting("SupressSyncMessage","true");
							}
							else
							{
								parent.MySettings.SetSetting("SupressSyncMessage","false");
							}
							
							//always persist to ensure full synch
							this.persistChanges = true;
							break;
						case View.CREDENTIALS:
							//validate - make sure we don't have ""
							if (this.txtPassword.Text.Length == 0 || this.txtUserName.Text.Length == 0)
							{
								Cursor.Current = Cursors.Default;
								// Lets the cursor change take effect before the blocking message
								// box.
								Application.DoEvents();
								string info = "Please enter a user name and password";
								MessageBox.Show(info, "NewsGator Go! Credentials", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);

								// When both boxes are empty, the password box gets the focus,
								// because it is tested first.
								if (this.txtPassword.Text.Length == 0)
								{
									this.txtPassword.Focus();
								}
								else if (this.txtUserName.Text.Length == 0)
								{
									this.txtUserName.Focus();
								}
								// Returning here skips BuildView. The form stays on Credentials
								// with the close already cancelled and nothing stored, and finally
								// still resets the cursor.
								return;
							}
							// Because the default is a placeholder, the first real name saved on a
							// device with no stored user always raises NewUser.
							string currentUser = parent.MySettings.GetSetting("UserName","<NewsGator Username>");
							// Any difference from the stored name raises NewUser for the caller to
							// act on after the dialog.
							if (currentUser.CompareTo(this.txtUserName.Text) != 0)
							{
								this.NewUser = true;
							}

							//user name
							parent.MySettings.SetSetting("UserName",this.txtUserName.Text.Trim());
							
							//password
							string cryptoPW = ZalbeRio.GoPPC.Utils.Crypto.Simple.encrypt(this.txtPassword.Text.Trim());
							parent.MySettings.SetSetting("Password", cryptoPW);

							//remember me
							if (this.chkRememberMe.Checked)
							{
								parent.MySettings.SetSetting("RememberMe","true");
							}
							else
							{
								parent.MySettings.SetSetting("RememberMe","false");
							}

							#region "refresh credentials on settings change"
							//recreate the credentials
							string orgName = this.parent.MySettings.GetSetting("Organization", string.Empty).Trim();
							string domainName = this.parent.MySettings.GetSetting("Domain", string.Empty).Trim();
							string userName = this.txtUserName.Text.Trim();

							if (orgName.Length > 0)
							{
								userName = orgName + @"\" + userName;
							}

							if (domainName.Length > 0)
							{
								this.parent.MySync.Credentials = new NetworkCredential(userName,(this.txtPassword.Text.Trim()),domainName);
							}
							else // no domain
							{
								this.parent.MySync.Credentials = new NetworkCredential(userName, this.txtPassword.Text.Trim());
							}									
							#endregion
							
							//always persist to ensure full synch
							this.persistChanges = true;
							break;
						case View.WEB_BROWSER:
							//browser
							if (this.chkSqueeze.Checked)
							{
								parent.MySettings.SetSetting("SqueezeWebPages","true");
							}
							else
							{
								parent.MySettings.SetSetting("SqueezeWebPages","false");
							}

							//squeeze method
							parent.MySettings.SetSetting("SqueezeWebPagesMethod",this.cboSqueezeMethod.SelectedIndex.ToString());


							//show images
							if (this.chkShowImages.Checked)
							{
								parent.MySettings.SetSetting("ShowImages","true");
							}
							else
							{
								parent.MySettings.SetSetting("ShowImages","false");
							}

							//use default browser
							if (this.chkUseDefaultBrowser.Checked)
							{
								parent.MySettings.SetSetting("UseDefaultBrowser","true");
							}
							else
							{
								parent.MySettings.SetSetting("UseDefaultBrowser","false");
							}

							//persist
							this.persistChanges = true;
							break;
						case View.NETWORK:
							//ssl
							if (this.chkSSL.Checked)
							{
								parent.MySettings.SetSetting("SSL","true");
							}
							else
							{
								parent.MySettings.SetSetting("SSL","false");
							}
							// Proxy values are stored trimmed. Empty boxes store empty strings and
							// do not remove the settings.
							parent.MySettings.SetSetting("ProxyServer",this.txtProxy.Text.Trim());
							parent.MySettings.SetSetting("ProxyUserName",this.txtProxyUsername.Text.Trim());
							parent.MySettings.SetSetting("ProxyPassword",this.txtProxyPassword.Text.Trim());
							//persist
							this.persistChanges = true;
							break;
						case View.USER_INTERFACE:
							// post display
							if (this.chkMaxPostsPerFeed.Checked)
							{
								parent.MySettings.SetSetting("MaximumPostsPerFeedEnabled","true");
							}
							else
							{
								parent.MySettings.SetSetting("MaximumPostsPerFeedEnabled","false");
							}

							if (this.chkPostsDescending.Checked)
							{
								parent.MySettings.SetSetting("SortPostsDescendingDate","true");
							}
							else
							{
								parent.MySettings.SetSetting("SortPostsDescendingDate","false");
							}

							if (this.chkAutoFetchFeed.Checked)
							{
								parent.MySettings.SetSetting("UpdateFeedOnAccess","true");
							}
							else
							{
								parent.MySettings.SetSetting("UpdateFeedOnAccess","false");
							}

							if (this.chkDaySeparatorFeedItems.Checked)
							{
								parent.MySettings.SetSetting("ShowFeedItemDaySeparator","true");
							}
							else
							{
								parent.MySettings.SetSetting("ShowFeedItemDaySeparator","false");
							}

							if (this.chkDaySeparatorRiver.Checked)
							{
								parent.MySettings.SetSetting("ShowRiverDaySeparator","true");
							}
							else
							{
								parent.MySettings.SetSetting("ShowRiverDaySeparator","false");
							}

							if (this.chkScrollArticleTitles.Checked)
							{
								parent.MySettings.SetSetting("ScrollArticleTitle","true");
							}
							else
							{
								parent.MySettings.SetSetting("ScrollArticleTitle","false");
							}
							// Every box is written on each Save, including the ones the user did
							// not touch.
							this.persistChanges = true;
							break;
						case View.LOCATIONS:
							// The location is compared and stored by its display text, not by its
							// id.
							string oldLoc = parent.MySettings.GetSetting("NewsGatorLocation", "NewsGator Web Edition");
							// The default here is the same fixed name that RefreshLocations shows
							// when nothing is stored. Leaving that default selected therefore does
							// not raise NewLocation.
							if (oldLoc.CompareTo(this.cboLocations.Text) != 0)
							{
								this.NewLocation = true;
							}
							
							parent.MySettings.SetSetting("NewsGatorLocation",this.cboLocations.Text);
							this.persistChanges = true;
							break;
						case View.MEDIA_OPTIONS:
							//show thumbnail
							//reverse
							if (this.chkUseDefaultThumbnailBitmap.Checked)
							{
								parent.MySettings.SetSetting("UseDefaultThumbnailBitmap","false");
							}
							else
							{
								parent.MySettings.SetSetting("UseDefaultThumbnailBitmap","true");
							}

							this.persistChanges = true;
							// Saving from the options page returns to Media, the view whose
							// Options menu opened it.
							targetView = View.MEDIA;
							break;
						case View.FEEDS_OPTIONS:
							if (this.chkMarkFeedReadOnNavigation.Checked)
							{
								parent.MySettings.SetSetting("MarkFeedReadOnNavigation","true");
							}
							else
							{
								parent.MySettings.SetSetting("MarkFeedReadOnNavigation","false");
							}

							this.persistChanges = true;
							// Saving from the options page returns to Feeds, where its Options
							// menu lives.
							targetView = View.FEEDS;
							break;
					}

					// If anything above throws, the catch below skips this line, and the form
					// stays on the current view with the close cancelled.
					this.BuildView(targetView);
				}
			}
			catch(Exception){}
			finally
			{
				// Runs even after the credentials validation returns early, so the cursor never
				// stays busy.
				Cursor.Current = Cursors.Default;
			}
		}
		#endregion

		#region "Synchronization"
		/// <summary>
		/// Lays out the Synchronization view from top to bottom. ypos moves to each control's
		/// bottom edge, and spacer is reused as the left offset, changing between rows. At the
		/// sizes given here, chkAutoSync sits at y = 29, the panel spans y = 49 to 109, and the
		/// checkbox rows sit at 113, 135 and 157.
		/// </summary>
		private void CreateSync()
		{
			this.chkSupressSyncPrompt = new System.Windows.Forms.CheckBox();
			this.chkSyncOnExit = new System.Windows.Forms.CheckBox();
			this.chkSyncOnCradle = new System.Windows.Forms.CheckBox();
			this.chkSyncOnStart = new System.Windows.Forms.CheckBox();
			this.chkAutoSync = new System.Windows.Forms.CheckBox();
			this.pnlSettings = new System.Windows.Forms.Panel();
			this.rdoEveryHour = new System.Windows.Forms.RadioButton();
			this.rdoOnceADay = new System.Windows.Forms.RadioButton();
			this.rdoFifteenMinutes = new System.Windows.Forms.RadioButton();
			this.numSyncHour = new System.Windows.Forms.NumericUpDown();
			this.lbl24Hours = new System.Windows.Forms.Label();
			// 
			// chkAutoSync
			// 
			int spacer = 4;
			// Every view's first control starts 2 pixels below the heading line, which sits at y =
			// 27.
			int ypos = this.pnlHeading.Top + 2;

			// Set before the handler is attached a few lines below, so this default raises no
			// event. InitSync overwrites it from SyncFrequency on every visit.
			chkAutoSync.Checked = true;
			chkAutoSync.CheckState = System.Windows.Forms.CheckState.Checked;
			chkAutoSync.Location = new System.Drawing.Point(spacer, ypos);
			chkAutoSync.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			chkAutoSync.Size = new System.Drawing.Size(232, 20);
			chkAutoSync.Text = "Automatically synchronize";
			chkAutoSync.CheckStateChanged += new System.EventHandler(this.chkAutoSync_CheckStateChanged);
			chkAutoSync.Visible = false;
			chkAutoSync.TabIndex = 1;

			// The panel starts at x = 0, so the radios' own offset of 8 places them 8 pixels from
			// the form's left edge.
			spacer = 0;
			ypos = this.chkAutoSync.Top + this.chkAutoSync.Height;
			// 
			// pnlSettings
			// 
			this.pnlSettings.Location = new System.Drawing.Point(spacer, ypos);
			this.pnlSettings.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			// The 112 height is only a starting value. It is replaced further down by the total
			// height of the three radio rows.
			this.pnlSettings.Size = new System.Drawing.Size(240, 112);
			this.pnlSettings.Visible = false;

			spacer = 8;
			// Inside the panel, coordinates restart at the panel's top-left corner, so ypos
			// returns to 0.
			ypos = 0;
			// 
			// rdoFifteenMinutes
			// 
			rdoFifteenMinutes.Checked = true;
			rdoFifteenMinutes.Location = new System.Drawing.Point(spacer, ypos);
			rdoFifteenMinutes.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			rdoFifteenMinutes.Size = new System.Drawing.Size(224, 20);
			rdoFifteenMinutes.Text = "Every 15 minutes";
			rdoFifteenMinutes.CheckedChanged += new System.EventHandler(this.rdoFifteenMinutes_CheckedChanged);
			rdoFifteenMinutes.Visible = false;
			rdoFifteenMinutes.TabIndex = 2;
			ypos = rdoFifteenMinutes.Top + rdoFifteenMinutes.Height;

			// 
			// rdoEveryHour
			// 
			this.rdoEveryHour.Location = new System.Drawing.Point(spacer, ypos);
			this.rdoEveryHour.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.rdoEveryHour.Size = new System.Drawing.Size(224, 20);
			this.rdoEveryHour.Text = "Every hour";
			this.rdoEveryHour.CheckedChanged += new System.EventHandler(this.rdoEveryHour_CheckedChanged);
			this.rdoEveryHour.Visible = false;
			this.rdoEveryHour.TabIndex = 3;

			// Fixed at the 240-pixel layout width instead of being read from ClientSize, unlike
			// chkSyncOnStart's width below.
			int totalWidth = 240;
			// 240 / 2 - 8 = 112, so "Once a day" fills the left half and the hour box starts at x
			// = 120 on the same row.
			int width = (totalWidth / 2) - spacer;

			ypos = rdoEveryHour.Top + rdoEveryHour.Height;

			// 
			// rdoOnceADay
			// 
			this.rdoOnceADay.Location = new System.Drawing.Point(spacer, ypos);
			this.rdoOnceADay.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.rdoOnceADay.Size = new System.Drawing.Size(width, 20);
			this.rdoOnceADay.Text = "Once a day";
			this.rdoOnceADay.CheckedChanged += new System.EventHandler(this.rdoOnceADay_CheckedChanged);
			this.rdoOnceADay.Visible = false;
			this.rdoOnceADay.TabIndex = 4;

			// The hour box starts at x = 120, which puts it on the same row as Once a day, in the
			// right half.
			spacer = totalWidth/2;
			// 
			// numSyncHour
			// 
			this.numSyncHour.Location = new System.Drawing.Point(spacer, ypos);
			this.numSyncHour.Anchor = AnchorStyles.Right | AnchorStyles.Top;
			this.numSyncHour.Maximum = new decimal(new int[] {
				23,
				0,
				0,
				0});
			// 240 / 4 = 60 wide. lbl24Hours then starts at 120 + 60 + 2 = 182 and is 240 - 182 =
			// 58 wide.
			this.numSyncHour.Size = new System.Drawing.Size(totalWidth/4, 20);
			this.numSyncHour.ValueChanged += new System.EventHandler(this.numSyncHour_ValueChanged);
			this.numSyncHour.Visible = false;
			this.numSyncHour.TabIndex = 5;
			
			// 
			// lbl24Hours
			// 
			this.lbl24Hours.Location = new System.Drawing.Point(this.numSyncHour.Left + this.numSyncHour.Width + 2, ypos);
			this.lbl24Hours.Anchor = AnchorStyles.Right | AnchorStyles.Top;
			this.lbl24Hours.Size = new System.Drawing.Size(totalWidth - (this.numSyncHour.Left + this.numSyncHour.Width + 2), 20);
			this.lbl24Hours.Text = "24 hr";
			this.lbl24Hours.Visible = false;

			//set height
			int panelHeight = this.rdoFifteenMinutes.Height + this.rdoEveryHour.Height + this.rdoOnceADay.Height;
			this.pnlSettings.Height = panelHeight + 0;

			spacer = 4;
			ypos = this.pnlSettings.Top + this.pnlSettings.Height + 4;
			// 
			// chkSyncOnStart
			// 
			chkSyncOnStart.Checked = true;
			chkSyncOnStart.CheckState = System.Windows.Forms.CheckState.Checked;
			chkSyncOnStart.Location = new System.Drawing.Point(spacer, ypos);
			chkSyncOnStart.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			// ClientSize is 240 wide once InitializeComponent has run, so this gives (240 - 10) /
			// 2 = 115, leaving the right half to chkSyncOnExit at x = 120.
			chkSyncOnStart.Size = new System.Drawing.Size((this.ClientSize.Width - 10) / 2 ,20);
			chkSyncOnStart.Text = "Sync on start";
			chkSyncOnStart.CheckStateChanged += new System.EventHandler(this.chkSyncOnStart_CheckStateChanged);
			chkSyncOnStart.Visible = false;
			chkSyncOnStart.TabIndex = 6;

			// chkSyncOnExit gets x = 120 and width 240 - 120 = 120, sharing the row with
			// chkSyncOnStart.
			spacer = totalWidth/2;
			width = totalWidth - spacer;
			// 
			// chkSyncOnExit
			// 
			this.chkSyncOnExit.Location = new System.Drawing.Point(spacer, ypos);
			this.chkSyncOnExit.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.chkSyncOnExit.Size = new System.Drawing.Size(width, 20);
			this.chkSyncOnExit.Text = "Sync on exit";
			this.chkSyncOnExit.CheckStateChanged += new System.EventHandler(this.chkSyncOnExit_CheckStateChanged);
			this.chkSyncOnExit.Visible = false;
			this.chkSyncOnExit.TabIndex = 7;

			spacer = 4;
			// Measured from chkSyncOnStart. chkSyncOnExit is on the same row with the same height,
			// so the next row starts at 113 + 20 + 2 = 135.
			ypos = this.chkSyncOnStart.Top + this.chkSyncOnStart.Height + 2;
			// 
			// chkSyncOnCradle
			// 
			this.chkSyncOnCradle.Location = new System.Drawing.Point(spacer, ypos);
			this.chkSyncOnCradle.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.chkSyncOnCradle.Size = new System.Drawing.Size(232, 20);
			this.chkSyncOnCradle.Text = "Sync when cradled";
			this.chkSyncOnCradle.CheckStateChanged += new System.EventHandler(this.chkSyncOnCradle_CheckStateChanged);
			this.chkSyncOnCradle.Visible = false;
			this.chkSyncOnCradle.TabIndex = 8;

			spacer = 4;
			ypos = chkSyncOnCradle.Top + chkSyncOnCradle.Height + 2;
			// 
			// chkSupressSyncPrompt
			// 
			chkSupressSyncPrompt.Location = new System.Drawing.Point(spacer, ypos);
			chkSupressSyncPrompt.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			chkSupressSyncPrompt.Size = new System.Drawing.Size(232, 20);
			chkSupressSyncPrompt.Text = "Supress sync prompt";
			chkSupressSyncPrompt.CheckStateChanged += new System.EventHandler(this.chkSupressSyncPrompt_CheckStateChanged);
			this.chkSupressSyncPrompt.Visible = false;
			this.chkSupressSyncPrompt.TabIndex = 9;
		}

		/// <summary>
		/// Only the outer controls go into the form's own collection. This is why BuildView has a
		/// special case that hides the panel's children.
		/// </summary>
		private void AddSyncControls()
		{
			this.Controls.Add(this.chkAutoSync);
			this.Controls.Add(this.pnlSettings);
			this.Controls.Add(this.chkSyncOnStart);
			this.Controls.Add(this.chkSyncOnExit);
			this.Controls.Add(this.chkSyncOnCradle);
			this.Controls.Add(this.chkSupressSyncPrompt);

			// The three radio buttons share pnlSettings as their parent, which makes them one
			// mutually exclusive group.
			this.pnlSettings.Controls.Add(this.rdoFifteenMinutes);
			this.pnlSettings.Controls.Add(this.rdoEveryHour);
			this.pnlSettings.Controls.Add(this.rdoOnceADay);
			this.pnlSettings.Controls.Add(this.numSyncHour);
			this.pnlSettings.Controls.Add(this.lbl24Hours);
		}

		/// <summary>
		/// The controls are shown before their values are set. From the second visit on,
		/// synchronizationInitComplete is already true, so the loading below raises
		/// synchronizationChange.
		/// </summary>
		private void InitSync()
		{
			this.chkAutoSync.Visible = true;
			this.pnlSettings.Visible = true;
			this.chkSyncOnStart.Visible = true;
			this.chkSyncOnExit.Visible = true;
			this.chkSyncOnCradle.Visible = true;
			this.chkSupressSyncPrompt.Visible = true;

			this.rdoFifteenMinutes.Visible = true;
			this.rdoEveryHour.Visible = true;
			this.rdoOnceADay.Visible = true;
			this.numSyncHour.Visible = true;
			this.lbl24Hours.Visible = true;

			//set focus
			this.chkAutoSync.Focus();

			//get the frequency option
			int frequency = Convert.ToInt32(parent.MySettings.GetSetting("SyncFrequency","0"));
			// A non-numeric stored value makes Convert.ToInt32 throw, and the link handler reports
			// that as "Could not show settings". A number other than the four codes leaves
			// chkAutoSync checked and the radios as they were.
			if (frequency == (int)Globals.SyncInterval.None)
			{
				// When this changes the state, chkAutoSync_CheckStateChanged disables the three
				// radios and the hour box.
				this.chkAutoSync.Checked = false;
			}
			else
			{
				this.chkAutoSync.Checked = true;
				if (frequency == (int)Globals.SyncInterval.EveryFifteenMinutes)
				{
					this.rdoFifteenMinutes.Checked = true;
					this.numSyncHour.Enabled = false;
				}
				else if (frequency == (int)Globals.SyncInterval.EveryHour)
				{
					this.rdoEveryHour.Checked = true;
					this.numSyncHour.Enabled = false;
				}
				else if (frequency == (int)Globals.SyncInterval.OnceADay)
				{
					this.rdoOnceADay.Checked = true;
					this.numSyncHour.Enabled = true;
				}
			}

			// The hour is loaded whatever the schedule, matching the save, which stores it in
			// every mode.
			int syncHour = Convert.ToInt32(parent.MySettings.GetSetting("SyncHour","0"));
			// NumericUpDown throws if the stored hour is outside 0 to 23.
			this.numSyncHour.Value = syncHour;
			
			//set sync on start etc
			bool bSyncOnStart = true;
			// Only "false", in any case, turns this off. A missing or any other stored value shows
			// as checked. The same rule is used for the other default-true settings.
			if (parent.MySettings.GetSetting("SyncOnStart", "true").ToUpper() == "FALSE")
			{
				bSyncOnStart = false; 
			}
			this.chkSyncOnStart.Checked = bSyncOnStart;

			bool bSyncOnExit = true;
			if (parent.MySettings.GetSetting("SyncOnExit", "true").ToUpper() == "FALSE")
			{
				bSyncOnExit = false; 
			}
			this.chkSyncOnExit.Checked = bSyncOnExit;

			bool bSyncOnCradle = true;
			if (parent.MySettings.GetSetting("SyncOnCradle", "true").ToUpper() == "FALSE")
			{
				bSyncOnCradle = false; 
			}
			this.chkSyncOnCradle.Checked = bSyncOnCradle;

			bool bSupressSyncPrompt = true;
			if (parent.MySettings.GetSetting("SupressSyncMessage", "true").ToUpper() == "FALSE")
			{
				bSupressSyncPrompt = false; 
			}
			this.chkSupressSyncPrompt.Checked = bSupressSyncPrompt;

			//set flag so we don't update to fast
			this.synchronizationInitComplete = true;
		}

		private void chkAutoSync_CheckStateChanged(object sender, System.EventArgs e)
		{
			if (this.synchronizationInitComplete)
			{
				this.synchronizationChange = true;
			}

			// The schedule choices follow auto sync, and the hour box is enabled only for once a
			// day. rdoOnceADay_CheckedChanged keeps the same rule.
			if (((CheckBox) sender).Checked)
			{
				this.rdoFifteenMinutes.Enabled = true;
				this.rdoEveryHour.Enabled = true;
				this.rdoOnceADay.Enabled = true;
				if (this.rdoOnceADay.Checked)
				{
					this.numSyncHour.Enabled = true;
				}
				else
				{
					this.numSyncHour.Enabled = false;
				}
			}
			else
			{
				this.rdoFifteenMinutes.Enabled = false;
				this.rdoEveryHour.Enabled = false;
				this.rdoOnceADay.Enabled = false;
				this.numSyncHour.Enabled = false;
			}
		}

		private void rdoFifteenMinutes_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.synchronizationInitComplete)
			{
				this.synchronizationChange = true;
			}
		}

		private void rdoEveryHour_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.synchronizationInitComplete)
			{
				this.synchronizationChange = true;
			}
		}
		/// <summary>
		/// Fires both when Once a day gets the check and when it loses it to another radio, so the
		/// hour box follows either way.
		/// </summary>
		private void rdoOnceADay_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.synchronizationInitComplete)
			{
				this.synchronizationChange = true;
			}

			if (this.rdoOnceADay.Checked)
			{
				this.numSyncHour.Enabled = true;
			}
			else
			{
				this.numSyncHour.Enabled = false;
			}
		}

		private void numSyncHour_ValueChanged(object sender, System.EventArgs e)
		{
			if (this.synchronizationInitComplete)
			{
				this.synchronizationChange = true;
			}
		}

		private void chkSyncOnStart_CheckStateChanged(object sender, System.EventArgs e)
		{
			if (this.synchronizationInitComplete)
			{
				this.synchronizationChange = true;
			}
		}

		private void chkSyncOnExit_CheckStateChanged(object sender, System.EventArgs e)
		{
			if (this.synchronizationInitComplete)
			{
				this.synchronizationChange = true;
			}
		}

		private void chkSyncOnCradle_CheckStateChanged(object sender, System.EventArgs e)
		{
			if (this.synchronizationInitComplete)
			{
				this.synchronizationChange = true;
			}
		}

		private void chkSupressSyncPrompt_CheckStateChanged(object sender, System.EventArgs e)
		{
			if (this.synchronizationInitComplete)
			{
				this.synchronizationChange = true;
			}
		}
		#endregion

		#region "Credentials"
		/// <summary>
		/// Stacks the label, user box, password box and Remember Me from y = 29. At the sizes given
		/// they land at 29, 51, 74 and 97.
		/// </summary>
		private void CreateCredentials()
		{
			this.txtUserName = new System.Windows.Forms.TextBox();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.chkRememberMe = new System.Windows.Forms.CheckBox();
			this.lblUsername = new System.Windows.Forms.Label();
			// 
			// lblUsername
			// 
			int spacer = 4;
			int ypos = this.pnlHeading.Top + 2;
			this.lblUsername.Location = new System.Drawing.Point(spacer, ypos);
			this.lblUsername.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.lblUsername.Size = new System.Drawing.Size(232, 20);
			this.lblUsername.Text = "Username / Password:";
			this.lblUsername.Visible = false;
			
			ypos = this.lblUsername.Top + this.lblUsername.Height + 2;
			// 
			// txtUserName
			// 
			this.txtUserName.Location = new System.Drawing.Point(spacer, ypos);
			this.txtUserName.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.txtUserName.Size = new System.Drawing.Size(232, 21);
			this.txtUserName.LostFocus += new EventHandler(this.txtPassword_LostFocus);
			this.txtUserName.GotFocus += new EventHandler(this.txtUserName_GotFocus);
			this.txtUserName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtUserName_KeyDown);
			this.txtUserName.Visible = false;
			this.txtUserName.TabIndex = 1;
			// 
			// txtPassword
			// 
			ypos = this.txtUserName.Top + this.txtUserName.Height + 2;
			this.txtPassword.Location = new System.Drawing.Point(spacer, ypos);
			this.txtPassword.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			// Shows each typed character as an asterisk. The Text property still holds the real
			// characters, which the save reads.
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(232, 21);
			this.txtPassword.LostFocus += new EventHandler(this.txtPassword_LostFocus);
			this.txtPassword.GotFocus += new EventHandler(this.txtPassword_GotFocus);
			this.txtPassword.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtPassword_KeyDown);
			this.txtPassword.Visible = false;
			this.txtPassword.TabIndex = 2;
			// 
			// chkRememberMe
			// 
			ypos = this.txtPassword.Top + this.txtPassword.Height + 2;
			this.chkRememberMe.Location = new System.Drawing.Point(spacer, ypos);
			this.chkRememberMe.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.chkRememberMe.Size = new System.Drawing.Size(232, 20);
			this.chkRememberMe.Text = "Remember Me";
			this.chkRememberMe.CheckStateChanged += new System.EventHandler(this.chkRememberMe_CheckStateChanged);
			this.chkRememberMe.Visible = false;
			this.chkRememberMe.TabIndex = 3;
		}

		private void AddCredentialsControls()
		{
			this.Controls.Add(this.lblUsername);
			this.Controls.Add(this.txtUserName);
			this.Controls.Add(this.txtPassword);
			this.Controls.Add(this.chkRememberMe);
		}

		private void InitCredentials()
		{
			this.lblUsername.Visible = true;
			this.txtUserName.Visible = true;
			this.txtPassword.Visible = true;
			this.chkRememberMe.Visible = true;

			//set focus
			this.txtUserName.Focus();

			//populate
			this.txtUserName.Text = parent.MySettings.GetSetting("UserName","<NewsGator Username>");
			this.txtPassword.Text = ZalbeRio.GoPPC.Utils.Crypto.Simple.decrypt(parent.MySettings.GetSetting("Password",""));

			bool remember = true;
			if (parent.MySettings.GetSetting("RememberMe", "true").ToUpper() == "FALSE")
			{
				remember = false; 
			}
			// When this changes the state, chkRememberMe_CheckStateChanged raises credsChange.
			// From then on, every view change rebuilds the credentials from the boxes.
			this.chkRememberMe.Checked = (remember);
		}


		private void chkRememberMe_CheckStateChanged(object sender, System.EventArgs e)
		{
			this.credsChange = true;
		}

		private void txtUserName_LostFocus(object sender, System.EventArgs e)
		{
			this.inputPanel.Enabled = false;
		}

		private void txtUserName_GotFocus(object sender, System.EventArgs e)
		{
			// The soft input panel opens on focus only when Keyboard.IsKeyboard returns false.
			// Leaving the box closes it again.
			if (!ZalbeRio.GoPPC.Controls.Keyboard.IsKeyboard(ZalbeRio.GoPPC.Controls.Keyboard.CheckMethod.kRegistry))
			{
				this.inputPanel.Enabled = true;
			}
		}
		
		private void txtUserName_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Any key press counts as a change, even one that leaves the text the same.
			this.credsChange = true;
		}

		private void txtPassword_LostFocus(object sender, System.EventArgs e)
		{
			this.inputPanel.Enabled = false;
		}

		private void txtPassword_GotFocus(object sender, System.EventArgs e)
		{
			if (!ZalbeRio.GoPPC.Controls.Keyboard.IsKeyboard(ZalbeRio.GoPPC.Controls.Keyboard.CheckMethod.kRegistry))
			{
				this.inputPanel.Enabled = true;
			}
		}
		
		private void txtPassword_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			this.credsChange = true;
		}
		#endregion

		#region "Feeds"
		/// <summary>
		/// Builds the Feeds view with a label, a path box and a space bar, stacked from y = 29 like
		/// the other views.
		/// </summary>
		private void CreateFeeds()
		{
			this.lblFeedsStorageLocation = new System.Windows.Forms.Label();
			this.txtFeedsStorageLocation = new System.Windows.Forms.TextBox();
			this.pbrFeedsSpace = new System.Windows.Forms.ProgressBar();

			// 
			// lblFeedsStorageLocation
			// 
			int spacer = 4;
			int ypos = this.pnlHeading.Top + 2;
			this.lblFeedsStorageLocation.Location = new System.Drawing.Point(spacer, ypos);
			this.lblFeedsStorageLocation.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.lblFeedsStorageLocation.Size = new System.Drawing.Size(232, 20);
			this.lblFeedsStorageLocation.Text = "Storage Location:";
			this.lblFeedsStorageLocation.Visible = false;

			ypos = this.lblFeedsStorageLocation.Top + this.lblFeedsStorageLocation.Height + 2;
			// 
			// txtFeedsStorageLocation
			// 
			this.txtFeedsStorageLocation.Location = new System.Drawing.Point(spacer, ypos);
			this.txtFeedsStorageLocation.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			// Read-only, so the path changes only through the directory picker on the Feeds menu.
			this.txtFeedsStorageLocation.ReadOnly = true;
			this.txtFeedsStorageLocation.Size = new System.Drawing.Size(232, 21);
			this.txtFeedsStorageLocation.TextChanged += new System.EventHandler(this.txtFeedsStorageLocation_TextChanged);
			this.txtFeedsStorageLocation.Visible = false;
			this.txtFeedsStorageLocation.TabIndex = 1;

			ypos = this.txtFeedsStorageLocation.Top + this.txtFeedsStorageLocation.Height + 2;
			// 
			// pbrFeedsSpace
			// 
			this.pbrFeedsSpace.Location = new System.Drawing.Point(spacer, ypos);
			this.pbrFeedsSpace.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.pbrFeedsSpace.Size = new System.Drawing.Size(232, 20);
			this.pbrFeedsSpace.Visible = false;
		}

		private void AddFeedsControls()
		{
			this.Controls.Add(this.lblFeedsStorageLocation);
			this.Controls.Add(this.txtFeedsStorageLocation);
			this.Controls.Add(this.pbrFeedsSpace);
		}

		private void InitFeeds()
		{
			this.lblFeedsStorageLocation.Visible = true;
			this.txtFeedsStorageLocation.Visible = true;
			this.pbrFeedsSpace.Visible = true;
			
			//set focus
			this.txtFeedsStorageLocation.Focus();

			// Falls back to the folder of the executable module when no FeedStorage setting
			// exists.
			string storageLoc = parent.MySettings.GetSetting("FeedStorage", System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));
			
			// The return skips the lines below because the picker handler fills in the text and the
			// bar itself, as in InitEnclosures.
			if (storageLoc.Length == 0)
			{
				//force the user to set-up storage
				mnuFeedsChangeStorage_Click(this, null);

				return;
			}
			else
			{
				// Only the last comma-separated entry is used; for example, "first,second" gives
				// "second". InitEnclosures and mnuClearCache_Click read their storage setting the
				// same way.
				string[] items = storageLoc.Split(',');
				storageLoc = items[items.Length - 1];
			}

			// Setting the text raises txtFeedsStorageLocation_TextChanged, so feedsChange is set
			// by simply opening the view.
			this.txtFeedsStorageLocation.Text = storageLoc;
			this.SetFeedsProgressBarLevel(storageLoc);
		}

		private void txtFeedsStorageLocation_TextChanged(object sender, System.EventArgs e)
		{
			this.feedsChange = true;
		}

		/// <summary>
		/// Fills the bar with the share of space in use. For example, 30 free of 120 gives
		/// floor(25) = 25 percent free, and the bar shows 100 - 25 = 75.
		/// </summary>
		private void SetFeedsProgressBarLevel(string storageLocation)
		{
			ulong free;
			ulong total;

			Globals.GetStorageInfo(storageLocation, out free, out total);

			// If total is 0 and free is 0, the ratio is NaN. NaN passes both range tests, and
			// Convert.ToInt32 then throws.
			double freeDouble = Convert.ToDouble(free);
			double totalDouble = Convert.ToDouble(total);

			// The clamp keeps the value inside the ProgressBar's default range of 0 to 100, whose
			// setter throws outside it.
			double pctFree = Math.Floor((freeDouble / totalDouble) * 100);
			if (pctFree > 100)
			{
				pctFree = 100;
			}
			else if (pctFree < 0)
			{
				pctFree = 0;
			}

			//need to reverse for display
			pctFree = 100 - pctFree;

			this.pbrFeedsSpace.Value = Convert.ToInt32(pctFree);
		}

		/// <summary>
		/// There is no catch here, so an exception from the picker or the storage query reaches the
		/// caller after finally resets the cursor. When InitFeeds is the caller, the exception goes
		/// on through BuildView.
		/// </summary>
		private void mnuFeedsChangeStorage_Click(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			
			try
			{
				FrmDirectoryPicker frm = new FrmDirectoryPicker(this,this.txtFeedsStorageLocation.Text);
				
				if (DialogResult.OK == frm.ShowDialog())
				{
					// Only an OK result is accepted here, while the media picker handler accepts
					// any result other than Cancel.
					string newDir = frm.Directory.Trim();
					// Only a different directory is stored and raises persistChanges. Picking the
					// same one changes nothing.
					if (newDir.CompareTo(this.txtFeedsStorageLocation.Text.Trim()) != 0)
					{
						this.txtFeedsStorageLocation.Text = newDir;
						this.SetFeedsProgressBarLevel(this.txtFeedsStorageLocation.Text);
						// Stored straight from the Feeds view itself. It reaches the settings file
						// when the form later closes from HOME.
						parent.MySettings.SetSetting("FeedStorage",newDir);
						this.persistChanges = true;
					}
				}
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Opens the Feed Options page. Save or Cancel there comes back to Feeds and not to HOME.
		/// </summary>
		private void mnuFeedsOptions_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.BuildView(View.FEEDS_OPTIONS);
			}
			catch(Exception ex)
			{
				string info = "Could not show settings: " + ex.Message;
				MessageBox.Show(info, "Settings", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			}
		}
		#endregion

		#region "Media"
		/// <summary>
		/// Builds the Media view with the same layout as the Feeds view: label at 29, path box at
		/// 51, bar at 74.
		/// </summary>
		private void CreateEnclosures()
		{
			this.lblEnclosureStorageLocation = new System.Windows.Forms.Label();
			this.txtEnclosureStorageLocation = new System.Windows.Forms.TextBox();
			this.pbrEnclosureSpace = new System.Windows.Forms.ProgressBar();

			// 
			// lblEnclosureStorageLocation
			// 
			int spacer = 4;
			int ypos = this.pnlHeading.Top + 2;
			this.lblEnclosureStorageLocation.Location = new System.Drawing.Point(spacer,ypos);
			this.lblEnclosureStorageLocation.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.lblEnclosureStorageLocation.Size = new System.Drawing.Size(232, 20);
			this.lblEnclosureStorageLocation.Text = "Storage Location:";
			this.lblEnclosureStorageLocation.Visible = false;

			ypos = this.lblEnclosureStorageLocation.Top + this.lblEnclosureStorageLocation.Height + 2;
			// 
			// txtEnclosureStorageLocation
			// 
			this.txtEnclosureStorageLocation.Location = new System.Drawing.Point(spacer, ypos);
			this.txtEnclosureStorageLocation.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			// Read-only, so the only way to change the path is the Change Storage Location menu
			// item.
			this.txtEnclosureStorageLocation.ReadOnly = true;
			this.txtEnclosureStorageLocation.Size = new System.Drawing.Size(232, 21);
			this.txtEnclosureStorageLocation.TextChanged += new System.EventHandler(this.txtEnclosureStorageLocation_TextChanged);
			this.txtEnclosureStorageLocation.Visible = false;
			this.txtEnclosureStorageLocation.TabIndex = 1;

			ypos = this.txtEnclosureStorageLocation.Top + this.txtEnclosureStorageLocation.Height + 2;
			// 
			// pbrEnclosureSpace
			// 
			this.pbrEnclosureSpace.Location = new System.Drawing.Point(spacer, ypos);
			this.pbrEnclosureSpace.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.pbrEnclosureSpace.Size = new System.Drawing.Size(232, 20);
			this.pbrEnclosureSpace.Visible = false;
		}

		private void AddEnclosuresControls()
		{
			this.Controls.Add(this.lblEnclosureStorageLocation);
			this.Controls.Add(this.txtEnclosureStorageLocation);
			this.Controls.Add(this.pbrEnclosureSpace);
		}

		private void InitEnclosures()
		{
			this.lblEnclosureStorageLocation.Visible = true;
			this.txtEnclosureStorageLocation.Visible = true;
			this.pbrEnclosureSpace.Visible = true;
			
			//set focus
			this.txtEnclosureStorageLocation.Focus();

			// Unlike feeds, this setting has no default folder, so the first visit with nothing
			// stored goes straight to the picker.
			string storageLoc = parent.MySettings.GetSetting("EnclosureStorage", String.Empty);
			
			// With no media storage set, the picker opens at once. The return skips the lines
			// below because the picker handler fills in the text and the bar itself.
			if (storageLoc.Length == 0)
			{
				//force the user to set-up storage
				mnuEnclosuresChangeLocation_Click(this,null);
				
				return;
			}
			else
			{
				string[] items = storageLoc.Split(',');
				storageLoc = items[items.Length - 1];
			}

			this.txtEnclosureStorageLocation.Text = storageLoc;
			this.SetEnclosureProgressBarLevel(storageLoc);
		}

		private void txtEnclosureStorageLocation_TextChanged(object sender, System.EventArgs e)
		{
			this.enclosuresChange = true;
		}

		/// <summary>
		/// Uses the same used-space arithmetic as SetFeedsProgressBarLevel. For example, 200 free
		/// of 800 shows 100 - 25 = 75.
		/// </summary>
		private void SetEnclosureProgressBarLevel(string storageLocation)
		{
			// An empty location shows a full bar without querying storage.
			if (storageLocation.Length == 0)
			{
				this.pbrEnclosureSpace.Value = 100;
				return;
			}

			ulong free;
			ulong total;

			Globals.GetStorageInfo(storageLocation, out free, out total);

			double freeDouble = Convert.ToDouble(free);
			double totalDouble = Convert.ToDouble(total);

			double pctFree = Math.Floor((freeDouble / totalDouble) * 100);
			if (pctFree > 100)
			{
				pctFree = 100;
			}
			else if (pctFree < 0)
			{
				pctFree = 0;
			}

			//need to reverse for display
			pctFree = 100 - pctFree;

			this.pbrEnclosureSpace.Value = Convert.ToInt32(pctFree);
		}

		private void mnuEnclosuresOptions_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.BuildView(View.MEDIA_OPTIONS);
			}
			catch(Exception ex)
			{
				string info = "Could not show settings: " + ex.Message;
				MessageBox.Show(info, "Settings", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			}
		}

		private void mnuEnclosuresChangeLocation_Click(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;

			// Errors, including ones from the picker or from the storage query, are dropped
			// without a message, and the view keeps its old path.
			try
			{
				FrmDirectoryPicker frm = new FrmDirectoryPicker(this,this.txtEnclosureStorageLocation.Text);
				
				// Any result other than Cancel is accepted, and the choice is stored even when it
				// is unchanged.
				if (DialogResult.Cancel != frm.ShowDialog())
				{
					// Stored from the Media view itself, with no Save step. The value reaches the
					// file when the form later closes from HOME.
					parent.MySettings.SetSetting("EnclosureStorage",frm.Directory.Trim());
					this.txtEnclosureStorageLocation.Text = frm.Directory.Trim();
					this.SetEnclosureProgressBarLevel(this.txtEnclosureStorageLocation.Text);
					this.persistChanges = true;
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Works from the stored setting, not from the text box, and uses its last comma-separated
		/// entry like InitEnclosures. With nothing stored it does nothing, and it never reports
		/// what it removed.
		/// </summary>
		private void mnuClearCache_Click(object sender, System.EventArgs e)
		{
			try
			{
				string storageLoc = parent.MySettings.GetSetting("EnclosureStorage", String.Empty);
			
				if (storageLoc.Length > 0)
				{
					string[] items = storageLoc.Split(',');
					storageLoc = items[items.Length - 1];

					// Only files directly inside the tmp folder are deleted, and subfolders stay.
					// Errors are caught per file, so one file that cannot be deleted does not stop
					// the rest.
					if (Directory.Exists(storageLoc + "\\tmp"))
					{
						// The folder's path is the storage location plus "\tmp". For example, a
						// location of "\Media" empties "\Media\tmp".
						string[] files = Directory.GetFiles(storageLoc + "\\tmp");
						foreach(string filePath in files)
						{
							try
							{
								File.Delete(filePath);
							}
							catch(Exception){}
						}
					}
				}
			}
			catch(Exception)
			{
			}
		}
		#endregion

		#region "Feeds Options"
		private void CreateFeedsOptions()
		{
			this.chkMarkFeedReadOnNavigation = new System.Windows.Forms.CheckBox();
			// 
			// chkMarkFeedReadOnNavigation
			// 
			int spacer = 4;
			int ypos = this.pnlHeading.Top + 2;
			this.chkMarkFeedReadOnNavigation.Location = new System.Drawing.Point(spacer, ypos);
			this.chkMarkFeedReadOnNavigation.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.chkMarkFeedReadOnNavigation.Size = new System.Drawing.Size(232, 20);
			this.chkMarkFeedReadOnNavigation.Text = "Mark read after navigating through";
			this.chkMarkFeedReadOnNavigation.CheckStateChanged += new System.EventHandler(this.chkMarkFeedReadOnNavigation_CheckStateChanged);
			this.chkMarkFeedReadOnNavigation.Visible = false;
			this.chkMarkFeedReadOnNavigation.TabIndex = 1;
		}

		private void AddFeedsOptionsControls()
		{
			this.Controls.Add(this.chkMarkFeedReadOnNavigation);
		}

		/// <summary>
		/// The option is on unless "false" is stored, so a missing setting shows the box checked.
		/// </summary>
		private void InitFeedsOptions()
		{
			this.chkMarkFeedReadOnNavigation.Visible = true;
			
			//set focus
			this.chkMarkFeedReadOnNavigation.Focus();

			//populate
			bool markFeedRead = true;
			if (parent.MySettings.GetSetting("MarkFeedReadOnNavigation", "true").ToUpper() == "FALSE")
			{
				markFeedRead = false; 
			}
			this.chkMarkFeedReadOnNavigation.Checked = (markFeedRead);
		}

		private void chkMarkFeedReadOnNavigation_CheckStateChanged(object sender, System.EventArgs e)
		{
		}
		#endregion

		#region "Browser"
		/// <summary>
		/// Builds the Web Browser view. The method list and Show Images sit 20 pixels further
		/// right, at x = 24, under chkSqueeze, whose check state enables them.
		/// </summary>
		private void CreateBrowser()
		{
			this.chkSqueeze = new System.Windows.Forms.CheckBox();
			this.cboSqueezeMethod = new System.Windows.Forms.ComboBox();
			this.chkShowImages = new System.Windows.Forms.CheckBox();
			this.chkUseDefaultBrowser = new System.Windows.Forms.CheckBox();
			// 
			// chkSqueeze
			// 
			int spacer = 4;
			int ypos = this.pnlHeading.Top + 2;
			this.chkSqueeze.Location = new System.Drawing.Point(spacer,ypos);
			this.chkSqueeze.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.chkSqueeze.Size = new System.Drawing.Size(232, 20);
			this.chkSqueeze.Text = "Format web pages for mobile";
			this.chkSqueeze.CheckStateChanged += new System.EventHandler(this.chkSqueeze_CheckStateChanged);
			this.chkSqueeze.Visible = false;
			this.chkSqueeze.TabIndex = 1;
			ypos = this.chkSqueeze.Top + this.chkSqueeze.Height + 2;
			// 
			// cboSqueezeMethod
			// 
			this.cboSqueezeMethod.Items.Add("Skweezer");
			this.cboSqueezeMethod.Items.Add("Google");

			this.cboSqueezeMethod.Location = new System.Drawing.Point(spacer + 20,ypos);
			this.cboSqueezeMethod.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.cboSqueezeMethod.Size = new System.Drawing.Size(192, 22);
			this.cboSqueezeMethod.SelectedIndexChanged += new System.EventHandler(this.cboSqueezeMethod_SelectedIndexChanged);
			this.cboSqueezeMethod.GotFocus += new System.EventHandler(this.cboSqueezeMethod_GotFocus);
			this.cboSqueezeMethod.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cboSqueezeMethod_KeyDown);
			this.cboSqueezeMethod.Visible = false;
			this.cboSqueezeMethod.TabIndex = 2;
			ypos = this.cboSqueezeMethod.Top + this.cboSqueezeMethod.Height + 2;
			// 
			// chkShowImages
			// 
			this.chkShowImages.Location = new System.Drawing.Point(spacer + 20, ypos);
			this.chkShowImages.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.chkShowImages.Size = new System.Drawing.Size(192, 20);
			this.chkShowImages.Text = "Show Images";
			this.chkShowImages.CheckStateChanged += new System.EventHandler(this.chkShowImages_CheckStateChanged);
			this.chkShowImages.Visible = false;
			this.chkShowImages.TabIndex = 3;

			ypos = this.chkShowImages.Top + this.chkShowImages.Height + 2;
			// 
			// chkUseDefaultBrowser
			// 
			this.chkUseDefaultBrowser.Location = new System.Drawing.Point(spacer, ypos);
			this.chkUseDefaultBrowser.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.chkUseDefaultBrowser.Size = new System.Drawing.Size(192, 20);
			this.chkUseDefaultBrowser.Text = "Open Links w/ Default Browser";
			this.chkUseDefaultBrowser.CheckStateChanged += new System.EventHandler(this.chkUseDefaultBrowser_CheckStateChanged);
			this.chkUseDefaultBrowser.Visible = false;
			this.chkUseDefaultBrowser.TabIndex = 4;
		}

		private void AddBrowserControls()
		{
			this.Controls.Add(this.chkSqueeze);
			this.Controls.Add(this.cboSqueezeMethod);
			this.Controls.Add(this.chkShowImages);
			this.Controls.Add(this.chkUseDefaultBrowser);
		}

		private void InitBrowser()
		{
			this.chkSqueeze.Visible = true;
			this.cboSqueezeMethod.Visible = true;
			this.chkShowImages.Visible = true;
			this.chkUseDefaultBrowser.Visible = true;
			
			//set focus
			this.chkSqueeze.Focus();

			//populate
			bool squeeze = false;
			// Page formatting and images are off unless "true" is stored. This is the reverse of
			// the default-true settings on the other views.
			if (parent.MySettings.GetSetting("SqueezeWebPages", "false").ToUpper() == "TRUE")
			{
				squeeze = true; 
			}

			// A non-numeric stored value makes Convert.ToInt32 throw before any control on the
			// view has been loaded.
			int squeezeMethod = Convert.ToInt32(parent.MySettings.GetSetting("SqueezeWebPagesMethod", "0"));

			bool showImages = false;
			if (parent.MySettings.GetSetting("ShowImages", "false").ToUpper() == "TRUE")
			{
				showImages = true;
			}

			// When this changes the state, chkSqueeze_CheckStateChanged sets the enabled state as
			// well. The block below covers the case where the state does not change.
			this.chkSqueeze.Checked = (squeeze);
			// The method list and image option are enabled only while page formatting is on,
			// matching chkSqueeze_CheckStateChanged.
			if (this.chkSqueeze.Checked)
			{
				this.cboSqueezeMethod.Enabled = true;
				this.chkShowImages.Enabled = true;
			}
			else
			{
				this.cboSqueezeMethod.Enabled = false;
				this.chkShowImages.Enabled = false;
			}

			// Setting SelectedIndex throws ArgumentOutOfRangeException if the stored index is not
			// -1 or an index of the two items.
			this.cboSqueezeMethod.SelectedIndex = squeezeMethod;

			this.chkShowImages.Checked = (showImages);
		
			bool defaultBrowser = false;
			// Opening links in the default browser is on when nothing is stored.
			if (parent.MySettings.GetSetting("UseDefaultBrowser", "true").ToUpper() == "TRUE")
			{
				defaultBrowser = true; 
			}
			this.chkUseDefaultBrowser.Checked = (defaultBrowser);
		}

		private void chkShowImages_CheckStateChanged(object sender, System.EventArgs e)
		{
			this.browserChange = true;
		}
		
		private void chkUseDefaultBrowser_CheckStateChanged(object sender, System.EventArgs e)
		{
			this.browserChange = true;
		}

		/// <summary>
		/// Besides raising browserChange, this keeps the method list and image option usable only
		/// while page formatting is checked.
		/// </summary>
		private void chkSqueeze_CheckStateChanged(object sender, System.EventArgs e)
		{
			this.browserChange = true;
			if (((CheckBox) sender).Checked)
			{
				this.cboSqueezeMethod.Enabled = true;
				this.chkShowImages.Enabled = true;
			}
			else
			{
				this.cboSqueezeMethod.Enabled = false;
				this.chkShowImages.Enabled = false;
			}

		}

		private void cboSqueezeMethod_GotFocus(object sender, System.EventArgs e)
		{
		}

		private void cboSqueezeMethod_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.browserChange = true;
		}

		private void cboSqueezeMethod_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
		}
		#endregion

		#region "User Interface"
		/// <summary>
		/// Builds the User Interface view as six checkboxes in one column from y = 29, each 22
		/// pixels below the one before.
		/// </summary>
		private void CreateUserInterface()
		{
			this.chkMaxPostsPerFeed = new System.Windows.Forms.CheckBox();
			this.chkPostsDescending = new System.Windows.Forms.CheckBox();
			this.chkAutoFetchFeed = new System.Windows.Forms.CheckBox();
			this.chkDaySeparatorFeedItems = new CheckBox();
			this.chkDaySeparatorRiver = new CheckBox();
			this.chkScrollArticleTitles = new CheckBox();

			//
			// chkMaxPostsPerFeed
			//
			int spacer = 4;
			int ypos = this.pnlHeading.Top + 2;
			// A starting state only. InitUserInterface sets every box from the settings on each
			// visit.
			this.chkMaxPostsPerFeed.Checked = true;
			this.chkMaxPostsPerFeed.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkMaxPostsPerFeed.Location = new System.Drawing.Point(spacer, ypos);
			this.chkMaxPostsPerFeed.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.chkMaxPostsPerFeed.Size = new System.Drawing.Size(232, 20);
			this.chkMaxPostsPerFeed.Text = "Maximum of 50 posts per feed";
			this.chkMaxPostsPerFeed.CheckStateChanged += new System.EventHandler(this.chkMaxPostsPerFeed_CheckStateChanged);
			this.chkMaxPostsPerFeed.Visible = false;
			this.chkMaxPostsPerFeed.TabIndex = 1;
			ypos = this.chkMaxPostsPerFeed.Top + this.chkMaxPostsPerFeed.Height + 2;
			//
			// chkPostsDescending
			//
			this.chkPostsDescending.Checked = true;
			this.chkPostsDescending.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkPostsDescending.Location = new System.Drawing.Point(spacer, ypos);
			this.chkPostsDescending.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.chkPostsDescending.Size = new System.Drawing.Size(232, 20);
			this.chkPostsDescending.Text = "Sort posts by descending date";
			this.chkPostsDescending.CheckStateChanged += new System.EventHandler(this.chkPostsDescending_CheckStateChanged);
			this.chkPostsDescending.Visible = false;
			this.chkPostsDescending.TabIndex = 2;

			ypos = this.chkPostsDescending.Top + this.chkPostsDescending.Height + 2;
			//
			// chkAutoFetchFeed
			//
			this.chkAutoFetchFeed.Location = new System.Drawing.Point(spacer, ypos);
			this.chkAutoFetchFeed.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.chkAutoFetchFeed.Size = new System.Drawing.Size(232, 20);
			this.chkAutoFetchFeed.Text = "Auto update feed when viewed";
			this.chkAutoFetchFeed.CheckStateChanged += new System.EventHandler(this.chkAutoFetchFeed_CheckStateChanged);
			this.chkAutoFetchFeed.Visible = false;
			this.chkAutoFetchFeed.TabIndex = 3;
			ypos = this.chkAutoFetchFeed.Top + this.chkAutoFetchFeed.Height + 2;

			//
			// chkDaySeparatorFeedItems
			//
			this.chkDaySeparatorFeedItems.Location = new System.Drawing.Point(spacer, ypos);
			this.chkDaySeparatorFeedItems.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.chkDaySeparatorFeedItems.Size = new System.Drawing.Size(232, 20);
			this.chkDaySeparatorFeedItems.Text = "Show day separator in feed view";
			this.chkDaySeparatorFeedItems.CheckStateChanged += new System.EventHandler(this.chkDaySeparatorFeedItems_CheckStateChanged);
			this.chkDaySeparatorFeedItems.Visible = false;
			this.chkDaySeparatorFeedItems.TabIndex = 4;
			ypos = this.chkDaySeparatorFeedItems.Top + this.chkDaySeparatorFeedItems.Height + 2;

			//
			// chkDaySeparatorRiver
			//
			this.chkDaySeparatorRiver.Location = new System.Drawing.Point(spacer, ypos);
			this.chkDaySeparatorRiver.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.chkDaySeparatorRiver.Size = new System.Drawing.Size(232, 20);
			this.chkDaySeparatorRiver.Text = "Show day separator in river view";
			this.chkDaySeparatorRiver.CheckStateChanged += new System.EventHandler(this.chkDaySeparatorRiver_CheckStateChanged);
			this.chkDaySeparatorRiver.Visible = false;
			this.chkDaySeparatorRiver.TabIndex = 5;
			ypos = this.chkDaySeparatorRiver.Top + this.chkDaySeparatorRiver.Height + 2;

			//
			// chkScrollArticleTitles
			//
			this.chkScrollArticleTitles.Location = new System.Drawing.Point(spacer, ypos);
			this.chkScrollArticleTitles.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.chkScrollArticleTitles.Size = new System.Drawing.Size(232, 20);
			this.chkScrollArticleTitles.Text = "Auto scroll article titles";
			this.chkScrollArticleTitles.CheckStateChanged += new System.EventHandler(this.chkScrollArticleTitles_CheckStateChanged);
			this.chkScrollArticleTitles.Visible = false;
			this.chkScrollArticleTitles.TabIndex = 6;
		}

		private void AddUserInterfaceControls()
		{
			this.Controls.Add(this.chkMaxPostsPerFeed);
			this.Controls.Add(this.chkPostsDescending);
			this.Controls.Add(this.chkAutoFetchFeed);
			this.Controls.Add(this.chkDaySeparatorFeedItems);
			this.Controls.Add(this.chkDaySeparatorRiver);
			this.Controls.Add(this.chkScrollArticleTitles);
		}

		private void InitUserInterface()
		{
			this.chkMaxPostsPerFeed.Visible = true;
			this.chkPostsDescending.Visible = true;
			this.chkAutoFetchFeed.Visible = true;
			this.chkDaySeparatorFeedItems.Visible = true;
			this.chkDaySeparatorRiver.Visible = true;
			this.chkScrollArticleTitles.Visible = true;
			
			//set focus
			this.chkMaxPostsPerFeed.Focus();

			//populate
			bool maxPosts = true;
			// The boxes here follow the shared rule that only a stored "false" unchecks them. The
			// feed day separator below is the one with a false default.
			if (parent.MySettings.GetSetting("MaximumPostsPerFeedEnabled", "true").ToUpper() == "FALSE")
			{
				maxPosts = false; 
			}
			this.chkMaxPostsPerFeed.Checked = (maxPosts);

			bool descending = true;
			if (parent.MySettings.GetSetting("SortPostsDescendingDate", "true").ToUpper() == "FALSE")
			{
				descending = false; 
			}
			this.chkPostsDescending.Checked = (descending);

			bool autoFetch = true;
			if (parent.MySettings.GetSetting("UpdateFeedOnAccess", "true").ToUpper() == "FALSE")
			{
				autoFetch = false; 
			}
			this.chkAutoFetchFeed.Checked = (autoFetch);

			bool daySepFeed = true;
			// The default here is "false", so a missing setting shows unchecked. Any stored value
			// other than "false" shows checked.
			if (parent.MySettings.GetSetting("ShowFeedItemDaySeparator", "false").ToUpper() == "FALSE")
			{
				daySepFeed = false; 
			}
			this.chkDaySeparatorFeedItems.Checked = (daySepFeed);

			bool daySepRiver = true;
			if (parent.MySettings.GetSetting("ShowRiverDaySeparator", "true").ToUpper() == "FALSE")
			{
				daySepRiver = false; 
			}
			this.chkDaySeparatorRiver.Checked = (daySepRiver);

			bool scrollArticle = true;
			if (parent.MySettings.GetSetting("ScrollArticleTitle", "true").ToUpper() == "FALSE")
			{
				scrollArticle = false; 
			}
			this.chkScrollArticleTitles.Checked = (scrollArticle);
		}


		private void chkScrollArticleTitles_CheckStateChanged(object sender, System.EventArgs e)
		{
			this.uiChange = true;
		}

		private void chkDaySeparatorRiver_CheckStateChanged(object sender, System.EventArgs e)
		{
			this.uiChange = true;
		}

		private void chkDaySeparatorFeedItems_CheckStateChanged(object sender, System.EventArgs e)
		{
			this.uiChange = true;		
		}

		private void chkAutoFetchFeed_CheckStateChanged(object sender, System.EventArgs e)
		{
			this.uiChange = true;
		}

		private void chkPostsDescending_CheckStateChanged(object sender, System.EventArgs e)
		{
			this.uiChange = true;
		}

		private void chkMaxPostsPerFeed_CheckStateChanged(object sender, System.EventArgs e)
		{
			this.uiChange = true;
		}

		#endregion

		#region "Media Options"
		private void CreateEnclosureOptions()
		{
			// The checkbox label describes fetching thumbnails, while the stored key is the
			// inverse flag. The load and the save both flip the value.
			this.chkUseDefaultThumbnailBitmap = new System.Windows.Forms.CheckBox();
			// 
			// chkUseDefaultThumbnailBitmap
			// 
			int spacer = 4;
			int ypos = this.pnlHeading.Top + 2;
			this.chkUseDefaultThumbnailBitmap.Location = new System.Drawing.Point(spacer, ypos);
			this.chkUseDefaultThumbnailBitmap.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.chkUseDefaultThumbnailBitmap.Size = new System.Drawing.Size(232, 20);
			this.chkUseDefaultThumbnailBitmap.Text = "Fetch media thumbnail images";
			this.chkUseDefaultThumbnailBitmap.CheckStateChanged += new System.EventHandler(this.chkUseDefaultThumbnailBitmap_CheckStateChanged);
			this.chkUseDefaultThumbnailBitmap.Visible = false;
			this.chkUseDefaultThumbnailBitmap.TabIndex = 1;
		}

		private void AddEnclosureOptionsControls()
		{
			this.Controls.Add(this.chkUseDefaultThumbnailBitmap);
		}

		private void InitEnclosureOptions()
		{
			this.chkUseDefaultThumbnailBitmap.Visible = true;
			
			//set focus
			this.chkUseDefaultThumbnailBitmap.Focus();

			//populate
			bool useBitmaps = true;
			// A missing setting reads as true, so the box starts unchecked until "false" is
			// stored.
			if (parent.MySettings.GetSetting("UseDefaultThumbnailBitmap", "true").ToUpper() == "FALSE")
			{
				useBitmaps = false; 
			}

			//reverse
			this.chkUseDefaultThumbnailBitmap.Checked = (!useBitmaps);
		}

		private void chkUseDefaultThumbnailBitmap_CheckStateChanged(object sender, System.EventArgs e)
		{
			this.enclosureOptionsChange = true;
		}
		#endregion

		#region "Network Options"
		/// <summary>
		/// Builds the Network view. At the sizes given: SSL at 29, a 2-pixel separator at 51, the
		/// proxy label at 55, its box at 77, the credentials label at 100, and the user name and
		/// password boxes at 122 and 145.
		/// </summary>
		private void CreateNetwork()
		{
			this.lblProxy = new System.Windows.Forms.Label();
			this.chkSSL = new System.Windows.Forms.CheckBox();
			this.txtProxy = new System.Windows.Forms.TextBox();
			this.lblProxyUsername = new System.Windows.Forms.Label();
			this.txtProxyUsername = new System.Windows.Forms.TextBox();
			this.txtProxyPassword = new System.Windows.Forms.TextBox();
			this.pnlSeparator = new System.Windows.Forms.Panel();
			// 
			// chkSSL
			// 
			int spacer = 4;
			int ypos = this.pnlHeading.Top + 2;
			this.chkSSL.Location = new System.Drawing.Point(spacer, ypos);
			this.chkSSL.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.chkSSL.Size = new System.Drawing.Size(232, 20);
			this.chkSSL.Text = "Use SSL";
			this.chkSSL.CheckStateChanged += new System.EventHandler(this.chkSSL_CheckStateChanged);
			this.chkSSL.Visible = false;
			this.chkSSL.TabIndex = 1;
			ypos = this.chkSSL.Top + this.chkSSL.Height + 2;
			// 
			// pnlSeparator
			// 
			this.pnlSeparator.BackColor = System.Drawing.SystemColors.ActiveCaption;
			// The separator runs the full 240 width from x = 0, as a line between the SSL option
			// and the proxy fields.
			this.pnlSeparator.Location = new System.Drawing.Point(0, ypos);
			this.pnlSeparator.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.pnlSeparator.Size = new System.Drawing.Size(240, 2);
			this.pnlSeparator.Visible = false;

			ypos = this.pnlSeparator.Top + this.pnlSeparator.Height + 2;
			// 
			// lblProxy
			// 
			this.lblProxy.Location = new System.Drawing.Point(spacer, ypos);
			this.lblProxy.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.lblProxy.Size = new System.Drawing.Size(232, 20);
			this.lblProxy.Text = "Proxy (name:port)";
			this.lblProxy.Visible = false;

			ypos = this.lblProxy.Top + this.lblProxy.Height + 2;
			// 
			// txtProxy
			// 
			this.txtProxy.Location = new System.Drawing.Point(spacer, ypos);
			this.txtProxy.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.txtProxy.Size = new System.Drawing.Size(232, 21);
			this.txtProxy.LostFocus += new EventHandler(this.txtProxy_LostFocus);
			this.txtProxy.GotFocus += new EventHandler(this.txtProxy_GotFocus);
			this.txtProxy.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtProxy_KeyDown);
			this.txtProxy.Visible = false;
			this.txtProxy.TabIndex = 2;

			ypos = this.txtProxy.Top + this.txtProxy.Height + 2;
			// 
			// lblProxyUsername
			// 
			this.lblProxyUsername.Location = new System.Drawing.Point(spacer, ypos);
			this.lblProxyUsername.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.lblProxyUsername.Size = new System.Drawing.Size(232, 20);
			this.lblProxyUsername.Text = "Username / Password:";
			this.lblProxyUsername.Visible = false;

			ypos = this.lblProxyUsername.Top + this.lblProxyUsername.Height + 2;
			// 
			// txtProxyUsername
			// 
			this.txtProxyUsername.Location = new System.Drawing.Point(spacer, ypos);
			this.txtProxyUsername.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.txtProxyUsername.Size = new System.Drawing.Size(232, 21);
			this.txtProxyUsername.LostFocus += new EventHandler(this.txtProxyUsername_LostFocus);
			this.txtProxyUsername.GotFocus += new EventHandler(this.txtProxyUsername_GotFocus);
			this.txtProxyUsername.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtProxyUsername_KeyDown);
			this.txtProxyUsername.Visible = false;
			this.txtProxyUsername.TabIndex = 3;

			ypos = txtProxyUsername.Top + txtProxyUsername.Height + 2;
			// 
			// txtProxyPassword
			// 
			this.txtProxyPassword.Location = new System.Drawing.Point(spacer, ypos);
			this.txtProxyPassword.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.txtProxyPassword.PasswordChar = '*';
			this.txtProxyPassword.Size = new System.Drawing.Size(232, 21);
			this.txtProxyPassword.LostFocus += new EventHandler(this.txtProxyPassword_LostFocus);
			this.txtProxyPassword.GotFocus += new EventHandler(this.txtProxyPassword_GotFocus);
			this.txtProxyPassword.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtProxyPassword_KeyDown);
			this.txtProxyPassword.Visible = false;
			this.txtProxyPassword.TabIndex = 4;
		}

		private void AddNetworkControls()
		{
			this.Controls.Add(this.chkSSL);
			this.Controls.Add(this.pnlSeparator);
			this.Controls.Add(this.lblProxy);
			this.Controls.Add(this.txtProxy);
			this.Controls.Add(this.lblProxyUsername);
			this.Controls.Add(this.txtProxyUsername);
			this.Controls.Add(this.txtProxyPassword);
		}

		private void InitNetwork()
		{
			this.chkSSL.Visible = true;
			this.pnlSeparator.Visible = true;
			this.lblProxy.Visible = true;
			this.txtProxy.Visible = true;
			this.lblProxyUsername.Visible = true;
			this.txtProxyUsername.Visible = true;
			this.txtProxyPassword.Visible = true;
			
			//set focus
			this.chkSSL.Focus();

			//populate
			bool ssl = true;
			// SSL is on when nothing is stored.
			if (parent.MySettings.GetSetting("SSL", "true").ToUpper() == "FALSE")
			{
				ssl = false; 
			}
			this.chkSSL.Checked = (ssl);
			// The proxy text is shown exactly as stored. Nothing here checks the name:port form
			// that the label asks for.
			this.txtProxy.Text = parent.MySettings.GetSetting("ProxyServer", String.Empty);
			this.txtProxyUsername.Text = parent.MySettings.GetSetting("ProxyUserName", String.Empty);
			this.txtProxyPassword.Text = parent.MySettings.GetSetting("ProxyPassword", String.Empty);
		}

		private void chkSSL_CheckStateChanged(object sender, System.EventArgs e)
		{
			this.networkChange = true;
		}

		private void txtProxy_GotFocus(object sender, System.EventArgs e)
		{
			if (!ZalbeRio.GoPPC.Controls.Keyboard.IsKeyboard(ZalbeRio.GoPPC.Controls.Keyboard.CheckMethod.kRegistry))
			{
				this.inputPanel.Enabled = true;
			}
		}
		
		private void txtProxy_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			this.networkChange = true;
		}

		private void txtProxy_LostFocus(object sender, System.EventArgs e)
		{
			this.inputPanel.Enabled = false;
		}

		private void txtProxyUsername_GotFocus(object sender, System.EventArgs e)
		{
			if (!ZalbeRio.GoPPC.Controls.Keyboard.IsKeyboard(ZalbeRio.GoPPC.Controls.Keyboard.CheckMethod.kRegistry))
			{
				this.inputPanel.Enabled = true;
			}
		}
		
		private void txtProxyUsername_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			this.networkChange = true;
		}

		private void txtProxyUsername_LostFocus(object sender, System.EventArgs e)
		{
			this.inputPanel.Enabled = false;
		}

		private void txtProxyPassword_GotFocus(object sender, System.EventArgs e)
		{
			if (!ZalbeRio.GoPPC.Controls.Keyboard.IsKeyboard(ZalbeRio.GoPPC.Controls.Keyboard.CheckMethod.kRegistry))
			{
				this.inputPanel.Enabled = true;
			}
		}
		
		private void txtProxyPassword_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			this.networkChange = true;
		}

		private void txtProxyPassword_LostFocus(object sender, System.EventArgs e)
		{
			this.inputPanel.Enabled = false;
		}
		#endregion

		#region "Version"
		/// <summary>
		/// Builds the read-only Version view that the Current item on HOME opens.
		/// </summary>
		private void CreateVersion()
		{
			this.lblVersion = new System.Windows.Forms.Label();
			this.txtVersion = new System.Windows.Forms.TextBox();
			this.lblPlatform = new System.Windows.Forms.Label();

			// 
			// lblVersion
			// 
			int spacer = 4;
			int ypos = this.pnlHeading.Top + 2;
			this.lblVersion.Location = new System.Drawing.Point(spacer, ypos);
			this.lblVersion.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.lblVersion.Size = new System.Drawing.Size(232, 20);
			this.lblVersion.Text = "Version:";
			this.lblVersion.Visible = false;

			ypos = this.lblVersion.Top + this.lblVersion.Height + 2;
			// 
			// txtVersion
			// 
			this.txtVersion.Location = new System.Drawing.Point(spacer, ypos);
			this.txtVersion.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.txtVersion.ReadOnly = true;
			this.txtVersion.Size = new System.Drawing.Size(232, 21);
			this.txtVersion.Visible = false;
			this.txtVersion.TabIndex = 1;

			ypos = this.txtVersion.Top + this.txtVersion.Height + 2;
			// 
			// lblPlatform
			// 
			this.lblPlatform.Location = new System.Drawing.Point(spacer, ypos);
			this.lblPlatform.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.lblPlatform.Size = new System.Drawing.Size(232, 20);
			this.lblPlatform.Text = "";
			this.lblPlatform.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.lblPlatform.Visible = false;
		}

		private void AddVersionControls()
		{
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.txtVersion);
		}

		private void InitVersion()
		{
			this.lblVersion.Visible = true;
			this.txtVersion.Visible = true;
			
			//set focus
			this.txtVersion.Focus();

			//populate
			string tmp = this.GetAppVersion(true);
			if (tmp.Length == 0)
			{
				// The same placeholder text that mnuVersionCheckForNew_Click uses when the version
				// cannot be read.
				tmp = "<could not determine current application version>";
			}
			this.txtVersion.Text = tmp;

			string appPlatform = this.GetAppPlatform();
			this.lblPlatform.Text = appPlatform;
		}
		#endregion

		#region "Locations"
		private void CreateLocations()
		{
			this.lblLocations = new System.Windows.Forms.Label();
			this.cboLocations = new System.Windows.Forms.ComboBox();
			// 
			// lblLocations
			// 
			int spacer = 4;
			int ypos = this.pnlHeading.Top + 2;
			this.lblLocations.Location = new System.Drawing.Point(spacer, ypos);
			this.lblLocations.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.lblLocations.Size = new System.Drawing.Size(232, 20);
			this.lblLocations.Text = "Current Location:";
			this.lblLocations.Visible = false;

			ypos = this.lblLocations.Top + this.lblLocations.Height + 2;
			// 
			// cboLocations
			// 
			this.cboLocations.DisplayMember = "name";
			this.cboLocations.ValueMember = "id";
			this.cboLocations.Location = new System.Drawing.Point(spacer, ypos);
			this.cboLocations.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.cboLocations.Size = new System.Drawing.Size(232, 22);
			this.cboLocations.SelectedIndexChanged += new System.EventHandler(this.cboLocations_SelectedIndexChanged);
			this.cboLocations.Visible = false;
			this.cboLocations.TabIndex = 1;
		}

		private void AddLocationsControls()
		{
			this.Controls.Add(this.lblLocations);
			this.Controls.Add(this.cboLocations);
		}

		private void InitLocations()
		{
			this.lblLocations.Visible = true;
			this.cboLocations.Visible = true;

			//set focus
			this.cboLocations.Focus();

			// Passing false means the box shows the saved location name on entry, not whatever was
			// selected on an earlier visit.
			this.RefreshLocations(false);
		}

		/// <summary>
		/// With saveState set and an item selected, the text shown before the refresh is kept.
		/// Otherwise the saved location name, or its fixed default, is put back. The list is
		/// rebuilt from the shared locations list each time.
		/// </summary>
		private void RefreshLocations(bool saveState)
		{
			//store the combo box for refresh
			string current = string.Empty;
			// Text is read only while an item is selected, so text typed without a selection is
			// not carried over.
			if (this.cboLocations.Items.Count > 0 && this.cboLocations.SelectedIndex >= 0)
			{
				current = this.cboLocations.Text;
			}

			// Clearing and refilling the box can raise cboLocations_SelectedIndexChanged, and with
			// it locationsChange, without any user action.
			this.cboLocations.Items.Clear();

			foreach (ngLocation l in this.locations)
			{
				this.cboLocations.Items.Add(l);
			}

			// With an empty list, nothing is selected and the saved location is not shown.
			if (this.cboLocations.Items.Count > 0)
			{
				try
				{
					if (saveState && current.Length > 0)
					{
						// Any exception from assigning Text is dropped, so the refresh still
						// completes with the items loaded.
						this.cboLocations.Text = current;
					}
					else
					{
						this.cboLocations.Text = parent.MySettings.GetSetting("NewsGatorLocation", "NewsGator Web Edition");
					}
				}
				catch(Exception){;}
			}
		}

		private void cboLocations_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.locationsChange = true;
		}
		#endregion

		#region "Secondary Menu"
		private void CreateLinks()
		{
			this.lnkCredentials = new System.Windows.Forms.LinkLabel();
			this.lnkSynchronization = new System.Windows.Forms.LinkLabel();
			this.lnkUserInterface = new System.Windows.Forms.LinkLabel();
			this.lnkLocations = new System.Windows.Forms.LinkLabel();
			this.lnkWebBrowsing = new System.Windows.Forms.LinkLabel();
			this.lnkMedia = new System.Windows.Forms.LinkLabel();
			this.lnkFeeds = new System.Windows.Forms.LinkLabel();
			this.lnkNetwork = new System.Windows.Forms.LinkLabel();

			// The links start at y = 2, in the space the heading uses on other views. BuildView
			// hides the heading on HOME to make room.
			int spacer = 2;
			int ypos = 2;

			// 
			// lnkCredentials
			// 
			this.lnkCredentials.Location = new System.Drawing.Point(spacer, ypos);
			this.lnkCredentials.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.lnkCredentials.Size = new System.Drawing.Size(236, 20);
			this.lnkCredentials.Text = "Credentials";
			this.lnkCredentials.Visible = false;
			this.lnkCredentials.TabIndex = 1;
			this.lnkCredentials.Click += new EventHandler(this.lnkCredentials_Click);

			// Each link sits 22 pixels below the one before: the eight links land at y = 2, 24,
			// 46, 68, 90, 112, 134 and 156.
			ypos = this.lnkCredentials.Top + this.lnkCredentials.Height + 2;
			// 
			// lnkSynchronization
			// 
			this.lnkSynchronization.Location = new System.Drawing.Point(spacer, ypos);
			this.lnkSynchronization.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.lnkSynchronization.Size = new System.Drawing.Size(236, 20);
			this.lnkSynchronization.Text = "Synchronization";
			this.lnkSynchronization.Visible = false;
			this.lnkSynchronization.TabIndex = 2;
			this.lnkSynchronization.Click += new EventHandler(this.lnkSynchronization_Click);

			ypos = this.lnkSynchronization.Top + this.lnkSynchronization.Height + 2;
			// 
			// lnkUserInterface
			// 
			this.lnkUserInterface.Location = new System.Drawing.Point(spacer, ypos);
			this.lnkUserInterface.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.lnkUserInterface.Size = new System.Drawing.Size(236, 20);
			this.lnkUserInterface.Text = "User Interface";
			this.lnkUserInterface.Visible = false;
			this.lnkUserInterface.TabIndex = 3;
			this.lnkUserInterface.Click += new EventHandler(this.lnkUserInterface_Click);

			ypos = this.lnkUserInterface.Top + this.lnkUserInterface.Height + 2;
			// 
			// lnkLocations
			// 
			this.lnkLocations.Location = new System.Drawing.Point(spacer, ypos);
			this.lnkLocations.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.lnkLocations.Size = new System.Drawing.Size(236, 20);
			this.lnkLocations.Text = "Locations";
			this.lnkLocations.Visible = false;
			this.lnkLocations.TabIndex = 4;
			this.lnkLocations.Click += new EventHandler(this.lnkLocations_Click);

			ypos = this.lnkLocations.Top + this.lnkLocations.Height + 2;
			// 
			// lnkWebBrowsing
			// 
			this.lnkWebBrowsing.Location = new System.Drawing.Point(spacer, ypos);
			this.lnkWebBrowsing.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.lnkWebBrowsing.Size = new System.Drawing.Size(236, 20);
			this.lnkWebBrowsing.Text = "Web Browsing";
			this.lnkWebBrowsing.Visible = false;
			this.lnkWebBrowsing.TabIndex = 5;
			this.lnkWebBrowsing.Click += new EventHandler(this.lnkWebBrowsing_Click);

			ypos = this.lnkWebBrowsing.Top + this.lnkWebBrowsing.Height + 2;
			// 
			// lnkMedia
			// 
			this.lnkMedia.Location = new System.Drawing.Point(spacer, ypos);
			this.lnkMedia.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.lnkMedia.Size = new System.Drawing.Size(236, 20);
			this.lnkMedia.Text = "Media";
			this.lnkMedia.Visible = false;
			this.lnkMedia.TabIndex = 6;
			this.lnkMedia.Click += new EventHandler(this.lnkMedia_Click);

			ypos = this.lnkMedia.Top + this.lnkMedia.Height + 2;
			// 
			// lnkFeeds
			// 
			this.lnkFeeds.Location = new System.Drawing.Point(spacer, ypos);
			this.lnkFeeds.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.lnkFeeds.Size = new System.Drawing.Size(236, 20);
			this.lnkFeeds.Text = "Feeds";
			this.lnkFeeds.Visible = false;
			this.lnkFeeds.TabIndex = 7;
			this.lnkFeeds.Click += new EventHandler(this.lnkFeeds_Click);

			ypos = this.lnkFeeds.Top + this.lnkFeeds.Height + 2;
			// 
			// lnkNetwork
			// 
			this.lnkNetwork.Location = new System.Drawing.Point(spacer, ypos);
			this.lnkNetwork.Anchor =  AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.lnkNetwork.Size = new System.Drawing.Size(236, 20);
			this.lnkNetwork.Text = "Network";
			this.lnkNetwork.Visible = false;
			this.lnkNetwork.TabIndex = 8;
			this.lnkNetwork.Click += new EventHandler(this.lnkNetwork_Click);
		}

		private void AddLinksControls()
		{
			this.Controls.Add(this.lnkCredentials);
			this.Controls.Add(this.lnkSynchronization);
			this.Controls.Add(this.lnkUserInterface);
			this.Controls.Add(this.lnkLocations);
			this.Controls.Add(this.lnkWebBrowsing);
			this.Controls.Add(this.lnkMedia);
			this.Controls.Add(this.lnkFeeds);
			this.Controls.Add(this.lnkNetwork);
		}

		/// <summary>
		/// HOME shows only these links. Each link's click handler builds one view, and Done on this
		/// view is what ends the dialog.
		/// </summary>
		private void InitLinks()
		{
			this.lnkCredentials.Visible = true;
			this.lnkSynchronization.Visible = true;
			this.lnkUserInterface.Visible = true;
			this.lnkLocations.Visible = true;
			this.lnkWebBrowsing.Visible = true;
			this.lnkMedia.Visible = true;
			this.lnkFeeds.Visible = true;
			this.lnkNetwork.Visible = true;
			
			//set focus
			this.lnkCredentials.Focus();
		}

		private void lnkCredentials_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Errors from BuildView are shown as a message instead of leaving the handler.
				this.BuildView(View.CREDENTIALS);
			}
			catch(Exception ex)
			{
				string info = "Could not show settings: " + ex.Message;
				MessageBox.Show(info, "Settings", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			}
		}

		private void lnkSynchronization_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.BuildView(View.SYNCHRONIZATION);
			}
			catch(Exception ex)
			{
				string info = "Could not show settings: " + ex.Message;
				MessageBox.Show(info, "Settings", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			}
		}

		private void lnkUserInterface_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.BuildView(View.USER_INTERFACE);
			}
			catch(Exception ex)
			{
				string info = "Could not show settings: " + ex.Message;
				MessageBox.Show(info, "Settings", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			}
		}

		private void lnkLocations_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.BuildView(View.LOCATIONS);
			}
			catch(Exception ex)
			{
				string info = "Could not show settings: " + ex.Message;
				MessageBox.Show(info, "Settings", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			}
		}

		private void lnkNetwork_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.BuildView(View.NETWORK);
			}
			catch(Exception ex)
			{
				string info = "Could not show settings: " + ex.Message;
				MessageBox.Show(info, "Settings", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			}
		}

		private void lnkWebBrowsing_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.BuildView(View.WEB_BROWSER);
			}
			catch(Exception ex)
			{
				string info = "Could not show settings: " + ex.Message;
				MessageBox.Show(info, "Settings", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			}
		}

		private void lnkMedia_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.BuildView(View.MEDIA);
			}
			catch(Exception ex)
			{
				string info = "Could not show settings: " + ex.Message;
				MessageBox.Show(info, "Settings", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			}
		}

		private void lnkFeeds_Click(object sender, System.EventArgs e)
		{
			try
			{
				this.BuildView(View.FEEDS);
			}
			catch(Exception ex)
			{
				string info = "Could not show settings: " + ex.Message;
				MessageBox.Show(info, "Settings", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			}
		}
		#endregion
	}
}

/*
 * Main form of a Compact Framework feed reader. It shows the user's subscribed folders and feeds
 * as a tree, keeps that tree in step with remote subscription, feed and post web services, and
 * caches state on disk between runs. On load it either rebuilds the tree from the cached
 * folders.opml and .dat files, or, on first run, downloads the full subscription list and starts
 * FeedFetchWorker on a background thread. Later syncs go through DoSync, which merges subscription
 * changes, uploads clipped and read/unread post ids, and starts the same worker. The UI thread
 * fills feedsToFetch and feedsToUpdate; the worker drains them, writes each feed to <id>.xml and
 * reports back through controlInvoker, while okayToFetch and closing let the UI stop it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Web.Services.Protocols;
using System.Xml;
using ZalbeRio.NewsGatorAPI;
using ZalbeRio.NewsGatorAPI.com.newsgator.services.feed;
using ZalbeRio.NewsGatorAPI.com.newsgator.services.subscription;
using ZalbeRio.NewsGatorAPI.com.newsgator.services.location;
using ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem;
using ZalbeRio.PodcastControl.RSS;
using ZalbeRio.SmartReadPPC.Utils;

namespace ZalbeRio.SmartReadPPC
{
	/// <summary>
	/// Holds state that handlers on the UI thread and FeedFetchWorker on its own thread both use:
	/// the two fetch queues, the okayToFetch cancellation flag and the closing flag. Tree nodes are
	/// cast to ngTreeNode everywhere, so every node added to treFeeds must be one.
	/// </summary>
	public class FrmHome : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TreeView treFeeds;
		private System.Windows.Forms.Label lblNoFeeds;
		private System.Windows.Forms.ImageList imageListFeeds;
		private System.Windows.Forms.TextBox txtStatusBar;
		private System.Windows.Forms.ProgressBar pbarSync;
		/// <summary>
		/// Passed to FrmSplashScreen in StartSplash as its update interval in milliseconds.
		/// </summary>
		private const int kSplashUpdateInterval_ms = 200;     //200
		private const int kMinAmountOfSplashTime_ms = 8000;     //8000
		
		/// <summary>
		/// Set when the activation or trial check closes the form during load. FrmHome_Closing then
		/// skips saving, because globals is only created after that check and the persist methods
		/// read it.
		/// </summary>
		private bool terminating = false;
		/// <summary>
		/// Holds either service Location objects returned by GetLocations or locally built entries
		/// that carry only a name, as restored from locations.dat. It is handed by reference to
		/// FrmLogin, which may change it.
		/// </summary>
		private ArrayList locations = new ArrayList();

		/// <summary>
		/// Static because StartSplash runs on its own thread and must publish the instance from
		/// there. Null means no splash is showing, and OnPaint, UpdateSplashStatus and CloseSplash
		/// all test for that.
		/// </summary>
		private static FrmSplashScreen splash = null;

		private Globals globals;
		private ControlInvoker controlInvoker;

		/// <summary>
		/// Set when the form closes. FetchFeeds checks it before each feed and stops its loop, so
		/// the worker does no further downloads after the window is gone.
		/// </summary>
		private bool closing = false;
		/// <summary>
		/// Feeds whose posts changed since the last sync. MergeSubscriptions fills it on the UI
		/// thread, and FeedFetchWorker downloads these second, passing the current sync token.
		/// </summary>
		public ArrayList feedsToUpdate = new ArrayList();
		/// <summary>
		/// Feeds that need a full download: new subscriptions or feeds whose last fetch failed. The
		/// worker processes this list first with an empty token. DoSync clears both queues before
		/// each merge.
		/// </summary>
		public ArrayList feedsToFetch = new ArrayList();
		/// <summary>
		/// Cancellation flag for the worker. mnuSync_Click clears it while a sync runs, after which
		/// FetchFeeds marks each remaining feed FetchError without calling the service. It is reset
		/// to true before every worker start.
		/// </summary>
		private bool okayToFetch = true;

		private ZalbeRio.NewsGatorAPI.Sync sync;
		private MenuItem mnuCleanup;
		private MenuItem mnuMarkFeedReadUnread;
		private MenuItem mnuRefreshFeed;
		private MainMenu mainMenu;
		private MenuItem mnuMenu;
		private MenuItem mnuSettings;
		private MenuItem mnuSync;
		private MenuItem mnuFullSync;
		/// <summary>
		/// FrmHome_Resize compares against this so the tree is laid out again only when the screen
		/// flips between portrait and landscape.
		/// </summary>
		private Globals.ScreenOrientation currentOrientation = Globals.ScreenOrientation.Portrait;

		private Settings settings = new Settings();
		private MenuItem mnuExit;
		/// <summary>
		/// Cleared for the duration of DisplaySubscriptionList's bulk rebuild and set again in its
		/// finally.
		/// </summary>
		private bool updateUI = true;

		[DllImport("Coredll.dll", EntryPoint = "GetKeyboardStatus")]
		private static extern uint GetKeyboardStatus();

		public Globals MyGlobals
		{
			get
			{
				return this.globals;
			}
			set
			{
				this.globals = value;
			}
		}

		public ZalbeRio.NewsGatorAPI.Sync MySync
		{
			get
			{
				return this.sync;
			}
			set
			{
				this.sync = value;
			}
		}

		public Settings MySettings
		{
			get
			{
				return this.settings;
			}
			set
			{
				this.settings = value;
			}
		}

		/// <summary>
		/// Thread entry point. Application.Run gives the splash its own message loop on the calling
		/// thread, so the splash keeps updating while FrmHome_Load blocks the UI thread with
		/// network calls.
		/// </summary>
		public static void StartSplash()
		{
			splash = new FrmSplashScreen(kSplashUpdateInterval_ms);
			Application.Run(splash);
		}

		/// <summary>
		/// Called from the UI thread while the splash lives on its own thread, so KillMe is run on
		/// the splash's thread through splash.Invoke. Clearing the field afterwards lets OnPaint
		/// paint again and makes later calls return early, as happens when both the load catch and
		/// the load finally call this method.
		/// </summary>
		private void CloseSplash()
		{
			if(splash == null)
			{
				return;
			}

			splash.Invoke(new EventHandler(splash.KillMe));
			splash.Dispose();
			splash = null;
		}
		
		/// <summary>
		/// Does nothing once the splash has been closed, so load steps can report status without
		/// checking whether a splash is showing.
		/// </summary>
		private void UpdateSplashStatus(string statusString) 
		{
			if(splash == null)
			{
				return;
			}

			splash.StatusString = statusString;
		}

		/// <summary>
		/// Skips painting while the splash is up, so the empty main form does not draw over or
		/// behind it during the long load.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			if(splash != null)
			{
				return;
			}
			base.OnPaint(e);
		}

		public FrmHome()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Bound to this form so the background fetch thread can hand status, tree and
			// completion updates back through it instead of touching controls directly.
			this.controlInvoker = new ControlInvoker(this);

			// Credentials and Location are filled in during FrmHome_Load, before any service call
			// is made through this object.
			this.sync = new Sync((string)null);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmHome));

			this.treFeeds = new System.Windows.Forms.TreeView();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.mnuSync = new System.Windows.Forms.MenuItem();
			this.mnuMenu = new System.Windows.Forms.MenuItem();
			this.mnuRefreshFeed = new System.Windows.Forms.MenuItem();
			this.mnuMarkFeedReadUnread = new System.Windows.Forms.MenuItem();
			this.mnuFullSync = new System.Windows.Forms.MenuItem();
			this.mnuCleanup = new System.Windows.Forms.MenuItem();
			this.mnuSettings = new System.Windows.Forms.MenuItem();
			this.mnuExit = new System.Windows.Forms.MenuItem();
			this.imageListFeeds = new System.Windows.Forms.ImageList();
			this.lblNoFeeds = new System.Windows.Forms.Label();
			this.txtStatusBar = new System.Windows.Forms.TextBox();
			this.pbarSync = new System.Windows.Forms.ProgressBar();
			// 
			// treFeeds
			// 
			this.treFeeds.ImageIndex = 0;
			this.treFeeds.ImageList = this.imageListFeeds;
			this.treFeeds.Location = new System.Drawing.Point(48, 80);
			this.treFeeds.SelectedImageIndex = 0;
			this.treFeeds.Size = new System.Drawing.Size(152, 112);
			this.treFeeds.Visible = false;
			this.treFeeds.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treFeeds_AfterSelect);
			this.treFeeds.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treFeeds_KeyDown);
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.mnuSync);
			this.mainMenu.MenuItems.Add(this.mnuMenu);
			// 
			// mnuSync
			// 
			this.mnuSync.Text = "Sync";
			this.mnuSync.Click += new System.EventHandler(this.mnuSync_Click);
			// 
			// mnuMenu
			// 
			this.mnuMenu.MenuItems.Add(this.mnuRefreshFeed);
			this.mnuMenu.MenuItems.Add(this.mnuMarkFeedReadUnread);
			this.mnuMenu.MenuItems.Add(this.mnuFullSync);
			this.mnuMenu.MenuItems.Add(this.mnuCleanup);
			this.mnuMenu.MenuItems.Add(this.mnuSettings);
			this.mnuMenu.MenuItems.Add(this.mnuExit);
			this.mnuMenu.Text = "Menu";			
			this.mnuMenu.Popup += new EventHandler(mnuMenu_Popup);
			// 
			// mnuRefreshFeed
			// 
			this.mnuRefreshFeed.Text = "Refresh Feed";
			this.mnuRefreshFeed.Click += new System.EventHandler(this.mnuRefreshFeed_Click);
			// 
			// mnuMarkFeedReadUnread
			// 
			this.mnuMarkFeedReadUnread.Text = "M&ark Feed Read";
			this.mnuMarkFeedReadUnread.Click += new System.EventHandler(this.mnuMarkFeedReadUnread_Click);
			// 
			// mnuFullSync
			// 
			this.mnuFullSync.Text = "Reset Sync";
			this.mnuFullSync.Click += new System.EventHandler(this.mnuFullSync_Click);
			// 
			// mnuCleanup
			// 
			this.mnuCleanup.Text = "Cleanup";
			this.mnuCleanup.Click += new System.EventHandler(this.mnuCleanup_Click);
			// 
			// mnuSettings
			// 
			this.mnuSettings.Text = "Settings";
			this.mnuSettings.Click += new System.EventHandler(this.mnuSettings_Click);
			// 
			// mnuExit
			// 
			this.mnuExit.Text = "E&xit";
			this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
			// 
			// imageListFeeds
			// 
			this.imageListFeeds.Images.Clear();
			this.imageListFeeds.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
			this.imageListFeeds.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
			this.imageListFeeds.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
			this.imageListFeeds.Images.Add(((System.Drawing.Image)(resources.GetObject("resource3"))));
			this.imageListFeeds.Images.Add(((System.Drawing.Image)(resources.GetObject("resource4"))));
			// 
			// lblNoFeeds
			// 
			this.lblNoFeeds.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.lblNoFeeds.Location = new System.Drawing.Point(3, 17);
			this.lblNoFeeds.Size = new System.Drawing.Size(234, 44);
			this.lblNoFeeds.Text = "There are currently no unread posts in your feed list!";
			this.lblNoFeeds.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.lblNoFeeds.Visible = false;
			// 
			// txtStatusBar
			// 
			this.txtStatusBar.BackColor = System.Drawing.SystemColors.Control;
			this.txtStatusBar.ForeColor = System.Drawing.SystemColors.ControlText;
			this.txtStatusBar.Location = new System.Drawing.Point(0, 151);
			this.txtStatusBar.ReadOnly = true;
			this.txtStatusBar.Size = new System.Drawing.Size(100, 21);
			this.txtStatusBar.Visible = false;
			// 
			// pbarSync
			// 
			this.pbarSync.Location = new System.Drawing.Point(178, 151);
			this.pbarSync.Size = new System.Drawing.Size(59, 21);
			this.pbarSync.Visible = false;
			// 
			// FrmHome
			// 
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.pbarSync);
			this.Controls.Add(this.txtStatusBar);
			this.Controls.Add(this.lblNoFeeds);
			this.Controls.Add(this.treFeeds);
			this.Menu = this.mainMenu;
			this.Text = "NewsGator Mobile";
            this.Resize += new EventHandler(FrmHome_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmHome_Closing);
			this.GotFocus += new EventHandler(this.FrmHome_GotFocus);
			this.Load += new EventHandler(this.FrmHome_Load);
		}

		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main() 
		{
			System.Windows.Forms.Application.Run(new FrmHome());
		}

		/// <summary>
		/// Returns keyboard focus to the tree and raises the progress and status bars above it.
		/// RefreshTreeView places both bars over the bottom edge of the client area.
		/// </summary>
		private void FrmHome_GotFocus(object sender, EventArgs e)
		{
			this.treFeeds.Focus();
			this.pbarSync.BringToFront();
			this.txtStatusBar.BringToFront();
		}

		/// <summary>
		/// Startup sequence. It decides between first run and cached start, checks activation, logs
		/// in and, on first run only, registers a device location. It then either rebuilds the tree
		/// from cache or downloads the subscription list and starts the fetch worker. Any exception
		/// that reaches the outer catch shows a critical-error message and closes the form. The
		/// finally always closes the splash.
		/// </summary>
		private void FrmHome_Load(object sender, System.EventArgs e)
		{
			XmlElement subscriptionList = null;
			string token = string.Empty;

			// PersistFoldersAndFeeds writes folders.opml on close and after refreshes. If the file
			// exists, an earlier run got as far as saving the tree, so the cached path below is
			// used instead of a full download.
			string feedFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\folders.opml";
			bool initialSync = true;
			if(File.Exists(feedFile))
			{
				initialSync = false;
			}

			try
			{
				// Settings must be loaded before anything reads them, including the activation
				// check just below.
				this.settings.Fetch();

				// Check for application activation
				try
				{
					// Starts above every warning threshold, so the fixed-code branch shows no
					// message and passes the expiry test.
					int daysLeft = 100;
					if(this.settings.GetSetting("AuthorizationCode", "").Trim().Length == 0)
					{
						string msg = "Your authorization code has been altered and is no longer valid. Please visit www.newsgator.com to activate the application.";
						MessageBox.Show(msg, "Application Exit", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
						this.terminating = true;
						this.Close();
						return;
					}
				    // A fixed initial code is replaced by the current tick count and saved. That
				    // stored tick value then counts as the start of the 45-day period checked in
				    // the else branch on later starts.
				    if (this.settings.GetSetting("AuthorizationCode", "").Trim().CompareTo("000444") == 0)
				    {
				        this.settings.SetSetting("AuthorizationCode", DateTime.Now.Ticks.ToString());
				        this.settings.UpdateFile();
				    }
				    else
				    {
				        // The stored value is read as DateTime ticks. A non-numeric value makes
				        // ToInt64 throw, and the empty catch below swallows it, so loading
				        // continues without any expiry message.
				        long authorizationCode = System.Convert.ToInt64(this.settings.GetSetting("AuthorizationCode", DateTime.MinValue.Ticks.ToString()));
				        DateTime authorizationCodeDate = new DateTime(authorizationCode);

				        DateTime expirationDate = authorizationCodeDate.AddDays(45);

				        TimeSpan diff = expirationDate - DateTime.Now;

				        // Convert.ToInt32 rounds to the nearest whole day. A code stored 44.4 days
				        // ago leaves 0.6 days, which rounds to 1 and gives the one-day warning.
				        // One stored 44.6 days ago leaves 0.4, which rounds to 0 and counts as
				        // expired.
				        daysLeft = System.Convert.ToInt32(diff.TotalDays);
				    }

					// Zero or negative ends the application. Only the exact values 1, 2, 3 and 10
					// show a warning; every other positive count passes silently.
					if(daysLeft <= 0)
					{
						string msg = "The NewsGator Mobile Beta has expired. Please visit www.newsgator.com to activate the application.";
						MessageBox.Show(msg, "Trial Expiration", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
						this.terminating = true;
						this.Close();
						return;
					}
					else if(daysLeft == 1)
					{
						string msg = "NewsGator Mobile Beta will expire in one day. Please visit www.newsgator.com to activate the application.";
						MessageBox.Show(msg, "Trial Expiration", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
					}
					else if(daysLeft == 2)
					{
						string msg = "NewsGator Mobile Beta will expire in two days. Please visit www.newsgator.com to activate the application.";
						MessageBox.Show(msg, "Trial Expiration", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
					}
					else if(daysLeft == 3)
					{
						string msg = "NewsGator Mobile Beta will expire in three days. Please visit www.newsgator.com to activate the application.";
						MessageBox.Show(msg, "Trial Expiration", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
					}
					else if(daysLeft == 10)
					{
						string msg = "NewsGator Mobile Beta will expire in ten days. Please visit www.newsgator.com to activate the application.";
						MessageBox.Show(msg, "Trial Expiration", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
					}
				}
				catch
				{
				}

				// The label stays "Cancel Sync" for the whole startup. The cached path resets it
				// in its finally; the first-run path resets it only when FeedUpdateComplete runs
				// after the worker ends. mnuCleanup_Click and mnuFullSync_Click refuse to run
				// while it does not read Sync.
				mnuSync.Text = "Cancel Sync";

				this.currentOrientation = Globals.ScreenOrientation.Portrait;
				if(Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
				{
					this.currentOrientation = Globals.ScreenOrientation.Landscape;
				}

				// Cache capacity comes from settings and defaults to 10. A non-numeric value
				// throws into the outer catch and ends startup.
				this.globals = new Globals(System.Convert.ToInt32(this.settings.GetSetting("NumberOfFeedsToCache", "10")));

				string username = this.settings.GetSetting("UserName", "<NewsGator Username>");
				string password = this.settings.GetSetting("Password", "");
				bool rememberMe = false;

				// A missing username, an empty password or RememberMe not set to true forces the
				// login dialog. Otherwise the stored pair becomes the sync credentials directly,
				// with no round trip to check it.
				if (this.settings.GetSetting("RememberMe", "true").ToUpper() == "TRUE")
				{
					rememberMe = true;
				}
				if(username == "<NewsGator Username>" || password.Length == 0 || !rememberMe)
				{
					// FrmLogin receives settings, sync, the tree and the locations list by
					// reference. Cancel closes the application before any network work.
					FrmLogin login = new FrmLogin(ref this.settings, ref this.sync, ref this.treFeeds, ref locations, true);
					if(login.ShowDialog() == DialogResult.Cancel)
					{
						this.DialogResult = DialogResult.Cancel;
						this.Close();
						return;
					}
				}
				else
				{
					this.sync.Credentials = new NetworkCredential(username, password);
				}

				// Register the new location, if necessary
				Boolean useExistingLocation = false;
				// Runs only on first start. It retries until the location calls succeed or the
				// user cancels the login dialog. Every failure, whatever its cause, is reported as
				// bad credentials or a missing network connection.
				while(useExistingLocation == false && initialSync == true)
				{
					try
					{
						Cursor.Current = Cursors.WaitCursor;

						// The location name is per device: a host name of PPC01 gives
						// NGMobile-PPC01. Because of this, a later first start on the same device
						// finds and reuses the existing server location instead of creating
						// another.
						string newLocation = ("NGMobile-" + Dns.GetHostName());
						GetLocations(ref this.locations);

						Boolean exists = false;
						foreach(Location loc in this.locations)
						{
							if(loc.name == newLocation)
							{
								exists = true;
								break;
							}
						}

						// CreateLocation also switches sync.Location to the new name. The entry is
						// added to the local list by name so PersistLocations can write it without
						// a second GetLocations call.
						if(!exists)
						{
							CreateLocation(newLocation);

							Location location = new Location();
							location.name = newLocation;
							location.id = -999;
							this.locations.Add(location);
						}

						useExistingLocation = true;

						// Stored as the working location, which the splash section below copies
						// into sync.Location for every later service call.
						this.settings.SetSetting("NewsGatorLocation", newLocation);
						this.settings.UpdateFile();

						PersistLocations();
					}
					catch(Exception exc)
					{
						Cursor.Current = Cursors.Default;
						string msg = "Please check your credentials and ensure you have a network connection.";
						MessageBox.Show(msg, "NewsGator Mobile Sync", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
						FrmLogin login = new FrmLogin(ref this.settings, ref this.sync, ref this.treFeeds, ref this.locations, true);
						if(login.ShowDialog() == DialogResult.Cancel)
						{
							this.DialogResult = DialogResult.Cancel;
							this.Close();
							return;
						}
					}
					finally
					{
						Cursor.Current = Cursors.Default;
					}
				}

				try
				{
					// Show the splash screen on its own thread
					Thread splashThread = new Thread(new ThreadStart(StartSplash));
					splashThread.Start();

					// Without this pause, splash may still be null when the first status updates
					// arrive, and UpdateSplashStatus would drop them.
					Thread.Sleep(1500);

					string workingLocation = settings.GetSetting("NewsGatorLocation", "NewsGator Web Edition");
					this.sync.Location = workingLocation;
					
					// Cached start. The tree is rebuilt from folders.opml and the saved sync
					// token, and no network call is made here. Any error is swallowed, which keeps
					// whatever had been restored so far.
					if(!initialSync)
					{
						try
						{
							UpdateSplashStatus("Restoring feed list from cache");
							GetFeeds(true, ref token, ref subscriptionList);
							this.sync.SyncToken = token;

							UpdateSplashStatus("Restoring posts from cache");
							// Only feeds with unread posts, and all folders, are recreated.
							// Restored feeds are marked FETCHED because their posts are already in
							// the <id>.xml files.
							AddFeedAndPostOutlineToTreeView(subscriptionList, 0, this.treFeeds.Nodes);

							// The pending read/unread and clip lists saved at the last close are
							// loaded into globals and their files deleted, so the next DoSync
							// uploads them.
							RestorePostStateChanges();
							RestoreClippedPosts();
							RestoreLocations(ref this.locations);

							// Makes sure the settings dialog has at least one entry to show, built
							// from the working location name with id 0.
							if(this.locations.Count == 0)
							{
								Location loc = new Location();
								loc.name = settings.GetSetting("NewsGatorLocation", "NewsGator Web Edition");
								loc.id = 0;
								this.locations.Add(loc);
							}
						}
						catch(Exception)
						{
						}
						finally
						{
							mnuSync.Text = "Sync";
						}
					}
					else
					{
						// Keep the splash screen up a little longer
						Thread.Sleep(3000);

						// Get the feeds on the newsgator account
						int feedCount = GetFeeds(false, ref token, ref subscriptionList);

						// Display the feeds on the device
						DisplaySubscriptionList(feedCount, ref subscriptionList, ref this.feedsToFetch);

						// Show the sync bar
						this.txtStatusBar.Visible = true;
						// One progress step per feed in feedsToFetch. UpdateStatusBar(object[])
						// advances it as the worker starts each feed.
						this.pbarSync.Visible = true;
						this.pbarSync.Value = 0;
						this.pbarSync.Maximum = this.feedsToFetch.Count;

						// Start the thread to fetch new posts

						this.okayToFetch = true;
						// feedsToUpdate is still empty at first run, so only the full-download
						// pass does any work. This thread carries on at the same time:
						// PurgeSubscriptions and Prune below change tree nodes but not the queue.
						Thread fetchThread = new Thread(new ThreadStart(FeedFetchWorker));
						fetchThread.Start();

						// Prune with foldersOnly set removes folders that were left empty because
						// none of their feeds had unread posts.
						PurgeSubscriptions(this.treFeeds.Nodes);
						Prune(this.treFeeds.Nodes, true);

						UpdateSplashStatus("Updating application settings");
						// The saved token is what later syncs send with their requests and what
						// the cached start restores into sync.
						settings.SetSetting("SyncToken", token);
						settings.UpdateFile();

						// Set the sync.syncToken
						this.sync.SyncToken = token;
					}
				}
				catch(Exception exc)
				{
					throw exc;
				}

				// Final refresh of treeview
				RefreshTreeView();
			}
			catch(Exception exc)
			{
				// The splash is closed before the message box so the box is not hidden behind it.
				// The second CloseSplash in the finally then returns early.
				CloseSplash();
				Cursor.Current = Cursors.Default;
				string msg = "A critical error has occurred. Please check your network connection and restart the application.";
				MessageBox.Show(msg, "NewsGator Mobile Failure", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				this.DialogResult = DialogResult.Cancel;
				this.Close();
				return;
			}
			finally
			{
				// Stop animation of hourglass
				Cursor.Current = Cursors.Default;

				CloseSplash();
			}
		}

		/// <summary>
		/// Orientation is taken from the primary screen bounds, not the form size. The tree is laid
		/// out again only on a real portrait/landscape change.
		/// </summary>
		private void FrmHome_Resize(object sender, EventArgs e)
		{
			Globals.ScreenOrientation newOrientation = Globals.ScreenOrientation.Portrait;
			if(Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
			{
				newOrientation = Globals.ScreenOrientation.Landscape;
			}

			if ( newOrientation != currentOrientation )
			{
				currentOrientation = newOrientation;
				RefreshTreeView();
			}
		}

		// Have to do all we can from Form termination, because window is not there any longer from Compact Framework perspective
		private void FrmHome_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Close and dispose of the Splash Screen here because this is where we seem to be notified
			// that the Compact Framework has already terminated but the shell is still there
			// so we can shut down worker threads etc
			this.CloseSplash();

			// FetchFeeds reads this flag on the worker thread and stops before its next feed.
			this.closing = true;

			// Saving happens here because this is the last point at which the tree and globals are
			// still available. It is skipped when load ended at the activation check, before
			// globals existed.
			if(this.terminating == false)
			{
				// Save out the lists
				PersistPostStateChanges();
				PersistClippedPosts();
				PersistFoldersAndFeeds();
			}
		}

		/// <summary>
		/// Adjusts the menu to the current selection. Refresh is enabled only for a feed, and the
		/// mark-read item switches its label between feed and folder. With nothing selected, both
		/// items are disabled.
		/// </summary>
		private void mnuMenu_Popup(object sender, EventArgs e)
		{
			try
			{
				if(this.treFeeds.SelectedNode != null)
				{
					mnuMarkFeedReadUnread.Enabled = true;
					if(((ngTreeNode)this.treFeeds.SelectedNode).Feed)
					{
						mnuRefreshFeed.Enabled = true;
						mnuMarkFeedReadUnread.Text = "M&ark Feed Read";
					}
					else
					{
						mnuRefreshFeed.Enabled = false;
						mnuMarkFeedReadUnread.Text = "M&ark Folder Read";
					}
				}
				else
				{
					mnuRefreshFeed.Enabled = false;
					mnuMarkFeedReadUnread.Enabled = false;
				}
			}
			catch(Exception exc)
			{
				// Don't do anything with this exception
			}
		}

		private void mnuCleanup_Click(object sender, System.EventArgs e)
		{
			string message = "You are about to remove any posts that are more than 60 days old.  Would you like to continue?";
			// Not while a sync still fetches ("Cancel Sync"): DoSync refills the queues it reads.
			if(this.mnuSync.Text.ToUpper() == "SYNC" && MessageBox.Show(message, "NewsGator Mobile Cleanup", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
			{
				// CleanFeeds only marks old posts read and queues their ids in globals. The DoSync
				// that follows uploads those ids as read-state changes.
				this.CleanFeeds(this.treFeeds.Nodes, 60);
				this.DoSync();
			}
		}

		private void mnuExit_Click(object sender, EventArgs e)
		{
			string message = "Are you sure you want to exit the application?";
			if(MessageBox.Show(message, "NewsGator Mobile Exit", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
			{
				this.Close();
			}
		}

		/// <summary>
		/// The menu label doubles as sync state. "Sync" starts a sync after confirmation; any other
		/// text means the worker is running, and the click only asks it to stop.
		/// </summary>
		private void mnuSync_Click(object sender, System.EventArgs e)
		{
			if(this.mnuSync.Text.ToUpper() == "SYNC")
			{
				string message = "Are you sure you want to synchronize all feeds and all posts?";
				if(MessageBox.Show(message, "NewsGator Mobile Refresh", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
				{
					this.DoSync();
				}
			}
			else
			{
				// The worker finishes its current feed and marks the rest FetchError.
				// FeedUpdateComplete then sets the label back to Sync.
				this.okayToFetch = false;
			}
		}

		/// <summary>
		/// Opens the selected feed only when its posts are on disk (FETCHED). Low memory is
		/// reported to the user; any other error is ignored.
		/// </summary>
		private void mnuView_Click(object sender, System.EventArgs e)
		{
			ngTreeNode node = (ngTreeNode)this.treFeeds.SelectedNode;
			if(node != null && node.Feed == true && node.Fetched == ngTreeNode.FetchedState.FETCHED)
			{
				try
				{
					this.ViewFeed(node);
				}
				catch(OutOfMemoryException exc)
				{
					string msg = "This action can not be performed. Your device is running low on memory.";
					MessageBox.Show(msg, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				}
				catch(Exception exc)
				{
				}
			}
		}

		/// <summary>
		/// After confirmation, marks the selected feed, or every feed under the selected folder,
		/// read. It then prunes fetched feeds with no unread posts, which also deletes their cached
		/// xml files, and lays out the tree again. The cursor is reset in finally whatever happens.
		/// </summary>
		private void mnuMarkFeedReadUnread_Click(object sender, System.EventArgs e)
		{
			try
			{
				string appPath = this.settings.GetSetting("FeedStorage", Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));

				if(this.treFeeds.SelectedNode != null && ((ngTreeNode)this.treFeeds.SelectedNode).Feed)
				{
					try
					{
						string message = "Are you sure you want to mark this feed read?";
						if(MessageBox.Show(message, "Mark Read", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
						{
							Cursor.Current = Cursors.WaitCursor;

							ngTreeNode node = (ngTreeNode)this.treFeeds.SelectedNode;
							MarkFeedRead(node);
							this.Prune(this.treFeeds.Nodes, false);
							RefreshTreeView();
						}
					}
					catch
					{
					}
				}
				else if(this.treFeeds.SelectedNode != null && ((ngTreeNode)this.treFeeds.SelectedNode).Feed == false)
				{
					try
					{
						string message = "Are you sure you want to mark this folder read?";
						if(MessageBox.Show(message, "Mark Read", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
						{
							Cursor.Current = Cursors.WaitCursor;

							ngTreeNode node = (ngTreeNode)this.treFeeds.SelectedNode;
							MarkFolderRead(node);
							this.Prune(this.treFeeds.Nodes, false);
							RefreshTreeView();
						}
					}
					catch
					{
					}
				}
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}

		}

		/// <summary>
		/// Opens FrmLogin in settings mode (last argument false), which may change settings,
		/// credentials or locations through its ref arguments. Locations are rewritten to disk only
		/// if the dialog reports a change.
		/// </summary>
		private void mnuSettings_Click(object sender, System.EventArgs e)
		{
			FrmLogin login = new FrmLogin(ref this.settings, ref this.sync, ref this.treFeeds, ref this.locations, false);
			login.ShowDialog();

			if(login.SaveLocations)
			{
				this.PersistLocations();
			}

			this.RefreshTreeView();
		}

		/// <summary>
		/// Full reset. It clears the sync token, the tree and the cached feed files, so DoSync's
		/// merge treats every unread feed as new and queues it for a full download.
		/// </summary>
		private void mnuFullSync_Click(object sender, System.EventArgs e)
		{
			string message = "This process will refresh your device and ensure your feeds are syncronized with your online account.  Do you want to continue?";
			// Not while a sync still fetches ("Cancel Sync"): the worker reads the tree and queues.
			if(this.mnuSync.Text.ToUpper() == "SYNC" && MessageBox.Show(message, "NewsGator Mobile Full Sync", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
			{
				sync.SyncToken = string.Empty;

				treFeeds.Nodes.Clear();

				string appPath = settings.GetSetting("FeedStorage", Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));
				// Deletes every .xml file in the feed storage folder except names starting with
				// AppConfig. folders.opml and the .dat files are left alone.
				foreach(string file in Directory.GetFiles(appPath))
				{
					FileInfo fi = new FileInfo(file);
					if(fi.Name.EndsWith(".xml") && !fi.Name.StartsWith("AppConfig") && File.Exists(fi.FullName))
					{
						File.Delete(fi.FullName);
					}
				}

				DoSync();
			}
		}

		/// <summary>
		/// A feed that is already Fetching is skipped, so a manual refresh does not overlap the
		/// worker's download of the same feed.
		/// </summary>
		private void mnuRefreshFeed_Click(object sender, System.EventArgs e)
		{
			if(this.treFeeds.SelectedNode != null && ((ngTreeNode)this.treFeeds.SelectedNode).Feed)
			{
				try
				{
					Cursor.Current = Cursors.WaitCursor;
					if(((ngTreeNode)this.treFeeds.SelectedNode).Fetched != ngTreeNode.FetchedState.Fetching)
					{
						ForceFeedRefresh((ngTreeNode)this.treFeeds.SelectedNode);
					}
				}
				catch(OutOfMemoryException exc)
				{
					Cursor.Current = Cursors.Default;
					string msg = "This action can not be performed. Your device is running low on memory.";
					MessageBox.Show(msg, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				}
				catch(Exception exc)
				{
				}
				finally
				{
					// Stop animation of hourglass
					Cursor.Current = Cursors.Default;
				}
			}
		}

		/// <summary>
		/// Only taps open a feed. Selection moved with the keypad is handled through Enter in
		/// treFeeds_KeyDown, so scrolling through the tree does not open every feed passed over.
		/// </summary>
		private void treFeeds_AfterSelect(object sender, TreeViewEventArgs e)
		{
			if(e.Action == TreeViewAction.ByMouse)
			{
				if(this.treFeeds.SelectedNode != null && ((ngTreeNode)this.treFeeds.SelectedNode).Feed && ((ngTreeNode)this.treFeeds.SelectedNode).Fetched == ngTreeNode.FetchedState.FETCHED)
				{
					try
					{
						this.ViewFeed((ngTreeNode)this.treFeeds.SelectedNode);
					}
					catch(OutOfMemoryException exc)
					{
						string msg = "This action can not be performed. Your device is running low on memory.";
						MessageBox.Show(msg, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
					}
					catch(Exception exc)
					{
					}
				}
			}
		}

		/// <summary>
		/// Enter opens a fetched feed. The letter keys reuse the menu handlers, which apply their
		/// own checks and confirmations. Passing null event args works because none of those
		/// handlers read them.
		/// </summary>
		private void treFeeds_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			ngTreeNode node;
			if(e.KeyCode == Keys.Enter)
			{
				node = (ngTreeNode)this.treFeeds.SelectedNode;
				if(node != null && node.Feed == true && node.Fetched == ngTreeNode.FetchedState.FETCHED)
				{
					try
					{
						this.ViewFeed(node);
					}
					catch(OutOfMemoryException exc)
					{
						string msg = "This action can not be performed. Your device is running low on memory.";
						MessageBox.Show(msg, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
					}
					catch(Exception exc)
					{
					}
				}
			}
			else if(e.KeyCode == Keys.R) // Refresh Feed
			{
				this.mnuRefreshFeed_Click(this, null);
			}
			else if(e.KeyCode == Keys.A) // Mark Feed Read
			{
				this.mnuMarkFeedReadUnread_Click(this, null);
			}
			else if(e.KeyCode == Keys.E) // Full refresh
			{
				this.mnuFullSync_Click(this, null);
			}
			else if(e.KeyCode == Keys.C) // CleanUp
			{
				this.mnuCleanup_Click(this, null);
			}
			else if(e.KeyCode == Keys.S) // Settings
			{
				this.mnuSettings_Click(this, null);
			}
			else if(e.KeyCode == Keys.X) // Exit
			{
				this.mnuExit_Click(this, null);
			}
		}

		/// <summary>
		/// Takes a feed id and its unread count, and applies it only if that feed is still the
		/// selected node. A changed count forces saving of the post-state, clip and tree files even
		/// when saveChanges was false. A count of zero prunes the feed from the tree.
		/// </summary>
		public void UpdateTreeNode(int id, int unreadCount, bool saveChanges)
		{
			ngTreeNode node = (ngTreeNode)this.treFeeds.SelectedNode;
			if(node.Id == id)
			{
				if(node.UnreadCount != unreadCount)
				{
					saveChanges = true;
				}
				node.UnreadCount = unreadCount;
				this.RefreshTreeNode(node);
				this.UpdateFolderReadCount(node);

				if(unreadCount == 0)
				{
					this.Prune(treFeeds.Nodes, false);
					RefreshTreeView();
				}
			}

			if(saveChanges)
			{
				// Save out the lists
				PersistPostStateChanges();
				PersistClippedPosts();
				PersistFoldersAndFeeds();
			}
		}

		/// <summary>
		/// Recurses through subfolders so every feed beneath the folder is marked. Folder labels
		/// are corrected by the UpdateFolderReadCount call inside MarkFeedRead.
		/// </summary>
		private void MarkFolderRead(TreeNode folderNode)
		{
			foreach(ngTreeNode childNode in folderNode.Nodes)
			{
				if(childNode.Feed)
				{
					this.MarkFeedRead(childNode);
				}
				else if(!childNode.Feed)
				{
					this.MarkFolderRead(childNode);
				}
			}
		}

		/// <summary>
		/// Only FETCHED feeds have posts to mark. Posts come from the memory cache or, failing
		/// that, from the feed's file. Each post not yet read is queued in globals for upload, and
		/// the node's count is set straight to zero; the file itself is not rewritten here.
		/// </summary>
		private void MarkFeedRead(ngTreeNode node)
		{
			string appPath = this.settings.GetSetting("FeedStorage", Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));

			if(node.Fetched == ngTreeNode.FetchedState.FETCHED)
			{
				ngFeed feed = null;
				this.globals.GetFeedFromCache(node.Id, ref feed);

				if(feed == null)
				{
					feed = StoreManager.RestorePostsFromCache(appPath, node.Id);
				}

				foreach(FeedItem item in feed.Items)
				{
					if(item.Read == false)
					{
						item.Read = true;
						this.globals.AddToReadUnreadPosts(true, item.Id);
					}
				}

				node.UnreadCount = 0;
				RefreshTreeNode(node);
				UpdateFolderReadCount(node);
			}
		}

		/// <summary>
		/// Timer callback. It runs on a thread-pool thread once the service's own timeout plus 30 s
		/// has passed (60000 + 30000 = 90000 ms) and aborts the request, so a hung call ends with
		/// an error instead of holding up the sync.
		/// </summary>
		private void WebServiceTimeoutHandler(object obj)
		{
			if(obj != null)
			{
				if(obj is FeedWebService)
				{
					((FeedWebService)obj).Abort();
				}
				else if(obj is SubscriptionWebService)
				{
					((SubscriptionWebService)obj).Abort();
				}
			}
		}

		/// <summary>
		/// Shortens the text until it fits the client width minus space pixels. Each pass drops
		/// five characters and appends "...". With a 240 px client and a 48 px progress bar, space
		/// is 50 and the text must fit in 190 px.
		/// </summary>
		private void AjustString(ref string inString, Font font, int space)
		{
			while(this.CreateGraphics().MeasureString(inString, font).Width > (this.ClientSize.Width - space))
			{
				inString = inString.Substring(0, inString.Length -5);
				inString = inString + "...";
			}
		}

		/// <summary>
		/// Writes the feed to &lt;id&gt;.xml as an RSS 2.0 document with the ng namespace;
		/// feed.Serialize writes the content. The root element is closed in finally, so the file is
		/// ended even when Serialize throws. Errors are not reported.
		/// </summary>
		private void StoreFeed(string feedFileFolder, ref ngFeed feed)
		{
			XmlTextWriter writer = null;
			try
			{
				writer = new XmlTextWriter(feedFileFolder + "\\" + feed.Id + ".xml", Encoding.UTF8);
				writer.WriteStartDocument();
				writer.WriteStartElement("rss");
				writer.WriteAttributeString("version", "2.0");
				writer.WriteAttributeString("xmlns", "ng", null, "http://newsgator.com/schema/opml");
				feed.Serialize(ref writer);
			}
			catch(Exception exc)
			{
			}
			finally
			{
				if(writer != null)
				{
					writer.WriteEndElement();
					writer.WriteEndDocument();
					writer.Flush();
					writer.Close();
				}
			}
		}

		/// <summary>
		/// Interactive sync, run on the UI thread. It merges subscription changes into the tree,
		/// uploads clippings and read-state, applies read marks coming back from the server, then
		/// hands the downloads to FeedFetchWorker. The menu is disabled only for these synchronous
		/// steps; during the background phase, the Cancel Sync label marks the running sync.
		/// </summary>
		private void DoSync()
		{
			// This is the token stored in finally. It stays the previous token unless the
			// subscription list returns a new one, so a failure before that point keeps the old
			// token.
			string origToken = this.sync.SyncToken;

			try
			{
				Cursor.Current = Cursors.WaitCursor;
				this.mnuMenu.Enabled = false;
				this.mnuSync.Text = "Cancel Sync";

				// Update treeview to show which feeds are being tracked for new posts since last sync
				this.txtStatusBar.Visible = true;
				this.RefreshTreeView();

				// 1) Get any changed subscriptions
				UpdateStatusBar("Checking for subscription changes");
				SubscriptionWebService mySub = new SubscriptionWebService();
				mySub.Credentials = this.sync.Credentials;
				mySub.Timeout = 60000;
				// One-shot guard timer, no repeat period. It is disposed once the merge is done,
				// so it only aborts a hung call.
				System.Threading.Timer t = new System.Threading.Timer(new TimerCallback(this.WebServiceTimeoutHandler), mySub, mySub.Timeout + 30000, Timeout.Infinite);

				// The current token goes out with the request. The returned list carries the new
				// token as the namespace-qualified token attribute read just below.
				XmlElement xe = mySub.GetSubscriptionList(this.sync.Location, this.sync.SyncToken);
				XmlNode nodeToken = xe.Attributes.GetNamedItem("token", "http://newsgator.com/schema/opml");
				if(nodeToken != null)
				{
					origToken = nodeToken.Value;
				}

				// Merge the changed subscriptions
				feedsToUpdate.Clear();
				feedsToFetch.Clear();
				MergeSubscriptions(xe, 0, this.treFeeds.Nodes, null, ref feedsToUpdate, ref feedsToFetch);

				t.Dispose();

				// Runs after the merge, so only nodes the list no longer mentions still carry
				// Delete; those are removed together with their cached files.
				PurgeSubscriptions(this.treFeeds.Nodes);
				RefreshTreeView();

				// 2) Update clipped posts
				UpdateStatusBar("Synchronizing clippings");
				// A failed clip upload throws to the catch below and ends the sync before read
				// state is sent.
				UpdateClippedPosts();

				// 3) Update read changes
				UpdateStatusBar("Updating state");
				// Returns null on failure. Merging is then skipped, but fetching still goes ahead.
				ArrayList readPosts = UpdateReadState();
				
				UpdateStatusBar("Merging state changes");
				if(readPosts != null)
				{
					NewReadPostsFromServer(readPosts);
				}

				// Removes only folders that the purge left empty. Feeds stay in the tree until
				// their fetch finishes.
				this.Prune(this.treFeeds.Nodes, true);

				// 4) Update any posts on feeds
				UpdateStatusBar("Getting updated feeds");
				this.pbarSync.Visible = true;
				this.pbarSync.Value = 0;
				// One progress step per queued feed across both lists: 3 updates and 2 new feeds
				// give a maximum of 5.
				this.pbarSync.Maximum = this.feedsToUpdate.Count + this.feedsToFetch.Count;
				RefreshTreeView();

				// Start the thread to fetch new posts
				
				this.okayToFetch = true;
				Thread fetchThread = new Thread(new ThreadStart(FeedFetchWorker));
				fetchThread.Start();
			}
			catch(Exception exc)
			{
				// On failure the worker was never started, so the label is reset here instead of
				// by FeedUpdateComplete.
				this.mnuSync.Text = "Sync";
				Cursor.Current = Cursors.Default;
				string msg = "Synchronization failed, please try again.";
				MessageBox.Show(msg, "Sync Failure", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				this.txtStatusBar.Visible = false;
				this.pbarSync.Visible = false;
				RefreshTreeView();
			}
			finally
			{
				this.mnuMenu.Enabled = true;

				// Keep the token returned by the subscription list (or the previous one if none came back)
				// and store it in the settings file for the next sync.
				this.sync.SyncToken = origToken;
				this.settings.SetSetting("SyncToken", this.sync.SyncToken);
				this.settings.UpdateFile();
				Cursor.Current = Cursors.Default;
			}
		}

		#region Helper routines

		/// <summary>
		/// Searches depth-first for the folder with this id and returns its child collection in
		/// tnc. tnc is left unchanged if no folder matches.
		/// </summary>
		private void FindParentNodeCollection(int folderID, TreeNodeCollection searchCollection, ref TreeNodeCollection tnc)
		{
			foreach(ngTreeNode node in searchCollection)
			{
				if(node.Feed == false)
				{
					if(node.Id == folderID)
					{
						tnc = node.Nodes;
						break;
					}
					else
					{
						FindParentNodeCollection(folderID, node.Nodes, ref tnc);
					}

				}
			}

		}

		/// <summary>
		/// Reads the length-prefixed ASCII names written by PersistLocations and appends a
		/// name-only Location for each. The loop ends on an empty name, or when ReadString reaches
		/// the end of the file and throws, which the empty catch absorbs. The readers are closed
		/// either way, and the file is kept for later runs.
		/// </summary>
		private void RestoreLocations(ref ArrayList locations)
		{
			string fileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\locations.dat";
			if(File.Exists(fileName))
			{
				FileStream fs = null;
				BinaryReader reader = null;
				try
				{
					fs = new FileStream(fileName, FileMode.Open);
					reader = new BinaryReader(fs, Encoding.ASCII);

					string locationName = string.Empty;
					while((locationName = reader.ReadString()).Length > 0)
					{
						// The list holds Location objects; only the names are stored.
						Location loc = new Location();
						loc.name = locationName;
						locations.Add(loc);
					}
				}
				catch(Exception exc)
				{
				}
				finally
				{
					if(reader != null)
					{
						reader.Close();
					}

					if(fs != null)
					{
						fs.Close();
					}
				}
			}
		}

		/// <summary>
		/// Loads the post ids saved at the last close into globals' clip list, then deletes the
		/// file so the same ids are not loaded twice. UpdateClippedPosts uploads them on the next
		/// sync.
		/// </summary>
		private void RestoreClippedPosts()
		{
			string fileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\posts2.dat";
			
			if(File.Exists(fileName))
			{
				FileStream fs = null;
				BinaryReader reader = null;

				try
				{
					fs = new FileStream(fileName, FileMode.Open);
					reader = new BinaryReader(fs, Encoding.ASCII);

					string post = string.Empty;
					while((post = reader.ReadString()).Length > 0)
					{
						this.globals.AddToClippedPosts(post);
					}
				}
				catch(Exception exc)
				{
				}
				finally
				{
					if(reader != null)
					{
						reader.Close();
					}

					if(fs != null)
					{
						fs.Close();
					}

					File.Delete(fileName);
				}
			}
		}

		/// <summary>
		/// posts0.dat holds ids marked read and posts1.dat ids marked unread since the last upload.
		/// Each file is loaded into the matching globals list and then deleted. The format and
		/// end-of-file handling are the same as in RestoreClippedPosts.
		/// </summary>
		private void RestorePostStateChanges()
		{
			string fileRead = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\posts0.dat";
			string fileUnread = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\posts1.dat";

			if(File.Exists(fileRead))
			{
				FileStream fs = null;
				BinaryReader reader = null;
				try
				{
					fs = new FileStream(fileRead, FileMode.Open);
					reader = new BinaryReader(fs, Encoding.ASCII);

					string post = string.Empty;
					while((post = reader.ReadString()).Length > 0)
					{
						this.globals.AddToReadUnreadPosts(true, post);
					}
				}
				catch(Exception exc)
				{
				}
				finally
				{
					if(reader != null)
					{
						reader.Close();
					}

					if(fs != null)
					{
						fs.Close();
					}

					File.Delete(fileRead);
				}
			}

			if(File.Exists(fileUnread))
			{
				FileStream fs = null;
				BinaryReader reader = null;
				try
				{
					fs = new FileStream(fileUnread, FileMode.Open);
					reader = new BinaryReader(fs, Encoding.ASCII);

					string post = string.Empty;
					while((post = reader.ReadString()).Length > 0)
					{
						this.globals.AddToReadUnreadPosts(false, post);
					}
				}
				catch(Exception exc)
				{
				}
				finally
				{
					if(reader != null)
					{
						reader.Close();
					}

					if(fs != null)
					{
						fs.Close();
					}

					File.Delete(fileUnread);
				}
			}
		}

		/// <summary>
		/// Overwrites locations.dat with one length-prefixed name per entry. With an empty list
		/// nothing is written, and any earlier file stays as it was.
		/// </summary>
		private void PersistLocations()
		{
			string fileLocations = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\locations.dat";

			if(this.locations != null && this.locations.Count > 0)
			{
				FileStream fs = null;
				BinaryWriter writer = null;

				try
				{
					fs = new FileStream(fileLocations, FileMode.Create, FileAccess.Write, FileShare.None);
					writer = new BinaryWriter(fs, Encoding.ASCII);

					foreach(Location location in this.locations)
					{
						writer.Write(location.name);
					}
				}
				catch(Exception exc)
				{
				}
				finally
				{
					if(writer != null)
					{
						writer.Close();
					}

					if(fs != null)
					{
						fs.Close();
					}
				}
			}
		}

		/// <summary>
		/// Writes pending clip ids to posts2.dat, the file RestoreClippedPosts reads and deletes.
		/// With no pending clips, no file is created.
		/// </summary>
		private void PersistClippedPosts()
		{
			string fileClipped = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\posts2.dat";

			if(this.globals.clippedPosts != null && this.globals.clippedPosts.Count > 0)
			{
				FileStream fs = null;
				BinaryWriter writer = null;

				try
				{
					fs = new FileStream(fileClipped, FileMode.Create, FileAccess.Write, FileShare.None);
					writer = new BinaryWriter(fs, Encoding.ASCII);

					foreach(string clipped in this.globals.clippedPosts)
					{
						writer.Write(clipped);
					}
				}
				catch(Exception exc)
				{
				}
				finally
				{
					if(writer != null)
					{
						writer.Close();
					}

					if(fs != null)
					{
						fs.Close();
					}
				}
			}
		}

		/// <summary>
		/// Saves the pending read and unread id lists to posts0.dat and posts1.dat, one
		/// length-prefixed ASCII string per id. An empty list writes no file. globals must already
		/// exist; FrmHome_Closing skips this call when load ended before creating it.
		/// </summary>
		private void PersistPostStateChanges()
		{
			string fileRead = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\posts0.dat";
			string fileUnread = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\posts1.dat";

			if(this.globals.readPosts != null && this.globals.readPosts.Count > 0)
			{
				FileStream fs = null;
				BinaryWriter writer = null;

				try
				{
					fs = new FileStream(fileRead, FileMode.Create, FileAccess.Write, FileShare.None);
					writer = new BinaryWriter(fs, Encoding.ASCII);

					foreach(string read in this.globals.readPosts)
					{
						writer.Write(read);
					}
				}
				catch(Exception exc)
				{
				}
				finally
				{
					if(writer != null)
					{
						writer.Close();
					}

					if(fs != null)
					{
						fs.Close();
					}
				}
			}

			if(this.globals.unreadPosts.Count > 0)
			{
				FileStream fs = null;
				BinaryWriter writer = null;

				try
				{
					fs = new FileStream(fileUnread, FileMode.Create, FileAccess.Write, FileShare.None);
					writer = new BinaryWriter(fs, Encoding.ASCII);

					foreach(string unread in this.globals.unreadPosts)
					{
						writer.Write(unread);
					}
				}
				catch(Exception exc)
				{
				}
				finally
				{
					if(writer != null)
					{
						writer.Close();
					}

					if(fs != null)
					{
						fs.Close();
					}
				}
			}
		}

		/// <summary>
		/// Writes the whole tree to folders.opml. The presence of that file makes the next start
		/// take the cached path, and AddFeedAndPostOutlineToTreeView reads it back. The closing
		/// elements are written in finally so a failure inside the recursion still ends the
		/// document; all errors are swallowed.
		/// </summary>
		private void PersistFoldersAndFeeds()
		{
			try
			{
				string folderFileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\folders.opml";
				XmlTextWriter writer = new XmlTextWriter(folderFileName, Encoding.UTF8);
				writer.WriteStartDocument();
				writer.WriteStartElement("opml");
				writer.WriteAttributeString("xmlns", "ng", null, "http://newsgator.com/schema/opml");
				writer.WriteStartElement("body");

				try
				{
					PersistFoldersAndFeeds(this.treFeeds.Nodes, ref writer);
				}
				catch(Exception exc)
				{
				}
				finally
				{
					writer.WriteEndElement();
					writer.WriteEndElement();
					writer.WriteEndDocument();
					writer.Flush();
					writer.Close();
				}
			}
			catch(Exception exc)
			{
			}
		}

		/// <summary>
		/// Writes one outline per node, nested like the tree, with id, feed flag, parent folder id
		/// and unread count as ng attributes. The title is written both plain and as ng:title.
		/// </summary>
		private void PersistFoldersAndFeeds(TreeNodeCollection tnc, ref XmlTextWriter writer)
		{
			foreach(ngTreeNode childNode in tnc)
			{
				writer.WriteStartElement("outline");
				writer.WriteAttributeString("title", childNode.Title);
				writer.WriteAttributeString("ng:id", childNode.Id.ToString());
				writer.WriteAttributeString("ng:feed", childNode.Feed.ToString());
				writer.WriteAttributeString("ng:folderId", childNode.FolderId.ToString());
				writer.WriteAttributeString("ng:unreadCount", childNode.UnreadCount.ToString());
				writer.WriteAttributeString("ng:title", childNode.Title);
				PersistFoldersAndFeeds(childNode.Nodes, ref writer);
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Same text fitting as UpdateStatusBar(object[]), but called on the UI thread during
		/// DoSync. DoEvents lets the status box repaint while DoSync keeps the thread busy.
		/// </summary>
		private void UpdateStatusBar(string status)
		{
			status = status.Trim();
			status = status + "...";

			int space = 2;
			if(this.pbarSync.Visible)
			{
				space = space + this.pbarSync.Width;
			}

			AjustString(ref status, this.txtStatusBar.Font, space);
			this.txtStatusBar.Text = status;
			Application.DoEvents();
		}

		/// <summary>
		/// Sums the unread counts of a folder's direct children into the folder and its label, then
		/// repeats for each ancestor up to the root. For a feed node, only the ancestors are
		/// recomputed. Feeds with 3 and 4 unread under a folder titled News give "News (7)"; a
		/// folder at 0 shows its bare title.
		/// </summary>
		private void UpdateFolderReadCount(ngTreeNode treeNode)
		{
			int currentCount = 0;

			if(treeNode != null && treeNode.Feed == false)
			{
				foreach(ngTreeNode node in treeNode.Nodes)
				{
					currentCount = currentCount + node.UnreadCount;
				}

				treeNode.UnreadCount = currentCount;

				if(treeNode.UnreadCount > 0)
				{
					treeNode.Text = treeNode.Title + " (" + treeNode.UnreadCount.ToString() + ")";
				}
				else
				{
					treeNode.Text = treeNode.Title;
				}
			}

			if(treeNode != null && treeNode.Parent != null)
			{
				UpdateFolderReadCount((ngTreeNode)treeNode.Parent);
			}
		}

		/// <summary>
		/// Rebuilds the tree from scratch from the downloaded subscription list, inside
		/// BeginUpdate/EndUpdate so the control redraws once. EndUpdate and the updateUI reset run
		/// even when building throws, and the exception still reaches FrmHome_Load.
		/// </summary>
		private void DisplaySubscriptionList(int feedCount, ref XmlElement xe, ref ArrayList feedsToFetch)
		{
			try
			{
				updateUI = false;
				this.treFeeds.BeginUpdate();
				this.treFeeds.Nodes.Clear();

				int thisFeedCount = 0;
				int parentFolderID = 0;

				if(xe.ParentNode != null)
				{
					parentFolderID = System.Convert.ToInt32(xe.ParentNode["ng:id"].Value);
				}

				AddOutlineToTreeView(feedCount, ref thisFeedCount, xe, parentFolderID, this.treFeeds.Nodes, ref feedsToFetch);
			}
			catch(Exception exc)
			{
				throw exc;
			}
			finally
			{
				this.treFeeds.EndUpdate();
				updateUI = true;
			}
		}

		/// <summary>
		/// Marks a fetched feed's node FETCHED and recounts its unread posts. A null feed and any
		/// error are ignored.
		/// </summary>
		public void UpdateFeedInTree(ngFeed feed)
		{
			try
			{
				if(feed != null)
				{
					UpdateFeedInTree(feed, ngTreeNode.FetchedState.FETCHED, this.treFeeds.Nodes);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Matches the node on both Id and FolderId, so a feed listed in two folders is updated
		/// only in the folder it came from. The unread count is recounted from the feed's items and
		/// passed up through its folders.
		/// </summary>
		private void UpdateFeedInTree(ngFeed feed, ngTreeNode.FetchedState fetchedState, TreeNodeCollection tnc)
		{
			foreach(ngTreeNode node in tnc)
			{
				if(node.Feed == true)
				{
					if(node.Id == feed.Id && node.FolderId == feed.FolderID)
					{
						node.Fetched = fetchedState;
						int newCount = this.GetUnreadPostCount(feed);
						node.UnreadCount = newCount;

						RefreshTreeNode(node);
						UpdateFolderReadCount(node);

						break;
					}
				}
				else
				{
					UpdateFeedInTree(feed, fetchedState, node.Nodes);
				}
			}
		}

		/// <summary>
		/// The label gets the unread count in brackets when it is above zero. Images 1 to 4 show a
		/// feed's fetch state (NotFetched, Fetching, FETCHED, FetchError), and image 0 marks a
		/// folder, matching the five images loaded into imageListFeeds.
		/// </summary>
		private void RefreshTreeNode(ngTreeNode treeNode)
		{
			if(treeNode.UnreadCount > 0)
			{
				treeNode.Text = treeNode.Title + " (" + treeNode.UnreadCount.ToString() + ")";
			}
			else
			{
				treeNode.Text = treeNode.Title;
			}

			if(treeNode.Feed == true)
			{
				if(treeNode.Fetched == ngTreeNode.FetchedState.NotFetched)
				{
					treeNode.ImageIndex = 1;
					treeNode.SelectedImageIndex = 1;
				}
				else if(treeNode.Fetched == ngTreeNode.FetchedState.Fetching)
				{
					treeNode.ImageIndex = 2;
					treeNode.SelectedImageIndex = 2;
				}
				else if(treeNode.Fetched == ngTreeNode.FetchedState.FETCHED)
				{
					treeNode.ImageIndex = 3;
					treeNode.SelectedImageIndex = 3;
				}
				else if(treeNode.Fetched == ngTreeNode.FetchedState.FetchError)
				{
					treeNode.ImageIndex = 4;
					treeNode.SelectedImageIndex = 4;
				}
			}
			else
			{
				treeNode.ImageIndex = 0;
				treeNode.SelectedImageIndex = 0;
			}
		}

		/// <summary>
		/// Looks for a folder by its id and its parent folder id. A match is flagged as kept
		/// (Delete = false) for PurgeSubscriptions and returned in parentNode, which
		/// MergeSubscriptions then uses as the parent for that folder's children.
		/// </summary>
		private void FolderExists(int folderID, int parentFolderID, TreeNodeCollection tnc, ref bool exists, ref ngTreeNode parentNode)
		{
			foreach(ngTreeNode node in tnc)
			{
				if(node.Feed == false)
				{
					if(node.Id == folderID && node.FolderId == parentFolderID)
					{
						node.Delete = false;
						exists = true;
						parentNode = node;
						break;
					}
					else
					{
						FolderExists(folderID, parentFolderID, node.Nodes, ref exists, ref parentNode);
					}
				}
			}
		}

		/// <summary>
		/// Like FolderExists but for feeds: matches on feed id and folder id, flags the node as
		/// kept and returns it in treeNode. treeNode is left as passed when nothing matches, so
		/// callers start with null.
		/// </summary>
		private void FeedExistsInTree(int feedID, int folderID, TreeNodeCollection tnc, ref ngTreeNode treeNode)
		{
			foreach(ngTreeNode node in tnc)
			{
				if(node.Feed == true)
				{
					if(node.Id == feedID && node.FolderId == folderID)
					{
						node.Delete = false;
						treeNode = node;
						break;
					}
				}
				else
				{
					FeedExistsInTree(feedID, folderID, node.Nodes, ref treeNode);
				}
			}
		}

		/// <summary>
		/// Walks each collection from the end so RemoveAt does not shift nodes not yet visited, and
		/// prunes children first so a folder emptied that way is removed in the same pass. With
		/// foldersOnly set, only empty folders go; otherwise fetched feeds with no unread posts are
		/// removed too, along with their cached xml files.
		/// </summary>
		private void Prune(TreeNodeCollection treeNodeCollection, bool foldersOnly)
		{
			for(int i = treeNodeCollection.Count - 1; i >= 0; i--)
			{
				ngTreeNode node = (ngTreeNode)treeNodeCollection[i];
				Prune(node.Nodes, foldersOnly);

				if(node.Feed == false && node.Nodes.Count == 0)
				{
					treeNodeCollection.RemoveAt(i);
				}
				else if(node.Feed == true && !foldersOnly && node.UnreadCount == 0 && node.Fetched == ngTreeNode.FetchedState.FETCHED)
				{
					treeNodeCollection.RemoveAt(i);

					string appPath = this.settings.GetSetting("FeedStorage", Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));
					if(File.Exists(appPath + "//" + node.Id + ".xml"))
					{
						File.Delete(appPath + "//" + node.Id + ".xml");
					}
				}
			}
		}

		/// <summary>
		/// Mark and sweep using the Delete flag. Nodes still flagged from the previous pass are
		/// removed, and every surviving node is flagged again. A node therefore survives the next
		/// call only if MergeSubscriptions clears its flag first, through FeedExistsInTree or
		/// FolderExists. The method then recurses into the remaining nodes.
		/// </summary>
		private void PurgeSubscriptions(TreeNodeCollection treeNodeCollection)
		{
			ngTreeNode parentNode = null;

			// Purge out the nodes that the current getsubscriptions said we need to.
			ArrayList indexList = new ArrayList();
			int i = 0;
			foreach(ngTreeNode node in treeNodeCollection)
			{
				if(node.Delete == true)
				{
					parentNode = (ngTreeNode)node.Parent;
					indexList.Add(i);
				}

				node.Delete = true;

				i++;
			}

			if(indexList.Count > 0)
			{
				// The indexes were gathered in ascending order, so removing from the last keeps
				// the earlier ones valid. For indexes 1 and 3, removing 1 first would move the
				// node at 3 down to 2.
				for(i = indexList.Count - 1; i >= 0; i--)
				{
					int nodeID = ((ngTreeNode)treeNodeCollection[(int)indexList[i]]).Id;
					treeNodeCollection.RemoveAt((int)indexList[i]); // Removal of first one causes the rest to shift down...

					string appPath = this.settings.GetSetting("FeedStorage", Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));
					if(File.Exists(appPath + "//" + nodeID + ".xml"))
					{
						File.Delete(appPath + "//" + nodeID + ".xml");
					}
				}

				// All nodes in one collection share a parent, so one recount is enough. For
				// top-level nodes parentNode is null, and there is no folder to recount.
				if(parentNode != null)
				{
					UpdateFolderReadCount(parentNode);
				}
			}

			foreach(ngTreeNode node in treeNodeCollection)
			{
				PurgeSubscriptions(node.Nodes);
			}
		}

		/// <summary>
		/// Merges one subscription-list element and its descendants into the tree. Feed outlines
		/// (those with ng:id and ng:folderId) are acted on only when ng:unread is true. An existing
		/// node in FetchError goes to feedsToFetch, and an existing node with ng:unseen true goes
		/// to feedsToUpdate. A feed not yet in the tree is created and queued for a full fetch.
		/// Outlines with only an id are folders and are created if missing. Queued entries are
		/// copies holding Id, FolderId and Title, not the tree nodes themselves.
		/// </summary>
		private void MergeSubscriptions(XmlElement xe, int parentFolderID, TreeNodeCollection treeNodeCollection, ngTreeNode parentNode, ref ArrayList feedsToUpdate, ref ArrayList feedsToFetch)
		{
			TreeNodeCollection nodes = null;
			ngTreeNode node = null;

			if(xe.Name == "outline")
			{
				bool exists = false;

				if(xe.Attributes["ng:id"] != null && xe.Attributes["ng:folderId"] != null)
				{
					int feedID = Convert.ToInt32(xe.Attributes["ng:id"].Value);
					int folderID = Convert.ToInt32(xe.Attributes["ng:folderId"].Value);
					// Feed outlines must carry ng:unseen and ng:unread. If either is missing, the
					// exception is raised outside any handler here and ends DoSync through its
					// catch.
					string unseen = xe.Attributes["ng:unseen"].Value.ToUpper();

					// State indicates the unread state on the SERVER in NR.  If the feed has any posts, then 
					// we need to go fetch and take another delta to get the state of the posts
					string state = xe.Attributes["ng:unread"].Value.ToUpper();
					if(state == "TRUE")
					{
						try
						{
							FeedExistsInTree(feedID, folderID, treeNodeCollection, ref node);
							// FetchError takes priority over unseen: a feed whose last download
							// failed is fetched in full again, without the token.
							if(node != null && node.Fetched == ngTreeNode.FetchedState.FetchError)
							{
								node.Fetched = ngTreeNode.FetchedState.Fetching;
								node.Delete = false;
								node.Feed = true;
								ngTreeNode feedToFetch = new ngTreeNode();
								feedToFetch.Id = node.Id;
								feedToFetch.FolderId = node.FolderId;
								feedToFetch.Title = node.Title;
								feedsToFetch.Add(feedToFetch);

								RefreshTreeNode(node);
							}
							else if(node != null && unseen == "TRUE")
							{
								node.Fetched = ngTreeNode.FetchedState.Fetching;
								ngTreeNode feedToUpdate = new ngTreeNode();
								node.Delete = false;
								node.Feed = true;
								feedToUpdate.Id = node.Id;
								feedToUpdate.FolderId = node.FolderId;
								feedToUpdate.Title = node.Title;
								feedsToUpdate.Add(feedToUpdate);
								RefreshTreeNode(node);
							}
						}
						catch(Exception exc)
						{
						}

						if(node == null)
						{
							// Create new node in this folder and add it to feeds must fetch
							if(parentNode == null)
							{
								nodes = this.treFeeds.Nodes;
							}
							else
							{
								nodes = parentNode.Nodes;
							}

							node = new ngTreeNode();
							node.Delete = false;
							node.Feed = true;
							node.Fetched = ngTreeNode.FetchedState.Fetching;
							node.Id = Convert.ToInt32(xe.Attributes["ng:id"].Value);
							node.FolderId = Convert.ToInt32(xe.Attributes["ng:folderId"].Value);
							node.Title = xe.Attributes["title"].Value;
							ngTreeNode feedToFetch = new ngTreeNode();
							feedToFetch.Id = node.Id;
							feedToFetch.FolderId = node.FolderId;
							feedToFetch.Title = node.Title;
							feedsToFetch.Add(feedToFetch);
							RefreshTreeNode(node);
						}
					}
				}
				else
				{
					try
					{
						// parentNode is passed by ref, so a folder found here becomes the parent
						// for this element's children in the recursion below.
						FolderExists(Convert.ToInt32(xe.Attributes["ng:id"].Value), parentFolderID, treeNodeCollection, ref exists, ref parentNode);
					}
					catch(Exception exc)
					{
					}

					if(!exists)
					{
						if(parentNode == null)
						{
							nodes = this.treFeeds.Nodes;
						}
						else
						{
							nodes = parentNode.Nodes;
						}

						node = new ngTreeNode();
						node.Delete = false;
						int folderID = Convert.ToInt32(xe.Attributes["ng:id"].Value);
						string folderTitle = xe.Attributes["title"].Value;
						node.Id = folderID;
						node.Title = folderTitle;
						node.Text = folderTitle;
						node.ImageIndex = 0;
						node.SelectedImageIndex = 0;
						node.FolderId = parentFolderID;
						parentNode = node; // Used for the recursive call, folder created so the new parent is this folder
					}
				}

				// Only newly created nodes are inserted; existing nodes stay where they are.
				// Insertion keeps siblings sorted by label using string.CompareTo: with Alpha and
				// Gamma present, Beta goes to index 1, and a label equal to an existing one goes
				// after it.
				if(node != null && nodes != null)
				{
					int insert = 0;
					foreach(ngTreeNode tmp in nodes)
					{
						if(node.Text.CompareTo(tmp.Text) < 0)
						{
							break;
						}
						insert++;
					}

					nodes.Insert(insert, node);
				}
			}

			for(int i = 0; i < xe.ChildNodes.Count; i++)
			{
				if(xe.ChildNodes[i].NodeType == XmlNodeType.Element)
				{
					int childParentFolderId = 0;

					// Children take this element's ng:id as their parent folder id, or 0 when the
					// element has none, as at the top level.
					if(xe.HasAttribute("ng:id"))
					{
						childParentFolderId = Convert.ToInt32(xe.Attributes["ng:id"].Value);
					}

					// treeNodeCollection stays the root collection at every level, so the
					// existence checks search the whole tree. Where a new node is placed comes
					// from parentNode.
					MergeSubscriptions(xe.ChildNodes[i] as XmlElement, childParentFolderId, treeNodeCollection, parentNode, ref feedsToUpdate, ref feedsToFetch);
				}
			}
		}

		/// <summary>
		/// Rebuilds the tree from the cached folders.opml written by PersistFoldersAndFeeds,
		/// relying on its ng:feed and ng:unreadCount attributes. Feeds with no unread posts are
		/// skipped; folders are always added, and Prune can later remove empty ones. tnc is
		/// replaced by the new node's children so descendants nest under it.
		/// </summary>
		private void AddFeedAndPostOutlineToTreeView(XmlElement xe, int parentFolderID, TreeNodeCollection tnc)
		{
			if(xe.Name == "outline")
			{
				ngTreeNode node = null;
				bool feed = Convert.ToBoolean(xe.Attributes["ng:feed"].Value);
				int unreadCount = Convert.ToInt32(xe.Attributes["ng:unreadCount"].Value);
				
				if(feed)
				{	// Only render feeds that have unread posts to the tree view
					if(unreadCount > 0)
					{
						node = new ngTreeNode();
						node.Fetched = ngTreeNode.FetchedState.FETCHED;
						node.Id = Convert.ToInt32(xe.Attributes["ng:id"].Value);
						node.FolderId = Convert.ToInt32(xe.Attributes["ng:folderId"].Value);
						node.Title = xe.Attributes["title"].Value;
						node.Feed = true;
					}
				}
				else
				{
					node = new ngTreeNode();
					int id = Convert.ToInt32(xe.Attributes["ng:id"].Value);
					string tmpTitle = xe.Attributes["title"].Value;
					node.Id = id;
					node.Title = tmpTitle;
					node.Feed = false;
					node.FolderId = parentFolderID;
				}

				if(node != null)
				{
					node.UnreadCount = unreadCount;
					this.RefreshTreeNode(node);

					int insert = 0;
					foreach(ngTreeNode tmp in tnc)
					{
						if(node.Text.CompareTo(tmp.Text) < 0)
						{
							break;
						}
						insert++;
					}

					// Same sorted insert by label as in MergeSubscriptions.
					tnc.Insert(insert, node);
					tnc = node.Nodes;
				}
			}

			for(int i = 0; i < xe.ChildNodes.Count; i++)
			{
				if(xe.ChildNodes[i].NodeType == XmlNodeType.Element)
				{
					int childParentFolderId = 0;

					if(xe.HasAttribute("ng:id"))
					{
						childParentFolderId = Convert.ToInt32(xe.Attributes["ng:id"].Value);
					}

					AddFeedAndPostOutlineToTreeView(xe.ChildNodes[i] as XmlElement, childParentFolderId, tnc);
				}
			}
		}

		/// <summary>
		/// First-run build from the server list. Outlines with both ng:id and ng:folderId count as
		/// feeds for the splash progress, but only those with ng:unread true are added and queued
		/// in feedsToFetch; that attribute is found by a case-insensitive scan. Outlines with only
		/// ng:id are folders. Each added node becomes the collection for its children.
		/// </summary>
		private void AddOutlineToTreeView(int feedCount, ref int thisFeedCount, XmlElement xe, int parentFolderID, TreeNodeCollection tnc, ref ArrayList feedsToFetch)
		{
			if(xe.Name == "outline")
			{
				ngTreeNode node = null;

				if(xe.Attributes["ng:id"] != null && xe.Attributes["ng:folderId"] != null)
				{
					// Counted whether or not the feed is added, so the splash shows progress such
					// as "Queueing Tech (7/20)" against GetFeedCount's total.
					thisFeedCount = thisFeedCount + 1;

					bool fetch = false;
					foreach(XmlAttribute attr in xe.Attributes)
					{
						if(attr.Name.ToUpper() == "NG:UNREAD")
						{
							if(attr.Value.ToUpper() == "TRUE")
							{
								fetch = true;
							}

							break;
						}
					}
						
					if(fetch)
					{
						node = new ngTreeNode();
						node.Fetched = ngTreeNode.FetchedState.NotFetched;
						node.Id = Convert.ToInt32(xe.Attributes["ng:id"].Value);
						node.FolderId = Convert.ToInt32(xe.Attributes["ng:folderId"].Value);
						node.Title = xe.Attributes["title"].Value;
						node.Text = node.Title;
						node.Feed = true;

						this.UpdateSplashStatus("Queueing " + node.Title + " (" + thisFeedCount + "/" + feedCount + ")");

						node.Fetched = ngTreeNode.FetchedState.Fetching;

						ngTreeNode feedToFetch = new ngTreeNode();
						feedToFetch.Id = node.Id;
						feedToFetch.FolderId = node.FolderId;
                        feedToFetch.Title = node.Title;
						feedsToFetch.Add(node);
					}
				}
				else if(xe.Attributes["ng:id"] != null)
				{
					node = new ngTreeNode();
					int id = Convert.ToInt32(xe.Attributes["ng:id"].Value);
					string tmpTitle = xe.Attributes["title"].Value;
					node.Id = id;
					node.Title = tmpTitle;
					node.Feed = false;
					node.FolderId = parentFolderID;
					node.Text = tmpTitle;
				}

				if(node != null)
				{
					int placeToInsert = 0;
					foreach(ngTreeNode tmp in tnc)
					{
						if(node.Text.CompareTo(tmp.Text) < 0)
						{
							break;
						}
						placeToInsert++;
					}

					tnc.Insert(placeToInsert, node);
					tnc = node.Nodes;

					RefreshTreeNode(node);

					// Updates the labels of the folders above a newly added feed.
					if(node.Feed)
					{
						UpdateFolderReadCount(node);
					}
				}
			}

			for(int i = 0; i < xe.ChildNodes.Count; i++)
			{
				if(xe.ChildNodes[i].NodeType == XmlNodeType.Element)
				{
					int childParentFolderId = 0;
					if(xe.HasAttribute("ng:id"))
					{
						childParentFolderId = Convert.ToInt32(xe.Attributes["ng:id"].Value);
					}
					AddOutlineToTreeView(feedCount, ref thisFeedCount, xe.ChildNodes[i] as XmlElement, childParentFolderId, tnc, ref feedsToFetch);
				}
			}
		}

		/// <summary>
		/// The pending clip list is emptied once the upload call succeeded.
		/// </summary>
		private void UpdateClippedPosts()
		{
			// An empty clip list still calls ClipPosts with a zero-length array. A service error
			// throws out to DoSync's catch before the Clear, leaving the list in place for the
			// next attempt.
			PostItem item = new PostItem();

			item.Credentials = this.sync.Credentials;
			item.Timeout = 60000;
			ClippedPost[] clippedPosts = new ClippedPost[this.globals.clippedPosts.Count];
			int i = 0;
			foreach(string postId in this.globals.clippedPosts)
			{
				ClippedPost post = new ClippedPost();
				post.FolderId = 0; // Always the root folder...
				post.PostId = postId;
				clippedPosts[i] = post;
				i++;
			}

			item.ClipPosts(clippedPosts);

			this.globals.clippedPosts.Clear();
		}

		/// <summary>
		/// Both pending lists are copied, and cleared once the upload succeeded. Any failure is
		/// swallowed and returns null, which DoSync checks before merging.
		/// </summary>
		private ArrayList UpdateReadState()
		{
			ArrayList returnList = null;
			try
			{
				// Copies both lists into arrays for the service call. With nothing pending, both
				// arrays are empty and the call is still made.
				string[] readPosts = new string[this.globals.readPosts.Count];
				int i = 0;
				foreach(string postId in this.globals.readPosts)
				{
					readPosts[i] = postId;
					i++;
				}

				string[] unreadPosts = new string[globals.unreadPosts.Count];
				i = 0;
				foreach(string postId in this.globals.unreadPosts)
				{
					unreadPosts[i] = postId;
					i++;
				}

				// The returned list holds PostState entries for posts read on the server;
				// NewReadPostsFromServer applies them.
				returnList = sync.MarkPostReadState(readPosts, unreadPosts);

				// Cleared only once the upload succeeded, so a failed sync sends them again.
				this.globals.readPosts.Clear();
				this.globals.unreadPosts.Clear();
			}
			catch(Exception exc)
			{
			}
			return returnList;
		}

		/// <summary>
		/// Counts feed outlines, meaning elements with both ng:id and ng:folderId, at any depth.
		/// Folders have no ng:folderId and are not counted. Two folders holding 3 and 4 feeds add 7
		/// to count.
		/// </summary>
		private void GetFeedCount(XmlElement xe, ref int count)
		{
			if(xe.Attributes["ng:id"] != null && xe.Attributes["ng:folderId"] != null)
			{
				count = count + 1;
			}

			for(int i = 0; i < xe.ChildNodes.Count; i++)
			{
				if(xe.ChildNodes[i].NodeType == XmlNodeType.Element)
				{
					GetFeedCount(xe.ChildNodes[i] as XmlElement, ref count);
				}
			}
		}

		/// <summary>
		/// From cache, it loads folders.opml and the saved token and returns 0, because that path
		/// shows no progress. From the server, it fetches the full list with a null token, counts
		/// its feeds and reads the new token from the namespace-qualified token attribute. Errors
		/// propagate to FrmHome_Load.
		/// </summary>
		private int GetFeeds(bool useCache, ref string token, ref XmlElement subscriptionList)
		{
			int feedCount = 0;
			try
			{
				if(useCache)
				{
					XmlDocument doc = new XmlDocument();
					string opmlFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\folders.opml";
					doc.Load(opmlFilePath);
					subscriptionList = doc.DocumentElement;

					token = settings.GetSetting("SyncToken", "");
				}
				else
				{
					SubscriptionWebService subscribe = new SubscriptionWebService();
					subscribe.Credentials = this.sync.Credentials;
					subscribe.Timeout = 60000;
					System.Threading.Timer t = new System.Threading.Timer(new TimerCallback(this.WebServiceTimeoutHandler), subscribe, subscribe.Timeout + 30000, Timeout.Infinite);
					subscriptionList = subscribe.GetSubscriptionList(this.sync.Location, null);
					GetFeedCount(subscriptionList, ref feedCount);

					XmlNode tokenNode = subscriptionList.Attributes.GetNamedItem("token", "http://newsgator.com/schema/opml");
					if(tokenNode != null)
					{
						token = tokenNode.Value;
					}
					t.Dispose();
				}
			}
			catch(Exception exc)
			{
				throw exc;
			}

			return feedCount;
		}

		/// <summary>
		/// Opens FrmFeedItems, not as a modal dialog, on the feed's cached &lt;id&gt;.xml, but only
		/// when the node has unread posts. The sort order comes from SortPostsDescendingDate, which
		/// defaults to descending.
		/// </summary>
		private void ViewFeed(ngTreeNode node)
		{
			try
			{
				int unreadCount = node.UnreadCount;
				if(unreadCount > 0)
				{
					string appPath = this.settings.GetSetting("FeedStorage", Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));
					string feedFile = appPath + "\\" + node.Id.ToString() + ".xml";

					// Work out the sort order to send to FrmFeedItems
					bool sortDescending = false;
					if(settings.GetSetting("SortPostsDescendingDate", "true").ToUpper() == "TRUE")
					{
						sortDescending = true;
					}

					// Show the posts of this feed
					FrmFeedItems frm = new FrmFeedItems(this, feedFile, node.Id, sortDescending);
					frm.UnreadCount = unreadCount;
					frm.Show();
				}
			}
			catch(Exception exc)
			{
				// Don't do anything with this exception
			}
		}

		/// <summary>
		/// Manual refresh of one feed on the UI thread. It clears the cached feed's items,
		/// downloads the feed in full with an empty token and recounts unread posts. If none are
		/// unread the feed is pruned; otherwise it is stored. A failure marks the node FetchError,
		/// and the rethrow only reaches the outer catch, which ignores it.
		/// </summary>
		private void ForceFeedRefresh(ngTreeNode node)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				node.Fetched = ngTreeNode.FetchedState.Fetching;

				try
				{
					ngFeed feed = null;
					this.globals.GetFeedFromCache(node.Id, ref feed);

					if(feed == null)
					{
						feed = new ngFeed();
					}
					else
					{
						feed.Items.Clear();
					}

					FeedWebService fws = new FeedWebService();
					fws.Credentials = this.sync.Credentials;
					fws.Timeout = 60000;
					System.Threading.Timer t = new System.Threading.Timer(new TimerCallback(this.WebServiceTimeoutHandler), fws, fws.Timeout + 30000, Timeout.Infinite);
					XmlElement rssNews = fws.GetNews(node.Id, this.sync.Location, string.Empty, true);

					bool applyThrottle = false;
					if(settings.GetSetting("MaximumPostsPerFeedEnabled", "true").ToUpper() == "TRUE")
					{
						applyThrottle = true;
					}

					// MaximumPostsPerFeedEnabled, default true, tells the feed to cap its post
					// list. FetchFeeds applies the same setting.
					feed.ThrottlePostList = applyThrottle;

					feed.Parse(rssNews);

					t.Dispose();

					node.Fetched = ngTreeNode.FetchedState.FETCHED;

					int newCount = this.GetUnreadPostCount(feed);
					node.UnreadCount = newCount;

					RefreshTreeNode(node);
					UpdateFolderReadCount(node);

					// With no unread posts left, Prune removes the node and deletes its file, so
					// storing it would be pointless.
					if(node.UnreadCount == 0)
					{
						this.Prune(treFeeds.Nodes, false);
						RefreshTreeView();
					}
					else
					{
						// Store the feed file out
						// Work out where the file is going to be stored
						string appPath = this.settings.GetSetting("FeedStorage", Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));
						
						StoreManager feedStoreMgr = new StoreManager(null, ref feed, feed.Id, appPath);
						feedStoreMgr.Store(false);
					}

					// Store the subscriptions file out (it holds the number of unread posts for this feed)
					PersistFoldersAndFeeds();
				}
				catch(Exception exc)
				{
					node.Fetched = ngTreeNode.FetchedState.FetchError;
					throw exc;
				}
			}
			catch(Exception exc)
			{
			}
			finally
			{
				// Stop animation of hourglass
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Lays out the form again. The tree fills the client area, less the status bar's height
		/// when the bar is shown, and the progress bar takes a fifth of the width to the right of
		/// the status bar: a 240 px width gives a 48 px bar and a 192 px status box. When the tree
		/// has no nodes, the empty-list label is shown instead.
		/// </summary>
		private void RefreshTreeView()
		{
			// Hide the tree so that we don't want any displaying of temp data when its resizing.
			this.treFeeds.Visible = false;
			this.lblNoFeeds.Visible = false;

			this.lblNoFeeds.Width = this.ClientSize.Width - 2 * this.lblNoFeeds.Left;

			if(this.txtStatusBar.Visible == true)
			{
				this.treFeeds.Bounds = new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height -this.txtStatusBar.Height);
				this.txtStatusBar.Location = new Point(0, (this.ClientSize.Height - this.txtStatusBar.Height));

				if(this.pbarSync.Visible)
				{
					int barWidth = this.ClientSize.Width / 5; 
					this.pbarSync.Width = barWidth;

					this.txtStatusBar.Width = ClientSize.Width - barWidth;
					this.pbarSync.Left = this.txtStatusBar.Width;
					this.pbarSync.Height = this.txtStatusBar.Height;
					this.pbarSync.Top = this.txtStatusBar.Top;
				}
				else
				{
					this.txtStatusBar.Width = ClientSize.Width;
				}
			}
			else
			{
				this.treFeeds.Bounds = new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height);
			}

			if(this.treFeeds.Nodes.Count > 0)
			{
				this.treFeeds.Visible = true;
				this.treFeeds.Focus();
			}
			else
			{
				this.lblNoFeeds.Visible = true;
			}
		}

		/// <summary>
		/// Applies read marks reported by the server. For each PostState, the feed is taken from
		/// the memory cache or its file, and the matching post is marked read. When a match is
		/// found, the node's count is recomputed; a feed that still has unread posts is written
		/// back, and one with none is left for Prune to remove.
		/// </summary>
		private void NewReadPostsFromServer(ArrayList readPosts)
		{
			int feedId = 0;
			if(readPosts.Count > 0)
			{
				foreach(Object obj in readPosts)
				{
					ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem.PostState post = (ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem.PostState)obj;
					feedId = System.Convert.ToInt32(post.FeedID);

					bool foundMatch = false;
					ngFeed feed = null;

					this.globals.GetFeedFromCache(feedId, ref feed);

					if(feed == null)
					{
						string appPath = settings.GetSetting("FeedStorage", Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName)) + "\\";
						feed = StoreManager.RestorePostsFromCache(appPath, feedId);
					}

					foreach(FeedItem item in feed.Items)
					{
						if(post.PostID == item.Id)
						{
							foundMatch = true;
							item.Read = true;
							break;
						}
					}

					if(foundMatch)
					{
						ngTreeNode node = null;
						this.FeedExistsInTree(feed.Id, feed.FolderID, this.treFeeds.Nodes, ref node);
						if(node != null)
						{
							int newCount = this.GetUnreadPostCount(feed);
							node.UnreadCount = newCount;
							this.RefreshTreeNode(node);
							this.UpdateFolderReadCount(node);

							if(node.UnreadCount > 0)
							{
								string appPath = settings.GetSetting("FeedStorage", Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));

								StoreManager feedStoreMgr = new StoreManager(null, ref feed, feed.Id, appPath);
								feedStoreMgr.Store(false);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Marks every post older than expireDays as read and queues its id for upload. With 60
		/// days, a post 61 days old is marked and one exactly 60.0 days old is not. Only the nodes
		/// of the given collection are examined, each feed loaded from memory or disk.
		/// </summary>
		private void CleanFeeds(TreeNodeCollection nodes, int expireDays)
		{
			foreach(ngTreeNode node in nodes)
			{
				ngFeed feed = null;
				this.globals.GetFeedFromCache(node.Id, ref feed);

				if(feed == null)
				{
					string appPath = settings.GetSetting("FeedStorage", Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName)) + "\\";
					feed = StoreManager.RestorePostsFromCache(appPath, node.Id);
				}

				foreach(FeedItem item in feed.Items)
				{
					TimeSpan diff = DateTime.Now - item.PubDate;
					if(diff.TotalDays > expireDays)
					{
						item.Read = true;
						this.globals.AddToReadUnreadPosts(true, item.Id);
					}
				}
			}
		}

		/// <summary>
		/// Depth-first search for the node and feed that hold post postId, stopping at the first
		/// match. Each node's posts are loaded from memory or from its file.
		/// </summary>
		private void FindFeed(string postId, TreeNodeCollection nodes, ref ngTreeNode treeNode, ref ngFeed feed, ref FeedItem feedItem)
		{
			foreach(ngTreeNode node in nodes)
			{
				ngFeed tempfeed = null;
				this.globals.GetFeedFromCache(node.Id, ref tempfeed);

				if(tempfeed == null)
				{
					string appPath = settings.GetSetting("FeedStorage", Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName)) + "\\";
					tempfeed = StoreManager.RestorePostsFromCache(appPath, node.Id);
				}

				bool matchFound = false;
				foreach(FeedItem item in tempfeed.Items)
				{
					if(item.Id == postId)
					{
						feedItem = item;
						treeNode = node;
						feed = tempfeed;
						matchFound = true;
						break;
					}
				}

				if(matchFound)
				{
					break;
				}

				FindFeed(postId, node.Nodes, ref treeNode, ref feed, ref feedItem);
			}
		}

		private int GetUnreadPostCount(ngFeed feed)
		{
			int postCount = 0;
			foreach(FeedItem item in feed.Items)
			{
				if(item.Read == false)
				{
					postCount++;
				}
			}
			return postCount;
		}

		/// <summary>
		/// Appends the server locations to the list without clearing it. Errors propagate so
		/// FrmHome_Load's retry loop can ask for the login again.
		/// </summary>
		private void GetLocations(ref ArrayList locations)
		{
			try
			{
				ZalbeRio.NewsGatorAPI.com.newsgator.services.location.Location[] locs = sync.GetLocations();
				foreach(ZalbeRio.NewsGatorAPI.com.newsgator.services.location.Location loc in locs)
				{
					locations.Add(loc);
				}
			}
			catch(Exception exc)
			{
				throw exc;
			}
		}

		/// <summary>
		/// Registers the location on the server and makes it the working location for later calls.
		/// </summary>
		private void CreateLocation(string newLocation)
		{
			try
			{
				this.sync.CreateLocation(newLocation);
				this.sync.Location = newLocation;
			}
			catch(Exception exc)
			{
				throw exc;
			}
		}

        #endregion

		#region Control invoker methods

		public void FeedStored(object[] arguments)
		{
			ngFeed feed = (ngFeed)arguments[0];
		}

		/// <summary>
		/// Worker-side status update, called through controlInvoker once per feed. It fits the feed
		/// title beside the progress bar and advances the bar by one step.
		/// </summary>
		private void UpdateStatusBar(object[] arguments)
		{
			string status = (string)arguments[0];
			status = status.Trim();
			status = status + "...";

			int space = 2;
			if(this.pbarSync.Visible)
			{
				space = space + this.pbarSync.Width;
			}

			AjustString(ref status, this.txtStatusBar.Font, space);
			this.txtStatusBar.Text = status;
			this.pbarSync.Value++;		
		}

		/// <summary>
		/// Unpacks the feed and the new fetch state that FetchFeeds sends through controlInvoker,
		/// then updates the matching node.
		/// </summary>
		public void UpdateFeedInTree(object[] arguments)
		{
			ngFeed feed = (ngFeed)arguments[0];
			ngTreeNode.FetchedState fetched = (ngTreeNode.FetchedState)arguments[1];

			UpdateFeedInTree(feed, fetched, this.treFeeds.Nodes);
		}

		/// <summary>
		/// Runs once after the worker ends, whether or not it succeeded. It prunes fetched feeds
		/// with no unread posts and empty folders, hides both bars, saves the tree to folders.opml
		/// and resets the sync label, which re-enables Cleanup and Reset Sync. The count passed in
		/// is not read.
		/// </summary>
		public void FeedUpdateComplete(object[] arguments)
		{
			Prune(treFeeds.Nodes, false);

			this.txtStatusBar.Visible = false;
			this.pbarSync.Visible = false;
			RefreshTreeView();

			// Update our opml file
			PersistFoldersAndFeeds();

			this.mnuSync.Text = "Sync";
		}

		#endregion

		/// <summary>
		/// Background thread body. It downloads the full-fetch list first, then the delta list.
		/// FetchFeeds handles errors per feed, so an exception reaching here ends the remaining
		/// work. The finally always hands FeedUpdateComplete to the UI through controlInvoker.
		/// </summary>
		protected void FeedFetchWorker()
		{
			int postsNotFetched = 0;
			try
			{
				try
				{
					// First fetch the new feeds, then update the state for feeds that have had the state change
					this.FetchFeeds(this.feedsToFetch, false, ref postsNotFetched);
				}
				catch(Exception exc)
				{
					// Halt the sync
					throw exc;
				}

				try
				{
					this.FetchFeeds(this.feedsToUpdate, true, ref postsNotFetched);
				}
				catch(Exception exc)
				{
					// Halt the sync
					throw exc;
				}
			}
			catch(Exception exc)
			{
				// Don't do anything with this exception
			}
			finally
			{
				this.controlInvoker.Invoke(new MethodCallInvoker(this.FeedUpdateComplete), new object[]{postsNotFetched});
			}
		}

		/// <summary>
		/// Streams a cached &lt;id&gt;.xml written by StoreFeed into feed: the channel's title,
		/// ng:id, ng:folderId, description and link, then one FeedItem per item element, added when
		/// its end tag is reached. Element names are compared case-insensitively. If the file is
		/// missing, feed stays as passed; a parse error stops reading but keeps what was already
		/// read.
		/// </summary>
		private void RestorePostsFromCache(string feedFileFolder, int feedId, ref ngFeed feed)
		{
			StreamReader reader = null;
			XmlTextReader textReader = null;

			string filename = feedFileFolder + "\\" + feedId.ToString() +".xml";
			try
			{
				if(File.Exists(filename))
				{
					reader = new StreamReader(filename);
					textReader = new XmlTextReader(reader);

					while(textReader.Read())
					{
						if(textReader.NodeType == XmlNodeType.Element && textReader.Name.ToUpper() == "CHANNEL")
						{
							while(textReader.Read())
							{
								if(textReader.NodeType == XmlNodeType.Element && textReader.Name.ToUpper() == "TITLE")
								{
									feed.Title = textReader.ReadString();
								}
								else if(textReader.NodeType == XmlNodeType.Element && textReader.Name.ToUpper() == "NG:ID")
								{
									feed.Id = System.Convert.ToInt32(textReader.ReadString());
								}
								else if(textReader.NodeType == XmlNodeType.Element && textReader.Name.ToUpper() == "NG:FOLDERID")
								{
									feed.FolderID = System.Convert.ToInt32(textReader.ReadString());
								}
								else if(textReader.NodeType == XmlNodeType.Element && textReader.Name.ToUpper() == "DESCRIPTION")
								{
									feed.Description = textReader.ReadString();
								}
								else if(textReader.NodeType == XmlNodeType.Element && textReader.Name.ToUpper() == "LINK")
								{
									feed.Link = textReader.ReadString();
								}
								else if(textReader.NodeType == XmlNodeType.Element && textReader.Name.ToUpper() == "ITEM")
								{
									FeedItem item = new FeedItem();

									while(textReader.Read())
									{
										if(textReader.NodeType == XmlNodeType.EndElement && textReader.Name.ToUpper() == "ITEM")
										{
                                            feed.Items.Add(item);

											break;
										}
										else if(textReader.NodeType == XmlNodeType.Element && textReader.Name.ToUpper() == "TITLE")
										{
											item.Title = textReader.ReadString();
										}
										else if(textReader.NodeType == XmlNodeType.Element && textReader.Name.ToUpper() == "LINK")
										{
											item.Link = textReader.ReadString();
										}
										else if(textReader.NodeType == XmlNodeType.Element && textReader.Name.ToUpper() == "DESCRIPTION")
										{
											item.Description = textReader.ReadString();
										}
										else if(textReader.NodeType == XmlNodeType.Element && textReader.Name.ToUpper() == "PUBDATE")
										{
											item.PubDate = System.Convert.ToDateTime(textReader.ReadString());
										}
										else if(textReader.NodeType == XmlNodeType.Element && textReader.Name.ToUpper() == "NG:POSTID")
										{
											item.Id = textReader.ReadString();
										}
										else if(textReader.NodeType == XmlNodeType.Element && textReader.Name.ToUpper() == "NG:READ")
										{
											item.Read = System.Convert.ToBoolean(textReader.ReadString());
										}
										else if(textReader.NodeType == XmlNodeType.Element && textReader.Name.ToUpper() == "NG:CLIPPED")
										{
											item.Clipped = System.Convert.ToBoolean(textReader.ReadString());
										}
										else if(textReader.NodeType == XmlNodeType.Element && textReader.Name.ToUpper() == "NG:SCRUBBED")
										{
											item.Scrubbed = System.Convert.ToBoolean(textReader.ReadString());
										}
										else if(textReader.NodeType == XmlNodeType.Element && textReader.Name.ToUpper() == "AUTHOR")
										{
											item.Author = textReader.ReadString();
										}
										else if(textReader.NodeType == XmlNodeType.Element && textReader.Name.ToUpper() == "NG:AVGRATING")
										{
											try
											{
												// Ratings above zero are kept as text rounded to two
												// places. Decimal rounding goes to the even digit at
												// a midpoint, so 4.125 becomes 4.12. Ratings that
												// cannot be parsed are skipped.
												Decimal value = Convert.ToDecimal(textReader.ReadString());
												if(value > 0)
												{
													value = Math.Round(value, 2);
													item.NGRating = value.ToString();
												}
											}
											catch
											{
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch(Exception exc)
			{
			}
			finally
			{
				if(textReader != null)
				{
					textReader.Close();
				}

				if(reader != null)
				{
					reader.Close();
				}
			}
		}

		/// <summary>
		/// Processes one queue on the worker thread. Each feed starts from its cached posts. Unless
		/// the sync was cancelled, the feed is then downloaded, with the sync token when
		/// useSyncToken is set, parsed and rewritten to &lt;id&gt;.xml. The resulting state,
		/// FETCHED or FetchError, goes to the tree through controlInvoker.
		/// </summary>
		private void FetchFeeds(ArrayList feedNodes, bool useSyncToken, ref int postsNotFetched)
		{
			string appPath = settings.GetSetting("FeedStorage", Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));

			foreach(ngTreeNode node in feedNodes)
			{
				// Abort processing if the user has closed the app
				if(this.closing == true)
				{
					break;
				}

				ngFeed feed = new ngFeed();
				feed.Id = node.Id;
                feed.FolderID = node.FolderId;
                feed.Title = node.Title;
				RestorePostsFromCache(appPath, node.Id, ref feed);

				// Starts as FetchError so a cancelled feed is shown as not fetched.
				ngTreeNode.FetchedState newFetchedState = ngTreeNode.FetchedState.FetchError;

				if(this.okayToFetch)
				{
					try
					{
						newFetchedState = ngTreeNode.FetchedState.Fetching;
						this.controlInvoker.Invoke(new MethodCallInvoker(this.UpdateStatusBar), new object[]{feed.Title});

						string token = string.Empty;
						if(useSyncToken)
						{
							token = this.sync.SyncToken;
						}

						FeedWebService fws = new FeedWebService();
						fws.Credentials = this.sync.Credentials;
						fws.Timeout = 60000;
						System.Threading.Timer t = new System.Threading.Timer(new TimerCallback(this.WebServiceTimeoutHandler), fws, fws.Timeout + 30000, Timeout.Infinite);
						XmlElement rssNews = fws.GetNews(node.Id, this.sync.Location, token, true);

						bool applyThrottle = false;
						if(settings.GetSetting("MaximumPostsPerFeedEnabled", "true").ToUpper() == "TRUE")
						{
							applyThrottle = true;
						}

						feed.ThrottlePostList = applyThrottle;

						feed.Parse(rssNews);
						t.Dispose();
						// Adds the number of posts cut by the per-feed limit to the running total.
						postsNotFetched = postsNotFetched + feed.OverMaxPostCount;

						newFetchedState = ngTreeNode.FetchedState.FETCHED;

						StoreFeed(appPath, ref feed);
					}
					catch(Exception exc)
					{
						postsNotFetched = postsNotFetched - feed.OverMaxPostCount;
						newFetchedState = ngTreeNode.FetchedState.FetchError;
					}
				}
				else
				{
					newFetchedState = ngTreeNode.FetchedState.FetchError;
				}

				// Sent even when the sync was cancelled or the download failed, so every queued
				// node leaves the Fetching state.
				this.controlInvoker.Invoke(new MethodCallInvoker(this.UpdateFeedInTree), new object[]{feed, newFetchedState});
			}
		}
	}
}

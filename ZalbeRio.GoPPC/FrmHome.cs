/*
 * Runs the main window of a Windows Mobile feed reader: a tree of folders and feeds kept in step
 * with a remote subscription service. The first activation logs the user on, finds or creates this
 * device's location, then either rebuilds the tree from folders.opml and syncs, or loads the live
 * list for a new user. DoSync uploads pending read states and clippings, merges subscription
 * changes and starts FeedFetchWorker, whose results reach the tree through controlInvoker until
 * FeedUpdateComplete reopens autoSyncEvent for AutoSyncWorker. Pending state is kept in files
 * beside the executable between runs.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using System.Threading;
using Timer = System.Threading.Timer;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Net;
using Microsoft.WindowsCE.Forms;
using OpenNETCF.Windows.Forms;

using ZalbeRio.NewsGatorAPI;
using ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem;
using ZalbeRio.NewsGatorAPI.com.newsgator.services.location;
using ZalbeRio.GoPPC.Utils;
using ZalbeRio.GoPPC.Utils.Crypto;

namespace ZalbeRio.GoPPC

{
    public class FrmHome : System.Windows.Forms.Form
    {
        #region WIN32 INTERFACE
        [DllImport("Coredll.dll")]
		static extern UInt32 GetKeyboardStatus ();

		[DllImport("coredll.dll", SetLastError=true)] 
		static  extern int GetLastError();

		/// <summary>
		/// P/Invoke to CreateMutexW in coredll; the constructor uses it to create a named mutex
		/// with the UI thread as its initial owner.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint="CreateMutexW", CharSet=CharSet.Unicode, SetLastError=true)] 
		static extern int CreateMutex(IntPtr lpMutexAttributes, bool InitialOwner, string MutexName);
		const int ERROR_ALREADY_EXISTS = 183;

        private const string PURCHASE_DOMAIN = "www.newsgator.com" ;
        /// <summary>
        /// Product name sent, with the assembly version, to CheckForUpdates when DoSync runs its
        /// update check.
        /// </summary>
        private const string PRODUCT_NAME = "NewsGator Go! for Windows Mobile" ;

        #endregion WIN32 INTERFACE
        #region PRIVATE MEMBERS
        /// <summary>
        /// Update interval passed to FrmSplashScreen by StartSplash.
        /// </summary>
        private const int kSplashUpdateInterval_ms = 200;
        private const int kMinAmountOfSplashTime_ms = 8000;

        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem mnuMenu;
        private System.Windows.Forms.MenuItem mnuSync;
        private System.Windows.Forms.MenuItem mnuFeedOrFolder;
        private System.Windows.Forms.ImageList imageListFeeds;
        private System.Windows.Forms.MenuItem mnuExit;
        private System.Windows.Forms.TreeView treFeeds;
        
        private System.Windows.Forms.MenuItem mnuSettings;
        /// <summary>
        /// Cradle state seen on the previous AutoSyncWorker pass; a change from not cradled to
        /// cradled starts a sync when SyncOnCradle is on, while staying cradled does not.
        /// </summary>
        private bool deviceCradled;
        
        /// <summary>
        /// Created in the constructor with this form; FeedFetchWorker, FetchFeeds and
        /// AutoSyncWorker reach form methods such as DoSync, UpdateFeedInTree and
        /// FeedUpdateComplete only through it, passing their arguments as an object[] to match the
        /// object[] overloads those methods have.
        /// </summary>
        private ZalbeRio.GoPPC.Utils.ControlInvoker controlInvoker = null;
        /// <summary>
        /// Last orientation seen, set at start-up from the screen bounds; FrmHome_Resize lays the
        /// tree out again only when the bounds give a different value, so ordinary resizes cause no
        /// work.
        /// </summary>
        private ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation currentOrientation;
        /// <summary>
        /// Created in FrmHome_Activated from the NumberOfFeedsToCache setting. It holds the
        /// in-memory feed cache, the pending read-state strings (updatedPostsCollection) and the
        /// pending clippings, and its Offset field is passed by ref to every LogException call, so
        /// logging before it exists would throw.
        /// </summary>
        private ZalbeRio.GoPPC.Utils.Globals globals = null;
        private Label lblNoFeeds;
        /// <summary>
        /// The single feed view ViewFeed keeps; ViewFeed disposes the previous one before opening
        /// another, and the Download callbacks update it directly when the download belongs to the
        /// feed it shows.
        /// </summary>
        private FrmFeedItems frmFeedItems = null;
        /// <summary>
        /// Service client built in FrmHome_Activated from the SSL, ServicesDomain and ProxyServer
        /// settings; it carries the credentials, the chosen location and the subscription sync
        /// token used by every later call.
        /// </summary>
        private ZalbeRio.NewsGatorAPI.Sync sync = null;
        /// <summary>
        /// Makes FrmHome_Activated run the start-up sequence on the first activation only.
        /// </summary>
        private bool firstTime = true;
        private bool haveClippingsFolders = false;
        private bool keyValid = false;
        private bool trialExpired = false;
        /// <summary>
        /// Default host, replaced at start-up by the trimmed ServicesDomain setting before the
        /// client is built.
        /// </summary>
        private string servicesDomain = "services.newsgator.com";
        private MenuItem mnuFullSync;

        /// <summary>
        /// Splash form running its own message loop on the thread StartSplash runs on; null
        /// whenever no splash is up, which OnPaint, UpdateSplashStatus and CloseSplash test.
        /// </summary>
        private static FrmSplashScreen splash = null;
        private MenuItem mnuDynamicFlowRiver;

        /// <summary>
        /// Set once by FrmHome_Closing; AutoSyncWorker reads it from its own thread and stops at
        /// its next check, and FetchFeeds skips every feed it has not reached.
        /// </summary>
        private bool closing = false;
        /// <summary>
        /// Token taken from the subscription list in DoSync; FeedUpdateComplete commits it to the
        /// client and to settings only when it is non-empty, after the fetch pass ends.
        /// </summary>
        private string newSyncToken = string.Empty;
        /// <summary>
        /// These license-check fields are reset together by mnuSettings_Click when the settings
        /// dialog reports a new user.
        /// </summary>
        private DateTime lastKeyValidationCheck = DateTime.MinValue;
        private DateTime lastKeyExistsCheck = DateTime.MinValue;
        /// <summary>
        /// Time of the last successful update check; MinValue makes the first non-silent DoSync
        /// check, and a failed check leaves it unchanged so the next sync tries again.
        /// </summary>
        private DateTime lastVersionCheck = DateTime.MinValue;
        /// <summary>
        /// Start of the current auto-sync interval; set at start-up, by AutoSyncWorker when it
        /// triggers a sync, and by FeedUpdateComplete when a fetch pass ends.
        /// </summary>
        private DateTime lastAutoSyncTime = DateTime.MinValue;
        private AutoResetEvent wakeEvent = new AutoResetEvent(true);
        /// <summary>
        /// Gate for AutoSyncWorker, created open. FeedFetchWorker resets it so AutoSyncWorker waits
        /// while feeds are being fetched; FeedUpdateComplete(object[]) and FrmHome_Closing set it
        /// again. Being a ManualResetEvent, it stays open after WaitOne returns.
        /// </summary>
        private ManualResetEvent autoSyncEvent = new ManualResetEvent(true);
        /// <summary>
        /// Locations of the account as ngLocation entries, filled from the service at logon or from
        /// locations.dat at start-up, and handed by ref to FrmLogin and FrmAllSettings.
        /// </summary>
        private ArrayList locations = new ArrayList();

        /// <summary>
        /// Cleared by Cancel Sync so FetchFeeds skips the feeds it has not reached yet; set true
        /// just before each fetch worker starts.
        /// </summary>
        private bool okayToFetch = true;
        /// <summary>
        /// Detached node copies built by GetFeedsToFetch; the fetch thread iterates this list while
        /// the UI thread keeps editing the real tree nodes.
        /// </summary>
        public ArrayList feedsToFetch = new ArrayList();
        private MenuItem mnuRemoveFeedFromNewsGator;
        private MenuItem mnuRemoveFeedFromGo;
        private MenuItem mnuRenameFolder;
        private MenuItem mnuRemoveFolderFromNewsGator;
        private MenuItem mnuRemoveFolderFromGo;
        private MenuItem mnuAddFeedToGo;
        private MenuItem mnuRefreshFeed;
        private MenuItem mnuMarkFeedReadUnread;
        private TextBox txtStatusBar;
        private ProgressBar pbarSync;
        private ContextMenu cmuRiver;
        private MenuItem mnuFlowRiver;
        private MenuItem mnuSearch;
        private MenuItem mnuTopPosts;
        private MenuItem mnuMedia;
        private Notification notificationSync;
        private MenuItem mnuCleanup;
        /// <summary>
        /// Application settings; read everywhere with string defaults and written back with
        /// SetSetting followed by UpdateFile.
        /// </summary>
        private Settings settings = new Settings();
        /// <summary>
        /// Cleared while DisplaySubscriptionList rebuilds the tree and set again in its finally
        /// block.
        /// </summary>
        private bool updateUI = true;

        #endregion PRIVATE MEMBERS
        #region PUBLIC PROPERTIES

        public ZalbeRio.GoPPC.Utils.Globals MyGlobals
        {
            get
            {
                return globals;
            }
            set
            {
                globals = value;
            }

        }

        /// <summary>
        /// Exposes the same client to child forms; mnuAddFeedToGo_Click passes it to
        /// FrmGenericInput.
        /// </summary>
        public ZalbeRio.NewsGatorAPI.Sync MySync
        {
			get
			{
				return sync;
			}
			set
			{
				sync = value;
			}
        }

		public Settings MySettings
		{
			get
			{
				return settings;
			}
			set
			{
                settings = value;				
			}
		}
		#endregion PUBLIC PROPERTIES
        #region PUBLIC METHODS
        /// <summary>
        /// Builds the designer controls, then the context items that mnuMenu_Popup adds to the
        /// Feed/Folder submenu each time the menu opens; they belong to no menu until then. It also
        /// takes the named mutex and creates controlInvoker, which the worker threads need later.
        /// </summary>
        public FrmHome()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            mnuRemoveFeedFromNewsGator = new MenuItem();
            this.mnuRemoveFeedFromNewsGator.Text = "Remove from NewsGator";
            this.mnuRemoveFeedFromNewsGator.Click += new EventHandler(this.mnuRemoveFeedFromNewsGator_Click);

            mnuRemoveFeedFromGo = new MenuItem();
            this.mnuRemoveFeedFromGo.Text = "Remove from Go!";
            this.mnuRemoveFeedFromGo.Click += new EventHandler(this.mnuRemoveFeedFromGo_Click);

            this.mnuRenameFolder = new System.Windows.Forms.MenuItem();
            this.mnuRenameFolder.Text = "Rename";
            this.mnuRenameFolder.Click += new System.EventHandler(this.mnuRenameFolder_Click);

            mnuRemoveFolderFromNewsGator = new MenuItem();
            this.mnuRemoveFolderFromNewsGator.Text = "Remove from NewsGator";
            this.mnuRemoveFolderFromNewsGator.Click += new EventHandler(this.mnuRemoveFolderFromNewsGator_Click);

            mnuRemoveFolderFromGo = new MenuItem();
            this.mnuRemoveFolderFromGo.Text = "Remove from Go!";
            this.mnuRemoveFolderFromGo.Click += new EventHandler(this.mnuRemoveFolderFromGo_Click);

            mnuAddFeedToGo = new MenuItem();
            this.mnuAddFeedToGo.Text = "Add Feed";
            this.mnuAddFeedToGo.Click += new EventHandler(this.mnuAddFeedToGo_Click);

            this.mnuDynamicFlowRiver = new MenuItem();
            this.mnuDynamicFlowRiver.Text = "Newspaper View";
            this.mnuDynamicFlowRiver.Click += new EventHandler(this.mnuDynamicFlowRiver_Click);

            mnuRefreshFeed = new MenuItem();
            this.mnuRefreshFeed.Text = "&Refresh";
            this.mnuRefreshFeed.Click += new EventHandler(this.mnuRefreshFeed_Click);

            mnuMarkFeedReadUnread = new MenuItem();
            // The ampersand marks the access letter; treFeeds_KeyDown separately maps R and A to
            // these two handlers.
            this.mnuMarkFeedReadUnread.Text = "M&ark Read";
            this.mnuMarkFeedReadUnread.Click += new EventHandler(this.mnuMarkFeedReadUnread_Click);

            CreateMutex(IntPtr.Zero, true, "NewsGatorMobileMutex");
            controlInvoker = new ZalbeRio.GoPPC.Utils.ControlInvoker(this);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style layout: the tree, the empty-list label, the status text box and the
        /// progress bar all start hidden, and RefreshTreeView later sets their bounds and
        /// visibility from the client size. The order of the image list fixes the icon indexes
        /// RefreshTreeNode uses.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmHome));
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.mnuSync = new System.Windows.Forms.MenuItem();
            this.mnuMenu = new System.Windows.Forms.MenuItem();
            this.mnuFeedOrFolder = new System.Windows.Forms.MenuItem();
            this.mnuFullSync = new System.Windows.Forms.MenuItem();
            this.mnuCleanup = new System.Windows.Forms.MenuItem();
            this.mnuTopPosts = new System.Windows.Forms.MenuItem();
            this.mnuMedia = new System.Windows.Forms.MenuItem();
            this.mnuSearch = new System.Windows.Forms.MenuItem();
            this.mnuSettings = new System.Windows.Forms.MenuItem();
            this.mnuExit = new System.Windows.Forms.MenuItem();
            this.treFeeds = new System.Windows.Forms.TreeView();
            this.cmuRiver = new System.Windows.Forms.ContextMenu();
            this.mnuFlowRiver = new System.Windows.Forms.MenuItem();
            this.imageListFeeds = new System.Windows.Forms.ImageList();
            this.lblNoFeeds = new System.Windows.Forms.Label();
            this.txtStatusBar = new System.Windows.Forms.TextBox();
            this.pbarSync = new System.Windows.Forms.ProgressBar();
            this.notificationSync = new Microsoft.WindowsCE.Forms.Notification();
            this.SuspendLayout();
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
            this.mnuMenu.MenuItems.Add(this.mnuFeedOrFolder);
            this.mnuMenu.MenuItems.Add(this.mnuFullSync);
            this.mnuMenu.MenuItems.Add(this.mnuCleanup);
            this.mnuMenu.MenuItems.Add(this.mnuTopPosts);
            this.mnuMenu.MenuItems.Add(this.mnuMedia);
            this.mnuMenu.MenuItems.Add(this.mnuSearch);
            this.mnuMenu.MenuItems.Add(this.mnuSettings);
            this.mnuMenu.MenuItems.Add(this.mnuExit);
            this.mnuMenu.Text = "Menu";
            this.mnuMenu.Popup += new System.EventHandler(this.mnuMenu_Popup);
            // 
            // mnuFeedOrFolder
            // 
            this.mnuFeedOrFolder.Text = "FeedorFolder";
            // 
            // mnuFullSync
            // 
            this.mnuFullSync.Text = "Reset S&ync";
            this.mnuFullSync.Click += new System.EventHandler(this.mnuFullSync_Click);
            // 
            // mnuCleanup
            // 
            this.mnuCleanup.Text = "&Cleanup";
            this.mnuCleanup.Click += new System.EventHandler(this.mnuCleanup_Click);
            // 
            // mnuTopPosts
            // 
            this.mnuTopPosts.Text = "&Top Posts";
            this.mnuTopPosts.Click += new System.EventHandler(this.mnuTopPosts_Click);
            // 
            // mnuMedia
            // 
            this.mnuMedia.Text = "&My Media";
            this.mnuMedia.Click += new System.EventHandler(this.mnuMedia_Click);
            // 
            // mnuSearch
            // 
            this.mnuSearch.Text = "&Search";
            this.mnuSearch.Click += new System.EventHandler(this.mnuSearch_Click);
            // 
            // mnuSettings
            // 
            this.mnuSettings.Text = "Se&ttings";
            this.mnuSettings.Click += new System.EventHandler(this.mnuSettings_Click);
            // 
            // mnuExit
            // 
            this.mnuExit.Text = "E&xit";
            this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
            // 
            // treFeeds
            // 
            this.treFeeds.ContextMenu = this.cmuRiver;
            this.treFeeds.ImageIndex = 0;
            this.treFeeds.ImageList = this.imageListFeeds;
            this.treFeeds.Location = new System.Drawing.Point(0, 0);
            this.treFeeds.Name = "treFeeds";
            this.treFeeds.SelectedImageIndex = 0;
            this.treFeeds.Size = new System.Drawing.Size(152, 112);
            this.treFeeds.TabIndex = 1;
            this.treFeeds.Visible = false;
            this.treFeeds.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treFeeds_AfterSelect);
            this.treFeeds.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treFeeds_KeyDown);
            // 
            // cmuRiver
            // 
            this.cmuRiver.MenuItems.Add(this.mnuFlowRiver);
            this.cmuRiver.Popup += new EventHandler(cmuRiver_Popup);
            // 
            // mnuFlowRiver
            // 
            this.mnuFlowRiver.Text = "Newspaper View";
            this.mnuFlowRiver.Click += new System.EventHandler(this.mnuFlowRiver_Click);
            // 
            // imageListFeeds
            // 
            this.imageListFeeds.Images.Clear();
            this.imageListFeeds.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
            this.imageListFeeds.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
            this.imageListFeeds.Images.Add(((System.Drawing.Image)(resources.GetObject("resource2"))));
            this.imageListFeeds.Images.Add(((System.Drawing.Image)(resources.GetObject("resource3"))));
            this.imageListFeeds.Images.Add(((System.Drawing.Image)(resources.GetObject("resource4"))));
            this.imageListFeeds.Images.Add(((System.Drawing.Image)(resources.GetObject("resource5"))));
            this.imageListFeeds.Images.Add(((System.Drawing.Image)(resources.GetObject("resource6"))));
            this.imageListFeeds.Images.Add(((System.Drawing.Image)(resources.GetObject("resource7"))));
            // 
            // lblNoFeeds
            // 
            this.lblNoFeeds.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.lblNoFeeds.Location = new System.Drawing.Point(3, 17);
            this.lblNoFeeds.Name = "lblNoFeeds";
            this.lblNoFeeds.Size = new System.Drawing.Size(234, 60);
            this.lblNoFeeds.Text = "The subscription list on your device is currently empty!";
            this.lblNoFeeds.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.lblNoFeeds.Visible = false;
            // 
            // txtStatusBar
            // 
            this.txtStatusBar.ForeColor = System.Drawing.SystemColors.Highlight;
            this.txtStatusBar.Location = new System.Drawing.Point(0, 118);
            this.txtStatusBar.Name = "txtStatusBar";
            this.txtStatusBar.ReadOnly = true;
            this.txtStatusBar.Size = new System.Drawing.Size(100, 21);
            this.txtStatusBar.TabIndex = 2;
            this.txtStatusBar.TabStop = false;
            this.txtStatusBar.Visible = false;
            // 
            // pbarSync
            // 
            this.pbarSync.Location = new System.Drawing.Point(110, 119);
            this.pbarSync.Name = "pbarSync";
            this.pbarSync.Size = new System.Drawing.Size(42, 20);
            this.pbarSync.Visible = false;
            // 
            // notificationSync
            // 
            this.notificationSync.Caption = "Go! Sync";
            this.notificationSync.InitialDuration = 5;
            this.notificationSync.Text = "Go! synchronization in progress...";
            // 
            // FrmHome
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.pbarSync);
            this.Controls.Add(this.txtStatusBar);
            this.Controls.Add(this.lblNoFeeds);
            this.Controls.Add(this.treFeeds);
            this.Menu = this.mainMenu;
            this.Name = "FrmHome";
            this.Text = "NewsGator Go!";
            this.Resize += new System.EventHandler(this.FrmHome_Resize);
            this.Activated += new System.EventHandler(this.FrmHome_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmHome_Closing);
            this.GotFocus += new System.EventHandler(this.FrmHome_GotFocus);
            this.Load += new System.EventHandler(this.FrmHome_Load);
            this.ResumeLayout(false);

        }

        #endregion PUBLIC METHODS
        #region PUBLIC THREAD ENTRY POINTS
        /// <summary>
        /// Entry point; OpenNETCF's ApplicationEx.Run shows the form and runs its message loop on
        /// this thread.
        /// </summary>
        static void Main() 
        {
            ApplicationEx.Run(new FrmHome());
        }
        #endregion PUBLIC THREAD ENTRY POINTS
        #region PRIVATE THREAD ENTRY POINTS

        // thread entry point for splash screen
        public static void StartSplash()
        {
            // Assigned on the splash thread, so the field may still be null for a short time after
            // that thread starts; until then UpdateSplashStatus drops its status text and OnPaint
            // paints normally.
            splash = new FrmSplashScreen(kSplashUpdateInterval_ms);
            ApplicationEx.Run(splash);
        }

        /// <summary>
        /// Ends the splash, then disposes it and clears the field; later calls return at once,
        /// which matters because RefreshTreeView calls this on every layout.
        /// </summary>
        void CloseSplash()
        {
            if (splash == null) return;

            // Invoke runs KillMe on the splash's own thread and waits for it, so Dispose below
            // runs only after the splash has handled it.
            splash.Invoke(new System.EventHandler(splash.KillMe)); 
            splash.Dispose();
            splash = null;
        }
        
        void UpdateSplashStatus(string statusString)
        {    
            // status string can be null
            if (splash != null)
            {
                splash.StatusString = statusString;
            }
        }


        // suppress painting while splash screen is up
        protected override void OnPaint(PaintEventArgs e)
        {
            if (splash != null)
                return;

            base.OnPaint(e);
        }

        /// <summary>
        /// Start-up sequence, run once: a runtime version warning, client set-up from settings, a
        /// logon loop, then either the cached path (restore the tree and pending state, optionally
        /// sync, start AutoSyncWorker) or the new-user path (default feed, live list, fetch and
        /// auto-sync threads). A failure outside the logon loop closes the form with
        /// DialogResult.Cancel, which FrmHome_Closing treats as nothing to save.
        /// </summary>
        private void FrmHome_Activated(object sender, System.EventArgs e)
        {
            if(firstTime) 
            {
                // Cleared first, so an activation during the dialogs below does not start the
                // sequence again.
                firstTime = false;

                try
                {
                    // The running runtime version is compared with this string part by part, major
                    // first: the first lower part turns the warning on and the first higher part
                    // ends the comparison without one, so equal major and minor with a lower build
                    // warns whatever the revision. A malformed string only skips the warning,
                    // since the catch swallows it.
                    string compactFrameworkVersion = "2.0.7045.0";
                    int major = Environment.Version.Major;
                    int minor = Environment.Version.Minor;
                    int build = Environment.Version.Build;
                    int revision = Environment.Version.Revision;

                    string[] versionParts = compactFrameworkVersion.Split(new char[] { '.' });
                    int appMajor = System.Convert.ToInt32(versionParts[0]);
                    int appMinor = System.Convert.ToInt32(versionParts[1]);
                    int appBuild = System.Convert.ToInt32(versionParts[2]);
                    int appRevision = System.Convert.ToInt32(versionParts[3]);

                    bool useWarning = false;
                    if (major < appMajor) { useWarning = true; }
                    else if (major == appMajor && minor < appMinor) { useWarning = true; }
                    else if (major == appMajor && minor == appMinor && build < appBuild) { useWarning = true; }
                    else if (major == appMajor && minor == appMinor && build == appBuild && revision < appRevision) { useWarning = true; }

                    if (useWarning)
                    {
                        string messageString = "For the best experience on your mobile device, use Microsoft’s Compact Framework Version 2.0 SP 2.\r\n\r\nVisit www.microsoft.com to get the latest version of the framework.";
                        MessageBox.Show(messageString, "NewsGator Go! Sync", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    }
                }
                catch (Exception) { }

                XmlElement docElement = null;
                string syncToken = string.Empty;

                // A folders.opml beside the executable marks a returning user whose tree can be
                // rebuilt locally; without it the user counts as new and the logon form is forced.
                string foldersOpml = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + "folders.opml";
                bool newUser = true;
                if (File.Exists(foldersOpml)) { newUser = false; }

                try
                {
                    // Auto-sync intervals count from start-up.
                    lastAutoSyncTime = DateTime.Now;

                    // Loads the stored settings before anything below reads them.
                    settings.Fetch();
                    
					servicesDomain = settings.GetSetting("ServicesDomain", ("services.newsgator.com")).Trim();
					string proxyServer = settings.GetSetting("ProxyServer", "");
					
                    bool secure = false;
					// Only TRUE, in any letter case, turns SSL on; the default is on.
					if(settings.GetSetting("SSL", "true").ToUpper() == "TRUE") { secure = true; }

					string httpPrefix = "http://";
					if(secure == true)
                    {
						httpPrefix = "https://";
					}

					// FrmLogin receives this client by ref, so it must exist before the logon
					// loop.
					sync = new Sync(null, httpPrefix, servicesDomain, proxyServer);
                
                    // Menus start in the fetching state; the cached path calls EnableSync in its
                    // finally block unless a start-up fetch is running, and otherwise
                    // FeedUpdateComplete does it when the fetch ends.
                    DisableSync();
                
    				currentOrientation = Globals.ScreenOrientation.Portrait;
					if(Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
					{
						currentOrientation = Globals.ScreenOrientation.Landscape;
					}

					// Cache size for Globals comes from NumberOfFeedsToCache, default 10; a
					// non-numeric value throws and ends start-up through the outer catch.
					globals = new ZalbeRio.GoPPC.Utils.Globals(Convert.ToInt32(settings.GetSetting("NumberOfFeedsToCache","10")));

    				string username = settings.GetSetting("UserName","<NewsGator Username>");
					string clearTextPassword = Simple.decrypt(settings.GetSetting("Password", ""));			

					bool rememberMe = false;
					if(settings.GetSetting("RememberMe","true").ToUpper() == "TRUE") { rememberMe = true; }
					// With RememberMe off the stored password is blanked at once, so the logon
					// loop below always runs in that case, now and on every later start.
					if(rememberMe == false) { settings.SetSetting("Password", string.Empty); }

					// present the login form if this is a new user, the username is the default
					// or rememberMe is false
					bool loggedOn = false;
                    // Repeats until a logon succeeds. The form is skipped only when all three
                    // hold: a returning user, RememberMe on, and a username other than the
                    // placeholder; for example a returning user with RememberMe off sees the form
                    // on every start.
                    while(loggedOn == false && (newUser == true || (rememberMe == false || username == "<NewsGator Username>")))
                    {
                        try
                        {
						    // Settings, client, tree and location list are passed by ref, so the
						    // logon form can change each of them before this method reads them
						    // again.
						    FrmLogin frmLogin = new FrmLogin(ref settings, ref sync, ref treFeeds, ref locations, newUser);
                            // show the login form
						    if(frmLogin.ShowDialog() == DialogResult.Cancel)
                            {
						        // Cancelling the logon ends start-up; FrmHome_Closing sees
						        // DialogResult.Cancel and writes nothing.
						        this.DialogResult = DialogResult.Cancel;
						        this.Close();
                                return;
						    }
                        
						    Cursor.Current = Cursors.WaitCursor;
                        
						    // if the login form said this was a new user, delete feed folders
						    if(frmLogin.NewUser == true)
                            {
                                // A different account makes every local file stale: pending read
                                // states (posts0.dat), pending clippings (posts2.dat), cached feed
                                // XML except files starting with AppConfig, and folders.opml are
                                // deleted, and the new-user path below rebuilds the tree from the
                                // service.
                                newUser = true;
								globals.updatedPostsCollection.Clear();
								string updatedPosts  = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + "posts0.dat";
								if(File.Exists(updatedPosts)) { File.Delete(updatedPosts); }

					    		globals.clippedPosts.Clear();
								string clippedPosts  = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + "posts2.dat";
								if(File.Exists(clippedPosts)) { File.Delete(clippedPosts); }

								string feedStorage = settings.GetSetting("FeedStorage",Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));

								foreach (string file in Directory.GetFiles(feedStorage))
								{
									FileInfo fInfo = new FileInfo(file);
                                
									if (fInfo.Name.EndsWith(".xml") && 
											!fInfo.Name.StartsWith("AppConfig") && 
												File.Exists(fInfo.FullName))
									{
										File.Delete(fInfo.FullName);
									}
								}
							
								if(File.Exists(foldersOpml)) { File.Delete(foldersOpml); }
							}

							// Each device uses a location named NGMobile- plus its host name; it
							// is looked up by exact name in the account's locations and created
							// when missing, the new entry joining the list with the id the service
							// returns.
							string machineName = "NGMobile-" + System.Net.Dns.GetHostName();
						
							locations.Clear();
							GetLocations(ref locations);

							bool locationExists = false;
							foreach (ngLocation l in locations)
							{
								if(l.Name == machineName) { locationExists = true; break; }
							}

							if(locationExists == false)
							{
								int locationID = CreateLocation(machineName);
								ngLocation nl = new ngLocation();
								nl.Id = locationID;
								nl.Name = machineName;
								locations.Add(nl);
							}

							// The chosen name is saved and locations.dat rewritten, so later
							// starts can match the location from local data.
							settings.SetSetting("NewsGatorLocation", machineName);
							settings.UpdateFile();

							PersistLocations();
						
							loggedOn = true;
                        }
                        catch(System.Net.WebException ex)
                        {
                            // if we have a response, it's probably invalid credentials or the account was removed
                            if(ex.Response != null)
                            {
						        Cursor.Current = Cursors.Default;
                                string messageString = "Please check your NewsGator credentials.";
                                MessageBox.Show(messageString, "NewsGator Go! Sync", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                            }
                            // otherwise we have a problem with the network, ask the user to check the network
                            else
                            {
						        Cursor.Current = Cursors.Default;
                                string messageString = "Please ensure you have a network connection.";
                                MessageBox.Show(messageString, "NewsGator Go! Sync", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                            }
                        }
                        catch(System.Exception)
                        {
						    Cursor.Current = Cursors.Default;
                            string messageString = "Please check your credentials and ensure you have a network connection.";
                            MessageBox.Show(messageString, "NewsGator Go! Sync", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                        }
						finally
						{
							Cursor.Current = Cursors.Default;
						}
                    }

                    // start the splash screen
                    try
                    {
					    Thread splashThread = new Thread(new ThreadStart(StartSplash));
						splashThread.Start();
                        // The pause gives the splash thread time to start; UpdateSplashStatus
                        // silently drops text while the splash field is still null.
                        Thread.Sleep(1500);

						// Read again because the logon form may have changed them in settings.
						username = settings.GetSetting("UserName","<NewsGator Username>");
						clearTextPassword = Simple.decrypt(settings.GetSetting("Password", ""));			
						string organization = settings.GetSetting("Organization",string.Empty).Trim();
						// An Organization setting is prefixed with a backslash, e.g. organization
						// org and user jo give org\jo; a Domain setting is passed as the
						// credential's domain instead.
						if(organization.Length > 0) { username = organization + @"\" + username; }
						string domain = settings.GetSetting("Domain",string.Empty).Trim();
						if(domain.Length > 0)
						{
							sync.Credentials = new NetworkCredential(username, clearTextPassword.Trim(), domain);     
						}
						else
						{
							sync.Credentials = new NetworkCredential(username, clearTextPassword.Trim());     
						}

						if(newUser == false)
						{
							// Returning users read the location list saved in locations.dat; a new
							// user's list was just filled from the service in the logon loop.
							RestoreLocations(ref locations);
						}

						// The saved location name is matched ignoring case and surrounding spaces;
						// with no match the location keeps Id -1 and only its name.
						string newsGatorLocation = settings.GetSetting("NewsGatorLocation","NewsGator Web Edition");
						ngLocation ngl = new ngLocation();
						ngl.Id = -1;
						ngl.Name = newsGatorLocation;
						foreach (ngLocation l in locations)
						{
							if(l.Name.ToUpper().Trim().CompareTo(newsGatorLocation.ToUpper().Trim()) == 0)
							{
								ngl.Id = l.Id;
								break;
							}
						}
                    
						sync.Location = ngl;

						if(newUser == false)
						{						
							// DoSync sets okayToFetch again only when it starts the fetch worker.
							okayToFetch = false;
							// the offline case: get the subscription list from the cache, get the subscription updates from local storage
							try
							{
								UpdateSplashStatus("Restoring feed list from cache");
								// Cached path: the tree comes from folders.opml and the token from
								// the SyncToken setting; the returned count stays 0 because
								// GetFeeds only counts on the live path.
								int totalFeedCount = GetFeeds(true, ref syncToken, ref docElement);
								sync.SyncToken = syncToken;

								UpdateSplashStatus("Restoring posts from cache");
								// Parent folder id 0 places the outermost outlines directly in the
								// tree's top collection.
								AddFeedAndPostOutlineToTreeView(docElement, 0, treFeeds.Nodes);

								// Both restore methods delete their file after reading; the
								// entries then live only in globals until PersistPostStateChanges
								// and PersistClippedPosts write them again.
								RestorePostStateChanges();
								RestoreClippedPosts();

								bool syncOnStart = false;
								if(settings.GetSetting("SyncOnStart","true").ToUpper() == "TRUE") { syncOnStart = true; }
								if(syncOnStart == true) 
								{
									// Silent sync: failures show no message box and are only
									// logged.
									DoSync(false, true);
									// Closes the gate before AutoSyncWorker starts, so its first
									// check waits for the start-up fetch to finish. Without a fetch
									// (radio off, a failed sync) nothing would open it again.
									if(okayToFetch == true) { autoSyncEvent.Reset(); }
								}

								// a thread to wait for the auto sync interval, and then initiate a sync
								Thread autoSync = new Thread(new ThreadStart(this.AutoSyncWorker));
								autoSync.Start();
							}
							catch(System.Exception)
							{
							}
							finally
							{
								// Menus are enabled here even when restoring from the cache
								// failed; while the start-up fetch runs, FeedUpdateComplete
								// enables them when it ends.
								if(okayToFetch == false) { EnableSync(); }
							}
						}
						else if(newUser == true)
						{
							Thread.Sleep(3000);
		
							try
							{
								// Creates a folder and subscribes the NewsFeed setting's URL into
								// it; any failure is ignored, so a bad or missing feed does not
								// stop start-up.
								int feedFolderId = sync.CreateFeedFolder("NewsGator News", 0);
								string defaultFeed = settings.GetSetting("NewsFeed","http://blogs.newsgator.com/product_news/goforwindows.rss");
								sync.AddSubscription(defaultFeed, feedFolderId, false);		
							}
							catch(System.Exception)
							{
								//NewsFeed is not an xml file or does not exist
							}
								// the live sync case: get the subscription list from online NewsGator, display it using the information 
								// we got from the cache as the baseline
							int totalFeedCount = GetFeeds(false, ref syncToken, ref docElement);
							// Builds the tree with only the unread feeds, each queued as FETCHING
							// with a full fetch.
							DisplaySubscriptionList(totalFeedCount, ref docElement);

							// Copies of the queued feeds for the fetch thread; the progress bar
							// maximum below is their count.
							GetFeedsToFetch(treFeeds.Nodes, ref feedsToFetch);

							txtStatusBar.Visible = true;
							pbarSync.Visible = true;
							pbarSync.Value = 0;
							pbarSync.Maximum = feedsToFetch.Count;
						
							okayToFetch = true;

							// the worker thread to fetch the feeds
							Thread feedFetchWorkerThread = new Thread(new ThreadStart(this.FeedFetchWorker));
							feedFetchWorkerThread.Start();
                        
							// Closed here as well as inside FeedFetchWorker, so AutoSyncWorker,
							// started next, blocks on the gate whichever thread runs first.
							autoSyncEvent.Reset();

							// the worker thread to wait for auto sync interval, then initiate sync
							Thread autoSync = new Thread(new ThreadStart(this.AutoSyncWorker));
							autoSync.Start();

							// Sweeps nodes still marked for deletion and marks the rest for the
							// next merge, then drops folders left without children.
							PurgeSubscriptions(treFeeds.Nodes);
							Prune(treFeeds.Nodes, true);
					
							UpdateSplashStatus("Updating application settings");
							// The list's token is saved to settings and set on the client for
							// later calls.
							settings.SetSetting("SyncToken", syncToken);
							settings.UpdateFile();
							sync.SyncToken = syncToken;

							UpdateSplashStatus("Getting clippings folders");
							// Caches the clippings folders in clippings.opml; a failing service
							// call here ends start-up through the outer catch.
							GetClippingsFolders();
						}
                    }
                    catch(System.Exception ex)
                    {
					    // Rethrown so the outer catch shows the critical-error message and closes
					    // the form.
					    throw ex;
                    }

                    // Shows the tree when the root has children, otherwise the no-unread-posts
                    // message.
                    RefreshTreeView(Globals.MessageState.NoContent);
                }
                catch(System.Exception)
                {
                    // Any start-up failure closes the form as cancelled, so FrmHome_Closing saves
                    // nothing.
                    CloseSplash();
                    Cursor.Current = Cursors.Default;
                    string messageString = "A critical error has occurred. Please check your network connection and restart the application.";
                    MessageBox.Show(messageString, "NewsGator Go! Failure", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                    return;
                }
				finally
				{
					Cursor.Current = Cursors.Default;
					CloseSplash();
				}
            }
        }

        /// <summary>
        /// When the form gains focus, focus moves on to the tree and the status line and progress
        /// bar are brought to the front.
        /// </summary>
        private void FrmHome_GotFocus(object sender, System.EventArgs e)
        {
            if(treFeeds.Enabled == true && treFeeds.Focused == false)
			{
				treFeeds.Focus();
				pbarSync.BringToFront();
				txtStatusBar.BringToFront();
			}
        }

        private void FrmHome_Load(object sender, System.EventArgs e)
        {
        }

        private void FrmHome_Resize(object sender, System.EventArgs e)
        {
			Globals.ScreenOrientation newOrientation = Globals.ScreenOrientation.Portrait;
			if(Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
			{
				newOrientation = Globals.ScreenOrientation.Landscape;
			}

			// An orientation flip swaps width and height, so the tree and status line are laid out
			// again; NoChange keeps the current label text.
			if(newOrientation != currentOrientation)
			{
				currentOrientation = newOrientation;

                RefreshTreeView(Globals.MessageState.NoChange);
			}
        }

        private void FrmHome_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // AutoSyncWorker and FetchFeeds stop at their next check of this flag, after a
            // cancelled or failed start-up too.
            closing = true;
			// Opens the gate so an AutoSyncWorker blocked in WaitOne wakes; after its 30-second
			// sleep it sees closing and starts no sync.
			autoSyncEvent.Set();

			// a cancelled start-up does not save or sync anything
			if(this.DialogResult != DialogResult.Cancel)
			{
				try
				{								
					Cursor.Current = Cursors.WaitCursor;

                    // close the splash screen
                    CloseSplash();

                    bool syncOnExit = false;
					if(settings.GetSetting("SyncOnExit", "true").ToUpper() == "TRUE") { syncOnExit = true; }

					bool phoneRadioOff = false;
					try
					{
						// The radio counts as off only when a phone radio exists and is switched
						// off; if the state cannot be read, the exit sync goes ahead.
						phoneRadioOff = (Microsoft.WindowsMobile.Status.SystemState.PhoneRadioPresent && Microsoft.WindowsMobile.Status.SystemState.PhoneRadioOff);
					}
					catch {}

					// The exit sync sends read states and then, if any, clippings; each clears its
					// collection only after its call returns, and any error is swallowed so
					// closing continues.
					if(syncOnExit == true && phoneRadioOff == false)
					{
						try
						{
							UpdateReadState();
							if(globals.clippedPosts.Count > 0)
							{
								UpdateClippedPosts();
							}
						}
						catch {}
					}

					// Whatever is still pending, sent or not, is written to disk for the next
					// start. After a successful send the collections are empty and nothing is written.
					PersistPostStateChanges();
					PersistClippedPosts();

                    // Saves the tree as it stands, so the next start can rebuild it without the
                    // network.
                    PersistFoldersAndFeeds();

					// Media playback is stopped last, after all state is saved.
					globals.StopAllMedia();
				}
				catch {}
				finally
				{
					Cursor.Current = Cursors.Default;
				}
			}
        }
        #endregion PRIVATE THREAD ENTRY POINTS
        #region PRIVATE MESSAGE HANDLERS

        /// <summary>
        /// Only for folders: FrmGenericInput adds feeds into the selected folder, and a reported
        /// addition starts a normal, non-silent sync so the new feeds appear and are fetched.
        /// </summary>
        private void mnuAddFeedToGo_Click(object sender, EventArgs e)
        {
            try
            {
                ZalbeRio.NewsGatorAPI.ngTreeNode node = (ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode;
                if(node != null && node.Feed == false)
                {
                    FrmGenericInput dlg = new FrmGenericInput("Add Feed(s)", this.MySync, node.Id);
                    dlg.ShowDialog();
                    if(dlg.feedAdded == true)
                    {
                        DoSync(false, false);
                    }
                }
            }
            catch (System.Exception ex)
            {
                string message = "Could not add feed: " + ex.Message;
                MessageBox.Show(message, "NewsGator Go! Error", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
        }
        private void mnuRenameFolder_Click(object sender, EventArgs e)
        {
        }
        private void mnuRemoveFolderFromNewsGator_Click(object sender, EventArgs e)
        {
            string message = "Are you sure you want to remove this folder from your NewsGator subscriptions?";
            try
            {
                ZalbeRio.NewsGatorAPI.ngTreeNode node = (ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode;
                if(node != null && node.Feed == false)
                {
                    message = "Are you sure you want to remove " + node.Title + " from your NewsGator subscriptions?";
                }

                if(MessageBox.Show(message, "NewsGator Go!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    MessageBox.Show("REMOVE ME FROM Gator");
                }
            }
            catch (System.Exception ex)
            {
                string txt = "Could not remove folder: " + ex.Message;
                MessageBox.Show(txt, "NewsGator Go! Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            }
        }
        private void mnuRemoveFolderFromGo_Click(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Removes the subscription from this device's location only, then marks the feed's cached
        /// posts read (queuing those states for the server) and saves state and tree. The node's
        /// unread count becomes 0, so the Prune at the end of the next fetch pass drops a fetched
        /// feed.
        /// </summary>
        private void mnuRemoveFeedFromGo_Click(object sender, EventArgs e)
        {
            string message = "Are you sure you want to remove this feed from your NewsGator Go! mobile location?";

            try
            {
                ZalbeRio.NewsGatorAPI.ngTreeNode node = (ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode;
                if(node != null && node.Feed == true)
                {
                    message = "Are you sure you want to remove " + node.Title + " from your NewsGator Go! mobile location?";
                }

                if(MessageBox.Show(message, "NewsGator Go!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    // Processes pending window messages before the blocking service call.
                    Application.DoEvents();
                    Cursor.Current = Cursors.WaitCursor;
                    sync.RemoveSubscriptionFromGo(node.Id);
                    MarkFeedRead(node);
					PersistPostStateChanges();
                    PersistFoldersAndFeeds();
                }
            }
            catch(System.Web.Services.Protocols.SoapException ex)      
            {
                string txt = "Could not remove feed: " + ex.Message;
                MessageBox.Show(txt, "NewsGator Go! Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }
            catch (System.Exception ex)
            {
                string txt = "Could not remove feed: " + ex.Message;
                MessageBox.Show(txt, "NewsGator Go! Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        /// <summary>
        /// Deletes the subscription from the whole account rather than just this device, then marks
        /// the feed read and saves, as the device-only removal does.
        /// </summary>
        private void mnuRemoveFeedFromNewsGator_Click(object sender, EventArgs e)
        {
            string message = "Are you sure you want to remove this feed from your NewsGator subscription?";

            try
            {
                ZalbeRio.NewsGatorAPI.ngTreeNode node = (ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode;
                if(node != null && node.Feed == true)
                {
                    message = "Are you sure you want to remove " + node.Title + " from your NewsGator subscription?";
                }

                if(MessageBox.Show(message, "NewsGator Go!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    Application.DoEvents();
                    Cursor.Current = Cursors.WaitCursor;
                    sync.DeleteSubscription(node.Id);
                    MarkFeedRead(node);
					PersistPostStateChanges();
                    PersistFoldersAndFeeds();
                }
            }
            catch(System.Web.Services.Protocols.SoapException ex)      
            {
                string txt = "Could not remove feed: " + ex.Message;
                MessageBox.Show(txt, "NewsGator Go! Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }
            catch (System.Exception ex)
            {
                string txt = "Could not remove feed: " + ex.Message;
                MessageBox.Show(txt, "NewsGator Go! Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Rebuilds the Feed/Folder submenu every time Menu opens. Refresh and Mark Read come
        /// first; a feed adds both removal items, a folder adds Add Feed and Newspaper View.
        /// Refresh is on for every feed and for folders other than the root (Id 0); Mark Read for
        /// feeds with cached posts and for every folder.
        /// </summary>
        private void mnuMenu_Popup(object sender, EventArgs e)
        {
			try
			{
                 mnuFeedOrFolder.Text = "&Folder";
                 mnuFeedOrFolder.Enabled = false;
                 // Items are added again on each popup, so without clearing they would pile up.
                 mnuFeedOrFolder.MenuItems.Clear();
                 mnuRefreshFeed.Enabled = false;
                 mnuMarkFeedReadUnread.Enabled = false;

				 mnuFeedOrFolder.MenuItems.Add(mnuRefreshFeed);
                 mnuFeedOrFolder.MenuItems.Add(mnuMarkFeedReadUnread);

                 if(treFeeds.SelectedNode != null)
				 {
                    if(((ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode).Feed == true)
                    {
                        // Feed
                        mnuRefreshFeed.Enabled = true;

                        // Mark Read needs the cached posts, which exist only in the two fetched
                        // states.
                        if(((ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode).Fetched == ZalbeRio.NewsGatorAPI.ngTreeNode.FetchedState.FETCHED || 
                           ((ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode).Fetched == ZalbeRio.NewsGatorAPI.ngTreeNode.FetchedState.MEDIA_FETCHED)
                        {
                            mnuMarkFeedReadUnread.Enabled = true;
                        }
                        else
                        {
                            mnuMarkFeedReadUnread.Enabled = false;
                        }
					 
                        mnuFeedOrFolder.Enabled = true;
						mnuFeedOrFolder.Text = "&Feed";
				        mnuFeedOrFolder.MenuItems.Add(mnuRemoveFeedFromNewsGator);
                        mnuFeedOrFolder.MenuItems.Add(mnuRemoveFeedFromGo);
                    }
                    else
                    {
                        // Folder
                        if(((ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode).Id != 0)
                        {
	                        // Other
                            mnuMarkFeedReadUnread.Enabled = true;
                            mnuRefreshFeed.Enabled = true;
					        mnuFeedOrFolder.Enabled = true;
							mnuFeedOrFolder.Text = "&Folder";

					        mnuFeedOrFolder.MenuItems.Add(mnuAddFeedToGo);
                            mnuFeedOrFolder.MenuItems.Add(mnuDynamicFlowRiver);
                        }
                        else if(((ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode).Id == 0)
                        {
                            mnuMarkFeedReadUnread.Enabled = true;
                            mnuFeedOrFolder.Enabled = true;
							mnuFeedOrFolder.Text = "&Folder";
					        mnuFeedOrFolder.MenuItems.Add(mnuAddFeedToGo);
                            mnuFeedOrFolder.MenuItems.Add(mnuDynamicFlowRiver);
                        }
                    }
				 }
                 // While a fetch runs (the Sync key reads Cancel Sync) the submenu stays off,
                 // as DisableSync left it, until EnableSync.
                 if(mnuSync.Text.ToUpper() != "SYNC") { mnuFeedOrFolder.Enabled = false; }
			}
			catch(System.Exception) { mnuFeedOrFolder.Enabled = false; }
        }

        /// <summary>
        /// CleanFeeds marks posts older than 60 days read and drops every read post from the cache,
        /// Prune(false) removes fetched feeds left without unread posts and empty folders, the
        /// queued states are written to posts0.dat before UpdateReadState sends them, and the tree
        /// is saved last. A failed send therefore leaves the states on disk; a successful one
        /// deletes the file.
        /// </summary>
        private void mnuCleanup_Click(object sender, EventArgs e)
        {
			string messageString = @"You are about to remove posts older than 60 days old and remove read posts.  Would you like to continue?";
			if(MessageBox.Show(messageString, "NewsGator Go! Cleanup", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
			{
				try
				{
					Cursor.Current = Cursors.WaitCursor;
					 CleanFeeds(treFeeds.Nodes, 60);
					 Prune(treFeeds.Nodes, false);
					 PersistPostStateChanges();
					 UpdateReadState();
					 PersistFoldersAndFeeds();				
				}
				catch (System.IO.IOException ex)      
				{
					string txt = "Cleanup failed: " + ex.Message + ". Please try again.";
					MessageBox.Show(txt, "Cleanup Failure", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				}
				catch (System.Exception ex)
				{
					 string txt = "Cleanup failed: " + ex.Message + ". Please try again.";
					 MessageBox.Show(txt, "Cleanup Failure", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				}
				finally
				{
					Cursor.Current = Cursors.Default;
				}
			}
        }
        
        private void mnuExit_Click(object sender, System.EventArgs e)
        {
			string messageString = "Are you sure you want to exit the application?";
			if(MessageBox.Show(messageString, "NewsGator Go! Exit", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
			{
				this.Close();
			}
        }

        /// <summary>
        /// One menu key both starts and cancels. While its text is Sync it starts a normal sync,
        /// asking first unless SupressSyncMessage is TRUE. Otherwise a fetch is running: clearing
        /// okayToFetch makes FetchFeeds skip the feeds it has not reached, and AbortCalls is asked
        /// to stop the calls in flight.
        /// </summary>
        private void mnuSync_Click(object sender, System.EventArgs e)
        {
            if(mnuSync.Text.ToUpper() == "SYNC")
            {
                bool suppressPrompt = false;
				if(settings.GetSetting("SupressSyncMessage", "false").ToUpper() == "TRUE") { suppressPrompt = true; }

				if(suppressPrompt)
				{
					DoSync(false, false);
				}
				else
				{
					string message = "Are you sure you want to synchronize all feeds and all posts?";
					if(MessageBox.Show(message, "NewsGator Go! Refresh", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
					{
						DoSync(false, false);
					}

				}
            }
            else
            {
                okayToFetch = false;
                sync.AbortCalls();
            }
        }

        private void mnuView_Click(object sender, EventArgs e)
        {
            ZalbeRio.NewsGatorAPI.ngTreeNode node = (ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode;
            if(node != null && node.Feed == true)
            {
                if(node.Fetched == ZalbeRio.NewsGatorAPI.ngTreeNode.FetchedState.FETCHED || 
					node.Fetched == ZalbeRio.NewsGatorAPI.ngTreeNode.FetchedState.MEDIA_FETCHED)
                {
                    try
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        
                        ViewFeed(node);
                    }
                    catch(System.OutOfMemoryException) 
                    {
                        string messageString = "This action can not be performed. Your device is running low on memory.";
                        MessageBox.Show(messageString, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    }
                    catch(System.IO.IOException ex)      
                    {
                        string txt = "Could not view feed: " + ex.Message + ". Please try again.";
                        MessageBox.Show(txt, "View Feed", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    }
                    catch (System.Exception ex)
                    {
                        string txt = "Could not view feed: " + ex.Message + ". Please try again.";
                        MessageBox.Show(txt, "View Feed", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    }
                    finally
                    {
                        Cursor.Current = Cursors.Default;
                    }
                }
            }
        }

        /// <summary>
        /// Only marks read, never unread: a feed through MarkFeedRead, a folder through
        /// MarkFolderRead over all of its descendants, each after a confirmation; queued states and
        /// the tree are then written to disk.
        /// </summary>
        private void mnuMarkFeedReadUnread_Click(object sender, EventArgs e)
        {
			try
			{
                string storageDirectory = settings.GetSetting("FeedStorage",Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));

				if(treFeeds.SelectedNode != null && ((ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode).Feed == true)
				{
					try
					{
                        string message = "Are you sure you want to mark this feed read?";
                        if(MessageBox.Show(message, "Mark Read", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                        {
						    Cursor.Current = Cursors.WaitCursor;
                            ZalbeRio.NewsGatorAPI.ngTreeNode node = (ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode;
                            MarkFeedRead(node);
                            PersistPostStateChanges();
                            PersistFoldersAndFeeds();
                        }
					}
					catch (System.IO.IOException ex)
					{
						string txt = "Could not change read state: " + ex.Message + ". Please try again.";
						MessageBox.Show(txt, "Read State", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
					}
					catch (System.Exception ex)
					{
						string txt = "Could not change read state: " + ex.Message + ". Please try again.";
						MessageBox.Show(txt, "Read State", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
					}
				}
				else if(treFeeds.SelectedNode != null && ((ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode).Feed == false)
				{
					try
					{
                        string message = "Are you sure you want to mark this folder read?";
                        if(MessageBox.Show(message, "Mark Read", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                        {
						    Cursor.Current = Cursors.WaitCursor;
                            ZalbeRio.NewsGatorAPI.ngTreeNode node = (ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode;
                            MarkFolderRead(node);
						    PersistPostStateChanges();
                            PersistFoldersAndFeeds();
					    }
                    }
					catch (System.IO.IOException ex)
					{
						string txt = "Could not change read state: " + ex.Message + ". Please try again.";
						MessageBox.Show(txt, "Read State", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
					}
					catch (System.Exception ex)
					{
						string txt = "Could not change read state: " + ex.Message + ". Please try again.";
						MessageBox.Show(txt, "Read State", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
					}
				}
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
        }

        /// <summary>
        /// After the settings dialog returns OK: a new user clears the license key, pending states
        /// and clippings, then finds or creates this device's location; a new user or a new
        /// location empties the tree to a bare root and deletes cached feed XML and folders.opml. A
        /// full sync follows only when every step succeeded; otherwise one error message is shown.
        /// </summary>
        private void mnuSettings_Click(object sender, EventArgs e)
        {
			bool resync = false;
			bool success = true;
			string errorMessage = string.Empty;

			FrmAllSettings frmAllSettings = new FrmAllSettings(this, ref locations);
			if(frmAllSettings.ShowDialog() == DialogResult.OK)
			{
				Cursor.Current = Cursors.WaitCursor;
				try
				{			
					if(frmAllSettings.NewUser == true)
					{
						// new user so reset the settings
                        settings.SetSetting("LicenseKey", string.Empty);
						settings.UpdateFile();

						// License-check state starts over for the new account.
						lastKeyValidationCheck = System.DateTime.MinValue;
						keyValid = false;
						lastKeyExistsCheck = System.DateTime.MinValue;
						trialExpired = false;

						globals.updatedPostsCollection.Clear();
						string updatedPosts  = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + "posts0.dat";
						if(File.Exists(updatedPosts)) { File.Delete(updatedPosts); }

						globals.clippedPosts.Clear();
						string clippedPosts  = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + "posts2.dat";
						if(File.Exists(clippedPosts)) { File.Delete(clippedPosts); }

						ngLocation newsGatorLocation = new ngLocation();
						// Same location naming as the logon loop: NGMobile- plus the host name,
						// created when the account lacks it.
						string machineName = "NGMobile-" + System.Net.Dns.GetHostName();
						newsGatorLocation.Name = machineName;
									
						locations.Clear();
						try
						{
                            GetLocations(ref locations);
                        }
                        catch(System.Net.WebException ex)      
                        {
                            success = false;
                            if(ex.Response != null)
                            {
                                errorMessage = "Please check your NewsGator credentials";
                            }
                            else
                            {
                                errorMessage = "Please ensure you have a network connection";
                            }
                        }
						catch(System.Exception) { success = false; }

						if(success == true)  
						{
							bool locationExists = false;
							foreach (ngLocation l in locations)
							{
								if(l.Name == machineName) { locationExists = true; break; }
							}

							if(locationExists == false)
							{
								try
								{
									int locationID = CreateLocation(machineName);
									newsGatorLocation.Id = locationID;
									newsGatorLocation.Name = machineName;
									locations.Add(newsGatorLocation);
								}
								catch(System.Net.WebException ex)      
								{
									success = false;
									if(ex.Response != null)
									{
										errorMessage = "Please check your NewsGator credentials";
									}
									else
									{
										errorMessage = "Please ensure you have a network connection";
									}
								}
								catch(System.Exception) { success = false; }
							}

							// The location is saved and set on the client only when it was found
							// or created without error.
							if(success == true) { settings.SetSetting("NewsGatorLocation", newsGatorLocation.Name); settings.UpdateFile(); sync.Location = newsGatorLocation; }
						}
					}

                    #region Reset local cache
					if(frmAllSettings.NewLocation == true || frmAllSettings.NewUser == true)
					{
						// A location chosen by name syncs from now on, as it does at start-up.
						if(frmAllSettings.NewUser == false)
						{
							foreach (ngLocation l in locations)
							{
								if(l.Name == settings.GetSetting("NewsGatorLocation", string.Empty)) { sync.Location = l; break; }
							}
						}

						// The tree shrinks to the root alone; the following full sync fills it
						// again.
						treFeeds.Nodes.Clear();

		                ZalbeRio.NewsGatorAPI.ngTreeNode allfeeds = new ZalbeRio.NewsGatorAPI.ngTreeNode();
						allfeeds.Text = "My Feeds";
						allfeeds.Title = "My Feeds";
						allfeeds.SelectedImageIndex = 0;
						allfeeds.ImageIndex = 0;
						allfeeds.Id = 0;
						allfeeds.Delete = false;
						allfeeds.Feed = false;
                            
						treFeeds.Nodes.Add(allfeeds);

						string feedStorage = settings.GetSetting("FeedStorage", Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));

						// Only feed caches go; files whose names start with AppConfig are kept.
						foreach (string file in Directory.GetFiles(feedStorage))
						{
							FileInfo fInfo = new FileInfo(file);

							if (fInfo.Name.EndsWith(".xml") && 
                                !fInfo.Name.StartsWith("AppConfig") && 
							    File.Exists(fInfo.FullName))
							{
								File.Delete(fInfo.FullName);
							}
						}
							
						string foldersOpml = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + "folders.opml";
						if(File.Exists(foldersOpml)) { File.Delete(foldersOpml); }

						// A resync is scheduled only when no step has failed; DoSync runs after
						// the dialog is disposed and the cursor restored.
						if(success == true) { resync = true; }
					}
                    #endregion Reset local cache
				}
				catch(System.Exception) { success = false; }
				finally
				{
					frmAllSettings.Dispose();
					Cursor.Current = Cursors.Default;
				}

				if(success == false)
				{
					if(errorMessage.Length == 0) { errorMessage = "Please check your credentials and ensure you have a network connection."; }
                    MessageBox.Show(errorMessage, "NewsGator Go! Sync", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				}
			}

			if(resync) { DoSync(true, false); }
        }

        /// <summary>
        /// Full reset: the tree shrinks to a bare root, pending read states and cached feed XML
        /// (except AppConfig files) are dropped, folders.opml is rewritten from the bare tree, and
        /// DoSync(true, false) rebuilds everything from the service. Pending clippings are kept for
        /// that sync to send.
        /// </summary>
        private void mnuFullSync_Click(object sender, System.EventArgs e)
        {
			string messageString = "This process will refresh your device and ensure your feeds are syncronized with your online account.  Do you want to continue?";
			if(MessageBox.Show(messageString, "NewsGator Go! Full Sync", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
			{
				try
				{			
					treFeeds.Nodes.Clear();

					ZalbeRio.NewsGatorAPI.ngTreeNode allfeeds = new ZalbeRio.NewsGatorAPI.ngTreeNode();
					allfeeds.Text = "My Feeds";
					allfeeds.Title = "My Feeds";
					allfeeds.SelectedImageIndex = 0;
					allfeeds.ImageIndex = 0;
					allfeeds.Id = 0;
					allfeeds.Delete = false;
					allfeeds.Feed = false;
                            
					treFeeds.Nodes.Add(allfeeds);

					globals.updatedPostsCollection.Clear();
					string updatedPosts  = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + "posts0.dat";
					if(File.Exists(updatedPosts)) { File.Delete(updatedPosts); }

					string feedStorage = settings.GetSetting("FeedStorage", Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));

					foreach (string file in Directory.GetFiles(feedStorage))
					{
						FileInfo fInfo = new FileInfo(file);

						if (fInfo.Name.EndsWith(".xml") && 
                            !fInfo.Name.StartsWith("AppConfig") && 
							File.Exists(fInfo.FullName))
						{
							File.Delete(fInfo.FullName);
						}
					}

                    PersistFoldersAndFeeds();

					DoSync(true, false);
				}
				catch (System.IO.IOException ex)      
				{
					string txt = "Syncronization failed: " + ex.Message + ". Please try again.";
					MessageBox.Show(txt, "Sync Failure", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				}
				catch (System.Exception ex)
				{
					string txt = "Syncronization failed: " + ex.Message + ". Please try again.";
					MessageBox.Show(txt, "Sync Failure", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				}
			}
        }

        /// <summary>
        /// A folder other than the root gets DoFolderSync; a feed gets ForceFeedRefresh unless it
        /// is already being fetched. Selecting the root does nothing.
        /// </summary>
        private void mnuRefreshFeed_Click(object sender, EventArgs e)
        {
            if (treFeeds.SelectedNode != null && ((ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode).Feed == false)
            {
                // folder
                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    if (((ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode).Id != 0)
                    {
                        DoFolderSync((ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode);
                    }
                }
                catch (System.OutOfMemoryException)
                {
					Cursor.Current = Cursors.Default;
                    string messageString = "This action can not be performed. Your device is running low on memory.";
                    MessageBox.Show(messageString, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                }
                catch(System.IO.IOException ex)      
                {
                    string txt = "Could not refresh folder: " + ex.Message + ". Please try again.";
                    MessageBox.Show(txt, "Refresh Folder", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                }
                catch(System.Exception ex)      
                {
                    string txt = "Could not refresh folder: " + ex.Message + ". Please try again.";
                    MessageBox.Show(txt, "Refresh Folder", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
            else if (treFeeds.SelectedNode != null && ((ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode).Feed == true)
            {
                // feed
                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    if (((ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode).Fetched != ZalbeRio.NewsGatorAPI.ngTreeNode.FetchedState.FETCHING)
                    {
                        ForceFeedRefresh((ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode);
                    }
                }
                catch (System.OutOfMemoryException)
                {
					Cursor.Current = Cursors.Default;
                    string messageString = "This action can not be performed. Your device is running low on memory.";
                    MessageBox.Show(messageString, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                }
                catch(System.IO.IOException ex)      
                {
                    string txt = "Could not refresh feed: " + ex.Message + ". Please try again.";
                    MessageBox.Show(txt, "Refresh Feed", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                }
                catch(System.Exception ex)      
                {
                    string txt = "Could not refresh feed: " + ex.Message + ". Please try again.";
                    MessageBox.Show(txt, "Refresh Feed", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Gathers the cached posts of every feed below the selected folder into one ngRiver and
        /// shows it in a FrmRiver; this item sits in the Folder submenu, while mnuFlowRiver_Click
        /// serves the tree's context menu with the same steps.
        /// </summary>
        private void mnuDynamicFlowRiver_Click(object sender, EventArgs e)
        {
            try
            {
                ZalbeRio.NewsGatorAPI.ngTreeNode node = (ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode;
                if(node != null && node.Feed == false)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    ngRiver river = new ngRiver();
                    AddFeedsToRiver(treFeeds.SelectedNode.Nodes, ref river);
                    FrmRiver frm = new FrmRiver(this, ref river);
                    frm.Show();
                }
            }
            catch(System.Exception ex)
            {
                Cursor.Current = Cursors.Default;
                Application.DoEvents();
                string txt = "Could not display the river of news: " + ex.Message;
                MessageBox.Show(txt, "NewsGator River", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                Globals.LogException("FrmHome::mnuDynamicFlowRiver_Click", string.Empty, ex.Message, ref globals.Offset);
            }
        }

        private void mnuFlowRiver_Click(object sender, EventArgs e)
        {
            try
            {
                ZalbeRio.NewsGatorAPI.ngTreeNode node = (ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode;
                if(node != null && node.Feed == false)
                {
                    Cursor.Current = Cursors.WaitCursor;
			        ngRiver river = new ngRiver();
		            AddFeedsToRiver(treFeeds.SelectedNode.Nodes, ref river);
                    FrmRiver frm = new FrmRiver(this, ref river);
                    frm.Show();
                }
            }
            catch(System.Exception ex)
            {
                Cursor.Current = Cursors.Default;
                Application.DoEvents();
                string txt = "Could not display the river of news: " + ex.Message;
                MessageBox.Show(txt, "NewsGator River", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                Globals.LogException("FrmHome::mnuFlowRiver_Click", string.Empty, ex.Message, ref globals.Offset);
            }
        }

        /// <summary>
        /// Opens the search form without blocking this one; failures are only logged.
        /// </summary>
        private void mnuSearch_Click(object sender, EventArgs e)
        {
            try
            {
                FrmSearch frm = new FrmSearch(this);
                frm.Show();
            }
            catch(System.Exception ex)
            {
                Globals.LogException("FrmHome::mnuSearch_Click", string.Empty, ex.Message, ref globals.Offset);
            }
        }

        private void mnuTopPosts_Click(object sender, EventArgs e)
        {
            try
            {
                FrmTopPosts frm = new FrmTopPosts(this);
                frm.Show();
            }
            catch(System.Exception ex)
            {
                Globals.LogException("FrmHome::mnuTopPosts_Click", string.Empty, ex.Message, ref globals.Offset);
            }
        }

        /// <summary>
        /// My Media opens as a modal dialog, unlike search and top posts; failures are only logged.
        /// </summary>
        private void mnuMedia_Click(object sender, EventArgs e)
        {
            try
            {
                FrmEnclosures frm = new FrmEnclosures(this);
                frm.ShowDialog();
            }
            catch(System.Exception ex)
            {
                Globals.LogException("FrmHome::mnuMedia_Click", string.Empty, ex.Message, ref globals.Offset);
            }
        }

        /// <summary>
        /// Only a selection made with the stylus or mouse opens a feed, and only a feed with cached
        /// posts; keyboard moves just select, and Enter in treFeeds_KeyDown opens.
        /// </summary>
        private void treFeeds_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if(e.Action == TreeViewAction.ByMouse && treFeeds.SelectedNode != null && ((ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode).Feed == true)
            {
                if(((ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode).Fetched == ZalbeRio.NewsGatorAPI.ngTreeNode.FetchedState.FETCHED ||
                    ((ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode).Fetched == ZalbeRio.NewsGatorAPI.ngTreeNode.FetchedState.MEDIA_FETCHED)
                {
                    try
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        
                        ViewFeed((ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode);
                    }
                    catch(System.OutOfMemoryException) 
                    {
                        string messageString = "This action can not be performed. Your device is running low on memory.";
                        MessageBox.Show(messageString, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    }
                    catch(System.Exception) 
                    {
                    }
                    finally
                    {
                        Cursor.Current = Cursors.Default;
                    }
                }
            }
        }

        /// <summary>
        /// Enter opens a fetched feed; the letter keys mirror the menu access letters.
        /// </summary>
        private void treFeeds_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.KeyCode == Keys.Enter)
            {
                ZalbeRio.NewsGatorAPI.ngTreeNode node = (ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode;
                if(node != null && node.Feed == true &&
                    (node.Fetched == ZalbeRio.NewsGatorAPI.ngTreeNode.FetchedState.FETCHED ||
                     node.Fetched == ZalbeRio.NewsGatorAPI.ngTreeNode.FetchedState.MEDIA_FETCHED))
                {
                    try
                    {
                        Cursor.Current = Cursors.WaitCursor;

                        ViewFeed(node);
                    }
                    catch(System.OutOfMemoryException) 
                    {
                        string messageString = "This action can not be performed. Your device is running low on memory.";
                        MessageBox.Show(messageString, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    }
                    catch(System.Exception) 
                    {
                    }
                    finally
                    {
                        Cursor.Current = Cursors.Default;
                    }
                }
            }
            else if(e.KeyCode == Keys.R && mnuSync.Text.ToUpper() == "SYNC")
            {
                // Letter keys reuse the menu handlers, which ignore their arguments. Like the
                // menu items DisableSync turns off, the first four do nothing while a fetch runs.
                mnuRefreshFeed_Click(this, null);
            }
            else if(e.KeyCode == Keys.A && mnuSync.Text.ToUpper() == "SYNC")
            {
                mnuMarkFeedReadUnread_Click(this, null);
            }
            else if(e.KeyCode == Keys.E && mnuSync.Text.ToUpper() == "SYNC")
            {
                mnuFullSync_Click(this, null);
            }
            else if(e.KeyCode == Keys.C && mnuSync.Text.ToUpper() == "SYNC")
            {
                mnuCleanup_Click(this, null);
            }
            else if(e.KeyCode == Keys.S)
            {
                // Settings and Exit work even while a fetch runs.
                mnuSettings_Click(this, null);
            }
            else if(e.KeyCode == Keys.X)
            {
                mnuExit_Click(this, null);
            }
        }
        #endregion PRIVATE MESSAGE HANDLERS

        #region PUBLIC PRIVATE & INTERNAL METHODS

		/// <summary>
		/// Moves the selection to the feed after the given one and returns that feed's id, title,
		/// cache file path and post count through the ref parameters; a non-null node skips the
		/// search by id. Returns false, leaving the outputs unchanged, when there is no next feed
		/// or an error is logged.
		/// </summary>
		public bool GetNextFeed(int thisFeedId, ref ngTreeNode node, ref int feedId, ref string feedFile, ref string feedTitle, ref int nodeCount)
		{
			bool success = false;

			try
			{
				if(node == null) { FindTreeNode(thisFeedId, treFeeds.Nodes[0].Nodes, ref node); }

				if(node != null)
				{
					int feedNodeId = node.Id;
					bool found = false;
					ngTreeNode nextNode = null;
					ngTreeNode rootNode = (ngTreeNode)treFeeds.Nodes[0];
					Globals.GetNextFeed(ref feedNodeId, ref found, ref rootNode, ref nextNode);
					if(nextNode != null)
					{
						treFeeds.SelectedNode = nextNode;
						success = true;
						feedId = nextNode.Id;
						feedTitle = nextNode.Title;
						// Cached posts live in FeedStorage (default the executable's folder) as
						// the feed id plus .xml, e.g. feed 42 is stored as 42.xml.
						feedFile = settings.GetSetting("FeedStorage",Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName)) + "\\" + nextNode.Id.ToString() + ".xml";
						nodeCount = nextNode.TotalCount;
					}
				}
			}
			catch(System.Exception ex)
			{
				Globals.LogException("FrmHome::GetNextFeed", "Can not get next feed", ex.Message, ref globals.Offset);
			}

			return success;
		}

		/// <summary>
		/// Mirror of GetNextFeed for the preceding feed, with the same outputs and failure rules.
		/// </summary>
		public bool GetPreviousFeed(int thisFeedId, ref ngTreeNode node, ref int feedId, ref string feedFile, ref string feedTitle, ref int nodeCount)
		{
			bool success = false;

			try
			{
				if(node == null) { FindTreeNode(thisFeedId, treFeeds.Nodes[0].Nodes, ref node); }

				if(node != null)
				{
					int feedNodeId = node.Id;
					ngTreeNode previousNode = null;
					ngTreeNode rootNode = (ngTreeNode)treFeeds.Nodes[0];
					ngTreeNode currentNode = null;
					Globals.GetPreviousFeed(ref feedNodeId, ref rootNode, ref currentNode, ref previousNode);
					if(previousNode != null)
					{
						treFeeds.SelectedNode = previousNode;
						success = true;
						feedId = previousNode.Id;
						feedTitle = previousNode.Title;
						feedFile = settings.GetSetting("FeedStorage",Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName)) + "\\" + previousNode.Id.ToString() + ".xml";
						nodeCount = previousNode.TotalCount;
					}
				}
			}
			catch(System.Exception ex)
			{
				Globals.LogException("FrmHome::GetPreviousFeed", "Can not get previous feed", ex.Message, ref globals.Offset);
			}

			return success;
		}

        /// <summary>
        /// The Sync key's text doubles as the fetch-running flag: mnuSync_Click, mnuMenu_Popup and
        /// treFeeds_KeyDown compare it to SYNC ignoring case, so the text must stay Sync here.
        /// </summary>
        private void EnableSync()
        {
            mnuSync.Text = "Sync";
            mnuCleanup.Enabled = true;
            mnuFullSync.Enabled = true;
            mnuFeedOrFolder.Enabled = true;
        }

        /// <summary>
        /// The Cancel Sync text marks a running fetch; cleanup, reset and the Feed/Folder submenu
        /// stay off until EnableSync.
        /// </summary>
        private void DisableSync()
        {
            mnuSync.Text = "Cancel Sync";
            mnuCleanup.Enabled = false;
            mnuFullSync.Enabled = false;
            mnuFeedOrFolder.Enabled = false;
        }

        /// <summary>
        /// Recounts a feed's posts into its node and every folder above it. The feed, pending
        /// states and tree are saved when saveChanges is set or the unread count changed; a feed
        /// not found under the root is ignored.
        /// </summary>
        public void UpdateTreeNode(ngFeed feed, bool saveChanges)
        {
            ngTreeNode treeNode = null;
            FindTreeNode(feed.Id, treFeeds.Nodes[0].Nodes, ref treeNode);
            if(treeNode != null)
            {
				int unreadPosts = 0;
				int totalPosts = 0;
				GetPostCounts(feed, out unreadPosts, out totalPosts);

				if(treeNode.UnreadCount != unreadPosts) { saveChanges = true; }
                treeNode.UnreadCount = unreadPosts;
				treeNode.TotalCount = totalPosts;
                RefreshTreeNode(treeNode);
                UpdateFolderReadCount(treeNode);

                if(saveChanges == true)
				{
                    string feedStorage = settings.GetSetting("FeedStorage",Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));
					string feedFile = feedStorage + "\\" + feed.Id.ToString() + ".xml";
					StoreManager storeManager = new StoreManager(feed, feedFile);
					storeManager.Store(false, true);

					PersistPostStateChanges();
					PersistClippedPosts();
					PersistFoldersAndFeeds();
				}
            }
        }
        
		#region READ STATE
        /// <summary>
        /// Marks every feed below the folder read, descending into subfolders.
        /// </summary>
        private void MarkFolderRead(TreeNode folderNode)
        {
            foreach (ngTreeNode treeNode in folderNode.Nodes)
            {
                if(treeNode.Feed)
                {
                    MarkFeedRead(treeNode);
                }
                else if(treeNode.Feed == false)
                {
                    MarkFolderRead(treeNode);
                }
            }
        }
		#endregion READ STATE

        /// <summary>
        /// Acts only on feeds with cached posts: the feed comes from the memory cache, else from
        /// its XML file; each unread post is marked read and queued for the server, the node and
        /// its folders drop to 0 unread, and the feed is stored. Other fetch states return
        /// unchanged.
        /// </summary>
        private void MarkFeedRead(ngTreeNode node)
        {
            string feedStorage = settings.GetSetting("FeedStorage",Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));

            if(node.Fetched == ngTreeNode.FetchedState.FETCHED ||
                node.Fetched == ngTreeNode.FetchedState.MEDIA_FETCHED)
            {

                ngFeed feed = null;
                globals.GetFeedFromCache(node.Id, ref feed);
                if(feed == null)
                {
                    feed = StoreManager.RestorePostsFromCache(feedStorage, node.Id);
                }

                foreach (ngFeedItem feedItem in feed.FeedItems)
                {
                    if(feedItem.Read == false)
                    {
                        feedItem.Read = true;
                        globals.AddToUpdatedPosts(feed.Id.ToString(), feedItem);
                    }
                }

                // Set directly because every post is now read; the folders above are then
                // recounted.
                node.UnreadCount = 0;
                RefreshTreeNode(node);
                UpdateFolderReadCount(node);

                StoreManager store = new StoreManager(null, ref feed, feed.Id, feedStorage);
				store.Store(false, true);

			}
		}

        /// <summary>
        /// Shortens text to fit the client width minus space pixels, estimating the kept length
        /// from the measured width ratio and ending it with three dots. For example 80 characters
        /// measuring 300 px with 200 px free: 80 × 200 / 300 = 53.3, rounded to 53, minus 3 keeps
        /// 50 characters before the dots.
        /// </summary>
        private StringBuilder AjustString(string inString, System.Drawing.Font font, int space)
        {
            StringBuilder outString = new StringBuilder();

            System.Drawing.Graphics graphics = this.CreateGraphics();
            float actualWidth = graphics.MeasureString(inString, font).Width;
            graphics.Dispose();
            float desiredWidth = this.ClientSize.Width - space;
            if(actualWidth > desiredWidth)
            {
                float numberOfCharacters = (inString.Length * desiredWidth / actualWidth);
                outString.Append(inString.Substring(0, Convert.ToInt32(numberOfCharacters)-3).Trim());
                outString.Append("...");
            }
            else
            {
                outString.Append(inString);
            }

            return outString;
        }

        /// <summary>
        /// Refreshes one folder, or does nothing when a phone radio is switched off. The whole
        /// subscription list is fetched but merged only from this folder's outline down; every
        /// FETCHING feed in the tree is queued, each queued feed's cached file is deleted and
        /// marked for a full fetch, and FeedFetchWorker does the downloads.
        /// </summary>
        private void DoFolderSync(ngTreeNode treeNode)
        {
			bool phoneRadioOff = false;
			try
			{
				phoneRadioOff = (Microsoft.WindowsMobile.Status.SystemState.PhoneRadioPresent && Microsoft.WindowsMobile.Status.SystemState.PhoneRadioOff);
			}
			catch {}

			if(phoneRadioOff == true) { return; }

			string feedStorage = settings.GetSetting("FeedStorage",Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));

			try
            {		
				Timer timer = null;
				try
				{
					Cursor.Current = Cursors.WaitCursor;
					// The whole menu is off during the blocking calls; the finally turns it back
					// on, while EnableSync is left to FeedUpdateComplete on success.
					mnuMenu.Enabled = false;

					DisableSync();

					// show the status bar
					txtStatusBar.Visible = true;
					RefreshTreeView(Globals.MessageState.NoContent);
					UpdateStatusBarText("Getting subscription changes", true);

					// get the subscription changes
					timer = new Timer(new TimerCallback(Globals.WebServiceTimeoutHandler), sync.subscriptionWebService, sync.subscriptionWebService.Timeout + 30000, Timeout.Infinite);
					XmlElement docElement = sync.GetSubscriptionList(false);

					feedsToFetch.Clear();
							
					ZalbeRio.NewsGatorAPI.ngTreeNode parentNode = (ZalbeRio.NewsGatorAPI.ngTreeNode)treeNode.Parent;
					if(parentNode != null)
                    {
						int parentFolderId = parentNode.FolderId;
                   	}

					// merge starts false, so nothing changes until the walk reaches this folder's
					// outline; from there its subtree is merged under treeNode.
					MergeSubscriptions(docElement, treeNode.Nodes, treeNode, false);

					GetFeedsToFetch(treFeeds.Nodes, ref feedsToFetch);
                                        
                    timer.Dispose();

					Prune(treFeeds.Nodes, true);

					// show the sattus bar
					UpdateStatusBarText("Getting updated feeds", true);
					
					// set up progress bar
					pbarSync.Visible = true;
					pbarSync.Value = 0;
					pbarSync.Maximum = feedsToFetch.Count;
                 
                    RefreshTreeView(Globals.MessageState.NoContent);
                 
					// Only the copies in feedsToFetch are marked, which is what FetchFeeds reads.
					foreach (ngTreeNode node in feedsToFetch)
                    {
                        node.DoFullFetch = true;
						string feedFile = feedStorage + "\\" + node.Id.ToString() + ".xml";
						try
						{
							// Deleting the file makes FetchFeeds start from an empty copy, which
							// the full fetch refills.
							if(File.Exists(feedFile)) { File.Delete(feedFile); }
						}
						catch (System.Exception ex)
						{
							Globals.LogException("FrmHome::DoFolderSync", "Can not delete feed file", ex.Message, ref globals.Offset);
						}
					}

					okayToFetch = true;

					// the worker thread
					Thread workerThread = new Thread(new ThreadStart(this.FeedFetchWorker));
					workerThread.Start();
				}
				catch (System.Exception ex)            
				{
					// On failure the menus are restored here, since no worker will call
					// FeedUpdateComplete.
					EnableSync();
					Cursor.Current = Cursors.Default;
					string messageString = "Folder synchronization failed, please try again.";
					MessageBox.Show(messageString, "Sync Failure", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
					txtStatusBar.Visible = false;
					pbarSync.Visible = false;
					RefreshTreeView(Globals.MessageState.NoContent);
					Globals.LogException("FrmHome::DoFolderSync", "Can not sync the folder", ex.Message, ref globals.Offset);
				}
			}
			finally
            {
				mnuMenu.Enabled = true;
				Cursor.Current = Cursors.Default;
			}
		}

		private bool OkayToSync(ref string result, bool silent)
		{
            bool successful = false;
			successful = true;

            return successful;
		}

		/// <summary>
		/// Collects nodes whose TotalCount is exactly 50, the cap FetchFeeds asks for when
		/// MaximumPostsPerFeedEnabled is on; DoSync refetches those in full when their UnreadCount
		/// is not 50.
		/// </summary>
		private void GetMaxedOutFeeds(ngTreeNode node, ref System.Collections.ArrayList maxedOutFeeds)
		{
			if(node.TotalCount == 50)
			{
				maxedOutFeeds.Add(node);
			}

			foreach (ngTreeNode n in node.Nodes)
			{
				GetMaxedOutFeeds(n, ref maxedOutFeeds);
			}
		}

        /// <summary>
        /// Adapter for controlInvoker: the arguments are fullSync, then silent, both boxed bools.
        /// </summary>
        public void DoSync(object[] arguments)
        {
			bool fullSync = (bool)arguments[0];
			bool silent	= (bool)arguments[1];
			DoSync(fullSync, silent);
		}

        /// <summary>
        /// One sync pass on the form: an optional weekly update check, read-state upload (plus
        /// merging the server's unread list unless fullSync), subscription merge, refetch of capped
        /// feeds, removal of subscriptions gone from the service, clippings upload, then
        /// FeedFetchWorker for queued feeds. On success the menu stays in Cancel Sync until
        /// FeedUpdateComplete; on any exception EnableSync runs and, unless silent, a message
        /// explains.
        /// </summary>
        private void DoSync(bool fullSync, bool silent)
        {
			// phoneRadioOff is true only when a phone radio is present and switched off; the sync is
			// then skipped. If the state cannot be read, the sync goes ahead.
			bool phoneRadioOff = false;
			try
			{
				phoneRadioOff = (Microsoft.WindowsMobile.Status.SystemState.PhoneRadioPresent && Microsoft.WindowsMobile.Status.SystemState.PhoneRadioOff);
			}
			catch {}

			if(phoneRadioOff == true) { return; }

            bool failure = false;
            string message = string.Empty;
            try
            {   
				lock(this)
				{
				// While the form is hidden a notification shows that a sync is running; the
				// finally hides it again.
				if(Visible == false) { notificationSync.Visible = true; }

				mnuMenu.Enabled = false;

				DisableSync();
			
				// show the status bar
				txtStatusBar.Visible = true;
                // With an empty tree a full sync shows the Synchronizing subscription list text, a
                // normal one the no-unread-posts text.
                if(fullSync == true)
                    RefreshTreeView(Globals.MessageState.Reset);
                else
				    RefreshTreeView(Globals.MessageState.NoContent);

				// MinValue makes the first non-silent sync check; after that a check comes once
				// more than 6 days have passed, and silent syncs never check.
				TimeSpan timeSinceLastVersionCheck = System.DateTime.Now - lastVersionCheck;
				// check for updates once a week
				if(silent == false && timeSinceLastVersionCheck.TotalDays > 6.0)
				{
					try
					{
						Cursor.Current = Cursors.WaitCursor;

						Assembly currentAssembly = Assembly.GetExecutingAssembly();
						AssemblyName an = currentAssembly.GetName();
						Version av = an.Version;
						// Version sent as major.minor.build, without the revision.
						string ver = av.Major + "." + av.Minor + "." + av.Build;

						// An empty reply means no message; a non-empty one is shown as it comes.
						string result = sync.CheckForUpdates(PRODUCT_NAME, ver, "false");          

						if(result.Length > 0)
						{
							Cursor.Current = Cursors.Default;
							Application.DoEvents();
							MessageBox.Show(result, "New Version", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
						}
						lastVersionCheck = System.DateTime.Now;
					}
					catch(System.Exception ex)
					{
						Globals.LogException("FrmHome::DoSync", "error checking for updates", ex.Message, ref globals.Offset);
					}
					finally
					{
						Cursor.Current = Cursors.Default;
					}
				}

				#region License Key
                string reason = "Could not validate your acount, please try again.";
				UpdateStatusBarText("Validating account", true);

				bool enterprise = false;
				string domain = settings.GetSetting("DOMAIN", string.Empty);
                if(domain.Length > 0) { enterprise = true; }

                if((enterprise == false) && !OkayToSync(ref reason, silent))
				{
					Cursor.Current = Cursors.Default;
					Application.DoEvents();

					if(!silent) { MessageBox.Show(reason, "Sync Failure", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1); }

                    EnableSync();
					txtStatusBar.Visible = false;
					pbarSync.Visible = false;
					RefreshTreeView(Globals.MessageState.NoContent);
				}
                else
                {
                #endregion License Key

                Cursor.Current = Cursors.WaitCursor;

				// Collected before the merge, from the counts left by the previous pass.
				ArrayList maxedOutFeeds = new ArrayList();
                foreach (ngTreeNode parentNode in treFeeds.Nodes)
                {
	                GetMaxedOutFeeds(parentNode, ref maxedOutFeeds);
				}

				UpdateStatusBarText("Updating state", true);

				ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem.FeedMetadata[] unreadPosts = null;
                
				// A full sync still uploads pending states but does not merge the returned unread
				// list.
				if(fullSync == true)
                {
                    UpdateReadState();
				}
				else
				{
					unreadPosts = UpdateReadState();
                    if(unreadPosts != null && unreadPosts.Length > 0)
                    {
						UpdateStatusBarText("Merging state changes", true);
                        MergeServerAndLocalPostState(unreadPosts);
                    }
				}

				UpdateStatusBarText("Getting subscription changes", true);

                Timer timer = new Timer(new TimerCallback(Globals.WebServiceTimeoutHandler), sync.subscriptionWebService, sync.subscriptionWebService.Timeout + 30000, Timeout.Infinite);

				// !fullSync is passed through: a normal sync passes true, a full sync false, the
				// same value GetFeeds uses to load a new user's list.
				XmlElement docElement = sync.GetSubscriptionList(!fullSync);
				// The token sits in an attribute named token in the opml namespace; without it
				// newSyncToken keeps its previous value.
				XmlNode syncTokenNode = docElement.Attributes.GetNamedItem("token", "http://newsgator.com/schema/opml");
				if(syncTokenNode != null)
				{
					newSyncToken = syncTokenNode.Value;
				}

                feedsToFetch.Clear();

                // Merges from the top with no parent folder and merge on, so every unread feed and
                // every folder in the list is matched or added.
                MergeSubscriptions(docElement, treFeeds.Nodes, null, true);
                
                timer.Dispose();

				// A capped feed is refetched in full unless exactly 50 remain unread: e.g.
				// TotalCount 50 and UnreadCount 12 become FETCHING with DoFullFetch.
				foreach (ngTreeNode n in maxedOutFeeds)
				{
					if(n.UnreadCount != 50)
					{
						n.Fetched = ZalbeRio.NewsGatorAPI.ngTreeNode.FetchedState.FETCHING;
						n.DoFullFetch = true;
					}
				}
                
                // Queued after the refetch marks so those feeds are included.
                GetFeedsToFetch(treFeeds.Nodes, ref feedsToFetch);

                // Nodes the merge did not see are removed with their cached XML; survivors are
                // marked for the next pass.
                PurgeSubscriptions(treFeeds.Nodes);
                
                RefreshTreeView(Globals.MessageState.NoContent);

				// Clippings go up after the merge; UpdateClippedPosts clears them only when its
				// call returns.
				if(globals.clippedPosts.Count > 0)
				{
					UpdateStatusBarText("Synchronizing clippings", true);
					UpdateClippedPosts();
				}

                // Drops folders left empty; feeds stay until FeedUpdateComplete prunes fully.
                Prune(treFeeds.Nodes, true);

				// show the sattus bar
				UpdateStatusBarText("Getting updated feeds", true);
				
				// set up progress bar
				pbarSync.Visible = true;
				pbarSync.Value = 0;
				pbarSync.Maximum = feedsToFetch.Count;

                RefreshTreeView(Globals.MessageState.NoContent);

                // Set just before the worker starts, so a Cancel Sync from an earlier pass does
                // not skip this one.
                okayToFetch = true;

                // the worker thread
                Thread workerThread = new Thread(new ThreadStart(this.FeedFetchWorker));
                workerThread.Start();
                }
				}
            }
            catch (System.Net.WebException ex)
            {
                failure = true;
                // A response means the service answered, so the message points at credentials; no
                // response points at the network.
                if(ex.Response != null)
                {
                    message = "Synchronization failed, please try again. \r\n\r\nYour NewsGator credentials appear to be invalid.";
                }
                else
                {
                    message = "Synchronization failed, please try again. \r\n\r\nCheck your network connection.";
                }

                Globals.LogException("FrmHome::DoSync", "synchronization failed", ex.Message, ref globals.Offset);
            }
			catch(System.Exception ex)
			{
				failure = true;
				message = "Synchronization failed, please try again:\r\n\r\n " + ex.Message;
				Globals.LogException("FrmHome::DoSync", "synchronization failed", ex.Message, ref globals.Offset);
			}
			finally
			{
				if(failure == true)
				{
					EnableSync();
					Cursor.Current = Cursors.Default;
					Application.DoEvents();
					if(silent == false)
					{
						MessageBox.Show(message, "Sync Failure", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
					}
					txtStatusBar.Visible = false;
					pbarSync.Visible = false;
					RefreshTreeView(Globals.MessageState.NoContent);
				}

                // The notification and menu are restored on every path; the Cancel Sync text and
                // status line stay until FeedUpdateComplete when a worker was started.
                notificationSync.Visible = false;
				mnuMenu.Enabled = true;
				Cursor.Current = Cursors.Default;
			}
		}

		private void FindParentNodeCollection(int folderID, TreeNodeCollection searchCollection, ref System.Windows.Forms.TreeNodeCollection tnc)
		{
			foreach (ngTreeNode n in searchCollection)
			{
				if(n.Feed == false)
				{
					if(n.Id == folderID) 
					{
						tnc = n.Nodes;break;
					}
					FindParentNodeCollection(folderID, n.Nodes, ref tnc);
				}
			}
		}

		/// <summary>
		/// Reads locations.dat as repeated pairs of Int32 id and length-prefixed name, appending to
		/// the list, until end of file; a negative id also stops the loop. EndOfStreamException is
		/// the normal end and is swallowed.
		/// </summary>
		private void RestoreLocations(ref System.Collections.ArrayList locations)
		{
			string locationsDataFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + "locations.dat";
			if(File.Exists(locationsDataFile))
			{	
				FileStream fs = null;
				BinaryReader binReader = null;
				try
				{
					fs = new FileStream(locationsDataFile, System.IO.FileMode.Open);
					binReader = new BinaryReader(fs, new System.Text.ASCIIEncoding());

					int locationId = -1;

					while((locationId = binReader.ReadInt32()) >= 0)
					{
						ngLocation ngl = new ngLocation();
						ngl.Id = locationId;
						ngl.Name = binReader.ReadString();
						locations.Add(ngl);
					}
				}
				catch (System.IO.EndOfStreamException)
				{
				}
				catch (System.Exception ex)
				{
					Globals.LogException("FrmHome::RestoreLocations", "could not restore locations from cache", ex.Message, ref globals.Offset);
				}
				finally
				{
					if(binReader != null) { binReader.Close(); }
					if(fs != null) { fs.Close(); }
				}
			}
		}

        /// <summary>
        /// posts2.dat holds pairs of post id string and Int32 folder id, as PersistClippedPosts
        /// writes them; an empty id or end of file stops the loop. The file is deleted afterwards
        /// in every case, leaving the entries only in globals.
        /// </summary>
        private void RestoreClippedPosts()
        {
			string postsDataFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + "posts2.dat";
            if(File.Exists(postsDataFile))
            {
				FileStream fs = null;
				BinaryReader binReader = null;
				try
				{
					fs = new FileStream(postsDataFile, System.IO.FileMode.Open);
					binReader = new BinaryReader(fs, new System.Text.ASCIIEncoding());

					string postId = string.Empty;
					
					while((postId = binReader.ReadString()).Length > 0)
					{
						int folderId = binReader.ReadInt32();
						ClippedPost clippedPost = new ClippedPost();
						clippedPost.FolderId= folderId;
						clippedPost.PostId = postId;
						globals.AddToClippedPosts(clippedPost);
					}
				}
				catch (System.IO.EndOfStreamException)
				{
				}
				catch (System.Exception ex)
				{
					Globals.LogException("FrmHome::RestoreClippedPosts", "could not restore posts from cache", ex.Message, ref globals.Offset);
				}
				finally
				{
					if(binReader != null) { binReader.Close(); }
					if(fs != null) { fs.Close(); }
					File.Delete(postsDataFile);
				}
            }
        }

        /// <summary>
        /// posts0.dat holds one length-prefixed string per pending read state; each goes back into
        /// globals, and the file is deleted afterwards whatever happened.
        /// </summary>
        private void RestorePostStateChanges()
        {
			string postsDataFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + "posts0.dat";
            if(File.Exists(postsDataFile))
            {	
				FileStream fs = null;
				BinaryReader binReader = null;
				try
				{
					fs = new FileStream(postsDataFile, System.IO.FileMode.Open);
					binReader = new BinaryReader(fs, new System.Text.ASCIIEncoding());

					string postData = string.Empty;

					while((postData = binReader.ReadString()).Length > 0)
					{
						globals.InsertUpdatedPosts(postData);
					}
				}
				catch (System.IO.EndOfStreamException)
				{
				}
				catch (System.Exception ex)
				{
					Globals.LogException("FrmHome::RestorePostStateChanges", "could not restore post states from cache", ex.Message, ref globals.Offset);
				}
				finally
				{
					if(binReader != null) { binReader.Close(); }
					if(fs != null) { fs.Close(); }
					File.Delete(postsDataFile);
				}
            }
        }

        /// <summary>
        /// Writes locations.dat in the format RestoreLocations reads, using the same ASCII
        /// encoding; an empty list deletes the file instead.
        /// </summary>
        private void PersistLocations()
        {
			string locationsDataFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + "locations.dat";
            if(locations != null && locations.Count > 0)
            {
				FileStream fs = null;
				BinaryWriter binWriter = null;
				try
				{
					// FileMode.Create replaces any older file completely.
					fs = new FileStream(locationsDataFile, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
					binWriter = new BinaryWriter(fs, new System.Text.ASCIIEncoding());

					foreach (ngLocation location in locations)
					{
						binWriter.Write(location.Id);
						binWriter.Write(location.Name);
					}
				}
				catch (System.Exception ex)
				{
					Globals.LogException("FrmHome::PersistLocations", "could not save locations", ex.Message, ref globals.Offset);
				}
				finally
				{
					if(binWriter != null) { binWriter.Close(); }
					if(fs != null) { fs.Close(); }
				}
            }
            else if(locations != null && locations.Count == 0)
            {
                if(File.Exists(locationsDataFile)) { File.Delete(locationsDataFile); }
            }
        }

        /// <summary>
        /// Overwrites posts2.dat with the pending clippings; with none it writes nothing and leaves
        /// any existing file, which UpdateClippedPosts and RestoreClippedPosts delete.
        /// </summary>
        private void PersistClippedPosts()
        {
			string postsDataFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + "posts2.dat";
            if(globals.clippedPosts != null && globals.clippedPosts.Count > 0)
            {
				FileStream fs = null;
				BinaryWriter binWriter = null;
				try
				{
					fs = new FileStream(postsDataFile, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
					binWriter = new BinaryWriter(fs, new System.Text.ASCIIEncoding());

					foreach (ClippedPost clippedPost in globals.clippedPosts)
					{
						binWriter.Write(clippedPost.PostId);
						binWriter.Write(clippedPost.FolderId);
					}
				}
				catch (System.Exception ex)
				{
					Globals.LogException("FrmHome::PersistClippedPosts", "could not save clipped posts", ex.Message, ref globals.Offset);
				}
				finally
				{
					if(binWriter != null) { binWriter.Close(); }
					if(fs != null) { fs.Close(); }
				}
            }
        }

        /// <summary>
        /// Overwrites posts0.dat with the pending read-state strings; with none nothing is written.
        /// UpdateReadState deletes the file after a successful send, RestorePostStateChanges after
        /// reading it.
        /// </summary>
        private void PersistPostStateChanges()
        {
			string postsDataFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + "posts0.dat";
            if(globals.updatedPostsCollection != null && globals.updatedPostsCollection.Count > 0)
            {
				FileStream fs = null;
				BinaryWriter binWriter = null;
				try
				{
					fs = new FileStream(postsDataFile, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
					binWriter = new BinaryWriter(fs, new System.Text.ASCIIEncoding());

					foreach (string postData in globals.updatedPostsCollection)
					{
						binWriter.Write(postData);
					}
				}
				catch (System.Exception ex)
				{
					Globals.LogException("FrmHome::PersistPostStateChanges", "could not save post states", ex.Message, ref globals.Offset);
				}
				finally
				{
					if(binWriter != null) { binWriter.Close(); }
					if(fs != null) { fs.Close(); }
				}
            }
        }

        /// <summary>
        /// Rewrites folders.opml from the whole tree: an opml root declaring the ng prefix, a body,
        /// and one nested outline per node. The inner finally closes body, root and document and
        /// then the writer even when the traversal throws; that error is only logged.
        /// </summary>
        private void PersistFoldersAndFeeds()
        {
			try
			{
				string folders = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + "folders.opml";
				XmlTextWriter writer = new XmlTextWriter(folders, System.Text.Encoding.UTF8);
				writer.WriteStartDocument();
				writer.WriteStartElement("opml");
					// The ng prefix is declared on the root so the ng: attributes resolve when
					// GetFeeds loads the file; AddFeedAndPostOutlineToTreeView reads them by these
					// qualified names.
					writer.WriteAttributeString("xmlns","ng",null,"http://newsgator.com/schema/opml");
					writer.WriteStartElement("body");

					try
					{
						PersistFoldersAndFeeds(treFeeds.Nodes, ref writer);
					}
					catch (System.Exception ex)
					{
						Globals.LogException("FrmHome::PersistFoldersAndFeeds", "could not save folders and feeds inner", ex.Message, ref globals.Offset);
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
			catch (System.Exception ex)
			{
				Globals.LogException("FrmHome::PersistFoldersAndFeeds", "could not save folders and feeds", ex.Message, ref globals.Offset);
			}
		}

		private void PersistFoldersAndFeeds(TreeNodeCollection tnc, ref System.Xml.XmlTextWriter writer)
		{
			// depth first traversal of the tree to do the persist
			foreach (ngTreeNode treeNode in tnc)
			{
				writer.WriteStartElement("outline");
					writer.WriteAttributeString("title", treeNode.Title);
					writer.WriteAttributeString("ng:id", treeNode.Id.ToString());
					writer.WriteAttributeString("ng:feed", treeNode.Feed.ToString());
					writer.WriteAttributeString("ng:folderId", treeNode.FolderId.ToString());
					writer.WriteAttributeString("ng:totalCount", treeNode.TotalCount.ToString());
					writer.WriteAttributeString("ng:unreadCount", treeNode.UnreadCount.ToString());
					// Stored as the enum's integer; AddFeedAndPostOutlineToTreeView turns it back
					// with Enum.ToObject, so reordering FetchedState would change the meaning of
					// saved files.
					writer.WriteAttributeString("ng:feedFetchState", ((int)treeNode.Fetched).ToString());

					PersistFoldersAndFeeds(treeNode.Nodes, ref writer);

				writer.WriteEndElement(); // </outline>
			}
		}

        /// <summary>
        /// For a folder, sets UnreadCount to the sum over its direct children and retitles it, e.g.
        /// children with 3 and 4 unread give Title (7); a feed is left alone. Then walks up parent
        /// by parent, so one call after changing a feed's count corrects every folder above it.
        /// </summary>
        private void UpdateFolderReadCount(ngTreeNode treeNode)
        {
			int unreadCount = 0;
            if(treeNode != null && treeNode.Feed == false)
            {
                // Direct children only, so child folders must already hold their own totals, which
                // the upward walk from the changed feed provides.
                foreach (ngTreeNode n in treeNode.Nodes)
                {
                    unreadCount += n.UnreadCount;
                }

                treeNode.UnreadCount = unreadCount;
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
        /// Replaces the tree with a fresh My Feeds root (Id 0) and the outline from xe, between
        /// BeginUpdate and EndUpdate so the control redraws once; errors reach the caller after
        /// EndUpdate runs.
        /// </summary>
        private void DisplaySubscriptionList(int totalFeedCount, ref XmlElement xe)
        {
            try
            {
				// don't redraw the tree view
				updateUI = false;
				treFeeds.BeginUpdate();

                // clear the tree view
                treFeeds.Nodes.Clear();
                int thisFeedCount = 0;

                ngTreeNode allfeeds = new ngTreeNode();
				allfeeds.Text = "My Feeds";
				allfeeds.Title = "My Feeds";
                allfeeds.SelectedImageIndex = 0;
                allfeeds.ImageIndex = 0;
                allfeeds.Id = 0;
                allfeeds.Delete = false;
                allfeeds.Feed = false;
                treFeeds.Nodes.Add(allfeeds);
                // Build TreeView of subscription data
                AddOutlineToTreeView(totalFeedCount, ref thisFeedCount, xe, allfeeds.Id, allfeeds.Nodes);
            }
            catch (System.Exception ex)
            {
                // pass this up the call chain
                throw ex;
            }
            finally
            {
				treFeeds.EndUpdate();
				updateUI = true;
            }
        }

        /// <summary>
        /// Marks the feed's node FETCHED and recounts it; a null feed is ignored and errors are
        /// only logged.
        /// </summary>
        public void UpdateFeedInTree(ngFeed feed)
        {
            try
			{
				if(feed != null)
				{
					UpdateFeedInTree(feed, ZalbeRio.NewsGatorAPI.ngTreeNode.FetchedState.FETCHED, treFeeds.Nodes);
				}
			}
			catch(System.Exception ex)
			{
				Globals.LogException("FrmHome::UpdateFeedInTree", string.Empty, ex.Message, ref globals.Offset);
			}
        }

		/// <summary>
		/// Depth-first search by feed id alone. Each collection stops at its first match, but
		/// sibling folders are still searched, so a feed listed in several folders is updated in
		/// each.
		/// </summary>
		private void UpdateFeedInTree(ngFeed feed, ZalbeRio.NewsGatorAPI.ngTreeNode.FetchedState fetchedState, TreeNodeCollection tnc)
		{
			foreach (ngTreeNode treeNode in tnc)
			{
				if(treeNode.Feed == true)
				{
					if(treeNode.Id == feed.Id) 
					{
						treeNode.Fetched = fetchedState;

						int unreadCount = 0;
						int totalCount = 0;
						GetPostCounts(feed, out unreadCount, out totalCount);

						treeNode.UnreadCount = unreadCount;
						treeNode.TotalCount = totalCount;
						RefreshTreeNode(treeNode);
						UpdateFolderReadCount(treeNode);
						break;
					}
				}
				else
				{
					UpdateFeedInTree(feed, fetchedState, treeNode.Nodes);
				}
			}
		}

		// handles setting the tree node text and icon for a feed
		private void RefreshTreeNode(ngTreeNode treeNode)
		{
			// refresh the text
			if(treeNode.UnreadCount > 0) 
			{
				treeNode.Text = treeNode.Title + " (" + treeNode.UnreadCount.ToString() + ")";
			}
			else
			{
				treeNode.Text = treeNode.Title;
			}

			// refresh the icon
			if(treeNode.Feed == true)
			{
				// Icon indexes into imageListFeeds: 0 folder, 1 not fetched, 2 fetching, 3 and 5
				// fetched with and without unread, 4 failed, 6 and 7 fetched with media with and
				// without unread.
				if(treeNode.Fetched == ngTreeNode.FetchedState.NOT_FETCHED)
				{
					treeNode.ImageIndex = 1;
					treeNode.SelectedImageIndex = 1;
				}
				else if(treeNode.Fetched == ngTreeNode.FetchedState.FETCHING)
				{
					treeNode.ImageIndex = 2;
					treeNode.SelectedImageIndex = 2;
				}
				else if(treeNode.Fetched == ngTreeNode.FetchedState.FETCHED)
				{
					if(treeNode.UnreadCount > 0)
					{
						treeNode.ImageIndex = 3;
						treeNode.SelectedImageIndex = 3;
					}
					else
					{
						treeNode.ImageIndex = 5;
						treeNode.SelectedImageIndex = 5;
					}
				}
				else if(treeNode.Fetched == ngTreeNode.FetchedState.FETCH_FAILED)
				{
					treeNode.ImageIndex = 4;
					treeNode.SelectedImageIndex = 4;
				}
				else if(treeNode.Fetched == ngTreeNode.FetchedState.MEDIA_FETCHED)
				{
					if(treeNode.UnreadCount > 0)
					{
						treeNode.ImageIndex = 6;
						treeNode.SelectedImageIndex = 6;
					}
					else
					{
						treeNode.ImageIndex = 7;
						treeNode.SelectedImageIndex = 7;
					}
				}
			}
			else
			{
				treeNode.ImageIndex = 0;
				treeNode.SelectedImageIndex = 0;
			}
		}

		/// <summary>
		/// Finds a folder by its id and parent folder id anywhere below tnc, clears its Delete mark
		/// so PurgeSubscriptions keeps it, and returns it; node stays null when absent.
		/// </summary>
		private void FolderExists(int folderID, int parentFolderID, TreeNodeCollection tnc, ref ngTreeNode node)
		{
			foreach (ngTreeNode treeNode in tnc)
			{
				if(treeNode.Feed == false)
				{
					if(treeNode.Id == folderID && treeNode.FolderId == parentFolderID) 
					{
						treeNode.Delete = false;
						node = treeNode;
						break;
					}
					
                    FolderExists(folderID, parentFolderID, treeNode.Nodes, ref node);
				}
			}
		}

        /// <summary>
        /// Collects a detached copy of every FETCHING feed in the subtree, depth first. A copy
        /// carries only Id, FolderId, Title and DoFullFetch, so the fetch thread can read the list
        /// while the UI thread edits the tree.
        /// </summary>
        private void GetFeedsToFetch(TreeNodeCollection tnc, ref ArrayList feedsToFetch)
        {
            foreach (ngTreeNode treeNode in tnc)
            {
                if (treeNode.Feed == false)
                {
                    GetFeedsToFetch(treeNode.Nodes, ref feedsToFetch);
                }
                else if (treeNode.Fetched == ngTreeNode.FetchedState.FETCHING)
                {
                    ngTreeNode tn = new ngTreeNode();
                    tn.Id = treeNode.Id;
                    tn.FolderId = treeNode.FolderId;
                    tn.Title = treeNode.Title;
                    tn.DoFullFetch = treeNode.DoFullFetch;
                    feedsToFetch.Add(tn);
                }
            }
        }

		/// <summary>
		/// Finds a feed by id and folder id, -1 accepting any folder, clears its Delete mark and
		/// returns it; treeNode stays null when absent.
		/// </summary>
		private void FeedExistsInTree(int feedId, int folderId, TreeNodeCollection tnc, ref ngTreeNode treeNode)
		{
			foreach (ngTreeNode tn in tnc)
			{
				if(tn.Feed == true)
				{
					if(tn.Id == feedId && (tn.FolderId == folderId || folderId == -1)) 
					{
						tn.Delete = false;
						treeNode = tn;
						break;
					}
				}
				else
				{
					FeedExistsInTree(feedId, folderId, tn.Nodes, ref treeNode);
				}
			}
		}

		/// <summary>
		/// Children are handled before their parent and indexes run from the last down, so RemoveAt
		/// never shifts an unvisited node. A folder with no children is removed, the root included
		/// when nothing is left. With foldersOnly false, fetched feeds with no unread posts are
		/// removed too and their cached XML deleted.
		/// </summary>
		private void Prune(TreeNodeCollection treeNodeCollection, bool foldersOnly)
		{
			for(int i = treeNodeCollection.Count-1; i >= 0; i--)
			{
				ngTreeNode node = (ngTreeNode)treeNodeCollection[i];
				Prune(node.Nodes, foldersOnly);

				// if it's a folder and has no children then prune it
				if(node.Feed == false && node.Nodes.Count == 0)
				{
					treeNodeCollection.RemoveAt(i);
				}
                else if(node.Feed == true && foldersOnly == false && node.UnreadCount == 0)
                {
                    if(node.Fetched == ngTreeNode.FetchedState.FETCHED ||
                        node.Fetched == ngTreeNode.FetchedState.MEDIA_FETCHED)
                    {
						int feedId = node.Id;
                        treeNodeCollection.RemoveAt(i);
						string feedStorage = settings.GetSetting("FeedStorage", Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));
                        if(File.Exists(feedStorage + "//" + feedId + ".xml")) { File.Delete(feedStorage + "//" + feedId + ".xml"); }
                    }
                }
			}
		}

        /// <summary>
        /// Mark and sweep with MergeSubscriptions: nodes still marked Delete were not matched by
        /// the latest merge and are removed with their cached XML; every node left, except the
        /// root, is marked again for the next merge to clear. Indexes are removed from the highest
        /// down so earlier removals do not shift later ones, and the folder that held them gets its
        /// count recomputed.
        /// </summary>
        private void PurgeSubscriptions(TreeNodeCollection treeNodeCollection)
        {
            ngTreeNode parentNode = null;
            System.Collections.ArrayList indexArray = new ArrayList();

            int i = 0;
            foreach (ngTreeNode tn in treeNodeCollection)
            {
                // unsubscribe from the feed
                if(tn.Delete == true)
				{
				   parentNode = (ngTreeNode)tn.Parent;
				   indexArray.Add(i);
				}

                // The root folder (Id 0) is never marked, so it survives every sweep.
                if(tn.Feed == false && tn.Id == 0) { tn.Delete = false; }
                else { tn.Delete = true; }
				i++;
            }

            // this code removes feeds and folders when you remove them from another device
            for(i = indexArray.Count-1; i >= 0; i--)
            {
				int feedID = ((ngTreeNode)treeNodeCollection[(int)indexArray[i]]).Id;
                treeNodeCollection.RemoveAt((int)indexArray[i]);

				string feedStorage = settings.GetSetting("FeedStorage", Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));
                if(File.Exists(feedStorage + "//" + feedID + ".xml")) { File.Delete(feedStorage + "//" + feedID + ".xml"); }
            }

            if(parentNode != null)
            {
                UpdateFolderReadCount(parentNode);
            }

            foreach (ngTreeNode t in treeNodeCollection )
            {
                PurgeSubscriptions(t.Nodes);
            }
        }

        /// <summary>
        /// Walks the service's outline recursively, carrying parentNode and merge down to each
        /// child. Feeds are outlines with both ng:id and ng:folderId; folders have ng:id only.
        /// Found nodes are updated in place and lose their Delete mark; new ones are inserted in
        /// text order under parentNode, or under the root when there is none.
        /// </summary>
        private void MergeSubscriptions(System.Xml.XmlElement xe, TreeNodeCollection tnc, ngTreeNode parentNode, bool merge)
        {
			TreeNodeCollection targetCollection = null;
			ngTreeNode newTreeNoode = null;

            if(xe.Name == "outline")
            {
                if(xe.Attributes["ng:id"] != null && xe.Attributes["ng:folderId"] != null)
                {
					if(merge == true)
					{
						int feedId = System.Convert.ToInt32(xe.Attributes["ng:id"].Value);
						int folderId = System.Convert.ToInt32(xe.Attributes["ng:folderId"].Value);
						string title = "";
						// Line breaks in titles become spaces so each node shows on one line.
						title = xe.Attributes["title"].Value.Trim().Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");

						// this is a feed, merge if "unread = true"
						if(xe.Attributes["ng:unread"].Value.ToUpper() == "TRUE")
						{
							// Only feeds with unread posts on the service (ng:unread TRUE) are
							// merged. An existing node is retitled; a failed one is queued for a
							// full fetch, and ng:updated TRUE queues an incremental fetch,
							// overriding the full fetch even for a failed node. A missing feed is
							// created as FETCHING with a full fetch.
							try
							{
								FeedExistsInTree(feedId, folderId, tnc, ref newTreeNoode);
								if(newTreeNoode != null) 
                                { 
                                    newTreeNoode.Title = title;
                                    if(newTreeNoode.Fetched == ZalbeRio.NewsGatorAPI.ngTreeNode.FetchedState.FETCH_FAILED)
                                    {
                                        newTreeNoode.Fetched = ngTreeNode.FetchedState.FETCHING;
                                        newTreeNoode.DoFullFetch = true;
                                    }

									if(xe.Attributes["ng:updated"].Value.ToUpper() == "TRUE") { newTreeNoode.Fetched = ngTreeNode.FetchedState.FETCHING; newTreeNoode.DoFullFetch = false; }
                                    
                                    newTreeNoode.Delete = false;
                                    newTreeNoode.Feed = true;
                                    RefreshTreeNode(newTreeNoode);
                                }
							}
							catch (System.Exception ) {}

							if(newTreeNoode == null)
							{
								if(parentNode == null)
								{
									// Prune may have removed the root, so it is recreated here
									// before inserting.
									if(treFeeds.Nodes == null || treFeeds.Nodes.Count == 0)
									{
										ngTreeNode allfeeds = new ngTreeNode();
										allfeeds.Text = "My Feeds";
										allfeeds.Title = "My Feeds";
										allfeeds.SelectedImageIndex = 0;
										allfeeds.ImageIndex = 0;
										allfeeds.Id = 0;
										allfeeds.Delete = false;
										allfeeds.Feed = false;
										treFeeds.Nodes.Add(allfeeds);
									}
									targetCollection = treFeeds.Nodes[0].Nodes;
								}
								else if(parentNode != null)
								{
									targetCollection = parentNode.Nodes;
								}

								newTreeNoode = new ngTreeNode();
								newTreeNoode.Delete = false;
								newTreeNoode.Feed = true;
								newTreeNoode.Fetched = ZalbeRio.NewsGatorAPI.ngTreeNode.FetchedState.FETCHING;
								newTreeNoode.Id = feedId;
								newTreeNoode.FolderId = folderId;
								newTreeNoode.Title = title;
                                newTreeNoode.DoFullFetch = true;
								RefreshTreeNode(newTreeNoode);
							}
						}
					}
                }
                else if(xe.Attributes["ng:id"] != null)
                {
					int folderId = System.Convert.ToInt32(xe.Attributes["ng:id"].Value);
					string title = "";
					title = xe.Attributes["title"].Value.Trim().Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");

					if(merge == true)
					{
						int parentFolderId = 0;
						try
						{
							if(parentNode != null) { parentFolderId = parentNode.Id; }
							// Matched by id and parent id, with 0 as the parent at the top level.
							FolderExists(folderId, parentFolderId, tnc, ref newTreeNoode);
						}
						catch (System.Exception ) {}

						if(newTreeNoode != null) 
						{ 
							newTreeNoode.Title = title; 
						}
						else
						{
							if(parentNode == null)
							{
								if(treFeeds.Nodes == null || treFeeds.Nodes.Count == 0)
								{
									ngTreeNode allfeeds = new ngTreeNode();
									allfeeds.Text = "My Feeds";
									allfeeds.Title = "My Feeds";
									allfeeds.SelectedImageIndex = 0;
									allfeeds.ImageIndex = 0;
									allfeeds.Id = 0;
									allfeeds.Delete = false;
									allfeeds.Feed = false;
									treFeeds.Nodes.Add(allfeeds);
								}
								targetCollection = treFeeds.Nodes[0].Nodes;
							}
							else if(parentNode != null)
							{
								targetCollection = parentNode.Nodes;
							}

							newTreeNoode = new ngTreeNode();
							newTreeNoode.Delete = false;
							newTreeNoode.Id = folderId;
							newTreeNoode.Title = title;
							newTreeNoode.Text = title;
							newTreeNoode.ImageIndex = 0;
							newTreeNoode.SelectedImageIndex = 0;
							newTreeNoode.FolderId = parentFolderId;
						}
						// The folder becomes the parent for the outlines nested inside it.
						parentNode = newTreeNoode;
					}

					if(merge == false)
					{
						// Turns merging on at the outline of the folder passed in by DoFolderSync;
						// parentNode must then be non-null.
						if(folderId == parentNode.Id) { merge = true; }		
					}
                }

                // Inserted before the first sibling whose Text sorts after the new one, keeping
                // siblings alphabetical; e.g. Beta among Alpha and Gamma goes to index 1. Found
                // nodes leave targetCollection null and stay where they are.
                if(newTreeNoode != null && targetCollection != null)
                {
                    int insertIndex = 0;
                    foreach (ngTreeNode n in targetCollection)
                    {
                        if(newTreeNoode.Text.CompareTo(n.Text) < 0) { break; } else { insertIndex++; }
                    }
                    
                    targetCollection.Insert(insertIndex, newTreeNoode);
                }
            }

			// go through child nodes.
			for(int i = 0; i < xe.ChildNodes.Count; i ++)
			{
				if(xe.ChildNodes[i].NodeType == System.Xml.XmlNodeType.Element)
				{
					MergeSubscriptions(xe.ChildNodes[i] as System.Xml.XmlElement, tnc, parentNode, merge);
				}
			}
        }

        /// <summary>
        /// Rebuilds the tree from folders.opml as PersistFoldersAndFeeds wrote it, restoring each
        /// node's fetch state and counts as saved rather than recomputing them; the saved root
        /// outline becomes the root again. Elements that are not outlines add nothing and pass tnc
        /// through, and each node's children go into its own Nodes.
        /// </summary>
        private void AddFeedAndPostOutlineToTreeView(System.Xml.XmlElement xe, int parentFolderID, TreeNodeCollection tnc)
        {
            if(xe.Name == "outline") // All outlines become tree nodes in the treeview
            {
                ngTreeNode newTreeNode = null;
                bool feed = System.Convert.ToBoolean(xe.Attributes["ng:feed"].Value);
				int unread = System.Convert.ToInt32(xe.Attributes["ng:unreadCount"].Value);
				int total = System.Convert.ToInt32(xe.Attributes["ng:totalCount"].Value);

				if(feed == true)
                {
					newTreeNode = new ngTreeNode();
					int fetch = System.Convert.ToInt32(xe.Attributes["ng:feedFetchState"].Value);
					newTreeNode.Fetched = (ZalbeRio.NewsGatorAPI.ngTreeNode.FetchedState)System.Enum.ToObject(typeof(ZalbeRio.NewsGatorAPI.ngTreeNode.FetchedState),fetch);
					newTreeNode.Id = System.Convert.ToInt32(xe.Attributes["ng:id"].Value);
					newTreeNode.FolderId = System.Convert.ToInt32(xe.Attributes["ng:folderId"].Value);
					newTreeNode.Title = xe.Attributes["title"].Value.Trim();
					newTreeNode.Feed = true;
				}
				else
				{
					newTreeNode = new ngTreeNode();
					int id = System.Convert.ToInt32(xe.Attributes["ng:id"].Value);
					string title = xe.Attributes["title"].Value.Trim();

					newTreeNode.Id = id;
					newTreeNode.Title = title;
					newTreeNode.Feed = false;
					// A folder's parent id comes from the enclosing element's ng:id, 0 at the top.
					newTreeNode.FolderId = parentFolderID;
				}

                if(newTreeNode != null)
                {
					newTreeNode.UnreadCount = unread;
					newTreeNode.TotalCount = total;
					RefreshTreeNode(newTreeNode);

                    int insertIndex = 0;
                    foreach (ngTreeNode n in tnc)
                    {
                        if(newTreeNode.Text.CompareTo(n.Text) < 0) { break; } else { insertIndex++; }
                    }
                    tnc.Insert(insertIndex, newTreeNode);
                    // Children of this outline go under the new node.
                    tnc = newTreeNode.Nodes;
                }
            }

            for(int i = 0; i < xe.ChildNodes.Count; i ++)
            {
                if(xe.ChildNodes[i].NodeType == System.Xml.XmlNodeType.Element)
                {
					int folderId = 0;
					if(xe.HasAttribute("ng:id"))
					{
						folderId = System.Convert.ToInt32(xe.Attributes["ng:id"].Value);
					}

					AddFeedAndPostOutlineToTreeView(xe.ChildNodes[i] as System.Xml.XmlElement, folderId, tnc);
                }
            }
        }

        /// <summary>
        /// Builds the tree from a live list for a new user. Every feed outline is counted for the
        /// splash text, but only feeds with ng:unread TRUE get a node, queued FETCHING with a full
        /// fetch; folders always get one. Nodes go in text order and children nest under their
        /// folder.
        /// </summary>
        private void AddOutlineToTreeView(int totalFeedCount, ref int thisFeedCount, System.Xml.XmlElement xe, int parentFolderID, TreeNodeCollection tnc)
        {
            if(xe.Name == "outline") // All outlines become tree nodes in the treeview
            {
                ngTreeNode newTreeNode = null;

                if(xe.Attributes["ng:id"] != null && xe.Attributes["ng:folderId"] != null)
                {
					thisFeedCount++;
					bool show = false;
					// The attribute is matched by name ignoring case, so a feed without ng:unread
					// is simply left out.
					foreach (XmlAttribute attribute in xe.Attributes)
					{
						if(attribute.Name.ToUpper() == "NG:UNREAD" && attribute.Value.ToUpper() == "TRUE") { show = true; }
					}

					if(show == true)
					{
						// this is a RSS feed
						newTreeNode = new ngTreeNode();
                        newTreeNode.Fetched = ZalbeRio.NewsGatorAPI.ngTreeNode.FetchedState.NOT_FETCHED; 
						newTreeNode.Id = System.Convert.ToInt32(xe.Attributes["ng:id"].Value);
						newTreeNode.FolderId = System.Convert.ToInt32(xe.Attributes["ng:folderId"].Value);
						newTreeNode.Title = xe.Attributes["title"].Value.Trim().Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");
						newTreeNode.Text = newTreeNode.Title;
						newTreeNode.Feed = true;
						// Splash text such as Queueing Title (3/12).
						UpdateSplashStatus("Queueing " + newTreeNode.Title + " (" + thisFeedCount.ToString() + "/" + totalFeedCount.ToString() + ")");
                        
						newTreeNode.Fetched = ZalbeRio.NewsGatorAPI.ngTreeNode.FetchedState.FETCHING; 
                        newTreeNode.DoFullFetch = true;
					}
				}
                else if(xe.Attributes["ng:id"] != null) // this must be a folder
                {
					newTreeNode = new ngTreeNode();
					int id = System.Convert.ToInt32(xe.Attributes["ng:id"].Value);
					string title = xe.Attributes["title"].Value.Trim().Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");

					newTreeNode.Id = id;
					newTreeNode.Title = title;
					newTreeNode.FolderId = parentFolderID;
                    newTreeNode.Feed = false;
					newTreeNode.Text = title;
				}

                {
                    if(newTreeNode != null)
                    {
                        int insertIndex = 0;
                        foreach (ngTreeNode n in tnc)
                        {
                            if(newTreeNode.Text.CompareTo(n.Text) < 0) { break; } else { insertIndex++; }
                        }
                        
                        tnc.Insert(insertIndex, newTreeNode);
                        tnc = newTreeNode.Nodes;

					    RefreshTreeNode(newTreeNode);
					    // A new feed starts at 0 unread; the call recounts the folders above it.
					    if(newTreeNode.Feed == true) { UpdateFolderReadCount(newTreeNode); }
                    }
                }
            }

            for(int i = 0; i < xe.ChildNodes.Count; i ++)
            {
                if(xe.ChildNodes[i].NodeType == System.Xml.XmlNodeType.Element)
                {
					int folderId = 0;
					if(xe.HasAttribute("ng:id"))
					{
						folderId = System.Convert.ToInt32(xe.Attributes["ng:id"].Value);
					}

				    AddOutlineToTreeView(totalFeedCount, ref thisFeedCount, xe.ChildNodes[i] as System.Xml.XmlElement, folderId, tnc);
                }
            }
        }

		/// <summary>
		/// Sends copies of all clipped posts in one call. The list and posts2.dat are cleared only
		/// after ClipPosts returns, so a failed send keeps them.
		/// </summary>
		private void UpdateClippedPosts()
		{
			ClippedPost[] cp = new ClippedPost[globals.clippedPosts.Count];
			int index = 0;
			foreach (ClippedPost p in globals.clippedPosts)
			{
				ClippedPost clippedPost = new ClippedPost();
				clippedPost.FolderId = p.FolderId;
				clippedPost.PostId = p.PostId;

				cp[index] = clippedPost;
				index++;
			}

			sync.ClipPosts(cp);
			globals.clippedPosts.Clear();
			string clippedPosts = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + "posts2.dat";
			if(File.Exists(clippedPosts)) { File.Delete(clippedPosts); }
		}

        /// <summary>
        /// Sends every pending read-state entry in one UpdatePostMetadata call and returns the
        /// reply, which DoSync hands to MergeServerAndLocalPostState as the server's unread posts
        /// per feed. Only after the call returns are the pending list and posts0.dat cleared, so a
        /// failed send keeps them; errors propagate.
        /// </summary>
        private ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem.FeedMetadata[] UpdateReadState()
        {
			ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem.FeedMetadata[] returnValue = null;
            
            try
            {
				// make a temp copy of the global container so we can
				// keep adding to the global as necessary
				ngReadPosts tempReadPosts = new ngReadPosts();
				foreach (string readPost in globals.updatedPostsCollection)
				{
					try
					{
						char[] delimiter = new char[]{':'};		// lets split it out into an array
						string[] parts  = readPost.Split(delimiter);
						// Entries read feedId:postId,state,userActions; e.g. 42:abc,R1,x gives
						// feed 42, post abc, read. An entry that fails to parse is logged and left
						// out of the send, and is cleared with the rest afterwards.
						int feedId = System.Convert.ToInt32(parts[0]);		// first bit is the feedId
						string postAndState = parts[1];			// the rest is postId, state

						delimiter[0]=',';						// split up the post, state
						parts = postAndState.Split(delimiter);
						string post = parts[0];
						string state = parts[1];

						bool readState = false;					// convert the state to a boolean
						// Only R1 means read; any other state is sent as unread.
						if(state.CompareTo("R1") == 0) { readState = true; }

						string userActions = parts[2];
                        // Groups posts by feed, giving one FeedMetadata per feed below.
                        tempReadPosts.AddToFeedPosts(feedId, post, readState, userActions);
					}
					catch (System.Exception ex)
					{
						Globals.LogException("FrmHome::UpdateReadStates", "error adding to temp collection", ex.Message, ref globals.Offset);
					}				
				}

                ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem.FeedMetadata[] feedMetadata = new ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem.FeedMetadata[tempReadPosts.feedAndPosts.Count];
				int index = 0;

				foreach (ngFeedMetadata tempFeedMetadata in tempReadPosts.feedAndPosts)
				{
                    feedMetadata[index] = new ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem.FeedMetadata();
                    feedMetadata[index].FeedID = tempFeedMetadata.FeedId.ToString();
                    ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem.PostMetadata[] postmd = new ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem.PostMetadata[tempFeedMetadata.Posts.Count];
                    feedMetadata[index].PostMetadata = postmd;
					int i = 0;
					foreach (ngPostMetadata tempPostMetadata in tempFeedMetadata.Posts)
					{
                        postmd[i] = new ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem.PostMetadata();
                        postmd[i].PostID = tempPostMetadata.PostId;
                        postmd[i].State = tempPostMetadata.State;
                        postmd[i].UserActions = tempPostMetadata.UserActions;
                        // XmlSerializer writes a value-type member that has a matching Specified
                        // flag only when the flag is true, so State would be left out without
                        // this.
                        postmd[i].StateSpecified = true;

						i++;
					}

					index++;
				}
				
				// The post service timeout is raised to 240 s for this call; the finally sets it
				// back to 60 s whether or not the call failed.
				sync.postItem.Timeout = 240000;
				Timer timer = new Timer(new TimerCallback(Globals.WebServiceTimeoutHandler), sync.postItem, sync.postItem.Timeout + 30000, Timeout.Infinite);
				returnValue = sync.UpdatePostMetadata(feedMetadata, true, true);
                timer.Dispose();

				globals.updatedPostsCollection.Clear();
				string updatedPosts  = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + "posts0.dat";
				if(File.Exists(updatedPosts)) { File.Delete(updatedPosts); }

                return returnValue;
            }
            catch(System.Exception ex)
            {
                throw ex;
            }
			finally
			{
				sync.postItem.Timeout = 60000;
			} 
        }

        /// <summary>
        /// Counts outlines carrying both ng:id and ng:folderId, that is feeds, at any depth.
        /// </summary>
        private void GetFeedCount(System.Xml.XmlElement xe, ref int count)
        {
			if (xe.Attributes["ng:id"] != null && 
				xe.Attributes["ng:folderId"] != null)
			{
				count = count + 1;
			}

			for(int i = 0; i < xe.ChildNodes.Count; i ++)
			{
				if(xe.ChildNodes[i].NodeType == System.Xml.XmlNodeType.Element)
				{
					GetFeedCount(xe.ChildNodes[i] as System.Xml.XmlElement, ref count);
				}
			}
		}

		/// <summary>
		/// Caches the clippings folders in clippings.opml beside the executable, replacing any old
		/// copy; a failing service call propagates, while a write error is only logged.
		/// </summary>
		public void GetClippingsFolders()
		{
			XmlElement folders = sync.GetClippingsFolders();
			string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + "clippings.opml";
			if(File.Exists(path)) { File.Delete(path); }
			System.Xml.XmlTextWriter tw = null;
			try
			{
				tw = new XmlTextWriter(path, System.Text.Encoding.UTF8);

				folders.WriteTo(tw);
				tw.Flush();
			}
			catch (System.Exception ex)
			{
				Globals.LogException("FrmHome::GetClippingsFolders", string.Empty, ex.Message, ref globals.Offset);
			}
			finally
			{
				if(tw != null) { tw.Close(); }
			}
		}

		/// <summary>
		/// useCache true loads folders.opml and the saved SyncToken and returns 0; false fetches
		/// the list live, counts its feeds and takes the token from the list's token attribute,
		/// leaving token unchanged when there is none.
		/// </summary>
		private int GetFeeds(bool useCache, ref string token, ref System.Xml.XmlElement subscriptionList)
        {
            int totalFeedCount = 0;
            try
            {
                if (useCache)
                {
                    XmlDocument doc = new XmlDocument();
					string xmlFileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + "folders.opml";
                    doc.Load(xmlFileName);
                    subscriptionList = doc.DocumentElement;

					token = settings.GetSetting("SyncToken", "");
                }
                else
                {
					Timer timer = new Timer(new TimerCallback(Globals.WebServiceTimeoutHandler), sync.subscriptionWebService, sync.subscriptionWebService.Timeout + 30000, Timeout.Infinite);
                    subscriptionList = sync.GetSubscriptionList(false);
                    GetFeedCount(subscriptionList, ref totalFeedCount);

					XmlNode syncTokenNode = subscriptionList.Attributes.GetNamedItem("token", "http://newsgator.com/schema/opml");
					if(syncTokenNode != null)
					{
 						token = syncTokenNode.Value;
					}
                    timer.Dispose();
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }

			return totalFeedCount;
		}

		/// <summary>
		/// Opens the feed's posts in a new FrmFeedItems after disposing the previous one. With
		/// UpdateFeedOnAccess TRUE, a feed last tried more than 15 minutes ago is refreshed first;
		/// a failed refresh puts the fetched icon back and the view still opens on the cached file.
		/// </summary>
		private void ViewFeed(ngTreeNode node)
        {
            try
            {
                if (frmFeedItems != null)
                {
                    frmFeedItems.Dispose();
                    frmFeedItems = null;

                }

				string xmlFileName = settings.GetSetting("FeedStorage",Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName)) + "\\" + node.Id.ToString() + ".xml";

				bool refreshOnView = false;
                if(settings.GetSetting("UpdateFeedOnAccess", "false").ToUpper() == "TRUE") { refreshOnView = true; }

				if(refreshOnView == true)
				{
					try
					{
                        Cursor.Current = Cursors.WaitCursor;

						string feedPath = settings.GetSetting("FeedStorage",Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName)) + "\\";
						ZalbeRio.NewsGatorAPI.ngFeed ngFeed = StoreManager.RestorePostsFromCache(feedPath, node.Id);
						TimeSpan t = (System.DateTime.Now - ngFeed.LastSyncAttemptDate);
						// e.g. a last attempt 20 minutes ago gives 20 > 15 and a refresh; 10
						// minutes reuses the cache.
						if(t.TotalMinutes > 15)
						{
							try
							{
								FeedRefresh(node, ref ngFeed);
							}
							catch(System.Exception ex)
							{		
								Globals.LogException("FrmHome::ViewFeed", "error in feed refresh", ex.Message, ref globals.Offset);

								if(ngFeed.HasMedia == true) { node.Fetched = ngTreeNode.FetchedState.MEDIA_FETCHED; }
								else { node.Fetched = ngTreeNode.FetchedState.FETCHED; }
								RefreshTreeNode(node);
							}
						}
					}
					catch (System.OutOfMemoryException ex) 
					{
						Cursor.Current = Cursors.Default;
						string messageString = "This action can not be performed. Your device is running low on memory.";
						MessageBox.Show(messageString, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                        Globals.LogException("FrmHome::ViewFeed", "could not refresh feed", ex.Message, ref globals.Offset);
					}
					catch (System.IO.IOException ex)      
					{
						string txt = "Could not refresh feed: " + ex.Message + ". Please try again.";
						MessageBox.Show(txt, "Refresh Feed", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                        Globals.LogException("FrmHome::ViewFeed", "could not refresh feed", ex.Message, ref globals.Offset);
					}
					catch (System.Exception ex)
					{
						string txt = "Could not refresh feed: " + ex.Message + ". Please try again.";
						MessageBox.Show(txt, "Refresh Feed", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                        Globals.LogException("FrmHome::ViewFeed", "could not refresh feed", ex.Message, ref globals.Offset);
					}
					finally
					{
						Cursor.Current = Cursors.Default;
					}
				}

                try
                {
                    frmFeedItems = new FrmFeedItems(this, xmlFileName, node.Id);
                }
				catch (System.Exception ex)
				{
					Globals.LogException("FrmHome::View Feed", "error instantiating new FrmFeedItems form", ex.Message, ref globals.Offset);
					// A failed construction is logged and tried once more; a second failure
					// propagates to the caller.
					frmFeedItems = new FrmFeedItems(this, xmlFileName, node.Id);
				}
                frmFeedItems.TotalCount = node.TotalCount;
                frmFeedItems.Show();
            }
            catch(System.OutOfMemoryException ex) 
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

		/// <summary>
		/// Incremental refresh using the feed's own token, asking for at most 50 posts when
		/// MaximumPostsPerFeedEnabled is on and passing 0 otherwise. The node is recounted; with no
		/// unread posts left it is removed from its folder, otherwise the feed is stored. Skipped
		/// when the phone radio is off; errors propagate to ViewFeed after the finally hides the
		/// status line.
		/// </summary>
		private void FeedRefresh(ngTreeNode node, ref ngFeed feed)
		{
			bool phoneRadioOff = false;
			try
			{
				phoneRadioOff = (Microsoft.WindowsMobile.Status.SystemState.PhoneRadioPresent && Microsoft.WindowsMobile.Status.SystemState.PhoneRadioOff);
			}
			catch {}

			if(phoneRadioOff == true) { return; }

			string feedStorage = settings.GetSetting("FeedStorage",Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));
			
			try
			{
				Cursor.Current = Cursors.WaitCursor;
                node.Fetched = ngTreeNode.FetchedState.FETCHING;
				RefreshTreeNode(node);
				
				txtStatusBar.Visible = true;
				RefreshTreeView(Globals.MessageState.NoContent);
				UpdateStatusBarText("Refreshing " + feed.Title, true);

                bool maxedPostCount = false;
                if(settings.GetSetting("MaximumPostsPerFeedEnabled", "true").ToUpper() == "TRUE") { maxedPostCount = true; }
                
				Timer timer = new Timer(new TimerCallback(Globals.WebServiceTimeoutHandler), sync.feedWebService, sync.feedWebService.Timeout + 30000, Timeout.Infinite);
				
				feed.LastSyncAttemptDate = System.DateTime.Now;
                bool scrubHtml = false;
				if(settings.GetSetting("ScrubHtml", "true").ToUpper() == "TRUE") { scrubHtml = true; }

                XmlElement docElement = null;
                if(maxedPostCount)
                {
                    docElement = sync.GetNews(feed.Id, true, feed.SyncToken, false, 50, false, scrubHtml);
                }
                else
                {
                    docElement = sync.GetNews(feed.Id, true, feed.SyncToken, false, 0, false, scrubHtml);
                }

                feed.ThrottlePostList = maxedPostCount;

                bool sortPostsDescending = false;
                if(settings.GetSetting("SortPostsDescendingDate", "true").ToUpper() == "TRUE") { sortPostsDescending = true; }

				feed.Parse(docElement, 0, sortPostsDescending);

                timer.Dispose();

                if(feed.HasMedia == true) { node.Fetched = ngTreeNode.FetchedState.MEDIA_FETCHED; }
                else { node.Fetched = ngTreeNode.FetchedState.FETCHED; }

				int unreadCount = 0;
				int totalCount = 0;
				GetPostCounts(feed, out unreadCount, out totalCount);

				node.UnreadCount = unreadCount;
				node.TotalCount = totalCount;
                RefreshTreeNode(node);
                UpdateFolderReadCount(node);

				if(node.UnreadCount == 0)
				{
					node.Parent.Nodes.Remove(node);
				}
				else
				{
					StoreManager storeManager	= new StoreManager(null, ref feed, feed.Id, feedStorage);
				    storeManager.Store(false, false);
				}

				// Saves the tree so the new counts survive a restart.
				PersistFoldersAndFeeds();
			}
			catch(System.Exception ex)
			{
				throw ex;
			}
			finally
			{
				txtStatusBar.Visible = false;
				pbarSync.Visible = false;
				RefreshTreeView(Globals.MessageState.NoContent);
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Deletes the cached file and fetches all posts again with an empty token. On failure the
		/// node is marked FETCH_FAILED, which the next DoSync merge turns back into a queued full
		/// fetch, and the user is told here.
		/// </summary>
		private void ForceFeedRefresh(ngTreeNode node)
		{
			bool phoneRadioOff = false;
			try
			{
				phoneRadioOff = (Microsoft.WindowsMobile.Status.SystemState.PhoneRadioPresent && Microsoft.WindowsMobile.Status.SystemState.PhoneRadioOff);
			}
			catch {}

			if(phoneRadioOff == true) { return; }

			string feedStorage = settings.GetSetting("FeedStorage",Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));

            try
            {
                Cursor.Current = Cursors.WaitCursor;
                node.Fetched = ngTreeNode.FetchedState.FETCHING;
                try
                {
                    txtStatusBar.Visible = true;
                    RefreshTreeView(Globals.MessageState.NoContent);
                    UpdateStatusBarText("Refreshing feed", true);

                    string feedFile = feedStorage + "\\" + node.Id.ToString() + ".xml";
                    try
                    {
                        if(File.Exists(feedFile)) { File.Delete(feedFile); }
                    }
                    catch (System.Exception ex)
                    {
					    Globals.LogException("FrmHome::ForceFeedRefesh", "could not delete feed file", ex.Message, ref globals.Offset);
                    }

                    ngFeed feed = new ngFeed();
                    feed.Id = node.Id;
                    feed.FolderId = node.FolderId;
                    feed.Title = node.Title;

                    bool maxedPostCount = false;
                    if(settings.GetSetting("MaximumPostsPerFeedEnabled", "true").ToUpper() == "TRUE") { maxedPostCount = true; }
                
				    Timer timer = new Timer(new TimerCallback(Globals.WebServiceTimeoutHandler), sync.feedWebService, sync.feedWebService.Timeout + 30000, Timeout.Infinite);
				
                    feed.LastSyncAttemptDate = System.DateTime.Now;
                    bool scrubHtml = false;
                    if(settings.GetSetting("ScrubHtml", "true").ToUpper() == "TRUE") { scrubHtml = true; }
                    XmlElement docElement = null;
                    if(maxedPostCount)
                    {
                        docElement = sync.GetNews(node.Id, true, string.Empty, false, 50, false, scrubHtml);
                    }
                    else
                    {
                        docElement = sync.GetNews(node.Id, true, string.Empty, false, 0, false, scrubHtml);
                    }
                    feed.ThrottlePostList = maxedPostCount;

                    bool sortPostsDescending = false;
                    if(settings.GetSetting("SortPostsDescendingDate", "true").ToUpper() == "TRUE") { sortPostsDescending = true; }
                    feed.Parse(docElement, 0, sortPostsDescending);

				    timer.Dispose();

				    if(feed.HasMedia == true) { node.Fetched = ngTreeNode.FetchedState.MEDIA_FETCHED; }
				    else { node.Fetched = ngTreeNode.FetchedState.FETCHED; }
					
                    int unreadCount = 0;
                    int totalCount = 0;
                    GetPostCounts(feed, out unreadCount, out totalCount);
 
                    node.UnreadCount = unreadCount;
                    node.TotalCount = totalCount;
                    RefreshTreeNode(node);
                    UpdateFolderReadCount(node);

                    if(node.UnreadCount == 0)
                    {
                        node.Parent.Nodes.Remove(node);
                    }
                    else
                    {
                        StoreManager storeManager = new StoreManager(null, ref feed, feed.Id, feedStorage);
                        storeManager.Store(false, false);
                    }

                    PersistFoldersAndFeeds();
                }
                catch(System.Exception ex)
                {
					node.Fetched = ngTreeNode.FetchedState.FETCH_FAILED;
					throw ex;
				}
			}
            catch(System.Exception ex)
            {
                Cursor.Current = Cursors.Default;
                string txt = "Could not fetch " + node.Title + ", please try again.";
				MessageBox.Show(txt, "Sync Failure", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                Globals.LogException("FrmHome::ForceFeedRefresh", string.Empty, ex.Message, ref globals.Offset);
			}
            finally
            {
				txtStatusBar.Visible = false;
				pbarSync.Visible = false;
				RefreshTreeView(Globals.MessageState.NoContent);
				Cursor.Current = Cursors.Default;
			}
		}

		private void RefreshTreeView(Globals.MessageState messageState)
		{
			// The splash's message loop ends before the tree is shown: the windowing layer serves
			// both threads from one connection, and the splash's loop would take the expose event
			// that expanding the tree waits for.
			CloseSplash();
			// Both are hidden first and at most one is shown again below.
			treFeeds.Visible = false;
			lblNoFeeds.Visible = false;
            
			// Label width keeps equal margins, e.g. a client 240 wide with Left 3 gives 234.
			lblNoFeeds.Width = this.ClientSize.Width - (2 * lblNoFeeds.Left);
			if(txtStatusBar.Visible == true)
			{
				treFeeds.Bounds = new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height - txtStatusBar.Height);
				txtStatusBar.Location = new Point(0, this.ClientSize.Height - txtStatusBar.Height);

				if(pbarSync.Visible == true)
				{
					// The bar takes a fifth of the width at the right of the status line, e.g. 240
					// gives a 48 px bar and 192 px of text.
					int pbarWidth = (this.ClientSize.Width/5);
					pbarSync.Width = pbarWidth;
					txtStatusBar.Width = this.ClientSize.Width - pbarWidth;

					pbarSync.Left = txtStatusBar.Width;
					pbarSync.Height = txtStatusBar.Height;
					pbarSync.Top = txtStatusBar.Top;
				}
				else
				{
					txtStatusBar.Width = this.ClientSize.Width;
				}
			}
			else
			{
				treFeeds.Bounds = new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height);
			}

			// The tree shows only when the root exists and has children; otherwise the label
			// shows, its text set by messageState, and NoChange keeps the previous text.
			if(treFeeds.Nodes != null && treFeeds.Nodes.Count > 0 && treFeeds.Nodes[0] != null && treFeeds.Nodes[0].Nodes.Count > 0)
			{
				treFeeds.Visible = true;
				// Focus and expansion happen only while the form is visible.
				if(this.Visible == true)
				{
					treFeeds.Focus();
					treFeeds.Nodes[0].Expand();
				}
			}
			else
			{	
				// if there are no feeds, show the label
                if(messageState == Globals.MessageState.NoContent)
                {
                    lblNoFeeds.Text = @"There are currently no unread posts in your feed list.";
                }
                else if(messageState == Globals.MessageState.Reset)
                {
                    lblNoFeeds.Text = @"Synchronizing subscription list...";
                }
				lblNoFeeds.Visible = true;
			}
		}

        /// <summary>
        /// Applies the server's unread list. A post that is unread locally but absent from its
        /// feed's server entry becomes read. unreadCount counts the posts that stay unread and
        /// becomes the node's UnreadCount. Feeds not named in unreadPosts are not touched.
        /// </summary>
        private void MergeServerAndLocalPostState(ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem.FeedMetadata[] unreadPosts)
        {
            if(unreadPosts.Length > 0)
            {
                foreach (ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem.FeedMetadata feedMetadata in unreadPosts)
                {
                    int feedID = System.Convert.ToInt32(feedMetadata.FeedID);
                    int unreadCount = 0;
					string feedPath = settings.GetSetting("FeedStorage",Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName)) + "\\";

					ZalbeRio.NewsGatorAPI.ngFeed feed = StoreManager.RestorePostsFromCache(feedPath, feedID);
                    if(feed != null)
                    {
                        foreach (ngFeedItem feedItem in feed.FeedItems)
                        {
                            if(feedItem.Read == false)
                            {
                                bool unreadOnServer = false;
                                // Linear scan of the server's list for each unread post; e.g.
                                // local unread a, b and c with server a and c: b becomes read and
                                // the count is 2.
                                foreach (ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem.PostMetadata postMetadata in feedMetadata.PostMetadata)
                                {
                                    if(postMetadata.PostID == feedItem.Id)
                                    {
                                        unreadOnServer = true;
                                        break;	
                                    }
                                }

                                if(unreadOnServer == false)
                                {
                                    feedItem.Read = true;
                                }
                                else
                                {
                                    unreadCount++;
                                }
                            }
                        }

                        // store the newly updated feed
                        if(unreadCount > 0)
						{
							StoreManager store	= new StoreManager(null, ref feed, feed.Id, feedPath);
							store.Store(false, false);
						}

						ngTreeNode treeNode = null;
						// -1 matches the feed in any folder.
						FeedExistsInTree(feed.Id, -1, treFeeds.Nodes, ref treeNode);
						if(treeNode != null) 
						{ 
							treeNode.UnreadCount = unreadCount; 
							treeNode.TotalCount = feed.FeedItems.Count;
							RefreshTreeNode(treeNode);
							UpdateFolderReadCount(treeNode);
						}
                    }
                }
            }
        }

        /// <summary>
        /// Walks every node depth first, folders included. Items run from the last down so Remove
        /// never skips one. A post older than expireDays is marked read and queued for the server;
        /// every read post, old or not, is then removed from the cache. E.g. with expireDays 60 a
        /// 61-day-old unread post is queued as read and dropped.
        /// </summary>
        private void CleanFeeds(TreeNodeCollection nodes, int expireDays)
        {
            // open the cached feed
            string feedStorage	= settings.GetSetting("FeedStorage",Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));
            foreach (ngTreeNode node in nodes)
            {
                ngFeed feed = null;
                globals.GetFeedFromCache(node.Id, ref feed);

                if(feed == null)
                {
                    feed = StoreManager.RestorePostsFromCache(feedStorage, node.Id);
                }

                if(feed != null)
                {
                    // execute cleanup
                    bool removed = false;
                    for(int i = (feed.FeedItems.Count-1); i >= 0; i--)
                    {
                        ngFeedItem feedItem = (ngFeedItem)feed.FeedItems[i];
                        System.TimeSpan ts = (System.DateTime.Now - feedItem.PubDate);
                        if(ts.TotalDays > expireDays) { feedItem.Read = true;
							globals.AddToUpdatedPosts(feed.Id.ToString(), feedItem); }

						if(feedItem.Read == true)
						{
							removed = true;
							feed.FeedItems.Remove(feed.FeedItems[i]);
						}
                    }

					if(removed == true) 
					{
						// Recounts the node and marks it FETCHED before the trimmed feed is
						// stored; nothing is stored when no post was removed.
						UpdateFeedInTree(feed);
							
                        StoreManager store = new StoreManager(null, ref feed, feed.Id, feedStorage);
						store.Store(false, false);
					}
                }
                
                CleanFeeds(node.Nodes, expireDays);
            }
        }

		/// <summary>
		/// Depth-first search by Id over folders and feeds alike; treeNode is left as passed when
		/// nothing matches.
		/// </summary>
		private void FindTreeNode(int feedId, TreeNodeCollection nodes, ref ngTreeNode treeNode)
		{
			foreach (ngTreeNode tn in nodes)
			{
				bool found = false;
				if(tn.Id == feedId)
				{
					treeNode = tn;
					found = true;
					break;
				}

				if(found == true) { break; } // break out of this recursion loop too
				
                FindTreeNode(feedId, tn.Nodes, ref treeNode);
			}
		}

		private void FindFeed(string postId, TreeNodeCollection nodes, ref ngTreeNode treeNode, ref ngFeed feed, ref ngFeedItem feedItem)
		{
			foreach (ngTreeNode tn in nodes)
			{
				ngFeed ngFeed = null;
				globals.GetFeedFromCache(tn.Id, ref ngFeed);
				if(ngFeed == null)
				{
					string feedStorage = settings.GetSetting("FeedStorage", Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName)) + "\\";
					ngFeed = StoreManager.RestorePostsFromCache(feedStorage, tn.Id);
				}
				
				bool found = false;
				foreach (ngFeedItem fItem in ngFeed.FeedItems)
				{
					if(fItem.Id == postId)
					{
						feedItem = fItem;
						
                        treeNode = tn;
						feed = ngFeed;
						found = true;
						break;
					}
				}

				if(found == true) { break; } // break out of this recursion loop too
				
                FindFeed(postId, tn.Nodes, ref treeNode, ref feed, ref feedItem);
			}
		}

		/// <summary>
		/// unreadCount receives the number of posts whose Read is false; callers store it as
		/// UnreadCount.
		/// </summary>
		private void GetPostCounts(ngFeed feed, out int unreadCount, out int totalCount)
		{
			unreadCount = 0;
			totalCount = 0;
			foreach (ngFeedItem post in feed.FeedItems)
			{
				if(post.Read == false) { unreadCount++; }
				totalCount++;
			}
		}

		/// <summary>
		/// Appends one ngLocation per service location, keeping the service's id and name; errors
		/// propagate.
		/// </summary>
		private void GetLocations(ref System.Collections.ArrayList locations)
        {
            try
            {
				Location[] locationList = sync.GetLocations();
				
				foreach (Location oLocation in locationList)
				{
					ngLocation ngl = new ngLocation();
					ngl.Id = oLocation.id;
					ngl.Name = oLocation.name;
					locations.Add(ngl);
				}
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

		/// <summary>
		/// Returns the id the service gives the new location; errors propagate.
		/// </summary>
		private int CreateLocation(string newLocation)
        {
            try
            {
				return sync.CreateLocation(newLocation);
			}
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

		/// <summary>
		/// Recursively adds every feed below tnc, read from its XML cache file, in the order
		/// SortPostsDescendingDate selects.
		/// </summary>
		private void AddFeedsToRiver(TreeNodeCollection tnc, ref ngRiver river)
		{
			string feedStorage = settings.GetSetting("FeedStorage", Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));

			foreach (ngTreeNode tn in tnc)
			{
				if(tn.Feed == true)
				{
					ngFeed feed = StoreManager.RestorePostsFromCache(feedStorage, tn.Id);
					bool sortPostsDescending = false;
					if(settings.GetSetting("SortPostsDescendingDate", "true").ToUpper() == "TRUE") { sortPostsDescending = true; }
					river.AddFeed(feed, sortPostsDescending);
				}
				else
				{
					AddFeedsToRiver(tn.Nodes, ref river);
				}
			}
		}
		#endregion PRIVATE METHODS

		#region CALLBACKS

		public void FeedStored(object[] arguments)
		{
			ngFeed feed = (ngFeed)arguments[0];
		}

        /// <summary>
        /// Advances the bar by one; FetchFeeds calls this once per feed it tries to fetch, so after
        /// a Cancel Sync the bar stops short of Maximum. Lays the bar out the first time it becomes
        /// visible.
        /// </summary>
        private void UpdateStatusBarProgress(object[] arguments)
        {
			pbarSync.Value += 1;
			if(pbarSync.Visible == false)
			{
				pbarSync.Visible = true;
				int pbarWidth = (this.ClientSize.Width/5);
				pbarSync.Width = pbarWidth;
				txtStatusBar.Width = this.ClientSize.Width - pbarWidth;

				pbarSync.Left = txtStatusBar.Width;
				pbarSync.Height = txtStatusBar.Height;
				pbarSync.Top = txtStatusBar.Top;
			}
        }

		/// <summary>
		/// Adapter for controlInvoker; the one argument is the feed title, shown without processing
		/// window messages.
		/// </summary>
		private void UpdateStatusBarText(object[] arguments)
		{
            string progressString = (string)arguments[0];
            UpdateStatusBarText(progressString, false);
		}

        /// <summary>
        /// Appends three dots and shortens the text to fit beside the progress bar: 2 px plus the
        /// bar's width is reserved, e.g. 2 + 48 = 50 px at 240 wide. The text box is laid out the
        /// first time it appears. With processWindowMessages true, DoEvents repaints before the
        /// caller's next blocking step.
        /// </summary>
        private void UpdateStatusBarText(string status, bool processWindowMessages)
        {
            status.Trim();
            status += "...";

            int space = 2;
            if(pbarSync.Visible == true)
			{
				space += pbarSync.Width;
			}

            StringBuilder displayString = AjustString(status, txtStatusBar.Font, space);
			
            txtStatusBar.Text = (displayString.ToString());
			if(txtStatusBar.Visible == false)
			{
				txtStatusBar.Visible = true;
				if(pbarSync.Visible == true)
				{
					int pbarWidth = (this.ClientSize.Width/5);
					pbarSync.Width = pbarWidth;
					txtStatusBar.Width = this.ClientSize.Width - pbarWidth;

					pbarSync.Left = txtStatusBar.Width;
					pbarSync.Height = txtStatusBar.Height;
					pbarSync.Top = txtStatusBar.Top;
				}
				else
				{
					txtStatusBar.Width = this.ClientSize.Width;
				}
			}
            if(processWindowMessages == true) { Application.DoEvents(); }
        }

		/// <summary>
		/// Adapter for FetchFeeds: the arguments are the feed and its new FetchedState.
		/// </summary>
		public void UpdateFeedInTree(object[] arguments)
		{
			ngFeed feed = (ngFeed)arguments[0];
			ZalbeRio.NewsGatorAPI.ngTreeNode.FetchedState fetchedState = (ZalbeRio.NewsGatorAPI.ngTreeNode.FetchedState)arguments[1];
			UpdateFeedInTree(feed, fetchedState, treFeeds.Nodes);
		}

        /// <summary>
        /// Entry used by FeedFetchWorker; the finally reopens autoSyncEvent even when the
        /// completion work throws, so AutoSyncWorker cannot stay blocked.
        /// </summary>
        public void FeedUpdateComplete(object[] arguments)
        {
            try
            {
                bool successful = (bool)arguments[0];
                FeedUpdateComplete(successful);
            }
            finally
            {
                autoSyncEvent.Set();
            }
        }

        /// <summary>
        /// Called through controlInvoker after a fetch pass: commits the token from DoSync, prunes
        /// fetched feeds left without unread posts and empty folders, hides the status line, saves
        /// the tree, returns the menu to Sync and restarts the auto-sync interval.
        /// </summary>
        public void FeedUpdateComplete(bool success)
        {
            if(newSyncToken.Length > 0)
            {
                sync.SyncToken = newSyncToken;
                settings.SetSetting("SyncToken", sync.SyncToken);
                settings.UpdateFile();
            }

            Prune(treFeeds.Nodes, false);

            txtStatusBar.Visible = false;
            pbarSync.Visible = false;
            RefreshTreeView(Globals.MessageState.NoContent);

            PersistFoldersAndFeeds();

            EnableSync();

            lastAutoSyncTime = System.DateTime.Now;
        }
		#endregion CALLBACKS
		#region THREAD WORKERS
        protected void WakeWorker()
        {
            while(closing == false)
            {
                System.Threading.Thread.Sleep(30000);
                wakeEvent.Set();
            }
        }

        /// <summary>
        /// Background loop: waits at the gate, sleeps 30 s, then decides. A cradle insertion with
        /// SyncOnCradle on syncs at once; while cradled, or with the fifteen-minute setting, more
        /// than 15 minutes since the last sync triggers one; hourly needs more than 60 minutes;
        /// daily needs a full day and the hour at or past SyncHour. Exceptions are swallowed so the
        /// loop keeps running until closing.
        /// </summary>
        protected void AutoSyncWorker()
        {
            bool threadRunning = true;
            while(threadRunning == true && closing == false)
            {
                try
                {
                    // A ManualResetEvent does not reset on WaitOne, so the loop passes every 30 s
                    // until a fetch worker resets the gate.
                    autoSyncEvent.WaitOne();
                    
                    System.Threading.Thread.Sleep(30000);
                    bool syncNow = false;

                    int iSyncFrequency = System.Convert.ToInt32(settings.GetSetting("SyncFrequency", "0"));
                    Globals.SyncInterval syncFrequency = (Globals.SyncInterval)System.Enum.ToObject(typeof(Globals.SyncInterval),iSyncFrequency);
                    bool cradled = false;
                    bool syncOnCradle = false;
                    if(settings.GetSetting("SyncOnCradle", "true").ToUpper() == "TRUE") { syncOnCradle = true; }
                    try
                    {
                        cradled = Microsoft.WindowsMobile.Status.SystemState.CradlePresent;
                    }
                    catch{}
                    // Only the transition counts: deviceCradled holds the previous reading, so
                    // staying cradled falls through to the interval rules.
                    if(syncOnCradle == true && cradled != false && deviceCradled != cradled)
                    {
                        syncNow = true;
                    }
                    else if(cradled == true || syncFrequency != Globals.SyncInterval.None)
                    {
                        TimeSpan timeSinceLast = System.DateTime.Now - lastAutoSyncTime;
                        

                        if(cradled == true || syncFrequency == Globals.SyncInterval.EveryFifteenMinutes)
                        {
                            if(timeSinceLast.TotalMinutes > 15) { syncNow = true; }
                        }                        
                        else if(syncFrequency == Globals.SyncInterval.EveryHour)
                        {
                            if(timeSinceLast.TotalMinutes > 60) { syncNow = true; }
                        }
                        else if(syncFrequency == Globals.SyncInterval.OnceADay)
                        {
                            int syncHour = System.Convert.ToInt32(settings.GetSetting("SyncHour", "0"));
                            // E.g. daily with SyncHour 7: 26 hours since the last sync floors to 1
                            // day, so a sync starts once the clock reaches 07:00; 20 hours floors
                            // to 0 and waits.
                            if(Math.Floor(timeSinceLast.TotalDays) > 0) // more than a day since the last synch
                            {
                                if(System.DateTime.Now.Hour >= syncHour) { syncNow = true; } // and the current time is "after" the appointed time
                            }
                        }
                    }

                    deviceCradled = cradled;

                    // closing is checked again after the sleep, so no sync starts during shutdown.
                    if(syncNow == true && closing == false)
                    {
                        lastAutoSyncTime = System.DateTime.Now;
                        // DoSync runs silent, so failures raise no message box; when it starts a
                        // fetch, FeedFetchWorker closes the gate.
                        controlInvoker.Invoke(new ZalbeRio.GoPPC.Utils.MethodCallInvoker(DoSync), new object[] { false, true });
                    }
                    else
                    {
                        // No sync this pass: the gate is opened for the next one.
                        autoSyncEvent.Set();
                    }					
                }
                catch (System.Exception ){}
            }
        }

		/// <summary>
		/// Thread body for one fetch pass over feedsToFetch: closes the gate, fetches, and always
		/// passes the outcome to FeedUpdateComplete through controlInvoker, even after an
		/// exception.
		/// </summary>
		protected void FeedFetchWorker()
		{
			bool successful = false;
			try
			{
				autoSyncEvent.Reset();
				FetchFeeds(feedsToFetch);
				successful = true;
			}
			catch (System.Exception ex)
			{
				Globals.LogException("FrmHome::FeedFetchWorker", "could not fetch feed", ex.Message, ref globals.Offset);
			}
			finally
			{
				// successful is false only when FetchFeeds itself threw; per-feed failures are
				// caught inside it.
				controlInvoker.Invoke(new ZalbeRio.GoPPC.Utils.MethodCallInvoker(FeedUpdateComplete), new object[] { successful });
			}
		}

		/// <summary>
		/// For each queued feed until closing: loads its cached copy, fills a missing id, folder or
		/// title from the queue entry, fetches new posts, parses, stores to disk and reports the
		/// resulting state to the tree through controlInvoker. A failing feed is logged and marked
		/// FETCH_FAILED without stopping the loop.
		/// </summary>
		private void FetchFeeds(ArrayList feedNodes)
		{
			// open the cached feed
			string feedStorage	= settings.GetSetting("FeedStorage",Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));

			// This is the shared feedsToFetch list, which DoSync and DoFolderSync clear and refill
			// before starting their worker.
			foreach (ngTreeNode node in feedNodes)
			{
				if(closing == false)
				{
					ngFeed feed = StoreManager.RestorePostsFromCache(feedStorage, node.Id);

					// sometimes the cached feed doesn't have all the data it needs yet
					if(feed.Id <= 0) { feed.Id = node.Id; }
					if(feed.FolderId <= 0) { feed.FolderId = node.FolderId; }
					if(feed.Title.Length == 0) { feed.Title = node.Title; }

                    ngTreeNode.FetchedState fetchedState = ngTreeNode.FetchedState.FETCH_FAILED;

                    // After Cancel Sync clears okayToFetch, each remaining feed is reported in
                    // FETCH_FAILED without a network call. The loop still runs to the end, and the
                    // progress bar does not advance for those feeds.
                    if(okayToFetch == true)
                    {
				        Timer timer = null;
				        try
				        {
					        fetchedState = ngTreeNode.FetchedState.FETCHING;
					        controlInvoker.Invoke(new ZalbeRio.GoPPC.Utils.MethodCallInvoker(UpdateStatusBarText), new object[] { node.Title });
					        controlInvoker.Invoke(new ZalbeRio.GoPPC.Utils.MethodCallInvoker(UpdateStatusBarProgress), new object[] {  });
					    
                            bool maxedPostCount = false;
                            if(settings.GetSetting("MaximumPostsPerFeedEnabled", "true").ToUpper() == "TRUE") { maxedPostCount = true; }
                        
					        timer = new Timer(new TimerCallback(Globals.WebServiceTimeoutHandler), sync.feedWebService, sync.feedWebService.Timeout + 30000, Timeout.Infinite);
                            
				            feed.LastSyncAttemptDate = System.DateTime.Now;

					        // Unread count before the fetch, passed to Parse together with the new
					        // posts.
					        int unreadPostCount = Globals.GetUnreadPostCount(feed);

				            bool scrubHtml = false;
				            if(settings.GetSetting("ScrubHtml", "true").ToUpper() == "TRUE") { scrubHtml = true; }

					        XmlElement docElement = null;
					        // DoFullFetch only matters with the cap on: a capped full fetch sends
					        // an empty token and 50, a capped incremental one the cached token and
					        // 50, an uncapped one the cached token and 0.
					        if(maxedPostCount == true)
					        {
                                if(node.DoFullFetch == true)
                                {
                                    docElement = sync.GetNews(node.Id, true, string.Empty, false, 50, false, scrubHtml);
                                }
                                else
                                {
						            docElement = sync.GetNews(node.Id, true, feed.SyncToken, false, 50, false, scrubHtml);
                                }
					        }
					        else
					        {
						        docElement = sync.GetNews(node.Id, true, feed.SyncToken, false, 0, false, scrubHtml);
                            }
					        feed.ThrottlePostList = maxedPostCount;

                            bool sortPostsDescending = false;
                            if(settings.GetSetting("SortPostsDescendingDate", "true").ToUpper() == "TRUE") { sortPostsDescending = true; }

					        feed.Parse(docElement, unreadPostCount,sortPostsDescending);

					        if(feed.HasMedia == true) { fetchedState = ngTreeNode.FetchedState.MEDIA_FETCHED; }
					        else { fetchedState = ngTreeNode.FetchedState.FETCHED; }
							
							// Stored before the tree is told about the new state.
							feed.Store(feedStorage, false);
						}
						catch(System.Exception ex)
						{
							fetchedState = ngTreeNode.FetchedState.FETCH_FAILED;				
							Globals.LogException("FrmHome::FetchFeeds", "could not fetch feed", ex.Message, ref globals.Offset);
						}
						finally
						{
							timer.Dispose();
						}
					}
                    else
                    {
                        fetchedState = ngTreeNode.FetchedState.FETCH_FAILED;				
                    }
					
					// Reported for every feed reached, failed or skipped ones included, so each
					// queued node leaves the FETCHING icon.
					controlInvoker.Invoke(new ZalbeRio.GoPPC.Utils.MethodCallInvoker(UpdateFeedInTree), new object[] { feed, fetchedState });
                }
			}
		}
		#endregion

		#region MENU POPUP
		/// <summary>
		/// The context menu's Newspaper View is on only for folders, whose feeds it gathers.
		/// </summary>
		private void cmuRiver_Popup(object sender, System.EventArgs e)
		{
			try
			{
				ZalbeRio.NewsGatorAPI.ngTreeNode node = (ZalbeRio.NewsGatorAPI.ngTreeNode)treFeeds.SelectedNode;
                if(node != null && node.Feed == false)
                {
					mnuFlowRiver.Enabled = true;
				}
				else
				{
					mnuFlowRiver.Enabled = false;
				}
			}
			catch(System.Exception ex)
			{
				mnuFlowRiver.Enabled = false;
				Globals.LogException("FrmHome::cmuRiver_Popup", string.Empty, ex.Message, ref globals.Offset);
			}
		}
		#endregion

		#region MEDIA EVENT HANDLERS
		//****************************************************
		//	Section Name	:	MEDIA EVENT HANDLERS
		//	Section Purpose	:	These handlers are used when downloading media.
		//****************************************************

		private string CreateByteString(long bytes)
		{
			// Formats a byte count. Above 1,024,000,000 it shifts to KB (>>10) and puts a point
			// before the last six digits, e.g. 2,000,000,000 gives 1953125 and 1.95 GB; above
			// 1,024,000 the point goes before the last three, e.g. 5,000,000 gives 4882 and 4.88
			// MB; above 1024 it gives whole KB, e.g. 3000 gives 2 KB; smaller counts come back as
			// a bare number.
			string returnValue = string.Empty;

			if(bytes > 1024000000)
			{
				long size = bytes >> 10;
				string byteString = size.ToString();
				returnValue = byteString.Substring(0, byteString.Length - 6) + "." + byteString.Substring(byteString.Length - 6, 2) + " GB";
			}
			else if(bytes > 1024000)
			{
				long size = bytes >> 10;
				string byteString = size.ToString();
				returnValue = byteString.Substring(0, byteString.Length - 3) + "." + byteString.Substring(byteString.Length - 3, 2) + " MB";
			}
			else if(bytes > 1024)
			{
				returnValue = (bytes >> 10).ToString() + " KB";
			}
			else
			{
				returnValue = bytes.ToString();
			}

			return returnValue;
		}

		/// <summary>
		/// Called when a media download has started for the enclosure of a podcast feed post.
		/// </summary>
		/// <param name="args"></param>
		public void DownloadStart(MediaArgs args)
		{
			string feedStorage = settings.GetSetting("FeedStorage",Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));
			string xmlFileName	= feedStorage + "\\" + args.FeedID.ToString() + ".xml";
			NewsGatorAPI.ngFeed feed = null;

			try
			{
				// post is in the feed currently being viewed, update the local list
				if(frmFeedItems != null && args.FeedID == frmFeedItems.feed.Id) 
				{
					// When the open view shows this feed, its in-memory feed and list item are
					// updated and the list repainted; otherwise the feed is read from its XML
					// file. Either way the post's media state and size are set and stored through
					// StoreManager.
					feed = frmFeedItems.feed;

					lock(frmFeedItems.FeedList)
					{
						ZalbeRio.GoPPC.Controls.TaskListItem t = frmFeedItems.FeedList.GetTaskListItem(args.Id);
						if(t != null)
						{
							t.MediaState = NewsGatorAPI.ngMediaFetch.MediaState.IN_PROCESS;
							t.Title = frmFeedItems.FeedList.AdjustString(t.State, t.Title, feed.FeedItems.Count);
						}
					}

					// BeginInvoke queues the repaint on the form's thread and returns without
					// waiting.
					BeginInvoke(new System.EventHandler(frmFeedItems.InvalidateList));
				}
				// post is not in the currently viewed feed (or no feed is currently being viewed), update the feed in cache
				else
				{
					feed = StoreManager.RestorePostsFromCache(xmlFileName);
				}

				if(feed != null)
				{
					lock(feed.FeedItems)
					{
						ngFeedItem ngItem = (ngFeedItem)feed.FeedItems[args.Id];
						ngItem.Media.State = NewsGatorAPI.ngMediaFetch.MediaState.IN_PROCESS;
						ngItem.Media.Length = args.FileSize;
					}

					StoreManager sm = new StoreManager(feed, xmlFileName);
					sm.Store(false, true);
				}
			}
			catch(System.Exception ex) { Globals.LogException("FrmHome::DownloadStart", string.Empty, ex.Message, ref globals.Offset); }
		}

		/// <summary>
		/// Called while a media download is underway for the enclosure of a podcast feed post.
		/// </summary>
		/// <param name="args"></param>
		public void DownloadUpdate(MediaArgs args)
		{
			// Only the open view shows progress; nothing is stored here.
			long bytesDownloaded = args.BytesDownloaded;
			string feedStorage = settings.GetSetting("FeedStorage",Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));
			string xmlFileName	= feedStorage + "\\" + args.FeedID.ToString() + ".xml";

			try
			{
				// post is in the feed currently being viewed, update the local list
				if(frmFeedItems != null && args.FeedID == frmFeedItems.feed.Id) 
				{
					lock(frmFeedItems.FeedList)
					{
						ZalbeRio.GoPPC.Controls.TaskListItem t = frmFeedItems.FeedList.GetTaskListItem(args.Id);
						if(t != null)
						{
							// Clamped so a file larger than announced shows at most 100; e.g.
							// 750,000 of 1,000,000 bytes gives 75 and 732 KB/ followed by the
							// announced size.
							if(bytesDownloaded > args.FileSize) { bytesDownloaded = args.FileSize;}
							double percentage = Math.Floor(100.0 * bytesDownloaded / args.FileSize);

							t.Progress = Convert.ToInt32(percentage);
							t.ByteProgress = CreateByteString(bytesDownloaded) + "/" + args.FileSizeString;
						}
					}

					BeginInvoke(new System.EventHandler(frmFeedItems.InvalidateList));
				}
			}
			catch(System.Exception ex) { Globals.LogException("FrmHome::DownloadStart", string.Empty, ex.Message, ref globals.Offset); }
		}

		/// <summary>
		/// Called when a media download has failed for the enclosure of a podcast feed post.
		/// </summary>
		/// <param name="args"></param>
		public void DownloadFail(MediaArgs args)
		{
			// Same split as DownloadStart: the open view's item and in-memory feed, or the cached
			// file, gets the FAILED state, which is then stored.
			string feedStorage = settings.GetSetting("FeedStorage",Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));
			string xmlFileName	= feedStorage + "\\" + args.FeedID.ToString() + ".xml";
			NewsGatorAPI.ngFeed feed = null;

			try
			{
				// post is in the feed currently being viewed, update the local list
				if(frmFeedItems != null && args.FeedID == frmFeedItems.feed.Id) 
				{
					feed = frmFeedItems.feed;

					lock(frmFeedItems.FeedList)
					{
						ZalbeRio.GoPPC.Controls.TaskListItem t = frmFeedItems.FeedList.GetTaskListItem(args.Id);
						if(t != null)
						{
							t.MediaState = NewsGatorAPI.ngMediaFetch.MediaState.FAILED;
						}
					}

					BeginInvoke(new System.EventHandler(frmFeedItems.InvalidateList));
				}
				// post is not in the currently viewed feed (or no feed is currently being viewed), update the feed in cache
				else
				{
					feed = StoreManager.RestorePostsFromCache(xmlFileName);
				}

				if(feed != null)
				{
					lock(feed.FeedItems)
					{
						ngFeedItem ngItem = (ngFeedItem)feed.FeedItems[args.Id];
						ngItem.Media.State = NewsGatorAPI.ngMediaFetch.MediaState.FAILED;
					}

					StoreManager sm = new StoreManager(feed, xmlFileName);
					sm.Store(false, true);
				}
			}
			catch(System.Exception ex) { Globals.LogException("FrmHome::DownloadFail", string.Empty, ex.Message, ref globals.Offset); }
		}

		/// <summary>
		/// Called when there is not enough room on the device to complete the media download 
		/// for the enclosure of a podcast feed post.
		/// </summary>
		/// <param name="args"></param>
		public void DownloadSizeException(MediaArgs args)
		{
			// Only an open feed view can show the insufficient-storage message; without one the
			// event is dropped.
			if(frmFeedItems != null)
			{
				try
				{
					frmFeedItems.ShowMediaInsufficientStorageMessage();
				}
				catch(System.Exception ex) { Globals.LogException("FrmHome::DownloadSizeException", string.Empty, ex.Message, ref globals.Offset); }
			}
		}

		/// <summary>
		/// Called when a media download has stopped prematurely for the enclosure of a podcast feed post.
		/// </summary>
		/// <param name="args"></param>
		public void DownloadStop(MediaArgs args)
		{
			
			// Same path as DownloadFail with the STOPPED state.
			string feedStorage = settings.GetSetting("FeedStorage",Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));
			string xmlFileName	= feedStorage + "\\" + args.FeedID.ToString() + ".xml";
			NewsGatorAPI.ngFeed feed = null;

			try
			{
				// post is in the feed currently being viewed, update the local list
				if(frmFeedItems != null && args.FeedID == frmFeedItems.feed.Id) 
				{
					feed = frmFeedItems.feed;

					lock(frmFeedItems.FeedList)
					{
						ZalbeRio.GoPPC.Controls.TaskListItem t = frmFeedItems.FeedList.GetTaskListItem(args.Id);
						if(t != null)
						{
							t.MediaState = NewsGatorAPI.ngMediaFetch.MediaState.STOPPED;
						}
					}

					BeginInvoke(new System.EventHandler(frmFeedItems.InvalidateList));
				}
				// post is not in the currently viewed feed (or no feed is currently being viewed), update the feed in cache
				else
				{
					feed = StoreManager.RestorePostsFromCache(xmlFileName);
				}

				if(feed != null)
				{
					lock(feed.FeedItems)
					{
						ngFeedItem ngItem = (ngFeedItem)feed.FeedItems[args.Id];
						ngItem.Media.State = NewsGatorAPI.ngMediaFetch.MediaState.STOPPED;
					}

					StoreManager sm = new StoreManager(feed, xmlFileName);
					sm.Store(false, true);
				}
			}
			catch(System.Exception ex) { Globals.LogException("FrmHome::DownloadStop", string.Empty, ex.Message, ref globals.Offset); }
		}

		/// <summary>
		/// Called when a media download has completed successfully for the enclosure of a
		/// podcast feed post.
		/// </summary>
		/// <param name="args"></param>
		public void DownloadComplete(MediaArgs args)
		{
			string feedStorage = settings.GetSetting("FeedStorage",Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));
			string xmlFileName	= feedStorage + "\\" + args.FeedID.ToString() + ".xml";
			NewsGatorAPI.ngFeed feed = null;

			try
			{	
				// post is in the feed currently being viewed, update the local list
				if(frmFeedItems != null && args.FeedID == frmFeedItems.feed.Id)
				{
					bool displayReadPosts = false;
					// With ShowReadPosts off the finished post, now read, is removed from the open
					// list instead of the list being repainted.
					if(settings.GetSetting("ShowReadPosts", "true").ToUpper() == "TRUE") { displayReadPosts = true; }

					feed = frmFeedItems.feed;

					lock(frmFeedItems.FeedList)
					{
						ZalbeRio.GoPPC.Controls.TaskListItem t = frmFeedItems.FeedList.GetTaskListItem(args.Id);
						if(t != null)
						{
							t.MediaState = NewsGatorAPI.ngMediaFetch.MediaState.COMPLETE;
							t.Progress = 100;
							t.ByteProgress = CreateByteString(args.FileSize) + "/" + args.FileSizeString;
							if(displayReadPosts == false)
							{
								frmFeedItems.BeginInvoke(new ZalbeRio.GoPPC.Utils.MethodCallInvoker(frmFeedItems.RemoveListItem), new object[] {t});
							}
						}
					}

					if(displayReadPosts == true)
					{
						BeginInvoke(new System.EventHandler(frmFeedItems.InvalidateList));
					}
				}
				// post is not in the currently viewed feed (or no feed is currently being viewed), update the feed in cache
				else
				{
					feed = StoreManager.RestorePostsFromCache(xmlFileName);
				}
				
				if(feed != null)
				{
					lock(feed.FeedItems)
					{
						ngFeedItem ngItem = (ngFeedItem)feed.FeedItems[args.Id];
						ngItem.Media.State = NewsGatorAPI.ngMediaFetch.MediaState.COMPLETE;
						ngItem.Media.Length = args.FileSize;
						// Completion marks the post read and queues that state for the server;
						// after storing, globals.RemoveMedia is called with the post id.
						ngItem.Read = true;
						globals.AddToUpdatedPosts(feed.Id.ToString(), ngItem);
					}

					StoreManager sm = new StoreManager(feed, xmlFileName);
					sm.Store(false, true);
					
					globals.RemoveMedia(args.Id);
				}
			}
			catch(System.Exception ex) { Globals.LogException("FrmHome::DownloadComplete", string.Empty, ex.Message, ref globals.Offset); }
		}
		#endregion
    }
}

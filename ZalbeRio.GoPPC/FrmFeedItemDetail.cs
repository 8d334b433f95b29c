/*
 * Shows one feed post as generated HTML in an embedded browser and lets the user step through the
 * post collection handed over by a list form, clip the post, open the full post externally or play
 * its media. The constructor finds the home form through the parent, reads settings, wires the
 * browser and registers a key filter whose Navigate event, like the menu items, goes through
 * DoNavigation; that method moves feedItemIndex and redraws through ShowCurrentPost. Every post
 * shown is marked read and queued in the home form's updated-posts list. Closing takes two passes:
 * the first request is cancelled and handed to a worker thread, which removes the key filter and
 * marshals CloseForm back to the UI thread. On that second pass the parent is refreshed and shown
 * again.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;


using ZalbeRio.NewsGatorAPI;
using OpenNETCF.Windows.Forms;
using ZalbeRio.GoPPC.Controls;
using ZalbeRio.GoPPC.Utils;

namespace ZalbeRio.GoPPC
{	
	/// <summary>
	/// Summary description for FrmFeedItemDetail
	/// </summary>
	public class FrmFeedItemDetail : System.Windows.Forms.Form
	{
        /// <summary>
        /// Renders the post HTML; it is sized to the client area here in the constructor and again
        /// in SizeForm.
        /// </summary>
        private OpenNETCF.Windows.Forms.WebBrowser browser = new OpenNETCF.Windows.Forms.WebBrowser();
        /// <summary>
        /// Its Navigate event drives next/previous from keys; it is registered in the constructor
        /// and removed only in Closer, just before the final close.
        /// </summary>
        public KeyFilter keyFilter = new KeyFilter();

        /// <summary>
        /// True only when the device has a phone radio and it is off; then images are stripped from
        /// the post HTML and tapped links are ignored. It stays false if the state query throws.
        /// </summary>
        private bool flightMode;
        /// <summary>
        /// While false, Closing cancels the request and defers it through CloseEx; CloseForm sets
        /// it true right before the real close.
        /// </summary>
        private bool okayToClose;
        private String postLink = String.Empty;
        /// <summary>
        /// Shown in bold ahead of the author; an empty title leaves out both. Forward navigation
        /// replaces it when it moves on to the next feed.
        /// </summary>
        private String feedTitle = String.Empty;
        /// <summary>
        /// Orientation the browser was last sized for; Resize calls SizeForm only when the screen
        /// comparison yields a different value.
        /// </summary>
        private Globals.ScreenOrientation currentOrientation;

        /// <summary>
        /// Source of MySettings and MyGlobals for every setting read, update queue and log call in
        /// this form.
        /// </summary>
        private FrmHome frmHome;
        /// <summary>
        /// Hidden once the first post has loaded, then refreshed and shown again when the form
        /// finally closes.
        /// </summary>
        private System.Windows.Forms.Form parentForm;
        private ngItemCollection feedItems;
        /// <summary>
        /// Position of the post on screen; every menu handler indexes feedItems with it, so it has
        /// to stay within 0..Count-1.
        /// </summary>
        private int feedItemIndex;

        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem mnuNext;
        private System.Windows.Forms.MenuItem mnuMenu;
        private System.Windows.Forms.MenuItem mnuNextPost;
        private System.Windows.Forms.MenuItem mnuPreviousPost;
        private System.Windows.Forms.MenuItem mnuClipPost;
        private System.Windows.Forms.MenuItem mnuMedia;
        private System.Windows.Forms.MenuItem mnuViewFullPost;

        #region FrmFeedItemDetail Constructors
        /// <summary>
        /// Only the four parent types below supply frmHome, and frmHome is read a few lines further
        /// down for the browser setting.
        /// </summary>
        public FrmFeedItemDetail(System.Windows.Forms.Form parentForm, ngItemCollection feedItems, int feedItemIndex, String feedTitle)
        {
            // Runs first so that ClientSize already holds its designer value when the browser is
            // sized to it below.
            InitializeComponent();

            // Set the parent form and Global object
            this.parentForm = parentForm;
            if (parentForm is FrmFeedItems)
            {
                frmHome = ((FrmFeedItems)parentForm).parentForm;
            }
            else if (parentForm is FrmSearch)
            {
                frmHome = ((FrmSearch)parentForm).parentForm;
            }
            else if (parentForm is FrmTopPosts)
            {
                frmHome = ((FrmTopPosts)parentForm).parentForm;
            }
            else if (parentForm is FrmRiver)
            {
                frmHome = ((FrmRiver)parentForm).parentForm;
            }

            // Set current index of feed item to first incoming
            this.feedItems = feedItems;
            this.feedItemIndex = feedItemIndex;
            this.feedTitle = feedTitle;

            flightMode = false;
            try
            {
                // The status query can throw on devices without that API; the empty catch leaves
                // flightMode false, so images are then still shown.
                flightMode = (Microsoft.WindowsMobile.Status.SystemState.PhoneRadioPresent && Microsoft.WindowsMobile.Status.SystemState.PhoneRadioOff);
            }
            catch (Exception) { };

            bool useDefaultBrowser = false;
            // The setting defaults to "true". ToUpper makes the test case-insensitive, so "true"
            // or "True" selects the external browser and any other text keeps links inside the
            // embedded browser.
            if (frmHome.MySettings.GetSetting("UseDefaultBrowser", "true").ToUpper() == "TRUE")
            {
                useDefaultBrowser = true;
            };

            // 
            // browser
            // 
            this.browser.Location = new System.Drawing.Point(0, 0);
            this.browser.Size = new System.Drawing.Size(this.ClientSize.Width, this.ClientSize.Height);
            this.browser.DocumentCompleted += new OpenNETCF.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.browser_DocumentCompleted);
            this.browser.Navigating += new OpenNETCF.Windows.Forms.WebBrowserNavigatingEventHandler(this.browser_Navigating);
            this.browser.Navigated += new OpenNETCF.Windows.Forms.WebBrowserNavigatedEventHandler(this.browser_Navigated);
            this.browser.HotSpot += new OpenNETCF.Windows.Forms.WebBrowserHotSpotEventHandler(this.browser_HotSpot);
            // With the external browser selected, embedded navigation is off, so tapped links
            // arrive as HotSpot events for ViewFullPost, and ShowCurrentPost skips its squeeze
            // rewriting.
            this.browser.AllowNavigation = (!useDefaultBrowser);

            // Add message filters
            this.Controls.Add(this.browser);
            // Key messages now reach keyFilter; Closer unregisters it again before the form
            // closes.
            ApplicationEx.AddMessageFilter(this.keyFilter);
            this.keyFilter.Navigate += new KeyFilter.NavigateEvent(keyFilter_Navigate);
        }

        /// <summary>
        /// Both directions go through DoNavigation. A failure is logged as "next" or "previous" and
        /// is not rethrown into the filter.
        /// </summary>
        private void keyFilter_Navigate(bool next)
        {
            if (next)
            {
                try
                {
                    DoNavigation(true);
                }
                catch (Exception oe)
                {
                    Globals.LogException("FrmFeedItemDetail::keyFilter_Navigate", "next", oe.Message, ref frmHome.MyGlobals.Offset);
                }
            }
            else
            {
                try
                {
                    DoNavigation(false);
                }
                catch (Exception oe)
                {
                    Globals.LogException("FrmFeedItemDetail::keyFilter_Navigate", "previous", oe.Message, ref frmHome.MyGlobals.Offset);
                }
            }
        }
        #endregion //FrmFeedItemDetail

        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Base disposal only; the key filter is detached in Closer, not here.
            base.Dispose( disposing );
        }
        #endregion //Dispose

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.mnuNext = new System.Windows.Forms.MenuItem();
            this.mnuMenu = new System.Windows.Forms.MenuItem();
            this.mnuNextPost = new System.Windows.Forms.MenuItem();
            this.mnuPreviousPost = new System.Windows.Forms.MenuItem();
            this.mnuViewFullPost = new System.Windows.Forms.MenuItem();
            this.mnuClipPost = new System.Windows.Forms.MenuItem();
            this.mnuMedia = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.mnuNext);
            this.mainMenu.MenuItems.Add(this.mnuMenu);
            // 
            // mnuNext
            // 
            this.mnuNext.Text = "Next";
            this.mnuNext.Click += new System.EventHandler(this.mnuNextPost_Click);
            // 
            // mnuMenu
            // 
            this.mnuMenu.MenuItems.Add(this.mnuNextPost);
            this.mnuMenu.MenuItems.Add(this.mnuPreviousPost);
            this.mnuMenu.MenuItems.Add(this.mnuViewFullPost);
            this.mnuMenu.MenuItems.Add(this.mnuClipPost);
            this.mnuMenu.MenuItems.Add(this.mnuMedia);
            this.mnuMenu.Text = "Menu";
            this.mnuMenu.Popup += new System.EventHandler(this.mnuMenu_Popup);
            // 
            // mnuNextPost
            // 
            this.mnuNextPost.Text = "Next";
            this.mnuNextPost.Click += new System.EventHandler(this.mnuNextPost_Click);
            // 
            // mnuPreviousPost
            // 
            this.mnuPreviousPost.Text = "Previous";
            this.mnuPreviousPost.Click += new System.EventHandler(this.mnuPreviousPost_Click);
            // 
            // mnuViewFullPost
            // 
            this.mnuViewFullPost.Text = "View Full Post";
            this.mnuViewFullPost.Click += new System.EventHandler(this.mnuViewFullPost_Click);
            // 
            // mnuClipPost
            // 
            this.mnuClipPost.Text = "Clip Post";
            this.mnuClipPost.Click += new System.EventHandler(this.mnuClipPost_Click);
            // 
            // mnuMedia
            // 
            this.mnuMedia.Text = "Play";
            this.mnuMedia.Click += new System.EventHandler(this.mnuMedia_Click);
            // 
            // FrmFeedItemDetail
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Name = "FrmFeedItemDetail";
            this.Text = "NewsGator Go!";
            this.Resize += new System.EventHandler(this.FrmFeedItemDetail_Resize);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmFeedItemDetail_Closing);
            this.GotFocus += new System.EventHandler(this.FrmFeedItemDetail_GotFocus);
            this.Load += new System.EventHandler(this.FrmFeedItemDetail_Load);
            this.ResumeLayout(false);
        }
        #endregion Windows Form Designer generated code

        #region Form Events
        private void FrmFeedItemDetail_GotFocus(object sender, EventArgs e)
        {
            // Passes focus on to the enabled browser so that keys act on the page rather than the
            // bare form.
            if (this.browser != null && this.browser.Enabled)
            {
                this.browser.Focus();
            }
        }
        /// <summary>
        /// Records the starting orientation, sizes the browser, renders the current post and then
        /// hides the parent. Any failure is logged with the feed title and post id, and the form
        /// then closes itself.
        /// </summary>
        private void FrmFeedItemDetail_Load(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                currentOrientation = Globals.ScreenOrientation.Portrait;
                if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
                {
                    currentOrientation = Globals.ScreenOrientation.Landscape;
                }               
  
                SizeForm();
                ShowCurrentPost();
                // Lets pending messages, such as painting the new document, run before the parent
                // is hidden.
                Application.DoEvents();
                this.parentForm.Hide();
            }
            catch (Exception oe)
            {
                string extraDetail = String.Empty;
                try
                {
                    // Has its own try because a bad index or collection may be what failed; a
                    // second exception here just leaves extraDetail empty.
                    extraDetail = "feed = " + this.feedTitle + " postId = " + this.feedItems[this.feedItemIndex].Id;
                }
                catch { };
                Globals.LogException("FrmFeedItemDetail::FrmFeedItemDetail_Load", extraDetail, oe.Message, ref frmHome.MyGlobals.Offset);

                // close form
                this.Close();
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        /// <summary>
        /// First pass (okayToClose false) starts CloseEx and cancels. When CloseForm closes again
        /// with the flag set, the parent is refreshed and shown instead.
        /// </summary>
        private void FrmFeedItemDetail_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (!okayToClose)
                {
                    CloseEx();
                    e.Cancel = true;
                }
                else
                {
                    try
                    {
                        // A post list is redrawn with the index of the last post viewed here, so
                        // its selection follows the navigation done in this form, and its controls
                        // are re-enabled.
                        if (parentForm is FrmFeedItems)
                        {
                            ((FrmFeedItems)parentForm).RefreshUI(true, true, this.feedItemIndex);
                            ((FrmFeedItems)parentForm).SetControlState(true);
                        }
                        if (parentForm is FrmRiver)
                        {
                            ((FrmRiver)parentForm).RefreshUI();
                        }
                        // Runs for every parent type, including those that get no refresh above.
                        this.parentForm.Show();
                    }
                    finally
                    {
                        Cursor.Current = Cursors.Default;
                    }
                }
            }
            catch (Exception oe)
            {
                Globals.LogException("FrmFeedItemDetail::FrmFeedItemDetail_Closing", string.Empty, oe.Message, ref frmHome.MyGlobals.Offset);
            }
        }

        // Delegate callback to close form
        public void CloseForm(Object[] arguments)
        {
            // Called on the UI thread by Closer through ControlInvoker. Setting okayToClose before
            // Close makes Closing take its final branch instead of deferring again.
            try
            {
                Cursor.Current = Cursors.Default;
                this.okayToClose = true;
                this.Close();
            }
            catch (Exception oe)
            {
                throw oe;
            }
        }
        /// <summary>
        /// Starts Closer on a new thread so the Closing handler can return at once with Cancel set;
        /// if the thread can't be started, the error is logged and the form stays open.
        /// </summary>
        private void CloseEx()
        {
            try
            {
                System.Threading.Thread t1 = new System.Threading.Thread(new System.Threading.ThreadStart(this.Closer));
                t1.Start();
            }
            catch (Exception oe)
            {
                Globals.LogException("FrmFeedItemDetail::CloseEx", "could not create thread", oe.Message, ref frmHome.MyGlobals.Offset);
            }
        }
        /// <summary>
        /// Runs on the worker thread. The form is only closed through ControlInvoker, because
        /// Windows Forms controls have to be used from the thread that created them.
        /// </summary>
        private void Closer()
        {
            try
            {
                // Set cursor as hourglass
                Cursor.Current = Cursors.WaitCursor;

                // The one-second wait comes before the key filter is removed and the close is
                // marshalled back.
                System.Threading.Thread.Sleep(1000);
                ApplicationEx.RemoveMessageFilter(this.keyFilter);
                ControlInvoker ci = new ControlInvoker(this);
                ci.Invoke(new MethodCallInvoker(this.CloseForm), new object[] {});
            }
            catch (Exception oe)
            {
                // Reset cursor to default arrow
                Cursor.Current = Cursors.Default;
                Globals.LogException("FrmFeedItemDetail::Closer", string.Empty, oe.Message, ref frmHome.MyGlobals.Offset);
            }
        }
        /// <summary>
        /// Orientation comes from the screen bounds, not the form size; for example 320x240 gives
        /// Landscape. Repeated Resize events in the same orientation do nothing. Low memory shows a
        /// message box and is logged; other errors are only logged.
        /// </summary>
        private void FrmFeedItemDetail_Resize(object sender, System.EventArgs e)
        {
            Globals.ScreenOrientation requestedOrientation;
            try
            {
                requestedOrientation = Globals.ScreenOrientation.Portrait;
                if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
                {
                    requestedOrientation = Globals.ScreenOrientation.Landscape;
                }
                if (requestedOrientation != currentOrientation)
                {
                    currentOrientation = requestedOrientation;
                    SizeForm();
                }
            }
            catch (System.OutOfMemoryException oome)
            {
                String messageString = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(messageString, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                Globals.LogException("FrmFeedItemDetail::FrmFeedItemDetail_Resize", string.Empty, oome.Message, ref frmHome.MyGlobals.Offset);
            }
            catch (Exception oe)
            {
                Globals.LogException("FrmFeedItemDetail::FrmFeedItemDetail_Resize", string.Empty, oe.Message, ref frmHome.MyGlobals.Offset);
            }
        }

        #endregion FormEvents

        #region Browser Events
        private void browser_DocumentCompleted(object sender, OpenNETCF.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            // Together with Navigating and Navigated, this clears the wait cursor set by Load,
            // DoNavigation or ViewFullPost.
            Cursor.Current = System.Windows.Forms.Cursors.Default;
        }
        private void browser_HotSpot(object sender, OpenNETCF.Windows.Forms.WebBrowserHotSpotEventArgs e)
        {
            try
            {
                // Acts only when embedded navigation is off, that is, when the external browser is
                // selected; in flight mode the tap is ignored.
                if (!this.browser.AllowNavigation)
                {
                    if (!flightMode)
                    {
                        ViewFullPost(e.Url);
                    }
                }
            }
            catch (Exception oe)
            {
                Globals.LogException("FrmFeedItemDetail::Browser_HotSpot", string.Empty, oe.Message, ref frmHome.MyGlobals.Offset);
            }
        }
        private void browser_Navigating(object sender, OpenNETCF.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }
        private void browser_Navigated(object sender, OpenNETCF.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }
        #endregion //Browser Events

        #region Clipping
        /// <summary>
        /// Does nothing for a post already clipped. FolderId -1 means no folder has been chosen
        /// yet. The post is marked Clipped and queued through AddToClippedPosts only when a folder
        /// ends up set.
        /// </summary>
        private void ClipPost(ngItem feedItem)
        {
            // clip this post
            if (!feedItem.Clipped)
            {
                NewsGatorAPI.com.newsgator.services.postItem.ClippedPost clippedPost = new NewsGatorAPI.com.newsgator.services.postItem.ClippedPost();
                clippedPost.PostId = feedItem.Id;
                clippedPost.FolderId = -1;

                // A non-negative setting means quick clip: a yes/no prompt instead of the folder
                // dialog. For example, "5" with Yes gives FolderId 5, while No leaves -1 and
                // nothing is queued. Non-numeric text throws FormatException, which
                // mnuClipPost_Click logs.
                int quickClipFolderId = Convert.ToInt32(this.frmHome.MySettings.GetSetting("QuickClipFolderId", "-1"));
                if (quickClipFolderId >=0)
                {
                    String clipMessage = "Are you sure you want to clip this post?";
                    if (MessageBox.Show(clipMessage, "Clip Post", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        // Reads the same setting again; the outer test already proved it is
                        // non-negative, so this equals quickClipFolderId.
                        clippedPost.FolderId = Convert.ToInt32(this.frmHome.MySettings.GetSetting("QuickClipFolderId", "0"));
                    };
                }
                else
                {
                    FrmClippingsFolders frm = new FrmClippingsFolders(this.frmHome, false);
                    if (frm.ShowDialog() == DialogResult.OK)
                    {
                        if (frm.treeView.SelectedNode != null)
                        {
                            // The folder id is taken from the selected node's Tag; with no node
                            // selected, FolderId stays -1.
                            clippedPost.FolderId = Convert.ToInt32(frm.treeView.SelectedNode.Tag);
                        }
                    };
                    // Disposed explicitly, because a form shown with ShowDialog is not disposed
                    // when it closes.
                    frm.Dispose();
                };

                if (clippedPost.FolderId != -1)
                {
                    feedItem.Clipped = true;
                    this.frmHome.MyGlobals.AddToClippedPosts(clippedPost);
                }
            }
        }
        #endregion //Clipping

        #region Ajusting strings
        /// <summary>
        /// Cuts the text to fit the client width minus space, estimating the character count from
        /// the measured width. For example, 100 characters measuring 300 px in 240 - 40 = 200 px
        /// give refStr = 100*200/300 ≈ 66.67. That rounds to 67, so 64 characters are kept,
        /// trimmed, followed by "...".
        /// </summary>
        private StringBuilder AjustString(string inString, Font font, int space)
        {	
            StringBuilder outString = new StringBuilder();
            // This Graphics is used only to measure the text and is disposed right after.
            Graphics graphics = this.CreateGraphics();
            float length=graphics.MeasureString(inString, font).Width;
            graphics.Dispose();
            float aval = this.ClientSize.Width - space;
            float refStr;

            if (length > aval)
            {
                refStr=inString.Length * aval / length;
                outString.Append(inString.Substring(0, Convert.ToInt32(refStr) - 3).Trim());
                outString.Append("...");
            }
            else
            {
                outString.Append(inString);
            };

            return outString;
        }
        #endregion //Ajusting strings

        #region Show Post
        /// <summary>
        /// Builds the HTML from the linked title and a rule, then the feed title in bold, the
        /// author in italics and a colon, then the description. For example, feed "Tech" and author
        /// "Ann" give "&lt;b&gt;Tech&lt;/b&gt; &lt;i&gt;Ann&lt;/i&gt;: " before the description.
        /// The author appears only when there is a feed title.
        /// </summary>
        public void ShowCurrentPost(ngItem feedItem)
        {
            string heading="<A HREF=" + feedItem.Link + ">" + feedItem.Title + "</A><HR>";
            string body = string.Empty;
            if (this.feedTitle.Length > 0)
            {
                body = "<b>" + this.feedTitle + "</b>";
                if (feedItem.Author.Length > 0)
                {
                    body = body + " <i>" + feedItem.Author + "</i>";
                }
                body = body + ": ";
            }
            string postBody = heading + body + feedItem.Description;

            // Remove Images
            if (flightMode)
            {
                // Images are stripped before any link rewriting.
                Globals.RemoveImages(ref postBody);
            };

            // Squeeze Web Pages?
            if (this.browser.AllowNavigation)
            {
                // Rewriting happens only when links open inside the embedded browser; otherwise
                // ViewFullPost adds the squeeze address for each tapped link.
                int squeezeMethod = 0;
                bool squeeze = false;
                if (frmHome.MySettings.GetSetting("SqueezeWebPages", "false").ToUpper() == "TRUE")
                {
                    squeeze = true;
                    squeezeMethod = Convert.ToInt32(frmHome.MySettings.GetSetting("SqueezeWebPagesMethod", "0"));
                }
                bool showImages = false;
                if (frmHome.MySettings.GetSetting("ShowImages", "false").ToUpper() == "TRUE")
                {
                    showImages = true;
                };
                String squeezeUrl = String.Empty;

                if (squeeze && (squeezeMethod == 1))
                {
                    squeezeUrl = "http://www.google.com/gwt/n?_gwt_noimg=";
                    if (showImages)
                    {
                        squeezeUrl += "0";
                    }
                    else
                    {
                        squeezeUrl += "1";
                    };
                    squeezeUrl += "&u=http://";
                    postBody = postBody.Replace("http://", squeezeUrl);
                }
                else if (squeeze && (squeezeMethod == 0))
                {
                    squeezeUrl = "http://www.skweezer.net/skweeze.aspx?i=";
                    if (showImages)
                    {
                        squeezeUrl += "1";
                    }
                    else
                    {
                        squeezeUrl += "0";
                    };
                    squeezeUrl += "&q=http://";
                    postBody = postBody.Replace("http://", squeezeUrl);
                };
            };

            // Display post
            browser.DocumentText = postBody;

            //Update post
            try
            {
                // Only post list and river parents record the view: click-through count plus one,
                // Read set, and the post queued under its feed id.
                if (parentForm is FrmFeedItems)
                {
                    feedItem.ClickThruCount += 1;
                    feedItem.Read = true;
                    frmHome.MyGlobals.AddToUpdatedPosts(((FrmFeedItems)parentForm).feed.Id.ToString(), feedItem);
                }
                if (parentForm is FrmRiver)
                {
                    // River items are also flagged Persist; the feed id for the queue comes from
                    // the item as a river item, not from the parent.
                    if (feedItem is ngRiverItem)
                    {
                        ((ngRiverItem)feedItem).Persist = true;
                    }
                    feedItem.ClickThruCount += 1;
                    feedItem.Read = true;
                    frmHome.MyGlobals.AddToUpdatedPosts(((ngRiverItem)feedItem).FeedId.ToString(), feedItem);
                }
            }
            catch (Exception oe)
            {
                // Errors go back to the caller, which is Load or DoNavigation's logging.
                throw oe;
            }
        }
        /// <summary>
        /// Counts an enclosure view, queues the post when the parent is a post list, then hands the
        /// first media entry's streaming URL to the shell. A post with no media entries throws at
        /// index 0, and the exception goes back to the caller.
        /// </summary>
        public void PlayStreamingMedia(ngItem feedItem)
        {
            try
            {
                ngYahooMedia media = (ngYahooMedia)feedItem.Media.YahooMedia[0];

                Shell shell = new Shell();
                feedItem.EnclosureViewCount += 1;
                if (parentForm is FrmFeedItems)
                {
                    frmHome.MyGlobals.AddToUpdatedPosts(((FrmFeedItems)parentForm).feed.Id.ToString(), feedItem);
                }

                // try and play media in default player
                shell.Execute(media.StreamingUrl);
            }
            catch(Exception oe)
            {
                throw oe;
            }
        }
        /// <summary>
        /// Renders the post at feedItemIndex and then resets the menu. Both items are enabled and
        /// the left soft key reads "Next", then items are disabled by position. For example, with
        /// Count 5 and index 4 only Next is disabled. A post list keeps "Next" on its last post
        /// because DoNavigation then moves on to the next feed; other parents show "Done", which
        /// closes the form.
        /// </summary>
        public void ShowCurrentPost()
        {
            try
            {
                ngItem feedItem = this.feedItems[this.feedItemIndex];
                ShowCurrentPost(feedItem);
                this.mnuNext.Text = "Next";
                if (!this.mnuNextPost.Enabled)
                {
                    this.mnuNextPost.Enabled = true;
                };
                if (!this.mnuPreviousPost.Enabled)
                {
                    this.mnuPreviousPost.Enabled = true;
                }
                // With a single post there is nowhere to go, so both items are disabled.
                if (this.feedItems.Count == 1)
                {
                    if (this.parentForm is FrmFeedItems)
                    {
                        this.mnuNext.Text = "Next";
                    }
                    else
                    {
                        this.mnuNext.Text = "Done";
                    };
                    this.mnuNextPost.Enabled = false;
                    this.mnuPreviousPost.Enabled = false;
                }
                else if (this.feedItemIndex == (this.feedItems.Count - 1))
                {
                    if (this.parentForm is FrmFeedItems)
                    {
                        this.mnuNext.Text = "Next";
                    }
                    else
                    {
                        this.mnuNext.Text = "Done";
                    };
                    this.mnuNextPost.Enabled = false;
                }
                else if (this.feedItemIndex == 0)
                {
                    // First of several posts: only Previous is disabled.
                    this.mnuPreviousPost.Enabled = false;
                };
            }
            catch (System.OutOfMemoryException oome)
            {
                // Low memory is reported to the user here; any other error goes back to the
                // caller.
                String messageString = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(messageString, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                Globals.LogException("FrmFeedItemDetail::ShowCurrentPost", string.Empty, oome.Message, ref frmHome.MyGlobals.Offset);
            }
            catch (Exception oe)
            {
                throw oe;
            }
        }

        #endregion Show Post

        #region Sizing Form
        /// <summary>
        /// Clip is enabled only for a post list parent, and for other parents Play is disabled too.
        /// mnuMenu_Popup sets both flags again each time the menu opens. The browser then fills the
        /// client area.
        /// </summary>
        private void SizeForm()
        {
            if (this.parentForm is FrmFeedItems)
            {
                this.mnuClipPost.Enabled = true;
            }
            else
            {
                this.mnuClipPost.Enabled = false;
                this.mnuMedia.Enabled = false;
            }

            this.browser.Bounds = new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height);
            this.browser.Visible = true;
        }
        #endregion //Sizing form

        #region ViewfullPost
        /// <summary>
        /// Builds the external address. Method 1 uses its prefix, the image flag and "&amp;u=" plus
        /// the escaped link; method 0 uses "q=" plus the escaped link, then "&amp;i=" and the flag;
        /// otherwise the raw link is used.
        /// </summary>
        private void ViewFullPost(string externalLink)
        {
            string webAddress = string.Empty;
            int squeezeMethod = 0;
            bool squeeze = false;
            if (this.frmHome.MySettings.GetSetting("SqueezeWebPages", "false").ToUpper() == "TRUE")
            {
                squeeze = true;
                squeezeMethod = Convert.ToInt32(frmHome.MySettings.GetSetting("SqueezeWebPagesMethod", "0"));
            }
            bool showImages = false;
            if (this.frmHome.MySettings.GetSetting("ShowImages", "false").ToUpper() == "TRUE")
            {
                showImages = true;
            };

            try
            {
                if (squeeze && (squeezeMethod == 1))
                {
                    webAddress = "http://www.google.com/gwt/n?_gwt_noimg=";
                    if (showImages)
                    {
                        webAddress += "0";
                    }
                    else
                    {
                        webAddress += "1";
                    };
                    webAddress = webAddress + "&u=" + Uri.EscapeDataString(externalLink);
                }
                else if (squeeze && (squeezeMethod == 0))
                {
                    webAddress = "http://www.skweezer.net/skweeze.aspx?q=" + Uri.EscapeDataString(externalLink) + "&i=";
                    if (showImages)
                    {
                        webAddress += "1";
                    }
                    else
                    {
                        webAddress += "0";
                    };
                }
                else
                {
                    webAddress = externalLink;
                };


                // update clickthru count
                try
                {
                    // Any failure while counting the click-through is swallowed, so the link is
                    // still launched.
                    if (this.feedItemIndex >= 0 && this.feedItemIndex < this.feedItems.Count)
                    {
                        ngItem feedItem = this.feedItems[this.feedItemIndex];
                        feedItem.ClickThruCount += 1;
                        frmHome.MyGlobals.AddToUpdatedPosts(((FrmFeedItems)parentForm).feed.Id.ToString(), feedItem);
                    }
                }
                catch (Exception) { };

                Cursor.Current = Cursors.WaitCursor;

                // show external link in default browser
                Shell shell = new Shell();
                // Launches the address through the shell; any failure shows the address in a
                // message, and finally resets the cursor.
                shell.Execute(webAddress);
            }
            catch (System.OutOfMemoryException oome)
            {
                Cursor.Current = Cursors.Default;
                String messageString = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(messageString, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                Globals.LogException("FrmFeedItemDetail::ViewFullPost", string.Empty, oome.Message, ref frmHome.MyGlobals.Offset);
            }
            catch (Exception oe)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show("Could not launch " + webAddress + ": " + oe.Message, "Full Post Browsing", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                Globals.LogException("FrmFeedItemDetail::ViewFullPost", string.Empty, oe.Message, ref frmHome.MyGlobals.Offset);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        #endregion //ViewFullPost

        #region DoNavigation
        /// <summary>
        /// Forward: steps ahead if not on the last post, and for non-list parents switches to
        /// "Done" on reaching it. Backward: restores "Next", steps back when the index is above 0
        /// and disables Previous at 0. Errors are logged per direction, and finally always resets
        /// the cursor.
        /// </summary>
        private void DoNavigation(bool forward)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                if (forward)
                {
                    this.mnuPreviousPost.Enabled = true;
                    try
                    {
                        if (this.feedItemIndex < (this.feedItems.Count - 1))
                        {
                            this.feedItemIndex = this.feedItemIndex + 1;
                            ngItem feedItem = this.feedItems[this.feedItemIndex];
                            ShowCurrentPost(feedItem);
                            if ((!(this.parentForm is FrmFeedItems)) && (this.feedItemIndex == (this.feedItems.Count - 1)))
                            {
                                this.mnuNext.Text = "Done";
                                this.mnuNextPost.Enabled = false;
                            };
                        }
                        else
                        {
                            // Past the last post, a non-list parent closes the form. For example,
                            // with Count 3 and index 2 under a search parent, Next calls CloseEx.
                            if (!(this.parentForm is FrmFeedItems))
                            {
                                CloseEx();
                            }
                            else
                            {
                                try
                                {
                                    Cursor.Current = Cursors.WaitCursor;
                                    // A post list is asked to advance to its next feed. Only on
                                    // true does the index restart at 0 with the new feed title.
                                    // feedItems itself is not reassigned, so what follows is
                                    // whatever that same collection holds after NextFeed.
                                    bool nextFeed = ((FrmFeedItems)this.parentForm).NextFeed(false);
                                    if (nextFeed)
                                    {
                                        this.feedItemIndex = 0;
                                        this.feedTitle = ((FrmFeedItems)this.parentForm).feed.Title;
                                        ShowCurrentPost();
                                    }
                                }
                                finally
                                {
                                    Cursor.Current = Cursors.Default;
                                }
                            }
                        }
                    }
                    catch (Exception oe)
                    {
                        Globals.LogException("FrmFeedItemDetail::DoNavigation", "forward", oe.Message, ref frmHome.MyGlobals.Offset);
                    }
                }
                else
                {
                    this.mnuNext.Text = "Next";
                    this.mnuNextPost.Enabled = true;
                    try
                    {
                        if (this.feedItemIndex > 0)
                        {
                            this.feedItemIndex = this.feedItemIndex - 1;
                            ngItem feedItem = this.feedItems[this.feedItemIndex];
                            ShowCurrentPost(feedItem);
                        };
                        if (this.feedItemIndex == 0)
                        {
                            this.mnuPreviousPost.Enabled = false;
                        };
                    }
                    catch (Exception oe)
                    {
                        Globals.LogException("FrmFeedItemDetail::DoNavigation", "backward", oe.Message, ref frmHome.MyGlobals.Offset);
                    }

                };
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        #endregion //DoNavigation

        #region Menu Events
        /// <summary>
        /// Both the left soft key and the menu's Next item use this handler.
        /// </summary>
        private void mnuNextPost_Click(object sender, System.EventArgs e)
        {
            try
            {
                DoNavigation(true);
            }
            catch (Exception oe)
            {
                Globals.LogException("FrmFeedItemDetail::mnuNextPost_Click", string.Empty, oe.Message, ref frmHome.MyGlobals.Offset);
            }
        }
        private void mnuPreviousPost_Click(object sender, System.EventArgs e)
        {
            try
            {
                DoNavigation(false);
            }
            catch (Exception oe)
            {
                Globals.LogException("FrmFeedItemDetail::mnuPreviousPost_Click", string.Empty, oe.Message, ref frmHome.MyGlobals.Offset);
            }
        }
        private void mnuClipPost_Click(object sender, System.EventArgs e)
        {
            try
            {
                ngItem feedItem = this.feedItems[this.feedItemIndex];
                // Clips the post on screen; low memory gets a message box, and any other error is
                // only logged.
                ClipPost(feedItem);
            }
            catch (System.OutOfMemoryException oome)
            {
                String messageString = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(messageString, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                Globals.LogException("FrmFeedItemDetail::mnuClipPost_Click", "memory", oome.Message, ref frmHome.MyGlobals.Offset);
            }
            catch (Exception oe)
            {
                Globals.LogException("FrmFeedItemDetail::mnuClipPost_Click", string.Empty, oe.Message, ref frmHome.MyGlobals.Offset);
            }
        }
        private void mnuViewFullPost_Click(object sender, System.EventArgs e)
        {
            try
            {
                try
                {
                    ngItem feedItem = this.feedItems[this.feedItemIndex];
                    // Opens the post's own Link; the outer finally resets the cursor even after an
                    // error.
                    ViewFullPost(feedItem.Link);
                }
                catch (System.OutOfMemoryException oome)
                {
                    String messageString = "This action can not be performed. Your device is running low on memory.";
                    MessageBox.Show(messageString, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    Globals.LogException("FrmFeedItemDetail::mnuViewFullPost_Click", string.Empty, oome.Message, ref frmHome.MyGlobals.Offset);
                }
                catch (Exception oe)
                {
                    Globals.LogException("FrmFeedItemDetail::mnuViewFullPost_Click", string.Empty, oe.Message, ref frmHome.MyGlobals.Offset);
                }
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        /// <summary>
        /// Runs each time the menu opens. Clip is enabled unless the post is already clipped, and
        /// Play only when its media list has at least one entry; this overrides what SizeForm set
        /// for non-list parents.
        /// </summary>
        private void mnuMenu_Popup(object sender, System.EventArgs e)
        {
            try
            {
                this.mnuClipPost.Enabled = true;

                ngItem feedItem = this.feedItems[this.feedItemIndex];
                if (feedItem.Clipped)
                {
                    this.mnuClipPost.Enabled = false;
                };

                this.mnuMedia.Enabled = false;
                if (feedItem.Media != null)
                {
                    if (feedItem.Media.YahooMedia.Count > 0)
                    {
                        this.mnuMedia.Enabled = true;
                    };
                };
            }
            catch(Exception oe)
            {
                Globals.LogException("FrmFeedItemDetail::mnuMenu_Popup", string.Empty, oe.Message, ref frmHome.MyGlobals.Offset);
            }
        }
        private void mnuMedia_Click(object sender, System.EventArgs e)
        {
            try
            {
                ngItem feedItem = this.feedItems[this.feedItemIndex];
                if (feedItem.Media != null)
                {
                    if (feedItem.Media.YahooMedia.Count > 0)
                    {
                        Shell shell = new Shell();
                        ngYahooMedia media = (ngYahooMedia)feedItem.Media.YahooMedia[0];
                        if (media.StreamingUrl.StartsWith("http://"))
                        {
                            feedItem.EnclosureViewCount += 1;
                            // As in ShowCurrentPost, only a post list parent names the post's feed.
                            if (parentForm is FrmFeedItems)
                            {
                                frmHome.MyGlobals.AddToUpdatedPosts(((FrmFeedItems)parentForm).feed.Id.ToString(), feedItem);
                            }
                            // try and play media in default player
                            shell.Execute(media.StreamingUrl);
                        };
                    };
                };
            }
            catch(Exception oe)
            {
                // Errors are rethrown to the click dispatch instead of being logged here.
                throw oe;
            }
        }
        #endregion //Menu Events
    }
}

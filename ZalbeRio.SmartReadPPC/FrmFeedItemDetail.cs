/*
 * Shows one feed post at a time in an embedded web browser and steps through feedItemsList, whose
 * TaskListItem entries hold the TaskID used as a key into feedItems. Load hides the parent list
 * form, sizes the browser and renders the post at the starting index. Each post shown is marked
 * read on the item, on its task entry and in the parent's globals. The Next and Previous menus
 * move feedItemIndex and switch menu states, and "Done" closes the form from a worker thread that
 * marshals back through ControlInvoker. When the LaunchExternalBrowser setting is on, link clicks
 * go to the shell and the post is restored on reactivation. Closing refreshes and re-shows the
 * parent.
 */
using System;
using System.Threading;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using OpenNETCF.Windows.Forms;
using ZalbeRio.SmartReadPPC.Utils;
using ZalbeRio.PodcastControl.RSS;
using ZalbeRio.SmartReadPPC.Controls;

namespace ZalbeRio.SmartReadPPC 
{
    public class FrmFeedItemDetail : System.Windows.Forms.Form
    {
        private MainMenu mainMenu;
        private MenuItem mnuNext;
        private MenuItem mnuMenu;
        private MenuItem mnuNextPost;
        private MenuItem mnuPreviousPost;
        private MenuItem mnuClip;
        private MenuItem mnuViewFullPost;

        public int FeedItemIndex
        {
            get { return feedItemIndex; }
            set { feedItemIndex = value; }
        }

        /// <summary>
        /// Set by every browser navigation, then read and cleared by the Activated handler.
        /// </summary>
        private bool navigating = false;
        private Globals.ScreenOrientation currentOrientation = Globals.ScreenOrientation.Portrait;
        private FrmFeedItems parentForm = null;
        /// <summary>
        /// Created here and added to Controls in the constructor, after InitializeComponent has set
        /// the client size it copies.
        /// </summary>
        private WebBrowser browser = new WebBrowser();
        private string postLink = string.Empty;
        private FeedItemCollection feedItems = null;
        /// <summary>
        /// Holds TaskListItem entries; each entry's TaskID is the key into feedItems for the
        /// matching post.
        /// </summary>
        private ArrayList feedItemsList = null;
        /// <summary>
        /// Position in feedItemsList. Every lookup casts the entry at this index, so it must stay
        /// within 0..Count−1.
        /// </summary>
        private int feedItemIndex = 0;

        /// <summary>
        /// Keeps references to the parent form and the shared collections; nothing is copied.
        /// </summary>
        public FrmFeedItemDetail(FrmFeedItems parentForm, FeedItemCollection feedItems, ArrayList feedItemsList, int feedItemIndex)
        {
            InitializeComponent();
            this.parentForm = parentForm;
            this.feedItems = feedItems;
            this.feedItemsList = feedItemsList;
            this.feedItemIndex = feedItemIndex;

            browser.BorderStyle = BorderStyle.Fixed3D;
            browser.EnableClearType = false;
            browser.Location = new Point(0, 0);
            browser.Size = new Size(this.ClientSize.Width, this.ClientSize.Height);
            browser.DocumentCompleted += new OpenNETCF.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.browser_DocumentCompleted);
            browser.Navigating += new OpenNETCF.Windows.Forms.WebBrowserNavigatingEventHandler(this.browser_Navigating);
            browser.Navigated += new OpenNETCF.Windows.Forms.WebBrowserNavigatedEventHandler(this.browser_Navigated);
            browser.Text = "webBrowser";
            this.Controls.Add(browser);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose( disposing );
        }

        #region Windows Forms Designer generated code
        private void InitializeComponent()
        {
            this.mainMenu = new MainMenu();
            this.mnuNext = new MenuItem();
            this.mnuMenu = new MenuItem();
            this.mnuNextPost = new MenuItem();
            this.mnuPreviousPost = new MenuItem();
            this.mnuViewFullPost = new MenuItem();
            this.mnuClip = new MenuItem();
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
            this.mnuMenu.MenuItems.Add(this.mnuClip);
            this.mnuMenu.Text = "Menu";
            // 
            // mnuNextPost
            // 
            this.mnuNextPost.Text = "Next Post ";
            this.mnuNextPost.Click += new System.EventHandler(this.mnuNextPost_Click);
            // 
            // mnuPreviousPost
            // 
            this.mnuPreviousPost.Text = "Previous Post";
            this.mnuPreviousPost.Click += new System.EventHandler(this.mnuPreviousPost_Click);
            // 
            // mnuViewFullPost
            // 
            this.mnuViewFullPost.Text = "View Full Post";
            this.mnuViewFullPost.Click += new System.EventHandler(this.mnuViewFullPost_Click);
            // 
            // mnuClip
            // 
            this.mnuClip.Text = "Clip Post";
            this.mnuClip.Click += new System.EventHandler(this.mnuClip_Click);
            // 
            // FrmFeedItemDetail
            // 
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Text = "NewsGator Mobile";
            this.Resize += new System.EventHandler(this.FrmFeedItemDetail_Resize);
            this.Activated += new System.EventHandler(this.FrmFeedItemDetail_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmFeedItemDetail_Closing);
            this.GotFocus += new System.EventHandler(this.FrmFeedItemDetail_GotFocus);
            this.Load += new System.EventHandler(this.FrmFeedItemDetail_Load);
        }
        #endregion

        /// <summary>
        /// Passes focus on to the browser so keys reach the page.
        /// </summary>
        private void FrmFeedItemDetail_GotFocus(object sender, EventArgs e)
        {
            if (this.browser != null)
            {
                this.browser.Focus();
            }
        }

        /// <summary>
        /// Any exception while loading closes the form instead of leaving an empty view. The
        /// orientation is recorded so Resize can detect a later flip.
        /// </summary>
        private void FrmFeedItemDetail_Load(object sender, EventArgs e)
        {
            try
            {
                parentForm.Hide();
                currentOrientation = Globals.ScreenOrientation.Portrait;
                if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
                {
                    currentOrientation = Globals.ScreenOrientation.Landscape;
                }
                this.SizeForm();
                this.ShowCurrentPost();
            }
            catch (Exception)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Hands the current index back to the parent's RefreshUI and shows the parent again.
        /// Errors are ignored so closing is never blocked.
        /// </summary>
        private void FrmFeedItemDetail_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                parentForm.RefreshUI(true, feedItemIndex);
                parentForm.Show();
                Cursor.Current = Cursors.Default;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The object[] parameter matches the MethodCallInvoker delegate, so ControlInvoker can
        /// call this on the UI thread.
        /// </summary>
        public void CloseForm(object[] arguments)
        {
            try
            {
                Cursor.Current = Cursors.Default;
                this.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs on a worker thread. It shows a wait cursor for one second, then marshals CloseForm
        /// onto the UI thread rather than closing the form from this thread.
        /// </summary>
        private void Closer()
        {
            Cursor.Current = Cursors.WaitCursor;
            Thread.Sleep(1000);
            ControlInvoker ci = new ControlInvoker(this);
            ci.Invoke(new MethodCallInvoker(this.CloseForm));
        }

        /// <summary>
        /// Resizes the browser only when the orientation flips. Low memory shows a message, and
        /// other errors are ignored.
        /// </summary>
        private void FrmFeedItemDetail_Resize(object sender, EventArgs e)
        {
            try
            {
                Globals.ScreenOrientation newOrientation = Globals.ScreenOrientation.Portrait;
                if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
                {
                    newOrientation = Globals.ScreenOrientation.Landscape;
                }
                if (newOrientation != currentOrientation)
                {
                    currentOrientation = newOrientation;
                    this.SizeForm();
                }
            }
            catch (OutOfMemoryException)
            {
                string errorMessage = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(errorMessage, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            catch (Exception)
            {
            }
        }

        private void FrmFeedItemDetail_Activated(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                bool launchExternalBrowser = false;
                // The setting is compared without regard to case, so "true" or "True" turns it on.
                // A missing setting counts as "true".
                if (parentForm.parentForm.MySettings.GetSetting("LaunchExternalBrowser", "true").ToUpper() == "TRUE")
                {
                    launchExternalBrowser = true;
                }
                // Only acts when a navigation happened while the setting was on; the shell has
                // already opened the link. Stopping the browser and re-rendering the post after a
                // delay brings the form back to the post.
                if (launchExternalBrowser && this.navigating)
                {
                    this.browser.Stop();
                    Thread t = new Thread(new ThreadStart(SleepAndShowOriginalPost));
                    t.Start();
                }
                navigating = false;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void browser_DocumentCompleted(object sender, OpenNETCF.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Sets the flag on every navigation. With the setting on, it also opens e.Url in the
        /// shell, but does not cancel the browser's own navigation here; Activated stops it later.
        /// </summary>
        private void browser_Navigating(object sender, OpenNETCF.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            navigating = true;
            bool launchExternalBrowser = false;
            if (parentForm.parentForm.MySettings.GetSetting("LaunchExternalBrowser", "true").ToUpper() == "TRUE")
            {
                launchExternalBrowser = true;
            }
            if (launchExternalBrowser)
            {
                this.ViewFullPost(e.Url);
            }
        }

        private void browser_Navigated(object sender, OpenNETCF.Windows.Forms.WebBrowserNavigatedEventArgs e)
        {
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Runs on a worker thread. It waits 800 ms, then renders the post on the UI thread through
        /// ControlInvoker.
        /// </summary>
        private void SleepAndShowOriginalPost()
        {
            Thread.Sleep(800);
            ControlInvoker ci = new ControlInvoker(this);
            ci.Invoke(new MethodCallInvoker(this.ShowOriginalPost));
        }

        /// <summary>
        /// An overload with the MethodCallInvoker signature that forwards to the parameterless
        /// version.
        /// </summary>
        private void ShowOriginalPost(object[] arguments)
        {
            this.ShowOriginalPost();
        }

        /// <summary>
        /// Builds the same HTML as ShowCurrentPost but does not mark the post read or change the
        /// menus.
        /// </summary>
        private void ShowOriginalPost()
        {
            TaskListItem taskItem = (TaskListItem)this.feedItemsList[this.feedItemIndex];
            FeedItem feedItem = feedItems[taskItem.TaskID];
            string originalPostHyperLink;
            // Link and title are entity-encoded, and the description is appended unchanged as
            // HTML.
            originalPostHyperLink = "<A HREF=\"" + HtmlEncode(feedItem.Link) + "\">" + HtmlEncode(feedItem.Title) + "</A>" + "<HR>";
            browser.DocumentText = originalPostHyperLink + feedItem.Description;
        }

        /// <summary>
        /// Null gives an empty string. "&amp;" is replaced first so the entities added later are
        /// not encoded again. For example, a&lt;b &amp; "c" becomes a&amp;lt;b &amp;amp;
        /// &amp;quot;c&amp;quot;.
        /// </summary>
        private static string HtmlEncode(string text)
        {
            if (text == null)
            {
                return string.Empty;
            }
            return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&#39;");
        }

        /// <summary>
        /// Asks only when the post is not yet clipped. On Yes, it marks the item and records its id
        /// in the parent's globals; nothing here unclips.
        /// </summary>
        private void ClipPost(FeedItem feedItem)
        {
            if (!feedItem.Clipped)
            {
                string confirmation = "Are you sure you want to clip this post?";
                DialogResult result = MessageBox.Show(confirmation, "Clip Post", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                if (result == DialogResult.Yes)
                {
                    feedItem.Clipped = true;
                    parentForm.parentForm.MyGlobals.AddToClippedPosts(feedItem.Id);
                }
            }
        }

        /// <summary>
        /// Each pass cuts 5 characters and adds "...", a net loss of 2, until the text fits the
        /// client width minus space. Any pass that starts on text shorter than 5 characters throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void AjustString(ref string inString, Font font, int space)
        {
            while (this.CreateGraphics().MeasureString(inString, font).Width > (this.ClientSize.Width - space))
            {
                inString = inString.Substring(0, inString.Length - 5);
                inString = inString + "...";
            }
        }

        /// <summary>
        /// Renders the post, then marks it read in three places: the FeedItem, the task entry's
        /// state and the parent's read/unread record.
        /// </summary>
        public void ShowCurrentPost(FeedItem feedItem, TaskListItem taskListItem)
        {
            string originalPostHyperLink;
            originalPostHyperLink = "<A HREF=\"" + HtmlEncode(feedItem.Link) + "\">" + HtmlEncode(feedItem.Title) + "</A>" + "<HR>";
            browser.DocumentText = originalPostHyperLink + feedItem.Description;
            try
            {
                feedItem.Read = true;
                taskListItem.State = TaskListItem.state.READ_ENABLED;
                parentForm.parentForm.MyGlobals.AddToReadUnreadPosts(true, feedItem.Id);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Re-enables both menus, then disables them by position. One post gives "Done" with both
        /// disabled; the last post gives "Done" with Next Post disabled; the first post disables
        /// Previous. For example, with 3 posts and index 2, the menus show "Done" with Previous
        /// still enabled.
        /// </summary>
        public void ShowCurrentPost()
        {
            try
            {
                TaskListItem taskItem = (TaskListItem)this.feedItemsList[this.feedItemIndex];
                FeedItem feedItem = feedItems[taskItem.TaskID];
                ShowCurrentPost(feedItem, taskItem);
                mnuNext.Text = "Next";
                if (!mnuNextPost.Enabled)
                {
                    mnuNextPost.Enabled = true;
                }
                if (!mnuPreviousPost.Enabled)
                {
                    mnuPreviousPost.Enabled = true;
                }
                if (this.feedItemsList.Count == 1)
                {
                    mnuNext.Text = "Done";
                    mnuNextPost.Enabled = false;
                    mnuPreviousPost.Enabled = false;
                }
                else if (this.feedItemIndex == this.feedItemsList.Count - 1)
                {
                    mnuNext.Text = "Done";
                    mnuNextPost.Enabled = false;
                }
                else if (this.FeedItemIndex == 0)
                {
                    mnuPreviousPost.Enabled = false;
                }
            }
            catch (OutOfMemoryException)
            {
                string errorMessage = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(errorMessage, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The browser always fills the whole client area.
        /// </summary>
        private void SizeForm()
        {
            this.browser.Bounds = new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height);
            this.browser.Visible = true;
        }

        /// <summary>
        /// Asks the shell to open the link. Low memory and any other failure are reported in
        /// message boxes, and the cursor is reset in every case.
        /// </summary>
        private void ViewFullPost(string hyperlink)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                Shell shell = new Shell();
                shell.Execute(hyperlink);
            }
            catch (OutOfMemoryException)
            {
                Cursor.Current = Cursors.Default;
                string errorMessage = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(errorMessage, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            catch (Exception ex)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show("Could not launch " + hyperlink + ": " + ex.Message, "Full Post Browsing", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// When okay is false, nothing changes except the cursor. Lookup or render errors inside
        /// either branch are swallowed, so a failed step leaves the view as it was. For example,
        /// with 3 posts at index 1, a forward step moves to index 2 and sets "Done".
        /// </summary>
        private void DoNavigation(bool forward, bool okay)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                if (forward)
                {
                    if (okay)
                    {
                        mnuPreviousPost.Enabled = true;
                        try
                        {
                            if (this.feedItemIndex < this.feedItemsList.Count - 1)
                            {
                                // The index moves only once the next post is fetched.
                                TaskListItem taskItem = (TaskListItem)this.feedItemsList[this.feedItemIndex + 1];
                                FeedItem feedItem = feedItems[taskItem.TaskID];
                                this.feedItemIndex += 1;
                                ShowCurrentPost(feedItem, taskItem);
                            }
                            if (this.feedItemIndex == this.feedItemsList.Count - 1)
                            {
                                mnuNext.Text = "Done";
                                mnuNextPost.Enabled = false;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    if (okay)
                    {
                        mnuNext.Text = "Next";
                        mnuNextPost.Enabled = true;
                        try
                        {
                            if (this.feedItemIndex > 0)
                            {
                                // The earlier post is looked up before the index is decreased, as
                                // in the forward step.
                                TaskListItem taskItem = (TaskListItem)this.feedItemsList[this.feedItemIndex - 1];
                                FeedItem feedItem = feedItems[taskItem.TaskID];
                                this.feedItemIndex -= 1;
                                ShowCurrentPost(feedItem, taskItem);
                            }
                            if (this.feedItemIndex == 0)
                            {
                                mnuPreviousPost.Enabled = false;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        
        /// <summary>
        /// One handler serves both the "Next" button and the "Next Post" item. If the button reads
        /// "Next" (any case) it moves forward; otherwise it reads "Done" and the form closes on a
        /// worker thread.
        /// </summary>
        private void mnuNextPost_Click(object sender, EventArgs e)
        {
            try
            {
                if (mnuNext.Text.ToUpper() == "NEXT")
                {
                    this.DoNavigation(true, true);
                }
                else
                {
                    Thread t = new Thread(new ThreadStart(Closer));
                    t.Start();
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Moves back one post; DoNavigation keeps the index from going below 0.
        /// </summary>
        private void mnuPreviousPost_Click(object sender, EventArgs e)
        {
            try
            {
                this.DoNavigation(false, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clips the post currently shown; errors other than low memory are ignored.
        /// </summary>
        private void mnuClip_Click(object sender, EventArgs e)
        {
            try
            {
                TaskListItem taskItem = (TaskListItem)this.feedItemsList[this.feedItemIndex];
                FeedItem feedItem = feedItems[taskItem.TaskID];
                ClipPost(feedItem);
            }
            catch (OutOfMemoryException)
            {
                string errorMessage = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(errorMessage, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Opens the current post's link in the shell. ViewFullPost already reports launch
        /// failures, so only lookup errors other than low memory leave this handler.
        /// </summary>
        private void mnuViewFullPost_Click(object sender, EventArgs e)
        {
            try
            {
                TaskListItem taskItem = (TaskListItem)this.feedItemsList[this.feedItemIndex];
                FeedItem feedItem = feedItems[taskItem.TaskID];
                this.ViewFullPost(feedItem.Link);
            }
            catch (OutOfMemoryException)
            {
                string errorMessage = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(errorMessage, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
    }
}

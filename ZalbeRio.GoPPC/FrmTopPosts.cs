/*
 * Shows a list of the most viewed posts over one day, one week or two weeks, and opens a chosen
 * post in a detail form. On load, the form gets up to 50 posts through the parent form's sync
 * object, parses them into an in-memory feed and fills a task list with the newest first. The
 * Refresh menu item does this again for whichever span is checked in the menu. The parent form
 * supplies the settings, sync and logging state; it is hidden while this form is on screen and
 * shown again when this form closes. Enter, a tap or View Article opens the selected post, and
 * Escape closes the form.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using ZalbeRio.GoPIM;
using ZalbeRio.NewsGatorAPI;
using ZalbeRio.GoPPC.Utils;
using ZalbeRio.GoPPC.Controls;

namespace ZalbeRio.GoPPC
{
    /// <summary>
    /// Shows the most highly viewed posts.
    /// </summary>
    public class FrmTopPosts : System.Windows.Forms.Form
    {
        /// <summary>
        /// The owning form; its MySettings, MySync and MyGlobals are read throughout, so it must
        /// not be null when the form loads.
        /// </summary>
        public FrmHome parentForm;
        /// <summary>
        /// Holds at most one open detail form; the old one is disposed before a new one is made and
        /// again when this form closes.
        /// </summary>
        private FrmFeedItemDetail frmFeedItemDetail;
        /// <summary>
        /// Compared against the current screen shape on every resize, so the layout is redrawn only
        /// when the orientation actually flips.
        /// </summary>
        private Globals.ScreenOrientation currentOrientation;
        private bool firstTime = true;

        private TaskListControl lstResults;
        /// <summary>
        /// Holds the parsed posts behind the list; RefreshUI clears and refills it, and ViewPost
        /// hands its FeedItems to the detail form.
        /// </summary>
        private ngFeed searchFauxFeed = new ngFeed();
        private MainMenu mainMenu;
        private MenuItem mnuRefresh;
        private MenuItem mnuView;
        /// <summary>
        /// The three span items act as a radio group; the menu handlers keep exactly one checked,
        /// and RefreshUI turns that choice into a day count.
        /// </summary>
        private MenuItem mnu1Day;
        private MenuItem mnu1Week;
        private MenuItem mnu2Weeks;
        private MenuItem mnuMenu;

        /// <summary>
        /// Builds the results list in code rather than in the designer, sizes it to fill the client
        /// area and wires its key and mouse handlers before the form is shown.
        /// </summary>
        public FrmTopPosts(FrmHome parentForm)
        {
            InitializeComponent();
            
            try
            {
                this.parentForm = parentForm;

                Boolean scroll = false;
                // The setting is compared case-insensitively through ToUpper, and it counts as on
                // when it is missing, because the default passed in is "true".
                if (parentForm.MySettings.GetSetting("ScrollArticleTitle", "true").ToUpper() == "TRUE")
                {
                    scroll = true;
                }
                lstResults = new TaskListControl(true, scroll);
                lstResults.Location = new Point(0, 0);
                lstResults.Size = new Size(this.ClientSize.Width, this.ClientSize.Height);
                lstResults.KeyDown += new KeyEventHandler(lstResults_KeyDown);
                lstResults.MouseUp += new MouseEventHandler(lstResults_MouseUp);
                lstResults.Visible = true;
                this.Controls.Add(lstResults);

                searchFauxFeed.Title = "Search Results";
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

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
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.mnuRefresh = new System.Windows.Forms.MenuItem();
            this.mnuMenu = new System.Windows.Forms.MenuItem();
            this.mnuView = new System.Windows.Forms.MenuItem();
            this.mnu1Day = new System.Windows.Forms.MenuItem();
            this.mnu1Week = new System.Windows.Forms.MenuItem();
            this.mnu2Weeks = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.mnuRefresh);
            this.mainMenu.MenuItems.Add(this.mnuMenu);
            // 
            // mnuRefresh
            // 
            this.mnuRefresh.Text = "Refresh";
            this.mnuRefresh.Click += new System.EventHandler(this.mnuRefresh_Click);
            // 
            // mnuMenu
            // 
            this.mnuMenu.MenuItems.Add(this.mnuView);
            this.mnuMenu.MenuItems.Add(this.mnu1Day);
            this.mnuMenu.MenuItems.Add(this.mnu1Week);
            this.mnuMenu.MenuItems.Add(this.mnu2Weeks);
            this.mnuMenu.Text = "Menu";
            // 
            // mnuView
            // 
            this.mnuView.Text = "View Article";
            this.mnuView.Click += new System.EventHandler(this.mnuView_Click);
            // 
            // mnu1Day
            // 
            this.mnu1Day.Checked = true;
            this.mnu1Day.Text = "1 Day";
            this.mnu1Day.Click += new System.EventHandler(this.mnu1Day_Click);
            // 
            // mnu1Week
            // 
            this.mnu1Week.Text = "1 Week";
            this.mnu1Week.Click += new System.EventHandler(this.mnu1Week_Click);
            // 
            // mnu2Weeks
            // 
            this.mnu2Weeks.Text = "2 Weeks";
            this.mnu2Weeks.Click += new System.EventHandler(this.mnu2Weeks_Click);
            // 
            // FrmTopPosts
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Name = "FrmTopPosts";
            this.Text = "NewsGator Go!";
            this.Resize += new System.EventHandler(this.FrmTopPosts_Resize);
            this.Activated += new System.EventHandler(this.FrmTopPosts_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmTopPosts_Closing);
            this.GotFocus += new System.EventHandler(this.FrmTopPosts_GotFocus);
            this.Load += new System.EventHandler(this.FrmTopPosts_Load);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Works out the orientation from the primary screen bounds, where wider than tall means
        /// landscape. It redraws only when that differs from the stored value, so plain size
        /// changes within the same orientation do nothing.
        /// </summary>
        void FrmTopPosts_Resize(object sender, System.EventArgs e)
        {
            // resize the controls
            try
            {
                Globals.ScreenOrientation newOrientation;
                newOrientation = Globals.ScreenOrientation.Portrait;
                if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
                {
                    newOrientation = Globals.ScreenOrientation.Landscape;
                }

                if (newOrientation != currentOrientation)
                {
                    // cause the screen to redraw
                    currentOrientation = newOrientation;
                    DrawForm();
                }
            }
            catch (OutOfMemoryException)
            {
                // Only low memory is reported to the user; every other layout error is swallowed
                // so that a resize never stops the form.
                String msg = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(msg, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            catch (Exception)
            {
                //Don't show microscopic amounts of detail
            }
        }

        #region Form Events

        /// <summary>
        /// Passes focus on to the list so that Enter and Escape reach lstResults_KeyDown, which is
        /// where those keys are handled.
        /// </summary>
        private void FrmTopPosts_GotFocus(object sender, EventArgs e)
        {
            try
            {
                if (lstResults.Enabled)
                {
                    lstResults.Focus();
                }
            }
            catch (Exception)
            {
                // Ignore
            }
        }

        private void FrmTopPosts_Activated(object sender, System.EventArgs e)
        {
        }

        private void FrmTopPosts_Load(object sender, System.EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // The orientation is stored here before the first resize check, so later resizes
                // compare against the real starting shape.
                currentOrientation = Globals.ScreenOrientation.Portrait;
                if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
                {
                    // wider than tall, currently landscape mode
                    currentOrientation = Globals.ScreenOrientation.Landscape;
                }


                // The posts are fetched before the layout pass. If the fetch throws, the catch
                // blocks below close the form and the parent is never hidden.
                RefreshUI();

                DrawForm();
                // Pumps pending messages so that this form paints before the parent is hidden.
                Application.DoEvents();

                // closing this form will exit app if this was the first form created
                parentForm.Hide();

            }
            catch (OutOfMemoryException)
            {
                Cursor.Current = Cursors.Default;
                Application.DoEvents();
                String msg = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(msg, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                // Closing runs FrmTopPosts_Closing, which shows the parent again, so a failed load
                // returns the user to the previous screen.
                this.Close();
            }
            catch (Exception)
            {
                this.Close();
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void FrmTopPosts_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Releases the list's resources first. The detail form is then disposed, and the
            // parent is shown last, so the previous screen comes back whether the load succeeded
            // or failed.
            lstResults.Cleanup();

            if (frmFeedItemDetail != null)
            {
                frmFeedItemDetail.Dispose();
                frmFeedItemDetail = null;
            }

            // Reveal old screen
            parentForm.Show();
        }

        #endregion

        //
        // Events
        #region Events

        private void lstResults_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Only Enter and Escape are handled; other keys pass through untouched.
                switch (e.KeyCode)
                {
                    case Keys.Enter:
                        try
                        {
                            Cursor.Current = Cursors.WaitCursor;
                            ViewPost();
                        }
                        catch (OutOfMemoryException ex)
                        {
                            // Errors from opening a post are logged through the parent's globals
                            // and not shown, so a failed open leaves the list in place.
                            Globals.LogException("FrmTopPosts::lstResults_KeyDown", "Could not view feed", ex.Message, ref parentForm.MyGlobals.Offset);
                        }
                        catch (System.IO.IOException ex)
                        {
                            Globals.LogException("FrmTopPosts::lstResults_KeyDown", "Could not view feed", ex.Message, ref parentForm.MyGlobals.Offset);
                        }
                        catch (Exception ex)
                        {
                            Globals.LogException("FrmTopPosts::lstResults_KeyDown", "Could not view feed", ex.Message, ref parentForm.MyGlobals.Offset);
                        }
                        finally
                        {
                            Cursor.Current = Cursors.Default;
                        }
                        break;
                    case Keys.Escape:
                        this.Close();
                        break;
                }
            }
            catch (Exception ex)
            {
                Globals.LogException("FrmTopPosts::lstResults_KeyDown", String.Empty, ex.Message, ref parentForm.MyGlobals.Offset);
            }
        }
        /// <summary>
        /// Any mouse release on the list tries to open the selected post; ViewPost does nothing
        /// when no row is selected.
        /// </summary>
        private void lstResults_MouseUp(object sender, MouseEventArgs e)
        {

            try
            {
                Cursor.Current = Cursors.WaitCursor;
                ViewPost();
            }
            catch (OutOfMemoryException ex)
            {
                Globals.LogException("FrmTopPosts::lstResults_MouseUp", "Could not view feed", ex.Message, ref parentForm.MyGlobals.Offset);
            }
            catch (System.IO.IOException ex)
            {
                Globals.LogException("FrmTopPosts::lstResults_MouseUp", "Could not view feed", ex.Message, ref parentForm.MyGlobals.Offset);
            }
            catch (Exception ex)
            {
                Globals.LogException("FrmTopPosts::lstResults_MouseUp", "Could not view feed", ex.Message, ref parentForm.MyGlobals.Offset);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
           
        }
        #endregion

        //
        // Methods
        #region FeedItemDetail Client methods

        // time selector
        private void mnu1Day_Click(object sender, EventArgs e)
        {
            // Changing the span only moves the check mark; the new range takes effect at the next
            // Refresh.
            mnu1Day.Checked = true;
            mnu1Week.Checked = false;
            mnu2Weeks.Checked = false;
        }
        
        private void mnu1Week_Click(object sender, EventArgs e)
        {
            mnu1Day.Checked = false;
            mnu1Week.Checked = true;
            mnu2Weeks.Checked = false;
        }

        private void mnu2Weeks_Click(object sender, EventArgs e)
        {
            mnu1Day.Checked = false;
            mnu1Week.Checked = false;
            mnu2Weeks.Checked = true;
        }

        private void mnuView_Click(object sender, EventArgs e)
        {
            // Any failure to open the post is shown in a message box, unlike the key and tap
            // paths, which only log it.
            try { ViewPost(); }
            catch (Exception ex)
            {
                String msg = "Could not subscribe to feed.\r\n\r\n" + ex.Message;
                MessageBox.Show(msg, "Add Feed", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
        }

        private void mnuRefresh_Click(object sender, EventArgs e)
        {
            String errMsg = String.Empty;

            try
            {
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    // Lays out the list before fetching; if the fetch throws, the catch redraws
                    // again before rethrowing, so the outer handlers see the original exception.
                    DrawForm();
                    RefreshUI();
                }
                catch (Exception ex)
                {
                    DrawForm();
                    throw ex;
                }
            }
            catch (System.Net.WebException ex)
            {
                // A WebException that carries a response means the server answered and refused the
                // request, so credentials are blamed. With no response the request never got
                // through, so the network is blamed.
                if (ex.Response != null)
                {
                    errMsg = "Please check your NewsGator credentials";
                }
                else
                {
                    errMsg = "Please ensure you have a network connection";
                }
            }
            catch (Exception ex)
            {
                errMsg = "Search failed: + " + ex.Message + "\r\n\r\nPlease try again.";
            }
            finally
            {
                // errMsg is filled only by the catch blocks, so the message box appears only after
                // a failure. The cursor is reset and messages are pumped first so the box is not
                // shown under a wait cursor.
                if (errMsg.Length > 0)
                {
                    Cursor.Current = Cursors.Default;
                    Application.DoEvents();
                    MessageBox.Show(errMsg, "NewsGator Go! Search", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                }
                Cursor.Current = Cursors.Default;
            }
        }

        // 
        // Methods

        private void DrawForm()
        {

            // remove unused controls
            foreach (Control ctl in this.Controls)
            {
                // Hides any text boxes, radio buttons or labels among the form's controls so that
                // only the results list stays visible.
                if ((ctl is TextBox) || (ctl is RadioButton) || (ctl is Label))
                {
                    ctl.Visible = false;
                }
            }

            // reposition controls
            lstResults.Top = 0;
            lstResults.Left = 0;
            lstResults.Width = this.ClientSize.Width;
            // The list always fills the whole client area, in either orientation.
            lstResults.Height = this.ClientSize.Height;

            // Focus is moved only to an enabled list, as is done in FrmTopPosts_GotFocus.
            if (lstResults.Enabled)
            {
                lstResults.Focus();
            }
        }

        /// <summary>
        /// Add a feed item to my local list of feed items
        /// </summary>
        /// <param name="feedItem">The feed item added to the global list</param>
        private void AddFeedItemToList( ngFeedItem feedItem )
        {
            // The display title has HTML decoded and anchors removed, while FullTitle keeps the
            // raw title. Author X with rating 4 gives the description "X (4)", a rating alone
            // gives "(4)", and an author alone gives "X" once the trailing space is trimmed.
            TaskListItem newItem = new TaskListItem();

            String title = feedItem.Title;
            Globals.DecodeHTML(ref title);
            Globals.RemoveAnchors(ref title);
            newItem.Title = title;
            newItem.FullTitle = feedItem.Title;
            newItem.TaskID = feedItem.Id;
            newItem.Date = feedItem.PubDate;
            newItem.Url = feedItem.Link;
            String authorAndRating = String.Empty;
            if (feedItem.Author.Length > 0)
            {
                authorAndRating = feedItem.Author + " ";
            }
            if (feedItem.NGRating.Length > 0)
            {
                authorAndRating += "(" + feedItem.NGRating + ")";
            }
            newItem.Description = authorAndRating.Trim();
            newItem.State = TaskListItem.state.UNREAD_ENABLED;

            // find the position that we need to insert this into
            int inspos = 0;
            // Scans from the top and stops at the first row whose date is not later than the new
            // item's date, which keeps the list newest first. For existing dates 10, 8 and 5, a
            // new item dated 8 gets position 1, so it lands ahead of the older 8.
            foreach (TaskListItem tli in this.lstResults.List)
            {
                if (newItem.Date >= tli.Date)
                {
                    break;
                }
                else
                {
                    inspos++;
                }
            }
            lstResults.InsertItem(inspos, newItem, searchFauxFeed.FeedItems.Count);
        }


        // refresh the top most highly viewed posts
        public void RefreshUI()
        {
            System.DateTime startDate;
            System.DateTime endDate;

            // figure out the date range
            int days = -1;
            // One Day is checked by default and leaves days at -1. One Week gives -7 and Two Weeks
            // gives -14, so for One Week the range runs from exactly seven days before now up to
            // now.
            if (mnu1Week.Checked)
            {
                days = -7;
            }
            else if (mnu2Weeks.Checked)
            {
                days = -14;
            }
            endDate = System.DateTime.Now;
            startDate = endDate.AddDays(days);

            // get the top posts
            System.Xml.XmlElement results = parentForm.MySync.GetHighlyViewedPosts(50, startDate, endDate, true);

            Boolean descending = false;
            if (parentForm.MySettings.GetSetting("SortPostsDescendingDate", "true").ToUpper() == "TRUE")
            {
                descending = true;
            }

            // The sort setting only affects how Parse orders FeedItems. The list below re-sorts by
            // date as items are inserted. Parse only appends, so the last range's posts go first.
            searchFauxFeed.FeedItems.Clear();
            // FeedItems is cleared before parsing, so each refresh replaces the previous results
            // and does not add to them.
            searchFauxFeed.Parse(results, 0, descending);

            //
            // Add topPosts to FeedItem list
            lstResults.ClearList();
            
            // loop through each item in the feed and add to my list
            foreach (ZalbeRio.NewsGatorAPI.ngFeedItem rss_item in searchFauxFeed.FeedItems)
            {
                AddFeedItemToList(rss_item);
            }
        }

        // view the selected post
        private void ViewPost()
        {
            // A negative SelectedItem means nothing is selected, and in that case no form is
            // created.
            if (lstResults.SelectedItem >= 0)
            {
                if (frmFeedItemDetail != null)
                {
                    frmFeedItemDetail.Dispose();
                    frmFeedItemDetail = null;
                }

                // The list is sorted apart from FeedItems, so the post is found by its id.
                ZalbeRio.NewsGatorAPI.ngFeedItem theFeedItem = (ZalbeRio.NewsGatorAPI.ngFeedItem)searchFauxFeed.FeedItems[lstResults.SelectedTask];
                // The detail form gets the whole FeedItems collection together with the chosen
                // post's index in it, not just the single post.
                frmFeedItemDetail = new FrmFeedItemDetail(this, searchFauxFeed.FeedItems, searchFauxFeed.FeedItems.IndexOf(theFeedItem), String.Empty);
                frmFeedItemDetail.Show();
            }
        }

        // Show the full post on a web page
        private void ViewFullPostInBrowser()
        {
            if (lstResults.SelectedItem >= 0)
            {
                TaskListItem listItem = (TaskListItem)(lstResults.List[lstResults.SelectedItem]);
                String urlString = listItem.Url;
                String executeString = String.Empty;

                // return link to handheld
                int surfmode = 0;
                Boolean squeeze = false;
                if (parentForm.MySettings.GetSetting("SqueezeWebPages", "false").ToUpper() == "TRUE")
                {
                    squeeze = true;
                    // Convert.ToInt32 runs outside the try below, so a setting that is not a
                    // number throws a FormatException straight to the caller.
                    surfmode = Convert.ToInt32(parentForm.MySettings.GetSetting("SqueezeWebPagesMethod", "0"));
                }
                Boolean showPictures = false;
                if (parentForm.MySettings.GetSetting("ShowImages", "false").ToUpper() == "TRUE")
                {
                    showPictures = true;
                }

                try
                {
                    if ((squeeze == true) && (surfmode == 1))
                    {
                        // use google
                        executeString = "http://www.google.com/gwt/n?_gwt_noimg=";
                        // The two proxies use opposite flags: the first takes "0" to show images,
                        // while the second takes "1". The target URL is escaped with
                        // Uri.EscapeDataString in both.
                        if (showPictures)
                        {
                            executeString = executeString + "0";
                        }
                        else
                        {
                            executeString = executeString + "1";
                        }

                        executeString = executeString + "&u=" + Uri.EscapeDataString(urlString);
                    }
                    else if ((squeeze == true) && (surfmode == 0))
                    {
                        // use skweezer
                        executeString = "http://www.skweezer.net/skweeze.aspx?q=" + Uri.EscapeDataString(urlString) + "&i=";
                        if (showPictures)
                        {
                            executeString = executeString + "1";
                        }
                        else
                        {
                            executeString = executeString + "0";
                        }
                    }
                    else
                    {
                        executeString = urlString;
                    }
                    Cursor.Current = Cursors.WaitCursor;
                    Shell shell = new Shell();
                    // The composed address is passed to Shell.Execute; the wait cursor set just
                    // before is reset in the finally block.
                    shell.Execute(executeString);
                }
                catch (OutOfMemoryException)
                {
                    Cursor.Current = Cursors.Default;
                    Application.DoEvents();
                    String msg = "This action can not be performed. Your device is running low on memory.";
                    throw new System.Exception(msg);
                }
                catch (Exception ex)
                {
                    Cursor.Current = Cursors.Default;
                    Application.DoEvents();
                    String msg = "Could not launch " + executeString + ": " + ex.Message;
                    // Every failure is rethrown as a plain Exception whose message names the
                    // address being launched, so the caller needs only one catch.
                    throw new System.Exception(msg);
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        #endregion
    }
}

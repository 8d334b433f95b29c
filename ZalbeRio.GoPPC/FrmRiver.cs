/*
 * Shows the river items of a NewsGator river in a list and lets the user open, mark read or
 * unread, clip and email posts by key, tap or menu. Every action works on the shared ngRiverItem
 * objects: it changes their Read, Clipped and Persist flags and queues the change in the parent
 * form's globals. RefreshUI rebuilds the list rows from those flags and the ShowReadPosts setting.
 * The constructor builds the list control, and Load fills it, lays it out and hides the parent
 * form. Closing then writes the read states of flagged items back into the cached feeds and shows
 * the parent again.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using ZalbeRio.GoPPC.Controls;
using ZalbeRio.NewsGatorAPI;
using ZalbeRio.GoPPC.Utils;
using OpenNETCF.Windows.Forms;

namespace ZalbeRio.GoPPC {
	/// <summary>
	/// The list view over the river; the parent form supplies the settings, the globals and the
	/// tree update, and is hidden while this form is open.
	/// </summary>
	public class FrmRiver : System.Windows.Forms.Form
	{
        /// <summary>
        /// Supplies MySettings, MyGlobals and UpdateTreeNode; hidden in Load and shown again in
        /// Closing.
        /// </summary>
        public FrmHome    parentForm;    
        /// <summary>
        /// Holds at most one open detail window; ViewPost and Closing dispose it before dropping
        /// the reference.
        /// </summary>
        private FrmFeedItemDetail frmFeedItemDetail = null;
		
        /// <summary>
        /// Although the constructor takes it by ref, only the reference value is stored, so
        /// reassigning the caller's variable later does not change this field.
        /// </summary>
        private ngRiver newsgatorRiver;
        /// <summary>
        /// Last orientation the layout was drawn for; Resize compares against it so that it only
        /// redraws on a real rotation.
        /// </summary>
        private Globals.ScreenOrientation currentOrientation;
        /// <summary>
        /// Built in the constructor rather than the designer code, so it exists only after
        /// InitializeComponent has run.
        /// </summary>
        private TaskListControl lstResults;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem mnuMarkAll;
		private System.Windows.Forms.MenuItem mnuShowReadPosts;
		private System.Windows.Forms.MenuItem mnuMarkRead;
		private System.Windows.Forms.MenuItem mnuClipPost;
		private System.Windows.Forms.MenuItem mnuEmail;
		private System.Windows.Forms.MenuItem mnuMenu;
		
		/// <summary>
		/// InitializeComponent runs first so that ClientSize (240x268 from the designer) is set
		/// before the list is sized to it.
		/// </summary>
		public FrmRiver(FrmHome parentForm, ref ngRiver newsgatorRiver)
		{
            InitializeComponent();
            try
            {
                this.parentForm = parentForm;
                this.newsgatorRiver = newsgatorRiver;

                bool bScroll = false;
                // The compare ignores case and defaults to "true": "True" or "TRUE" turns
                // scrolling on, while any other text such as "yes" turns it off.
                if (parentForm.MySettings.GetSetting("ScrollArticleTitle", "true").ToUpper() == "TRUE")
                { bScroll = true; }

                lstResults = new TaskListControl(true, bScroll);
                lstResults.Location = new Point(0, 0);
                // Fills the whole client area; DrawForm sets the same bounds again after Load and
                // after each rotation.
                lstResults.Size = new Size(ClientSize.Width, ClientSize.Height);
                // Keys and taps on the list are the main way to reach the post actions, besides
                // the menu.
                lstResults.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lstResults_KeyDown);
                lstResults.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lstResults_MouseUp);
                lstResults.Visible = true;
                Controls.Add(lstResults);
            }
            catch (Exception ex)
            {
                throw ex;
            }
		}
		
		protected override void Dispose( bool disposing )
		{
            base.Dispose( disposing );
		}
		
		/// <summary>
		/// Left soft key is Mark All and the right one opens the Menu submenu. The Show Read Posts
		/// label is changed only by its own click handler.
		/// </summary>
		private void InitializeComponent()
		{
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.mnuMarkAll = new System.Windows.Forms.MenuItem();
            this.mnuMenu = new System.Windows.Forms.MenuItem();
            this.mnuShowReadPosts = new System.Windows.Forms.MenuItem();
            this.mnuMarkRead = new System.Windows.Forms.MenuItem();
            this.mnuClipPost = new System.Windows.Forms.MenuItem();
            this.mnuEmail = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.mnuMarkAll);
            this.mainMenu.MenuItems.Add(this.mnuMenu);
            // 
            // mnuMarkAll
            // 
            this.mnuMarkAll.Text = "Mark All";
            this.mnuMarkAll.Click += new System.EventHandler(this.mnuMarkAll_Click);
            // 
            // mnuMenu
            // 
            this.mnuMenu.MenuItems.Add(this.mnuShowReadPosts);
            this.mnuMenu.MenuItems.Add(this.mnuMarkRead);
            this.mnuMenu.MenuItems.Add(this.mnuClipPost);
            this.mnuMenu.MenuItems.Add(this.mnuEmail);
            this.mnuMenu.Text = "Menu";
            // 
            // mnuShowReadPosts
            // 
            this.mnuShowReadPosts.Text = "Show Read Posts";
            this.mnuShowReadPosts.Click += new System.EventHandler(this.mnuShowReadPosts_Click);
            // 
            // mnuMarkRead
            // 
            this.mnuMarkRead.Text = "M&ark Read";
            this.mnuMarkRead.Click += new System.EventHandler(this.mnuMarkRead_Click);
            // 
            // mnuClipPost
            // 
            this.mnuClipPost.Text = "Clip";
            this.mnuClipPost.Click += new System.EventHandler(this.mnuClipPost_Click);
            // 
            // mnuEmail
            // 
            this.mnuEmail.Text = "Email";
            this.mnuEmail.Click += new System.EventHandler(this.mnuEmail_Click);
            // 
            // FrmRiver
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Name = "FrmRiver";
            this.Text = "NewsGator Go!";
            this.Resize += new System.EventHandler(this.FrmRiver_Resize);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmRiver_Closing);
            this.GotFocus += new System.EventHandler(this.FrmRiver_GotFocus);
            this.Load += new System.EventHandler(this.FrmRiver_Load);
            this.ResumeLayout(false);

		}
		// End Of Windows Form Designer support code

		#region "Events"

        private void FrmRiver_Resize(object sender, System.EventArgs e)
        {
            try
            {
                // Width greater than height counts as Landscape; a square screen stays Portrait. A
                // 320x240 screen gives Landscape.
                Globals.ScreenOrientation orientation = Globals.ScreenOrientation.Portrait;
                if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
                { orientation = Globals.ScreenOrientation.Landscape; }

                // Resize events that come without a rotation leave the layout as it is.
                if (orientation != currentOrientation)
                {
                    currentOrientation = orientation;
                    DrawForm();
                }
            }
            catch (System.OutOfMemoryException exc)
            {
                string sMessage = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(sMessage, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            catch (System.Exception exc)
            {
                // Shouldn't need to do anything, since not a big deal...
            }
        }

        /// <summary>
        /// Passes focus to the list so that key presses reach lstResults_KeyDown, but only while
        /// the list is enabled.
        /// </summary>
        private void FrmRiver_GotFocus(object sender, System.EventArgs e)
        {
            try
            {
                if (lstResults.Enabled)
                { lstResults.Focus(); }
            }
            catch (System.Exception exc)
            {
                // Shouldn't need to do anything, since not a big deal...
            }
        }

        private void FrmRiver_Load(object sender, System.EventArgs e)
        {        
            try
            {
                // Load shows a wait cursor while it fills the list, and the finally block restores
                // it whatever the outcome.
                Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                // Sets the starting orientation here so that the first Resize compares against the
                // real screen state.
                currentOrientation = Globals.ScreenOrientation.Portrait;

                if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
                { currentOrientation = Globals.ScreenOrientation.Landscape; }

                RefreshUI();
    
                DrawForm();
                
                // Lets the form paint its filled list before the parent form is hidden.
                Application.DoEvents();
                
                parentForm.Hide();                
            }
            catch (System.OutOfMemoryException exc)
            {
                // The cursor is reset before the message box so that it is not busy while the user
                // reads the message; finally resets it again.
                Cursor.Current = System.Windows.Forms.Cursors.Default;
                Application.DoEvents();
                
                string sMessage = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(sMessage, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            catch (System.Exception exc)
            {
                // Any other failure while loading closes the form instead of showing a partial
                // list.
                this.Close();
            }
            finally
            {
                Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        /// Uses FeedStorage, or else the folder of the executing assembly's first module, as the
        /// cache location passed to RestorePostsFromCache.
        /// </summary>
        private void FrmRiver_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Store any changes to the posts            
            string FeedPath = parentForm.MySettings.GetSetting("FeedStorage", System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));

            // Get a list of the unique feed ids...
            ArrayList alFeeds = new ArrayList();
            // Each feed that has at least one flagged item is restored and saved once. With A
            // (feed 1), B (feed 2) and C (feed 1), all flagged, A restores feed 1 and merges both
            // A and C. B then handles feed 2, and C is skipped. The inner scan covers the whole
            // river for each such feed.
            foreach (ngRiverItem item in newsgatorRiver.RiverOfNews)
            // check the persist flag...      
            {            
                // alFeeds records the feed ids already handled, so a later item of the same feed
                // does not restore and overwrite that feed a second time.
                if ((item.Persist) && (!alFeeds.Contains(item.FeedId)))
                {
                    alFeeds.Add(item.FeedId);

                    // Load the posts from the store
                    ngFeed feedData = StoreManager.RestorePostsFromCache(FeedPath, item.FeedId);
                    // Merge any changes to the posts                    
                    foreach (ngRiverItem riverItem in newsgatorRiver.RiverOfNews)
                    {
                        if (riverItem.Persist)
                        {
                            // Only items of the feed just restored are merged, since FeedItems is
                            // indexed by the item Id of that one feed. A flagged item's Read state,
                            // read or unread, is written back.
                            if (riverItem.FeedId == feedData.Id)
                            {
                                feedData.FeedItems[riverItem.Id].Read = riverItem.Read;
                            }
                        }
                    }

                    // Restore the posts in the store
                    parentForm.UpdateTreeNode(feedData, true);
                }            
            }           
                                    
			// The closing is never cancelled, so the list is cleaned up, the detail window
			// disposed and the parent shown on every close.
			lstResults.Cleanup();
            if (frmFeedItemDetail != null)
            {
                frmFeedItemDetail.Dispose(); 
                frmFeedItemDetail = null;
            }
            parentForm.Show();
        }

        /// <summary>
        /// Enter opens the selected post, Left toggles its read state, Right clips it and Escape
        /// closes the form. Up and all other keys do nothing here.
        /// </summary>
        private void lstResults_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            try
            {
                switch (e.KeyCode)
                {
                    case System.Windows.Forms.Keys.Enter: // Enter 
                        // Enter has its own catches so that a failure to open the post is logged
                        // as "Could not view feed". The outer catch logs the rest with an empty
                        // message.
                        try
                        { ViewPost(); }
                        catch (System.OutOfMemoryException exc)
                        { Utils.Globals.LogException("FrmRiver::lstResults_KeyDown", "Could not view feed", exc.Message, ref parentForm.MyGlobals.Offset); }
                        catch (System.IO.IOException exc)
                        { Utils.Globals.LogException("FrmRiver::lstResults_KeyDown", "Could not view feed", exc.Message, ref parentForm.MyGlobals.Offset); }
                        catch (System.Exception exc)
                        { Utils.Globals.LogException("FrmRiver::lstResults_KeyDown", "Could not view feed", exc.Message, ref parentForm.MyGlobals.Offset); }
                        break;
                    case System.Windows.Forms.Keys.Left: // Left
                        // Exceptions from toggling or clipping, such as a FormatException from the
                        // clip folder setting, fall to the outer catch and are only logged.
                        ToggleReadState();
                        break;
                    case System.Windows.Forms.Keys.Right: // Right
                        ClipPost();
                        break;
                    case System.Windows.Forms.Keys.Escape: // Escape
                        Close();
                        break;
                    case System.Windows.Forms.Keys.Up: // Up
                        break;
                }
            }
            catch (System.Exception exc)
            { Utils.Globals.LogException("FrmRiver::lstResults_KeyDown", string.Empty, exc.Message, ref parentForm.MyGlobals.Offset); }
        }

		/// <summary>
		/// Each tap release opens whichever item SelectedItem reports at that moment; failures are
		/// logged, not shown.
		/// </summary>
		private void lstResults_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)	
		{
            try
            { ViewPost(); }
            catch (System.OutOfMemoryException exc)
            { Utils.Globals.LogException("FrmRiver::lstResults_MouseUp", "Could not view feed", exc.Message, ref parentForm.MyGlobals.Offset); }
            catch (System.IO.IOException exc)
            { Utils.Globals.LogException("FrmRiver::lstResults_MouseUp", "Could not view feed", exc.Message, ref parentForm.MyGlobals.Offset); }
            catch (System.Exception exc)
            { Utils.Globals.LogException("FrmRiver::lstResults_MouseUp", "Could not view feed", exc.Message, ref parentForm.MyGlobals.Offset); }
		}
		
		/// <summary>
		/// Flips the setting and labels the menu with what the next click will do. With the setting
		/// absent it counts as "true", so the first click writes "false", shows "Show Read Posts"
		/// and rebuilds the list without read items.
		/// </summary>
		private void mnuShowReadPosts_Click(object sender, System.EventArgs e)
		{		
            bool bShowReadPosts = false;
            if (parentForm.MySettings.GetSetting("ShowReadPosts", "true").ToUpper() == "TRUE")
            { bShowReadPosts = true; }

            if (bShowReadPosts)
            {
                parentForm.MySettings.SetSetting("ShowReadPosts", "false");
				mnuShowReadPosts.Text = "Show Read Posts";
            }
            else
            {
                parentForm.MySettings.SetSetting("ShowReadPosts", "true");
				mnuShowReadPosts.Text = "Hide Read Posts";
            }
            RefreshUI();
		}

		/// <summary>
		/// Low memory is reported to the user; any other failure of the toggle is silently ignored.
		/// </summary>
		private void mnuMarkRead_Click(object sender, System.EventArgs e)
		{
			try
            { ToggleReadState();    }
            catch (System.OutOfMemoryException exc)
            {
                string sMessage = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(sMessage, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            catch (System.Exception exc)
            {}
		}

        /// <summary>
        /// If any item is unread, every item is marked read. Only when none is unread, which
        /// includes an empty river, is every item marked unread. Both branches flag every item
        /// Persist so that Closing saves it.
        /// </summary>
        private void mnuMarkAll_Click(object sender, System.EventArgs e)
        {
            try
            {
                Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                // If there is any unread item then mark all as read
                // If all are read then make all as unread                
                bool bIsAllRead = true;
                foreach (ngRiverItem feed in newsgatorRiver.RiverOfNews)
                {
                    if (!feed.Read)
                    {
                        bIsAllRead = false;
                        break;
                    }
                }

                if (bIsAllRead)
                {
                    foreach (ngRiverItem feed in newsgatorRiver.RiverOfNews)
                    {
                        feed.Read = false;
                        // Flagged, as below, so every feed is saved unread on close.
                        feed.Persist = true;
                        parentForm.MyGlobals.AddToUpdatedPosts(feed.FeedId.ToString(), feed);
                    }
                    // RefreshUI below clears these rows and rebuilds them from each item's Read
                    // flag and the ShowReadPosts setting.
                    foreach (TaskListItem item in lstResults.List)
                    {
                        item.State = TaskListItem.state.UNREAD_ENABLED;
                    }
                    RefreshUI();
                }
                else
                {
                    foreach (ngRiverItem feed in newsgatorRiver.RiverOfNews)
                    {
                        // Every item is flagged, but only items that were unread are queued as
                        // updated posts.
                        feed.Persist = true;
                        if (!feed.Read)
                        {
                            feed.Read = true;
                            parentForm.MyGlobals.AddToUpdatedPosts(feed.FeedId.ToString(), feed);                        
                        }
                    }
                    foreach (TaskListItem item in lstResults.List)
                    {
                        item.State = TaskListItem.state.READ_ENABLED;
                    }
                    RefreshUI();
                }

                // Puts the selection back on the first row after the rebuild, but only when the
                // river has items.
                if (newsgatorRiver.RiverOfNews.Count > 0)
                { lstResults.SelectedItem = 0; }
            }
            catch (System.OutOfMemoryException exc)
            {
                string sMessage = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(sMessage, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            catch (System.Exception exc)
            { }
            finally
            {
                Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }

		private void mnuClipPost_Click(object sender, System.EventArgs e)
		{
            try
            { ClipPost();     }
            catch (System.OutOfMemoryException exc)
            {
                string sMessage = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(sMessage, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            catch (System.Exception exc)
            { }
		}

        /// <summary>
        /// Low memory gets its own message; any other failure is reported as an unsent email
        /// together with the exception text.
        /// </summary>
        private void mnuEmail_Click(object sender, System.EventArgs e)
        {
            try
            { EmailPost();     }
            catch (System.OutOfMemoryException exc)
            {
                string sMessage = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(sMessage, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
            catch (Exception exc)
            {
                string sMessage = "Your email was not sent: " + exc.Message;
                MessageBox.Show(sMessage, "Email Error", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
            }
        }
		#endregion
        
        #region "Functions"
        
        /// <summary>
        /// Clips the selected post at most once; an item whose Clipped flag is already set is left
        /// alone. It asks for a folder and queues the clip only when one is chosen.
        /// </summary>
        private void ClipPost()
        {
            if (lstResults.SelectedItem > -1)
            {
                ngRiverItem curPost = (ngRiverItem)newsgatorRiver.RiverOfNews[lstResults.SelectedTask];
                if (curPost != null)
                {
                    if (!curPost.Clipped)
                    {
                        // Quick clip the post
                        NewsGatorAPI.com.newsgator.services.postItem.ClippedPost clip = new NewsGatorAPI.com.newsgator.services.postItem.ClippedPost();
                        clip.PostId = curPost.Id;
                        // -1 marks "no folder chosen"; it stays -1 if the user answers No or
                        // cancels the folder dialog, and then nothing is clipped.
                        clip.FolderId = -1;
                        
                        // A setting of "5" means a quick-clip folder exists, so the user only
                        // confirms; an absent setting gives -1 and opens the folder picker. A
                        // non-numeric value throws a FormatException to the caller.
                        int iQuickClipFolderId = System.Convert.ToInt32(parentForm.MySettings.GetSetting("QuickClipFolderId", "-1"));

                        // see if the user already has a folder selected for quick-clipping...
                        if (iQuickClipFolderId >= 0)
                        {
                            // ask them if they want to clip it to their quick-clip folder
                            string message = "Are you sure you want to clip this post?";
                            if (MessageBox.Show(message, "Clip Post", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                            {
                                // Reads the setting again. It was present in the check above, so
                                // its "0" default is not used and Yes gives the same folder id, 5
                                // in the example.
                                clip.FolderId = System.Convert.ToInt32(parentForm.MySettings.GetSetting("QuickClipFolderId", "0"));
                            }
                        }
                        // no?  ok, let's make them pick one...
                        else
                        {
                            // show the folders form...
                            FrmClippingsFolders foldersform = new FrmClippingsFolders(parentForm, false);
                            
                            if (foldersform.ShowDialog() == DialogResult.OK)
                            {
                                if (foldersform.treeView.SelectedNode != null)
                                {
                                    // grab the folder id from the .Tag
                                    clip.FolderId = System.Convert.ToInt32(foldersform.treeView.SelectedNode.Tag);
                                }    
                            }
                            // The dialog is disposed whether the user pressed OK or cancelled.
                            foldersform.Dispose();
                        }

                        if (clip.FolderId != -1) // means that they chose a folder
                        {
                            // Persist makes Closing write this feed back. AddToClippedPosts queues
                            // the clip request with the post id and the chosen folder.
                            curPost.Persist = true;
                            curPost.Clipped = true;
                            parentForm.MyGlobals.AddToClippedPosts(clip);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens a modal email window for the selected post, passing its id as Int64 and its title.
        /// The window is disposed when it closes.
        /// </summary>
        private void EmailPost()
        {
            if (lstResults.SelectedItem > -1)
            {
                ngRiverItem curPost = (ngRiverItem)newsgatorRiver.RiverOfNews[lstResults.SelectedTask];
                if (curPost != null)
                {
                    FrmEmail frmemail = new FrmEmail(ref parentForm, System.Convert.ToInt64(curPost.Id), curPost.Title);
                    frmemail.ShowDialog();
                    frmemail.Dispose();
                }
            }
        }

        /// <summary>
        /// An unread item becomes read, and any other item becomes unread. Either way the change is
        /// queued as an updated post and the item is flagged Persist for Closing.
        /// </summary>
        private void ToggleReadState()
        {
            if (lstResults.SelectedItem > -1)
            {
                try
                {
                    Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                    ngRiverItem feed = (ngRiverItem)newsgatorRiver.RiverOfNews[lstResults.SelectedTask];
                    if ((feed != null) && (!feed.Read)) // mark read
                    {                            
                        feed.Read = true;
                        ((TaskListItem)lstResults.List[lstResults.SelectedItem]).State = TaskListItem.state.READ_ENABLED;
                        parentForm.MyGlobals.AddToUpdatedPosts(feed.FeedId.ToString(), feed);

                        bool bShowReadPosts = false;
                        if (parentForm.MySettings.GetSetting("ShowReadPosts", "true").ToUpper() == "TRUE")
                        { bShowReadPosts = true; }

                        // When read posts are hidden, only the one row is removed instead of
                        // rebuilding the whole list.
                        if (!bShowReadPosts)
                        { lstResults.RemoveItem(lstResults.SelectedItem); }                                                            
                    }
                    else
                    {
                        feed.Read = false;
                        ((TaskListItem)lstResults.List[lstResults.SelectedItem]).State = TaskListItem.state.UNREAD_ENABLED;
                        parentForm.MyGlobals.AddToUpdatedPosts(feed.FeedId.ToString(), feed);
                    }
                    feed.Persist = true;
                    // Repaints the list so the changed row state shows at once.
                    lstResults.Invalidate();
                }
                finally
                {
                    Cursor.Current = System.Windows.Forms.Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Runs on Load and on each rotation. It hides any text box, radio button or label among
        /// the form's controls, stretches the list over the client area and gives it focus.
        /// </summary>
        private void DrawForm()
        {
            foreach (Control myControl in Controls)
            {
                if (myControl is System.Windows.Forms.TextBox ||
                    myControl is System.Windows.Forms.RadioButton ||
                    myControl is System.Windows.Forms.Label)
                {
                    myControl.Visible = false;
                }
            }
            
            lstResults.Top = 0;
            lstResults.Left = 0;
            lstResults.Width = ClientSize.Width;
            lstResults.Height = ClientSize.Height;
            lstResults.Focus();
        }

        /// <summary>
        /// Adds one row for the item, and before it a date separator row when the day separator
        /// setting is on and the item's day differs from dayBreak. dayBreak is shared by reference
        /// across the calls of one RefreshUI.
        /// </summary>
        private void AddFeedItemToList(ngRiverItem feedItem, ref DateTime dayBreak)
        {
            TaskListItem item = new TaskListItem();            
            string sTitle = feedItem.Title;
            Utils.Globals.DecodeHTML(ref sTitle);
            Utils.Globals.RemoveAnchors(ref sTitle);
            // Title holds the decoded text with anchors removed for display, while FullTitle keeps
            // the raw title.
            item.Title = sTitle;
            item.FullTitle = feedItem.Title;
            item.TaskID = feedItem.Id;
            item.Date = System.DateTime.MinValue;
            item.Url = feedItem.Link;
            string sDesc = string.Empty;
            if (feedItem.FeedTitle.Length > 0)
            {  sDesc = feedItem.FeedTitle + " ";  }
            if (feedItem.Author.Length > 0)
            {  sDesc =  sDesc + feedItem.Author + " ";  }
            if (feedItem.NGRating.Length > 0)
            {  sDesc = sDesc + "(" + feedItem.NGRating + ")";}
            // Only non-empty parts are joined and the result is trimmed. FeedTitle "Tech", no
            // author and rating "4" give "Tech (4)", and all three empty give "".
            item.Description = sDesc.Trim();
            item.State = TaskListItem.state.UNREAD_ENABLED;
            if (feedItem.Read)
            { item.State = TaskListItem.state.READ_ENABLED; }

            // Check whether the day separator feature is turned on...
            bool bShowDaySeparator = false;
            if (parentForm.MySettings.GetSetting("ShowRiverDaySeparator", "false").ToUpper() == "TRUE")
            { bShowDaySeparator = true; }

            // dayBreak starts at DateTime.MaxValue, in year 9999, so the first item added always
            // gets a separator. After that, one appears only when consecutive items fall on
            // different days.
            if (bShowDaySeparator && ((dayBreak.Year != feedItem.PubDate.Year) || 
                (dayBreak.DayOfYear != feedItem.PubDate.DayOfYear)))
            {
                dayBreak = feedItem.PubDate;

                TaskListItem newItem = new TaskListItem();
                string dateString = string.Empty;

                // Day differences are only taken within the current year. If today is day 100, an
                // item from day 99 is "Yesterday", one from day 96 shows its weekday and one from
                // day 90 shows its short date. An item from December 31 seen on January 1 also
                // gets the short date.
                if (feedItem.PubDate.Year == System.DateTime.Now.Year &&
                    feedItem.PubDate.DayOfYear == System.DateTime.Now.DayOfYear)
                { dateString = "Today"; }
                else if (feedItem.PubDate.Year == System.DateTime.Now.Year &&
                         System.DateTime.Now.DayOfYear - feedItem.PubDate.DayOfYear == 1)
                { dateString = "Yesterday"; }
                else if (feedItem.PubDate.Year == System.DateTime.Now.Year &&
                    System.DateTime.Now.DayOfYear - feedItem.PubDate.DayOfYear < 7)
                { dateString = feedItem.PubDate.DayOfWeek.ToString();  }
                else
                { dateString = feedItem.PubDate.ToShortDateString(); }

                newItem.Title = dateString;
                newItem.FullTitle = dateString;
                newItem.Separator = true;

                lstResults.AddItem(newItem, newsgatorRiver.RiverOfNews.Count);
            }

            lstResults.AddItem(item, newsgatorRiver.RiverOfNews.Count);            
        }

        /// <summary>
        /// Public, and called from Load, the show-read-posts toggle and Mark All. It clears the
        /// list and re-adds the river items in order, skipping read items while ShowReadPosts is
        /// not "true" (case ignored, default "true").
        /// </summary>
        public void RefreshUI()
        {
				     lstResults.ClearList();

				     bool bShowReadPosts = false;
				     if (parentForm.MySettings.GetSetting("ShowReadPosts", "true").ToUpper() == "TRUE")
				     { bShowReadPosts = true; }
				
            // Add items to list view
            DateTime dayBreak = System.DateTime.MaxValue;
            foreach (ngRiverItem item in newsgatorRiver.RiverOfNews)
            {
                // Same as adding an item when it is unread or when read posts are shown.
                if((item.Read && bShowReadPosts != false) || !item.Read)
                { AddFeedItemToList(item, ref dayBreak); }             
            }
        }

        /// <summary>
        /// Replaces any open detail window with a new one for the selected item. It passes the
        /// whole river and the item's position in it, and the new window is shown without blocking
        /// this form.
        /// </summary>
        private void ViewPost()
        {
            if (lstResults.SelectedItem > -1)
            {
                if (frmFeedItemDetail != null)
                {
                    frmFeedItemDetail.Dispose();
                    frmFeedItemDetail = null;
                }

                ngItemCollection feedItems = newsgatorRiver.RiverOfNews;
                ngRiverItem feed = (ngRiverItem)newsgatorRiver.RiverOfNews[lstResults.SelectedTask];
                if (feed != null) 
                {                    
                    // IndexOf gives the position of the selected item within the river, which the
                    // detail window receives as its starting point.
                    int iBase = newsgatorRiver.RiverOfNews.IndexOf(feed);                    
                    frmFeedItemDetail = new FrmFeedItemDetail(this, feedItems, iBase, feed.FeedTitle);

                    frmFeedItemDetail.Show();            
                }                               
            }
        }
        #endregion
    }
}

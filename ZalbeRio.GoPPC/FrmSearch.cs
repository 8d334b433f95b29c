/*
 * Lets the user search for feeds or articles through the parent form's sync object, shows the hits
 * in a TaskListControl, and subscribes to a chosen feed or opens a chosen article. The results
 * flag switches the form between two faces: when it is false, DrawForm shows the query box and
 * radio buttons; when it is true, it shows the full-screen results list. mnuSearch_Click toggles
 * that flag. The search returns XML, which is parsed into searchFauxFeed's items for articles or
 * into the feeds list for feeds, and RefreshUI then rebuilds the list from the collection the
 * radio buttons select. The parent form is hidden on load and shown again when this form closes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using ZalbeRio.GoPPC.Controls;
using ZalbeRio.GoPPC.Utils;
using ZalbeRio.NewsGatorAPI;
using ZalbeRio.GoPPC;
using Microsoft.WindowsCE.Forms;

namespace ZalbeRio.GoPPC
{
	public class FrmSearch : System.Windows.Forms.Form
	{
		/// <summary>
		/// True while the results list is on screen, false while the query controls are. DrawForm,
		/// FrmSearch_GotFocus and mnuSearch_Click all branch on it.
		/// </summary>
		private bool results=false;
	    public FrmHome parentForm;
		private FrmFeedItemDetail frmFeedItemDetail;
		/// <summary>
		/// Holds article search results. Its item list is what ViewPost hands to the detail form,
		/// so list positions must line up with it.
		/// </summary>
		ngFeed searchFauxFeed = new ngFeed();

		/// <summary>
		/// Set in FrmSearch_Load and compared in FrmSearch_Resize, so the layout is redrawn only
		/// when the orientation actually flips.
		/// </summary>
		private ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation currentOrientation;
        /// <summary>
        /// Kept equal to rdoFeeds.Checked by rdoFeeds_CheckedChanged. It decides whether selecting
        /// a result shows feed info or opens the article, and whether the second menu item reads
        /// Subscribe or View.
        /// </summary>
        bool isFeedSearch = true;
        /// <summary>
        /// Feed search results as ngFeed objects, filled by ParseFeeds and read by RefreshUI.
        /// </summary>
        ArrayList feeds = new ArrayList();

		public FrmSearch(FrmHome parentForm)
		{
			InitializeComponent();
			try
			{
				this.parentForm = parentForm;
				// The setting is compared after ToUpper, so "true", "True" and "TRUE" all enable
				// title scrolling. The default when unset is "true".
				bool scrollTitle = false;
				if(parentForm.MySettings.GetSetting("ScrollArticleTitle","true").ToUpper() == "TRUE")
				{
					scrollTitle = true;
				}
				// The results list is built here rather than in InitializeComponent, because its
				// constructor needs the scroll setting. It starts sized to the whole client area.
				lstResults = new TaskListControl(true,scrollTitle);
				lstResults.Location = new System.Drawing.Point(0,0);
				lstResults.Size = new System.Drawing.Size(this.ClientSize.Width,this.ClientSize.Height);
				lstResults.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lstResults_KeyDown);
				lstResults.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lstResults_MouseUp);
				this.Controls.Add(lstResults);
				searchFauxFeed.Title = "Search Results";
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		/// Clean up any resources being used.
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		/// Required method for Designer support - do not modify the contents of this method with the code editor.
		private void InitializeComponent()
		{
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.mnuSearch = new System.Windows.Forms.MenuItem();
			this.mnuSubscribe = new System.Windows.Forms.MenuItem();
			this.txtSearch = new System.Windows.Forms.TextBox();
			this.rdoFeeds = new System.Windows.Forms.RadioButton();
			this.rdoPosts = new System.Windows.Forms.RadioButton();
			this.lblHeading = new System.Windows.Forms.Label();
			this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.mnuSearch);
			this.mainMenu.MenuItems.Add(this.mnuSubscribe);
			// 
			// mnuSearch
			// 
			this.mnuSearch.Text = "Search";
			this.mnuSearch.Click += new System.EventHandler(this.mnuSearch_Click);
			// 
			// mnuSubscribe
			// 
			this.mnuSubscribe.Enabled = false;
			this.mnuSubscribe.Text = "Subscribe";
			this.mnuSubscribe.Click += new System.EventHandler(this.mnuSubscribe_Click);
			// 
			// txtSearch
			// 
			this.txtSearch.Location = new System.Drawing.Point(0, 61);
			this.txtSearch.Name = "txtSearch";
			this.txtSearch.Size = new System.Drawing.Size(240, 21);
			this.txtSearch.TabIndex = 2;
			this.txtSearch.LostFocus += new System.EventHandler(this.txtSearch_LostFocus);
			this.txtSearch.GotFocus += new System.EventHandler(this.txtSearch_GotFocus);
			// 
			// rdoFeeds
			// 
			this.rdoFeeds.Checked = true;
			this.rdoFeeds.Location = new System.Drawing.Point(3, 86);
			this.rdoFeeds.Name = "rdoFeeds";
			this.rdoFeeds.Size = new System.Drawing.Size(237, 20);
			this.rdoFeeds.TabIndex = 1;
			this.rdoFeeds.Text = "Feeds";
			this.rdoFeeds.CheckedChanged += new System.EventHandler(this.rdoFeeds_CheckedChanged);
			// 
			// rdoPosts
			// 
			this.rdoPosts.Location = new System.Drawing.Point(3, 110);
			this.rdoPosts.Name = "rdoPosts";
			this.rdoPosts.Size = new System.Drawing.Size(237, 20);
			this.rdoPosts.TabIndex = 0;
			this.rdoPosts.Text = "Articles";
			// 
			// lblHeading
			// 
			this.lblHeading.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.lblHeading.Location = new System.Drawing.Point(0, 4);
			this.lblHeading.Name = "lblHeading";
			this.lblHeading.Size = new System.Drawing.Size(240, 54);
			this.lblHeading.Text = "Search and subscribe to feeds or check out relevant articles fom across all NewsG" +
				"ator subscribers!";
			this.lblHeading.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// FrmSearch
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.lblHeading);
			this.Controls.Add(this.rdoPosts);
			this.Controls.Add(this.rdoFeeds);
			this.Controls.Add(this.txtSearch);
			this.Menu = this.mainMenu;
			this.MinimizeBox = false;
			this.Name = "FrmSearch";
			this.Text = "NewsGator Go!";
			this.Resize += new System.EventHandler(this.FrmSearch_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmSearch_Closing);
			this.GotFocus += new System.EventHandler(this.FrmSearch_GotFocus);
			this.Load += new System.EventHandler(this.FrmSearch_Load);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Orientation comes from the primary screen's bounds, not from the form's size. For
		/// example, 320x240 gives Landscape and 240x320 gives Portrait.
		/// </summary>
		private void FrmSearch_Resize(object sender, System.EventArgs e)
		{
			try
			{
				ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation newOrientation = ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation.Portrait;
				if(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width > System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height)
				{
					newOrientation = ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation.Landscape;
				}
				if(newOrientation != this.currentOrientation)
				{
					this.currentOrientation = newOrientation;
					this.DrawForm();
				}
			}
			catch(OutOfMemoryException)
			{
				string message = "This action can not be performed. Your device is running low on memory.";
				DialogResult result = System.Windows.Forms.MessageBox.Show(message,"Low Memory",MessageBoxButtons.OK,MessageBoxIcon.Stop,MessageBoxDefaultButton.Button1);
			}
			catch(Exception)
			{
			}
		}

		private void FrmSearch_GotFocus(object sender, System.EventArgs e)
		{
			try
			{
                // Sends focus to whichever face is visible, but only if that control is enabled.
                if (results)
                {
                    if (lstResults.Enabled == true)
                        lstResults.Focus();
                }
                else 
                {
                    if (txtSearch.Enabled == true)
                        txtSearch.Focus();
                }
			}
			catch
			{
			}
		}

		private void FrmSearch_Load(object sender, System.EventArgs e)
		{
			try
			{
				// Records the starting orientation so the first Resize does not redraw needlessly,
				// then lays out the query face.
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
				this.currentOrientation = ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation.Portrait;
				if(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width > System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height)
				{
					this.currentOrientation = ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation.Landscape;
				}
				this.DrawForm();
				// Pumps pending messages so this form paints before the parent is hidden.
				System.Windows.Forms.Application.DoEvents();
				this.parentForm.Hide();
			}
			catch(OutOfMemoryException)
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				System.Windows.Forms.Application.DoEvents();
				string message = "This action can not be performed. Your device is running low on memory.";
				DialogResult result = System.Windows.Forms.MessageBox.Show(message,"Low Memory",MessageBoxButtons.OK,MessageBoxIcon.Stop,MessageBoxDefaultButton.Button1);
			}
			catch(Exception)
			{
				// Any failure other than low memory closes the form, and the Closing handler shows
				// the parent again.
				this.Close();
			}
			finally
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			}

		}

		private void FrmSearch_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The parent was hidden in FrmSearch_Load, so closing must show it again. Any open
			// article view is disposed with this form.
			this.lstResults.Cleanup();
			if(this.frmFeedItemDetail != null)
			{
				this.frmFeedItemDetail.Dispose();
				this.frmFeedItemDetail = null;
			}
			this.parentForm.Show();
		}

		// Search results list key handler
		private void lstResults_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{

			try
			{
				switch(e.KeyCode)
				{
					case (Keys.Enter):
						try
						{
                            // Enter on a result acts the same as a tap in lstResults_MouseUp.
                            // Feeds show their description; articles open in the detail form.
                            if (this.isFeedSearch)
                            {
                                this.FeedDetail();
                            }
                            // else display the post
                            else
                            {
                                this.ViewPost();
                            }
						}
						catch(OutOfMemoryException ex)
						{ 
							Globals.LogException("FrmSearch::lstResults_KeyDown","Could not view feed",ex.Message,ref this.parentForm.MyGlobals.Offset);
						}
						catch (System.IO.IOException ex)
						{
							Globals.LogException("FrmSearch::lstResults_KeyDown","Could not view feed",ex.Message,ref this.parentForm.MyGlobals.Offset);
						}
						catch (Exception ex)
						{
							Globals.LogException("FrmSearch::lstResults_KeyDown","Could not view feed",ex.Message,ref this.parentForm.MyGlobals.Offset);
						}
						break;
					// Escape closes the whole search form and returns to the parent.
					case (Keys.Escape):
						this.Close();
						break;
				}
			}
			catch (Exception ex)
			{
				Globals.LogException("FrmSearch::lstResults_KeyDown",string.Empty,ex.Message,ref this.parentForm.MyGlobals.Offset);
			}
		}

		private void lstResults_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			try
			{
                if (this.isFeedSearch)
                {
                    this.FeedDetail();
                }
                else 
                {
                    this.ViewPost();
                }
			}
			catch(OutOfMemoryException ex)
			{ 
				Globals.LogException("FrmSearch::lstResults_MouseUp","Could not view feed",ex.Message,ref this.parentForm.MyGlobals.Offset);
			}
			catch (System.IO.IOException ex)
			{
				Globals.LogException("FrmSearch::lstResults_MouseUp","Could not view feed",ex.Message,ref this.parentForm.MyGlobals.Offset);
			}
			catch (Exception ex)
			{
				Globals.LogException("FrmSearch::lstResults_MouseUp","Could not view feed",ex.Message,ref this.parentForm.MyGlobals.Offset);
			}
		}

		private void mnuSubscribe_Click(object sender, System.EventArgs e)
		{
			try
			{
                // In article mode the second menu item is labelled View by DrawForm, so here it
                // opens the post instead of subscribing. Exceptions from either path end in a
                // message box.
                if (this.isFeedSearch)
                {
                    this.Subscribe();
                }
                else
                {
                    this.ViewPost();
                }
			}
			catch(Exception ex)
			{
				string message = "Could not subscribe to feed.\r\n\r\n" + ex.Message;
				DialogResult result = System.Windows.Forms.MessageBox.Show(message,"Add Feed",MessageBoxButtons.OK,MessageBoxIcon.Stop,MessageBoxDefaultButton.Button1);
			}
		}

		private void mnuSearch_Click(object sender, System.EventArgs e)
		{
			string issue = string.Empty;
			try
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                // An empty query does nothing. A non-empty one toggles: the first press searches
                // and relabels the menu "Again", and the next press returns to the query face. The
                // old results stay in the collections until the next search clears them.
                if (txtSearch.Text.Length > 0)
                {
                    if (results == false)
                    {
                        try
                        {
                            // The flag is set before the search so that DrawForm lays out the
                            // results face afterwards. The catch below restores the query face if
                            // anything fails.
                            results = true;
                            mnuSearch.Text = "Again";
                            string searchType = "feeds";
                            // The radio buttons decide both the search type sent to the server
                            // and, in RefreshUI, which collection is shown.
                            if (rdoPosts.Checked == true)
                                searchType = "posts";

                            string sXML = this.parentForm.MySync.Search(searchType, txtSearch.Text, 50);

                            XmlDocument oXML = new XmlDocument();
                            StringReader sr = new StringReader(sXML);
                            oXML.Load(sr);
                            XmlElement oRoot = oXML.DocumentElement;

                            bool sortDescending = false;
                            if (parentForm.MySettings.GetSetting("SortPostsDescendingDate", "true").ToUpper() == "TRUE")
                            {
                                sortDescending = true;
                            }
                            // Results are cleared before parsing because Parse and ParseFeeds
                            // only append. Post results are loaded into searchFauxFeed.
                            if (searchType == "posts")
                            {
                                this.searchFauxFeed.FeedItems.Clear();
                                this.searchFauxFeed.Parse(oRoot, 0, sortDescending);
                            }
                            else
                            {
                                this.feeds.Clear();
                                ParseFeeds(oRoot);
                            }

                            this.DrawForm();
                            this.RefreshUI();

                        }
                        catch (Exception ex)
                        {
                            // Undoes the switch to the results face, then rethrows so that the
                            // outer handlers set the message shown in finally.
                            results = false;
                            mnuSearch.Text = "Search";
                            DrawForm();
                            throw ex;
                        }
                    }
                    else
                    {
                        results = false;
                        mnuSearch.Text = "Search";
                        DrawForm();
                    }
                }
			}
			catch(System.Net.WebException webex)
			{
				// A WebException that carries a response means the server answered with an error,
				// so credentials are blamed. One with no response means no connection was made.
				if(webex.Response != null)
				{
					issue = "Please check your NewsGator credentials";
				}
				else
				{
					issue = "Please ensure you have a network connection";
				}
			}
			catch (Exception ex)
			{
				issue = "Search failed: + " + ex.Message + "\r\n\r\nPlease try again.";
			}
			finally
			{
				// The message is shown only when a handler above set issue. A successful search,
				// or a press that only returns to the query face, shows nothing.
				if(issue.Length > 0)
				{
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
					System.Windows.Forms.Application.DoEvents();
					DialogResult result = System.Windows.Forms.MessageBox.Show(issue,"NewsGator Go! Search",MessageBoxButtons.OK,MessageBoxIcon.Hand,MessageBoxDefaultButton.Button1);
				}
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			}
		}

		private void FeedDetail()
		{
			// A negative SelectedItem means no row is selected, so nothing happens.
			if(this.lstResults.SelectedItem >= 0)
			{
				TaskListItem t = (TaskListItem)this.lstResults.List[this.lstResults.SelectedItem];
				if(t != null)
				{
					// For feed results, Description is the trimmed feed description set in
					// AddFeedToList.
					DialogResult result = System.Windows.Forms.MessageBox.Show(t.Description,"Feed Info",MessageBoxButtons.OK,MessageBoxIcon.Information,MessageBoxDefaultButton.Button1);
				}
			}
		}

		// subscribes the selected feed item
		private void Subscribe()
		{
			if(this.lstResults.SelectedItem >= 0)
			{
				TaskListItem t = (TaskListItem)this.lstResults.List[this.lstResults.SelectedItem];
				if(t != null)
				{
					// The folder picker is modal. The chosen tree node's Tag is taken as the
					// folder ID for the new subscription.
					FrmFolders folderForm = new FrmFolders(this.parentForm);
					if(folderForm.ShowDialog() == DialogResult.OK)
					{
						System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
						try
						{
							int folderID = Convert.ToInt32(folderForm.treeView.SelectedNode.Tag);
							this.parentForm.MySync.AddSubscription(t.Url,folderID,false);
						}
						catch(Exception ex)
						{
							// Restores the cursor and disposes the picker before rethrowing, so
							// that mnuSubscribe_Click can report the error.
							System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
							System.Windows.Forms.Application.DoEvents();
							folderForm.Dispose();
							throw ex;
						}
					}
					folderForm.Dispose();
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				}
			}
		}

		/// <summary>
		/// Enables the second menu item only while results are shown, and labels it for the current
		/// search type.
		/// </summary>
		private void DrawForm()
		{
            if (results == true)
            {
                this.mnuSubscribe.Enabled = true;
                if (isFeedSearch)
                {
                    this.mnuSubscribe.Text = "Subscribe";
                }
                else
                {
                    this.mnuSubscribe.Text = "View";
                }
            }
            else
            {
                // disable subscribe menu item
                this.mnuSubscribe.Enabled = false;
            }

			if(this.results == false)
			{
				// hide results list
				this.lstResults.Visible = false;
                this.rdoPosts.Visible = true;
                this.rdoFeeds.Visible = true;

				foreach(System.Windows.Forms.Control c in this.Controls)
				{
					if(c is TextBox || c is RadioButton || c is Label)
					{
						c.Visible = true;
						// Widths keep the same margin on both sides. For example, with a 240 pixel
						// client width, a radio button at Left 3 becomes 234 wide.
						c.Width = this.ClientSize.Width - (c.Left*2);
					}
				}
				this.txtSearch.Focus();
			}
			else
			{
				this.lstResults.Visible = true;
				this.rdoPosts.Visible = false;
				this.rdoFeeds.Visible = false;

				foreach(System.Windows.Forms.Control c in this.Controls)
				{
					if(c is TextBox || c is RadioButton || c is Label)
					{
						c.Visible = false;
					}
				}

				// In results mode the list fills the whole client area, which also adapts it to a
				// new orientation.
				this.lstResults.Top = 0;
				this.lstResults.Left = 0;
				this.lstResults.Width = this.ClientSize.Width;
				this.lstResults.Height = this.ClientSize.Height;
				this.lstResults.Focus();
            
            }
            // Pumps messages so that visibility and size changes are drawn before the handler
            // continues.
            Application.DoEvents();
		}

		private void AddFeedToList(ngFeed feed)
		{
			TaskListItem t = new TaskListItem();
			string title = feed.Title;
			// The displayed title has HTML decoded and anchors removed. For feeds the same cleaned
			// text is also stored as FullTitle.
			Globals.DecodeHTML(ref title);
			Globals.RemoveAnchors(ref title);
			t.Title = title;
            t.FullTitle = title;
			t.TaskID = feed.Id.ToString();
			t.Url = feed.Link;
			t.Description = feed.Description.Trim();
			t.State = TaskListItem.state.FOLDER;
			int index = 0;
			// Inserts before the first row whose title sorts at or below the new one, so titles
			// run in descending order. For example, a list of "b","a" with "c" added gives index
			// 0.
			foreach(TaskListItem listItem in this.lstResults.List)
			{
				if(t.Title.CompareTo(listItem.Title) >= 0)
					break;
				index++;
			}
			this.lstResults.InsertItem(index,t,this.searchFauxFeed.FeedItems.Count);
		}

		// adds a feed item to the tasklist control
		private void AddFeedItemToList(ngFeedItem feedItem)
		{
			TaskListItem t = new TaskListItem();
			string title = feedItem.Title;
			Globals.DecodeHTML(ref title);
			Globals.RemoveAnchors(ref title);
			t.Title = title;
			// Unlike the feed case, FullTitle keeps the raw title, and only Title is cleaned.
			t.FullTitle = feedItem.Title;
			t.TaskID = feedItem.Id;
			t.Date = feedItem.PubDate;
			t.Url = feedItem.Link;

			string description = string.Empty;
			// Builds "author (rating)". For example, author "Ann" and rating "4" give "Ann (4)",
			// no author gives "(4)", and neither gives an empty string.
			if(feedItem.Author.Length > 0) description = feedItem.Author + " ";
			if(feedItem.NGRating.Length > 0) description = description + "(" + feedItem.NGRating + ")";
			t.Description = description.Trim();
			t.State = TaskListItem.state.UNREAD_ENABLED;
			int index = 0;
			// Inserts before the first row dated at or before the new item, so the newest items
			// come first.
			foreach(TaskListItem listItem in this.lstResults.List)
			{
				if(t.Date >= listItem.Date)
					break;
				index++;
			}
			this.lstResults.InsertItem(index,t,this.searchFauxFeed.FeedItems.Count);
		}

		// redraw the form based on any setting changes, etc.
		public void RefreshUI()
		{
			// The list is cleared first, because the Add methods only insert.
			this.lstResults.ClearList();
            if (rdoPosts.Checked == true)
            {
                foreach (ngFeedItem item in this.searchFauxFeed.FeedItems)
                {
                    this.AddFeedItemToList(item);
                }
            }
            else
            {
                foreach (ngFeed feed in this.feeds)
                {
                    this.AddFeedToList(feed);
                }
            }
		}

		// brings up a child window that displays the contents of a feed item
		private void ViewPost()
		{
			if(this.lstResults.SelectedItem >= 0)
			{
				// Only one detail form exists at a time, and any previous one is disposed before a
				// new one opens.
				if(this.frmFeedItemDetail != null)
				{
					this.frmFeedItemDetail.Dispose();
					this.frmFeedItemDetail = null;
				}

				// Uses the list's SelectedTask to index searchFauxFeed's items. The detail form
				// receives the whole item list plus the starting index, so it can move between
				// results.
				ngFeedItem f = (ngFeedItem)this.searchFauxFeed.FeedItems[this.lstResults.SelectedTask];
				this.frmFeedItemDetail = new FrmFeedItemDetail(this,this.searchFauxFeed.FeedItems,this.searchFauxFeed.FeedItems.IndexOf(f),string.Empty);
				this.frmFeedItemDetail.Show();
			}
		}

		public void FocusList()
		{
			// Public so that other forms can return focus to the results list.
			this.lstResults.Focus();
		}

		// fires up the HTML viewer in the current thread so we can trap errors that might occur
		private void ViewFullPostInBrowser()
		{
			if(this.lstResults.SelectedItem > 0)
			{
				TaskListItem f = (TaskListItem)this.lstResults.List[this.lstResults.SelectedItem];
				string url = f.Url;
				string target = string.Empty;

				// should we skweeze?
				int squeezeMethod = 0;
				bool squeezeWeb = false;
				if(this.parentForm.MySettings.GetSetting("SqueezeWebPages","false").ToUpper() == "TRUE")
				{
					squeezeWeb = true;
					squeezeMethod =  Convert.ToInt32(this.parentForm.MySettings.GetSetting("SqueezeWebPagesMethod","0"));
				}

				bool showImages = false;
				if(this.parentForm.MySettings.GetSetting("ShowImages","false").ToUpper() == "TRUE")
				{
					showImages = true;
				}


				try
				{
					// skweezing using google
					if(squeezeWeb && squeezeMethod == 1)
					{
						target = "http://www.google.com/gwt/n?_gwt_noimg=";
						if(showImages) target += "0"; else target += "1";
						target += "&u=" + Uri.EscapeDataString(url);
					}
					// skweezing using skweezer
					else if(squeezeWeb && squeezeMethod == 0)
					{
						target = "http://www.skweezer.net/skweeze.aspx?q=" + Uri.EscapeDataString(url) + "&i=";
						if(showImages) target += "1"; else target += "0";
					}
					else
					{
						target = url;
					}

					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
					ZalbeRio.GoPPC.Utils.Shell shell = new ZalbeRio.GoPPC.Utils.Shell();
					shell.Execute(target);
				}
				catch(OutOfMemoryException)
				{
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
					System.Windows.Forms.Application.DoEvents();
					string message = "This action can not be performed. Your device is running low on memory.";
					throw new Exception(message);
				}
				catch(Exception ex)
				{
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
					System.Windows.Forms.Application.DoEvents();
					string message = "Could not launch " + target + ": " + ex.Message;
					throw new Exception(message);
				}
				finally
				{
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				}
			}
		}

        void ParseFeeds(XmlElement xe)
        {
            // Walks the result XML depth-first in document order. Every element named outline, at
            // any depth, becomes an ngFeed in the feeds list.
            if (xe.Name == "outline")
            {
                // Line breaks become single spaces, and "\r\n" is replaced first so that a CRLF
                // pair yields one space, not two. If the title, description or xmlUrl attribute is
                // missing, the exception reaches mnuSearch_Click and is reported as a failed
                // search.
                string FeedTitle = xe.Attributes["title"].Value.Trim().Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");
                string FeedDescription = xe.Attributes["description"].Value.Trim().Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");
                string FeedURL = xe.Attributes["xmlUrl"].Value.Trim();

                ngFeed newFeed = new ngFeed();
                newFeed.Title = FeedTitle;
                newFeed.Description = FeedDescription;
                newFeed.Link = FeedURL;
                this.feeds.Add(newFeed);
            }
            for (int i = 0; i < xe.ChildNodes.Count; i++)
            {
                // Only element children are followed. Text, comments and other node types are
                // skipped.
                if (xe.ChildNodes[i].NodeType == XmlNodeType.Element)
                {
                    ParseFeeds((XmlElement)xe.ChildNodes[i]);
                }
            }
        }

        #region GUI
        private MainMenu mainMenu;
        private MenuItem mnuSearch;
        private MenuItem mnuSubscribe;
        private TextBox txtSearch;
        private RadioButton rdoFeeds;
        private Label lblHeading;
        private TaskListControl lstResults;
        private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
        private RadioButton rdoPosts;

        /// <summary>
        /// Raised on every change of the Feeds button, so isFeedSearch tracks it whichever radio
        /// button the user taps.
        /// </summary>
        private void rdoFeeds_CheckedChanged(object sender, EventArgs e)
        {
            this.isFeedSearch = rdoFeeds.Checked;
        }

        private void txtSearch_GotFocus(object sender, EventArgs e)
        {
            // The on-screen input panel opens only when Keyboard.IsKeyboard with the registry
            // check returns false.
            if (Keyboard.IsKeyboard(Keyboard.CheckMethod.kRegistry) == false)
            {
                inputPanel.Enabled = true;
            }
        }

        private void txtSearch_LostFocus(object sender, EventArgs e)
        {
            // Hides the input panel as soon as the query box loses focus.
            inputPanel.Enabled = false;
        }
        #endregion
    }
}

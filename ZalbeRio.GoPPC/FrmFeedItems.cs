/*
 * Lists the posts of one feed on a Windows CE form, loads them from a cached XML file, and lets
 * the user open, mark read, clip, email or play the media of each post. Load sizes the form,
 * disables the controls and calls RestorePosts, which runs RestorePostsFromCache on a worker
 * thread or inline. The worker inserts each parsed item into feed.FeedItems, then marshals
 * PostRestored for every item and AllPostsRestored at the end back to the form thread through
 * ControlInvoker. AllPostsRestored re-enables the controls and sets restoreComplete. Closing is
 * cancelled while okayToClose is false; Closer waits on restoreComplete before it closes the form.
 * Up and Down reuse this form and its feed object to show the neighbouring feeds.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ZalbeRio.GoPPC.Controls;
using ZalbeRio.GoPPC.Utils;
using ZalbeRio.NewsGatorAPI;
using ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem;
using Microsoft.WindowsCE.Forms;


namespace ZalbeRio.GoPPC
{
	public class FrmFeedItems : Form
	{
		#region Declarations
		
		/// <summary>
		/// Detail form for the selected post. ViewFeed disposes any earlier instance before it
		/// creates a new one, so at most one is held at a time.
		/// </summary>
		private FrmFeedItemDetail frmFeedItemDetail;
		/// <summary>
		/// Home form. It supplies settings, globals, the sync client and the tree-node updates. It
		/// is hidden while this form is active and shown again from Closing.
		/// </summary>
		public FrmHome parentForm;
		/// <summary>
		/// The one ngFeed this form works on. NextFeed and PreviousFeed change its Id and clear its
		/// items instead of replacing the object.
		/// </summary>
		public ngFeed feed;
		private bool twoPaneView;
		/// <summary>
		/// Expected number of posts. RestorePosts uses it as the progress bar maximum and
		/// AddFeedItemToList passes it to AddItem. NextFeed and PreviousFeed take it from the
		/// parent form.
		/// </summary>
		private int totalCount;
		/// <summary>
		/// 16x16 feed icon read from an embedded resource. It is shown in pctIcon and disposed in
		/// the final pass of Closing.
		/// </summary>
		private Bitmap rssBitmap;
		/// <summary>
		/// Thread that constructed the form. RestorePostsFromCache compares the current thread with
		/// it to decide whether it must marshal UI work through ControlInvoker.
		/// </summary>
		private readonly Thread formThread = Thread.CurrentThread;
		/// <summary>
		/// Set whenever a post's state changes here. It is passed with the feed to
		/// parentForm.UpdateTreeNode on close and on feed navigation.
		/// </summary>
		private bool persistFeed = false;
		/// <summary>
		/// Every read loop in RestorePostsFromCache checks this flag and stops parsing when it is
		/// false. RestorePosts sets it to true before each restore.
		/// </summary>
		private bool restore = true;
		/// <summary>
		/// Closing cancels the close while this is false. Every path that really closes the form
		/// sets it to true first.
		/// </summary>
		private bool okayToClose;
		private string feedFile = string.Empty;
		/// <summary>
		/// Manual-reset event that marks the end of a threaded restore. RestorePosts resets it, and
		/// AllPostsRestored or a failed thread start sets it. Closer blocks on it.
		/// </summary>
		public ManualResetEvent restoreComplete = new ManualResetEvent(false);
		/// <summary>
		/// Orientation the current layout was built for. Resize calls SizeForm only when this value
		/// changes.
		/// </summary>
		private Globals.ScreenOrientation currentOrientation;
		private ZalbeRio.GoPPC.Controls.TaskListControl lstFeedItems;
		private ControlInvoker controlInvoker = null;
		private System.Windows.Forms.Label lblHeading;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem mnuMarkAllRead;
		private System.Windows.Forms.PictureBox pctIcon;
		private System.Windows.Forms.MenuItem mnuMenu;
		private System.Windows.Forms.MenuItem mnuClipPost;
		/// <summary>
		/// Progress bar that counts restored posts. It is shown by RestorePosts and hidden by
		/// SetControlState(true).
		/// </summary>
		private System.Windows.Forms.ProgressBar pbaPostRestore;
		private System.Windows.Forms.MenuItem mnuShowReadPosts;
		private System.Windows.Forms.MenuItem mnuMedia;
		private System.Windows.Forms.MenuItem mnuMarkOlderRead;
		private System.Windows.Forms.MenuItem mnuEmail;
		private System.Windows.Forms.MenuItem mnuMarkPostReadState;
		#endregion
		#region Properties
		public TaskListControl FeedList
		{
			// Replaces only the field. The new control is not added to Controls and does not get
			// the key or mouse handlers wired in the constructor.
			set { this.lstFeedItems = value; }
			get { return this.lstFeedItems; }
		}
	
		public string FeedFile
		{
			set { this.feedFile = value; }
			get { return this.feedFile; }
		}
	
		public int TotalCount
		{
			set { this.totalCount = value; }
			get { return this.totalCount; }
		}
	
		#endregion
		public FrmFeedItems(FrmHome parentForm, string feedFile, int feedId)
		{
			// Must run first, because the code below uses the designer-created controls and
			// parentForm's settings.
			InitializeComponent();
		
			try
			{
				this.parentForm = parentForm;
				this.feedFile = feedFile;
				this.feed = new ngFeed();
				this.feed.Id = feedId;
				this.controlInvoker = new ControlInvoker(this);

				bool useDefaultThumb = false;
				// Settings are strings, so any casing of "true" enables the option, and an unset
				// key falls back to the given default "true".
				if ( parentForm.MySettings.GetSetting("UseDefaultThumbnailBitmap", "true").ToUpper () == "TRUE" ) 
				{
					useDefaultThumb = true;
				} 

				bool scrollText = false;
				if ( parentForm.MySettings.GetSetting("ScrollArticleTitle", "true").ToUpper () == "TRUE" ) 
				{
					scrollText = true;
				} 

				lstFeedItems  = new TaskListControl(useDefaultThumb, scrollText);
				lstFeedItems.Location = new Point(2,2);
				// Placeholder bounds only. SizeForm sets the real bounds on Load and on every
				// orientation change.
				lstFeedItems.Size = new Size(2,2);
				lstFeedItems.KeyDown += new KeyEventHandler(this.lstFeedItems_KeyDown);
				lstFeedItems.MouseUp += new MouseEventHandler(this.lstFeedItems_MouseUp);
				this.Controls.Add(lstFeedItems);
				
				Assembly assembly = Assembly.GetExecutingAssembly();
				
				// The resource name must match the embedded file exactly, or
				// GetManifestResourceStream returns no stream and building the bitmap fails.
				this.rssBitmap  = new System.Drawing.Bitmap (assembly.GetManifestResourceStream("ZalbeRio.GoPPC.Images.feed16x16.png"));
			}
			catch (Exception exception) 
			{
				throw exception;
			}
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
			this.lblHeading = new System.Windows.Forms.Label();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.mnuMarkAllRead = new System.Windows.Forms.MenuItem();
			this.mnuMenu = new System.Windows.Forms.MenuItem();
			this.mnuShowReadPosts = new System.Windows.Forms.MenuItem();
			this.mnuMarkPostReadState = new System.Windows.Forms.MenuItem();
			this.mnuMarkOlderRead = new System.Windows.Forms.MenuItem();
			this.mnuClipPost = new System.Windows.Forms.MenuItem();
			this.mnuEmail = new System.Windows.Forms.MenuItem();
			this.mnuMedia = new System.Windows.Forms.MenuItem();
			this.pctIcon = new System.Windows.Forms.PictureBox();
			this.pbaPostRestore = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// lblHeading
			// 
			this.lblHeading.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lblHeading.Location = new System.Drawing.Point(22, 0);
			this.lblHeading.Name = "lblHeading";
			this.lblHeading.Size = new System.Drawing.Size(202, 20);
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.mnuMarkAllRead);
			this.mainMenu.MenuItems.Add(this.mnuMenu);
			// 
			// mnuMarkAllRead
			// 
			this.mnuMarkAllRead.Text = "Mark All";
			this.mnuMarkAllRead.Click += new System.EventHandler(this.mnuMarkAllRead_Click);
			// 
			// mnuMenu
			// 
			this.mnuMenu.MenuItems.Add(this.mnuShowReadPosts);
			this.mnuMenu.MenuItems.Add(this.mnuMarkPostReadState);
			this.mnuMenu.MenuItems.Add(this.mnuMarkOlderRead);
			this.mnuMenu.MenuItems.Add(this.mnuClipPost);
			this.mnuMenu.MenuItems.Add(this.mnuEmail);
			this.mnuMenu.MenuItems.Add(this.mnuMedia);
			this.mnuMenu.Text = "Menu";
			this.mnuMenu.Popup += new System.EventHandler(this.mnuMenu_Popup);
			// 
			// mnuShowReadPosts
			// 
			this.mnuShowReadPosts.Text = "Show Read Posts";
			this.mnuShowReadPosts.Click += new System.EventHandler(this.mnuShowReadPosts_Click);
			// 
			// mnuMarkPostReadState
			// 
			this.mnuMarkPostReadState.Text = "M&ark Read";
			this.mnuMarkPostReadState.Click += new System.EventHandler(this.mnuMarkPostReadState_Click);
			// 
			// mnuMarkOlderRead
			// 
			this.mnuMarkOlderRead.Text = "Mark This and Older Read";
			this.mnuMarkOlderRead.Click += new System.EventHandler(this.mnuMarkOlderRead_Click);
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
			// mnuMedia
			// 
			this.mnuMedia.Text = "Media";
			this.mnuMedia.Click += new System.EventHandler(this.mnuMedia_Click);
			// 
			// pctIcon
			// 
			this.pctIcon.Location = new System.Drawing.Point(2, 2);
			this.pctIcon.Name = "pctIcon";
			this.pctIcon.Size = new System.Drawing.Size(16, 16);
			this.pctIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			// 
			// pbaPostRestore
			// 
			this.pbaPostRestore.Location = new System.Drawing.Point(0, 247);
			this.pbaPostRestore.Name = "pbaPostRestore";
			this.pbaPostRestore.Size = new System.Drawing.Size(240, 20);
			this.pbaPostRestore.Visible = false;
			// 
			// FrmFeedItems
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.pbaPostRestore);
			this.Controls.Add(this.pctIcon);
			this.Controls.Add(this.lblHeading);
			this.Menu = this.mainMenu;
			this.MinimizeBox = false;
			this.Name = "FrmFeedItems";
			this.Text = "NewsGator Go!";
			this.Resize += new System.EventHandler(this.FrmFeedItems_Resize);
			this.Activated += new System.EventHandler(this.FrmFeedItems_Activated);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmFeedItems_Closing);
			this.GotFocus += new System.EventHandler(this.FrmFeedItems_GotFocus);
			this.Load += new System.EventHandler(this.FrmFeedItems_Load);
			this.ResumeLayout(false);

		}
		#endregion

		#region Events

		/// <summary>
		/// Screen bounds decide the orientation: wider than tall is landscape. For example, 320x240
		/// is landscape and 240x320 is portrait. The layout is rebuilt only when the orientation
		/// differs from the stored one. A low-memory failure shows a message box and any other
		/// exception is ignored.
		/// </summary>
		private void FrmFeedItems_Resize(object sender, System.EventArgs e)
		{
			Globals.ScreenOrientation orientation;
			string message;
			
			try
			{
				orientation = Globals.ScreenOrientation.Portrait;
				if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
				{
					orientation = Globals.ScreenOrientation.Landscape;
				}
			
				if (orientation != this.currentOrientation)
				{
					this.currentOrientation = orientation;
					this.SizeForm();
				}
			}
			catch (OutOfMemoryException)
			{
				message = "This action can not be performed. Your device is running low on memory.";
				MessageBox.Show(message, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
			catch (Exception)
			{
			}
		}

		private void FrmFeedItems_GotFocus(object sender, System.EventArgs e)
		{
			try
			{
				// Passes focus on to the list so that key presses reach lstFeedItems_KeyDown
				// instead of the form.
				if (this.lstFeedItems.Enabled)
				{
					this.lstFeedItems.Focus();
				}  
			}
			catch (Exception)
			{
			}
		}

		private void FrmFeedItems_Activated(object sender, System.EventArgs e)
		{
			// Closing shows the parent again in its finally block, so the two events keep exactly
			// one of the forms visible.
			this.parentForm.Hide();
		}

		/// <summary>
		/// Steps run in a fixed order: work out the orientation, lay out the form, set the icon and
		/// the menu text, disable the controls, then start a threaded restore. Any failure except
		/// low memory closes the form, and okayToClose is set first so Closing does not cancel that
		/// close.
		/// </summary>
		private void FrmFeedItems_Load(object sender, EventArgs e)
		{
			bool showReadPosts;
			string message;

			try
			{
				Cursor.Current = Cursors.WaitCursor;
		
				// Seeds currentOrientation before the first layout, so later Resize events rebuild
				// the layout only on a real change.
				currentOrientation = Globals.ScreenOrientation.Portrait;
				if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
				{
					currentOrientation = Globals.ScreenOrientation.Landscape;
				}

				SizeForm();

				try
				{
					pctIcon.Visible = true;
					pctIcon.Image = rssBitmap;
				}
				catch (Exception ex)
				{
					throw ex;
				}

				showReadPosts = false;
				if ( parentForm.MySettings.GetSetting("ShowReadPosts", "true").ToUpper () == "TRUE" )
				{
					showReadPosts = true;
				}
				
				// The menu item shows the action it will perform, so when read posts are shown it
				// offers to hide them.
				if (showReadPosts)
				{
					mnuShowReadPosts.Text = "Hide Read Posts";
				}
				else
				{
					mnuShowReadPosts.Text = "Show Read Posts";
				}

				// The controls stay disabled until the worker's AllPostsRestored calls
				// SetControlState(true). This stops the user from acting on a half-filled list.
				this.SetControlState(false);
				this.RestorePosts(true);
			}
			catch (OutOfMemoryException)
			{
				message = "This action can not be performed. Your device is running low on memory.";
				MessageBox.Show(message, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
			catch (Exception)
			{
				okayToClose  = true;
				this.Close();
			}
			finally 
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Closing runs in two passes. The first pass, with okayToClose false, cancels the close
		/// and starts Closer. Closer waits for any restore to finish and then calls CloseForm on
		/// the form thread, which sets okayToClose and calls Close again. The second pass hands the
		/// feed back to the parent and releases the bitmap and the list resources. The finally
		/// block shows parentForm on both passes.
		/// </summary>
		private void FrmFeedItems_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				if (!okayToClose)
				{
					e.Cancel = true;
					Thread thread = new Thread(new ThreadStart(this.Closer));
					thread.Start();
				}
				else
				{
					/* if this FrmFeedItems has updated the POST data, then we need to make
					 * sure we pass the feed id to UpdateTree node because it is the one that
					 * updates the count.  
					 */ 
					if ( this.feed.FeedItems.Count > 0 ) 
					{
						parentForm.UpdateTreeNode (this.feed, this.persistFeed);
					}
		
					if (rssBitmap != null)
					{
						rssBitmap.Dispose();
					}
					// Runs only on the real close, after the feed has been handed back, so the
					// list is not torn down while the form may still be shown.
					lstFeedItems.Cleanup();
				} 
			}
			catch (Exception)
			{
			}
			finally 
			{
				this.parentForm.Show();
			}
		}

		/// <summary>
		/// Key map: Enter opens the post; Escape starts the same Closer path as a cancelled close;
		/// A or Left toggles read state; C or Right clips; S or H toggles showing read posts; Up
		/// and Down move to the previous or next feed. Keys not listed are ignored.
		/// </summary>
		private void lstFeedItems_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			ngFeedItem feedItem;
			string message;
			string key;
			Thread thread;
		
			key = string.Empty;
			try
			{
				switch (e.KeyCode)
				{
					case Keys.Enter:
						// Errors when opening a post are only logged. The general case also tries
						// to add the feed title and post id to the log text, and it drops that
						// extra detail if the lookup itself fails.
						try
						{
							Cursor.Current = Cursors.WaitCursor;
							this.ViewFeed();
						}
						catch (OutOfMemoryException exception)
						{
							Globals.LogException("FrmFeedItem::lstFeedItems_KeyDown", "Could not view feed", exception.Message, ref parentForm.MyGlobals.Offset);
						}
						catch (IOException exception)
						{
							Globals.LogException("FrmFeedItem::lstFeedItems_KeyDown", "Could not view feed", exception.Message, ref parentForm.MyGlobals.Offset);
						}
						catch (Exception exception)
						{
							try
							{
								// Throughout this form, SelectedTask indexes feed.FeedItems and
								// SelectedItem indexes the rows of lstFeedItems.List. The two can
								// differ once separator rows or hidden read posts are involved.
								feedItem = (ngFeedItem) feed.FeedItems[lstFeedItems.SelectedTask];
								key = "feed = " + feed.Title + " postId = " + feedItem.Id;
							}
							catch
							{
							}
							Globals.LogException("FrmFeedItem::lstFeedItems_KeyDown", "Could not view feed " + key, exception.Message, ref parentForm.MyGlobals.Offset);
						}
						finally 
						{
							Cursor.Current = Cursors.Default;
						}
						break;

					case Keys.Escape:
						thread = new Thread(new ThreadStart(this.Closer));
						thread.Start();
						break;

					case Keys.A:
					case Keys.Left:
						this.ToggleReadState();
						break;

					case Keys.C:
					case Keys.Right:
						this.ClipPost();
						break;

					case Keys.S:
					case Keys.H:
						this.mnuShowReadPosts_Click(this, null);
						break;

					case Keys.Up:
						try
						{
							Cursor.Current = Cursors.WaitCursor;
							// This is the same lock that FetchFeed takes while it reads the feed,
							// so feed switching and a fetch do not overlap on this object.
							lock(this)
							{
								// Navigation runs unthreaded, so the items are inserted without
								// any PostRestored calls. RefreshUI(true, ...) therefore builds
								// the list from scratch, and SetControlState(true) re-enables what
								// PreviousFeed disabled. When there is no previous feed, the form
								// closes and the home form returns.
								if (this.PreviousFeed(false))
								{
									this.SetControlState(true);
									this.RefreshUI(true, false, -1);
								}
								else
								{
									okayToClose = true;
									this.Close();
								}
							}
						}
						catch (OutOfMemoryException exception)
						{
							message = "This action can not be performed. Your device is running low on memory.";
							MessageBox.Show(message, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
							Globals.LogException("FrmFeedItem::lstFeedItems_KeyDown", "Could not view feed", exception.Message, ref parentForm.MyGlobals.Offset);
						}
						catch (Exception exception)
						{
							// Any other failure during navigation is logged and then closes the
							// form, because by then the feed may be half switched.
							Globals.LogException("FrmFeedItem::lstFeedItems_KeyDown", "Could not view feed", exception.Message, ref parentForm.MyGlobals.Offset);
							okayToClose  = true;
							this.Close();
						}
						finally 
						{
							Cursor.Current = Cursors.Default;
						}
						break;

					case Keys.Down:
						try
						{
							Cursor.Current = Cursors.WaitCursor;
							lock(this)
							{
								// Mirrors the Up branch: on success the list is rebuilt from the
								// restored items, and when there is no next feed the form closes.
								if (this.NextFeed(false))
								{
									this.SetControlState(true);
									this.RefreshUI(true, false, -1);
								}
								else
								{
									okayToClose  = true;
									this.Close();
								}
							}
						}
						catch (OutOfMemoryException exception)
						{
							message = "This action can not be performed. Your device is running low on memory.";
							MessageBox.Show(message, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
							Globals.LogException("FrmFeedItem::lstFeedItems_KeyDown", "Could not view feed", exception.Message, ref parentForm.MyGlobals.Offset);
						}
						catch (Exception exception)
						{
							Globals.LogException("FrmFeedItem::lstFeedItems_KeyDown", "Could not view feed", exception.Message, ref parentForm.MyGlobals.Offset);
							okayToClose  = true;
							this.Close();
						}
						finally
						{
							Cursor.Current = Cursors.Default;
						}
						break;
				}
			}
			catch(Exception exception)
			{
				Globals.LogException("FrmFeedItem::lstFeedItems_KeyDown", string.Empty, exception.Message, ref this.parentForm.MyGlobals.Offset);
			}
		}

		/// <summary>
		/// Every mouse-up on the list opens the selected post, with the same logging as the Enter
		/// key.
		/// </summary>
		private void lstFeedItems_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			ngFeedItem feedItem;
			string key;

			try
			{
				try
				{
					Cursor.Current = Cursors.WaitCursor;
					this.ViewFeed();
				}
				catch (OutOfMemoryException exception)
				{
					Globals.LogException("FrmFeedItem::lstFeedItems_MouseUp", "Could not view feed", exception.Message, ref parentForm.MyGlobals.Offset);
				}
				catch (IOException exception)
				{
					Globals.LogException("FrmFeedItem::lstFeedItems_MouseUp", "Could not view feed", exception.Message, ref parentForm.MyGlobals.Offset);
				}
				catch (Exception exception)
				{
					key = string.Empty; 
					try
					{
						feedItem = (ngFeedItem) this.feed.FeedItems[this.lstFeedItems.SelectedTask];
						key = "feed = " + this.feed.Title + " postId = " + feedItem.Id;
					}
					catch
					{
					}
					Globals.LogException("FrmFeedItem::lstFeedItems_MouseUp", "Could not view feed " + key, exception.Message, ref this.parentForm.MyGlobals.Offset);
				}
			}
			finally 
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Flips the stored ShowReadPosts setting and relabels the menu item to the opposite
		/// action. The list is then rebuilt so read posts appear or disappear. saveChanges is false
		/// because no post changed state.
		/// </summary>
		private void mnuShowReadPosts_Click(object sender, EventArgs e)
		{
			bool showReadPosts;

			showReadPosts = false;
			if ( parentForm.MySettings.GetSetting("ShowReadPosts", "true").ToUpper () == "TRUE" ) 
			{
				showReadPosts = true;
			}

			if (showReadPosts )
			{
				parentForm.MySettings.SetSetting("ShowReadPosts", "false");
				mnuShowReadPosts.Text = "Show Read Posts";
			}
			else
			{
				parentForm.MySettings.SetSetting("ShowReadPosts", "true");
				mnuShowReadPosts.Text = "Hide Read Posts";
			}

			this.RefreshUI(true, false, -1);
		}

		private void mnuMarkPostReadState_Click(object sender, EventArgs e)
		{
			string message;
			
			try
			{
				// Each menu handler wraps one action. A low-memory failure shows a message box and
				// is logged; any other failure is only logged.
				this.ToggleReadState();
			}
			catch(OutOfMemoryException exception)
			{
				message = "This action can not be performed. Your device is running low on memory.";
				MessageBox.Show(message, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				Globals.LogException("FrmFeedItem::mnuMarkPostReadState_Click", string.Empty, exception.Message, ref parentForm.MyGlobals.Offset);
			}
			catch (Exception exception)
			{
				Globals.LogException("FrmFeedItem::mnuMarkPostReadState_Click", string.Empty, exception.Message, ref parentForm.MyGlobals.Offset);
			}
		}

		private void mnuMarkOlderRead_Click(object sender, EventArgs e)
		{
			string message;
		
			try
			{
				this.MarkArticleAndOlderRead();
			}
			catch (OutOfMemoryException exception)
			{
				message = "This action can not be performed. Your device is running low on memory.";
				MessageBox.Show(message, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				Globals.LogException("FrmFeedItem::mnuMarkOlderRead_Click", string.Empty, exception.Message, ref parentForm.MyGlobals.Offset);
			}
			catch (Exception exception)
			{
				Globals.LogException("FrmFeedItem::mnuMarkOlderRead_Click", string.Empty, exception.Message, ref parentForm.MyGlobals.Offset);
			}
		}
		
		private void mnuClipPost_Click(object sender, EventArgs e)
		{
			string	message;

			try
			{
				this.ClipPost();
			}
			catch(OutOfMemoryException exception)
			{
				message = "This action can not be performed. Your device is running low on memory.";
				MessageBox.Show(message, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				Globals.LogException("FrmFeedItem::mnuClipPost_Click", string.Empty, exception.Message, ref parentForm.MyGlobals.Offset);
			}
			catch (Exception exception)
			{ 
				Globals.LogException("FrmFeedItem::mnuClipPost_Click", string.Empty, exception.Message, ref parentForm.MyGlobals.Offset);
			}
		}
		
		private void mnuEmail_Click(object sender, EventArgs e)
		{
			string message;

			try
			{
				this.EmailPost();
			}
			catch(OutOfMemoryException exception)
			{
				message = "This action can not be performed. Your device is running low on memory.";
				MessageBox.Show(message, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				Globals.LogException("FrmFeedItem::mnuEmail_Click", string.Empty, exception.Message, ref parentForm.MyGlobals.Offset);
			}
			catch (Exception exception)
			{ 
				// Unlike most of the other menu wrappers, a failure here is shown to the user
				// together with the exception text.
				message = "Your email was not sent: " + exception.Message ;
				MessageBox.Show(message, "Email Error", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				Globals.LogException("FrmFeedItem::mnuClipPost_Click", string.Empty, exception.Message, ref parentForm.MyGlobals.Offset);
			}
		}
		
		private void mnuMedia_Click(object sender, EventArgs e)
		{
			string message;

			try
			{
				this.MediaAction();
			}
			catch(OutOfMemoryException exception)
			{
				message = "This action can not be performed. Your device is running low on memory.";
				MessageBox.Show(message, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				Globals.LogException("FrmFeedItem::mnuMedia_Click", string.Empty, exception.Message, ref parentForm.MyGlobals.Offset);
			}
			catch (Exception exception)
			{ 
				message = "This action can not be performed. Please try again: + " + exception.Message + ".";
				MessageBox.Show(message, "Media Error", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				Globals.LogException("FrmFeedItem::mnuMedia_Click", string.Empty, exception.Message, ref parentForm.MyGlobals.Offset);
			}
		}


		/// <summary>
		/// Sets up the submenu for the selected post each time it opens. It chooses the read or
		/// unread label, enables Clip only for posts not yet clipped, and picks a Media label that
		/// matches the branch MediaAction will take for the media's current state.
		/// </summary>
		private void mnuMenu_Popup(object sender, EventArgs e)
		{
			ngFeedItem feedItem;
			string message;
			
			try
			{
				// Media starts disabled and is enabled again only for a selected post that has
				// media. With no selection it therefore stays off along with Mark and Clip.
				this.mnuMedia.Enabled = false;

				if (lstFeedItems.SelectedItem >= 0)
				{
					Cursor.Current = Cursors.WaitCursor;
					feedItem = (ngFeedItem) feed.FeedItems[lstFeedItems.SelectedTask];

					if (feedItem.Read)
					{
						mnuMarkPostReadState.Text = "M&ark Unread";
					}
					else
					{
						mnuMarkPostReadState.Text = "M&ark Read";   
					}

					if (!feedItem.Clipped)
					{
						mnuClipPost.Enabled = true;
					}
					else
					{
						mnuClipPost.Enabled = false;
					}

					mnuMarkPostReadState.Enabled = true;

					if (feedItem.Media != null)
					{
						this.mnuMedia.Enabled = true;
						this.mnuMedia.Text = "Play Media";
						bool contentMediaOnly = false;
						// Content-only media is a post whose enclosure length is zero or less and
						// whose first media:content entry has no positive file size. For example,
						// Length -1 with ContentFilesize -1 is content-only, so the label stays
						// "Play Media" and MediaAction streams it instead of downloading.
						if ( feedItem.Media.Length <= 0  &&
							feedItem.Media.YahooMedia.Count > 0 )
						{
							ngYahooMedia yahooMedia = (ngYahooMedia) feedItem.Media.YahooMedia[0];
							if ( yahooMedia.ContentFilesize <= 0 )
								contentMediaOnly = true;
						}

						// The COMPLETE state also leaves "Play Media". These texts must stay in
						// step with the state branches in MediaAction.
						if ( false == contentMediaOnly )
						{
							// if downloading, display "Stop Download"
							if (feedItem.Media.State == ngMediaFetch.MediaState.IN_PROCESS)
							{
								this.mnuMedia.Text = "Stop Download";
							}
								//	if not downloaded, display "Get Media"
							else if (feedItem.Media.State == ngMediaFetch.MediaState.NOT_STARTED)
							{
								this.mnuMedia.Text = "Get Media";
							}
								//	if partial or unknown length, display "Start Download"
							else if (feedItem.Media.State == ngMediaFetch.MediaState.STOPPED
								|| feedItem.Media.State == ngMediaFetch.MediaState.UNKNOWN_LENGTH)
							{
								this.mnuMedia.Text = "Start Download";
							}
						}
					}
				}
				else
				{
					mnuMarkPostReadState.Enabled = false;
					mnuClipPost.Enabled = false;
				}
			}
			catch(OutOfMemoryException exception)
			{
				message = "This action can not be performed. Your device is running low on memory.";
				MessageBox.Show(message, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				Globals.LogException("FrmFeedItem::mnuMenu_Popup", string.Empty, exception.Message, ref parentForm.MyGlobals.Offset);
			}
			catch (Exception exception)
			{ 
				Globals.LogException("FrmFeedItem::mnuMenu_Popup", string.Empty, exception.Message, ref parentForm.MyGlobals.Offset);
			}
			finally 
			{
				Cursor.Current = Cursors.Default;
			}
		}


		private void mnuMarkAllRead_Click(object sender, EventArgs e)
		{
			bool allRead;
			string message;

			try
			{
				Cursor.Current = Cursors.WaitCursor;
				/*
				* We want to check first if there are any unread item. If there are
				* then we want to mark all Read. However, if all item are Read, then we need
				* to toogle the entire state back to UnRead.
				*/
				allRead = true;
			
				// Stops at the first unread post, because one unread post is enough to choose the
				// mark-read branch.
				foreach (ngFeedItem feedItem in this.feed.FeedItems)
				{
					if (!feedItem.Read)
					{
						allRead  = false;
						break;
					}
				}
			
				if (allRead)
				{
					// Every post is queued with AddToUpdatedPosts here, because each one changes
					// from read to unread.
					foreach(ngFeedItem feedItem in this.feed.FeedItems)
					{
						feedItem.Read = false;
						parentForm.MyGlobals.AddToUpdatedPosts(feed.Id.ToString(), feedItem);
					}
				
					foreach (TaskListItem listItem in this.lstFeedItems.List)
					{
						listItem.State = ZalbeRio.GoPPC.Controls.TaskListItem.state.UNREAD_ENABLED;
					}
				}
				else
				{
				
					// Only posts that really change are queued, so posts that were already read
					// are not sent again.
					foreach(ngFeedItem feedItem in this.feed.FeedItems)
					{
						if (!feedItem.Read)
						{
							feedItem.Read = true;
							parentForm.MyGlobals.AddToUpdatedPosts(this.feed.Id.ToString(),
								feedItem);
						}
					}
				
					foreach (TaskListItem listItem in lstFeedItems.List)
					{
						listItem.State = ZalbeRio.GoPPC.Controls.TaskListItem.state.READ_ENABLED;
					}
				}
				
				// Selection goes back to the first row, because the rebuild below can remove rows
				// and leave the old index pointing at the wrong row or past the end.
				if (this.feed.FeedItems.Count > 0)
				{
					this.lstFeedItems.SelectedItem = 0;
				}
				// A rebuild is needed, because with read posts hidden every row marked read must
				// disappear. saveChanges sets persistFeed.
				this.RefreshUI(true, true, -1);
			}
			catch(OutOfMemoryException exception)
			{
				message = "This action can not be performed. Your device is running low on memory.";
				MessageBox.Show(message, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				Globals.LogException("FrmFeedItem::mnuMenu_Popup", string.Empty, exception.Message, ref parentForm.MyGlobals.Offset);
			}
			catch (Exception exception)
			{ 
				Globals.LogException("FrmFeedItem::mnuMenu_Popup", string.Empty, exception.Message, ref parentForm.MyGlobals.Offset);
			}
			finally 
			{
				Cursor.Current = Cursors.Default;
			}
		}
		#endregion

        #region Handlers
        /// <summary>
        /// Takes object[] to match MethodCallInvoker, so it can be marshalled onto the form thread.
        /// arguments[0] must be a TaskListItem that is already in the list.
        /// </summary>
        public void RemoveListItem(object [] arguments)
		{
			TaskListItem listItem;

			listItem = (TaskListItem) arguments[0];

			lstFeedItems.RemoveItem(listItem);
		}

		/// <summary>
		/// Has an EventHandler signature so it can be attached to events. It repaints only while
		/// the list is visible.
		/// </summary>
		public void InvalidateList(object sender, EventArgs e)
		{
			try
			{
				if (lstFeedItems.Visible)
				{
					lstFeedItems.Invalidate();
				}
			}
			catch (Exception exception)
			{
				Globals.LogException("FrmFeedItem::InvalidateList", string.Empty, exception.Message, ref parentForm.MyGlobals.Offset);
			}
		}
		#endregion


		#region Public Methods

		/// <summary>
		/// Moves to the feed after the current one. By default it first marks every post of the
		/// current feed read and pushes the counts to the parent tree. If the parent has a next
		/// feed, the heading shows the new title at once, the feed id, file and count are swapped,
		/// the items and rows are cleared, the controls are disabled and a restore starts. It
		/// returns false, with the current feed still loaded, when no next feed exists. After an
		/// unthreaded call the caller must re-enable the controls and rebuild the list.
		/// </summary>
		public bool NextFeed (bool threaded)
		{
			bool retCode;
			int feedId, totalCount;
			string feedFile, feedTitle;
			ngTreeNode node;
			
			retCode = false;
			feedId = -1;
			feedFile = string.Empty;
			feedTitle = string.Empty;
			totalCount = -1;
			node = null;
			
			/* when navigating away, mark every item of the current feed as read
			 */
			if ( parentForm.MySettings.GetSetting("MarkFeedReadOnNavigation", "true").ToUpper () == "TRUE" )
			{
				this.persistFeed = true;

				foreach(ngFeedItem feedItem in this.feed.FeedItems)
				{
					if (!feedItem.Read)
					{
						feedItem.Read = true;
						parentForm.MyGlobals.AddToUpdatedPosts(this.feed.Id.ToString(), feedItem);
					}
				}
				foreach (TaskListItem listItem in this.lstFeedItems.List)
				{
					listItem.State = ZalbeRio.GoPPC.Controls.TaskListItem.state.READ_ENABLED;
				}
				/* immediate update of Items Count */
				if (this.feed.FeedItems.Count > 0)
				{
					// Updates the tree counts before switching, because feed.FeedItems is cleared
					// a few lines below.
					parentForm.UpdateTreeNode (this.feed, this.persistFeed);
				}
			}
			
			if (parentForm.GetNextFeed(this.feed.Id, ref node, ref feedId, ref feedFile, ref feedTitle, ref totalCount))
			{
				this.PostBeginRestore(feedTitle);
				
				retCode = true;
				this.feedFile = feedFile;
				this.feed.Id = feedId;
				this.totalCount = totalCount;

				this.feed.FeedItems.Clear();
				this.lstFeedItems.ClearList();
				this.SetControlState(false);
				this.RestorePosts(threaded);

				if (!threaded)
				{
					// An unthreaded restore runs on the form thread, so the TITLE handler in
					// RestorePostsFromCache does not update the heading. This call replaces the
					// title from the parent with the one read from the file.
					this.PostBeginRestore(this.feed.Title);
				}
			}
			return retCode;
		}

		/// <summary>
		/// Same steps as NextFeed, except that posts are not marked read on leaving. The tree node
		/// of the current feed is updated only after a previous feed has been found.
		/// </summary>
		public bool PreviousFeed(bool threaded)
		{
			bool retCode;
			int feedId, totalCount;
			string feedFile, feedTitle;
			ngTreeNode node;

			retCode = false;
			feedId = -1;
			feedFile = string.Empty;
			feedTitle = string.Empty;
			totalCount = -1;
			node = null;

			if (parentForm.GetPreviousFeed(this.feed.Id, ref node, ref feedId, ref feedFile, ref feedTitle, ref totalCount))
			{
				this.PostBeginRestore(feedTitle);
				/* if no new items, we done even need to update syncdate */
				if (this.feed.FeedItems.Count > 0)
				{
					/* this updates last sync on the parent tree node so if a user comes
					 * back to it during the session, it wil show the proper numbers.  that is,
					 * they haven't read anything so it should still display unread count
					 */
					parentForm.UpdateTreeNode(this.feed, this.persistFeed);
				}

				retCode = true;
				this.feedFile = feedFile;
				this.feed.Id = feedId;
				this.totalCount = totalCount;

				this.feed.FeedItems.Clear();
				this.lstFeedItems.ClearList();
				this.SetControlState(false);
				this.RestorePosts(threaded);

				if (!threaded)
				{
					this.PostBeginRestore(this.feed.Title);
				}
			}
			return retCode;
		}

		/// <summary>
		/// Runs on its own thread. WaitOne has no timeout, so the close waits until restoreComplete
		/// is set, which holds it back until any threaded restore ends. The close itself is
		/// marshalled to the form thread.
		/// </summary>
		private void Closer()
		{
			Cursor.Current = Cursors.WaitCursor;
			restoreComplete.WaitOne();
			ControlInvoker invoker =  new ControlInvoker(this);
			invoker.Invoke(new MethodCallInvoker(this.CloseForm), new object[0]);
		}

		/// <summary>
		/// The arguments are ignored; the object[] parameter only matches MethodCallInvoker.
		/// Setting okayToClose lets the second Closing pass go through.
		/// </summary>
		public void CloseForm(object[] arguments)
		{
			try
			{
				Cursor.Current = Cursors.Default;
				okayToClose  = true;
				this.Close();
			}
			catch (Exception exception)
			{
				Globals.LogException("FrmFeedItem::CloseForm", string.Empty, exception.Message, ref parentForm.MyGlobals.Offset);
			}
		}

		#endregion
		
		#region Private Methods
		/// <summary>
		/// Shortens a string to fit the client width minus space, assuming every character has the
		/// same average width. For example: 40 characters measuring 300 px, client width 240 and
		/// space 22 give a 218 px limit; 40*218/300 = 29.07 rounds to 29; the first 26 characters
		/// are kept, trimmed and followed by "...".
		/// </summary>
		private StringBuilder AjustString(string inString, Font font, int space)
		{
			StringBuilder retString;
			float stringWidth;
			float maxDisplayWidth;
			float displayPct;
			
			retString  = new StringBuilder();
			
			Graphics graphics = this.CreateGraphics();
			stringWidth = graphics.MeasureString(inString, font).Width;
			graphics.Dispose();
			maxDisplayWidth = this.ClientSize.Width - space;
			
			if (stringWidth > maxDisplayWidth)
			{
				displayPct = inString.Length * maxDisplayWidth / stringWidth;
				retString.Append(inString.Substring(0, System.Convert.ToInt32(displayPct) - 3).Trim());
				retString.Append("...");
			}
			else
			{
				retString.Append(inString);
			}
			return retString;
		}

		

		/// <summary>
		/// Public, so code outside this form can show the low-storage warning for media downloads.
		/// </summary>
		public void ShowMediaInsufficientStorageMessage()
		{
			string message;
			message = "There is not enough free space to download this media file.";
			MessageBox.Show(message, "Meida Error", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// Performs the one media action that matches the selected post, the same choice
		/// mnuMenu_Popup reflects in its label. A missing storage location only shows a message.
		/// Otherwise the action is one of: stream content-only media, stop a running download,
		/// start or resume one, or play a finished file. An existing fetcher for the post is
		/// reused; if none exists, a new one is created and registered with the parent's download
		/// callbacks.
		/// </summary>
		private void MediaAction()
		{
			string storageLocation;
			string message, mediaFile, mediaUrl;
			ngFeedItem feedItem;
			long mediaLength = 0;

			if (lstFeedItems.SelectedItem >= 0)
			{	
				storageLocation = parentForm.MySettings.GetSetting("EnclosureStorage", string.Empty);
				if ( storageLocation.Length == 0 )
				{
					Cursor.Current = Cursors.Default;
					// Pumps pending messages so the cursor reset is applied before the modal
					// message box opens.
					Application.DoEvents();
					message = "You need to specify a storage location for your media.\r\n\r\nWe recommend using an external storage card.  Go to the application settings menu to set this up.";
					MessageBox.Show(message, "Media", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
				}
				else
				{
					char[] splitChar = {','};
					string[] arrCollectionArticle = storageLocation.Split(splitChar);
					// The setting holds a comma-separated value and only the last part is used as
					// the folder. For example "x,y" gives "y", and a value with no comma is used
					// whole.
					storageLocation = arrCollectionArticle[arrCollectionArticle.Length-1];

					feedItem = (ngFeedItem) feed.FeedItems[lstFeedItems.SelectedTask];
					mediaUrl = string.Empty;
					mediaFile = string.Empty;
					mediaLength = 0;

					if (feedItem.Media != null)
					{
						bool contentMediaOnly = false;
						if ( feedItem.Media.Length <= 0  &&
							feedItem.Media.YahooMedia.Count > 0 )
						{
							ngYahooMedia yahooMedia = (ngYahooMedia) feedItem.Media.YahooMedia[0];
							if ( yahooMedia.ContentFilesize <= 0 )
								contentMediaOnly = true;
						}

						if ( false == contentMediaOnly )
						{
							// The local file name is the part of the URL after the last '/'. For
							// example ".../a/ep1.mp3" gives "ep1.mp3". A URL with no '/' gives
							// LastIndexOf -1, so the whole URL is used.
							int segmentStart = feedItem.Media.Url.LastIndexOf("/");
							mediaFile = feedItem.Media.Url.Substring(segmentStart + 1);
							mediaUrl = feedItem.Media.Url;
							mediaLength = feedItem.Media.Length;
				
							ngMediaFetch mediaFetcher = null;
							// Fetchers are kept in globals by post id, so a download started
							// earlier, even from another form instance, is found again here
							// instead of being started twice.
							mediaFetcher = parentForm.MyGlobals.GetMedia(feedItem.Id);
							bool newFetcher = false;
							if (mediaFetcher == null)
							{
								newFetcher = true;
								try
								{
									mediaFetcher = new ngMediaFetch(feed.Id, feedItem.Id, storageLocation, mediaFile, mediaUrl , mediaLength);
									mediaFetcher.GetMediaDownloadHandler = new ngMediaFetch.MEDIA_DOWNLOAD_UPDATE(parentForm.DownloadUpdate);
									mediaFetcher.GetMediaDownloadFailHandler = new ngMediaFetch.MEDIA_DOWNLOAD_FAIL(parentForm.DownloadFail);
									mediaFetcher.GetMediaDownloadCompleteHandler = new ngMediaFetch.MEDIA_DOWNLOAD_COMPLETE(parentForm.DownloadComplete);
									mediaFetcher.GetMediaDownloadStopHandler = new ngMediaFetch.MEDIA_DOWNLOAD_STOP(parentForm.DownloadStop);
									mediaFetcher.GetMediaDownloadStartHandler = new ngMediaFetch.MEDIA_DOWNLOAD_START(parentForm.DownloadStart);
									mediaFetcher.GetMediaDownloadSizeExceptionHandler = new ngMediaFetch.MEDIA_DOWNLOAD_SIZE_EXCEPTION(parentForm.DownloadSizeException);
									parentForm.MyGlobals.AddMedia(feedItem.Id, mediaFetcher);
								}
								catch (Exception exception)
								{
									throw exception;
								}
							}
							if (feedItem.Media.State == ngMediaFetch.MediaState.IN_PROCESS)
							{
								mediaFetcher.Stop();
								return;
							}
							
							//	Start Download
							if (feedItem.Media.State == ngMediaFetch.MediaState.STOPPED
								|| feedItem.Media.State == ngMediaFetch.MediaState.UNKNOWN_LENGTH)
							{
								mediaFetcher.Start();
								return;
							}
							else if (feedItem.Media.State == ngMediaFetch.MediaState.NOT_STARTED)
							{
								// A NOT_STARTED download is started only by a fetcher created in
								// this call. An existing fetcher in that state is left alone.
								if ( true == newFetcher )
									mediaFetcher.Start();
								return;
							}
							
							//  Play Media
							if (feedItem.Media.State == ngMediaFetch.MediaState.COMPLETE)
							{
								// The file is expected at the storage folder joined with the file
								// name taken from the URL, the same folder and name the fetcher
								// was created with.
								PlayMedia (feedItem, storageLocation + @"\" + mediaFile);
								return;
							}
						}
						else
						{
							StreamMedia(feedItem);
							return;
						}
				
					}//end if (feedItem.Media != null)
				}
			}
		}

		public void StreamMedia(ngFeedItem feedItem)
		{
			try
			{
				ngYahooMedia yahooMedia = (ngYahooMedia) feedItem.Media.YahooMedia[0];
				Shell shell = new Shell();
			
				if (yahooMedia.StreamingUrl.StartsWith("http://"))
				{
					feedItem.EnclosureViewCount += 1;
					this.persistFeed = true;
					parentForm.MyGlobals.AddToUpdatedPosts(this.feed.Id.ToString(),feedItem);
					shell.Execute(yahooMedia.StreamingUrl);
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}
		
		/// <summary>
		/// The view is counted, persistFeed is set and the post is queued before the shell launch.
		/// A failed launch is rethrown, but the count has already changed.
		/// </summary>
		public void PlayMedia(ngFeedItem feedItem, string file)
		{
			try
			{
				feedItem.EnclosureViewCount += 1;
				this.persistFeed = true;
				parentForm.MyGlobals.AddToUpdatedPosts(this.feed.Id.ToString(),feedItem);
				Shell shell = new Shell(); 
				shell.Execute(file);
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Clips the selected post if it is not clipped yet. FolderId -1 means "do not clip". With
		/// a quick-clip folder set (0 or more) the user only confirms; otherwise a folder dialog
		/// supplies the folder from the selected node's Tag. Declining, cancelling or selecting
		/// nothing leaves -1 and nothing changes.
		/// </summary>
		private void ClipPost()
		{
			ngFeedItem feedItem;
			
			if (lstFeedItems.SelectedItem >= 0)
			{
				feedItem =  (ngFeedItem) feed.FeedItems[lstFeedItems.SelectedTask];
				if (!feedItem.Clipped)
				{
					ClippedPost post = new ClippedPost();
					post.PostId = feedItem.Id;
					post.FolderId = -1;
					
					/* is there a quick clip folder */
					int quickClipFolderId = System.Convert.ToInt32 ( 
								parentForm.MySettings.GetSetting("QuickClipFolderId", "-1"));
					
					/* if there is - find it */
					if ( quickClipFolderId >= 0 ) 
					{
						/* ask if user if wants to clip to
						 * the quick clip Folder
						 */ 
						string noFolderMessage = "Are you sure you want to clip this post?";
				
						DialogResult getNewFolder = 
								MessageBox.Show(noFolderMessage, "Clip Post", 
								MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
					
						if ( getNewFolder == DialogResult.Yes )
						{
							// Reads the same setting again. It was just found to be 0 or more, so
							// the default "0" applies only if the setting changed in between.
							post.FolderId = System.Convert.ToInt32 ( 
								parentForm.MySettings.GetSetting("QuickClipFolderId", "0"));
						}
					}
					else 
					{
						/* no quick clip folder is set - present folder selection form 
						 * dialog to user so they can pick one.
						 */
						FrmClippingsFolders foldersForm = new FrmClippingsFolders(parentForm, false);
				
						if ( foldersForm.ShowDialog() == DialogResult.OK )
						{
							if ( foldersForm.treeView.SelectedNode != null )
							{
								post.FolderId = System.Convert.ToInt32 ( foldersForm.treeView.SelectedNode.Tag);
							}
						}
						foldersForm.Dispose();
					}
					
					// On success the post, the row and the queued clip list are all updated.
					// RefreshUI then repaints and sets persistFeed without a rebuild.
					if ( post.FolderId != -1 )			
					{
						this.persistFeed = true;
						feedItem.Clipped = true;
						parentForm.MyGlobals.AddToClippedPosts(post);
						((TaskListItem) this.lstFeedItems.List [ this.lstFeedItems.SelectedItem] ).Clipped = true;
						this.RefreshUI(false, true, -1);
					}
				}
			}
		}

		private void EmailPost()
		{
			ngFeedItem feedItem;
			if (lstFeedItems.SelectedItem >= 0)
			{
				feedItem =  (ngFeedItem) feed.FeedItems[lstFeedItems.SelectedTask];

				// The email form gets the post id converted to a 64-bit number and the post title,
				// and is shown modally.
				FrmEmail emailer = new FrmEmail(ref this.parentForm, Convert.ToInt64(feedItem.Id), feedItem.Title);
				// A dialog closed without sending returns Cancel and leaves the post as it was.
				if (emailer.ShowDialog() == DialogResult.OK)
				{
					feedItem.Emailed = true;

					// this forces the post to be updated
					this.persistFeed = true;
				}
				emailer.Dispose();
			}
			
		}
		/// <summary>
		/// Marks the selected post and every post with a PubDate at or before it as read. For
		/// example, with the selected post at 10:00 and posts at 9:00, 10:00 and 11:00, the first
		/// two are marked. Each matching post is queued even if it was already read, and its row is
		/// removed when read posts are hidden.
		/// </summary>
		private void MarkArticleAndOlderRead()
		{
			int i;
			ngFeedItem selectedFeedItem;
			bool isReadShown;
			TaskListItem listItem;

			if (lstFeedItems.SelectedItem >= 0)
			{
				try
				{
					Cursor.Current = Cursors.WaitCursor;

					isReadShown = false;

					if (parentForm.MySettings.GetSetting("ShowReadPosts", "true").ToUpper () == "TRUE")
					{
						isReadShown = true;
					}
				
					selectedFeedItem = (ngFeedItem) this.feed.FeedItems[lstFeedItems.SelectedTask];
					
					foreach(ngFeedItem unreadUntilItem in this.feed.FeedItems)
					{
					
						//we want comparision by PubDate, but we need to use both this and ID to check atricles until we find the item 
						if (unreadUntilItem.Id == selectedFeedItem.Id || unreadUntilItem.PubDate <= selectedFeedItem.PubDate)
						{
							unreadUntilItem.Read = true;
							parentForm.MyGlobals.AddToUpdatedPosts(feed.Id.ToString(),unreadUntilItem);
						
							// Walks the rows backwards, so RemoveItem(i) only shifts rows that
							// have already been visited.
							for (i = lstFeedItems.List.Count - 1; i >= 0; i--)
							{
								listItem = (TaskListItem) lstFeedItems.List[i];
								if (listItem.TaskID == unreadUntilItem.Id) 
								{
									listItem.State = ZalbeRio.GoPPC.Controls.TaskListItem.state.READ_ENABLED;
										
									if (!isReadShown)
									{
										lstFeedItems.RemoveItem(i);
									}
								}
							}
						}
					}
					
					// No rebuild is needed, because rows were updated or removed in place.
					// saveChanges sets persistFeed.
					RefreshUI(false, true, -1);
				}
				finally 
				{
					Cursor.Current = Cursors.Default;
				}
			}
		}

		/// <summary>
		/// Flips the read state of the selected post, updates its row and queues the change. A post
		/// that becomes read loses its row when read posts are hidden; marking a post unread never
		/// removes a row. RefreshUI then repaints and sets persistFeed.
		/// </summary>
		private void ToggleReadState()
		{
			ngFeedItem feedItem;
			bool isReadShown;

			if (lstFeedItems.SelectedItem >= 0)
			{
				try
				{
				
					Cursor.Current = Cursors.WaitCursor;

					feedItem = (ngFeedItem) feed.FeedItems[lstFeedItems.SelectedTask];
					
					if (!feedItem.Read)
					{
						feedItem.Read = true;
						((TaskListItem) this.lstFeedItems.List[lstFeedItems.SelectedItem]).State = ZalbeRio.GoPPC.Controls.TaskListItem.state.READ_ENABLED;
						parentForm.MyGlobals.AddToUpdatedPosts(this.feed.Id.ToString(), feedItem);
					
						isReadShown = false;


						if (parentForm.MySettings.GetSetting("ShowReadPosts", "true").ToUpper () == "TRUE")
						{
							isReadShown = true;
						}

						if (!isReadShown)
						{
							// Removal uses the row index, not the index into feed.FeedItems, since
							// the two can differ.
							lstFeedItems.RemoveItem(lstFeedItems.SelectedItem);
						}
					}
					else
					{
						feedItem.Read = false;
						((TaskListItem) this.lstFeedItems.List[lstFeedItems.SelectedItem]).State = ZalbeRio.GoPPC.Controls.TaskListItem.state.UNREAD_ENABLED;
						parentForm.MyGlobals.AddToUpdatedPosts(this.feed.Id.ToString(),	feedItem);
					}
				
					this.RefreshUI(false, true, -1);
				}
				finally
				{
					Cursor.Current = Cursors.Default;
				}
				
			}
		}
		
		//
		// enables or disables the menus and the list; hides the progress bar when enabling
		//
		public void SetControlState(bool enabled)
		{
			// The progress bar is hidden only on enable, so it stays visible for the whole restore
			// that RestorePosts made it visible for.
			if (enabled)
			{
				this.pbaPostRestore.Visible = false;
			}

			// Both the top-level menu items and the submenu items are switched, and only items
			// whose state differs are written.
			foreach(MenuItem item in this.mainMenu.MenuItems)
			{
				if (item.Enabled != enabled)
				{
					item.Enabled = enabled;
				}
			}

			foreach(MenuItem item in this.mnuMenu.MenuItems)
			{
				if (item.Enabled != enabled)
				{
					item.Enabled = enabled;
				}
			}
			// Pumps pending window messages between the menu and list updates. Other queued
			// handlers can therefore run at this point.
			System.Windows.Forms.Application.DoEvents();

			if (lstFeedItems.Enabled != enabled)
			{
				lstFeedItems.Enabled = enabled;
			}
			
			// With the list enabled again, focus returns to it so key presses reach
			// lstFeedItems_KeyDown.
			if (lstFeedItems.Enabled)
			{
				lstFeedItems.Focus();
			}  
		}
		
		/// <summary>
		/// With the designer layout (icon at x 2, 16 px wide; heading at top 0, 20 px tall), the
		/// heading starts at x 20 and fills the rest of the width. The list starts at y 22 and
		/// reaches the bottom, so a 240x268 client gives a 240x246 list. The progress bar is placed
		/// along the bottom edge at full width.
		/// </summary>
		private void SizeForm ()
		{
			int listHeight;

			//set sizes in orientation so that items show up whereever they are supposed to
			lblHeading.Width = this.ClientSize.Width - ( pctIcon.Left + pctIcon.Width + 2 );
			lblHeading.Left = pctIcon.Left + pctIcon.Width + 2;

			pbaPostRestore.Location = new Point (0, this.ClientSize.Height - pbaPostRestore.Height);
			pbaPostRestore.Width = this.ClientSize.Width;
			
			listHeight = this.ClientSize.Height - ( lblHeading.Top + lblHeading.Height + 2 );
			
			lstFeedItems.Bounds = new Rectangle(0,
				lblHeading.Top + lblHeading.Height + 2,
				this.ClientSize.Width,
				listHeight);
		}
		
		private Icon LoadIcon(string name)
		{
			// The Icon is built while the stream is open, and the using block closes the stream
			// after construction.
			using (Stream stream = File.OpenRead(name)) 
				return new Icon(stream);
		}
		
		/// <summary>
		/// Builds one list row from a post and adds it, with a separator row first when day
		/// separators are on. dayBreak is the PubDate of the row added before. A separator is added
		/// when that date's year is not DateTime.MinValue's and its day differs from the post's.
		/// Passing DateTime.MaxValue therefore puts a separator before the first post, and passing
		/// DateTime.MinValue suppresses separators.
		/// </summary>
		private void AddFeedItemToList(ngFeedItem feedItem, DateTime dayBreak)
		{
			TaskListItem listItem;
			bool separate;
			ngYahooMedia yahooMedia;

			separate = false;
			if ( parentForm.MySettings.GetSetting("ShowFeedItemDaySeparator", "false").ToUpper () == "TRUE" ) 
			{
				separate = true;
			}

			listItem = new TaskListItem(); 

			if (feedItem.Media != null )
			{
				// MediaState is copied from the post when the row is built, so the row shows the
				// media state at that moment.
				listItem.HasMedia  = true;
				listItem.MediaState = feedItem.Media.State;
			
				if ( feedItem.Media.Length <= 0  &&
					feedItem.Media.YahooMedia.Count > 0 )
				{
					yahooMedia = (ngYahooMedia) feedItem.Media.YahooMedia[0];
					// A thumbnail is taken only for media with no positive enclosure length, and
					// only from the first media:content entry.
					if (yahooMedia.ThumbnailUrl.Length > 0 )
					{
						listItem.ThumbnailUrl = yahooMedia.ThumbnailUrl;
					}
				}
			}

			listItem.Title = feedItem.Title;
			listItem.FullTitle = feedItem.Title;
			listItem.TaskID = feedItem.Id;

			if ( separate )
			{
				// With separators on, the row date is set to DateTime.MinValue instead of the
				// post's PubDate.
				listItem.Date = DateTime.MinValue;
			}
			else
			{
				listItem.Date = feedItem.PubDate;
			}


			string desc = string.Empty;


			// The description joins the author and the rating in brackets. For example, author "A"
			// with rating "4.5" gives "A (4.5)", and no author gives "(4.5)". Trim removes the
			// trailing space left when there is no rating.
			if ( feedItem.Author.Length > 0 ) 
			{
				desc =  feedItem.Author + " " ;
			}
			if ( feedItem.NGRating.Length > 0 ) 
			{
				desc = desc +  "(" + feedItem.NGRating + ")";
			}


			listItem.Description = desc.Trim();

			listItem.State = ZalbeRio.GoPPC.Controls.TaskListItem.state.UNREAD_ENABLED;
		
			if (feedItem.Read)
			{
				listItem.State = ZalbeRio.GoPPC.Controls.TaskListItem.state.READ_ENABLED;
			}
		
			listItem.Clipped = feedItem.Clipped;
		 
			if (separate)
			{
				if (dayBreak.Year != DateTime.MinValue.Year
					&& (dayBreak.Year != feedItem.PubDate.Year
					|| dayBreak.DayOfYear != feedItem.PubDate.DayOfYear))
				{
					TaskListItem daySeparatorListItem = new TaskListItem();
					
					string dayLabel = string.Empty;
					
					// Separator labels compare day-of-year only within the current year. For
					// example, with today at day 100: day 100 gives "Today", 99 gives "Yesterday",
					// 95 gives a weekday name and 90 gives the short date. A post from another
					// year always gets the short date.
					if (feedItem.PubDate.Year == DateTime.Now.Year
						&& feedItem.PubDate.DayOfYear == DateTime.Now.DayOfYear)
					{
						dayLabel = "Today";
					}
					else if (feedItem.PubDate.Year == DateTime.Now.Year
						&& DateTime.Now.DayOfYear - feedItem.PubDate.DayOfYear == 1)
					{
						dayLabel = "Yesterday";
					}
					else if (feedItem.PubDate.Year == DateTime.Now.Year
						&& DateTime.Now.DayOfYear - feedItem.PubDate.DayOfYear < 7)
					{
						dayLabel = feedItem.PubDate.DayOfWeek.ToString();
					}
					else
					{
						dayLabel = feedItem.PubDate.ToShortDateString();
					}
					
					daySeparatorListItem.Title = dayLabel;
					daySeparatorListItem.FullTitle = dayLabel;
				
					daySeparatorListItem.Separator = true;
				
					lstFeedItems.AddItem(daySeparatorListItem, totalCount);
				}
			}
			lstFeedItems.AddItem(listItem, totalCount); 
		}
		
		/// <summary>
		/// rebuild clears the rows and re-adds every post allowed by ShowReadPosts, in collection
		/// order, passing on each added post's date for the separators. newSelectedIndex is an
		/// index into feed.FeedItems: 0 scrolls to the first row, a larger value finds the row with
		/// that post's id, and -1 or an index out of range just repaints. saveChanges sets
		/// persistFeed.
		/// </summary>
		public void RefreshUI(bool rebuild, bool saveChanges, int newSelectedIndex)
		{
			int newIndex;
			bool isReadShown;

			isReadShown = false;
			if ( parentForm.MySettings.GetSetting("ShowReadPosts", "true").ToUpper () == "TRUE" )
			{
				isReadShown = true;
			}
			
			if (this.feed != null)
			{
				if (rebuild)
				{
					lstFeedItems.ClearList();
					DateTime compareDate = DateTime.MaxValue;
				
					foreach(ngFeedItem feedItem in feed.FeedItems)
					{
						if ((feedItem.Read && isReadShown != false) || !feedItem.Read)
						{
							AddFeedItemToList(feedItem, compareDate);        
							compareDate = feedItem.PubDate;
						}
					}
				}
			}

			if (newSelectedIndex >= 0 && newSelectedIndex < this.feed.FeedItems.Count)
			{
				newIndex = 0;
				
				// Rows may include separators and may skip hidden posts, so the row is found by
				// post id instead of using newSelectedIndex directly.
				if (newSelectedIndex > 0)
				{
					foreach (TaskListItem currentItem in this.lstFeedItems.List)
					{
						if (currentItem.TaskID == feed.FeedItems[newSelectedIndex].Id)
						{
							break;
						}
						newIndex++;
					}
				}
				// If the post has no row (for example, it is read and hidden), newIndex ends up
				// equal to the row count and the scroll position is left alone.
				if (newIndex < this.lstFeedItems.List.Count)
				{
					/* this forces a repaint */
					this.lstFeedItems.SetScrollBarValue(newIndex);
				}
				
			}
			else 
			{
				this.lstFeedItems.Invalidate();
			}

			if (saveChanges)
			{
				this.persistFeed = true;
			}
		}

		/// <summary>
		/// Shows the progress bar sized to totalCount and starts the restore. A threaded restore
		/// resets restoreComplete and runs on a new thread. If the thread cannot start, the event
		/// is set at once so Closer does not wait forever. An unthreaded restore runs to the end on
		/// the calling thread before returning.
		/// </summary>
		public void RestorePosts(bool threaded)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				
				this.pbaPostRestore.Visible = true;
				this.pbaPostRestore.Maximum = this.totalCount;
				this.pbaPostRestore.Value = 0;
				restore = true;
				
				if (threaded)
				{
					restoreComplete.Reset();
					
					try
					{
						Thread thread = new Thread(new ThreadStart(this.RestorePostsFromCache));
						thread.Start();
					}
					catch (Exception exception)
					{
						Globals.LogException("FrmFeedItem::RestorePosts", "could not initialize and start threaad", exception.Message, ref parentForm.MyGlobals.Offset);
						restoreComplete.Set();
					}
				}
				else
				{
					this.RestorePostsFromCache();
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
			finally 
			{
				Cursor.Current = Cursors.Default;
			}
		}
		
		/// <summary>
		/// Asks the sync service for new posts for this feed and merges them. A one-shot timer
		/// calls Globals.WebServiceTimeoutHandler 30 seconds after the web service's own timeout;
		/// for example, a 100000 ms timeout gives 130000 ms. The limit passed to GetNews is 50 when
		/// MaximumPostsPerFeedEnabled is on and 0 otherwise. The list is rebuilt, scrolled to the
		/// top and saved only when the unread count went up.
		/// </summary>
		private void FetchFeed()
		{
			System.Threading.Timer syncTimeoutTimer = null;
			ngFeed syncFeed = null;
			int currentPostCount, totalPostCount;
			XmlElement feedData;
			bool orderReversed, throttle;
			
			throttle = false;
			
			try
			{
				lock(this)
				{
					if (parentForm.MySettings.GetSetting("MaximumPostsPerFeedEnabled", "true").ToUpper () == "TRUE")
					{
						throttle = true;
					}

					// A period of -1 makes the timer fire at most once. It is disposed in the
					// finally block whether or not the fetch succeeds.
					syncTimeoutTimer = new System.Threading.Timer (new TimerCallback(Globals.WebServiceTimeoutHandler), (parentForm.MySync.feedWebService), parentForm.MySync.feedWebService.Timeout + (30 * 1000), -1);

					syncFeed = this.feed;
					// The attempt time is recorded before the request, so a failed fetch still
					// counts as an attempt for the 15-minute check in AllPostsRestored.
					syncFeed.LastSyncAttemptDate = DateTime.Now;
				}

				currentPostCount = Globals.GetUnreadPostCount(syncFeed);

				bool scrubHtml = false;
				if ( parentForm.MySettings.GetSetting ("ScrubHtml", "true").ToUpper() == "TRUE" )
				{
					scrubHtml = true;
				}

				feedData = null;

				if( throttle )
					feedData = parentForm.MySync.GetNews(syncFeed.Id, true, syncFeed.SyncToken, false, 50, false, scrubHtml);
				else
					feedData = parentForm.MySync.GetNews(syncFeed.Id, true, syncFeed.SyncToken, false, 0, false, scrubHtml);


				syncFeed.ThrottlePostList = throttle;
				orderReversed = false;

				if (parentForm.MySettings.GetSetting("SortPostsDescendingDate", "true").ToUpper() == "TRUE")
				{
					orderReversed = true;
				}


				// The pre-fetch unread count and the sort setting are passed to Parse. The unread
				// count is read again below to decide whether anything new arrived.
				syncFeed.Parse(feedData, currentPostCount, orderReversed);



				totalPostCount = Globals.GetUnreadPostCount(syncFeed);
				
				if (totalPostCount > currentPostCount)
				{
					this.RefreshUI(true, true, 0);
				}
			}
				
			catch (Exception exception)
			{
				Globals.LogException("FrmFeedItem::FetchFeed", string.Empty, exception.Message, ref parentForm.MyGlobals.Offset);
			}
			finally
			{
				syncTimeoutTimer.Dispose();
			}
		}
		
		/// <summary>
		/// Streams the cached RSS file with XmlTextReader. Element names are compared in upper
		/// case, so matching ignores case, "ng:" prefixes included. Channel fields fill the feed;
		/// each item is collected until its end tag and then inserted in PubDate order. A missing
		/// file reads nothing. A parse error is logged, sets restoreComplete and marks the restore
		/// failed; items already inserted stay. On a worker thread, the finally block always
		/// marshals AllPostsRestored.
		/// </summary>
		private void RestorePostsFromCache()
		{
			bool success;
			
			success = true;

			StreamReader sr = null;
			XmlTextReader reader = null;
			
			ngFeedItem feedItem;
			string optionalContent;
			int itemCount;
			bool sortOrdered;
			bool outOfOrder = false;
			ngMediaFetch mediaFetcher;
			ControlInvoker invoker;
			DateTime compareDate;

			
			try
			{
				if (File.Exists(this.feedFile))
				{
					sr = new StreamReader(this.feedFile);
					reader = new XmlTextReader(sr);
					
					while(restore && reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "CHANNEL")
						{
							while (restore && reader.Read())
							{
								if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "TITLE")
								{
									// On a worker the heading is updated through the invoker. On
									// the form thread it is not, and NextFeed and PreviousFeed set
									// it themselves afterwards.
									feed.Title = reader.ReadString().Trim();
									if (!formThread.Equals(Thread.CurrentThread))
									{
										invoker = new ControlInvoker(this);
										invoker.Invoke(new MethodCallInvoker(this.PostBeginRestore), new object[] {this.feed.Title});
									}
								}
								else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "NG:ID")
								{
									feed.Id = System.Convert.ToInt32(reader.ReadString().Trim());
								}
								else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "NG:TOKEN")
								{
									feed.SyncToken = reader.ReadString().Trim();
								}
								else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "NG:FOLDERID")
								{
									feed.FolderId = System.Convert.ToInt32(reader.ReadString().Trim());
								}
								else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "NG:LASTSYNCATTEMPTDATE")
								{
									// Convert.ToDateTime parses with the current culture, so the
									// cached date text must be in a form that culture accepts.
									feed.LastSyncAttemptDate = System.Convert.ToDateTime(reader.ReadString().Trim());
								}
								else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "DESCRIPTION")
								{
									feed.Description = reader.ReadString().Trim();
								}
								else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "LINK")
								{
									feed.Link = reader.ReadString().Trim();
								}
								else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "ITEM")
								{
									feedItem = new ngFeedItem();

									optionalContent = string.Empty;

									while (restore && reader.Read())
									{
										if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToUpper() == "ITEM")
										{
											feedItem.Description = optionalContent;
											itemCount = 0;
											sortOrdered = false;
											
											if (parentForm.MySettings.GetSetting ("SortPostsDescendingDate", "true").ToUpper() == "TRUE")
											{
												sortOrdered = true;
											}
											// Finds the insert position. When sorting descending,
											// the new item goes before the first item with an
											// equal or earlier date: existing 12:00 and 10:00 plus
											// a new 11:00 gives index 1. When sorting ascending,
											// it goes before the first item with a later date, so
											// equal dates keep file order.
											if (sortOrdered)
											{
												foreach(ngFeedItem item in this.feed.FeedItems)
												{
													if (feedItem.PubDate >= item.PubDate)
													{
														break;
													}
													itemCount++;
												}
											}
											else 
											{
												foreach(ngFeedItem item in this.feed.FeedItems)
												{
													if (feedItem.PubDate < item.PubDate)
													{
														break;
													}
													itemCount++;
												}
											}

											// outOfOrder becomes true the first time an item lands
											// anywhere but the end, and it stays true.
											// AllPostsRestored then receives it as orderReversed
											// and rebuilds the whole list, because rows already
											// shown no longer match the collection order.
											if (itemCount != this.feed.FeedItems.Count)
											{
												outOfOrder = true; 
											}

											if (feedItem.Media != null &&
												feedItem.Media.State == ngMediaFetch.MediaState.IN_PROCESS )
											{
												mediaFetcher = null;
												mediaFetcher = parentForm.MyGlobals.GetMedia(feedItem.Id);
												if (mediaFetcher == null)
												{
													/* we lost an existing media object
													 * we need to reset the state so that tapped does the
													 * right thing.  we have to do this before we call add, because
													 * the post gets displayed within add and this updates the state
													 */
													feedItem.Media.State = ngMediaFetch.MediaState.STOPPED;
												}
											}

											feed.FeedItems.Insert(itemCount, feedItem);
											
											// An unthreaded restore only fills the collection. The
											// caller rebuilds the rows, so no PostRestored call is
											// made.
											if (formThread.Equals(Thread.CurrentThread))
												break;

											invoker = new ControlInvoker(this);
											compareDate = DateTime.MaxValue;
											// When the item was appended in order, the previous
											// item's date drives the separator check. The first
											// item gets DateTime.MaxValue, which forces a
											// separator. Once items are out of order,
											// DateTime.MinValue suppresses separators, because the
											// list will be rebuilt at the end.
											if (itemCount > 0 && !outOfOrder)
											{
												compareDate = feed.FeedItems[itemCount - 1].PubDate;
											}
											else if (outOfOrder)
											{
												compareDate = DateTime.MinValue;
											}
											invoker.Invoke(new MethodCallInvoker(this.PostRestored), new object[] {feedItem, true, compareDate});
											break;
										}

										if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "TITLE")
										{
											feedItem.Title = reader.ReadString().Trim();
										}
										else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "LINK")
										{
											feedItem.Link = reader.ReadString().Trim();
										}
										else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "DESCRIPTION")
										{
											optionalContent = reader.ReadString().Trim();
										}
										else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "PUBDATE")
										{
											feedItem.PubDate = System.Convert.ToDateTime(reader.ReadString().Trim());
										}
										else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "NG:POSTID")
										{
											feedItem.Id = reader.ReadString().Trim();
										}
										else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "NG:READ")
										{
											feedItem.Read = System.Convert.ToBoolean(reader.ReadString().Trim());
										}
										else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "NG:CLIPPED")
										{
											feedItem.Clipped = System.Convert.ToBoolean(reader.ReadString().Trim());
										}
										else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "NG:SCRUBBED")
										{
											feedItem.Scrubbed = System.Convert.ToBoolean(reader.ReadString().Trim());
										}
										else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "AUTHOR")
										{
											feedItem.Author = reader.ReadString().Trim();
										}
										else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "NG:AVGRATING")
										{
											try
											{
												// Only positive ratings are kept, rounded to two
												// places: 3.456 becomes 3.46. A zero or unparsable
												// rating leaves NGRating unchanged; an unparsable
												// one is also logged.
												Decimal rating = System.Convert.ToDecimal(reader.ReadString().Trim());
												if ( rating > 0 ) 
												{
													 rating = System.Math.Round ( rating, 2 );
													 feedItem.NGRating = rating.ToString();
												}
											}
											catch (Exception exception)
											{
												Globals.LogException("FrmFeedItem::RestorePostsFromCache", "NG:AVGRATING", exception.Message, ref parentForm.MyGlobals.Offset);
											}
										}
										else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "MEDIA:CONTENT")
										{
											// Read before the attributes are visited, because
											// IsEmptyElement is false while the reader sits on an
											// attribute node.
											bool isEmptyElement = reader.IsEmptyElement;

											string yStreamingUrl = string.Empty;
											string yThumbnailUrl = string.Empty;
											string yContentUrl = string.Empty;
											long yContentFilesize = -1;
											string yContentType = string.Empty;
											string yContentMedium = string.Empty;
											bool yContentIsDefault = false;
											string yContentExpression = string.Empty;
											int yContentBitrate = -1;
											int yContentFramerate = -1;
											double yContentSamplingrate = -1;
											int yContentChannels = -1;
											int yContentDuration = -1;
											int yContentHeight = -1;
											int yContentWidth = -1;
											string yContentLang = string.Empty;
											
											while ( reader.MoveToNextAttribute () )
											{
												if ( reader.Name.ToUpper () == "URL" )
												{
													try
													{
														yContentUrl = reader.Value.ToString();
													}
													catch(Exception exception)
													{
														Globals.LogException("FrmFeedItem::RestorePostsFromCache", "URL", exception.Message, ref this.parentForm.MyGlobals.Offset);
													}
												}
												else if ( reader.Name.ToUpper () == "FILESIZE" )
												{
													try
													{
														yContentFilesize = System.Convert.ToInt64(reader.Value.ToString());
													}
													catch(Exception exception)
													{
														Globals.LogException("FrmFeedItem::RestorePostsFromCache", "FILESIZE", exception.Message, ref this.parentForm.MyGlobals.Offset);
													}
												}
												else if ( reader.Name.ToUpper () == "TYPE" )
												{
													try
													{
														yContentType = reader.Value.ToString();
													}
													catch(Exception exception)
													{
														Globals.LogException("FrmFeedItem::RestorePostsFromCache", "TYPE", exception.Message, ref this.parentForm.MyGlobals.Offset);
													}
												}
												else if ( reader.Name.ToUpper () == "MEDIUM" )
												{
													try
													{
														yContentMedium = reader.Value.ToString();
													}
													catch(Exception exception)
													{
														Globals.LogException("FrmFeedItem::RestorePostsFromCache", "MEDIUM", exception.Message, ref this.parentForm.MyGlobals.Offset);
													}
												}
												else if ( reader.Name.ToUpper () == "ISDEFAULT" )
												{
													try
													{
														yContentIsDefault = System.Convert.ToBoolean(reader.Value.ToString());
													}
													catch(Exception exception)
													{
														Globals.LogException("FrmFeedItem::RestorePostsFromCache", "ISDEFAULT", exception.Message, ref this.parentForm.MyGlobals.Offset);
													}
												}
												else if ( reader.Name.ToUpper () == "EXPRESSION" )
												{
													try
													{
														yContentExpression = reader.Value.ToString();
													}
													catch(Exception exception)
													{
														Globals.LogException("FrmFeedItem::RestorePostsFromCache", "EXPRESSION", exception.Message, ref this.parentForm.MyGlobals.Offset);
													}
												}
												else if ( reader.Name.ToUpper () == "BITRATE" )
												{
													try
													{
														yContentBitrate = System.Convert.ToInt32(reader.Value.ToString());
													}
													catch(Exception exception)
													{
														Globals.LogException("FrmFeedItem::RestorePostsFromCache", "BITRATE", exception.Message, ref this.parentForm.MyGlobals.Offset);
													}
												}
												else if ( reader.Name.ToUpper () == "FRAMERATE" )
												{
													try
													{
														yContentFramerate = System.Convert.ToInt32(reader.Value.ToString());
													}
													catch(Exception exception)
													{
														Globals.LogException("FrmFeedItem::RestorePostsFromCache", "FRAMERATE", exception.Message, ref this.parentForm.MyGlobals.Offset);
													}
												}
												else if ( reader.Name.ToUpper () == "SAMPLINGRATE" )
												{
													try
													{
														yContentSamplingrate = System.Convert.ToDouble(reader.Value.ToString());
													}
													catch(Exception exception)
													{
														Globals.LogException("FrmFeedItem::RestorePostsFromCache", "SAMPLINGRATE", exception.Message, ref this.parentForm.MyGlobals.Offset);
													}
												}
												else if ( reader.Name.ToUpper () == "CHANNELS" )
												{
													try
													{
														yContentChannels = System.Convert.ToInt32(reader.Value.ToString());
													}
													catch(Exception exception)
													{
														Globals.LogException("FrmFeedItem::RestorePostsFromCache", "CHANNELS", exception.Message, ref this.parentForm.MyGlobals.Offset);
													}
												}
												else if ( reader.Name.ToUpper () == "DURATION" )
												{
													try
													{
														yContentDuration = System.Convert.ToInt32(reader.Value.ToString());
													}
													catch(Exception exception)
													{
														Globals.LogException("FrmFeedItem::RestorePostsFromCache", "DURATION", exception.Message, ref this.parentForm.MyGlobals.Offset);
													}
												}
												else if ( reader.Name.ToUpper () == "HEIGHT" )
												{
													try
													{
														yContentHeight = System.Convert.ToInt32(reader.Value.ToString());
													}
													catch(Exception exception)
													{
														Globals.LogException("FrmFeedItem::RestorePostsFromCache", "HEIGH", exception.Message, ref this.parentForm.MyGlobals.Offset);
													}
												}
												else if ( reader.Name.ToUpper () == "WIDTH" )
												{
													try
													{
														yContentWidth = System.Convert.ToInt32(reader.Value.ToString());
													}
													catch(Exception exception)
													{
														Globals.LogException("FrmFeedItem::RestorePostsFromCache", "WIDTH", exception.Message, ref this.parentForm.MyGlobals.Offset);
													}
												}
												else if ( reader.Name.ToUpper () == "LANGUAGE" )
												{
													try
													{
														yContentLang = reader.Value.ToString();
													}
													catch(Exception exception)
													{
														Globals.LogException("FrmFeedItem::RestorePostsFromCache", "LANGUAGE", exception.Message, ref this.parentForm.MyGlobals.Offset);
													}
												}
											}
											// An empty media:content element has no children.
											// Reading on would consume elements after it, so the
											// child loop runs only for non-empty elements.
											if ( false == isEmptyElement )
											{
												while (restore && reader.Read())
												{
													if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "MEDIA:STREAMING")
													{
														while ( reader.MoveToNextAttribute () )
														{
															if ( reader.Name.ToUpper () == "URL" )
															{
																try
																{
																	yStreamingUrl = reader.Value.ToString();
																}
																catch(Exception exception)
																{
																	Globals.LogException("FrmFeedItem::RestorePostsFromCache", "STREAMING URL", exception.Message, ref this.parentForm.MyGlobals.Offset);
																}
															}
														}
													}
													else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "MEDIA:THUMBNAIL")
													{
														while ( reader.MoveToNextAttribute () )
														{
															if ( reader.Name.ToUpper () == "URL" )
															{
																try
																{
																	yThumbnailUrl = reader.Value.ToString();
																}
																catch(Exception exception)
																{
																	Globals.LogException("FrmFeedItem::RestorePostsFromCache", "URL", exception.Message, ref this.parentForm.MyGlobals.Offset);
																}
															}
														}
													}
													else if (reader.NodeType == XmlNodeType.EndElement && reader.Name.ToUpper() == "MEDIA:CONTENT")
													{
														break;
													}
												}
											}
											// Each media:content element adds one ngYahooMedia
											// entry. The ngMedia holder is created on first use
											// and feed.HasMedia is flagged.
											if ( null == feedItem.Media )
											{
												feed.HasMedia = true;
												feedItem.Media = new ngMedia();
											}
											
											ngYahooMedia yahoo = new ngYahooMedia ();
											yahoo.StreamingUrl = yStreamingUrl;
											yahoo.ThumbnailUrl = yThumbnailUrl;
											yahoo.ContentUrl = yContentUrl;
											yahoo.ContentFilesize = yContentFilesize;
											yahoo.ContentType = yContentType;
											yahoo.ContentMedium = yContentMedium;
											yahoo.ContentIsDefault = yContentIsDefault;
											yahoo.ContentExpression = yContentExpression;
											yahoo.ContentBitrate = yContentBitrate;
											yahoo.ContentFramerate = yContentFramerate;
											yahoo.ContentSamplingrate = yContentSamplingrate;
											yahoo.ContentChannels = yContentChannels;
											yahoo.ContentDuration = yContentDuration;
											yahoo.ContentHeight = yContentHeight;
											yahoo.ContentWidth = yContentWidth;
											yahoo.ContentLang = yContentLang;
											
											feedItem.Media.YahooMedia.Add(yahoo);
										}
										else if (reader.NodeType == XmlNodeType.Element && reader.Name.ToUpper() == "ENCLOSURE")
										{
											string eUrl = string.Empty;
											long eLength = -1;
											string eType = string.Empty;
											int eState = 0;

											// Enclosure attributes default to -1 for length and 0
											// for state when they are absent. The state number is
											// cast straight to MediaState.
											while (reader.MoveToNextAttribute())
											{
												if(reader.Name.ToUpper() == "URL")
												{
													try
													{
														eUrl = reader.Value.ToString();
													}
													catch(Exception exception)
													{
														Globals.LogException("FrmFeedItem::RestorePostsFromCache", "ENCLOSURE URL", exception.Message, ref this.parentForm.MyGlobals.Offset);
													}
												}
												else if(reader.Name.ToUpper() == "LENGTH")
												{
													try
													{
														string length = reader.Value.ToString();
														if (length != null)
															eLength = System.Convert.ToInt64(length);
													}
													catch(Exception exception)
													{
														Globals.LogException("FrmFeedItem::RestorePostsFromCache", "ENCLOSURE LENGTH", exception.Message, ref this.parentForm.MyGlobals.Offset);
													}
												}
												else if(reader.Name.ToUpper() == "TYPE")
												{
													try
													{
														eType = reader.Value.ToString();
													}
													catch(Exception exception)
													{
														Globals.LogException("FrmFeedItem::RestorePostsFromCache", "ENCLOSURE TYPE", exception.Message, ref this.parentForm.MyGlobals.Offset);
													}
												}
												else if(reader.Name.ToUpper() == "STATE")
												{
													try
													{
														string state = reader.Value.ToString();
														if (state != null)
															eState = System.Convert.ToInt32(state);
													}
													catch(Exception exception)
													{
														Globals.LogException("FrmFeedItem::RestorePostsFromCache", "ENCLOSURE STATE", exception.Message, ref this.parentForm.MyGlobals.Offset);
													}
												}
											}

											// An enclosure that follows media:content fills in the
											// existing ngMedia and keeps its YahooMedia list
											// instead of replacing it.
											if ( null == feedItem.Media )
											{
												feed.HasMedia = true;
												feedItem.Media = new ngMedia(eUrl, eLength, eType, (ngMediaFetch.MediaState)eState);
											}
											else 
											{
												feedItem.Media.Url = eUrl;
												feedItem.Media.Length = eLength;
												feedItem.Media.Type = eType;
												feedItem.Media.State = (ngMediaFetch.MediaState)eState;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception exception)
			{
				Globals.LogException("FrmFeedItem::RestorePostsFromCache", string.Empty, exception.Message, ref parentForm.MyGlobals.Offset);
				restoreComplete.Set();
				success = false;
			}
			finally
			{
				if (reader!= null)
				{
					reader.Close();
				}
				if (sr != null)
				{
					sr.Close();
				}
				// Only a worker thread marshals the end of the restore. AllPostsRestored then gets
				// the success flag and outOfOrder, which it treats as a request to rebuild.
				if (!formThread.Equals(Thread.CurrentThread))
				{
					invoker = new ControlInvoker(this);
					invoker.Invoke(new MethodCallInvoker(this.AllPostsRestored), new object[] {success, outOfOrder});
				}
			}
		}

		/// <summary>
		/// Opens the detail form for the selected post. It passes the whole collection with the
		/// post's index, so the detail form can step through the neighbouring posts.
		/// </summary>
		private void ViewFeed()
		{
			int newSelectedIndex;
			ngFeedItem feedItem;
			
			if (lstFeedItems.SelectedItem >= 0)
			{
				feedItem = (ngFeedItem) feed.FeedItems[lstFeedItems.SelectedTask];
			
				if (feedItem != null)
				{
					if (frmFeedItemDetail != null)
					{
						frmFeedItemDetail.Dispose();
						frmFeedItemDetail = null;
					}
				
					newSelectedIndex = feed.FeedItems.IndexOf(feedItem);

					frmFeedItemDetail = new FrmFeedItemDetail(this, feed.FeedItems, newSelectedIndex, feed.Title);		 
					frmFeedItemDetail.Show();
				}
			}
		}
		#endregion

		/// <summary>
		/// Unpacks MethodCallInvoker arguments in the order post, success flag and previous date.
		/// Any exception is discarded.
		/// </summary>
		public void PostRestored(object [] arguments)
		{
			try
			{
				ngFeedItem recentFeedItem = (ngFeedItem) arguments[0];
				bool success = (bool) arguments[1];
				DateTime previous = (DateTime) arguments[2];
				
				this.PostRestored(recentFeedItem, success, previous);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Adds a row for one restored post if ShowReadPosts allows it. Thumbnails are switched on
		/// when the first media:content entry has a thumbnail URL. The progress bar advances but
		/// never beyond Maximum, which covers totalCount being smaller than the number of items. A
		/// fetcher that is still registered for the post gets the parent form's download callbacks
		/// wired again.
		/// </summary>
		public void PostRestored (ngFeedItem feedItem, bool success, DateTime previous)
		{
			ngMediaFetch mediaFetcher;
			bool isReadShown;
			
			isReadShown = false;
			if ( parentForm.MySettings.GetSetting("ShowReadPosts", "true").ToUpper () == "TRUE" )
			{
				isReadShown = true;
			}

			if ((feedItem.Read && isReadShown) || !feedItem.Read)
			{
				this.AddFeedItemToList(feedItem, previous);
			}

			if (feedItem.Media != null
				&& feedItem.Media.YahooMedia != null
				&& 0 < feedItem.Media.YahooMedia.Count
				&& 0 < ((ngYahooMedia) feedItem.Media.YahooMedia[0]).ThumbnailUrl.Length)
			{
				this.lstFeedItems.ShowThumbnails = true;
			}

			if (this.pbaPostRestore.Value < this.pbaPostRestore.Maximum)
			{
				this.pbaPostRestore.Value += 1;
			}

			mediaFetcher = null;
			mediaFetcher = parentForm.MyGlobals.GetMedia(feedItem.Id);
			if (mediaFetcher != null)
			{
				mediaFetcher.GetMediaDownloadHandler = new ngMediaFetch.MEDIA_DOWNLOAD_UPDATE(parentForm.DownloadUpdate);
				mediaFetcher.GetMediaDownloadFailHandler = new ngMediaFetch.MEDIA_DOWNLOAD_FAIL(parentForm.DownloadFail);
				mediaFetcher.GetMediaDownloadCompleteHandler = new ngMediaFetch.MEDIA_DOWNLOAD_COMPLETE(parentForm.DownloadComplete);
				mediaFetcher.GetMediaDownloadStopHandler = new ngMediaFetch.MEDIA_DOWNLOAD_STOP(parentForm.DownloadStop);
				mediaFetcher.GetMediaDownloadStartHandler = new ngMediaFetch.MEDIA_DOWNLOAD_START(parentForm.DownloadStart);
				mediaFetcher.GetMediaDownloadSizeExceptionHandler = new ngMediaFetch.MEDIA_DOWNLOAD_SIZE_EXCEPTION(parentForm.DownloadSizeException);
			}


		}

		/// <summary>
		/// Unpacks the title from MethodCallInvoker arguments and discards any exception.
		/// </summary>
		public void PostBeginRestore(object[] arguments)
		{
			try
			{
				string title;
				title = (string) arguments[0];
				this.PostBeginRestore(title);
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// The reserved space is the heading's left edge plus 2, which is 22 px with the designer
		/// layout, so the truncated title fits the label.
		/// </summary>
		public void PostBeginRestore(string title)
		{
			int space;
			StringBuilder displayTitle;
			
			space = 2;
			displayTitle = this.AjustString(title, lblHeading.Font, lblHeading.Left + space);
			this.lblHeading.Text = displayTitle.ToString();
		}

	
		/// <summary>
		/// Unpacks the success and order flags. restoreComplete is set in finally, so Closer is
		/// released even when this work throws.
		/// </summary>
		public void AllPostsRestored(object[] arguments)
		{
			try
			{
				bool success = (bool) arguments[0];
				bool orderReversed = (bool) arguments[1];

				AllPostsRestored(success, orderReversed);
			}
			catch (Exception)
			{
			}
			finally  
			{
				this.restoreComplete.Set();
			}
		}
		
		/// <summary>
		/// An empty feed closes the form. Otherwise, with UpdateFeedOnAccess on, a feed whose last
		/// sync attempt is more than 15 minutes old is fetched again; for example, 20 minutes ago
		/// triggers a fetch and 10 minutes does not. The controls are then enabled, and the list is
		/// rebuilt when items arrived out of order.
		/// </summary>
		private void AllPostsRestored(bool success, bool orderReversed)
		{
			bool refresh;
			TimeSpan lastSyncAttemptTimeSpan;

			try
			{
				if (this.feed.FeedItems.Count == 0)
				{
					this.okayToClose  = true;
					this.Close();
				}
				else
				{
					refresh = false;
					if ( parentForm.MySettings.GetSetting("UpdateFeedOnAccess", "false").ToUpper () == "TRUE" ) 
					{
						refresh = true;
					}

					lastSyncAttemptTimeSpan = DateTime.Now - this.feed.LastSyncAttemptDate;
				
					if (refresh && lastSyncAttemptTimeSpan.TotalMinutes > 15)
					{
						try
						{
							Cursor.Current = Cursors.WaitCursor;
							FetchFeed();
						}
						finally
						{
							Cursor.Current = Cursors.Default;
						}
					}

				}
				this.SetControlState(true);
			
				// orderReversed carries outOfOrder from the restore. The rows added one by one no
				// longer match the collection order, so they are rebuilt from the collection.
				if (orderReversed)
				{
					RefreshUI(true, false, -1);
				}
			}
			catch (Exception)
			{
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Xml;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using Microsoft.WindowsCE.Forms;

using ZalbeRio.GoPPC.Utils;
using ZalbeRio.NewsGatorAPI;
using FeedFinder;

using OpenNETCF.Windows.Forms;

namespace ZalbeRio.GoPPC
{
	public class FrmGenericInput : Form
	{
		/// <summary>
		/// Set to true after any successful add or merge and never reset here, so a caller can read
		/// it after the form closes.
		/// </summary>
		public bool feedAdded = false;

		private Sync sync;
		private int folderId;

		/// <summary>
		/// Becomes FeedList only when a page search finds feeds; FixUI, mnuAdd_Click and the
		/// Closing handler all branch on it.
		/// </summary>
		private Mode mode = Mode.Search;
		/// <summary>
		/// Starts at the enum's default value; Resize compares against it so that SizeForm runs
		/// only when the orientation actually changes.
		/// </summary>
		private Globals.ScreenOrientation currentOrientation;

		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem mnuAdd;
		private System.Windows.Forms.MenuItem mnuMenu;
		private System.Windows.Forms.Panel pnlHeading;
		private System.Windows.Forms.Label lblFormTitle;
		public System.Windows.Forms.TextBox txtInput;
		private System.Windows.Forms.MenuItem mnuCancel;
		private System.Windows.Forms.MenuItem mnuPasteUrl;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
		private System.Windows.Forms.MenuItem mnuClear;
		private System.Windows.Forms.Label lblInfo;
		private System.Windows.Forms.ListView lstFeeds;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.MainMenu mainMenu1;

		private enum Mode
		{
			Search,
			FeedList
		}

		private string title = String.Empty;

		/// <summary>
		/// The title is only stored here; Load copies it into lblFormTitle. folderId is passed with
		/// every AddSubscription call.
		/// </summary>
		public FrmGenericInput(string title, Sync sync, int folderId)
		{
			InitializeComponent();

			this.title = title;
			this.sync = sync;
			this.folderId = folderId;
			// The headerless list needs one column for Details view to show the item text; a width
			// of -2 asks the list view to size the column itself.
			lstFeeds.Columns.Add("Name", -2, HorizontalAlignment.Left);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmGenericInput));
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.mnuAdd = new System.Windows.Forms.MenuItem();
			this.mnuMenu = new System.Windows.Forms.MenuItem();
			this.mnuCancel = new System.Windows.Forms.MenuItem();
			this.mnuPasteUrl = new System.Windows.Forms.MenuItem();
			this.mnuClear = new System.Windows.Forms.MenuItem();
			this.pnlHeading = new System.Windows.Forms.Panel();
			this.lblFormTitle = new System.Windows.Forms.Label();
			this.txtInput = new System.Windows.Forms.TextBox();
			this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			this.lblInfo = new System.Windows.Forms.Label();
			this.lstFeeds = new System.Windows.Forms.ListView();
			this.imageList = new System.Windows.Forms.ImageList();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.mnuAdd);
			this.mainMenu.MenuItems.Add(this.mnuMenu);
			// 
			// mnuAdd
			// 
			this.mnuAdd.Text = "Add";
			this.mnuAdd.Click += new System.EventHandler(this.mnuAdd_Click);
			// 
			// mnuMenu
			// 
			this.mnuMenu.MenuItems.Add(this.mnuCancel);
			this.mnuMenu.MenuItems.Add(this.mnuPasteUrl);
			this.mnuMenu.MenuItems.Add(this.mnuClear);
			this.mnuMenu.Text = "Menu";
			this.mnuMenu.Click += new System.EventHandler(this.mnuCancel_Click);
			//
			// mnuCancel
			//
			this.mnuCancel.Text = "Cancel";
			this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
			//
			// mnuPasteUrl
			//
			this.mnuPasteUrl.Text = "Paste Url";
			this.mnuPasteUrl.Click += new System.EventHandler(this.mnuPasteUrl_Click);
			//
			// mnuClear
			//
			this.mnuClear.Text = "Clear";
			this.mnuClear.Click += new System.EventHandler(this.mnuClear_Click);
			// 
			// pnlHeading
			// 
			this.pnlHeading.BackColor = System.Drawing.Color.Black;
			this.pnlHeading.Location = new System.Drawing.Point(0, 24);
			this.pnlHeading.Name = "pnlHeading";
			this.pnlHeading.Size = new System.Drawing.Size(240, 1);
			// 
			// lblFormTitle
			// 
			this.lblFormTitle.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lblFormTitle.Location = new System.Drawing.Point(4, 4);
			this.lblFormTitle.Name = "lblFormTitle";
			this.lblFormTitle.Size = new System.Drawing.Size(165, 20);
			this.lblFormTitle.Text = "Settings";
			// 
			// txtInput
			// 
			this.txtInput.Location = new System.Drawing.Point(0, 43);
			this.txtInput.Name = "txtInput";
			this.txtInput.Size = new System.Drawing.Size(240, 21);
			this.txtInput.TabIndex = 0;
			this.txtInput.LostFocus += new System.EventHandler(this.txtInput_LostFocus);
			this.txtInput.GotFocus += new System.EventHandler(this.txtInput_GotFocus);
			//
			// lblInfo
			//
			this.lblInfo.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lblInfo.Location = new System.Drawing.Point(0, 71);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(240, 65);
			this.lblInfo.Text = "Tip: If you don't know the URL, enter the address of the web site's home page and Go! will try to auto-discover the feed. You can also import an OPML file.";
			//
			// lstFeeds
			//
			this.lstFeeds.CheckBoxes = true;
			this.lstFeeds.FullRowSelect = true;
			this.lstFeeds.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lstFeeds.LargeImageList = this.imageList;
			this.lstFeeds.Location = new System.Drawing.Point(0, 130);
			this.lstFeeds.Name = "lstFeeds";
			this.lstFeeds.Size = new System.Drawing.Size(74, 25);
			this.lstFeeds.SmallImageList = this.imageList;
			this.lstFeeds.TabIndex = 8;
			this.lstFeeds.View = System.Windows.Forms.View.Details;
			this.lstFeeds.Visible = false;
			// 
			// imageList
			// 
			this.imageList.Images.Clear();
			this.imageList.Images.Add((System.Drawing.Image)(resources.GetObject("resource")));
			// 
			// FrmGenericInput
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);								
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;	
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.lstFeeds);
			this.Controls.Add(this.lblInfo);
			this.Controls.Add(this.txtInput);											   
			this.Controls.Add(this.pnlHeading);						
			this.Controls.Add(this.lblFormTitle);
			this.Menu = this.mainMenu;
			this.Name = "FrmGenericInput";
			this.Text = "GarbeBex Go!";
			this.Resize += new System.EventHandler(this.FrmGenericInput_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmGenericInput_Closing);
			this.GotFocus += new System.EventHandler(this.FrmGenericInput_GotFocus);
			this.Load += new System.EventHandler(this.FrmGenericInput_Load);
			this.ResumeLayout(false);

		}
		#endregion

		#endregion

		private void mnuClear_Click(object sender, EventArgs e)
		{
			txtInput.Text = string.Empty;
		}

		/// <summary>
		/// Pastes only clipboard text that passes the same prefix test Add uses; other text leaves
		/// the box untouched, and any clipboard error is ignored.
		/// </summary>
		private void mnuPasteUrl_Click(object sender, EventArgs e)
		{
			try
			{

				string clipboardText = OpenNETCF.Windows.Forms.Clipboard.GetText();
				Regex validUrl = new Regex(@"^(https?:\/\/|www)");
				if (validUrl.IsMatch(clipboardText))
				{
					txtInput.Text = clipboardText;
					txtInput.Focus();
					txtInput.SelectAll();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Switches between the two layouts. In list mode the list fills the space below the
		/// heading line: with the heading at top 24 and height 1, its top is 27, and on a 268-high
		/// client area its height is 241.
		/// </summary>
		private void FixUI()
		{
			if (mode == Mode.FeedList)
			{
				lstFeeds.Visible = true;
				lblInfo.Visible = false;
				txtInput.Visible = false;
				mnuClear.Enabled = false;
				mnuPasteUrl.Enabled = false;

				lstFeeds.Top = pnlHeading.Top + pnlHeading.Height + 2;
				lstFeeds.Width = ClientSize.Width;
				lstFeeds.Height = ClientSize.Height - (pnlHeading.Top + pnlHeading.Height + 2);
			}
			else
			{
				lstFeeds.Visible = false;
				lblInfo.Visible = true;
				txtInput.Visible = true;
				// Focusing the box raises txtInput_GotFocus, which may bring up the soft keyboard.
				txtInput.Focus();
				mnuClear.Enabled = true;
				mnuPasteUrl.Enabled = true;				
			}
		}

		/// <summary>
		/// Runs one Add step in the current mode and gathers a message and a success flag. It then
		/// shows them, sets feedAdded on success and refits the layout. A page search that finds
		/// feeds returns early into list mode instead.
		/// </summary>
		private void mnuAdd_Click(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			string input = txtInput.Text.Trim();
			string message = String.Empty;
			bool success = true;

			try
			{

				if (mode == Mode.FeedList)
				{
					int feedsAdded = 0;
					foreach (ListViewItem lvi in lstFeeds.Items)
					{
						if (lvi.Checked)
						{
							// Counts attempts, not successes. For example, with two boxes checked
							// and the second failing, feedsAdded is 2 and success is false, so the
							// failure message is kept.
							feedsAdded++;

							try
							{
								sync.AddSubscription(lvi.Tag.ToString(), folderId, false);
								// After a successful add the form goes back to input mode. After a
								// failure, or when nothing is checked, it stays in list mode.
								mode = Mode.Search;
								message = lvi.Text + " added successfully!";
								success = true;
							}
							catch (System.Exception exc)
							{
								message = "Could not add feed: " + exc.Message + ".";
								success = false;
								break;
							}
						}
					}

					// With exactly one feed, or after a failure, the message from the loop is kept.
					if (feedsAdded == 0)
					{
						message = "Please select a feed from the list.";
						success = false;
					}
					else if (feedsAdded > 1 && success)
					{
						// For example, three checked feeds all added gives "3 feeds were added
						// successfully!".
						message = feedsAdded.ToString() + " feeds were added successfully!";
					}
				}
				else
				{
					mode = Mode.Search;

					if (input.Length > 0)
					{
						Regex validUrl = new Regex(@"^(https?:\/\/|www)");
						if (!validUrl.IsMatch(input))
						{
							message = "The feed url appears to be invalid... check the url and try again.";
							success = false;
						}
						else
						{
							if (!input.ToUpper().StartsWith("HTTP://") && !input.ToUpper().StartsWith("HTTPS://"))
								input = "http://" + input;

							// The address is sorted into feed, OPML or anything else; the last
							// case is treated as a web page to search for feed links.
							FeedFinder.Discovery.UrlType urlType = FeedFinder.Discovery.GetUrlType(input);
							if (urlType == FeedFinder.Discovery.UrlType.Feed)
							{
								try
								{
									sync.AddSubscription(input, folderId, false);
									message = "Feed added successfully!";
									success = true;
								}
								catch (Exception exc)
								{
									message = "Could not add feed: " + exc.Message + ".";
									success = false;
								}
							}
							else if (urlType == FeedFinder.Discovery.UrlType.Opml)
							{
								try
								{
									XmlElement opml = Discovery.GetOpmlDocument(input);

									if (opml != null)
									{
										sync.MergeSubscriptions(opml, false);
										message = "OPML merged successfully!";
										success = true;
									}
									else
									{
										message = "Could not retrieve the OPML file.";
										success = false;
									}
								}
								catch (Exception exc)
								{
									message = "Could not merge OPML: " + exc.Message + ".";
									success = false;
								}
							}
							else
							{
								// Earlier search results are cleared so they don't mix with this
								// page's feeds.
								lstFeeds.Items.Clear();
								List<ngFeed> feeds = Discovery.GetFeeds(input);
								if (feeds.Count > 0)
								{
									foreach (ngFeed feed in feeds)
									{
										ListViewItem lvi = new ListViewItem();
										lvi.ImageIndex = 0;
										lvi.Text = feed.Title;
										// The feed link rides in Tag and is what the list-mode
										// branch later passes to AddSubscription.
										lvi.Tag = feed.Link;

										lstFeeds.Items.Add(lvi);
									}

									mode = Mode.FeedList;
									FixUI();
									// Returning here skips the message box and the later FixUI
									// call, leaving the list on screen; the finally block still
									// resets the cursor.
									return;
								}
								else
								{
									message = "There doesn't appear to be any feeds located at this url.";
									success = false;
								}
							}
						}
					}
				}

				Cursor.Current = Cursors.Default;
				// Lets the form repaint with the normal cursor before the modal message box
				// blocks.
				Application.DoEvents();

				if (success)
				{
					MessageBox.Show(message, "GarbeBex Go!", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
					feedAdded = true;
					// An emptied box also means the Closing handler will not ask about unsaved
					// content.
					txtInput.Text = string.Empty;
				}
				else
				{
					MessageBox.Show(message, "GarbeBex Go!", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				}

				FixUI();

			}
			catch (Exception exc)
			{
				// Errors from GetUrlType or GetFeeds land here. The mode is unchanged and FixUI is
				// not called.
				Cursor.Current = Cursors.Default;
				Application.DoEvents();
	
				string s = "Could not add the feed: " + exc.Message;
				MessageBox.Show(s, "Add Feed", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}


		private void mnuCancel_Click(object sender, EventArgs e)
		{
			// Setting DialogResult closes a modal form, which runs the Closing handler below.
			this.DialogResult = DialogResult.Cancel;
		}

		private void FrmGenericInput_Load(object sender, EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				SizeForm();
				lblFormTitle.Text = title;

				if (OpenNETCF.Windows.Forms.Clipboard.ContainsText())
				{
					string clipboardText = OpenNETCF.Windows.Forms.Clipboard.GetText();
					Regex validUrl = new Regex(@"^(https?:\/\/|www)");
					if (validUrl.IsMatch(clipboardText))
					{
						txtInput.Text = clipboardText;
						txtInput.Focus();
						txtInput.SelectAll();
					}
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
		/// Closing from list mode is cancelled and returns to the input view instead. Otherwise, a
		/// form closing with OK and text still in the box asks for confirmation, and answering No
		/// keeps it open.
		/// </summary>
		private void FrmGenericInput_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (mode == Mode.FeedList)
			{
				mode = Mode.Search;
				FixUI();

				e.Cancel = true;
				return;
			}

			if (this.DialogResult == DialogResult.OK && txtInput.Text.Length > 0)
			{
				string msg = "Want to exit without adding this content?";
				DialogResult result = MessageBox.Show(msg, "GarbeBex Go!", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
				if (result == DialogResult.No)
				{
					e.Cancel = true;
				}
			}
		}

		private void FrmGenericInput_Resize(object sender, System.EventArgs e)
		{
			try
			{
				// Landscape when the screen is wider than it is tall; a square screen counts as
				// portrait.
				Globals.ScreenOrientation newOrientation = Globals.ScreenOrientation.Portrait;
				System.Drawing.Rectangle r = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
				if (r.Width > System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height)
				{
					newOrientation = Globals.ScreenOrientation.Landscape;
				}
				if (newOrientation != currentOrientation)
				{
					currentOrientation = newOrientation;
					SizeForm();
				}
			}
			catch (System.Exception)
			{
			}
		}

		private void FrmGenericInput_GotFocus(object sender, System.EventArgs e)
		{
			if (txtInput != null)
			{
				txtInput.Focus();
			}
		}

		/// <summary>
		/// Gives each text box, check box, combo box, panel and label equal left and right margins.
		/// For example, on a 240-wide form, lblFormTitle at Left 4 becomes 232 wide and txtInput at
		/// Left 0 becomes 240. The list view is sized only by FixUI.
		/// </summary>
		private void SizeForm()
		{
			// size all of the form controls to fit in the form area
			foreach (Control ctrl in this.Controls)
			{
				if (ctrl is TextBox || ctrl is CheckBox || ctrl is ComboBox
					 || ctrl is Panel || ctrl is Label)
				{
					ctrl.Width = this.ClientSize.Width - (ctrl.Left * 2);
				}
			}
		}

		private void txtInput_GotFocus(object sender, System.EventArgs e)
		{
			// The soft input panel is raised only when the Keyboard check returns false; losing
			// focus always hides it.
			if (!(ZalbeRio.GoPPC.Controls.Keyboard.IsKeyboard(ZalbeRio.GoPPC.Controls.Keyboard.CheckMethod.kRegistry)))
			{
				inputPanel.Enabled = true;
			}
		}

		private void txtInput_LostFocus(object sender, System.EventArgs e)
		{
			inputPanel.Enabled = false;
		}


	}
}

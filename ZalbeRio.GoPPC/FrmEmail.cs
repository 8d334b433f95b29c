/*
 * Collects recipients and a message for e-mailing one post, identified by the id and title given
 * to the constructor, and hands them to frmHome.MySync.SendPost. On load the form sizes its
 * controls and shortens the title to fit. It enables Contacts only if a PIM logon and logoff
 * succeed. The Contacts dialog reads and rewrites the semicolon-separated To list. Send sets
 * DialogResult OK only after SendPost returns. SizeForm stretches the controls to the client width
 * and runs again when the screen orientation changes or the input panel opens.
 */
#region Using directives

using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using ZalbeRio.GoPIM;
using ZalbeRio.GoPPC.Controls;
using ZalbeRio.GoPPC.Utils;


using FeedFinder;


#endregion

namespace ZalbeRio.GoPPC
{
	/// <summary>
	/// Form to input email information.
	/// </summary>
	public class FrmEmail : System.Windows.Forms.Form
	{
		#region Class level objects
		
		private Globals.ScreenOrientation currentOrientation;
		private FrmHome frmHome;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem mnuSend;
		private System.Windows.Forms.MenuItem mnuMenu;
		private System.Windows.Forms.Panel pnlHeading;
		private System.Windows.Forms.Label lblFormTitle;
		public System.Windows.Forms.TextBox txtTo;
		private System.Windows.Forms.MenuItem mnuDone;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
		private System.Windows.Forms.TextBox txtComments;
		private System.Windows.Forms.MenuItem mnuContacts;
		private System.Windows.Forms.MenuItem mnuClear;

		/// <summary>
		/// Stays -1 until the constructor stores the caller's id, which is passed unchanged to
		/// SendPost.
		/// </summary>
		private long postId = -1;
		private string postTitle = string.Empty;

		private System.Windows.Forms.Label lblTo;
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.MainMenu mainMenu1;

		#endregion

		#region Constructor

		public FrmEmail(ref FrmHome frmHome, long postId, string postTitle)
		{
			this.frmHome = frmHome;
			this.postId = postId;
			this.postTitle = postTitle;

			InitializeComponent();
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
		/// <summary>
		/// This method is required for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.mnuSend = new System.Windows.Forms.MenuItem();
			this.mnuMenu = new System.Windows.Forms.MenuItem();
			this.mnuDone = new System.Windows.Forms.MenuItem();
			this.mnuContacts = new System.Windows.Forms.MenuItem();
			this.mnuClear = new System.Windows.Forms.MenuItem();
			this.pnlHeading = new System.Windows.Forms.Panel();
			this.lblFormTitle = new System.Windows.Forms.Label();
			this.txtTo = new System.Windows.Forms.TextBox();
			this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			this.txtComments = new System.Windows.Forms.TextBox();
			this.lblTo = new System.Windows.Forms.Label();
			this.lblMessage = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.mnuSend);
			this.mainMenu.MenuItems.Add(this.mnuMenu);
			// 
			// mnuSend
			// 
			this.mnuSend.Text = "Send";
			this.mnuSend.Click += new System.EventHandler(this.mnuSend_Click);
			// 
			// mnuMenu
			// 
			this.mnuMenu.MenuItems.Add(this.mnuDone);
			this.mnuMenu.MenuItems.Add(this.mnuContacts);
			this.mnuMenu.MenuItems.Add(this.mnuClear);
			this.mnuMenu.Text = "Menu";
			// 
			// mnuDone
			// 
			this.mnuDone.Text = "Done";
			this.mnuDone.Click += new System.EventHandler(this.mnuDone_Click);
			// 
			// mnuContacts
			// 
			this.mnuContacts.Text = "Contacts";
			this.mnuContacts.Click += new System.EventHandler(this.mnuContacts_Click);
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
			this.lblFormTitle.Location = new System.Drawing.Point(0, 4);
			this.lblFormTitle.Name = "lblFormTitle";
			this.lblFormTitle.Size = new System.Drawing.Size(160, 20);
			this.lblFormTitle.Text = "Email Post";
			// 
			// txtTo
			// 
			this.txtTo.Location = new System.Drawing.Point(0, 53);
			this.txtTo.Name = "txtTo";
			this.txtTo.Size = new System.Drawing.Size(154, 21);
			this.txtTo.TabIndex = 1;
			this.txtTo.LostFocus += new System.EventHandler(this.txtTo_LostFocus);
			this.txtTo.GotFocus += new System.EventHandler(this.txtTo_GotFocus);
			// 
			// txtComments
			// 
			this.txtComments.Location = new System.Drawing.Point(0, 100);
			this.txtComments.Multiline = true;
			this.txtComments.Name = "txtComments";
			this.txtComments.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtComments.Size = new System.Drawing.Size(154, 39);
			this.txtComments.TabIndex = 2;
			this.txtComments.LostFocus += new System.EventHandler(this.txtComments_LostFocus);
			this.txtComments.GotFocus += new System.EventHandler(this.txtComments_GotFocus);
			// 
			// lblTo
			// 
			this.lblTo.Location = new System.Drawing.Point(0, 30);
			this.lblTo.Name = "lblTo";
			this.lblTo.Size = new System.Drawing.Size(100, 20);
			this.lblTo.Text = "To:";
			// 
			// lblMessage
			// 
			this.lblMessage.Location = new System.Drawing.Point(0, 77);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(100, 20);
			this.lblMessage.Text = "Message:";
			// 
			// FrmEmail
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.lblTo);
			this.Controls.Add(this.txtComments);
			this.Controls.Add(this.txtTo);
			this.Controls.Add(this.pnlHeading);
			this.Controls.Add(this.lblFormTitle);
			this.Menu = this.mainMenu;
			this.Name = "FrmEmail";
			this.Text = "NewsGator Go!";
			this.Resize += new System.EventHandler(this.FrmEmail_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmEmail_Closing);
			this.GotFocus += new System.EventHandler(this.FrmEmail_GotFocus);
			this.Load += new System.EventHandler(this.FrmEmail_Load);
			this.ResumeLayout(false);
		}

		#endregion

		#region Form and control events

		/// <summary>
		/// Event fired when form is loading.
		/// </summary>
		private void FrmEmail_Load(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				SizeForm();
				// Leaves 4 pixels of margin; AdjustString cuts the title and adds an ellipsis when
				// it is wider than that.
				this.lblFormTitle.Text = AdjustString("Email: " + postTitle, this.lblFormTitle.Font, this.ClientSize.Width - 4);

				// Contacts stays disabled unless a PIM session can be opened and closed; any
				// exception from that probe is swallowed so the form still loads.
				this.mnuContacts.Enabled = false;

				try
				{
					PIMApplication pim = new PIMApplication();
					pim.Logon();
					pim.Logoff();
					this.mnuContacts.Enabled = true;
				}
				catch (Exception){}
			}
			catch (Exception){}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Event fired when form is closing.
		/// </summary>
		private void FrmEmail_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		/// <summary>
		/// Event fired when form is resizing.
		/// </summary>
		private void FrmEmail_Resize(object sender, System.EventArgs e)
		{ 
			try
			{
				Globals.ScreenOrientation orientation = Globals.ScreenOrientation.Portrait;
				Rectangle bounds = Screen.PrimaryScreen.Bounds;
				// Wider than tall counts as landscape, so a square screen stays portrait.
				if(bounds.Width > Screen.PrimaryScreen.Bounds.Height)
					orientation = Globals.ScreenOrientation.Landscape;

				// The layout is redone only when the orientation differs from the last one
				// recorded, so repeated resizes in one orientation skip SizeForm.
				if(orientation != currentOrientation)
				{
					currentOrientation = orientation;
					SizeForm();
				}
			}
			catch (Exception){}
		}

		private void FrmEmail_GotFocus(object sender, System.EventArgs e)
		{
			if(this.txtTo != null)
				this.txtTo.Focus();
		}

		/// <summary>
		/// Event fired when user wants to clear all post text.
		/// </summary>
		private void mnuClear_Click(object sender, System.EventArgs e)
		{
			this.txtTo.Text = string.Empty;
			this.txtComments.Text = string.Empty;
		}

		/// <summary>
		/// Event fired when the user wants to send a post this way.
		/// </summary>
		private void mnuSend_Click(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;

				if(this.txtTo.Text.Length > 0)
				{
					this.txtTo.Text = this.txtTo.Text.TrimEnd(new char[]{';'});

					// If SendPost throws, DialogResult is not set, so the form stays open and the
					// catch below shows the error.
					frmHome.MySync.SendPost(postId, postTitle, txtComments.Text, txtTo.Text, "email");
					this.DialogResult = DialogResult.OK;
				}
				else
				{
					Cursor.Current = Cursors.Default;
					// Pumps pending messages so the cursor reset is processed before the modal box
					// appears.
					Application.DoEvents();
					MessageBox.Show("Please specify a recipient(s).", "Email", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
					Application.DoEvents();
					this.txtTo.Focus();
				}
			}
			catch(Exception ex)
			{
				string str = "Your email was not sent: " + ex.Message;
				MessageBox.Show(str, "Email Error", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void mnuContacts_Click(object sender, EventArgs e)
		{
			try
			{
				// The To text is split on semicolons and every trimmed piece, including empty ones
				// from doubled separators, is passed to FrmContacts; blank text passes an empty
				// list.
				char[] splitter = {';'};
				ArrayList contacts = new ArrayList();
				if(this.txtTo.Text.Trim().Length > 0)
				{
					string[] emails = this.txtTo.Text.Split(splitter);
					for(int i = 0; i < emails.Length; i++)
					{
						contacts.Add(emails[i].Trim());
					}
				}

				FrmContacts f = new FrmContacts(contacts);
				if(f.ShowDialog() == DialogResult.OK)
				{
					// Only OK replaces the To text with what FrmContacts returns; cancelling keeps
					// what was typed.
					this.txtTo.Text = f.GetEmailAddresses();
				}
				f.Dispose();
			}
			catch(OutOfMemoryException)
			{
				string str = "This action can not be performed. Your device is running low on memory.";
				MessageBox.Show(str, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
			catch(Exception ex)
			{
				string str = "Could not add contacts: " + ex.Message;
				MessageBox.Show(str, "Contacts Error", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
		}

		/// <summary>
		/// Event fired when the user wants to exit.
		/// </summary>
		private void mnuDone_Click(object sender, EventArgs e)
		{
			// Done leaves without sending: Cancel, so the post is not flagged as e-mailed.
			this.DialogResult = DialogResult.Cancel;
		}

		#endregion

		#region General methods

		/// <summary>
		/// Adust a string to the available working space.
		/// </summary>
		private string AdjustString(string inString, Font font, float workingArea)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();    
			Graphics g = CreateGraphics();
			float strLength = g.MeasureString(inString, font).Width;
			g.Dispose();
			if(strLength > workingArea)
			{
				// Scales the character count by how far the text overflows: 40 characters
				// measuring 200 pixels in a 150-pixel area give 40*150/200 = 30, so the first 27
				// characters are kept and "..." appended.
				float char2Pixels = inString.Length * workingArea / strLength;
				sb.Append(inString.Substring(0, System.Convert.ToInt32(char2Pixels)-3).Trim());
				sb.Append("...");
			}
			else
				sb.Append(inString);

			return sb.ToString().Trim();
		} // AdjustString

	
		/// <summary>
		/// Sets the form controls based on the selected screen orientation.
		/// </summary>
		private void SizeForm()
		{
			// Each listed control is widened so its left offset is mirrored on the right: at
			// client width 240, a control at Left 0 becomes 240 wide.
			foreach(Control c in this.Controls)
			{
				if(c is TextBox || c is CheckBox || c is ComboBox || c is Panel || c is Label)
				{
					c.Width = this.ClientSize.Width - (c.Left * 2);
				}
			}

			// The message box takes all the height below its top; with the initial 268-pixel
			// client and Top 100 that is 168 pixels.
			this.txtComments.Height = this.ClientSize.Height - this.txtComments.Top;
		}

		#endregion

		private void txtComments_GotFocus(object sender, System.EventArgs e)
		{
			// The input panel is enabled only when Keyboard.IsKeyboard, using its registry check,
			// reports no keyboard; SizeForm then lays out again.
			if(!Keyboard.IsKeyboard(Keyboard.CheckMethod.kRegistry))
			{
				this.inputPanel.Enabled = true;
				SizeForm();
			}
		}

		private void txtComments_LostFocus(object sender, System.EventArgs e)
		{
			// Losing focus always disables the panel, whatever the keyboard check said on entry.
			this.inputPanel.Enabled = false;
		}

		private void txtTo_GotFocus(object sender, System.EventArgs e)
		{
			// Same keyboard check as for the message box, but without a relayout.
			if(!Keyboard.IsKeyboard(Keyboard.CheckMethod.kRegistry))
				this.inputPanel.Enabled = true;
		}

		private void txtTo_LostFocus(object sender, System.EventArgs e)
		{
			this.inputPanel.Enabled = false;
		}
	}
}

/*
 * Dialog that creates one subfolder under a path given by FrmDirectoryPicker and hands it back to
 * that picker. Done turns a non-blank name into an OK result. The Closing handler then creates the
 * directory, builds a TreeNode for it and passes the node to the picker's SetNewNode, which adds
 * it under the picker's selected node. Load and Resize fit the controls to the screen width, and
 * the soft input panel is switched on and off as the text box gains and loses focus.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using ZalbeRio.SmartReadPPC.Utils;
using ZalbeRio.SmartReadPPC.Controls;

namespace ZalbeRio.SmartReadPPC
{
	/// <summary>
    /// Summary description for FrmNewFolder.
	/// </summary>
	public class FrmNewFolder:Form
	{
				
		private System.Windows.Forms.Panel pnlHeading;
		private System.Windows.Forms.Label lblHeading;
		private System.Windows.Forms.MenuItem mnuDone;
		private System.Windows.Forms.MenuItem mnuCancel;
		private System.Windows.Forms.TextBox txtNewFolder;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
		private System.Windows.Forms.MainMenu mainMenu;

		/// <summary>
		/// Last orientation the controls were sized for; Resize compares against it so that
		/// SizeForm runs only when portrait and landscape swap.
		/// </summary>
		private Globals.ScreenOrientation currentOrientation = Globals.ScreenOrientation.Portrait;
		/// <summary>
		/// Parent directory the new folder goes under, used as given; the Closing handler joins it
		/// to the trimmed name with a backslash.
		/// </summary>
		private string path = string.Empty;
		/// <summary>
		/// Typed as FrmDirectoryPicker rather than Form because the Closing handler calls its
		/// SetNewNode.
		/// </summary>
		private FrmDirectoryPicker parentForm = null;

		public  FrmNewFolder(FrmDirectoryPicker parentForm,string path)
		{
			InitializeComponent();

			this.parentForm = parentForm;
			this.path = path;
		}

		protected override void Dispose(bool disposing)
		{
			
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.mainMenu = new MainMenu();
			this.pnlHeading = new Panel();
			this.lblHeading = new Label();
			this.mnuDone = new MenuItem();
			this.mnuCancel = new MenuItem();
			this.txtNewFolder = new TextBox();
			this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();

			// menu setup
			this.mainMenu.MenuItems.Add(this.mnuDone);
			this.mainMenu.MenuItems.Add(this.mnuCancel);

			// pnlHeading
			this.pnlHeading.BackColor = Color.Black;
			this.pnlHeading.Location = new Point(0, 24);
			this.pnlHeading.Size = new Size(240, 1);

			// lblHeading
			this.lblHeading.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lblHeading.Location = new Point(4, 4);
			this.lblHeading.Size = new Size(144, 20);	
			this.lblHeading.Text = "New Folder";	


			// mnuDone
			this.mnuDone.Text = "Done";
			this.mnuDone.Click += new EventHandler(mnuDone_Click);

			// mnuCancel
			this.mnuCancel.Text = "Cancel";
			this.mnuCancel.Click += new EventHandler(mnuCancel_Click);

			// txtNewFolder
			this.txtNewFolder.Location = new Point(4, 44);
			this.txtNewFolder.Size = new Size(233, 21);			
			this.txtNewFolder.LostFocus += new EventHandler(txtNewFolder_LostFocus);			
			this.txtNewFolder.GotFocus += new EventHandler(txtNewFolder_GotFocus);	


			// FrmNewFolder
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.txtNewFolder);
			this.Controls.Add(this.pnlHeading);
			this.Controls.Add(this.lblHeading);
			this.Menu = this.mainMenu;
			this.Text = "NewsGator Mobile";
			this.Closing += new CancelEventHandler(this.FrmNewFolder_Closing);
			this.Resize += new System.EventHandler(this.FrmNewFolder_Resize);					
			this.Load += new System.EventHandler(this.FrmNewFolder_Load);
			this.GotFocus += new EventHandler(this.FrmNewFolder_GotFocus);
		}

		/// <summary>
		/// An empty name, or one of only spaces, closes as Cancel, so the Closing handler creates
		/// nothing.
		/// </summary>
		private void mnuDone_Click(object sender, EventArgs e)
		{
			if (this.txtNewFolder.Text.Trim().Length > 0)
			{
				this.DialogResult = DialogResult.OK;
			}
			else
			{
				this.DialogResult = DialogResult.Cancel;	
			}		
		}//end of mnuDone_Click method


		private void mnuCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}//end of mnuCancel_Click method


		/// <summary>
		/// The folder is created during close and only for an OK result. A failure is shown, and
		/// the dialog stays open.
		/// </summary>
		private void FrmNewFolder_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			//if the user clicks on 'Done', create a new directory
			if (this.DialogResult == DialogResult.OK)
			{			

				try
				{
					// This local hides the field of the same name. A path of \My Documents and a
					// typed name of " Feeds " give \My Documents\Feeds, since the trim removes the
					// spaces on both sides; CreateDirectory also makes any missing parent folders.
					string path = this.path + "\\" + this.txtNewFolder.Text.Trim();
					Directory.CreateDirectory(path);

					TreeNode newNode = new TreeNode();
					newNode.Text = this.txtNewFolder.Text.Trim();
					newNode.Tag = path;

					string sMsg = "The storage location has been changed to " + path;
					MessageBox.Show(sMsg,"Storage Location",MessageBoxButtons.OK,MessageBoxIcon.Asterisk,MessageBoxDefaultButton.Button1);
					
					// The node is handed over only after the directory exists; if CreateDirectory
					// throws, control jumps to the catch and the picker's tree is left unchanged.
					this.parentForm.SetNewNode(newNode);
				}
				catch(Exception ex)
				{
					string sMsg = "Could not create new folder:\r\n\r\n" + ex.Message;
					MessageBox.Show(sMsg,"Storage Location",MessageBoxButtons.OK,MessageBoxIcon.Hand,MessageBoxDefaultButton.Button1);
					// Cancelling the close keeps the dialog open with the typed name, so the user
					// can change it and press Done again.
					e.Cancel = true;
				}
			}
		}//end of FrmNewFolder_Closing method

		private void FrmNewFolder_Resize(object sender, EventArgs e)
		{
			try
			{
				Globals.ScreenOrientation  currentOrientation = Globals.ScreenOrientation.Portrait;
				
				if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
				{
					currentOrientation = Globals.ScreenOrientation.Landscape;
				}
				
				if (currentOrientation != this.currentOrientation)
				{
					this.currentOrientation = currentOrientation;					
					this.SizeForm();
				}			
			}
			catch( Exception)
			{
			}
		}//end of FrmNewFolder_Resize method


		private void FrmNewFolder_Load(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			
			try
			{
				this.currentOrientation = Globals.ScreenOrientation.Portrait;
				if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
				{
					this.currentOrientation = Globals.ScreenOrientation.Landscape;
				}

				this.SizeForm();
			}
			catch
			{}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}//end of FrmNewFolder_Load method


		private void FrmNewFolder_GotFocus(object sender, EventArgs e)
		{
			if (this.txtNewFolder.Enabled)
			{
				txtNewFolder.Focus();
			}		
		}//end of FrmNewFolder_GotFocus method


		private void SizeForm()
		{
			foreach(Control oControl in this.Controls)
			{
				if ((oControl is Label) || (oControl is TextBox) || (oControl is CheckBox))
				{
					// Stretches each label and text box so the right margin matches the left: with
					// Left 4 and a client width of 240 the width becomes 232.
					oControl.Width = (this.ClientSize.Width - oControl.Left*2);					
				}
			}
		}//end of SizeForm method


		private void txtNewFolder_GotFocus(object sender, EventArgs e)
		{
			// The soft input panel is enabled only when Keyboard.IsKeyboard, asked with its
			// registry check, returns false; otherwise the panel is left as it is.
			if(!ZalbeRio.SmartReadPPC.Controls.Keyboard.IsKeyboard(ZalbeRio.SmartReadPPC.Controls.Keyboard.CheckMethod.kRegistry) )
			{
				this.inputPanel.Enabled = true;			
			}
		}//end of txtNewFolder_GotFocus method


		private void txtNewFolder_LostFocus(object sender, EventArgs e)
		{
			// Switched off on every loss of focus, whatever the check decided when focus arrived.
			this.inputPanel.Enabled = false;
		}//end of txtNewFolder_LostFocus method

	}//end of NewFolder class
}//end of namespace

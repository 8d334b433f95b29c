using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZalbeRio.SmartReadPPC.Utils;
using ZalbeRio.SmartReadPPC;
using System.IO;

namespace ZalbeRio.SmartReadPPC
{
	/// <summary>
    /// Summary description for FrmDirectoryPicker.
	/// </summary>
	public class FrmDirectoryPicker:Form
	{
		//members
		private System.Windows.Forms.Label lblHeading;		
        private System.Windows.Forms.TreeView treDirectory;
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem mnuDone;
        private System.Windows.Forms.MenuItem mnuMenu;
        private System.Windows.Forms.MenuItem mnuNewFolder;
        private System.Windows.Forms.MenuItem mnuCancel;
        private System.Windows.Forms.Panel pnlHeading;

		#region Properties
        public string Directory
        {
            get
            {
                return newDirectory;
            }
            set
            {
                this.newDirectory = value;
            }
        }//end of Directory property
		#endregion

		//private members
		private Globals.ScreenOrientation  currentOrientation = Globals.ScreenOrientation.Portrait;
        private Form parentForm = null;
		private string newDirectory= string.Empty;
		private string oldDirectory = string.Empty;
		private TreeNode selectedNode = null;
		
		/// <summary>
		/// The new directory starts equal to the old one. It therefore comes back unchanged on
		/// Cancel or when the same folder is chosen.
		/// </summary>
		public FrmDirectoryPicker(Form parentForm, string oldDirectory)
		{
			InitializeComponent();

			//Form Creation settings
			this.parentForm = parentForm;
			this.oldDirectory = oldDirectory;
			newDirectory = oldDirectory;
		}//end of FrmDirectoryPicker

		protected override void Dispose(bool disposing)
		{
			
			base.Dispose(disposing);
		}//end of Dispose method

		private void InitializeComponent()
		{
			this.lblHeading = new Label();            
            this.treDirectory = new TreeView();
            this.mainMenu = new MainMenu();
            this.mnuDone = new MenuItem();
            this.mnuMenu = new MenuItem();
            this.pnlHeading = new Panel();
            this.mnuNewFolder = new MenuItem();
            this.mnuCancel = new MenuItem();
            
            
            // lblHeading            
            this.lblHeading.ForeColor = System.Drawing.SystemColors.Highlight;
            this.lblHeading.Location = new Point(4, 4);
            this.lblHeading.Size = new Size(144, 20);	
            this.lblHeading.Text = "Storage Directory";	

			// treDirectory			
			this.treDirectory.Location = new Point(60, 58);
			this.treDirectory.Size = new Size(112, 39);
            
            // main menu
            this.mainMenu.MenuItems.Add(this.mnuDone);
            this.mainMenu.MenuItems.Add(this.mnuMenu);
            
            // mnuDone
            this.mnuDone.Text = "Done";
            this.mnuDone.Click += new EventHandler(mnuDone_Click);

            // mnuMenu
            this.mnuMenu.MenuItems.Add(this.mnuNewFolder);
            this.mnuMenu.MenuItems.Add(this.mnuCancel);
            this.mnuMenu.Text = "Menu";

            //pnlHeading
            this.pnlHeading.BackColor = Color.Black;
            this.pnlHeading.Location = new Point(0, 24);
            this.pnlHeading.Size = new Size(240, 1);
            
            // mnuNewFolder
            this.mnuNewFolder.Text = "New Folder";
            this.mnuNewFolder.Click +=new EventHandler(mnuNewFolder_Click);

            //mnuCancel
            this.mnuCancel.Text = "Cancel";
            this.mnuCancel.Click += new EventHandler(mnuCancel_Click);

			// frmDirectoryPicker
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.pnlHeading);
			this.Controls.Add(this.treDirectory);
			this.Controls.Add(this.lblHeading);
			this.Menu = this.mainMenu;
			this.Text = "NewsGator Mobile";
			this.Closing += new CancelEventHandler(this.FrmDirectoryPicker_Closing);
			this.Resize += new System.EventHandler(this.FrmDirectoryPicker_Resize);					
			this.Load += new System.EventHandler(this.FrmDirectoryPicker_Load);			
			this.GotFocus += new EventHandler(this.FrmDirectoryPicker_GotFocus);
		}//end of InitializeComponent method

		#region Events
		private void FrmDirectoryPicker_Load(object sender, System.EventArgs e)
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
				
				//Initially there will be only one node.
				//It will the root levl path - \\.
				//this node will contain some sub node
				TreeNode root = new TreeNode();
				// The root node is "\" and its Tag holds the same path. Every Tag in the tree is a
				// full path used for file operations.
				root.Text = "\\";
				root.Tag = root.Text;
				treDirectory.Nodes.Add(root);

				//check to see that this directory exists, then build tree structure
				DirectoryInfo dirInfo = new DirectoryInfo(root.Tag.ToString());
				
				if (dirInfo.Exists)
				{
					// The whole directory tree is built at load time, recursively. The walk also
					// records the node matching the old directory.
					this.BuildDirectoryTree(root);
					if (this.selectedNode != null)
					{
						// The tree takes focus first so that the preselected node shows as
						// selected.
						this.treDirectory.Focus();
						this.treDirectory.SelectedNode = this.selectedNode;
					}
				}
				else
				{
					string sMessage = "The root directory "+root.Tag + " does not exist";
					MessageBox.Show(sMessage,"Directory Picker",MessageBoxButtons.OK,MessageBoxIcon.Error,MessageBoxDefaultButton.Button1);
				}

			}
			catch
			{}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}//end of FrmDirectoryPicker_Load method


		private void FrmDirectoryPicker_GotFocus(object sender, EventArgs e)
		{
			if (treDirectory.Enabled)
			{
				treDirectory.Focus();
			}
		}//end of FrmDirectoryPicker_GotFocus method

		private void FrmDirectoryPicker_Resize(object sender, EventArgs e)
		{
			try
			{
				Globals.ScreenOrientation currentOrientation = Globals.ScreenOrientation.Portrait;
				
				if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
				{
					currentOrientation = Globals.ScreenOrientation.Landscape;
				}
				
				if (currentOrientation!= this.currentOrientation)
				{
					this.currentOrientation = currentOrientation;					
					this.SizeForm();
				}			
			}
			catch(Exception)
			{
			}
		}//end of FrmDirectoryPicker_Resize method

		private void FrmDirectoryPicker_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// This runs for OK and for any other non-Cancel close.
			if (this.DialogResult != DialogResult.Cancel)
			{
				try
				{					
					//handle when the directory has not changed or the user hasnt selected a directory
					if (this.treDirectory.SelectedNode == null)
					{
						// The close is cancelled so the user must pick a folder or choose Cancel.
						e.Cancel = true;
						
						string sMsg = "Please select a download directory.";
						MessageBox.Show(sMsg,"Download Location",MessageBoxButtons.OK,MessageBoxIcon.Error,MessageBoxDefaultButton.Button1);					
					}					
					else if(this.oldDirectory != this.treDirectory.SelectedNode.Tag.ToString())
					{
						//get the directory files; an empty old directory has none to move
						string[] feedList = this.oldDirectory.Length > 0 ? System.IO.Directory.GetFiles(this.oldDirectory) : new string[0];
						// The root "\" already ends in a separator, so it is not doubled.
						string targetDirectory = this.treDirectory.SelectedNode.Tag.ToString().TrimEnd('\\');
						System.Collections.ArrayList movedFiles = new System.Collections.ArrayList();

						//move the xml files to the new selected directory 
						try
						{
							foreach(string feedFile in feedList)
							{
								FileInfo fileInfo = new FileInfo(feedFile);
								// Only names ending in ".xml" move, and names starting with
								// "AppConfig" stay put. Both checks are case-sensitive.
								if (fileInfo.Name.EndsWith(".xml") && (!fileInfo.Name.StartsWith("AppConfig")) && File.Exists(fileInfo.FullName))
								{
									File.Move(fileInfo.FullName,targetDirectory + "\\" + fileInfo.Name);
									movedFiles.Add(fileInfo);
								}			
							}//end of for loop
						}
						catch(Exception)
						{
							// Files already moved go back, so all feeds stay in the old directory.
							foreach(FileInfo fileInfo in movedFiles)
							{
								File.Move(targetDirectory + "\\" + fileInfo.Name, fileInfo.FullName);
							}
							throw;
						}

						// Set the new directory
						this.newDirectory = this.treDirectory.SelectedNode.Tag.ToString();
					}
				}
				catch(Exception )
				{
					// Any error keeps the picker open, and the directory property is not changed.
					MessageBox.Show("Could not change the directory. Please check to ensure proper write permissions and sufficient space.","Directory Picker",MessageBoxButtons.OK,MessageBoxIcon.Error,MessageBoxDefaultButton.Button1);					
					e.Cancel = true;
				}
			}
		}//end of FrmDirectoryPicker_Closing method

		private void mnuDone_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			
		}//end of mnuDone_Click method

		private void mnuNewFolder_Click(object sender, EventArgs e)
		{
			if (this.treDirectory.SelectedNode != null)
			{
				// The Tag holds the full path of the selected folder, which becomes the parent of
				// the new folder.
				string sPath  = this.treDirectory.SelectedNode.Tag.ToString();
				
				FrmNewFolder dlg = new FrmNewFolder(this,sPath);
				dlg.ShowDialog();
			}		
		}//end of mnuNewFolder_Click method

		private void mnuCancel_Click(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}//end of mnuCancel_Click metho
		#endregion
        #region
		private void SizeForm()
		{
			// this method handles resizing the controls on the form
			foreach(Control oControl in this.Controls)
			{
				if ((oControl is Label) || (oControl is TextBox)|| (oControl is CheckBox) )
				{					
					oControl.Width = (this.ClientSize.Width - oControl.Left*2);					
				}
			}

			// resize treDirectory
			int height = this.ClientSize.Height - ( pnlHeading.Top + this.pnlHeading.Height );
			// The tree fills everything below the heading rule. For example, 268 - (24 + 1) gives
			// a height of 243 starting at y = 25.
			this.treDirectory.Bounds = new Rectangle(0,this.pnlHeading.Top + this.pnlHeading.Height,this.ClientSize.Width,  height);
            
		}//end of SIzeForm method


		/// <summary>
		/// This recurses into every subdirectory. A folder that throws ends only its own branch,
		/// and the nodes already added stay.
		/// </summary>
		private void BuildDirectoryTree(TreeNode node)
		{
			// If nothing has been set, we'll use this to select the correct item

			if ( (this.oldDirectory.Length > 0) && (this.oldDirectory == node.Tag.ToString()) )
			{
				this.selectedNode = node;
			}


			//Level 0 - \\ with tag \\
			//Level 1 - \My Documents
			//Level 2 - \My Documents\Temp

			//level 0 - created in FrmDirectoryPicker_Load method
			//level 1 - initially get the system base root paths			
			try
			{	
				//Build Directory Tree				
				DirectoryInfo dirInfo = new DirectoryInfo(node.Tag.ToString());
				if (dirInfo.Exists)
				{

					foreach(DirectoryInfo subDirInfo in dirInfo.GetDirectories())
					{
						TreeNode subTreeNode = new TreeNode();
						subTreeNode.Text = subDirInfo.Name;
						subTreeNode.Tag = subDirInfo.FullName;
						node.Nodes.Add(subTreeNode);
						this.BuildDirectoryTree(subTreeNode);
					}
				}

			}
			catch
			{}
		}//end of BuildDirectoryTree method
		#endregion

		public void SetNewNode(TreeNode newNode)
		{
			//add the new node to the tree directory
			if (this.treDirectory.SelectedNode != null)
			{
				// The node goes under the current selection and becomes the selection. Done then
				// treats it as the chosen directory.
				this.treDirectory.SelectedNode.Nodes.Add(newNode);
				this.treDirectory.SelectedNode = newNode;
			}
		}//end of SetNewNode method
	}//end of FrmDirectoryPicker class
}//end of namespace

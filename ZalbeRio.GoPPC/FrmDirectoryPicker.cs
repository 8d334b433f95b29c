/*
 * Lets the user pick a storage directory from a tree of every folder under the root "\", and moves
 * the program's stored data into it. Load builds the whole tree recursively and marks the node
 * whose path equals the starting directory so it can be preselected. When the form closes with any
 * result other than Cancel, Closing requires a selection. If the chosen path differs from the old
 * one, it moves the qualifying .xml files across, rolling them back on failure, and only then
 * updates Directory. Resize lays the controls out again only when the screen flips between
 * portrait and landscape.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using ZalbeRio.GoPPC.Utils;

namespace ZalbeRio.GoPPC {
	/// <summary>
	/// Summary description for FrmDirectoryPicker.
	/// </summary>
	public class FrmDirectoryPicker : System.Windows.Forms.Form {
		/// <summary>
		/// Orientation the controls were last laid out for; Load sets it and Resize compares
		/// against it, so SizeForm runs only on an actual flip.
		/// </summary>
		private ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation currentOrientation;

		private System.Windows.Forms.Form parentForm;
		/// <summary>
		/// Node whose path matched oldDirectory during BuildDirectoryTree; it stays null when
		/// nothing matched, and Load then leaves the tree unselected.
		/// </summary>
		private System.Windows.Forms.TreeNode selectedNode;
		/// <summary>
		/// Result read after the dialog closes; it starts equal to the old directory and changes
		/// here only after every file has moved, so a cancelled or failed close leaves the old
		/// path.
		/// </summary>
		public string Directory {
			get {
				return newDirectory;
			}
			set {
				newDirectory = value;
			}
		}
		private string newDirectory = string.Empty;
		/// <summary>
		/// Source of the move and the key for preselection; the match is an exact ordinal string
		/// compare against node paths, so a trailing backslash or different case finds no node.
		/// </summary>
		private string oldDirectory = string.Empty;

		private System.Windows.Forms.Label lblHeading;
		private System.Windows.Forms.TreeView treDirectory;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem mnuDone;
		private System.Windows.Forms.MenuItem mnuMenu;
		private System.Windows.Forms.MenuItem mnuNewFolder;
		private System.Windows.Forms.MenuItem mnuCancel;
		private System.Windows.Forms.Panel pnlHeading;

		public FrmDirectoryPicker(System.Windows.Forms.Form parentForm, string oldDirectory) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.parentForm = parentForm;
			this.oldDirectory = oldDirectory;
			this.newDirectory = oldDirectory;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.lblHeading = new System.Windows.Forms.Label();
			this.treDirectory = new System.Windows.Forms.TreeView();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.mnuDone = new System.Windows.Forms.MenuItem();
			this.mnuMenu = new System.Windows.Forms.MenuItem();
			this.mnuNewFolder = new System.Windows.Forms.MenuItem();
			this.mnuCancel = new System.Windows.Forms.MenuItem();
			this.pnlHeading = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// lblHeading
			// 
			this.lblHeading.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lblHeading.Location = new System.Drawing.Point(4, 4);
			this.lblHeading.Name = "lblHeading";
			this.lblHeading.Size = new System.Drawing.Size(144, 20);
			this.lblHeading.Text = "Storage Directory";
			// 
			// treDirectory
			// 
			this.treDirectory.Location = new System.Drawing.Point(60, 58);
			this.treDirectory.Name = "treDirectory";
			this.treDirectory.Size = new System.Drawing.Size(112, 39);
			this.treDirectory.TabIndex = 1;
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.mnuDone);
			this.mainMenu.MenuItems.Add(this.mnuMenu);
			// 
			// mnuDone
			// 
			this.mnuDone.Text = "Done";
			this.mnuDone.Click += new System.EventHandler(this.mnuDone_Click);
			// 
			// mnuMenu
			// 
			this.mnuMenu.MenuItems.Add(this.mnuNewFolder);
			this.mnuMenu.MenuItems.Add(this.mnuCancel);
			this.mnuMenu.Text = "Menu";
			// 
			// mnuNewFolder
			// 
			this.mnuNewFolder.Text = "New Folder";
			this.mnuNewFolder.Click += new System.EventHandler(this.mnuNewFolder_Click);
			// 
			// mnuCancel
			// 
			this.mnuCancel.Text = "Cancel";
			this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
			// 
			// pnlHeading
			// 
			this.pnlHeading.BackColor = System.Drawing.Color.Black;
			this.pnlHeading.Location = new System.Drawing.Point(0, 24);
			this.pnlHeading.Name = "pnlHeading";
			this.pnlHeading.Size = new System.Drawing.Size(240, 1);
			// 
			// FrmDirectoryPicker
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.pnlHeading);
			this.Controls.Add(this.treDirectory);
			this.Controls.Add(this.lblHeading);
			this.Menu = this.mainMenu;
			this.Name = "FrmDirectoryPicker";
			this.Text = "NewsGator Go!";
			this.Resize += new System.EventHandler(this.FrmDirectoryPicker_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmDirectoryPicker_Closing);
			this.GotFocus += new System.EventHandler(this.FrmDirectoryPicker_GotFocus);
			this.Load += new System.EventHandler(this.FrmDirectoryPicker_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Orientation comes from the primary screen's bounds: a 320x240 screen is wider than tall
		/// and counts as Landscape, while 240x320 stays Portrait.
		/// </summary>
		private void FrmDirectoryPicker_Load(object sender, EventArgs e) {
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

			try {
				currentOrientation = ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation.Portrait;
				System.Drawing.Rectangle rect;
				rect = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
				if (rect.Width > System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height) {
					currentOrientation = ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation.Landscape;
				}

				SizeForm();

				// add root node manually...
				TreeNode rootNode = new TreeNode();

				// Tag holds the path that is listed and later moved to; for the root, Text and Tag
				// are the same single backslash.
				rootNode.Text = "\\";
				rootNode.Tag = rootNode.Text;
				
				DirectoryInfo rootParentInfo = new DirectoryInfo(rootNode.Tag.ToString());
				if (rootParentInfo.Exists) {
					BuildDirectoryTree(rootNode);
					// Added once built: a tree takes each node slowly, and a Linux root holds tens
					// of thousands of folders.
					treDirectory.Nodes.Add(rootNode);
					
					// Focus is given to the tree before selecting, so the preselected node shows
					// highlighted.
					if (selectedNode != null) {
						treDirectory.Focus();
						treDirectory.SelectedNode = selectedNode;
					}
				} else {
					// The wait cursor is cleared before the message box, so the user is not shown
					// a busy cursor while the box waits.
					System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
					System.Windows.Forms.MessageBox.Show("The root directory " + rootNode.Tag + " does not exist", "Directory Picker", System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1);					
				}
			} catch {
			} finally {
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			}
		}

		/// <summary>
		/// Passes focus straight to the tree so keys navigate folders.
		/// </summary>
		private void FrmDirectoryPicker_GotFocus(object sender, System.EventArgs e) {
			if (treDirectory.Enabled) {
				treDirectory.Focus();
			}
		}

		private void FrmDirectoryPicker_Resize(object sender, System.EventArgs e) {
			try {
				ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation orientationState = ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation.Portrait;
				System.Drawing.Rectangle rect;
				rect = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
				if (rect.Width > System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height) {
					orientationState = ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation.Landscape;
				}

				if (orientationState != currentOrientation) {
					currentOrientation = orientationState;
					SizeForm();
				}
			} catch (System.Exception) {
			}
		}

		/// <summary>
		/// A close with no DialogResult set, such as from the title bar, is not Cancel and goes
		/// through the same checks.
		/// </summary>
		private void FrmDirectoryPicker_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			// Cancel = User didn't choose storage directory...
			if (this.DialogResult != DialogResult.Cancel) {
				try {
					if (treDirectory.SelectedNode == null) {
						e.Cancel = true;
						string msg = "Please select a download directory.";
						System.Windows.Forms.MessageBox.Show(msg, "Download Location", System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1);
					} else {
						// The notice appears before the move is tried, so it shows even when the
						// move then fails.
						if (oldDirectory != treDirectory.SelectedNode.Tag.ToString()) {
							string msg = "The storage location has been changed to " + treDirectory.SelectedNode.Tag.ToString() + "...";
							System.Windows.Forms.MessageBox.Show(msg, "Storage Location", System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1);

							// do move... then reset
							// The root's path already ends in a backslash, which is not doubled.
							string newPath = treDirectory.SelectedNode.Tag.ToString().TrimEnd('\\') + "\\";
							System.Collections.ArrayList moved = new System.Collections.ArrayList();
							try {
								System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
								// An empty old directory means nothing to move; only the new path
								// is recorded.
								if (oldDirectory.Length > 0) {
									foreach (string file in System.IO.Directory.GetFiles(oldDirectory)) {
										FileInfo fileInfo = new FileInfo(file);
										// Only names ending in ".xml" (case-sensitive) and not
										// starting with "AppConfig" are moved.
										if (fileInfo.Name.EndsWith(".xml") && !fileInfo.Name.StartsWith("AppConfig") && File.Exists(fileInfo.FullName)) {
											File.Move(fileInfo.FullName, newPath + fileInfo.Name);
											// Each FileInfo keeps its old FullName, which the
											// rollback uses as the destination.
											moved.Add(fileInfo);
										}
									}
								}

							} catch (Exception ex) {
								// The files moved before the failure go back to the old directory,
								// where Directory still points, before the outer handler cancels the
								// close.
								foreach (FileInfo fileInfo in moved) {
									File.Move(newPath + fileInfo.Name, fileInfo.FullName);
								}
								throw ex;
							} finally {
								System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
							}
							
							// Reached only when all moves succeeded, so Directory never points at
							// a half-filled folder.
							newDirectory = treDirectory.SelectedNode.Tag.ToString();
						}
					}
				} catch (System.Exception) {
					string msg = "Could not change the directory. Please check to ensure proper write permissions and sufficient space.";					
					System.Windows.Forms.MessageBox.Show(msg, "Directory Picker", System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1);
					// Any failure, including a rolled-back move, keeps the dialog open so the user
					// can pick again.
					e.Cancel = true;
				}
			}
		}

		private void mnuDone_Click(object sender, System.EventArgs e) {
			this.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Without a selection there is no parent path, so nothing opens.
		/// </summary>
		private void mnuNewFolder_Click(object sender, System.EventArgs e) {
			if (treDirectory.SelectedNode != null) {
				string curPath = treDirectory.SelectedNode.Tag.ToString();

				Form form = new FrmNewFolder(this, curPath);
				form.ShowDialog();
			}
		}

		private void mnuCancel_Click(object sender, System.EventArgs e) {
			this.DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Labels, text boxes and check boxes keep equal side margins: lblHeading at Left 4 on a
		/// 240-wide client gets width 232. The tree fills the area below the one-pixel heading
		/// rule: 24 + 1 = 25, so on a 268-high client it is 243 high.
		/// </summary>
		private void SizeForm() {
			// Resize Controls
			foreach(Control c in this.Controls) {
				if (c is System.Windows.Forms.Label || c is System.Windows.Forms.TextBox || c is System.Windows.Forms.CheckBox) {
					c.Width = this.ClientSize.Width - (c.Left * 2);
				}
			}
			

			// Tree View
			int height = this.ClientSize.Height - (pnlHeading.Top+pnlHeading.Height);
			treDirectory.Bounds = new System.Drawing.Rectangle(0, pnlHeading.Top+pnlHeading.Height, this.ClientSize.Width, height);
		}

		/// <summary>
		/// Depth-first walk that fills the whole subtree before returning; a folder that cannot be
		/// read simply gets no children.
		/// </summary>
		private void BuildDirectoryTree(TreeNode node) {
			if (oldDirectory.Length > 0 && oldDirectory == node.Tag.ToString()) {
				this.selectedNode = node;
			}

			try {
				DirectoryInfo info = new DirectoryInfo(node.Tag.ToString());
				// A link is listed but not walked: it leads back into folders the walk already
				// holds, endlessly so for a link to a parent (a Linux root has such links).
				if (info.Exists && (info.Attributes & FileAttributes.ReparsePoint) == 0) {
					foreach (DirectoryInfo directory in info.GetDirectories()) {
						TreeNode newNode = new TreeNode();
						newNode.Text = directory.Name;
						// The full path goes in Tag because Closing and New Folder read the path
						// from there, not from the displayed name.
						newNode.Tag = directory.FullName;

						node.Nodes.Add(newNode);
									
						BuildDirectoryTree(newNode);
					}
				}
			} catch {}
		}

		/// <summary>
		/// Does nothing without a selection; otherwise the node becomes a child of the selection
		/// and is selected. Its Tag must hold its full path, as Closing and New Folder read it.
		/// </summary>
		public void SetNewNode(TreeNode newNode) {
			if (treDirectory.SelectedNode != null) {
				treDirectory.SelectedNode.Nodes.Add(newNode);
				treDirectory.SelectedNode = newNode;
			}
		}
	}
}

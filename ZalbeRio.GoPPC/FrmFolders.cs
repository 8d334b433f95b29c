/*
 * Modal dialog that shows the user's folder hierarchy, read from an outline file beside the
 * executable, and lets one folder be chosen. Load sizes the tree and calls RefreshUI, which parses
 * the file and has DrawTree turn folder outline elements into nodes whose Tag is the integer
 * folder id. Done, or Enter on a selected node, closes with OK; Cancel closes with Cancel. Callers
 * then read treeView.SelectedNode. If loading fails, the error is shown and the dialog ends as
 * Cancel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Web.Services.Protocols;
using System.Security.Cryptography.X509Certificates;
using ZalbeRio.GoPPC.Utils;

namespace ZalbeRio.GoPPC {
	/// <summary>
	/// Summary description for FrmFolders.
	/// </summary>
	public class FrmFolders : System.Windows.Forms.Form {
		private FrmHome parent;

		private ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation currentOrientation;

		private System.Windows.Forms.MainMenu mainMenu;
		/// <summary>
		/// Public so callers can read the chosen node and its folder-id Tag after the dialog
		/// returns.
		/// </summary>
		public System.Windows.Forms.TreeView treeView;
		private System.Windows.Forms.MenuItem mnuDone;
		private System.Windows.Forms.MenuItem mnuMenu;
		private System.Windows.Forms.MenuItem mnuCancel;
		private System.Windows.Forms.Label lblQuickClip;
		private System.Windows.Forms.TextBox txtQuickClipFolder;
		/// <summary>
		/// Holds the single image that every node uses.
		/// </summary>
		private System.Windows.Forms.ImageList imageList;

		private System.Windows.Forms.MainMenu mainMenu1;

		/// <summary>  The outline file in the program folder that the tree is built from. </summary>
		protected string opmlFile = "folders.opml";

		public FrmFolders(FrmHome parent) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.parent = parent;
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmFolders));
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.mnuDone = new System.Windows.Forms.MenuItem();
			this.mnuCancel = new System.Windows.Forms.MenuItem();
			this.treeView = new System.Windows.Forms.TreeView();
			this.imageList = new System.Windows.Forms.ImageList();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.mnuDone);
			this.mainMenu.MenuItems.Add(this.mnuCancel);
			// 
			// mnuDone
			// 
			this.mnuDone.Text = "Done";
			this.mnuDone.Click += new System.EventHandler(this.mnuDone_Click);
			// 
			// mnuCancel
			// 
			this.mnuCancel.Text = "Cancel";
			this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
			// 
			// treeView
			// 
			this.treeView.ImageIndex = 0;
			this.treeView.ImageList = this.imageList;
			this.treeView.Location = new System.Drawing.Point(69, 80);
			this.treeView.Name = "treeView";
			this.treeView.SelectedImageIndex = 0;
			this.treeView.Size = new System.Drawing.Size(100, 113);
			this.treeView.TabIndex = 0;
			this.treeView.Visible = false;
			this.treeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeView_KeyDown);
			// 
			// imageList
			// 
			this.imageList.Images.Clear();
			this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
			// 
			// FrmFolders
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.treeView);
			this.Menu = this.mainMenu;
			this.Name = "FrmFolders";
			this.Text = "NewsGator Go!";
			this.Resize += new System.EventHandler(this.FrmFolders_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmFolders_Closing);
			this.GotFocus += new System.EventHandler(this.FrmFolders_GotFocus);
			this.Load += new System.EventHandler(this.FrmFolders_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void mnuDone_Click(object sender, System.EventArgs e) {
			this.DialogResult = DialogResult.OK;
		}

		private void mnuCancel_Click(object sender, System.EventArgs e) {
			this.DialogResult = DialogResult.Cancel;
		}

		private void FrmFolders_Load(object sender, System.EventArgs e) {
			try {
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

				SizeForm();

				RefreshUI();
			} catch(Exception ex) {
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				// Lets the form repaint with the normal cursor before the modal message box
				// blocks.
				System.Windows.Forms.Application.DoEvents();

				string msg = "Could not load your current folders.\r\n\r\n" + ex.Message;
				System.Windows.Forms.MessageBox.Show(msg, "Folders", System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1);

				// Closes the dialog as cancelled, so callers do not treat an empty tree as a
				// choice.
				this.DialogResult = DialogResult.Cancel;
			} finally {
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			}		
		}

		/// <summary>
		/// The callers read treeView.SelectedNode after the dialog has closed. Mono destroys a
		/// dialog's handles then, and a tree without a handle reports the node selected before it
		/// had one, so the tree leaves the form first and keeps the chosen node.
		/// </summary>
		private void FrmFolders_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			this.Controls.Remove(this.treeView);
		}

		/// <summary>
		/// The layout is redone only when the orientation differs from the one stored last.
		/// </summary>
		private void FrmFolders_Resize(object sender, System.EventArgs e) {
			try {	
				ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation orientationState = ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation.Portrait;
				if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width > System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height) {
					orientationState = ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation.Landscape;
				}

				if (orientationState != currentOrientation) {
					currentOrientation = orientationState;
					SizeForm();
				}
			} catch(Exception ex) {
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				System.Windows.Forms.Application.DoEvents();

				string msg = "Could not load your current folders.\r\n\r\n" + ex.Message;
				System.Windows.Forms.MessageBox.Show(msg, "Folders", System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1);

				this.DialogResult = DialogResult.Cancel;
			}
		}

		private void FrmFolders_GotFocus(object sender, System.EventArgs e) {
			if (treeView != null) {
				treeView.Focus();
			}
		}

		private void RefreshUI() {
			System.Xml.XmlDocument doc;

			doc = new System.Xml.XmlDocument();
			// With no resolver, parsing does not fetch external DTDs or entities referenced by the
			// file.
			doc.XmlResolver = null;
			
			// Builds the path as the directory of the executing assembly's first module, plus a
			// backslash, plus opmlFile; if that file is absent the tree stays hidden and empty.
			string fileName = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + opmlFile;
			
			if (System.IO.File.Exists(fileName)) {
				doc.Load(fileName);

				DrawTree(doc.DocumentElement, treeView.Nodes);

				// When the outline yields no folder at all, Nodes[0] throws and Load reports the
				// error.
				treeView.SelectedNode = treeView.Nodes[0];

				treeView.Visible = true;
				treeView.ExpandAll();
			}
		}

		private void SizeForm() {
			treeView.Left = 0;
			treeView.Top = 0;
			treeView.Height = this.ClientSize.Height;
			treeView.Width = this.ClientSize.Width;
		}

		/// <summary>
		/// Only "outline" elements with an ng:id and an ng:feed of "false" (trimmed, any case)
		/// become nodes. A missing ng:feed or title, or a non-numeric ng:id, throws up to Load.
		/// Other elements add nothing, but their children are still walked into the same
		/// collection.
		/// </summary>
		private void DrawTree(System.Xml.XmlElement xe, System.Windows.Forms.TreeNodeCollection tnc) {
				
			if (xe.Name == "outline" && xe.Attributes["ng:id"] != null) {
				
				int folderId = Convert.ToInt32(xe.Attributes["ng:id"].Value);
				string xmlVal = xe.Attributes["ng:feed"].Value.Trim().ToUpper();
				
				if (xmlVal.CompareTo("FALSE") == 0) {
					// "\r\n" is replaced first so it yields one space, not two: "A\r\nB" becomes
					// "A B".
					string title = xe.Attributes["title"].Value.Trim().Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");

					TreeNode tn = new TreeNode();
					tn.Tag = folderId;
					tn.Text = title;
					tn.SelectedImageIndex = 0;
					tn.ImageIndex = 0;
					tnc.Add(tn);

					// Later descendants attach under this folder, which gives the nesting; e.g. a
					// folder with id 7 holding folder 9 shows 9 as a child of 7.
					tnc = tn.Nodes;
				}
			}

			for (int i=0; i<xe.ChildNodes.Count; i++) {
				// Text, comment and whitespace nodes are skipped.
				if (xe.ChildNodes[i].NodeType == System.Xml.XmlNodeType.Element) {
					DrawTree(xe.ChildNodes[i] as System.Xml.XmlElement, tnc);
				}
			}
		}

		private void treeView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			// Enter accepts only when a node is selected, matching what callers need to read.
			if (e.KeyCode == Keys.Enter) {
				TreeNode tn = treeView.SelectedNode;
				if (tn != null) {
					this.DialogResult = DialogResult.OK;
				}
			}
		}
	}
}

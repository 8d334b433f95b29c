using System;
using System.Windows.Forms;

namespace ZalbeRio.GoPPC {
	/// <summary>
	/// Picks a clippings folder from clippings.opml, which FrmHome.GetClippingsFolders writes in
	/// the folders.opml outline form. The selected node's Tag is the folder id. In quick-clip mode
	/// the folder that QuickClipFolderId names is selected at the start.
	/// </summary>
	public class FrmClippingsFolders : FrmFolders {
		private string quickClipFolderId = null;

		public FrmClippingsFolders(FrmHome parent, bool quickClipMode) : base(parent) {
			this.opmlFile = "clippings.opml";
			if (quickClipMode) {
				this.quickClipFolderId = parent.MySettings.GetSetting("QuickClipFolderId", "-1");
				this.Load += new System.EventHandler(this.FrmClippingsFolders_Load);
			}
		}

		private void FrmClippingsFolders_Load(object sender, System.EventArgs e) {
			SelectFolder(this.treeView.Nodes);
		}

		private void SelectFolder(TreeNodeCollection tnc) {
			foreach (TreeNode tn in tnc) {
				if (tn.Tag.ToString() == this.quickClipFolderId) {
					this.treeView.SelectedNode = tn;
					return;
				}
				SelectFolder(tn.Nodes);
			}
		}
	}
}

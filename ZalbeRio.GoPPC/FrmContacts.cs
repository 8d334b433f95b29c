/*
 * Lets the user pick email addresses from the device's contacts by checking them in a tree,
 * editing the caller's address list in place. The constructor stores that list, Load sizes the
 * tree and calls RefreshUI, and RefreshUI reads the contacts folder through PIMApplication.
 * RefreshUI then builds one name node per contact, with email child nodes, and checks addresses
 * already in the list. Check changes add or remove addresses in the shared list. Done or Cancel
 * sets DialogResult, and GetEmailAddresses joins the list into one string.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Text;
using ZalbeRio.GoPPC.Utils;

namespace ZalbeRio.GoPPC 
{
	public class FrmContacts : System.Windows.Forms.Form
	{
		/// <summary>
		/// Folder identifier passed to GetDefaultFolder in RefreshUI to obtain the contact items.
		/// </summary>
		private const int folderContactsConst = 10;

		private ZalbeRio.GoPPC.FrmHome parent;
		/// <summary>
		/// Holds address strings and is the caller's own list, so changes made by
		/// treeView_AfterCheck are visible outside the form.
		/// </summary>
		private ArrayList currentContactList;
		/// <summary>
		/// Compared in the Resize handler so the tree is resized only when the orientation changes.
		/// </summary>
		private ZalbeRio.GoPPC.Utils.Globals.ScreenOrientation currentOrientation;

		private System.Windows.Forms.MainMenu mainMenu;
		public System.Windows.Forms.TreeView treeView;
		private System.Windows.Forms.MenuItem mnuDone;
		private System.Windows.Forms.MenuItem mnuMenu;
		private System.Windows.Forms.MenuItem mnuCancel;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.MainMenu mainMenu1;
		
		public FrmContacts(ArrayList currentContactList)
		{
			InitializeComponent();
			this.currentContactList = currentContactList;
		}

		protected override void Dispose( bool disposing ) {
			base.Dispose (disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmContacts));
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.mnuDone = new System.Windows.Forms.MenuItem();
			this.mnuMenu = new System.Windows.Forms.MenuItem();
			this.mnuCancel = new System.Windows.Forms.MenuItem();
			this.treeView = new System.Windows.Forms.TreeView();
			this.imageList = new System.Windows.Forms.ImageList();
			this.SuspendLayout();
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
			this.mnuMenu.MenuItems.Add(this.mnuCancel);
			this.mnuMenu.Text = "Menu";
			// 
			// mnuCancel
			// 
			this.mnuCancel.Text = "Cancel";
			this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
			// 
			// treeView
			// 
			this.treeView.CheckBoxes = true;
			this.treeView.ImageIndex = 0;
			this.treeView.ImageList = this.imageList;
			this.treeView.Location = new System.Drawing.Point(69, 80);
			this.treeView.Name = "treeView";
			this.treeView.SelectedImageIndex = 0;
			this.treeView.Size = new System.Drawing.Size(100, 113);
			this.treeView.TabIndex = 0;
			this.treeView.Visible = false;
			this.treeView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterCheck);
			this.treeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeView_KeyDown);
			// 
			// imageList
			// 
			this.imageList.Images.Clear();
			this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
			this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource1"))));
			// 
			// FrmContacts
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.treeView);
			this.Menu = this.mainMenu;
			this.Name = "FrmContacts";
			this.Text = "NewsGator Go!";
			this.Resize += new System.EventHandler(this.FrmContacts_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmContacts_Closing);
			this.GotFocus += new System.EventHandler(this.FrmContacts_GotFocus);
			this.Load += new System.EventHandler(this.FrmContacts_Load);
			this.ResumeLayout(false);

		}

		private void mnuDone_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

		private void mnuCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		private void FrmContacts_Load(object sender, System.EventArgs e)
		{
			// Any exception while sizing or loading contacts is swallowed; finally still restores
			// the default cursor.
			try
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
				this.SizeForm();
				this.RefreshUI();
			}
			catch (Exception)
			{ }
			finally
			{
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
			}
		}

		private void FrmContacts_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		private void FrmContacts_Resize(object sender, System.EventArgs e)
		{
			try
			{
				Globals.ScreenOrientation newOrientation = Globals.ScreenOrientation.Portrait;
				System.Drawing.Rectangle s = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
				// Wider than tall counts as landscape, so 320x240 gives Landscape and 240x320
				// gives Portrait.
				if (s.Width > System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height)
				{
					newOrientation = Globals.ScreenOrientation.Landscape;
				}
				if (newOrientation != this.currentOrientation)
				{
					this.currentOrientation = newOrientation;
					this.SizeForm();
				}
			}
			catch (Exception)
			{}
		}

		/// <summary>
		/// Forwarding focus to the tree lets the Enter key reach treeView_KeyDown.
		/// </summary>
		private void FrmContacts_GotFocus(object sender, System.EventArgs e)
		{
			if (this.treeView != null)
			{
				this.treeView.Focus();
			}
		}

		/// <summary>
		/// Example: ["a@x", "b@y"] builds "a@x; b@y; ", Trim gives "a@x; b@y;", and TrimEnd(';')
		/// gives "a@x; b@y". An empty list gives an empty string.
		/// </summary>
		public string GetEmailAddresses()
		{
			string rc = string.Empty;

			StringBuilder email = new StringBuilder();
			foreach (string s in currentContactList)
			{
				email.Append(s);
				email.Append("; ");
			}
			rc = email.ToString().Trim();
			rc = rc.TrimEnd(';');
			return rc;
		}

		/// <summary>
		/// Walks the tree depth-first and appends the text of each checked node not already in the
		/// list, each followed by "; ".
		/// </summary>
		private void BuildEmailString(ref System.Text.StringBuilder email, System.Windows.Forms.TreeNode currentNode)
		{
			System.Windows.Forms.TreeNode childNode;
			foreach (object o in currentNode.Nodes)
			{
				childNode = (System.Windows.Forms.TreeNode)o;
				if (childNode.Parent != null)
				{
					if (childNode.Checked)
					{
						if (! this.currentContactList.Contains(childNode.Text))
						{
							email.Append(childNode.Text);
							email.Append("; ");
						}
					}
				}
				BuildEmailString(ref email, childNode);
			}
		}

		private void RefreshUI()
		{
			ArrayList contacts = new ArrayList();
			ZalbeRio.GoPIM.PIMApplication application = new ZalbeRio.GoPIM.PIMApplication();
			application.Logon();
			// Items are indexed from 1, hence i + 1 below.
			ZalbeRio.GoPIM.ItemCollection items = application.GetDefaultFolder(folderContactsConst).Items;
			for (int i = 0; i < items.Count; i++)
			{
				ZalbeRio.GoPIM.Contact contact = (ZalbeRio.GoPIM.Contact) items.Item(i + 1);
				MyContact mycontact = new MyContact();
				string name = contact.FirstName + " " + contact.LastName;
				mycontact.Name = name.Trim();
				// Contacts whose trimmed first and last name is empty are skipped, including their
				// addresses. Each of the three address fields is added only when non-empty.
				if (mycontact.Name.Length > 0)
				{
					contacts.Add(mycontact);
					if (contact.Email1Address.Length > 0)
					{
						mycontact.Emails.Add(contact.Email1Address.Trim());
					}
					if (contact.Email2Address.Length > 0)
					{
						mycontact.Emails.Add(contact.Email2Address.Trim());
					}
					if (contact.Email3Address.Length > 0)
					{
						mycontact.Emails.Add(contact.Email3Address.Trim());
					}
				}
			}
			application.Logoff();
			application.Dispose();

			if (contacts.Count > 0)
			{
				// Sorting by name before the nodes are built makes the tree show names in
				// ascending order.
				contacts.Sort(new ContactComparer(ContactComparer.SortDirection.Ascending));

				foreach (MyContact contact in contacts)
				{
					TreeNode node = new TreeNode();
					node.SelectedImageIndex = 0;
					node.ImageIndex = 0;
					node.Text = contact.Name.Trim();
					this.treeView.Nodes.Add(node);

					foreach (string email in contact.Emails)
					{
						TreeNode childnode = new TreeNode();
						childnode.SelectedImageIndex = 1;
						childnode.ImageIndex = 1;
						childnode.Text = email;
						node.Nodes.Add(childnode);
						// Addresses already in the caller's list start checked.
						if (this.currentContactList.Contains(email))
						{
							childnode.Checked = true;
						}
					}
				}

				treeView.Visible = true;
				treeView.ExpandAll();
				if (this.treeView.Nodes.Count > 0)
				{
					this.treeView.SelectedNode = this.treeView.Nodes[0];
				}
			}
			else
			{
				string message = "It looks like you currently do not have any contacts synchronized with your device.";
				MessageBox.Show(message, "Contacts", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
				// With no contacts, the dialog ends as Cancel after the warning.
				DialogResult = DialogResult.Cancel;
			}
		}

		private void SizeForm()
		{
			treeView.Left = 0;
			treeView.Top = 0;
			treeView.Height = this.ClientSize.Height;
			treeView.Width = this.ClientSize.Width;
		}

		#region Events

		/// <summary>
		/// Checking or unchecking a name node copies its state to every email child and adds or
		/// removes each child's text. Contains guards keep the list free of duplicates.
		/// </summary>
		private void treeView_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			System.Windows.Forms.TreeNode node = e.Node;
			foreach (TreeNode childnode in node.Nodes)
			{
				childnode.Checked = node.Checked;
				if (childnode.Checked)
				{
					if (!currentContactList.Contains(childnode.Text))
					{
						this.currentContactList.Add(childnode.Text);
					}
				}
				else
				{
					if (currentContactList.Contains(childnode.Text))
					{
						this.currentContactList.Remove(childnode.Text);
					}
				}
			}

			// Only nodes with a parent, which are email addresses, enter the list, so names are
			// never added.
			if (node.Parent != null)
			{// a node with a parent is an email address 
				if (node.Checked)
				{
					if (!currentContactList.Contains(node.Text))
					{
						this.currentContactList.Add(node.Text);
					}
				}
				else
				{
					if (currentContactList.Contains(node.Text))
					{
						this.currentContactList.Remove(node.Text);
					}
				}
			}
		}

		private void treeView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				try
				{
					// setting the checked state will invoke a check event clase
					System.Windows.Forms.TreeNode selectedNode = treeView.SelectedNode;
					// When nothing is selected this throws, and the catch ignores it.
					selectedNode.Checked = !selectedNode.Checked;
				}
				catch (Exception){}
			}
		}

		#endregion //Events

		#region Helper Classes

		/// <summary>
		/// A name plus the address strings taken from the contact's three email fields.
		/// </summary>
		public class MyContact
		{
			private string name;
			public string Name
			{
				get { return this.name; }
				set { this.name = value; }
			}

			public ArrayList Emails = new ArrayList();

			public MyContact()
			{}

		}//MyContact

		public class ContactComparer : IComparer
		{
			private SortDirection m_direction;
			
			public enum SortDirection
			{   
				Ascending = 0
				,Descending = 1
			}

			/// <summary>
			/// m_direction keeps its default of 0, which is Ascending.
			/// </summary>
			public ContactComparer()
			{
			}

			public ContactComparer(SortDirection direction)
			{
				m_direction = direction;
			}

			public int Compare(object x, object y)
			{
				MyContact objX = (MyContact)x;
				MyContact objY = (MyContact)y;

				string name1 = objX.Name;
				string name2 = objY.Name;

				// The string comparison is multiplied by 1 or -1. "Ann" against "Bob" gives a
				// negative result ascending and a positive one descending.
				return (name1.CompareTo(name2) * (m_direction == SortDirection.Ascending ? 1: -1));
			}
		}//ContactComparer

		#endregion // Helper Classes
	}
}

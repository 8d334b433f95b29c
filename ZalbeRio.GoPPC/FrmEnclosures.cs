/*
 * Lists the files found in a comma-separated set of storage folders in a sortable grid, and lets
 * the user open or delete the selected file. Loading, resizing and deleting all follow the same
 * path: GetMedia fills myMedia from disk, and RefreshUI sorts that list with MediaComparer,
 * rebuilds the column styles and binds it to the grid. Header clicks are caught across MouseDown
 * and MouseUp, which share the buttonPress flag. Play, Delete and Enter each read the file name
 * from grid column 0 and the folder from the hidden column 2, so the column order in
 * LoadDataGridStyle must not change.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using Microsoft.WindowsCE.Forms;
using Microsoft.WindowsMobile.Status;

namespace ZalbeRio.GoPPC
{
	public class FrmEnclosures : Form
	{
		// parent form
		private FrmHome parent;

		// sorting
		private bool buttonPress;
		private MediaComparer.SortDirection sortDirection;
		private MediaComparer.SortParameter parameter;
		/// <summary>
		/// Holds every Media entry and is also the grid's DataSource; GetMedia only appends to it,
		/// so callers must replace it before listing again.
		/// </summary>
		private ArrayList myMedia = new ArrayList();

		/// <summary>
		/// Compared in the Resize handler so the grid is laid out again only when the orientation
		/// changes.
		/// </summary>
		private Utils.Globals.ScreenOrientation currentOrientation;

		private MainMenu mainMenu;
		private MenuItem mnuPlay;
		private MenuItem mnuMenu;
		private MenuItem mnuDelete;
		private ImageList imageList;
		private System.Windows.Forms.Label lblNoFiles;
		private System.Windows.Forms.DataGrid grdEnclosures;
		private System.Windows.Forms.MainMenu mainMenu1;

		public FrmEnclosures(FrmHome parent)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.parent = parent;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmEnclosures));
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.mnuPlay = new System.Windows.Forms.MenuItem();
			this.mnuMenu = new System.Windows.Forms.MenuItem();
			this.mnuDelete = new System.Windows.Forms.MenuItem();
			this.imageList = new System.Windows.Forms.ImageList();
			this.lblNoFiles = new System.Windows.Forms.Label();
			this.grdEnclosures = new MediaGrid();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.mnuPlay);
			this.mainMenu.MenuItems.Add(this.mnuMenu);
			// 
			// mnuPlay
			// 
			this.mnuPlay.Text = "Play";
			this.mnuPlay.Click += new System.EventHandler(this.mnuPlay_Click);
			// 
			// mnuMenu
			// 
			this.mnuMenu.MenuItems.Add(this.mnuDelete);
			this.mnuMenu.Text = "Menu";
			// 
			// mnuDelete
			// 
			this.mnuDelete.Text = "Delete";
			this.mnuDelete.Click += new System.EventHandler(this.mnuDelete_Click);
			// 
			// imageList
			// 
			this.imageList.Images.Clear();
			this.imageList.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
			// 
			// lblNoFiles
			// 
			this.lblNoFiles.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lblNoFiles.Location = new System.Drawing.Point(0, 10);
			this.lblNoFiles.Name = "lblNoFiles";
			this.lblNoFiles.Size = new System.Drawing.Size(240, 20);
			this.lblNoFiles.Text = "There are currently no media files to play.";
			// 
			// grdEnclosures
			// 
			this.grdEnclosures.BackgroundColor = System.Drawing.Color.FromArgb(128,128,128);
			this.grdEnclosures.HeaderForeColor = System.Drawing.SystemColors.Highlight;
			this.grdEnclosures.Location = new System.Drawing.Point(47, 68);
			this.grdEnclosures.Name = "grdEnclosures";
			this.grdEnclosures.RowHeadersVisible = false;
			this.grdEnclosures.Size = new System.Drawing.Size(133, 102);
			this.grdEnclosures.TabIndex = 0;
			this.grdEnclosures.MouseUp += new System.Windows.Forms.MouseEventHandler(this.grdEnclosures_MouseUp);
			this.grdEnclosures.MouseDown += new System.Windows.Forms.MouseEventHandler(this.grdEnclosures_MouseDown);
			this.grdEnclosures.KeyDown += new System.Windows.Forms.KeyEventHandler(this.grdEnclosures_KeyDown);
			// 
			// FrmEnclosures
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.grdEnclosures);
			this.Controls.Add(this.lblNoFiles);
			this.Menu = this.mainMenu;
			this.Name = "FrmEnclosures";
			this.Text = "NewsGator Go!";
			this.Resize += new System.EventHandler(this.FrmEnclosures_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmEnclosures_Closing);
			this.GotFocus += new System.EventHandler(this.FrmEnclosures_GotFocus);
			this.Load += new System.EventHandler(this.FrmEnclosures_Load);
			this.ResumeLayout(false);
		}
		#endregion

		#region Public events

		private void grdEnclosures_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
			{
				grdEnclosures = (DataGrid)sender;
				DataGrid.HitTestInfo hti = grdEnclosures.HitTest(e.X, e.Y);
				if(hti.Type == DataGrid.HitTestType.ColumnHeader)
				{
					buttonPress = true;
				}
			}
		}

		private void grdEnclosures_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left)
			{
				if(buttonPress)
				{
					//clear buttonPress flag.
					buttonPress = false;
					DataGrid.HitTestInfo hti;
					DataGrid grdStories = (DataGrid)sender;
					hti = grdStories.HitTest(e.X, e.Y);
					int ColumnClicked = hti.Column;
					// Each header click flips the direction even when the column stays the same;
					// the first click on a new form goes to Descending, because Ascending is the
					// enum's default value.
					if(sortDirection == MediaComparer.SortDirection.Ascending)
					{
						sortDirection = MediaComparer.SortDirection.Descending;
					}
					else
					{
						sortDirection = MediaComparer.SortDirection.Ascending;
					}
					// we're hard-wiring the columns here
					if(ColumnClicked == 0)
					{
						parameter = MediaComparer.SortParameter.Name;
					}
					else if(ColumnClicked == 1)
					{
						parameter = MediaComparer.SortParameter.Date;
					}

					RefreshUI();
				}
			}		
		}

		private void mnuDelete_Click(object sender, System.EventArgs e)
		{
			try 
			{
				// Column 2 is the hidden Directory column, which is still readable by index, and
				// column 0 is the file name.
				string directory = (string) grdEnclosures[grdEnclosures.CurrentCell.RowNumber, 2];
				string filename = (string) grdEnclosures[grdEnclosures.CurrentCell.RowNumber, 0];

				if (File.Exists(directory + "\\" + filename))
				{
					File.Delete(directory + "\\" + filename);
					try 
					{
						Cursor.Current = Cursors.WaitCursor;

						// this assumes that we wont delete the last item in the left where would 
						// move up one to make everything consistent
						int selectedRow = grdEnclosures.CurrentCell.RowNumber - 1;
						if (selectedRow < 0)
							selectedRow = 0;

						// The files are listed again into a new list, which the grid then binds anew.
						myMedia = new ArrayList();
						GetMedia();
						RefreshUI();

						// The row is selected only if the rebound list is long enough to contain
						// it.
						if (((ArrayList) grdEnclosures.DataSource).Count > selectedRow)
						{
							DataGridCell newSelection = new DataGridCell(selectedRow,0);
							grdEnclosures.CurrentCell = newSelection;
						}

					}
					finally 
					{
						Cursor.Current = Cursors.Default;
					}
				}
				else
				{
					string s = directory + "\\" + filename + " does not exist.";
					MessageBox.Show(s, "Media", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				}
			}
			catch(Exception exc)
			{
				string s = "Could not delete media file: " + exc.Message + ".";
				MessageBox.Show(s, "Media", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}

		}

		private void grdEnclosures_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Enter reaches this handler because MediaGrid reports it as an input key.
			if (e.KeyCode == Keys.Enter)
			{
				try 
				{
					string directory = (string) grdEnclosures[grdEnclosures.CurrentCell.RowNumber, 2];
					string filename = (string) grdEnclosures[grdEnclosures.CurrentCell.RowNumber, 0];

					if (File.Exists(directory + "\\" + filename))
					{
						PlayMedia(directory + "\\" + filename);
					}
					else
					{
						string s = directory + "\\" + filename + " does not exist.";
						MessageBox.Show(s, "Media", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
					}
				}
				catch(Exception exc)
				{
					string s = "Could not play media file: " + exc.Message + ".";
					MessageBox.Show(s, "Media", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				}
			}
		}
		#endregion

		#region Menu events
		
		private void mnuPlay_Click(object sender, System.EventArgs e)
		{
			try 
			{
				string directory = (string) grdEnclosures[grdEnclosures.CurrentCell.RowNumber, 2];
				string filename = (string) grdEnclosures[grdEnclosures.CurrentCell.RowNumber, 0];

				if (File.Exists(directory + "\\" + filename))
				{
					PlayMedia(directory + "\\" + filename);
				}
				else
				{
					string s = directory + "\\" + filename + " does not exist.";
					MessageBox.Show(s, "Media", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				}
			}
			catch(Exception exc)
			{
				string s = "Could not play media file: " + exc.Message + ".";
				MessageBox.Show(s, "Media", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
		}

		#endregion

		#region Form events

		private void FrmEnclosures_Load(object sender, System.EventArgs e)
		{
			try 
			{
				// SizeForm runs first, so the Name column width in LoadDataGridStyle is computed
				// from the grid's final client width.
				Cursor.Current = Cursors.WaitCursor;

				SizeForm();

				GetMedia();
		
				RefreshUI();			
			}
			catch (Exception exc)
			{
				Cursor.Current = Cursors.Default;
				// Processes pending messages so the cursor reset takes effect before the modal
				// message box appears.
				Application.DoEvents();
				
				string s = "Could not load your current folders.\r\n\r\n" + exc.Message;
				
				MessageBox.Show(s, "Folders", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				
				// Setting Cancel marks the load as failed to whoever shows this form.
				this.DialogResult = DialogResult.Cancel;
			}
			finally 
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void FrmEnclosures_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		private void FrmEnclosures_Resize(object sender, System.EventArgs e)
		{
			Utils.Globals.ScreenOrientation orientation = Utils.Globals.ScreenOrientation.Portrait;

			try 
			{
				// Landscape means the screen is wider than it is tall, so a square screen counts
				// as portrait.
				if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
				{
					orientation = Utils.Globals.ScreenOrientation.Landscape;
				}

				// On the first resize, the grid is laid out again only if the computed orientation
				// differs from the field's default value.
				if (orientation != currentOrientation)
				{
					currentOrientation = orientation;

					SizeForm();
					
					RefreshUI();	
				}
			}
			catch (Exception exc)
			{
				Cursor.Current = Cursors.Default;
				Application.DoEvents();
				
				string s = "Could not load your current folders.\r\n\r\n" + exc.Message;
				
				MessageBox.Show(s, "Folders", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				
				this.DialogResult = DialogResult.Cancel;
			}
		}

		private void FrmEnclosures_GotFocus(object sender, System.EventArgs e)
		{
			if(grdEnclosures != null)
			{
				grdEnclosures.Focus();
			}
		}
		#endregion
		#region Private methods
		
		// media
		private void GetMedia()
		{
			// The setting is a comma-separated list of folders; an empty setting gives one empty
			// entry, which Directory.Exists rejects, so nothing is listed.
			string directories = parent.MySettings.GetSetting("EnclosureStorage", string.Empty);

			// get list of directories
			string[] dirs = directories.Split(',');

			// iterate through directories
			foreach(string dir in dirs)
			{
				// check to see if a directory exists
				if(Directory.Exists(dir))
				{
					// iterate through files
					foreach(string filename in Directory.GetFiles(dir))
					{
						// new media entry
						FileInfo fi = new FileInfo(filename);
						Media med = new Media(dir, fi.Name, fi.CreationTime);
						myMedia.Add(med);
					}
				}
			}
		}

		// refresh
		private void RefreshUI()
		{
			// Both menu items start disabled and are enabled only when at least one file is
			// listed, so Play and Delete cannot run against an empty grid.
			lblNoFiles.Visible = false;
			grdEnclosures.Visible = true;
			mnuPlay.Enabled = false;
			mnuDelete.Enabled = false;

			if(myMedia.Count == 0)
			{
				lblNoFiles.Visible = true;
				grdEnclosures.Visible = false;
				return;
			}
			else
			{
				mnuPlay.Enabled = true;
				mnuDelete.Enabled = true;
			}

			// sort
			MediaComparer comparer = new MediaComparer(sortDirection, parameter);
			// Sorts myMedia in place, and the grid then shows rows in that order, so the row
			// indexes used by the handlers follow the current sort.
			myMedia.Sort(comparer);

			LoadDataGridStyle();

			this.grdEnclosures.DataSource = myMedia;

			grdEnclosures.Refresh();
			grdEnclosures.Focus();

			grdEnclosures.Select(0);

		}

		private void SizeForm()
		{
			grdEnclosures.Left = 0;
			grdEnclosures.Top = 0;

			// The grid fills the whole client area, and the label sits at the same top-left
			// corner; RefreshUI shows only one of them at a time.
			grdEnclosures.Height = ClientSize.Height;
			grdEnclosures.Width = ClientSize.Width;

			this.lblNoFiles.Left = 0;
			this.lblNoFiles.Top = 0;
		}

		// play medie
		public void PlayMedia(string file)
		{
			try
			{
				Utils.Shell shell;
				shell = new Utils.Shell();
				// Any exception is passed up to the Play or Enter handler, which shows it in a
				// message box.
				shell.Execute(file);
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		// load datagrid
		private void LoadDataGridStyle()
		{
			// Clearing first stops a second call from adding a second table style.
			this.grdEnclosures.TableStyles.Clear();
			
			DataGridTableStyle ts = new DataGridTableStyle();
			// The style applies because its MappingName matches the type name of the bound list,
			// which is an ArrayList.
			ts.MappingName = "ArrayList";
			
			DataGridTextBoxColumn col1 = new MediaGridColumn();
			col1.HeaderText = "Name";
			col1.MappingName = "Name";

			// The grid's vertical scroll bar: m_sbVert on the device, vert_scrollbar in Mono's DataGrid.
			FieldInfo fi = typeof(DataGrid).GetField("vert_scrollbar", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField);
			VScrollBar scrollBar = (VScrollBar)fi.GetValue(this.grdEnclosures);

			// The date column takes a fixed 60 pixels and the name column takes the rest less 4;
			// with a 240-pixel client width, the name column gets 176.
			col1.Width = this.grdEnclosures.ClientSize.Width - 60 - 4;

			ts.GridColumnStyles.Add(col1);

			DataGridTextBoxColumn col2 = new MediaGridColumn();
			col2.HeaderText = "Date";
			col2.MappingName = "CreationDateString";
			col2.Width = 60;
			ts.GridColumnStyles.Add(col2);

			DataGridTextBoxColumn col3 = new MediaGridColumn();
			col3.HeaderText = "";
			col3.MappingName = "Directory";
			// A width of zero hides the folder from view while keeping it in the row at index 2
			// for Play and Delete.
			col3.Width = 0;
			ts.GridColumnStyles.Add(col3);

			this.grdEnclosures.TableStyles.Add(ts);
		}
		#endregion
	}

	// The device's grid neither edits its cells nor keeps Enter for itself. Mono's DataGrid opens a
	// text box on the current cell, which takes the keys and stays drawn after a delete, and moves
	// to the next row on Enter, so these keep its rows read-only and hand Enter to KeyDown.
	public class MediaGrid : DataGrid
	{
		protected override bool IsInputKey(Keys keyData)
		{
			return keyData == Keys.Enter || base.IsInputKey(keyData);
		}
	}

	public class MediaGridColumn : DataGridTextBoxColumn
	{
		protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string displayText, bool cellIsVisible)
		{
		}
	}

	public class Media
	{
		private string directory;
		private string name;
		private DateTime creationDate;
		private string creationDateString;

		public string Directory
		{
			get
			{
				return directory;
			}
			set
			{
				directory = value;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public DateTime CreationDate
		{
			get
			{
				return creationDate;
			}
			set
			{
				// Setting CreationDate also refreshes the display string, so the two stay in step
				// unless CreationDateString is set directly.
				creationDateString = value.ToShortDateString();
				creationDate = value;
			}
		}

		public string CreationDateString
		{
			get
			{
				return this.creationDateString;
			}
			set
			{
				this.creationDateString = value;
			}
		}

		public Media(string directory, string name, DateTime creationDate)
		{
			this.directory = directory;
			this.name = name;
			this.creationDate = creationDate;
			// The date is shown as a short date in the current culture, while sorting uses the
			// full DateTime.
			this.creationDateString = creationDate.ToShortDateString();
		}
	}

	public class MediaComparer : IComparer
	{
		public MediaComparer()
		{
		}

		public enum SortDirection
		{
			Ascending,
			Descending
		}

		public enum SortParameter
		{
			Name,
			Date
		}

		/// <summary>
		/// The parameterless constructor keeps Ascending, and m_sortParameter keeps its default
		/// value, Name.
		/// </summary>
		private SortDirection m_direction = SortDirection.Ascending;
		private SortParameter m_sortParameter;

		public MediaComparer(SortDirection direction, SortParameter sortParameter)
		{
			m_direction = direction;
			m_sortParameter = sortParameter;
		}

		#region IComparer Members

		public int Compare(object x, object y)
		{
			// Both arguments must be Media; any other type throws an InvalidCastException during
			// the sort.
			Media entryX = (Media)x;
			Media entryY = (Media)y;

			switch (m_sortParameter)
			{
				case SortParameter.Name:
					string stringX, stringY;
					stringX = entryX.Name;
					stringY = entryY.Name;
					// Descending multiplies the result by -1; for example, a comparison that
					// returns -1 becomes 1, so the later name sorts first.
					return stringX.CompareTo(stringY)
						* (m_direction == SortDirection.Ascending ? 1 : -1);
				// Any parameter other than Name falls through to the creation date comparison.
				default:
					DateTime dateX, dateY;
					dateX = entryX.CreationDate;
					dateY = entryY.CreationDate;
					return dateX.CompareTo(dateY)
						* (m_direction == SortDirection.Ascending ? 1 : -1);
			}
		}

		#endregion
	}
}

/*
 * Shows a scrollable, owner-drawn list of TaskListItem rows: two-line news items, media items with
 * state icons, progress bars or thumbnails, and one-line separator headings. AddItem and
 * InsertItem shorten titles and descriptions to the current width before storing them, and each
 * paint runs RecalcItems to size rows and the scroll bar, then draws every row into an off-screen
 * bitmap. The keys, taps and the scroll bar all move the selection through the SelectedItem
 * setter. That setter restores the previous title and starts a short-lived thread that, two
 * seconds later, opens a gate for a background thread that scrolls the selected title one
 * character every 200 ms. That background thread shares m_selectedItem, startIndex, endIndex and
 * the items with the UI thread, and Cleanup stops it and waits for it before the bitmaps are
 * disposed.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Reflection;
using System.Threading;
using System.Resources; 
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Text;
using ZalbeRio.GoPPC.Utils;

namespace ZalbeRio.GoPPC.Controls
{
	public class TaskListControl : Control
	{
		public delegate void IndexChanged(int index);
		public event IndexChanged SelectedIndexChanged;

    /// <summary>
    /// Scroll window of the title animation: startIndex is the next offset into FullTitle that
    /// AnimateText shows, and reaching endIndex ends the run; the SelectedItem setter sets both.
    /// </summary>
    private int startIndex = 1;
    private int endIndex = 1;
    /// <summary>
    /// Loop flag of AnimateText; only Cleanup clears it.
    /// </summary>
    private bool runTextAnimation = true;
    /// <summary>
    /// Gate for AnimateText: ResumeAnimateText and Cleanup set it, and it is reset when a selection
    /// changes or a title run ends, which parks the thread in WaitOne.
    /// </summary>
    private ManualResetEvent activateAnimation = new ManualResetEvent(false);
    /// <summary>
    /// Starts signaled so Cleanup does not block when no animation thread was started; AnimateText
    /// resets it on entry and sets it on exit.
    /// </summary>
    private ManualResetEvent threadTerminated = new ManualResetEvent(true);

    /// <summary>
    /// Client width used by the private AdjustString when it shortens text; captured in AddItem,
    /// InsertItem and OnPaint.
    /// </summary>
    int currentWidth;
    /// <summary>
    /// Thumbnail cache keyed by ThumbnailUrl; DrawThumbnail draws from it once it holds the URL and
    /// hands it to MediaThumbnail otherwise.
    /// </summary>
    private Hashtable thumbnails = new Hashtable();
    private bool useDefaultThumbnailBitmap = true;
    private bool scrollArticleTitle = true;
    private Hashtable thumbnailThreads = new Hashtable();
    private bool showThumbnails = false;
    /// <summary>
    /// When true, the next scrollBar_ValueChanged leaves the selection alone instead of moving it
    /// to the top row; the handler clears it again.
    /// </summary>
    private bool silentScrollBarChange= false;

    /// <summary>
    /// Destination size of a thumbnail; DrawThumbnail reads a source rectangle twice as large, so a
    /// 112x84 image region is drawn at 56x42.
    /// </summary>
    private int m_thumbnailHeight = 42;
    private int m_thumbnailWidth = 56;
    
    /// <summary>
    /// Index into the list, or SELECTED_ITEM_NONE (-1) when nothing is selected.
    /// </summary>
    private int m_selectedItem = SELECTED_ITEM_NONE;
		/// <summary>
		/// RecalcItems rebuilds the scroll bar only while this is set; every change to the item
		/// count or scroll position sets it.
		/// </summary>
		private bool m_scrollDirty = true;

    private Globals.ScreenOrientation currentOrientation = Globals.ScreenOrientation.Portrait;

		public const int SELECTED_ITEM_NONE = -1;

		/// <summary>
		/// Layout and colour constants shared by the drawing methods; ColTitle is the x offset of
		/// title text after the 16-pixel icon, and ColDescription is the x offset of the second
		/// line.
		/// </summary>
		public class Const
		{
			public const string  FontName              = "Tahoma";
			public const float   FontSizeSm            = 7.0f; // font height
			public const float   FontSize              = 8.0f; // font height
			public const float   FontSizeBig           = 9.0f; // font height
			public const int     IconSize              = 16;

			public const int     TitleTextLimit        = 30;
			public const int     DescriptionTextLimit  = 40;

			public const int     ColTitle              = 18;
			public const int     ColDescription        = 2;

			public const int     ScrollBarWidth        = 12;

			public const int     ProgressHeight        = 8;
			public const int     ProgressWidth         = 48;

			public const int     ByteProgressTextLimit = 20;

			public static Color ForeColor        = SystemColors.WindowText;
			public static Color BackColor        = SystemColors.Window;

			public static Color SelBackColor     = SystemColors.Highlight;
			public static Color SepBackColor     = Color.FromArgb(247, 158, 33);

			public static Color SelForeColor     = SystemColors.HighlightText;
			public static Color SepForeColor     = Color.FromArgb(16, 69, 107);

			public static Color ClosedForeColor  = SystemColors.GrayText;
			public static Color DisabledForeColor   = Color.LightGray;
			public static Color SepLine          = Color.DarkGray;
			public static Color ProgressColor    = Color.Peru;
			public static Color ProgressCompleteColor    = Color.Gray;
			public static Color ProgressFrameColor    = Color.Gray;
		}

		/// <summary>
		/// Backing store of the rows; outside code and most members go through List, and only
		/// GetVisibleCount reads it directly.
		/// </summary>
		private ArrayList  m_listItems;

		/// <summary>
		/// Index of the first drawn row; it follows the scroll value only when the list holds more
		/// rows than m_maxCount.
		/// </summary>
		private int  m_topItem;
		/// <summary>
		/// m_visibleCount counts the rows from m_topItem that fit the height, and m_maxCount counts
		/// those from index 0; both are rebuilt by GetVisibleCount.
		/// </summary>
		private int  m_visibleCount;
		private int  m_maxCount;

		/// <summary>
		/// Zero until the first paint measures the font. A plain row is two m_itemHeight lines and
		/// a separator one, and m_minItems is how many plain rows fit: text 13 gives item 15, and a
		/// height of 300 gives 300 / 30 = 10.
		/// </summary>
		private int  m_textHeight = 0;
		private int  m_itemHeight = 0;
		private int  m_minItems = 0;

		private VScrollBar m_scrollBar;
		private int m_scrollValue = 0;
		private Bitmap[] m_icons;
    private Bitmap[] m_mediaIcons;
    private Bitmap m_defaultMediaThumbnail;
		ImageAttributes m_iconAttributes;
    ImageAttributes m_mediaIconAttributes;

		Font m_fontTitle;
    Font m_fontTitleBold;
    Font m_fontSepTitle;
    Font m_fontDescription;

		Pen m_penSep;
    Pen m_penProgress;
    
    SolidBrush m_brushText;
		SolidBrush m_brushClosedText;
		SolidBrush m_brushSelText;
		SolidBrush m_brushSepText;
		SolidBrush m_brushSelBack;
		SolidBrush m_brushSepBack;
    SolidBrush m_brushDisabledText;
    
		SolidBrush m_brushProgress;
    SolidBrush m_brushProgressComplete;

    /// <summary>
    /// GDI objects are created after ForeColor is set, because m_brushText copies ForeColor.
    /// </summary>
    public TaskListControl(bool useDefaultThumbnailBitmap, bool scrollArticleTitle)
		{
			BackColor = Const.BackColor;
			ForeColor = Const.ForeColor;
      this.useDefaultThumbnailBitmap = useDefaultThumbnailBitmap;
      this.scrollArticleTitle = scrollArticleTitle;
			// Create GDI objects
			CreateGdiObjects();
			
			// Load resources
			m_icons = new Bitmap[6];
			// Indexes 0 to 2 are the plain icons and 3 to 5 their clipped forms; DrawNewsItem
			// relies on this by adding 3.
			m_icons[0] = LoadImage("openItem.png");
			m_icons[1] = LoadImage("closedItem.png");
			m_icons[2] = LoadImage("folder.png");
			m_icons[3] = LoadImage("openItem-clipped.png");
			m_icons[4] = LoadImage("closedItem-clipped.png");
			m_icons[5] = LoadImage("folder-clipped.png");
			m_iconAttributes = new ImageAttributes();
			// Pixels of exactly this colour are left undrawn when an icon is drawn with these
			// attributes.
			m_iconAttributes.SetColorKey(Color.FromArgb(255, 192, 203), Color.FromArgb(255, 192, 203));

      m_mediaIcons = new Bitmap[12];
      // Indexes 0 to 5 are the media icons and 6 to 11 their clipped forms; DrawMediaItem adds 6
      // for clipped items.
      m_mediaIcons[0] = LoadImage("newMedia.png");
      m_mediaIcons[1] = LoadImage("inProcessMedia.png");
      m_mediaIcons[2] = LoadImage("fetchedMedia.png");
      m_mediaIcons[3] = LoadImage("failedMedia.png");
      m_mediaIcons[4] = LoadImage("cancelledMedia.png");
      m_mediaIcons[5] = LoadImage("openedItemEnclosure.png");
      m_mediaIcons[6] = LoadImage("newMedia-clipped.png");
      m_mediaIcons[7] = LoadImage("inProcessMedia-clipped.png");
      m_mediaIcons[8] = LoadImage("fetchedMedia-clipped.png");
      m_mediaIcons[9] = LoadImage("failedMedia-clipped.png");
      m_mediaIcons[10] = LoadImage("cancelledMedia-clipped.png");
      m_mediaIcons[11] = LoadImage("openedItemEnclosure-clipped.png");
      
      m_defaultMediaThumbnail = LoadImage("mediaThumbnail.gif");
      m_mediaIconAttributes = new ImageAttributes();
      m_mediaIconAttributes.SetColorKey(Color.FromArgb(255, 192, 203), Color.FromArgb(255, 192, 203));

			// Create list
			m_listItems = new ArrayList();
      
			// Create scroll bar
			m_scrollBar = new VScrollBar();
			m_scrollBar.ValueChanged += new EventHandler(this.scrollBar_ValueChanged);
			// Stays hidden until RecalcScrollBar finds more rows than fit.
			m_scrollBar.Visible = false;
      this.Controls.Add(m_scrollBar);
      if(scrollArticleTitle)
      {
        // The animation thread exists only when title scrolling is on; it runs until Cleanup
        // clears runTextAnimation.
        Thread animationThread = new Thread( new ThreadStart(AnimateText));
        animationThread.Start(); 
      }
		}

		/// <summary>
		/// Opens the gate first so a thread blocked in WaitOne wakes, finishes its pass and sees
		/// the cleared flag; WaitOne then blocks until AnimateText signals its exit, so the bitmaps
		/// it may draw are not disposed under it.
		/// </summary>
		public void Cleanup()
		{
      activateAnimation.Set();
      runTextAnimation = false;
      threadTerminated.WaitOne();

			foreach (Bitmap icon in m_icons)
			{
				icon.Dispose();
			}

      foreach (Bitmap icon in m_mediaIcons)
      {
        icon.Dispose();
      }

      m_defaultMediaThumbnail.Dispose();

		}

		/// <summary>
		/// Reads the embedded resource "ZalbeRio.GoPPC.Images." plus the given name from the
		/// executing assembly; a name missing from the resources yields a null stream.
		/// </summary>
		public static Bitmap LoadImage(string imageName)
		{
			return new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ZalbeRio.GoPPC.Images." + imageName));
		}

    public bool ShowThumbnails
    {
      get {return showThumbnails;}
      set {showThumbnails = value;}
    }
		/// <summary>
		/// Each call returns a synchronized wrapper over m_listItems, so each single call locks the
		/// list's SyncRoot, but a count check followed by an index is not one locked step.
		/// </summary>
		public ArrayList List
		{
			get
			{
				return ArrayList.Synchronized(m_listItems);
			}
		}

		/// <summary>
		/// TaskID of the selected row, or an empty string when nothing is selected.
		/// </summary>
		public string SelectedTask
		{
			get
			{
				if (m_selectedItem == SELECTED_ITEM_NONE)
					return string.Empty;
				else
				{
					TaskListItem item = (TaskListItem)List[m_selectedItem];
					return item.TaskID;
				}
			}
		}

		/// <summary>
		/// Linear scan that returns the first row whose TaskID equals taskID, compared by value, or
		/// null when none matches.
		/// </summary>
		public TaskListItem GetTaskListItem(string taskID)
		{
			TaskListItem selectedTask = null;
			foreach(TaskListItem item in List)
			{
				if(item.TaskID == taskID)
				{
					selectedTask = item;
					break;
				}
			}
			return selectedTask;
		}

		/// <summary>
		/// Values outside 0..Count-1, including SELECTED_ITEM_NONE, are ignored, so only ClearList
		/// and ResetScrollPos clear the selection.
		/// </summary>
		public int SelectedItem
		{
			get {return m_selectedItem;}
			set
			{
				if (value >= 0 && value < List.Count)
				{
					if (value != m_selectedItem)
					{
						// Raised before m_selectedItem changes, so a handler that reads
						// SelectedItem still sees the old index.
						if(SelectedIndexChanged != null)
							SelectedIndexChanged(value);
              

            // The previous selection may still show a scrolled substring, so its truncated title
            // is rebuilt from FullTitle. Media items in state NOT_STARTED keep their title
            // untruncated, as in AddItem.
            if(m_selectedItem >= 0 && m_selectedItem != value)
            {
              if(m_selectedItem < List.Count)
              {
                TaskListItem listItem = (TaskListItem)List[m_selectedItem];
                if((listItem.HasMedia == false)||(listItem.HasMedia && listItem.MediaState != ZalbeRio.NewsGatorAPI.ngMediaFetch.MediaState.NOT_STARTED))
                {
                  listItem.Title = AdjustString(listItem.State, listItem.FullTitle, List.Count);                  
                }
              }
            }

						int itemSize = 0;
						int itemFullSize = 0;
						// m_selectedItem is assigned before EnsureVisible; if that scrolls while
						// silentScrollBarChange is not set, scrollBar_ValueChanged then selects
						// the first non-separator at the new top.
						m_selectedItem = value;
						EnsureVisible(m_selectedItem);

						TaskListItem selectedListItem = (TaskListItem) List[m_selectedItem];

						itemSize = selectedListItem.Title.Length;
						itemFullSize = selectedListItem.FullTitle.Length;

            // Halts any run on the previous title and keeps the thread parked until
            // ResumeAnimateText reopens the gate.
            activateAnimation.Reset();

            if(itemFullSize > itemSize && scrollArticleTitle)
            {
              startIndex = 1;
              // Example: FullTitle 60 chars, shortened Title 30, endIndex = 60 - 15 = 45, so
              // offsets 1 to 44 are shown before the shortened title returns.
              endIndex = itemFullSize - (itemSize/2);
              Thread ResumeAnimationThread = new Thread( new ThreadStart(ResumeAnimateText));
              // Counts the pending resume threads; only the last one to finish opens the gate, so
              // quick selection changes start scrolling two seconds after the latest one.
              Interlocked.Increment(ref animateCount);
              ResumeAnimationThread.Start();
            }						
					}
				}
			}
		}

    /// <summary>
    /// No repaint is made here; m_scrollDirty makes the next paint rebuild the scroll bar. Example:
    /// five rows, selection 4; after a removal Count is 4, so the selection becomes 3.
    /// </summary>
    public void RemoveItem(int index)
    {
      List.RemoveAt(index);
      // A selection past the new end moves to the last item, or to none when the list is empty.
      if(m_selectedItem >= List.Count)
        m_selectedItem = List.Count - 1;
      m_scrollDirty = true;
    }

    public void RemoveItem(TaskListItem item)
    {
      List.Remove(item);
      if(m_selectedItem >= List.Count)
        m_selectedItem = List.Count - 1;
      m_scrollDirty = true;
    }

    /// <summary>
    /// The title is shortened only when the item has a description, because a title without one is
    /// drawn wrapped in a two-line box. totalCount decides whether scroll bar width is reserved,
    /// and currentWidth is captured first because the shortening measures against it.
    /// </summary>
    public void AddItem(TaskListItem item, int totalCount)
    {
      currentWidth = base.ClientSize.Width;
      if(item.Description.Length > 0)
      {        
        if((item.HasMedia == false)||(item.HasMedia && item.MediaState != ZalbeRio.NewsGatorAPI.ngMediaFetch.MediaState.NOT_STARTED))
        {
          item.Title= AdjustString(item.State, item.Title, totalCount);          
        }
      }

      // The second line becomes "date: description", the date alone, the description alone, or
      // empty when the date is DateTime.MinValue and there is no description.
      string newsItemDate = string.Empty;
      
      if(item.Date != DateTime.MinValue)
      {
        newsItemDate = item.Date.ToShortDateString(); 
      }

      if(item.Description.Length > 0)
      {
        if(newsItemDate.Length > 0)
          newsItemDate = newsItemDate + ": " + item.Description;        
        else
          newsItemDate = item.Description;
      }

      if(newsItemDate.Length > 0)
      {
        item.Description = AdjustDescriptionString(newsItemDate, totalCount);      
      }
      else
        item.Description = newsItemDate;      

			List.Add(item);

			m_scrollDirty = true;
			// Refresh repaints at once, so each added row is laid out and drawn before the call
			// returns.
			Refresh();

    }

    /// <summary>
    /// Prepares the item exactly as AddItem does, then inserts it at index; m_selectedItem is not
    /// shifted.
    /// </summary>
    public void InsertItem(int index, TaskListItem item, int totalCount)
    {
      currentWidth = base.ClientSize.Width;
      if(item.Description.Length > 0)
      {        
        if((item.HasMedia == false)||(item.HasMedia && item.MediaState != ZalbeRio.NewsGatorAPI.ngMediaFetch.MediaState.NOT_STARTED))
        {
          item.Title= AdjustString(item.State, item.Title, totalCount);          
        }
      }

      string newsItemDate = string.Empty;
      
      if(item.Date != DateTime.MinValue)
      {
        newsItemDate = item.Date.ToShortDateString(); 
      }

      if(item.Description.Length > 0)
      {
        if(newsItemDate.Length > 0)
          newsItemDate = newsItemDate + ": " + item.Description;        
        else
          newsItemDate = item.Description;
      }

      if(newsItemDate.Length > 0)
      {
        item.Description = AdjustDescriptionString(newsItemDate, totalCount);      
      }
      else
        item.Description = newsItemDate;      

			List.Insert(index, item);

			m_scrollDirty = true;
			Refresh();

    }

    private int animateCount;

    /// <summary>
    /// EventHandler-shaped overload that only invalidates; any exception from Invalidate is
    /// swallowed.
    /// </summary>
    public void AdjustString(object sender, EventArgs e)
    {
      try
      {
        this.Invalidate();
      }
      catch
      {}
    }
    
    /// <summary>
    /// Measures with the font the title will be drawn in, bold for unread states and regular
    /// otherwise (FOLDER keeps regular), so the cut matches the drawn width.
    /// </summary>
    public string AdjustString(TaskListItem.state state, string target, int length)
    {
      string adjustedString = string.Empty;

      Font currentStringFont = m_fontTitle;

			switch(state)
			{
			case TaskListItem.state.READ_ENABLED:
			case TaskListItem.state.READ_DISABLED:
				currentStringFont = m_fontTitle;
				break;
			case TaskListItem.state.UNREAD_ENABLED:
      case TaskListItem.state.UNREAD_DISABLED:
				currentStringFont = m_fontTitleBold;
				break;
			}      

      // 20 pixels of margin, plus the scroll bar width when length exceeds the rows that fit.
      // Example: m_maxCount 8, m_minItems 10 and length 12 give space 32.
      int space = 20;

      int tempLength = m_maxCount;

      if (tempLength < m_minItems) 
        tempLength = m_minItems;
				      
			if(length > (tempLength))
			{
				space += Const.ScrollBarWidth;
			}
      
			StringBuilder adjustString = new StringBuilder();
			adjustString = AdjustString(target, currentStringFont, space);
      adjustedString = adjustString.ToString();

      return adjustedString ;

    }

    /// <summary>
    /// Same reservation rule as the title overload, measured with the description font.
    /// </summary>
    public string AdjustDescriptionString(string target, int length)
    {
     string adjustedString = string.Empty;     
     int space = 20;
      
      int tempLength = m_maxCount;

			if (tempLength < m_minItems) 
				tempLength = m_minItems;

			if(length > tempLength)
			{
				space += Const.ScrollBarWidth;
			}

			StringBuilder adjustString = AdjustString(target, m_fontDescription, space);
      adjustedString = adjustString.ToString();

      return adjustedString;

    }

		/// <summary>
		/// Clears the rows and the selection; Invalidate lets the next paint recount rows and
		/// rebuild the scroll bar.
		/// </summary>
		public void ClearList()
		{
			List.Clear();
			m_selectedItem = SELECTED_ITEM_NONE;
			m_scrollDirty = true;
			Invalidate();
		}

		/// <summary>
		/// The scroll bar is not set here; RecalcScrollBar writes m_scrollValue 0 back to it on the
		/// next paint.
		/// </summary>
		public void ResetScrollPos()
		{
			m_scrollValue = 0;
			m_selectedItem = SELECTED_ITEM_NONE;
			m_scrollDirty = true;
			Invalidate();
		}

		/// <summary>
		/// Rows are drawn into a bitmap the width of the list area and copied in one DrawImage; the
		/// bitmap and its Graphics are disposed each paint.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
 			try
			{
				RecalcItems(e.Graphics);
				Bitmap memory = CreateMemoryBitmap();

        currentWidth = base.ClientSize.Width;

				Graphics gMemory = Graphics.FromImage(memory);
				DrawItems(gMemory);

				e.Graphics.DrawImage(memory, 0, 0);

				gMemory.Dispose();
				memory.Dispose();
				
				base.OnPaint(e);
			}
			catch(Exception ex)
			{
        throw ex;
			}
		}

		/// <summary>
		/// Left empty so no background is painted before the buffered image, which DrawItems
		/// already clears to BackColor.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// Example: scroll value 10 and DrawCount 5 show rows 10 to 14; index 16 sets the value to
		/// 12. A scroll repaints through scrollBar_ValueChanged, so only the case without a scroll
		/// invalidates here.
		/// </summary>
		public void EnsureVisible(int index)
		{
			if (index < m_scrollBar.Value)
			{
				m_scrollBar.Value = index;
				return;
			}
			else if (index >= m_scrollBar.Value + DrawCount)
			{
				m_scrollBar.Value = index - DrawCount + 1;
				return;
			}

			Invalidate();
		}
		
    public void SetScrollBarValue(int value)
    {
      m_scrollBar.Value = value;
    }

		/// <summary>
		/// LargeChange rows, or fewer near the end, since Maximum equals List.Count. Example:
		/// Maximum 20, Value 18, LargeChange 5 gives 23 &gt; 20, so 20 - 18 + 1 = 3.
		/// </summary>
		protected int DrawCount
		{
			get
			{
				if (m_scrollBar.Value + m_scrollBar.LargeChange > m_scrollBar.Maximum)
					return m_scrollBar.Maximum - m_scrollBar.Value + 1;
				else
					return m_scrollBar.LargeChange;
			}

		}

		/// <summary>
		/// The arrow keys reach OnKeyDown, as on the device, instead of moving the focus.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		/// <summary>
		/// Enter, Left, Right, A and C reach KeyDown handlers only for enabled read or unread rows
		/// and folders; B is swallowed; H and S always pass. Exceptions from any key are swallowed.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			try
			{
				switch(e.KeyCode)
				{
					case Keys.Enter:
					case Keys.Left:
					case Keys.Right:
					case Keys.A:
					case Keys.C:
          {
            if (m_selectedItem == SELECTED_ITEM_NONE)
              break;

            TaskListItem selectedItem = (TaskListItem) List[m_selectedItem];
            if(selectedItem == null)
              break;
            if((selectedItem.State != TaskListItem.state.READ_ENABLED) && (selectedItem.State != TaskListItem.state.UNREAD_ENABLED) && (selectedItem.State != TaskListItem.state.FOLDER))
              break;

            base.OnKeyDown(e);
            break;
					}
          case Keys.B:
          {
            break;
          }
          case Keys.H:
          case Keys.S:
          {
            base.OnKeyDown(e);
            break;
          }
					case Keys.Up:
					{
            // The flag stays set until the next ValueChanged, even when this key causes no scroll.
            silentScrollBarChange = true;
						if (m_selectedItem > 0)
						{
							int index = SelectedItem - 1;
							bool foundItem = false;
							for(; index >= 0; --index)
							{
								TaskListItem item = (TaskListItem) List[index];
								// Moves to the nearest non-separator above, or to index 0 even if
								// that is a separator; at index 0 the key goes to KeyDown handlers
								// instead.
								if(!item.Separator || index==0)
								{
									foundItem = true;
									break;
								}
							}
							if(foundItem)
							{
							SelectedItem = index;
							m_scrollDirty = true;
							EnsureVisible(m_selectedItem);
							}
						}
						else
						{
							base.OnKeyDown(e);
						}

						break;
					}
					case Keys.Down:
					{
            silentScrollBarChange = true;
						if (m_selectedItem < List.Count - 1)
						{
							int index = SelectedItem + 1;
							bool foundItem = false;
							// Skips separators downward; with none left below, the selection and
							// scroll stay as they are.
							for(; index < List.Count; ++index)
							{
								TaskListItem item = (TaskListItem) List[index];
								if(!item.Separator)
								{
									foundItem = true;
									break;
								}
							}
							if(!foundItem)
								break;
							SelectedItem = index;
              
							m_scrollDirty = true;
							EnsureVisible(m_selectedItem);
						}
						else
						{
							// At the last row the key goes to KeyDown handlers.
							base.OnKeyDown(e);
						}

						break;
					}
				}
			}
			catch (Exception)
			{
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
      try
      {
        // A tap outside any item leaves the selection unchanged. The lookup below then uses the
        // previous selection, or throws into the catch when nothing is selected. As for the Down
        // key, a scroll that EnsureVisible makes must not move the selection to the new top.
        silentScrollBarChange = true;
        SelectedItem = HitTest(e.X, e.Y);
        TaskListItem item = (TaskListItem)List[SelectedItem];
        if(!item.Separator)
          base.OnMouseDown(e);
			}
			catch (Exception)
			{				
			}
		}		

    /// <summary>
    /// Unlike OnMouseDown, this does not set silentScrollBarChange, and Update paints at once
    /// instead of waiting for the message queue.
    /// </summary>
    public void SelecItemByLocation(int x, int y)
    {
      SelectedItem = HitTest(x, y);      
      this.Invalidate();
      this.Update();
    }		
		
		#region Event Handlers

		/// <summary>
		/// After a scroll the user made, the first non-separator at or after the new top is
		/// selected. Example: value 7 on a separator at 7 selects 8.
		/// </summary>
		private void scrollBar_ValueChanged(object sender, EventArgs e)
		{
			m_scrollValue = m_scrollBar.Value;
      if(!silentScrollBarChange)
      {
        for(int i=m_scrollValue; (i < List.Count); i++)      
        {
          TaskListItem curItem = (TaskListItem)List[i];
          if(!curItem.Separator)
          {
            SelectedItem = i;
            break;
          }
        }
      }
      silentScrollBarChange=false;
			Invalidate();			
		}
		
		private void RecalcItems(Graphics g)
		{
				
			// Measured once with the bold font on the first paint; later font or size changes are
			// not measured again.
			if (m_textHeight == 0)
			{
				m_textHeight = g.MeasureString("W", m_fontTitleBold).ToSize().Height;
				m_itemHeight = m_textHeight + 2;
        m_minItems = Height / (m_itemHeight * 2);
			}

			// In this example, we suppose that list Count does not change
			// outside drawing and selection functions.
			if (List.Count > m_maxCount)
				m_topItem = m_scrollValue;

			// Counts run on every paint so rows of changed height and a changed Height are picked
			// up.
			GetVisibleCount();           
      if(m_scrollDirty)
				RecalcScrollBar();
		}

		/// <summary>
		/// One pass builds both counts; a row that does not fit is skipped without ending the loop,
		/// so a later shorter row may still count. Example: height 100, item 15, rows 30, 30, 15,
		/// 30 give 75; the next 30 would make 105, so m_maxCount is 3.
		/// </summary>
		private void GetVisibleCount()
		{
			m_visibleCount = 0;
			m_maxCount = 0;
			int totalHeight = 0;
			int fullTotalHeight = 0;
			
			for (int i=0; i<m_listItems.Count; i++)
			{
				int itemHeight = 0;
				TaskListItem task = (TaskListItem)m_listItems[i];

        // In thumbnail mode every row, separators included, is the thumbnail height plus 2, which
        // is 44.
        if(showThumbnails)
          itemHeight = m_thumbnailHeight + 2;
				else if(task.Separator)
					itemHeight = m_itemHeight;
				else
					itemHeight = m_itemHeight*2;
       
				// Full count
				if (fullTotalHeight + itemHeight <= Height)
				{
					++m_maxCount;
					fullTotalHeight += itemHeight;
				}

				// Visible count
				int itemH = 0;
				if (i+m_topItem < m_listItems.Count)
				{
					task = (TaskListItem)m_listItems[i+m_topItem];
           
          if(showThumbnails)
            itemH = m_thumbnailHeight+2;
          else if(task.Separator)
            itemH = m_itemHeight;
					else
						itemH = m_itemHeight*2;					

					if (totalHeight + itemH <= Height)
					{
						++m_visibleCount;
						totalHeight += itemH;
					}
				}
			}
		}

		/// <summary>
		/// Maximum equals the row count. Assigning Value can raise ValueChanged, which for a
		/// changed value may move the selection unless silentScrollBarChange is set.
		/// </summary>
		private void RecalcScrollBar()
		{
			m_scrollBar.Maximum = List.Count;
			m_scrollBar.LargeChange = Math.Max(m_visibleCount - 1, 1);
			m_scrollBar.Visible = (List.Count <= m_maxCount ? false : true);
			m_scrollBar.Value = m_scrollValue;
		    m_scrollDirty = false;
		}

		/// <summary>
		/// Runs on its own thread. Each open-gate pass shows FullTitle from startIndex, then
		/// advances it; at endIndex or one char before the end it restores the shortened title and
		/// closes the gate.
		/// </summary>
		private void AnimateText()
		{
      threadTerminated.Reset();
			while(runTextAnimation)
			{
        activateAnimation.WaitOne();
				try
				{
          if(m_selectedItem >= 0 && m_selectedItem < List.Count)
          {
            TaskListItem selectedListItem = (TaskListItem)List[m_selectedItem];
            if(selectedListItem.Title.Length < selectedListItem.FullTitle.Length)
            {
              selectedListItem.Title = selectedListItem.FullTitle.Substring(startIndex);
              startIndex++;
               if(startIndex == endIndex || startIndex == ((TaskListItem)List[m_selectedItem]).FullTitle.Length-1)
              {
                selectedListItem.Title = AdjustString(selectedListItem.State, selectedListItem.FullTitle, List.Count); 
                activateAnimation.Reset();
              }
            }
            else
            {
              activateAnimation.Reset();
            }
          }
          else
          {
            activateAnimation.Reset();
          }
        }
        catch(Exception)
        {}

        // Every pass, including the one that restores the title, queues a repaint on the UI
        // thread, then waits 200 ms before the next character.
        this.BeginInvoke(new EventHandler(InvalidateList)); 
        Thread.Sleep(200);
			}
      threadTerminated.Set();
		}

		public void InvalidateList(object sender, EventArgs e)
		{
      try
      {
        this.Invalidate();
      }
      catch
      {}

		}

    /// <summary>
    /// Runs on its own thread for each selection that needs scrolling, waiting two seconds before
    /// it may open the gate.
    /// </summary>
    private void ResumeAnimateText()
    {
      Thread.Sleep(2000);
      if(Interlocked.Decrement(ref animateCount) == 0)
        activateAnimation.Set();
    }

		/// <summary>
		/// Draws rows m_topItem onward: a gradient and top line for separators, a highlight for the
		/// selected row, then the row content chosen by HasMedia and showThumbnails, and a line
		/// under each non-separator row.
		/// </summary>
		private void DrawItems(Graphics g)
		{
			g.Clear(BackColor);

			int width = this.Width;
			if (List.Count > m_maxCount)
				width -= Const.ScrollBarWidth;

			// Height - 1 keeps the bottom edge of the border inside the bitmap.
			Rectangle listBoxRect = new Rectangle(0, 0, width, Height - 1);

			int drawPos = 0;
			int drawIndex = 0;        
			for (int i = 0; i < m_visibleCount; i++)
			{

				drawIndex = i + m_topItem;
				
        if(drawIndex < List.Count)
				{
					TaskListItem item = List[drawIndex] as TaskListItem;

          int curItemHeight = 0;
          if(showThumbnails)
            curItemHeight = m_thumbnailHeight + 2;
          else if(item.Separator)
            curItemHeight = m_itemHeight;
          else
            curItemHeight = m_itemHeight * 2;
                    
          bool bSelected = (m_selectedItem == drawIndex);
          
          bool bIsSeparator = item.Separator;

          if(bIsSeparator)
  				{
            Bitmap sepBackGround = new Bitmap(listBoxRect.Width, curItemHeight);
            Graphics hGraph = Graphics.FromImage(sepBackGround);

            GradientFill.Fill(hGraph, listBoxRect,
              Color.FromArgb(0xc7, 0xc8, 0xcf), Color.FromArgb(0xe7, 0xe7, 0xe7),
              GradientFill.FillDirection.LeftToRight);            
  					
            g.DrawImage(sepBackGround, 0, drawPos);
            hGraph.Dispose();
            sepBackGround.Dispose();
						g.DrawLine(m_penSep, 0, drawPos, listBoxRect.Width, drawPos);
          }
					else if (bSelected)
					{
						g.FillRectangle(m_brushSelBack, 0, drawPos, listBoxRect.Width, curItemHeight);
					}
          
          if(!item.HasMedia)
            DrawNewsItem(g, item, drawPos, bSelected);
          else if(showThumbnails)
            DrawMediaItemWithThumbnail(g, item, drawPos, bSelected);
          else
            DrawMediaItem(g, item, drawPos, bSelected);
          
          drawPos += curItemHeight;
          if(drawPos < Height && !bIsSeparator)
            g.DrawLine(m_penSep, 0, drawPos, listBoxRect.Width, drawPos);

				}
			}
			g.DrawRectangle(new Pen(Color.Black), listBoxRect);
		}

    /// <summary>
    /// With the default bitmap, every media row shows the same image; otherwise an uncached URL
    /// hands the cache to MediaThumbnail, and nothing is drawn this pass.
    /// </summary>
    private void DrawThumbnail(Graphics g,TaskListItem item, int curPos)
    {      
      if(useDefaultThumbnailBitmap)
      {
        Rectangle destRect = new Rectangle(0, curPos + 2, m_thumbnailWidth, m_thumbnailHeight);
        g.DrawImage(m_defaultMediaThumbnail, destRect, 0, 0, m_thumbnailWidth*2, m_thumbnailHeight*2, GraphicsUnit.Pixel, m_mediaIconAttributes);        
        return;
      }
      if(thumbnails.Contains(item.ThumbnailUrl))
      {
        Bitmap newImage = (Bitmap)thumbnails[item.ThumbnailUrl];
        Rectangle destRect = new Rectangle(0, curPos + 2, m_thumbnailWidth, m_thumbnailHeight);
        g.DrawImage(newImage, destRect, 0, 0, m_thumbnailWidth*2, m_thumbnailHeight*2, GraphicsUnit.Pixel, m_mediaIconAttributes);
      }
      else
      {
        //See if we're already in the process of getting this image
        if(!thumbnailThreads.Contains(item.ThumbnailUrl))
          new MediaThumbnail(item.ThumbnailUrl, thumbnails); 
      }

    }
    private void DrawMediaItemWithThumbnail(Graphics g, TaskListItem item, int curPos, bool selected)
    {
			SolidBrush currentBrush = null;
			Font currentFont = m_fontTitle;			
			// Read states or a completed fetch use the grey text brush; selection overrides it
			// with the highlight text brush.
			currentBrush = ((item.State == TaskListItem.state.READ_ENABLED) || (item.State == TaskListItem.state.READ_DISABLED) || (item.MediaState == ZalbeRio.NewsGatorAPI.ngMediaFetch.MediaState.COMPLETE))?m_brushClosedText:m_brushText;						

      int itemWidth = 0;
      Rectangle destRect;
      
      if(item.ThumbnailUrl.Length > 0)
      {
        Size controlSize = ClientSize;
        // Example: client width 240 and thumbnail 56 give 240 - 60 = 180 pixels of text, or 168
        // when the scroll bar shows.
        itemWidth = controlSize.Width - (m_thumbnailWidth + 2 + 2);
        if(List.Count > m_maxCount)
          itemWidth -= Const.ScrollBarWidth;        
        destRect = new Rectangle(m_thumbnailWidth + 2, curPos, itemWidth, m_thumbnailHeight);
			  g.DrawString(item.Title, currentFont, (selected)?m_brushSelText:currentBrush, destRect);
        DrawThumbnail(g, item, curPos);
      }
      else
      {
          itemWidth = ClientSize.Width - 4;
          if(List.Count > m_maxCount)
            itemWidth -= Const.ScrollBarWidth;        
          destRect = new Rectangle(2, curPos, itemWidth, m_thumbnailHeight);
			    g.DrawString(item.Title, currentFont, (selected)?m_brushSelText:currentBrush, destRect);
      }
    }

    private void DrawMediaItem(Graphics g, TaskListItem item, int curPos, bool selected)
    {
			SolidBrush currentBrush = null;
			Font currentFont = m_fontTitle;			
			currentBrush = ((item.State == TaskListItem.state.READ_ENABLED) || (item.State == TaskListItem.state.READ_DISABLED) || (item.MediaState == ZalbeRio.NewsGatorAPI.ngMediaFetch.MediaState.COMPLETE))?m_brushClosedText:m_brushText;						

			// Draw Title 
      if(item.ByteProgress.Length > 0)
      {
        // With byte progress, the row is title, then progress text clipped to 20 chars, and a bar
        // on the right.
        g.DrawString(item.Title, currentFont, (selected)?m_brushSelText:currentBrush, Const.ColTitle, curPos + 2);
        int progressYPos = curPos + m_textHeight + 3;
        string dataProgress = item.ByteProgress;
        if(dataProgress.Length > Const.ByteProgressTextLimit)
          dataProgress = dataProgress.Substring(0, Const.ByteProgressTextLimit);
			  g.DrawString(dataProgress, m_fontDescription, (selected)?m_brushSelText:currentBrush, Const.ColDescription, progressYPos);
        Size controlSize = ClientSize;
        // Scroll bar width is always left clear here. Example: width 240 gives x = 240 - 48 - 12 -
        // 4 = 176.
        int progressXPos = controlSize.Width - Const.ProgressWidth - Const.ScrollBarWidth - 4;
        DrawProgress(g, item.Progress, !(item.MediaState == ZalbeRio.NewsGatorAPI.ngMediaFetch.MediaState.COMPLETE), progressXPos, progressYPos);
      }
      else
      {
        int itemWidth = ClientSize.Width - Const.ColTitle;
        if(List.Count > m_maxCount)
          itemWidth -= Const.ScrollBarWidth;
        Rectangle destRect = new Rectangle(Const.ColTitle, curPos, itemWidth, m_textHeight * 2 + 2);        
			  g.DrawString(item.Title, currentFont, (selected)?m_brushSelText:currentBrush, destRect);
      }

			Image currentIcon = null;
			int iconIndex = 0;
			// Read states take icon 5 whatever the media state; other states map NOT_STARTED to
			// STOPPED onto 0 to 4.
			if (item.State == TaskListItem.state.READ_DISABLED || item.State == TaskListItem.state.READ_ENABLED)
			{

				iconIndex = 5;
			}
      else if (item.MediaState == ZalbeRio.NewsGatorAPI.ngMediaFetch.MediaState.NOT_STARTED)
      {
        iconIndex =0 ;
      }
			else if (item.MediaState == ZalbeRio.NewsGatorAPI.ngMediaFetch.MediaState.IN_PROCESS)
			{
        iconIndex =1;
			}
			else if (item.MediaState == ZalbeRio.NewsGatorAPI.ngMediaFetch.MediaState.COMPLETE)
			{
        iconIndex =2;
			}
			else if (item.MediaState == ZalbeRio.NewsGatorAPI.ngMediaFetch.MediaState.FAILED)
			{
        iconIndex =3;
			}
      else if (item.MediaState == ZalbeRio.NewsGatorAPI.ngMediaFetch.MediaState.STOPPED)
      {
        iconIndex = 4;
      }

			if (item.Clipped)
			{
				iconIndex += 6;
			}

			currentIcon = m_mediaIcons[iconIndex];

			g.DrawImage(currentIcon,
				new Rectangle(0, curPos + 2, Const.IconSize, Const.IconSize),
				0, 0, Const.IconSize, Const.IconSize,
				GraphicsUnit.Pixel, m_mediaIconAttributes);

    }

		/// <summary>
		/// Unread rows are bold, disabled rows light grey, and read rows grey; FOLDER keeps the
		/// default brush and the regular font.
		/// </summary>
		private void DrawNewsItem(Graphics g, TaskListItem item, int curPos, bool selected)
		{
			SolidBrush currentBrush = m_brushText;
			Font currentFont = m_fontTitle;
			switch(item.State)
			{
				case TaskListItem.state.READ_ENABLED:					
					currentBrush = m_brushClosedText;
					break;
				case TaskListItem.state.UNREAD_ENABLED:
					currentBrush = m_brushText;
					break;
        case TaskListItem.state.READ_DISABLED:
        case TaskListItem.state.UNREAD_DISABLED:
          currentBrush = m_brushDisabledText;
          break;
      }
			switch(item.State)
			{
        case TaskListItem.state.READ_ENABLED:
        case TaskListItem.state.READ_DISABLED:
				  currentFont = m_fontTitle;
				  break;
        case TaskListItem.state.UNREAD_ENABLED:
        case TaskListItem.state.UNREAD_DISABLED:
				  currentFont = m_fontTitleBold;
				  break;
			}
			if(!item.Separator)
			{
				// Draw Title
				if(item.Description.Length > 0)
				{
					// Two-line layout: the title after the icon column, then the description at
					// the left edge one text height plus 3 lower.
					g.DrawString(item.Title, currentFont, (selected)?m_brushSelText:currentBrush, Const.ColTitle, curPos + 2);
					int nDescPos = curPos+m_textHeight+3;
					g.DrawString(item.Description, m_fontDescription, (selected)?m_brushSelText:currentBrush, Const.ColDescription, nDescPos);
				}
				else
				{
					int itemWidth = ClientSize.Width - Const.ColTitle;
					if(List.Count > m_maxCount)
						itemWidth -= Const.ScrollBarWidth;
          // Without a description, the title wraps inside a box two text lines plus 2 high.
          Rectangle destRect = new Rectangle(Const.ColTitle, curPos, itemWidth, m_textHeight * 2 + 2);        
					g.DrawString(item.Title, currentFont, (selected)?m_brushSelText:currentBrush, destRect);
				}

				Image currentIcon = null;
				int iconIndex = 0;
				switch (item.State)
				{
				case TaskListItem.state.READ_ENABLED:
        case TaskListItem.state.READ_DISABLED:
					iconIndex = 0;
					break;
				case TaskListItem.state.UNREAD_ENABLED:
        case TaskListItem.state.UNREAD_DISABLED:
					iconIndex = 1;
					break;
				case TaskListItem.state.FOLDER:
					iconIndex = 2;
					break;            
				}

				if (item.Clipped)
				{
					iconIndex += 3;
				}

        currentIcon = m_icons[iconIndex];

				g.DrawImage(currentIcon,
					new Rectangle(1, curPos + 2, Const.IconSize, Const.IconSize),
					0, 0, Const.IconSize, Const.IconSize,
					GraphicsUnit.Pixel, m_iconAttributes);

			}
			else
			{
        //Separator
				int curItemHeight =0;
        
        if(showThumbnails)
          curItemHeight = m_thumbnailHeight + 2;
        else if(item.Separator)
          curItemHeight = m_itemHeight;
        else
          curItemHeight = m_itemHeight * 2;

        //We need to center our text
        SizeF measureSize = g.MeasureString(item.Title, m_fontSepTitle);
        float textLengthWidth = measureSize.Width;
        float textLengthHeight = measureSize.Height;
        float currentClientWidth = this.ClientSize.Width;
        // Centres the heading across the whole client width. Example: 240 wide and text 100 wide
        // give x = 70.
        int xLocation =  Convert.ToInt32((currentClientWidth - textLengthWidth) / 2);
        int yLocation =  Convert.ToInt32((curItemHeight - textLengthHeight) / 2);
        g.DrawString(item.Title, m_fontSepTitle, m_brushSepText, xLocation, curPos + yLocation);
			}
		}

		/// <summary>
		/// The fill is progress percent of 48 pixels in integer math, so 50 gives 24, and the frame
		/// is always the full 48.
		/// </summary>
		private void DrawProgress(Graphics g, int progress, bool enabled, int x, int y)
		{
			g.FillRectangle(enabled?m_brushProgress:m_brushProgressComplete, x, y + 2, progress * Const.ProgressWidth / 100, Const.ProgressHeight);
			g.DrawRectangle(m_penProgress, x, y + 2, Const.ProgressWidth, Const.ProgressHeight);
		}

		/// <summary>
		/// Estimates how many characters fit by proportion and leaves room for "...". Example: 60
		/// chars measuring 300 px against 240 - 20 = 220 gives 44, so 41 chars are kept.
		/// </summary>
		private StringBuilder AdjustString(string inString, Font font, int space)
		{
			StringBuilder toString = new StringBuilder();
			Graphics graphics = this.CreateGraphics();
			float currentStringLength = graphics.MeasureString(inString, font).Width;
			graphics.Dispose();
			float clientWidth = currentWidth - space;
			float numb;
			if(currentStringLength > clientWidth)
			{
				numb = (inString.Length * clientWidth) / currentStringLength;
				toString.Append(inString.Substring(0, Convert.ToInt32(numb) - 3).Trim());
				toString.Append("...");
			}
			else
				toString.Append(inString);
			return toString;
		}

		#endregion

		#region Helper Functions

		/// <summary>
		/// Walks the drawn rows from m_topItem; y must lie strictly inside a row, so a tap exactly
		/// on a boundary returns SELECTED_ITEM_NONE.
		/// </summary>
		private int HitTest(int x, int y)
		{
			int totalHeight = 0;
			int index = 0;

			for (int i = 0; i < m_visibleCount; i++)
			{

				index = i + m_topItem;

				if (index >= List.Count)
					return SELECTED_ITEM_NONE;

				int itemHeight = 0;
				TaskListItem item = List[index] as TaskListItem;

        if(showThumbnails)          
          itemHeight = m_thumbnailHeight + 2;
				else if(item.Separator)
					itemHeight = m_itemHeight;
				else
					itemHeight = m_itemHeight * 2;

				if (y > totalHeight && y < totalHeight + itemHeight)
				{
					return index;
				}

				totalHeight += itemHeight;
				if (totalHeight > Height)
					return SELECTED_ITEM_NONE;

			}

			return SELECTED_ITEM_NONE;
		}

		#endregion

		#region Utilities

		/// <summary>
		/// All four fonts are Tahoma 8; the separator and unread-title fonts are bold.
		/// </summary>
		private void CreateGdiObjects()
		{
			m_fontSepTitle     = new Font(Const.FontName, Const.FontSize, FontStyle.Bold);
      m_fontTitleBold    = new Font(Const.FontName, Const.FontSize, FontStyle.Bold);
      m_fontTitle        = new Font(Const.FontName, Const.FontSize, FontStyle.Regular);
      m_fontDescription    = new Font(Const.FontName, Const.FontSize, FontStyle.Regular);

      m_brushText       = new SolidBrush(ForeColor);
			m_brushClosedText = new SolidBrush(Const.ClosedForeColor);
			m_brushDisabledText = new SolidBrush(Const.DisabledForeColor);
			m_brushSelText    = new SolidBrush(Const.SelForeColor);
			m_brushSelBack    = new SolidBrush(Const.SelBackColor);
			m_brushSepBack    = new SolidBrush(Const.SepBackColor);
			m_brushSepText    = new SolidBrush(Const.SepForeColor);
			
			m_penSep      = new Pen(Const.SepLine);

			m_brushProgress    = new SolidBrush(Const.ProgressColor);
      m_brushProgressComplete    = new SolidBrush(Const.ProgressCompleteColor);
			m_penProgress	   = new Pen(Const.ProgressFrameColor);
		}

		/// <summary>
		/// Also places the scroll bar along the right edge on every paint, so it follows size
		/// changes.
		/// </summary>
		private Bitmap	CreateMemoryBitmap()
		{
			int width = this.Width;
			if (List.Count > m_maxCount)
				width -= Const.ScrollBarWidth;

			Bitmap returnBitmap = new Bitmap(width, this.Height);
			m_scrollBar.Left = this.Width - Const.ScrollBarWidth;
			m_scrollBar.Top = 0;
			m_scrollBar.Width = Const.ScrollBarWidth;
			m_scrollBar.Height = this.Height;

			return returnBitmap;
		}
		#endregion

	}
}

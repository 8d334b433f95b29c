using System.Xml;

namespace GoPPC.Tests
{
	/// <summary>
	/// The jobs of the post list (FrmFeedItems) and the post view (FrmFeedItemDetail), run through
	/// their own handlers on feeds that FrmHome synced from the stand-in sync service. Message
	/// boxes get reply, other dialogs go to their handler in dialogs, and what the program hands
	/// to the device's browser or player reaches an xdg-open on PATH that writes it to opened.
	/// </summary>
	public class PostJobsTests : Jobs
	{
		public PostJobsTests(SyncFixture service) : base(service)
		{
			RecordOpens();
		}

		#region Helpers
		/// <summary>  A device key release, as the post view's message filter sees it. </summary>
		private static void Filter(FrmFeedItemDetail view, int key)
		{
			Microsoft.WindowsCE.Forms.Message message = new Microsoft.WindowsCE.Forms.Message();
			message.Msg = 0x101;
			message.WParam = (IntPtr)key;
			Assert.True(view.keyFilter.PreFilterMessage(ref message));
		}

		/// <summary>  Feeds "path|title|posts[|item]" for Open; post i is i days old. </summary>
		protected override string Serve(string[] feed)
		{
			return Serve(feed[0], feed[1], Convert.ToInt32(feed[2]), feed.Length > 3 ? feed[3] : string.Empty);
		}

		private string Serve(string feed, string title, int count, params string[] more)
		{
			string[] items = new string[count];
			for (int i = 0; i < count; i++) { items[i] = SyncFixture.Item(feed + i, "Post " + i, i); }
			return service.Serve(feed, SyncFixture.Rss(items).Replace("<title>Feed</title>", "<title>" + title + "</title>").Replace("</channel>", string.Join("", more) + "</channel>"));
		}

		private static string Titles(FrmFeedItems list)
		{
			List<string> titles = new List<string>();
			foreach (TaskListItem row in list.FeedList.List) { titles.Add(row.Separator ? "-" : row.FullTitle); }
			return string.Join("|", titles.ToArray());
		}

		private static ngFeedItem Post(FrmFeedItems list, string title)
		{
			foreach (ngFeedItem item in list.feed.FeedItems) { if (item.Title == title) { return item; } }
			return null;
		}

		private static void Select(FrmFeedItems list, string title)
		{
			for (int row = 0; row < list.FeedList.List.Count; row++)
			{
				if (((TaskListItem)list.FeedList.List[row]).FullTitle == title) { list.FeedList.SelectedItem = row; }
			}
		}

		/// <summary>  Opens the selected post with the Enter key. </summary>
		private static FrmFeedItemDetail View(FrmFeedItems list)
		{
			Key(list.FeedList, Keys.Enter);
			return Field<FrmFeedItemDetail>(list, "frmFeedItemDetail");
		}

		private static string Shown(FrmFeedItemDetail view)
		{
			return Field<OpenNETCF.Windows.Forms.WebBrowser>(view, "browser").DocumentText;
		}

		/// <summary>  Whether the service holds the post as clipped. </summary>
		private bool ClippedOnService(string user, int feedId, string postId)
		{
			XmlElement news = service.Connect(user, "Go").GetNews(feedId, false, string.Empty, false, 0, false, false);
			return news.SelectSingleNode("//item[*[local-name()='postId']='" + postId + "']/*[local-name()='clipped']").InnerText == "true";
		}
		#endregion

		/// <summary>
		/// L1: the list shows the cached posts newest first; with UpdateFeedOnAccess and the last
		/// attempt over 15 minutes old it fetches the feed's new posts; a feed without posts closes
		/// the list at once.
		/// </summary>
		[Fact]
		public void ListShowsTheCachedPostsAndFetchesNewOnesOnAccess()
		{
			using (Home home = Open("reader", new string[] { "News", "/l1.rss|One|2" }))
			{
				FrmFeedItems list = List(home, "One");
				Assert.Equal("Post 0|Post 1", Titles(list));
				Close(list);

				Serve("/l1.rss", "One", 2, SyncFixture.Item("new", "New", 0));
				home.Form.MySettings.SetSetting("UpdateFeedOnAccess", "true");
				int id = home.Node("One").Id;
				string file = Path.Combine(home.FeedStorage, id + ".xml");
				ngFeed feed = StoreManager.RestorePostsFromCache(file);
				feed.LastSyncAttemptDate = DateTime.Now.AddMinutes(-20);
				new StoreManager(feed, file).Store(false, true);
				list = Restored(new FrmFeedItems(home.Form, file, id));
				Assert.Equal("New|Post 0|Post 1", Titles(list));
				Close(list);

				list = Restored(new FrmFeedItems(home.Form, Path.Combine(home.FeedStorage, "404.xml"), 404));
				Until(delegate { return list.IsDisposed; });
			}
		}

		/// <summary>
		/// L2, D1: a tap on a post shows it, with its link, feed and author, in place of the list,
		/// and queues it as read with one click-through.
		/// </summary>
		[Fact]
		public void TappingAPostShowsItAndMarksItRead()
		{
			using (Home home = Open("reader", new string[] { "News", "/l2.rss|Two|2" }))
			{
				FrmFeedItems list = List(home, "Two");
				Select(list, "Post 1");
				Call(list, "lstFeedItems_MouseUp", list.FeedList, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
				FrmFeedItemDetail view = Field<FrmFeedItemDetail>(list, "frmFeedItemDetail");
				ngFeedItem post = Post(list, "Post 1");
				Assert.StartsWith("<A HREF=" + post.Link + ">Post 1</A><HR><b>Two</b>", Shown(view));
				Assert.Contains("Text of Post 1", Shown(view));
				Assert.False(list.Visible);
				Assert.True(post.Read);
				Assert.Equal(list.feed.Id + ":" + post.Id + ",R1,1;0;0", home.Queued());
				Close(view);
				Close(list);
			}
		}

		/// <summary>
		/// L3: A (or Left) marks the selected post read and back unread; with read posts hidden a
		/// post marked read leaves the list.
		/// </summary>
		[Fact]
		public void ToggleReadStateMarksThePostAndHidesItWhenReadPostsAreHidden()
		{
			using (Home home = Open("state", new string[] { "News", "/l3.rss|Three|2" }))
			{
				FrmFeedItems list = List(home, "Three");
				ngFeedItem post = Post(list, "Post 0");
				Key(list.FeedList, Keys.Down);
				Key(list.FeedList, Keys.A);
				Assert.True(post.Read);
				Assert.Equal(TaskListItem.state.READ_ENABLED, ((TaskListItem)list.FeedList.List[0]).State);
				Key(list.FeedList, Keys.Left);
				Assert.False(post.Read);
				Assert.Equal(list.feed.Id + ":" + post.Id + ",R0,0;0;0", home.Queued());

				home.Form.MySettings.SetSetting("ShowReadPosts", "false");
				Key(list.FeedList, Keys.A);
				Assert.True(post.Read);
				Assert.Equal("Post 1", Titles(list));
				Close(list);
			}
		}

		/// <summary>
		/// L4: Mark All marks every post read, and, when all are read, all unread.
		/// </summary>
		[Fact]
		public void MarkAllReadsEveryPostThenMakesThemAllUnread()
		{
			using (Home home = Open("state", new string[] { "News", "/l4.rss|Four|3" }))
			{
				FrmFeedItems list = List(home, "Four");
				list.FeedList.SelectedItem = 1;
				Key(list.FeedList, Keys.A);
				Click(list, "mnuMarkAllRead_Click");
				foreach (ngFeedItem post in list.feed.FeedItems) { Assert.True(post.Read); }
				Assert.Equal(3, home.Form.MyGlobals.updatedPostsCollection.Count);
				Click(list, "mnuMarkAllRead_Click");
				foreach (ngFeedItem post in list.feed.FeedItems) { Assert.False(post.Read); }
				Assert.DoesNotContain(",R1,", home.Queued());
				Close(list);
			}
		}

		/// <summary>
		/// L5: Mark This and Older Read marks the selected post and the older ones, not the newer.
		/// </summary>
		[Fact]
		public void MarkThisAndOlderReadLeavesNewerPostsUnread()
		{
			using (Home home = Open("state", new string[] { "News", "/l5.rss|Five|3" }))
			{
				FrmFeedItems list = List(home, "Five");
				Select(list, "Post 1");
				Click(list, "mnuMarkOlderRead_Click");
				Assert.False(Post(list, "Post 0").Read);
				Assert.True(Post(list, "Post 1").Read);
				Assert.True(Post(list, "Post 2").Read);
				Assert.Equal(2, home.Form.MyGlobals.updatedPostsCollection.Count);
				Close(list);
			}
		}

		/// <summary>
		/// L6: S hides the read posts and H shows them again, through the ShowReadPosts setting.
		/// </summary>
		[Fact]
		public void ShowHideReadPostsSwitchesTheSettingAndTheRows()
		{
			using (Home home = Open("state", new string[] { "News", "/l6.rss|Six|2" }))
			{
				FrmFeedItems list = List(home, "Six");
				list.FeedList.SelectedItem = 0;
				Key(list.FeedList, Keys.A);
				Key(list.FeedList, Keys.S);
				Assert.Equal("false", home.Form.MySettings.GetSetting("ShowReadPosts", "true"));
				Assert.Equal("Post 1", Titles(list));
				Assert.Equal("Show Read Posts", Field<MenuItem>(list, "mnuShowReadPosts").Text);
				Key(list.FeedList, Keys.H);
				Assert.Equal("Post 0|Post 1", Titles(list));
				Close(list);
			}
		}

		/// <summary>
		/// L7: Right clips the selected post into the clippings folder picked (a cancelled pick
		/// clips nothing); closing the list saves the clip to posts2.dat, and the next sync sends
		/// it to the service and drops the file.
		/// </summary>
		[Fact]
		public void ClipFromTheListGoesToThePickedFolderAndReachesTheServiceAtTheNextSync()
		{
			using (Home home = Open("clip", new string[] { "News", "/l7.rss|Seven|2" }))
			{
				Call(home.Form, "GetClippingsFolders");
				FrmFeedItems list = List(home, "Seven");
				ngFeedItem post = Post(list, "Post 0");
				list.FeedList.SelectedItem = 0;
				dialogs[typeof(FrmClippingsFolders)] = delegate(Form picker) { picker.DialogResult = DialogResult.Cancel; };
				Key(list.FeedList, Keys.Right);
				Assert.False(post.Clipped);
				dialogs[typeof(FrmClippingsFolders)] = delegate(Form picker)
				{
					TreeView folders = ((FrmClippingsFolders)picker).treeView;
					folders.SelectedNode = folders.Nodes[0];
					picker.DialogResult = DialogResult.OK;
				};
				Key(list.FeedList, Keys.Right);
				Assert.True(post.Clipped);
				Assert.True(((TaskListItem)list.FeedList.List[0]).Clipped);
				Close(list);
				Assert.True(File.Exists(Path.Combine(folder, "posts2.dat")));

				Click(home.Form, "mnuSync_Click");
				Until(delegate { return home.Field<MenuItem>("mnuSync").Text == "Sync" && home.Form.MyGlobals.clippedPosts.Count == 0; });
				Assert.True(ClippedOnService("clip", list.feed.Id, post.Id));
				Assert.False(File.Exists(Path.Combine(folder, "posts2.dat")));
			}
		}

		/// <summary>
		/// L8: Email opens the mail form with the post; an empty address is refused, and a send
		/// reaches the service's outbox.
		/// </summary>
		[Fact]
		public void EmailSendsThePostToTheServiceOutbox()
		{
			using (Home home = Open("mail", new string[] { "News", "/l8.rss|Eight|2" }))
			{
				FrmFeedItems list = List(home, "Eight");
				Select(list, "Post 1");
				bool refused = false;
				dialogs[typeof(FrmEmail)] = delegate(Form mail)
				{
					Click(mail, "mnuSend_Click");
					refused = mail.Visible;
					((FrmEmail)mail).txtTo.Text = "friend@example.com";
					Click(mail, "mnuSend_Click");
				};
				Click(list, "mnuEmail_Click");
				Assert.True(refused);
				Assert.True(Post(list, "Post 1").Emailed);
				string outbox = File.ReadAllText(Path.Combine(service.Folder, "outbox.txt"));
				Assert.Contains("To: friend@example.com", outbox);
				Assert.Contains("Subject: Post 1", outbox);
				Close(list);
			}
		}

		/// <summary>
		/// L10: Down on the last post loads the next feed and Up on the first the previous one;
		/// with MarkFeedReadOnNavigation the feed left is marked read and its tree count drops.
		/// </summary>
		[Fact]
		public void NextAndPreviousFeedLoadTheNeighboursAndMarkTheFeedLeftRead()
		{
			using (Home home = Open("places", new string[] { "News", "/a.rss|A|2", "/b.rss|B|1" }))
			{
				FrmFeedItems list = List(home, "A");
				home.Form.MySettings.SetSetting("MarkFeedReadOnNavigation", "false");
				list.FeedList.SelectedItem = 1;
				Key(list.FeedList, Keys.Down);
				Assert.Equal("B", list.feed.Title);
				Assert.Equal("Post 0", Titles(list));
				list.FeedList.SelectedItem = 0;
				Key(list.FeedList, Keys.Up);
				Assert.Equal("A", list.feed.Title);
				Assert.Equal(2, home.Node("A").UnreadCount);

				home.Form.MySettings.SetSetting("MarkFeedReadOnNavigation", "true");
				list.FeedList.SelectedItem = 1;
				Key(list.FeedList, Keys.Down);
				Assert.Equal("B", list.feed.Title);
				Assert.Equal(0, home.Node("A").UnreadCount);
				Assert.Equal(2, home.Form.MyGlobals.updatedPostsCollection.Count);
				Close(list);
			}
		}

		/// <summary>
		/// L11: closing the list stores the feed with its read marks and updates the tree count.
		/// </summary>
		[Fact]
		public void ClosingTheListStoresTheFeedAndUpdatesTheTreeCount()
		{
			using (Home home = Open("places", new string[] { "News", "/l11.rss|Eleven|3" }))
			{
				FrmFeedItems list = List(home, "Eleven");
				list.FeedList.SelectedItem = 0;
				Key(list.FeedList, Keys.A);
				Close(list);
				ngTreeNode node = home.Node("Eleven");
				Assert.Equal(2, node.UnreadCount);
				Assert.True(StoreManager.RestorePostsFromCache(home.FeedStorage, node.Id).FeedItems[list.feed.FeedItems[0].Id].Read);
				Assert.True(File.Exists(Path.Combine(folder, "posts0.dat")));
			}
		}

		/// <summary>
		/// D2: Right and Left, through the post view's key filter, show the next and previous
		/// post; past the last post the list moves to the next feed, which the view then shows.
		/// </summary>
		[Fact]
		public void ArrowKeysWalkThePostsAndRunOnIntoTheNextFeed()
		{
			using (Home home = Open("reader", new string[] { "News", "/d2a.rss|A|2", "/d2b.rss|B|1" }))
			{
				FrmFeedItems list = List(home, "A");
				list.FeedList.SelectedItem = 0;
				FrmFeedItemDetail view = View(list);
				Filter(view, 0x27);
				Assert.Contains(">Post 1</A>", Shown(view));
				Filter(view, 0x25);
				Assert.Contains(">Post 0</A>", Shown(view));
				Filter(view, 0x27);
				Filter(view, 0x27);
				Assert.Contains("<b>B</b>", Shown(view));
				Assert.Equal(0, home.Node("A").UnreadCount);
				Close(view);
				Close(list);
			}
		}

		/// <summary>
		/// D3: View Full Post and a tapped link hand the address to the device's browser and count
		/// a click-through each.
		/// </summary>
		[Fact]
		public void ViewFullPostAndATappedLinkOpenTheBrowser()
		{
			using (Home home = Open("reader", new string[] { "News", "/d3.rss|Full|1" }))
			{
				FrmFeedItems list = List(home, "Full");
				list.FeedList.SelectedItem = 0;
				FrmFeedItemDetail view = View(list);
				ngFeedItem post = Post(list, "Post 0");
				Click(view, "mnuViewFullPost_Click");
				Assert.Equal(post.Link, Opened());
				Call(view, "browser_HotSpot", view, new OpenNETCF.Windows.Forms.WebBrowserHotSpotEventArgs("http://127.0.0.1/page"));
				Assert.Equal("http://127.0.0.1/page", Opened());
				Assert.Equal(3, post.ClickThruCount);
				Close(view);
				Close(list);
			}
		}

		/// <summary>
		/// D4: Clip Post, with a quick clip folder set, clips only when the question gets Yes, and
		/// the clip reaches the service.
		/// </summary>
		[Fact]
		public void ClipFromThePostGoesToTheQuickClipFolder()
		{
			using (Home home = Open("clip", new string[] { "News", "/d4.rss|Quick|1" }))
			{
				home.Form.MySettings.SetSetting("QuickClipFolderId", "0");
				FrmFeedItems list = List(home, "Quick");
				list.FeedList.SelectedItem = 0;
				FrmFeedItemDetail view = View(list);
				ngFeedItem post = Post(list, "Post 0");
				reply = DialogResult.No;
				Click(view, "mnuClipPost_Click");
				Assert.False(post.Clipped);
				reply = DialogResult.Yes;
				Click(view, "mnuClipPost_Click");
				Assert.True(post.Clipped);
				Call(home.Form, "UpdateClippedPosts");
				Assert.True(ClippedOnService("clip", list.feed.Id, post.Id));
				Close(view);
				Close(list);
			}
		}

		/// <summary>
		/// D5: Play hands a streaming post's stream to the device's player and counts a view, for
		/// a post opened from search results too.
		/// </summary>
		[Fact]
		public void PlayStreamsTheMediaOfAStreamingPost()
		{
			string stream = "<item><guid>live</guid><title>Live</title><description>On air</description>"
				+ "<media:content xmlns:media=\"http://search.yahoo.com/mrss/\" type=\"video/mp4\">"
				+ "<media:streaming url=\"http://127.0.0.1/live.mp4\"/></media:content></item>";
			using (Home home = Open("reader", new string[] { "News", "/d5.rss|Stream|0|" + stream }))
			{
				FrmFeedItems list = List(home, "Stream");
				list.FeedList.SelectedItem = 0;
				FrmFeedItemDetail view = View(list);
				Click(view, "mnuMedia_Click");
				Assert.Equal("http://127.0.0.1/live.mp4", Opened());
				Assert.Equal(1, Post(list, "Live").EnclosureViewCount);
				Close(view);
				Close(list);

				Click(home.Form, "mnuSearch_Click");
				FrmSearch search = Opened<FrmSearch>();
				Field<RadioButton>(search, "rdoPosts").Checked = true;
				Field<TextBox>(search, "txtSearch").Text = "On air";
				Click(search, "mnuSearch_Click");
				Field<TaskListControl>(search, "lstResults").SelectedItem = 0;
				Call(search, "ViewPost");
				view = Field<FrmFeedItemDetail>(search, "frmFeedItemDetail");
				Click(view, "mnuMenu_Popup");
				Click(view, "mnuMedia_Click");
				Assert.Equal("http://127.0.0.1/live.mp4", Opened());
				Close(view);
				search.Close();
			}
		}

		/// <summary>
		/// D6: closing the post view shows the list again, rebuilt, so a post read there is gone
		/// when read posts are hidden.
		/// </summary>
		[Fact]
		public void ClosingThePostShowsTheListWithoutThePostRead()
		{
			using (Home home = Open("reader", new string[] { "News", "/d6.rss|Six|2" }))
			{
				home.Form.MySettings.SetSetting("ShowReadPosts", "false");
				FrmFeedItems list = List(home, "Six");
				list.FeedList.SelectedItem = 0;
				Close(View(list));
				Assert.True(list.Visible);
				Assert.Equal("Post 1", Titles(list));
				Close(list);
			}
		}
	}
}

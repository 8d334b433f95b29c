using System.ComponentModel;
using System.Reflection;

namespace GoPPC.Tests
{
	/// <summary>
	/// The jobs of the feed tree, run through FrmHome's own handlers against the stand-in sync
	/// service. Message boxes get Yes, FrmLogin gets the credentials in logins (one a show), and
	/// other dialogs go to the handler in dialogs once they are shown.
	/// </summary>
	public class HomeJobsTests : Jobs
	{
		private readonly Queue<string[]> logins = new Queue<string[]>();

		public HomeJobsTests(SyncFixture service) : base(service)
		{
			dialogs[typeof(FrmLogin)] = Login;
		}

		#region Helpers
		private void Login(Form form)
		{
			if (logins.Count == 0) { form.DialogResult = DialogResult.Cancel; return; }
			string[] login = logins.Dequeue();
			Field<TextBox>(form, "txtUserName").Text = login[0];
			Field<TextBox>(form, "txtPassword").Text = login[1];
			form.DialogResult = DialogResult.OK;
		}

		/// <summary>  The tree as "title(unread)" in display order. </summary>
		private static string Shape(TreeNodeCollection nodes)
		{
			string shape = string.Empty;
			foreach (ngTreeNode node in nodes)
			{
				shape += " " + node.Title + "(" + node.UnreadCount + ")" + (node.Nodes.Count > 0 ? " {" + Shape(node.Nodes) + " }" : string.Empty);
			}
			return shape;
		}

		private static void Select(Home home, string title)
		{
			home.Tree.SelectedNode = home.Node(title);
		}

		private string Feed(string path, string title, params string[] items)
		{
			return service.Serve(path, SyncFixture.Rss(items).Replace("<title>Feed</title>", "<title>" + title + "</title>"));
		}

		/// <summary>
		/// Feeds "path|title|posts[|days old]" for Open, each post 31 days older than the one before.
		/// </summary>
		protected override string Serve(string[] feed)
		{
			return Feed(feed[0], feed[1], Posts(feed[0], Convert.ToInt32(feed[2]), feed.Length > 3 ? Convert.ToInt32(feed[3]) : 0));
		}

		private static string[] Posts(string path, int count, int daysAgo)
		{
			string[] posts = new string[count];
			for (int i = 0; i < count; i++) { posts[i] = SyncFixture.Item(path + i, "Post " + i, daysAgo + 31 * i); }
			return posts;
		}

		/// <summary>  The posts of a feed still unread on the service. </summary>
		private int UnreadOnService(string user, int feedId)
		{
			return service.Connect(user, "Go").GetNews(feedId, true, string.Empty, false, 0, false, false).SelectNodes("//item").Count;
		}

		private static int Listed(Form form)
		{
			return Field<ZalbeRio.GoPPC.Controls.TaskListControl>(form, form is FrmFeedItems ? "lstFeedItems" : "lstResults").List.Count;
		}

		private static bool Cached(Home home, int feedId)
		{
			return File.Exists(Path.Combine(home.FeedStorage, feedId + ".xml"));
		}
		#endregion

		/// <summary>
		/// H1-H4, H21: a first start logs in (a wrong password is refused once), registers the
		/// device location, subscribes the account to NewsFeed and shows it with its posts; exit
		/// sends the read marks; the next start skips the login, restores the cached tree and
		/// syncs the new post in, the menus waiting for the fetch; a start from the cache that
		/// can't reach the service gives back the Sync key and the auto-sync.
		/// </summary>
		[Fact]
		public void StartLogsInSyncsANewUserAndRestoresTheCacheOnTheNextStart()
		{
			string news = Feed("/start.rss", "Start News", Posts("/start.rss", 2, 0));
			using (Home first = new Home())
			using (Home second = new Home())
			using (Home third = new Home())
			try
			{
				File.WriteAllText(Path.Combine(folder, "AppConfig.xml"), "<configuration><appSettings>"
					+ "<add key=\"ServicesDomain\" value=\"127.0.0.1:" + service.Port + "\"/><add key=\"SSL\" value=\"false\"/>"
					+ "<add key=\"NewsFeed\" value=\"" + news + "\"/><add key=\"FeedStorage\" value=\"" + first.FeedStorage + "\"/>"
					+ "</appSettings></configuration>");
				logins.Enqueue(new string[] { "login", "wrong" });
				logins.Enqueue(new string[] { "login", "pw" });
				IntPtr handle = first.Form.Handle;
				Call(first.Form, "FrmHome_Activated", first.Form, EventArgs.Empty);
				first.Synced();

				Assert.Empty(logins);
				Assert.Contains("NewsGator Go! Sync", boxes);
				Assert.Equal(" My Feeds(2) { NewsGator News(2) { Start News(2) } }", Shape(first.Tree.Nodes));
				ngTreeNode feed = first.Node("Start News");
				Assert.Equal(ngTreeNode.FetchedState.FETCHED, feed.Fetched);
				Assert.True(Cached(first, feed.Id));
				Assert.Equal("NGMobile-" + System.Net.Dns.GetHostName(), first.Form.MySync.Location.Name);
				Assert.True(File.Exists(Path.Combine(folder, "locations.dat")));

				Call(first.Form, "MarkFeedRead", feed);
				Call(first.Form, "FrmHome_Closing", first.Form, new CancelEventArgs());
				Assert.Equal(0, service.Connect("login", first.Form.MySync.Location.Name).GetNews(feed.Id, true, string.Empty, false, 0, false, false).SelectNodes("//item").Count);
				Assert.False(File.Exists(Path.Combine(folder, "posts0.dat")));

				Feed("/start.rss", "Start News", SyncFixture.Item("new", "New", 0));
				handle = second.Form.Handle;
				service.SlowPath = "/start.rss";
				Call(second.Form, "FrmHome_Activated", second.Form, EventArgs.Empty);
				Assert.Equal("Cancel Sync", second.Field<MenuItem>("mnuSync").Text);
				second.Synced();
				Call(second.Form, "FrmHome_Closing", second.Form, new CancelEventArgs());
				Assert.Equal(" My Feeds(1) { NewsGator News(1) { Start News(1) } }", Shape(second.Tree.Nodes));
				Assert.Single(boxes);

				string config = Path.Combine(folder, "AppConfig.xml");
				File.WriteAllText(config, File.ReadAllText(config).Replace(":" + service.Port + "\"", ":" + SyncFixture.FreePort() + "\""));
				handle = third.Form.Handle;
				Call(third.Form, "FrmHome_Activated", third.Form, EventArgs.Empty);
				third.Synced();
			}
			finally
			{
				service.SlowPath = null;
				// A start left open keeps its AutoSyncWorker, a foreground thread, waiting.
				foreach (Home home in new Home[] { first, second, third })
				{
					typeof(FrmHome).GetField("closing", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(home.Form, true);
					home.Field<ManualResetEvent>("autoSyncEvent").Set();
				}
			}
		}

		/// <summary>
		/// H2: a start whose login is cancelled closes with its auto-sync told to stop.
		/// </summary>
		[Fact]
		public void CancelledStartStopsTheAutoSync()
		{
			using (Home home = new Home())
			{
				IntPtr handle = home.Form.Handle;
				Call(home.Form, "FrmHome_Activated", home.Form, EventArgs.Empty);
				Assert.True(home.Field<bool>("closing"));
			}
		}

		/// <summary>
		/// H7: Reset Sync drops pending read marks and cached feeds and rebuilds the tree, folders
		/// and unread counts, from the service.
		/// </summary>
		[Fact]
		public void ResetSyncRebuildsTheTreeFromTheService()
		{
			using (Home home = Open("reader", new string[] { "News", "/r1.rss|One|2" }, new string[] { "Sport", "/r2.rss|Two|1" }))
			{
				Assert.Equal(" My Feeds(3) { News(2) { One(2) } Sport(1) { Two(1) } }", Shape(home.Tree.Nodes));
				ngTreeNode one = home.Node("One");
				Assert.True(Cached(home, one.Id));
				Call(home.Form, "MarkFeedRead", one);
				File.WriteAllText(Path.Combine(home.FeedStorage, "99.xml"), "<rss/>");

				Click(home.Form, "mnuFullSync_Click");
				home.Synced();
				Assert.Equal(" My Feeds(3) { News(2) { One(2) } Sport(1) { Two(1) } }", Shape(home.Tree.Nodes));
				Assert.Empty(home.Form.MyGlobals.updatedPostsCollection);
				Assert.False(File.Exists(Path.Combine(home.FeedStorage, "99.xml")));
				Assert.Equal(2, UnreadOnService("reader", one.Id));
			}
		}

		/// <summary>
		/// H5, H13, H14: Sync brings new posts and feeds in; a feed removed from the account and one
		/// removed from this location leave the tree with their files, and so does a folder left
		/// empty.
		/// </summary>
		[Fact]
		public void SyncMergesNewPostsAndFeedsAndPurgesRemovedOnes()
		{
			using (Home home = Open("state", new string[] { "News", "/s1.rss|One|1", "/s2.rss|Two|1" }, new string[] { "Misc", "/s3.rss|Three|1" }))
			{
				ngTreeNode two = home.Node("Two"), three = home.Node("Three");
				Select(home, "Two");
				Click(home.Form, "mnuRemoveFeedFromNewsGator_Click");
				Select(home, "Three");
				Click(home.Form, "mnuRemoveFeedFromGo_Click");
				Feed("/s1.rss", "One", Posts("/s1.rss", 2, 0));
				home.Form.MySync.AddSubscription(Feed("/s4.rss", "Four", Posts("/s4.rss", 1, 0)), home.Node("News").Id, false);

				Click(home.Form, "mnuSync_Click");
				home.Synced();
				Assert.Equal(" My Feeds(3) { News(3) { Four(1) One(2) } }", Shape(home.Tree.Nodes));
				Assert.False(Cached(home, two.Id));
				Assert.False(Cached(home, three.Id));
				Assert.Equal(2, StoreManager.RestorePostsFromCache(home.FeedStorage, home.Node("One").Id).FeedItems.Count);
			}
		}

		/// <summary>
		/// H5: Cancel Sync aborts the feed being fetched at once and gives the Sync key back; the
		/// Feed/Folder menu stays off while the fetch runs.
		/// </summary>
		[Fact]
		public void CancelSyncAbortsTheFetch()
		{
			using (Home home = Open("abort", new string[] { "News", "/slow.rss|Slow|1" }))
			{
				Feed("/slow.rss", "Slow", Posts("/slow.rss", 2, 0));
				service.SlowPath = "/slow.rss";
				try
				{
					Click(home.Form, "mnuSync_Click");
					Until(delegate { return home.Field<TextBox>("txtStatusBar").Text.StartsWith("Slow"); });
					Select(home, "News");
					Click(home.Form, "mnuMenu_Popup");
					Assert.False(home.Field<MenuItem>("mnuFeedOrFolder").Enabled);
					DateTime cancelled = DateTime.Now.AddSeconds(1);
					Until(delegate { return DateTime.Now > cancelled; });
					Click(home.Form, "mnuSync_Click");
					home.Synced();
					Assert.True(DateTime.Now - cancelled < TimeSpan.FromSeconds(3));
					Assert.Equal(ngTreeNode.FetchedState.FETCH_FAILED, home.Node("Slow").Fetched);
				}
				finally
				{
					service.SlowPath = null;
				}
			}
		}

		/// <summary>
		/// H8: Cleanup marks posts over 60 days old read, on the service too, drops read posts
		/// from the files and read feeds from the tree.
		/// </summary>
		[Fact]
		public void CleanupDropsOldAndReadPostsAndReadFeeds()
		{
			using (Home home = Open("faults", new string[] { "News", "/c1.rss|Mixed|3", "/c2.rss|Old|1|90" }))
			{
				ngTreeNode mixed = home.Node("Mixed"), old = home.Node("Old");
				Click(home.Form, "mnuCleanup_Click");
				Assert.Equal(" My Feeds(2) { News(2) { Mixed(2) } }", Shape(home.Tree.Nodes));
				Assert.Equal(2, StoreManager.RestorePostsFromCache(home.FeedStorage, mixed.Id).FeedItems.Count);
				Assert.False(Cached(home, old.Id));
				Assert.Equal(2, UnreadOnService("faults", mixed.Id));
				Assert.Equal(0, UnreadOnService("faults", old.Id));
			}
		}

		/// <summary>
		/// H10, H11: Refresh on a feed refetches it; on a folder it refetches the folder's feeds.
		/// </summary>
		[Fact]
		public void RefreshFetchesTheNewPostsOfAFeedOrAFolder()
		{
			using (Home home = Open("incr", new string[] { "News", "/f1.rss|One|1" }, new string[] { "Sport", "/f2.rss|Two|1", "/f3.rss|Three|1" }))
			{
				Feed("/f1.rss", "One", Posts("/f1.rss", 2, 0));
				Feed("/f2.rss", "Two", Posts("/f2.rss", 3, 0));
				Feed("/f3.rss", "Three", Posts("/f3.rss", 2, 0));
				Select(home, "One");
				Click(home.Form, "mnuRefreshFeed_Click");
				Assert.Equal(" My Feeds(4) { News(2) { One(2) } Sport(2) { Three(1) Two(1) } }", Shape(home.Tree.Nodes));
				Assert.Equal(2, StoreManager.RestorePostsFromCache(home.FeedStorage, home.Node("One").Id).FeedItems.Count);

				Select(home, "Sport");
				Click(home.Form, "mnuRefreshFeed_Click");
				home.Synced();
				Assert.Equal(" My Feeds(7) { News(2) { One(2) } Sport(5) { Three(2) Two(3) } }", Shape(home.Tree.Nodes));
			}
		}

		/// <summary>
		/// H12: Mark Read on a feed and on a folder; the marks reach the service at the next sync,
		/// which then drops the read feeds and their folders, the root too.
		/// </summary>
		[Fact]
		public void MarkFeedAndFolderReadReachesTheServiceAtTheNextSync()
		{
			using (Home home = Open("places", new string[] { "News", "/m1.rss|One|2" }, new string[] { "Sport", "/m2.rss|Two|1", "/m3.rss|Three|2" }))
			{
				int[] ids = { home.Node("One").Id, home.Node("Two").Id, home.Node("Three").Id };
				Select(home, "One");
				Click(home.Form, "mnuMarkFeedReadUnread_Click");
				Select(home, "Sport");
				Click(home.Form, "mnuMarkFeedReadUnread_Click");
				Assert.Equal(" My Feeds(0) { News(0) { One(0) } Sport(0) { Three(0) Two(0) } }", Shape(home.Tree.Nodes));
				Assert.True(File.Exists(Path.Combine(folder, "posts0.dat")));

				Click(home.Form, "mnuSync_Click");
				home.Synced();
				Assert.Empty(home.Tree.Nodes);
				Assert.False(File.Exists(Path.Combine(folder, "posts0.dat")));
				foreach (int id in ids) { Assert.Equal(0, UnreadOnService("places", id)); }
			}
		}

		/// <summary>
		/// H15: Add Feed on a folder opens the input dialog; a feed added there is synced in.
		/// </summary>
		[Fact]
		public void AddFeedToAFolderSyncsTheNewFeedIn()
		{
			using (Home home = Open("clip", new string[] { "News", "/a1.rss|One|1" }))
			{
				string url = Feed("/a2.rss", "Added", Posts("/a2.rss", 2, 0));
				dialogs[typeof(FrmGenericInput)] = delegate(Form form)
				{
					((FrmGenericInput)form).txtInput.Text = url;
					Click(form, "mnuAdd_Click");
					form.DialogResult = DialogResult.Cancel;
				};
				Select(home, "News");
				Click(home.Form, "mnuAddFeedToGo_Click");
				home.Synced();
				Assert.Equal(" My Feeds(3) { News(3) { Added(2) One(1) } }", Shape(home.Tree.Nodes));
			}
		}

		/// <summary>
		/// H9, H16-H19: Enter on a feed opens its posts, Newspaper View the posts of a folder's
		/// feeds; Top Posts, Search and My Media open.
		/// </summary>
		[Fact]
		public void FeedFolderAndToolViewsOpen()
		{
			using (Home home = Open("search", new string[] { "News", "/v1.rss|One|2", "/v2.rss|Two|1" }))
			{
				Select(home, "One");
				Call(home.Form, "treFeeds_KeyDown", home.Form, new KeyEventArgs(Keys.Enter));
				Until(delegate { return Opened<FrmFeedItems>() != null && Listed(Opened<FrmFeedItems>()) == 2; });
				Select(home, "News");
				Click(home.Form, "mnuDynamicFlowRiver_Click");
				Until(delegate { return Opened<FrmRiver>() != null && Listed(Opened<FrmRiver>()) == 3; });
				Click(home.Form, "mnuTopPosts_Click");
				Click(home.Form, "mnuSearch_Click");
				Assert.NotNull(Opened<FrmTopPosts>());
				Assert.NotNull(Opened<FrmSearch>());
				bool media = false;
				dialogs[typeof(FrmEnclosures)] = delegate(Form form) { media = true; form.DialogResult = DialogResult.Cancel; };
				Click(home.Form, "mnuMedia_Click");
				Assert.True(media);
				foreach (Form form in new Form[] { Opened<FrmFeedItems>(), Opened<FrmRiver>(), Opened<FrmTopPosts>(), Opened<FrmSearch>() }) { form.Dispose(); }
			}
		}

		/// <summary>
		/// H20: a location chosen in Settings clears the tree and resyncs from that location.
		/// </summary>
		[Fact]
		public void SettingsResyncFromANewLocation()
		{
			service.Connect("top1", "Desk").AddSubscription(Feed("/l2.rss", "Desk Feed", Posts("/l2.rss", 1, 0)), 0, false);
			using (Home home = Open("top1", new string[] { "News", "/l1.rss|Go Feed|1" }))
			{
				ngTreeNode go = home.Node("Go Feed");
				ArrayList locations = home.Field<ArrayList>("locations");
				foreach (string name in new string[] { "Go", "Desk" }) { ngLocation location = new ngLocation(); location.Name = name; locations.Add(location); }
				dialogs[typeof(FrmAllSettings)] = delegate(Form form)
				{
					((FrmAllSettings)form).NewLocation = true;
					home.Form.MySettings.SetSetting("NewsGatorLocation", "Desk");
					form.DialogResult = DialogResult.OK;
				};
				Click(home.Form, "mnuSettings_Click");
				home.Synced();
				Assert.Equal(" My Feeds(1) { Desk Feed(1) }", Shape(home.Tree.Nodes));
				Assert.False(Cached(home, go.Id));
			}
		}

		/// <summary>
		/// F1: the subscription-folder picker lists the folders of the saved tree, without feeds,
		/// and the folder picked is still selected once it has closed.
		/// </summary>
		[Fact]
		public void FolderPickerListsTheTreeFoldersAndKeepsThePick()
		{
			using (Home home = Open("top2", new string[] { "News", "/p1.rss|One|1" }, new string[] { "Sport", "/p2.rss|Two|1" }))
			using (FrmFolders picker = new FrmFolders(home.Form))
			{
				dialogs[typeof(FrmFolders)] = delegate(Form form)
				{
					picker.treeView.SelectedNode = picker.treeView.Nodes[0].Nodes[1];
					Click(form, "mnuDone_Click");
				};
				Assert.Equal(DialogResult.OK, picker.ShowDialog());
				Assert.Equal("My Feeds", picker.treeView.Nodes[0].Text);
				Assert.Equal(new string[] { "News", "Sport" }, new string[] { picker.treeView.Nodes[0].Nodes[0].Text, picker.treeView.Nodes[0].Nodes[1].Text });
				Assert.Empty(picker.treeView.Nodes[0].Nodes[0].Nodes);
				Assert.Equal(home.Node("Sport").Id, picker.treeView.SelectedNode.Tag);
			}
		}

		/// <summary>
		/// H22: a turn of the screen lays the tree out again over the whole client area.
		/// </summary>
		[Fact]
		public void RotationLaysTheTreeOutAgain()
		{
			using (Home home = new Home())
			{
				IntPtr handle = home.Form.Handle;
				bool landscape = Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height;
				typeof(FrmHome).GetField("currentOrientation", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(home.Form,
					landscape ? Globals.ScreenOrientation.Portrait : Globals.ScreenOrientation.Landscape);
				home.Form.ClientSize = new System.Drawing.Size(320, 200);
				Assert.Equal(new System.Drawing.Rectangle(0, 0, 320, 200), home.Tree.Bounds);
			}
		}
	}
}

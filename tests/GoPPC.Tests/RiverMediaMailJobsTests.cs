using System.Net;

namespace GoPPC.Tests
{
	/// <summary>
	/// The newspaper view (FrmRiver), the media pipeline of the post list with FrmHome's download
	/// callbacks, My Media (FrmEnclosures) and the e-mail form with its contacts picker, run through
	/// their own handlers on feeds that FrmHome synced from the stand-in sync service. Message
	/// boxes are answered Yes, other dialogs go to their handler in dialogs, and what the program
	/// hands to the device's player reaches an xdg-open on PATH that writes it to opened.
	/// </summary>
	public class RiverMediaMailJobsTests : Jobs
	{
		public RiverMediaMailJobsTests(SyncFixture service) : base(service)
		{
			RecordOpens();
		}

		#region Helpers
		/// <summary>  Feeds "path|title|items" for Open. </summary>
		protected override string Serve(string[] feed)
		{
			return service.Serve(feed[0], SyncFixture.Rss(feed[2]).Replace("<title>Feed</title>", "<title>" + feed[1] + "</title>"));
		}

		/// <summary>  Two feeds in folder Papers, A (posts 0 and 2 days old) and B (1 and 3 days old). </summary>
		private Home Papers(string user)
		{
			return Open(user, new string[] { "Papers", "/" + user + "a.rss|A|" + SyncFixture.Item(user + "a0", "A0", 0) + SyncFixture.Item(user + "a1", "A1", 2),
				"/" + user + "b.rss|B|" + SyncFixture.Item(user + "b0", "B0", 1) + SyncFixture.Item(user + "b1", "B1", 3) });
		}

		/// <summary>  Menu Folder > Newspaper View on the folder. </summary>
		private static FrmRiver River(Home home)
		{
			home.Tree.SelectedNode = home.Tree.Nodes[0].Nodes[0];
			Click(home.Form, "mnuDynamicFlowRiver_Click");
			FrmRiver river = null;
			Until(delegate
			{
				foreach (Form form in Application.OpenForms) { if (form is FrmRiver) { river = (FrmRiver)form; } }
				return river != null && river.Visible;
			});
			return river;
		}

		private static TaskListControl Rows(Form form)
		{
			return form is FrmFeedItems ? ((FrmFeedItems)form).FeedList : Field<TaskListControl>(form, "lstResults");
		}

		private static string Titles(Form form)
		{
			List<string> titles = new List<string>();
			foreach (TaskListItem row in Rows(form).List) { titles.Add(row.FullTitle); }
			return string.Join("|", titles.ToArray());
		}

		/// <summary>  Moves the selection down from the first row to the post, as the Down key does. </summary>
		private static void Select(Form form, string title)
		{
			TaskListControl rows = Rows(form);
			rows.SelectedItem = 0;
			for (int row = 0; row < rows.List.Count && ((TaskListItem)rows.List[rows.SelectedItem]).FullTitle != title; row++) { Key(rows, Keys.Down); }
		}

		private static ngFeedItem Cached(Home home, string feed, string title)
		{
			foreach (ngFeedItem item in StoreManager.RestorePostsFromCache(home.FeedStorage, home.Node(feed).Id).FeedItems) { if (item.Title == title) { return item; } }
			return null;
		}

		/// <summary>  The text the Media menu item shows for the selected post. </summary>
		private static string MediaText(FrmFeedItems list)
		{
			Click(list, "mnuMenu_Popup");
			return Field<MenuItem>(list, "mnuMedia").Text;
		}
		#endregion

		/// <summary>
		/// R1, R2, R5: the newspaper view lists the folder's posts newest first across its feeds; a
		/// tap on one shows it and queues it read for its own feed; read posts can be hidden, and a
		/// post saved read stays read when the view opens again. The last post hidden once read
		/// leaves the one above it selected.
		/// </summary>
		[Fact]
		public void RiverListsTheFolderNewestFirstAndOpensAPost()
		{
			using (Home home = Papers("reader"))
			{
				FrmRiver river = River(home);
				Assert.Equal("A0|B0|A1|B1", Titles(river));
				Assert.False(home.Form.Visible);
				Select(river, "B0");
				Call(river, "lstResults_MouseUp", Rows(river), new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
				FrmFeedItemDetail view = Field<FrmFeedItemDetail>(river, "frmFeedItemDetail");
				Until(delegate { return !river.Visible; });
				Assert.Contains(">B0</A><HR><b>B</b>", Field<OpenNETCF.Windows.Forms.WebBrowser>(view, "browser").DocumentText);
				string b0 = Cached(home, "B", "B0").Id;
				Assert.Equal(home.Node("B").Id + ":" + b0 + ",R1,1;0;0", home.Queued());
				Close(view);
				Assert.True(river.Visible);
				Assert.Equal(TaskListItem.state.READ_ENABLED, ((TaskListItem)Rows(river).List[1]).State);

				Click(river, "mnuShowReadPosts_Click");
				Assert.Equal("A0|A1|B1", Titles(river));
				Close(river);
				Assert.True(home.Form.Visible);
				river = River(home);
				Assert.Equal("A0|A1|B1", Titles(river));
				Select(river, "B1");
				Key(Rows(river), Keys.Left);
				Assert.Equal(Cached(home, "A", "A1").Id, Rows(river).SelectedTask);
				Close(river);
			}
		}

		/// <summary>
		/// R3, R4, R8: Left and Mark Read toggle a post, Mark All marks every post read and then all
		/// unread; closing the view saves the read posts into each feed's cache, the tree counts
		/// and posts0.dat, with every change queued for the service; posts saved read and then
		/// marked unread are saved unread.
		/// </summary>
		[Fact]
		public void RiverReadMarksAreSavedToTheFeedsOnClose()
		{
			using (Home home = Papers("state"))
			{
				FrmRiver river = River(home);
				Select(river, "A0");
				Key(Rows(river), Keys.Left);
				Assert.Equal(TaskListItem.state.READ_ENABLED, ((TaskListItem)Rows(river).List[0]).State);
				Click(river, "mnuMarkRead_Click");
				Assert.Equal(TaskListItem.state.UNREAD_ENABLED, ((TaskListItem)Rows(river).List[0]).State);
				Assert.Equal(home.Node("A").Id + ":" + Cached(home, "A", "A0").Id + ",R0,0;0;0", home.Queued());

				Click(river, "mnuMarkAll_Click");
				Click(river, "mnuMarkAll_Click");
				foreach (TaskListItem row in Rows(river).List) { Assert.Equal(TaskListItem.state.UNREAD_ENABLED, row.State); }
				Click(river, "mnuMarkAll_Click");
				Select(river, "B1");
				Key(Rows(river), Keys.Left);
				Close(river);

				Assert.True(Cached(home, "A", "A0").Read && Cached(home, "A", "A1").Read && Cached(home, "B", "B0").Read);
				Assert.False(Cached(home, "B", "B1").Read);
				Assert.Equal(0, home.Node("A").UnreadCount);
				Assert.Equal(1, home.Node("B").UnreadCount);
				Assert.Equal(4, home.Form.MyGlobals.updatedPostsCollection.Count);
				Assert.True(File.Exists(Path.Combine(folder, "posts0.dat")));

				home.Tree.SelectedNode = home.Tree.Nodes[0].Nodes[0];
				Click(home.Form, "mnuMarkFeedReadUnread_Click");
				river = River(home);
				Click(river, "mnuMarkAll_Click");
				Close(river);
				Assert.False(Cached(home, "A", "A0").Read || Cached(home, "B", "B0").Read);
				Assert.Equal(2, home.Node("B").UnreadCount);
			}
		}

		/// <summary>
		/// R6: Right clips a post into the clippings folder picked, once; closing saves the clip to
		/// posts2.dat, and sending the clips marks the post clipped on the service.
		/// </summary>
		[Fact]
		public void RiverClipReachesTheService()
		{
			using (Home home = Papers("clip"))
			{
				Call(home.Form, "GetClippingsFolders");
				home.Form.MySettings.SetSetting("QuickClipFolderId", "-1");
				int picks = 0;
				dialogs[typeof(FrmClippingsFolders)] = delegate(Form picker)
				{
					picks++;
					TreeView folders = ((FrmClippingsFolders)picker).treeView;
					folders.SelectedNode = folders.Nodes[0];
					picker.DialogResult = DialogResult.OK;
				};
				FrmRiver river = River(home);
				Select(river, "B1");
				Key(Rows(river), Keys.Right);
				Key(Rows(river), Keys.Right);
				Assert.Equal(1, picks);
				Assert.Equal(1, home.Form.MyGlobals.clippedPosts.Count);
				Close(river);
				Assert.True(File.Exists(Path.Combine(folder, "posts2.dat")));

				Call(home.Form, "UpdateClippedPosts");
				Assert.Empty(home.Form.MyGlobals.clippedPosts);
				System.Xml.XmlElement news = service.Connect("clip", "Go").GetNews(home.Node("B").Id, false, string.Empty, false, 0, false, false);
				Assert.Equal("true", news.SelectSingleNode("//item[*[local-name()='postId']='" + Cached(home, "B", "B1").Id + "']/*[local-name()='clipped']").InnerText);
			}
		}

		/// <summary>
		/// R7, E1-E4: Email from the newspaper view refuses an empty To field once, picks the
		/// recipients from the contacts beside the program, clears, and sends the post to the
		/// service's outbox; Done closes without sending.
		/// </summary>
		[Fact]
		public void EmailFromTheRiverPicksContactsAndReachesTheOutbox()
		{
			File.WriteAllText(Path.Combine(folder, "contacts.txt"), "Bob\tBrown\tbob@example.com\tbob@example.org\t\nAnn\tAdams\tann@example.com\t\t\n");
			using (Home home = Papers("mail"))
			{
				FrmRiver river = River(home);
				Select(river, "A1");
				string picked = null, cleared = null;
				bool refused = false;
				int asked = boxes.Count;
				dialogs[typeof(FrmContacts)] = delegate(Form picker)
				{
					TreeView people = ((FrmContacts)picker).treeView;
					people.Nodes[0].Checked = true;
					people.Nodes[1].Nodes[1].Checked = true;
					Click(picker, "mnuDone_Click");
				};
				dialogs[typeof(FrmEmail)] = delegate(Form mail)
				{
					TextBox to = ((FrmEmail)mail).txtTo;
					Click(mail, "mnuSend_Click");
					refused = mail.Visible && boxes.Count == asked + 1;
					Click(mail, "mnuContacts_Click");
					picked = to.Text;
					Click(mail, "mnuClear_Click");
					cleared = to.Text;
					to.Text = picked;
					Click(mail, "mnuSend_Click");
				};
				Click(river, "mnuEmail_Click");
				Assert.True(refused);
				Assert.Equal("ann@example.com; bob@example.org", picked);
				Assert.Equal(string.Empty, cleared);
				string outbox = File.ReadAllText(Path.Combine(service.Folder, "outbox.txt"));
				Assert.Contains("To: ann@example.com; bob@example.org", outbox);
				Assert.Contains("Subject: A1", outbox);

				dialogs[typeof(FrmEmail)] = delegate(Form mail) { Click(mail, "mnuDone_Click"); };
				Click(river, "mnuEmail_Click");
				Assert.Equal(outbox, File.ReadAllText(Path.Combine(service.Folder, "outbox.txt")));
				Close(river);
			}
		}

		/// <summary>
		/// Serves episode at url with Range requests; a request from the start sends 200000 bytes,
		/// then waits for release.
		/// </summary>
		private static void ServeEpisode(HttpListener files, byte[] episode, List<string> ranges, ManualResetEvent release)
		{
			while (files.IsListening)
			{
				HttpListenerContext context;
				try { context = files.GetContext(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(delegate
				{
					string range = context.Request.Headers["Range"];
					lock (ranges) { ranges.Add(range); }
					int from = Convert.ToInt32(range.Substring(6).TrimEnd('-'));
					try
					{
						context.Response.StatusCode = from > 0 ? 206 : 200;
						context.Response.ContentLength64 = episode.Length - from;
						context.Response.OutputStream.Write(episode, from, from > 0 ? episode.Length - from : 200000);
						if (from == 0) { release.WaitOne(30000); context.Response.OutputStream.Write(episode, 200000, episode.Length - 200000); }
						context.Response.Close();
					}
					catch (Exception) { }
				});
			}
		}

		/// <summary>
		/// L9 and the media pipeline: without a storage folder Media only asks for one; Get Media
		/// downloads into the folder's tmp and Stop keeps the part, the state reaching the open list
		/// and the feed's cache, so after a new start the list offers to resume; the rest comes with
		/// a Range request and lands in the storage folder, and the post is marked read and queued.
		/// Then Media plays the file, and streams a stream-only post.
		/// </summary>
		[Fact]
		public void MediaDownloadStopsResumesAfterARestartAndPlays()
		{
			byte[] episode = new byte[300000];
			new Random(7).NextBytes(episode);
			ManualResetEvent release = new ManualResetEvent(false);
			List<string> ranges = new List<string>();
			string url = "http://127.0.0.1:" + SyncFixture.FreePort() + "/";
			HttpListener files = new HttpListener();
			files.Prefixes.Add(url);
			files.Start();
			new Thread(delegate() { ServeEpisode(files, episode, ranges, release); }) { IsBackground = true }.Start();
			string storage = Path.Combine(temp, "media");
			Directory.CreateDirectory(storage);
			string items = SyncFixture.Item("ep", "Episode", 1).Replace("</item>", "<enclosure url=\"" + url + "ep.mp3\" length=\"300000\" type=\"audio/mpeg\"/></item>")
				+ "<item><guid>live</guid><title>Live</title><description>On air</description><media:content xmlns:media=\"http://search.yahoo.com/mrss/\" type=\"audio/mpeg\">"
				+ "<media:streaming url=\"http://127.0.0.1/live.mp3\"/></media:content></item>";
			try
			{
				using (Home home = Open("places", new string[] { "Papers", "/pod.rss|Pod|" + items }))
				{
					FrmFeedItems list = List(home, "Pod");
					Select(list, "Episode");
					string id = Rows(list).SelectedTask;
					int asked = boxes.Count;
					Click(list, "mnuMedia_Click");
					Until(delegate { return boxes.Count == asked + 1; });
					Assert.Null(home.Form.MyGlobals.GetMedia(id));

					home.Form.MySettings.SetSetting("EnclosureStorage", temp + "," + storage);
					Assert.Equal("Get Media", MediaText(list));
					Click(list, "mnuMedia_Click");
					string part = Path.Combine(Path.Combine(storage, "tmp"), "ep.mp3");
					Until(delegate { return File.Exists(part) && new FileInfo(part).Length > 0; });
					Assert.Equal(ngMediaFetch.MediaState.IN_PROCESS, Cached(home, "Pod", "Episode").Media.State);
					Assert.Equal("Stop Download", MediaText(list));
					Click(list, "mnuMedia_Click");
					Assert.Equal(ngMediaFetch.MediaState.STOPPED, Rows(list).GetTaskListItem(id).MediaState);
					Assert.Equal(ngMediaFetch.MediaState.STOPPED, Cached(home, "Pod", "Episode").Media.State);
					long kept = new FileInfo(part).Length;
					Close(list);

					home.Form.MyGlobals = new Globals(10);
					list = List(home, "Pod");
					Select(list, "Episode");
					Assert.Equal("Start Download", MediaText(list));
					Click(list, "mnuMedia_Click");
					Until(delegate { return home.Form.MyGlobals.GetMedia(id) == null; });
					string file = Path.Combine(storage, "ep.mp3");
					Assert.Equal(episode, File.ReadAllBytes(file));
					Assert.Equal("bytes=0- bytes=" + kept + "-", string.Join(" ", ranges.ToArray()));
					Assert.Equal(ngMediaFetch.MediaState.COMPLETE, Rows(list).GetTaskListItem(id).MediaState);
					ngFeedItem cached = Cached(home, "Pod", "Episode");
					Assert.Equal(ngMediaFetch.MediaState.COMPLETE, cached.Media.State);
					Assert.True(cached.Read);
					Assert.StartsWith(home.Node("Pod").Id + ":" + id + ",R1,", home.Queued());

					Assert.Equal("Play Media", MediaText(list));
					Click(list, "mnuMedia_Click");
					Assert.Equal(file, Opened());
					Select(list, "Live");
					Click(list, "mnuMedia_Click");
					Assert.Equal("http://127.0.0.1/live.mp3", Opened());
					Close(list);
				}
			}
			finally
			{
				release.Set();
				files.Close();
			}
		}

		/// <summary>
		/// M1-M4: My Media lists the files of every storage folder by name, sorts by name or date
		/// on a header tap, plays the selected file and deletes it from the folder and the list.
		/// </summary>
		[Fact]
		public void MyMediaListsSortsPlaysAndDeletesTheDownloads()
		{
			string one = Path.Combine(temp, "one"), two = Path.Combine(temp, "two");
			Directory.CreateDirectory(one);
			Directory.CreateDirectory(two);
			string[] names = { Path.Combine(one, "b.mp3"), Path.Combine(two, "a.mp3"), Path.Combine(one, "c.mp3") };
			for (int i = 0; i < names.Length; i++)
			{
				File.WriteAllText(names[i], "sound");
				File.SetLastWriteTime(names[i], new DateTime(2020, 1, 1).AddDays(i));
			}
			using (Home home = new Home())
			{
				home.Form.MySettings.SetSetting("EnclosureStorage", one + "," + two);
				FrmEnclosures media = new FrmEnclosures(home.Form);
				media.Show();
				DataGrid grid = Field<DataGrid>(media, "grdEnclosures");
				Until(delegate { return grid.DataSource != null; });
				Func<string> rows = delegate
				{
					List<string> shown = new List<string>();
					foreach (Media file in (ArrayList)grid.DataSource) { shown.Add(file.Name); }
					return string.Join("|", shown.ToArray());
				};
				Assert.Equal("a.mp3|b.mp3|c.mp3", rows());

				Action<int> header = delegate(int column)
				{
					System.Drawing.Rectangle cell = grid.GetCellBounds(0, column);
					MouseEventArgs tap = new MouseEventArgs(MouseButtons.Left, 1, cell.X + 5, cell.Y - 5, 0);
					Call(media, "grdEnclosures_MouseDown", grid, tap);
					Call(media, "grdEnclosures_MouseUp", grid, tap);
				};
				header(0);
				Assert.Equal("c.mp3|b.mp3|a.mp3", rows());
				header(1);
				Assert.Equal("b.mp3|a.mp3|c.mp3", rows());

				grid.CurrentCell = new DataGridCell(1, 0);
				Click(media, "mnuPlay_Click");
				Assert.Equal(names[1], Opened());
				Click(media, "mnuDelete_Click");
				Assert.False(File.Exists(names[1]));
				Assert.Equal("b.mp3|c.mp3", rows());
				Assert.Equal(2, grid.BindingContext[grid.DataSource].Count);
				Close(media);
			}
		}
	}
}

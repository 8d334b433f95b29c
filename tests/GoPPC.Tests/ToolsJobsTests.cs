using System.Xml;
using ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem;

namespace GoPPC.Tests
{
	/// <summary>
	/// Search, Top Posts, Add Feed, the clippings-folder picker, Settings and the device-folder
	/// pickers, against the stand-in service. A timer answers message boxes (their texts go to
	/// boxes) and runs the queued steps in turn, each once a form of its type is loaded, shown and
	/// enabled (a form is disabled while a dialog of its own is open).
	/// </summary>
	public class ToolsJobsTests : Jobs
	{
		private readonly Queue<KeyValuePair<Type, Action<Form>>> steps = new Queue<KeyValuePair<Type, Action<Form>>>();
		private Exception failure;

		public ToolsJobsTests(SyncFixture service) : base(service)
		{
		}

		public override void Dispose()
		{
			base.Dispose();
			Assert.Null(failure);
		}

		#region Helpers
		protected override void Answer(object sender, EventArgs e)
		{
			foreach (Form form in new ArrayList(Application.OpenForms))
			{
				if (form.GetType().Name == "MessageBoxForm" && !seen.Contains(form))
				{
					seen.Add(form);
					boxes.Add(Field<string>(form, "msgbox_text"));
					form.DialogResult = DialogResult.Yes;
					return;
				}
			}
			foreach (Form form in new ArrayList(Application.OpenForms))
			{
				// After a failed step the open dialogs are dropped, innermost first, so the test ends.
				if (failure != null && form.Modal) { form.Dispose(); return; }
			}
			if (steps.Count == 0) { return; }
			foreach (Form form in new ArrayList(Application.OpenForms))
			{
				if (form.GetType() == steps.Peek().Key && form.Created && form.Visible && form.Enabled)
				{
					Action<Form> step = steps.Dequeue().Value;
					form.BeginInvoke((MethodInvoker)delegate { step(form); });
					return;
				}
			}
		}

		private void Step<T>(Action<T> step) where T : Form
		{
			steps.Enqueue(new KeyValuePair<Type, Action<Form>>(typeof(T), delegate(Form form)
			{
				try { step((T)form); }
				catch (Exception e) { failure = e; }
			}));
		}

		/// <summary>  Picks an item of the form's Menu soft key by its text. </summary>
		private static void Menu(Form form, string text)
		{
			foreach (MenuItem item in Field<MenuItem>(form, "mnuMenu").MenuItems) { if (item.Text == text) { item.PerformClick(); return; } }
			throw new ArgumentException(text);
		}

		/// <summary>  Subscribes user to a served feed of posts "title|days old", returns the URL. </summary>
		private string Subscribe(string user, string path, string title, params string[] posts)
		{
			string[] items = new string[posts.Length];
			for (int i = 0; i < posts.Length; i++) { string[] post = posts[i].Split('|'); items[i] = SyncFixture.Item(path + i, post[0], Convert.ToInt32(post[1])); }
			string url = service.Serve(path, SyncFixture.Rss(items).Replace("<title>Feed</title>", "<title>" + title + "</title>"));
			service.Connect(user, "Go").AddSubscription(url, 0, false);
			return url;
		}

		/// <summary>  The folder id of user's subscription to url, or null. </summary>
		private string FolderOf(string user, string url)
		{
			foreach (XmlElement outline in service.Connect(user, "Go").GetSubscriptionList(false).GetElementsByTagName("outline"))
			{
				if (outline.GetAttribute("xmlUrl") == url) { return outline.GetAttribute("folderId", "http://newsgator.com/schema/opml"); }
			}
			return null;
		}

		private static List<string> Titles(Form form)
		{
			List<string> titles = new List<string>();
			foreach (TaskListItem item in Field<TaskListControl>(form, "lstResults").List) { titles.Add(item.FullTitle); }
			return titles;
		}

		/// <summary>  The pen goes down on a row of the list and comes up. </summary>
		private static void Tap(TaskListControl list, int row)
		{
			list.Refresh();
			Until(delegate { return Field<int>(list, "m_itemHeight") > 0; });
			int height = Field<int>(list, "m_itemHeight") * 2;
			MouseEventArgs pen = new MouseEventArgs(MouseButtons.Left, 1, 5, row * height + height / 2, 0);
			Call(list, "OnMouseDown", pen);
			Call(list, "OnMouseUp", pen);
		}

		/// <summary>  The title of the post the form's open post view shows. </summary>
		private static string Shown(Form form)
		{
			FrmFeedItemDetail detail = Field<FrmFeedItemDetail>(form, "frmFeedItemDetail");
			return Field<ngItemCollection>(detail, "feedItems")[Field<int>(detail, "feedItemIndex")].Title;
		}

		private string Setting(string key)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(folder, "AppConfig.xml"));
			XmlElement add = (XmlElement)doc.SelectSingleNode("//add[@key='" + key + "']");
			return add == null ? null : add.GetAttribute("value");
		}

		private static TreeNode Find(TreeNodeCollection nodes, string tag)
		{
			foreach (TreeNode node in nodes)
			{
				TreeNode found = node.Tag.ToString() == tag ? node : Find(node.Nodes, tag);
				if (found != null) { return found; }
			}
			return null;
		}
		#endregion

		/// <summary>
		/// S1, S2: a feed search lists the matching feeds, and a tapped one shows its description;
		/// Again and an article search list the matching posts of this search only.
		/// </summary>
		[Fact]
		public void SearchListsTheFeedsOrPostsOfEachSearch()
		{
			Subscribe("search", "/s1.rss", "Quokka Weekly", "quokka one|1", "quokka two|2", "wombat one|3");
			using (Home home = Connect("search"))
			{
				Click(home.Form, "mnuSearch_Click");
				FrmSearch search = Opened<FrmSearch>();
				Field<TextBox>(search, "txtSearch").Text = "Quokka Weekly";
				Click(search, "mnuSearch_Click");
				Assert.Equal(new string[] { "Quokka Weekly" }, Titles(search));
				Tap(Field<TaskListControl>(search, "lstResults"), 0);
				Assert.Equal(new string[] { "About things" }, boxes);
				Click(search, "mnuSearch_Click");
				Field<RadioButton>(search, "rdoPosts").Checked = true;
				Field<TextBox>(search, "txtSearch").Text = "quokka";
				Click(search, "mnuSearch_Click");
				Assert.Equal(new string[] { "quokka one", "quokka two" }, Titles(search));
				Click(search, "mnuSearch_Click");
				Field<TextBox>(search, "txtSearch").Text = "wombat";
				Click(search, "mnuSearch_Click");
				Assert.Equal(new string[] { "wombat one" }, Titles(search));
				search.Close();
			}
		}

		/// <summary>
		/// S4: a tapped post result opens that post, the last row too, though the list shows the
		/// newest first and the posts are kept oldest first.
		/// </summary>
		[Fact]
		public void TappedPostResultOpensThatPost()
		{
			Subscribe("search", "/s4.rss", "Koalas", "koala new|1", "koala mid|2", "koala old|3");
			using (Home home = Connect("search"))
			{
				home.Form.MySettings.SetSetting("SortPostsDescendingDate", "false");
				Click(home.Form, "mnuSearch_Click");
				FrmSearch search = Opened<FrmSearch>();
				Field<RadioButton>(search, "rdoPosts").Checked = true;
				Field<TextBox>(search, "txtSearch").Text = "koala";
				Click(search, "mnuSearch_Click");
				Assert.Equal(new string[] { "koala new", "koala mid", "koala old" }, Titles(search));
				Tap(Field<TaskListControl>(search, "lstResults"), 2);
				Assert.Equal("koala old", Shown(search));
				Tap(Field<TaskListControl>(search, "lstResults"), 0);
				Assert.Equal("koala new", Shown(search));
				search.Close();
			}
		}

		/// <summary>
		/// S3: Subscribe on a feed result subscribes to it in the folder picked from the tree's
		/// folders.
		/// </summary>
		[Fact]
		public void SubscribeFromSearchUsesThePickedFolder()
		{
			string url = Subscribe("places", "/s3.rss", "Platypus Notes", "egg|1");
			using (Home home = Connect("clip"))
			{
				int id = home.Form.MySync.CreateFeedFolder("Reading", 0);
				File.WriteAllText(Path.Combine(folder, "folders.opml"), "<opml xmlns:ng=\"http://newsgator.com/schema/opml\"><body><outline title=\"My Feeds\" ng:id=\"0\" ng:feed=\"False\">"
					+ "<outline title=\"Reading\" ng:id=\"" + id + "\" ng:feed=\"False\"/></outline></body></opml>");
				Click(home.Form, "mnuSearch_Click");
				FrmSearch search = Opened<FrmSearch>();
				Field<TextBox>(search, "txtSearch").Text = "Platypus";
				Click(search, "mnuSearch_Click");
				Field<TaskListControl>(search, "lstResults").SelectedItem = 0;
				Step<FrmFolders>(delegate(FrmFolders picker)
				{
					picker.treeView.SelectedNode = picker.treeView.Nodes[0].Nodes[0];
					Click(picker, "mnuDone_Click");
				});
				Click(search, "mnuSubscribe_Click");
				Assert.Equal(id.ToString(), FolderOf("clip", url));
				search.Close();
			}
		}

		/// <summary>
		/// T1-T3: Top Posts lists the posts read on the service; a Refresh lists the new answer
		/// alone; a tapped post opens that post.
		/// </summary>
		[Fact]
		public void TopPostsListTheReadPostsAndOpenTheTappedOne()
		{
			string url = Subscribe("top1", "/t1.rss", "Emus", "emu new|1", "emu mid|2", "emu old|3");
			using (Home home = Connect("top1"))
			{
				List<PostMetadata> reads = new List<PostMetadata>();
				XmlElement news = home.Form.MySync.GetNews(home.Form.MySync.AddSubscription(url, 0, false), false, string.Empty, false, 0, false, false);
				foreach (XmlElement post in news.GetElementsByTagName("postId", "http://newsgator.com/schema/extensions"))
				{
					PostMetadata read = new PostMetadata();
					read.PostID = post.InnerText;
					read.State = 1;
					read.StateSpecified = true;
					reads.Add(read);
				}
				FeedMetadata feed = new FeedMetadata();
				feed.PostMetadata = reads.ToArray();
				home.Form.MySync.UpdatePostMetadata(new FeedMetadata[] { feed }, false, false);
				home.Form.MySettings.SetSetting("SortPostsDescendingDate", "false");

				Click(home.Form, "mnuTopPosts_Click");
				FrmTopPosts top = Opened<FrmTopPosts>();
				Assert.Equal(new string[] { "emu new", "emu mid", "emu old" }, Titles(top));
				// A post of an earlier answer that the next one lacks.
				XmlDocument earlier = new XmlDocument();
				earlier.LoadXml("<rss xmlns:ng=\"http://newsgator.com/schema/extensions\"><channel><item><title>emu gone</title><ng:postId>9999</ng:postId></item></channel></rss>");
				Field<ngFeed>(top, "searchFauxFeed").Parse(earlier.DocumentElement, 0, false);
				Click(top, "mnu2Weeks_Click");
				Click(top, "mnuRefresh_Click");
				Assert.Equal(new string[] { "emu new", "emu mid", "emu old" }, Titles(top));
				Tap(Field<TaskListControl>(top, "lstResults"), 2);
				Assert.Equal("emu old", Shown(top));
				top.Close();
			}
		}

		/// <summary>
		/// A1, A4: a URL on the clipboard fills the box. Add refuses a URL that starts with neither
		/// http(s):// nor www, finds no feed on a page without one, and subscribes a feed in the
		/// folder the dialog was opened on. Paste Url takes a secure URL too.
		/// </summary>
		[Fact]
		public void AddFeedChecksTheUrlAndSubscribesAFeed()
		{
			string url = service.Serve("/a1.rss", SyncFixture.Rss(SyncFixture.Item("a1", "ant", 1)));
			string page = service.Serve("/a1.html", "<html><head><title>No feeds</title></head><body>none</body></html>");
			using (Home home = Connect("places"))
			{
				int id = home.Form.MySync.CreateFeedFolder("Adds", 0);
				Clipboard.SetText(url);
				using (FrmGenericInput add = new FrmGenericInput("Add Feed(s)", home.Form.MySync, id))
				{
					add.Show();
					Assert.Equal(url, add.txtInput.Text);
					foreach (string input in new string[] { "feeds.example/a1.rss", page, url })
					{
						add.txtInput.Text = input;
						Click(add, "mnuAdd_Click");
					}
					Assert.Equal(new string[] { "The feed url appears to be invalid... check the url and try again.",
						"There doesn't appear to be any feeds located at this url.", "Feed added successfully!" }, boxes);
					Assert.True(add.feedAdded);
					Clipboard.SetText(url.Replace("http:", "https:"));
					Click(add, "mnuPasteUrl_Click");
					Assert.Equal(url.Replace("http:", "https:"), add.txtInput.Text);
				}
				Assert.Equal(id.ToString(), FolderOf("places", url));
			}
		}

		/// <summary>
		/// A2: an OPML URL merges its feeds, in its outline's folder, into the subscriptions.
		/// </summary>
		[Fact]
		public void AddFeedMergesAnOpmlFile()
		{
			string one = service.Serve("/a2a.rss", SyncFixture.Rss(SyncFixture.Item("a2a", "bee", 1)));
			string two = service.Serve("/a2b.rss", SyncFixture.Rss(SyncFixture.Item("a2b", "cow", 1)));
			string opml = service.Serve("/a2.opml", "<opml version=\"1.1\"><body><outline text=\"Outlined\"><outline text=\"Bee\" xmlUrl=\"" + one
				+ "\"/><outline text=\"Cow\" xmlUrl=\"" + two + "\"/></outline></body></opml>");
			using (Home home = Connect("state"))
			using (FrmGenericInput add = new FrmGenericInput("Add Feed(s)", home.Form.MySync, 0))
			{
				add.Show();
				add.txtInput.Text = opml;
				Click(add, "mnuAdd_Click");
				Assert.Equal(new string[] { "OPML merged successfully!" }, boxes);
				Assert.NotEqual("0", FolderOf("state", one));
				Assert.Equal(FolderOf("state", one), FolderOf("state", two));
			}
		}

		/// <summary>
		/// A3, A5: the feeds a web page links to are listed; closing the list returns to the URL;
		/// Add without a ticked feed asks for one, then subscribes each ticked feed, and tells of
		/// a ticked feed that the service could not add.
		/// </summary>
		[Fact]
		public void AddFeedSubscribesTheTickedFeedsOfAPage()
		{
			string one = service.Serve("/a3a.rss", SyncFixture.Rss(SyncFixture.Item("a3a", "dog", 1)));
			string two = service.Serve("/a3b.rss", SyncFixture.Rss(SyncFixture.Item("a3b", "elk", 1)));
			string page = service.Serve("/a3.html", "<html><head><link rel=\"alternate\" type=\"application/rss+xml\" title=\"Dogs\" href=\"" + one
				+ "\"/><link rel=\"alternate\" type=\"application/atom+xml\" title=\"Elks\" href=\"" + two + "\"/><link rel=\"alternate\" type=\"application/rss+xml\" title=\"Gone\" href=\""
				+ one.Replace("a3a", "a3-gone") + "\"/></head><body/></html>");
			using (Home home = Connect("incr"))
			using (FrmGenericInput add = new FrmGenericInput("Add Feed(s)", home.Form.MySync, 0))
			{
				add.Show();
				ListView list = Field<ListView>(add, "lstFeeds");
				add.txtInput.Text = page;
				Click(add, "mnuAdd_Click");
				Assert.True(list.Visible);
				add.Close();
				Assert.True(add.Visible && add.txtInput.Visible && !list.Visible);
				Click(add, "mnuAdd_Click");
				Assert.Equal(new string[] { "Dogs", "Elks" }, new string[] { list.Items[0].Text, list.Items[1].Text });
				Click(add, "mnuAdd_Click");
				list.Items[0].Checked = list.Items[1].Checked = true;
				Click(add, "mnuAdd_Click");
				add.txtInput.Text = page;
				Click(add, "mnuAdd_Click");
				list.Items[1].Checked = list.Items[2].Checked = true;
				Click(add, "mnuAdd_Click");
				Assert.Equal(new string[] { "Please select a feed from the list.", "2 feeds were added successfully!" }, boxes.GetRange(0, 2));
				Assert.StartsWith("Could not add feed: ", boxes[2]);
				Assert.Equal("0", FolderOf("incr", one));
				Assert.Equal("0", FolderOf("incr", two));
			}
		}

		/// <summary>
		/// F2 in quick-clip mode: Settings' Quick Clip Folder picks a clippings folder, saved at
		/// once as QuickClipFolderId and selected when the picker opens again.
		/// </summary>
		[Fact]
		public void QuickClipFolderIsPickedInSettings()
		{
			File.WriteAllText(Path.Combine(folder, "clippings.opml"), "<opml xmlns:ng=\"http://newsgator.com/schema/opml\"><body><outline title=\"Clippings\" ng:id=\"0\" ng:feed=\"false\">"
				+ "<outline title=\"Work\" ng:id=\"12\" ng:feed=\"false\"/><outline title=\"Later\" ng:id=\"13\" ng:feed=\"false\"/></outline></body></opml>");
			string selected = null;
			using (Home home = Connect("reader"))
			{
				Step<FrmAllSettings>(delegate(FrmAllSettings settings) { Menu(settings, "Quick Clip Folder"); });
				Step<FrmClippingsFolders>(delegate(FrmClippingsFolders picker)
				{
					picker.treeView.SelectedNode = picker.treeView.Nodes[0].Nodes[1];
					Click(picker, "mnuDone_Click");
				});
				Step<FrmAllSettings>(delegate(FrmAllSettings settings) { Menu(settings, "Quick Clip Folder"); });
				Step<FrmClippingsFolders>(delegate(FrmClippingsFolders picker)
				{
					selected = picker.treeView.SelectedNode.Text;
					Click(picker, "mnuCancel_Click");
				});
				Step<FrmAllSettings>(delegate(FrmAllSettings settings) { Click(settings, "mnuCancel_Click"); Click(settings, "mnuLeft_Click"); });
				Click(home.Form, "mnuSettings_Click");
				Assert.Equal("13", Setting("QuickClipFolderId"));
				Assert.Equal("Later", selected);
			}
		}

		/// <summary>
		/// Settings: each view's Save stages its values (an empty password is refused), Options
		/// views return to their parent view, the Feeds view's bar shows the storage in use, and
		/// Done on HOME writes all to AppConfig.xml.
		/// </summary>
		[Fact]
		public void SettingsReachAppConfigWhenDoneOnHome()
		{
			List<FrmAllSettings.View> views = new List<FrmAllSettings.View>();
			int used = 0;
			using (Home home = Connect("reader"))
			{
				home.Form.MySettings.SetSetting("UserName", "reader");
				home.Form.MySettings.SetSetting("EnclosureStorage", home.FeedStorage);
				Step<FrmAllSettings>(delegate(FrmAllSettings form) { Click(form, "lnkCredentials_Click"); Field<TextBox>(form, "txtPassword").Text = string.Empty; Click(form, "mnuLeft_Click"); });
				Step<FrmAllSettings>(delegate(FrmAllSettings form) { Field<TextBox>(form, "txtPassword").Text = "pw"; Click(form, "mnuLeft_Click"); });
				Step<FrmAllSettings>(delegate(FrmAllSettings form)
				{
					Click(form, "lnkSynchronization_Click");
					Field<CheckBox>(form, "chkAutoSync").Checked = true;
					Field<RadioButton>(form, "rdoOnceADay").Checked = true;
					Field<NumericUpDown>(form, "numSyncHour").Value = 5;
					Click(form, "mnuLeft_Click");
				});
				Step<FrmAllSettings>(delegate(FrmAllSettings form) { Click(form, "lnkUserInterface_Click"); Field<CheckBox>(form, "chkPostsDescending").Checked = false; Click(form, "mnuLeft_Click"); });
				Step<FrmAllSettings>(delegate(FrmAllSettings form)
				{
					Click(form, "lnkWebBrowsing_Click");
					Field<CheckBox>(form, "chkSqueeze").Checked = true;
					Field<ComboBox>(form, "cboSqueezeMethod").SelectedIndex = 1;
					Click(form, "mnuLeft_Click");
				});
				Step<FrmAllSettings>(delegate(FrmAllSettings form) { Click(form, "lnkNetwork_Click"); Field<TextBox>(form, "txtProxyUsername").Text = "px"; Click(form, "mnuLeft_Click"); });
				Step<FrmAllSettings>(delegate(FrmAllSettings form) { Click(form, "lnkMedia_Click"); Menu(form, "Options"); Field<CheckBox>(form, "chkUseDefaultThumbnailBitmap").Checked = true; Click(form, "mnuLeft_Click"); });
				Step<FrmAllSettings>(delegate(FrmAllSettings form) { views.Add(Field<FrmAllSettings.View>(form, "thisView")); Click(form, "mnuLeft_Click"); });
				Step<FrmAllSettings>(delegate(FrmAllSettings form) { Click(form, "lnkFeeds_Click"); Menu(form, "Options"); Field<CheckBox>(form, "chkMarkFeedReadOnNavigation").Checked = false; Click(form, "mnuLeft_Click"); });
				Step<FrmAllSettings>(delegate(FrmAllSettings form)
				{
					views.Add(Field<FrmAllSettings.View>(form, "thisView"));
					used = Field<ProgressBar>(form, "pbrFeedsSpace").Value;
					Click(form, "mnuLeft_Click");
				});
				Step<FrmAllSettings>(delegate(FrmAllSettings form) { Click(form, "mnuLeft_Click"); });
				Click(home.Form, "mnuSettings_Click");
			}
			Assert.Equal(new string[] { "Please enter a user name and password" }, boxes);
			Assert.Equal(new FrmAllSettings.View[] { FrmAllSettings.View.MEDIA, FrmAllSettings.View.FEEDS }, views.ToArray());
			Assert.InRange(used, 1, 99);
			Assert.Equal(ZalbeRio.GoPPC.Utils.Crypto.Simple.encrypt("pw"), Setting("Password"));
			Assert.Equal(new string[] { "3", "5", "false", "true", "1", "px", "false", "false" }, new string[] { Setting("SyncFrequency"), Setting("SyncHour"),
				Setting("SortPostsDescendingDate"), Setting("SqueezeWebPages"), Setting("SqueezeWebPagesMethod"), Setting("ProxyUserName"),
				Setting("UseDefaultThumbnailBitmap"), Setting("MarkFeedReadOnNavigation") });
		}

		/// <summary>
		/// Settings' menus: Locations' Refresh lists and saves the service's locations, Current
		/// shows the program's version and Check for New reports the newer one the service knows.
		/// </summary>
		[Fact]
		public void SettingsRefreshLocationsAndCheckForANewVersion()
		{
			List<string> listed = new List<string>();
			string version = null;
			using (Home home = Connect("faults"))
			{
				home.Form.MySync.CreateLocation("Desk");
				home.Form.MySync.CreateLocation("Van");
				Step<FrmAllSettings>(delegate(FrmAllSettings form)
				{
					Click(form, "lnkLocations_Click");
					Menu(form, "Refresh");
					ComboBox list = Field<ComboBox>(form, "cboLocations");
					foreach (object item in list.Items) { listed.Add(list.GetItemText(item)); }
					Click(form, "mnuCancel_Click");
				});
				Step<FrmAllSettings>(delegate(FrmAllSettings form) { Menu(form, "Current"); version = Field<TextBox>(form, "txtVersion").Text; Click(form, "mnuLeft_Click"); });
				Step<FrmAllSettings>(delegate(FrmAllSettings form) { Menu(form, "Check for New"); Click(form, "mnuLeft_Click"); });
				Click(home.Form, "mnuSettings_Click");
				Assert.Equal(new string[] { "Desk", "Van" }, listed);
				Assert.Equal(2, home.Field<ArrayList>("locations").Count);
				Assert.True(File.Exists(Path.Combine(folder, "locations.dat")));
			}
			Assert.Equal(typeof(FrmHome).Assembly.GetName().Version.ToString(), version);
			Assert.Equal(new string[] { "NewsGator Go! for Windows Mobile 2.1.0 is available." }, boxes);
		}

		/// <summary>
		/// P1, P2: Media's storage picker, opened at once while no storage is set, makes a new
		/// device folder and picks it, and the choice reaches AppConfig.xml on Done. Feeds' picker
		/// moves the cached feed files into the folder picked.
		/// </summary>
		[Fact]
		public void StoragePickersMakeAndPickDeviceFolders()
		{
			using (Home home = Connect("mail"))
			{
				File.WriteAllText(Path.Combine(home.FeedStorage, "5.xml"), "<rss/>");
				File.WriteAllText(Path.Combine(home.FeedStorage, "notes.txt"), "stays");
				foreach (string name in new string[] { "media", "feeds" })
				{
					Step<FrmAllSettings>(delegate(FrmAllSettings form)
					{
						if (name == "media") { Click(form, "lnkMedia_Click"); }
						else { Click(form, "lnkFeeds_Click"); Menu(form, "Change Storage Location"); }
					});
					Step<FrmDirectoryPicker>(delegate(FrmDirectoryPicker picker)
					{
						TreeView tree = Field<TreeView>(picker, "treDirectory");
						tree.SelectedNode = Find(tree.Nodes, home.FeedStorage) ?? throw new DirectoryNotFoundException(home.FeedStorage);
						Menu(picker, "New Folder");
					});
					Step<FrmNewFolder>(delegate(FrmNewFolder form) { Field<TextBox>(form, "txtNewFolder").Text = name; Click(form, "mnuDone_Click"); });
					Step<FrmDirectoryPicker>(delegate(FrmDirectoryPicker picker) { Click(picker, "mnuDone_Click"); });
					Step<FrmAllSettings>(delegate(FrmAllSettings form) { Click(form, "mnuLeft_Click"); });
					Step<FrmAllSettings>(delegate(FrmAllSettings form) { Click(form, "mnuLeft_Click"); });
					Click(home.Form, "mnuSettings_Click");
					Assert.Equal(home.FeedStorage + "\\" + name, Setting(name == "media" ? "EnclosureStorage" : "FeedStorage"));
				}
				Assert.Equal(new string[] { "5.xml" }, Array.ConvertAll(Directory.GetFiles(Path.Combine(home.FeedStorage, "feeds")), Path.GetFileName));
				Assert.Equal(new string[] { "notes.txt" }, Array.ConvertAll(Directory.GetFiles(home.FeedStorage), Path.GetFileName));
				Assert.Equal(4, boxes.Count);
			}
		}

		/// <summary>
		/// P1: a feed file that the picked folder already holds stops the move; the files moved
		/// before it go back to the feed storage, which stays unchanged.
		/// </summary>
		[Fact]
		public void FailedStorageMoveKeepsTheFeedFiles()
		{
			using (Home home = Connect("mail"))
			{
				string taken = Directory.CreateDirectory(Path.Combine(home.FeedStorage, "taken")).FullName;
				foreach (string name in new string[] { "1", "2", "3", "4" }) { File.WriteAllText(Path.Combine(home.FeedStorage, name + ".xml"), "<rss/>"); }
				string[] files = Directory.GetFiles(home.FeedStorage);
				File.WriteAllText(Path.Combine(taken, Path.GetFileName(files[files.Length - 1])), "<rss/>");
				Step<FrmAllSettings>(delegate(FrmAllSettings form) { Click(form, "lnkFeeds_Click"); Menu(form, "Change Storage Location"); });
				Step<FrmDirectoryPicker>(delegate(FrmDirectoryPicker picker)
				{
					TreeView tree = Field<TreeView>(picker, "treDirectory");
					tree.SelectedNode = Find(tree.Nodes, taken);
					Click(picker, "mnuDone_Click");
				});
				Step<FrmDirectoryPicker>(delegate(FrmDirectoryPicker picker) { Click(picker, "mnuCancel_Click"); });
				Step<FrmAllSettings>(delegate(FrmAllSettings form) { Click(form, "mnuLeft_Click"); });
				Step<FrmAllSettings>(delegate(FrmAllSettings form) { Click(form, "mnuLeft_Click"); });
				Click(home.Form, "mnuSettings_Click");
				Assert.Equal(files, Directory.GetFiles(home.FeedStorage));
				Assert.Single(Directory.GetFiles(taken));
				Assert.Equal(2, boxes.Count);
			}
		}
	}
}

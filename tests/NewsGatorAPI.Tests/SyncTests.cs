/*
 * Calls Sync against the service SyncFixture starts, with one account per test, so the tests share
 * one process but not data. The helpers do four jobs: turn GetNews output into an ngFeed, pick
 * post ids by title, find an outline by its ng:id, and build the FeedMetadata that
 * UpdatePostMetadata sends and returns. The tests follow the program's use: subscribe, list and
 * fetch, then read state, locations, folders, clippings, search, top posts, mail, updates and
 * cancelled calls. Business errors are checked as SOAP faults with their reasons.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web.Services.Protocols;
using System.Xml;
using Xunit;
using ZalbeRio.NewsGatorAPI;
using ZalbeRio.NewsGatorAPI.com.newsgator.services.location;
using ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem;

namespace NewsGatorAPI.Tests
{
	/// <summary>
	/// Sync and its proxies against the stand-in sync service, as the program calls them.
	/// </summary>
	public class SyncTests : IClassFixture<SyncFixture>
	{
		const string OPML_NS = "http://newsgator.com/schema/opml";
		readonly SyncFixture f;

		public SyncTests(SyncFixture fixture)
		{
			f = fixture;
		}

		static ngFeed News(Sync sync, int feedId, string token)
		{
			ngFeed feed = new ngFeed();
			// An empty token asks for every post, while a token from an earlier fetch returns only
			// newer posts, as the incremental test shows.
			feed.Parse(sync.GetNews(feedId, true, token, false, 50, false, true), 0, true);
			return feed;
		}

		static string[] Titles(ngFeed feed)
		{
			// Titles are sorted so assertions do not depend on the order the service returns posts
			// in.
			return feed.FeedItems.Cast<ngItem>().Select(i => i.Title).OrderBy(t => t).ToArray();
		}

		static string IdOf(ngFeed feed, string title)
		{
			return feed.FeedItems.Cast<ngItem>().First(i => i.Title == title).Id;
		}

		static XmlElement Outline(XmlElement list, int id)
		{
			return list.GetElementsByTagName("outline").Cast<XmlElement>().FirstOrDefault(o => o.GetAttribute("ng:id") == id.ToString());
		}

		static FeedMetadata[] Changes(int feedId, params string[] postStates)
		{
			FeedMetadata feed = new FeedMetadata();
			feed.FeedID = feedId.ToString();
			// Each string is "postId,state", so "42,1" gives PostID 42 with State 1.
			// StateSpecified must be set, or the XML serializer leaves State out.
			feed.PostMetadata = postStates.Select(s =>
			{
				PostMetadata post = new PostMetadata();
				post.PostID = s.Split(',')[0];
				post.State = Convert.ToInt32(s.Split(',')[1]);
				post.StateSpecified = true;
				post.UserActions = "";
				return post;
			}).ToArray();
			return new FeedMetadata[] { feed };
		}

		static string[] Unread(FeedMetadata[] reply, int feedId)
		{
			return reply.Single(m => m.FeedID == feedId.ToString()).PostMetadata.Select(p => p.PostID).OrderBy(p => p).ToArray();
		}

		[Fact]
		public void WrongPasswordIsRefusedWithAResponse()
		{
			Sync sync = f.Connect("login", "Phone");
			sync.Credentials = new NetworkCredential("login", "wrong");
			WebException e = Assert.Throws<WebException>(() => sync.GetLocations());
			// The refusal must come as a WebException that still carries the 401 response.
			Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)e.Response).StatusCode);
			// an organization prefix and a domain name the same account
			sync.Credentials = new NetworkCredential("Org\\login", "pw", "DOMAIN");
			Assert.Empty(sync.GetLocations());
		}

		[Fact]
		public void SubscribeListAndFetchPosts()
		{
			Sync sync = f.Connect("reader", "Phone");
			string rss = f.Serve("/reader/a.rss", SyncFixture.Rss(SyncFixture.Item("a1", "One", 2), SyncFixture.Item("a2", "Two", 1)));
			int folder = sync.CreateFeedFolder("News", 0);
			int rssId = sync.AddSubscription(rss, folder, false);
			// Subscribing to the same URL again returns the existing id.
			Assert.Equal(rssId, sync.AddSubscription(rss, folder, false));
			string atom = f.Serve("/reader/b.atom", "<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>Beta</title><entry><id>b1</id><title>Bee</title>"
				+ "<link href=\"http://posts.example/b1\"/><updated>2007-03-08T10:00:00Z</updated><author><name>bob</name></author><summary>Buzz</summary></entry></feed>");
			XmlDocument opml = new XmlDocument();
			opml.LoadXml("<opml version=\"1.1\"><body><outline text=\"Tech\"><outline text=\"B\" type=\"rss\" xmlUrl=\"" + atom + "\"/></outline></body></opml>");
			// Merging an OPML with a nested folder creates Tech and subscribes the Atom feed
			// inside it, titled Beta from the Atom document.
			sync.MergeSubscriptions(opml.DocumentElement, false);

			XmlElement list = sync.GetSubscriptionList(false);
			Assert.NotNull(list.Attributes.GetNamedItem("token", OPML_NS));
			XmlElement a = Outline(list, rssId);
			// A feed outline sits inside its folder's outline and repeats the folder id in
			// ng:folderId, while a folder outline has none.
			Assert.Equal(folder.ToString(), a.GetAttribute("ng:folderId"));
			Assert.Equal(folder.ToString(), ((XmlElement)a.ParentNode).GetAttribute("ng:id"));
			Assert.Equal("true", a.GetAttribute("ng:unread"));
			Assert.Equal("true", a.GetAttribute("ng:updated"));
			XmlElement b = list.GetElementsByTagName("outline").Cast<XmlElement>().Single(o => o.GetAttribute("title") == "Beta");
			XmlElement tech = (XmlElement)b.ParentNode;
			Assert.Equal("Tech", tech.GetAttribute("title"));
			Assert.Equal(tech.GetAttribute("ng:id"), b.GetAttribute("ng:folderId"));
			Assert.False(tech.HasAttribute("ng:folderId"));

			ngFeed posts = News(sync, rssId, "");
			Assert.Equal(new[] { "One", "Two" }, Titles(posts));
			Assert.NotEmpty(posts.SyncToken);
			Assert.True(long.Parse(IdOf(posts, "One")) > 0);
			ngItem bee = News(sync, Convert.ToInt32(b.GetAttribute("ng:id")), "").FeedItems[0];
			Assert.Equal("Bee", bee.Title);
			Assert.Equal("bob", bee.Author);
			Assert.Equal("Buzz", bee.Description);
		}

		[Fact]
		public void BusinessErrorsAreSoapFaultsWithTheirReason()
		{
			Sync sync = f.Connect("faults", "Phone");
			string text = f.Serve("/faults/page.txt", "just text");
			// Each business error arrives as a SoapException naming its cause: a body that is no
			// feed, a URL that cannot be fetched, an unknown feed id, an unknown folder id.
			Assert.Contains("is not a feed", Assert.ThrowsAny<SoapException>(() => sync.AddSubscription(text, 0, false)).Message);
			Assert.Contains("Could not fetch", Assert.ThrowsAny<SoapException>(() => sync.AddSubscription(f.FeedBase + "/faults/none.rss", 0, false)).Message);
			Assert.Contains("Unknown feed", Assert.ThrowsAny<SoapException>(() => sync.GetNews(987654, true, "", false, 0, false, true)).Message);
			Assert.Contains("Unknown folder", Assert.ThrowsAny<SoapException>(() => sync.CreateFeedFolder("X", 987654)).Message);
		}

		[Fact]
		public void ReadStateIsSharedByTheAccountsLocations()
		{
			Sync phone = f.Connect("state", "Phone");
			string url = f.Serve("/state/a.rss", SyncFixture.Rss(SyncFixture.Item("a1", "One", 2), SyncFixture.Item("a2", "Two", 1)));
			int a = phone.AddSubscription(url, 0, false);
			int b = phone.AddSubscription(f.Serve("/state/b.rss", SyncFixture.Rss(SyncFixture.Item("b1", "Bee", 1))), 0, false);
			Sync web = f.Connect("state", "Web");
			// The Web location subscribes to the same URL, so read changes made from Phone show
			// there too.
			web.AddSubscription(url, 0, false);
			ngFeed posts = News(phone, a, "");
			string one = IdOf(posts, "One"), two = IdOf(posts, "Two"), bee = IdOf(News(phone, b, ""), "Bee");

			// unknown ids are skipped; the reply names every feed of the location with its unread posts
			FeedMetadata[] reply = phone.UpdatePostMetadata(Changes(a, one + ",1", "999999999,1").Concat(Changes(b, bee + ",1")).ToArray(), true, true);
			// Marking One and Bee read leaves Two as a's only unread post and none for b, and b's
			// outline loses its unread flag.
			Assert.Equal(new[] { two }, Unread(reply, a));
			Assert.Empty(Unread(reply, b));
			Assert.Equal("false", Outline(phone.GetSubscriptionList(false), b).GetAttribute("ng:unread"));
			// An empty change list from Web still returns unread posts, and only for feed a, since
			// Web subscribed to nothing else.
			reply = web.UpdatePostMetadata(new FeedMetadata[0], true, true);
			Assert.Equal(new[] { two }, Unread(reply, a));
			Assert.Single(reply);
			// State 0 makes One unread again, and both posts come back as unread.
			reply = web.UpdatePostMetadata(Changes(a, one + ",0"), true, true);
			Assert.Equal(new[] { one, two }.OrderBy(p => p), Unread(reply, a));
		}

		[Fact]
		public void IncrementalListAndNewsAfterAToken()
		{
			Sync sync = f.Connect("incr", "Phone");
			int a = sync.AddSubscription(f.Serve("/incr/a.rss", SyncFixture.Rss(SyncFixture.Item("a1", "One", 2))), 0, false);
			int b = sync.AddSubscription(f.Serve("/incr/b.rss", SyncFixture.Rss(SyncFixture.Item("b1", "Bee", 2))), 0, false);
			// The list token is kept in SyncToken so the incremental list call below is made
			// relative to it.
			sync.SyncToken = sync.GetSubscriptionList(false).Attributes.GetNamedItem("token", OPML_NS).Value;
			string token = sync.SyncToken, feedToken = News(sync, a, "").SyncToken;

			// Serving a new item under the same path changes feed a for the next list call.
			f.Serve("/incr/a.rss", SyncFixture.Rss(SyncFixture.Item("a1", "One", 2), SyncFixture.Item("a2", "Two", 1)));
			XmlElement list = sync.GetSubscriptionList(true);
			// The incremental call leaves SyncToken alone while the returned list carries a new
			// token.
			Assert.Equal(token, sync.SyncToken);
			Assert.NotEqual(token, list.Attributes.GetNamedItem("token", OPML_NS).Value);
			Assert.Equal("true", Outline(list, a).GetAttribute("ng:updated"));
			Assert.Equal("false", Outline(list, b).GetAttribute("ng:updated"));
			Assert.Equal("true", Outline(list, b).GetAttribute("ng:unread"));
			Assert.Equal(new[] { "Two" }, Titles(News(sync, a, feedToken)));
			// Without the incremental flag, b is reported as updated again.
			Assert.Equal("true", Outline(sync.GetSubscriptionList(false), b).GetAttribute("ng:updated"));
		}

		[Fact]
		public void RemoveFromThisLocationOrDeleteFromTheAccount()
		{
			Sync phone = f.Connect("places", "Phone"), web = f.Connect("places", "Web");
			string url = f.Serve("/places/a.rss", SyncFixture.Rss(SyncFixture.Item("a1", "One", 1)));
			int a = phone.AddSubscription(url, 0, false);
			web.AddSubscription(url, 0, false);

			// RemoveSubscriptionFromGo drops the feed from the calling location only, and a second
			// removal there faults. DeleteSubscription removes it from the account, so Web loses
			// it and its GetNews faults.
			phone.RemoveSubscriptionFromGo(a);
			Assert.Null(Outline(phone.GetSubscriptionList(false), a));
			Assert.NotNull(Outline(web.GetSubscriptionList(false), a));
			Assert.ThrowsAny<SoapException>(() => phone.RemoveSubscriptionFromGo(a));
			phone.DeleteSubscription(a);
			Assert.Null(Outline(web.GetSubscriptionList(false), a));
			Assert.Contains("not subscribed", Assert.ThrowsAny<SoapException>(() => web.GetNews(a, true, "", false, 0, false, true)).Message);
		}

		[Fact]
		public void FoldersAndLocationsKeepOneIdPerName()
		{
			Sync sync = f.Connect("places", "Tablet");
			int news = sync.CreateFeedFolder("Folders", 0);
			// A folder name already used under the same parent returns the existing id, while the
			// same name under another parent gets a new one.
			Assert.Equal(news, sync.CreateFeedFolder("Folders", 0));
			int inner = sync.CreateFeedFolder("Folders", news);
			Assert.NotEqual(news, inner);
			XmlElement outline = Outline(sync.GetSubscriptionList(false), inner);
			Assert.Equal(news.ToString(), ((XmlElement)outline.ParentNode).GetAttribute("ng:id"));

			int id = sync.CreateLocation("NGMobile-A");
			// CreateLocation likewise returns the existing id for a known name, and the location
			// this Sync connected with is listed too.
			Assert.Equal(id, sync.CreateLocation("NGMobile-A"));
			Location[] locations = sync.GetLocations();
			Assert.Equal(id, locations.Single(l => l.name == "NGMobile-A").id);
			Assert.Contains(locations, l => l.name == "Tablet");
		}

		[Fact]
		public void ClippedPostsShowAsClipped()
		{
			Sync sync = f.Connect("clip", "Phone");
			XmlElement folders = sync.GetClippingsFolders();
			Assert.Equal("0", ((XmlElement)folders.GetElementsByTagName("outline")[0]).GetAttribute("ng:id"));
			int a = sync.AddSubscription(f.Serve("/clip/a.rss", SyncFixture.Rss(SyncFixture.Item("a1", "One", 2), SyncFixture.Item("a2", "Two", 1))), 0, false);
			ClippedPost clip = new ClippedPost();
			clip.PostId = IdOf(News(sync, a, ""), "Two");
			clip.FolderId = 0;
			// Only Two is clipped, into folder 0; the next fetch reports Clipped true for it and
			// false for One.
			sync.ClipPosts(new ClippedPost[] { clip });
			ngFeed posts = News(sync, a, "");
			Assert.True(posts.FeedItems[clip.PostId].Clipped);
			Assert.False(posts.FeedItems[IdOf(posts, "One")].Clipped);
		}

		[Fact]
		public void SearchFindsFeedsAndPosts()
		{
			Sync sync = f.Connect("search", "Phone");
			string url = f.Serve("/search/a.rss", SyncFixture.Rss(SyncFixture.Item("s1", "Zebra crossing", 1), SyncFixture.Item("s2", "Lion", 1)));
			sync.AddSubscription(url, 0, false);

			XmlDocument feeds = new XmlDocument();
			// The query is the served path in upper case and still finds the feed, so feed
			// matching ignores case.
			feeds.Load(new StringReader(sync.Search("feeds", "/search/A.RSS", 50)));
			XmlElement found = (XmlElement)feeds.GetElementsByTagName("outline").Cast<XmlElement>().Single();
			Assert.Equal(url, found.GetAttribute("xmlUrl"));
			Assert.Equal("Feed", found.GetAttribute("title"));
			Assert.Equal("About things", found.GetAttribute("description"));

			XmlDocument posts = new XmlDocument();
			// Post search returns RSS that ngFeed.Parse reads, holding only the post whose title
			// contains zebra.
			posts.Load(new StringReader(sync.Search("posts", "zebra", 50)));
			ngFeed feed = new ngFeed();
			feed.Parse(posts.DocumentElement, 0, true);
			Assert.Equal(new[] { "Zebra crossing" }, Titles(feed));
		}

		[Fact]
		public void TopPostsAreRankedByReadsInTheWindow()
		{
			Sync first = f.Connect("top1", "Phone"), second = f.Connect("top2", "Phone");
			string url = f.Serve("/top/a.rss", SyncFixture.Rss(SyncFixture.Item("t1", "Once", 1), SyncFixture.Item("t2", "Twice", 2)));
			int a = first.AddSubscription(url, 0, false);
			second.AddSubscription(url, 0, false);
			ngFeed posts = News(first, a, "");
			string once = IdOf(posts, "Once"), twice = IdOf(posts, "Twice");
			// Two accounts read Twice and one reads Once, so Twice ranks first within the window.
			first.UpdatePostMetadata(Changes(a, once + ",1", twice + ",1"), true, true);
			second.UpdatePostMetadata(Changes(a, twice + ",1"), true, true);

			XmlElement top = first.GetHighlyViewedPosts(50, DateTime.Now.AddDays(-7), DateTime.Now.AddMinutes(1), true);
			string[] ranked = top.GetElementsByTagName("postId", ngFeed.NG_OPML_NS).Cast<XmlElement>().Select(e => e.InnerText).Where(id => id == once || id == twice).ToArray();
			Assert.Equal(new[] { twice, once }, ranked);
			// A window that ended a week ago holds none of these reads and returns no items.
			top = first.GetHighlyViewedPosts(50, DateTime.Now.AddDays(-14), DateTime.Now.AddDays(-7), true);
			Assert.Equal(0, top.GetElementsByTagName("item").Count);
		}

		[Fact]
		public void SendPostWritesTheOutbox()
		{
			Sync sync = f.Connect("mail", "Phone");
			int a = sync.AddSubscription(f.Serve("/mail/a.rss", SyncFixture.Rss(SyncFixture.Item("m1", "Release notes", 1))), 0, false);
			long id = Convert.ToInt64(IdOf(News(sync, a, ""), "Release notes"));
			// The recipient list ends with a separator, yet the outbox shows two addresses joined
			// by "; ". A list of only ";" faults with No recipients.
			sync.SendPost(id, "Release notes", "fyi", "a@x.example;b@y.example;", "email");
			// The service writes sent mail to outbox.txt in the data folder the fixture passed it.
			string outbox = File.ReadAllText(Path.Combine(f.Folder, "outbox.txt"));
			Assert.Contains("To: a@x.example; b@y.example\n", outbox);
			Assert.Contains("Subject: Release notes\nLink: http://posts.example/m1\n\nfyi", outbox);
			Assert.Contains("No recipients", Assert.ThrowsAny<SoapException>(() => sync.SendPost(id, "t", "c", ";", "email")).Message);
		}

		[Fact]
		public void CheckForUpdatesAgainstTheServiceVersion()
		{
			Sync sync = f.Connect("updates", "Phone");
			// The fixture started the service with latest version 2.1.0. An older version gets
			// text naming it, and an equal or newer one gets an empty string.
			Assert.Contains("2.1.0", sync.CheckForUpdates("Reader", "2.0.9", "false"));
			Assert.Equal("", sync.CheckForUpdates("Reader", "2.1.0", "false"));
			Assert.Equal("", sync.CheckForUpdates("Reader", "3.0", "false"));
		}

		[Fact]
		public void AbortCallsEndsTheCallInFlight()
		{
			Sync sync = f.Connect("abort", "Phone");
			int a = sync.AddSubscription(f.Serve("/abort/a.rss", SyncFixture.Rss(SyncFixture.Item("a1", "One", 1))), 0, false);
			// From now on the feed server answers this feed after five seconds, so the fetch below
			// is still waiting when AbortCalls runs a second later.
			f.SlowPath = "/abort/a.rss";
			Exception error = null;
			Thread worker = new Thread(() => { try { News(sync, a, ""); } catch (Exception e) { error = e; } });
			worker.Start();
			Thread.Sleep(1000);
			sync.AbortCalls();
			Assert.True(worker.Join(3000));
			// The cancelled call ends with a WebException of status RequestCanceled, and the same
			// Sync still serves a later call.
			Assert.Equal(WebExceptionStatus.RequestCanceled, Assert.IsType<WebException>(error).Status);
			Assert.Single(sync.GetLocations());
		}
	}
}

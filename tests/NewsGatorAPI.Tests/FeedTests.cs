/*
 * Drives ngFeed.Parse with RSS built from string pieces, then checks the parsed posts, a round
 * trip through Store and a re-parse, and the rules for parsing a feed again. Rss wraps items in a
 * channel carrying a sync token and the namespaces Parse reads. Item makes a minimal post with an
 * id, a date some days after a fixed start, a read flag and a title. Load reads back the file
 * Store wrote, which is named after the feed's Id.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Xunit;
using ZalbeRio.NewsGatorAPI;

namespace NewsGatorAPI.Tests
{
	/// <summary>
	/// ngFeed: parsing the service's RSS, storing it to the cache file, and the merge rules.
	/// </summary>
	public class FeedTests
	{
		static XmlElement Rss(string items)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<rss version=\"2.0\" xmlns:ng=\"" + ngFeed.NG_OPML_NS + "\" xmlns:media=\"http://search.yahoo.com/mrss/\">"
				+ "<channel><title>Feed</title><ng:token>T42</ng:token>" + items + "</channel></rss>");
			return doc.DocumentElement;
		}

		static string Item(string id, int day, bool read, string title)
		{
			// A higher day gives a newer pubDate, written in the RFC 1123 "r" format.
			return "<item><title>" + title + "</title><description>d" + id + "</description><pubDate>" + new DateTime(2007, 3, 1).AddDays(day).ToString("r")
				+ "</pubDate><ng:postId>" + id + "</ng:postId><ng:read>" + (read ? "true" : "false") + "</ng:read></item>";
		}

		[Fact]
		public void ParseStoreAndParseBack()
		{
			// Post 1 is older and read. Post 2 carries a title with a line break, padded CDATA, a
			// long rating, an enclosure and media:content, so every field AssertParsed checks must
			// survive parsing and storing.
			string items = Item("1", 1, true, "Old")
				+ "<item><title>Release\r\nnotes</title><link>http://blogs.example/go/2</link>"
				+ "<description><![CDATA[ <p>Body</p> ]]></description><pubDate>Tue, 06 Mar 2007 10:00:00 GMT</pubDate>"
				+ "<author>alice</author><ng:postId>2</ng:postId><ng:read>false</ng:read><ng:clipped>true</ng:clipped>"
				+ "<ng:avgRating>3.14159</ng:avgRating>"
				+ "<enclosure url=\"http://media.example/ep.mp3\" length=\"123456\" type=\"audio/mpeg\"/>"
				+ "<media:content url=\"http://media.example/v.mp4\" fileSize=\"99\" type=\"video/mp4\" width=\"320\" language=\"en\">"
				+ "<media:thumbnail url=\"http://media.example/t.jpg\"/></media:content></item>";
			ngFeed feed = new ngFeed();
			feed.Id = 7;
			feed.Parse(Rss(items), 0, true);
			Assert.Equal("T42", feed.SyncToken);
			Assert.True(feed.HasMedia);
			AssertParsed(feed);

			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				// The media state is set before storing, so the round trip shows it is written and
				// read back.
				feed.FeedItems[0].Media.State = ngMediaFetch.MediaState.STOPPED;
				feed.Store(folder, true);
				ngFeed loaded = Load(folder);
				AssertParsed(loaded);
				Assert.Equal("T42", loaded.SyncToken);
				Assert.Equal(ngMediaFetch.MediaState.STOPPED, loaded.FeedItems[0].Media.State);
				// without saveUnreadItems only the unread posts are written
				feed.Store(folder, false);
				Assert.Equal("2", Load(folder).FeedItems[0].Id);
				Assert.Single(Load(folder).FeedItems);
				// a failed write is reported and leaves the stored file as it was
				feed.FeedItems[1].Description = null;
				Assert.Throws<NullReferenceException>(() => feed.Store(folder, true));
				Assert.Single(Load(folder).FeedItems);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		static ngFeed Load(string folder)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(folder, "7.xml"));
			ngFeed feed = new ngFeed();
			feed.Parse(doc.DocumentElement, 0, true);
			return feed;
		}

		static void AssertParsed(ngFeed feed)
		{
			// The newer post 2 comes first. Its title's line break becomes a space, its CDATA
			// padding is trimmed and the rating 3.14159 comes back as 3.14; read post 1 has no
			// Media.
			Assert.Equal(2, feed.FeedItems.Count);
			ngItem item = feed.FeedItems[0];
			Assert.Equal("2", item.Id);
			Assert.Equal("Release notes", item.Title);
			Assert.Equal("<p>Body</p>", item.Description);
			Assert.Equal("alice", item.Author);
			Assert.Equal(3.14m, Convert.ToDecimal(item.NGRating));
			Assert.False(item.Read);
			Assert.True(item.Clipped);
			Assert.Equal("http://media.example/ep.mp3", item.Media.Url);
			Assert.Equal(123456, item.Media.Length);
			Assert.Equal("audio/mpeg", item.Media.Type);
			ngYahooMedia ym = (ngYahooMedia)item.Media.YahooMedia[0];
			Assert.Equal("http://media.example/v.mp4", ym.ContentUrl);
			Assert.Equal(99, ym.ContentFilesize);
			Assert.Equal(320, ym.ContentWidth);
			Assert.Equal("en", ym.ContentLang);
			Assert.Equal("http://media.example/t.jpg", ym.ThumbnailUrl);
			Assert.True(feed.FeedItems["1"].Read);
			Assert.Null(feed.FeedItems["1"].Media);
		}

		[Fact]
		public void KnownIdOnlyUpdatesReadAndItemWithoutIdIsSkipped()
		{
			ngFeed feed = new ngFeed();
			feed.Parse(Rss(Item("1", 1, false, "First")), 0, true);
			Assert.Equal(0, feed.OverMaxPostCount);
			// The same id returns with a new title and date, next to an item with no postId. The
			// known post keeps its title and takes only the read flag, and the id-less item is not
			// added.
			feed.Parse(Rss(Item("1", 2, true, "Changed") + "<item><title>No id</title></item>"), 0, true);
			Assert.Single(feed.FeedItems);
			Assert.Equal("First", feed.FeedItems["1"].Title);
			Assert.True(feed.FeedItems["1"].Read);
			// the service cannot mark a post unread again
			feed.Parse(Rss(Item("1", 3, false, "First")), 0, true);
			Assert.True(feed.FeedItems["1"].Read);
		}

		[Fact]
		public void ThrottleKeepsFiftyAndSwapsOldestUnreadForNewer()
		{
			StringBuilder items = new StringBuilder();
			for (int i = 0; i < 60; i++)
				items.Append(Item(i.ToString(), i, false, "t"));
			ngFeed feed = new ngFeed();
			feed.ThrottlePostList = true;
			feed.Parse(Rss(items.ToString()), 0, true);
			// With throttling on, 60 unread posts are cut to 50, post 50 is among those left out,
			// and OverMaxPostCount counts the 10 dropped.
			Assert.Equal(50, feed.FeedItems.Count);
			Assert.False(feed.FeedItems.Contains("50"));
			Assert.Equal(10, feed.OverMaxPostCount);

			// With a count argument of 50, the newer post 60 replaces the oldest unread post, 0,
			// and the total stays at 50.
			feed.Parse(Rss(Item("60", 60, false, "t")), 50, true);
			Assert.Equal(50, feed.FeedItems.Count);
			Assert.True(feed.FeedItems.Contains("60"));
			Assert.False(feed.FeedItems.Contains("0"));

			// below 50 items a new post is only inserted, even once the caller's count reaches 50
			feed = new ngFeed();
			feed.ThrottlePostList = true;
			feed.Parse(Rss(Item("1", 1, false, "t") + Item("2", 2, false, "t")), 0, true);
			feed.Parse(Rss(Item("3", 3, false, "t")), 49, true);
			Assert.Equal(3, feed.FeedItems.Count);
			Assert.Equal(0, feed.OverMaxPostCount);
		}

		[Fact]
		public void UnreadableItemIsReported()
		{
			ngFeed feed = new ngFeed();
			// Replace turns the ng:read value into "no", which Parse reports as a FormatException
			// instead of skipping the item.
			Assert.Throws<FormatException>(() => feed.Parse(Rss(Item("1", 1, false, "t").Replace("false", "no")), 0, true));
		}

		[Fact]
		public void MissingTitleIsMadeFromDescription()
		{
			ngFeed feed = new ngFeed();
			feed.Parse(Rss("<item><description><![CDATA[<p>The quick&nbsp;brown fox<br>jumps over the lazy dog</p>]]></description><ng:postId>1</ng:postId></item>"
				+ "<item><description><![CDATA[<b>Short</b> ]]></description><ng:postId>2</ng:postId></item>"), 0, true);
			// In the long description, tags and the non-breaking space become single spaces, and
			// the text is cut after "jumps" with "...". The short one is only stripped of tags and
			// trimmed.
			Assert.Equal("The quick brown fox jumps...", feed.FeedItems["1"].Title);
			Assert.Equal("Short", feed.FeedItems["2"].Title);
		}
	}
}

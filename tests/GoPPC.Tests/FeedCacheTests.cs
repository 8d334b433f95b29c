/*
 * Exercises the feed file for feed 42 and the in-memory feed cache. StoreManager writes the feed
 * that MakeFeed builds, RestorePostsFromCache reads it back, and the form's download callbacks
 * rewrite it in between. MakeFeed's two posts differ on every checked field: p1 is unread, not
 * clipped and STOPPED, while p2 is read, clipped and COMPLETE. A field that is lost or swapped
 * between posts therefore fails an assertion. The file tests work in a Home's FeedStorage folder.
 */
namespace GoPPC.Tests
{
	/// <summary>
	/// The feed files that StoreManager writes and FrmHome's media callbacks rewrite, as the feed
	/// list reads them back.
	/// </summary>
	public class FeedCacheTests
	{
		private static ngFeed MakeFeed()
		{
			ngFeed feed = new ngFeed();
			feed.Id = 42;
			feed.Title = "Podcast";
			feed.FeedItems.Add(MakeItem("p1", false, false, ngMediaFetch.MediaState.STOPPED));
			feed.FeedItems.Add(MakeItem("p2", true, true, ngMediaFetch.MediaState.COMPLETE));
			return feed;
		}

		private static ngFeedItem MakeItem(string id, bool read, bool clipped, ngMediaFetch.MediaState state)
		{
			ngFeedItem item = new ngFeedItem();
			item.Id = id;
			item.Title = "Episode " + id;
			item.Description = "Notes " + id;
			item.Read = read;
			item.Clipped = clipped;
			// The enclosure URL is built from the id, with length 1000 and type audio/mpeg; the
			// restore assertions for p1 expect exactly these values.
			item.Media = new ngMedia("http://127.0.0.1/" + id + ".mp3", 1000, "audio/mpeg", state);
			return item;
		}

		[Fact]
		public void StoreThenRestoreKeepsPostsAndMediaStatesAndDropsReadPostsWhenAsked()
		{
			using (Home home = new Home())
			{
				string file = Path.Combine(home.FeedStorage, "42.xml");
				ngFeed feed = MakeFeed();
				ngYahooMedia stream = new ngYahooMedia();
				stream.StreamingUrl = "http://127.0.0.1/p1.mp4";
				stream.ThumbnailUrl = "http://127.0.0.1/p1.jpg";
				// A Yahoo media stream on p1 checks that the nested streaming and thumbnail URLs
				// also survive the round trip.
				feed.FeedItems["p1"].Media.YahooMedia.Add(stream);
				// With true as the second argument the read post p2 is written too. The later
				// store passes false, and then only the unread p1 comes back.
				new StoreManager(feed, file).Store(false, true);

				ngFeed back = StoreManager.RestorePostsFromCache(file);
				Assert.Equal(42, back.Id);
				Assert.Equal("Podcast", back.Title);
				Assert.Equal(2, back.FeedItems.Count);
				ngItem p1 = back.FeedItems["p1"];
				ngItem p2 = back.FeedItems["p2"];
				Assert.Equal("Episode p1", p1.Title);
				Assert.Equal("Notes p1", p1.Description);
				Assert.False(p1.Read);
				Assert.True(p2.Read);
				Assert.True(p2.Clipped);
				Assert.Equal(ngMediaFetch.MediaState.STOPPED, p1.Media.State);
				Assert.Equal(ngMediaFetch.MediaState.COMPLETE, p2.Media.State);
				Assert.Equal("http://127.0.0.1/p1.mp3", p1.Media.Url);
				Assert.Equal(1000, p1.Media.Length);
				Assert.Equal("http://127.0.0.1/p1.mp4", ((ngYahooMedia)p1.Media.YahooMedia[0]).StreamingUrl);
				Assert.Equal("http://127.0.0.1/p1.jpg", ((ngYahooMedia)p1.Media.YahooMedia[0]).ThumbnailUrl);

				// A fresh feed overwrites the same file, so the single post left shows that p2 was
				// dropped for being read.
				new StoreManager(MakeFeed(), file).Store(false, false);
				back = StoreManager.RestorePostsFromCache(file);
				Assert.Equal("p1", ((ngItem)Assert.Single(back.FeedItems)).Id);
			}
		}

		/// <summary>
		/// A download's start, stop and completion reach the feed file in the states that the
		/// post list's media menu acts on: stop leaves a download it resumes (STOPPED), and
		/// completion one it plays (COMPLETE), read, queued for the server and no longer
		/// registered.
		/// </summary>
		[Fact]
		public void MediaCallbacksStoreTheStatesTheListActsOn()
		{
			using (Home home = new Home())
			{
				ngFeed feed = MakeFeed();
				// p1 starts as NOT_STARTED rather than MakeFeed's STOPPED, so both the IN_PROCESS
				// after DownloadStart and the STOPPED after DownloadStop are changes the file must
				// record.
				feed.FeedItems["p1"].Media.State = ngMediaFetch.MediaState.NOT_STARTED;
				new StoreManager(feed, Path.Combine(home.FeedStorage, "42.xml")).Store(false, true);
				ngMediaFetch fetch = new ngMediaFetch(42, "p1", home.FeedStorage, "p1.mp3", "http://127.0.0.1/p1.mp3", 1000);
				// Registering the fetch under p1 lets the test check that DownloadComplete
				// unregisters it: GetMedia then returns null.
				home.Form.MyGlobals.AddMedia("p1", fetch);
				MediaArgs args = new MediaArgs("p1", 42, 1000, "1000", 0, "0 bps", "http://127.0.0.1/p1.mp3");

				home.Form.DownloadStart(args);
				Assert.Equal(ngMediaFetch.MediaState.IN_PROCESS, Restore(home).Media.State);

				home.Form.DownloadStop(args);
				Assert.Equal(ngMediaFetch.MediaState.STOPPED, Restore(home).Media.State);

				home.Form.DownloadComplete(args);
				ngItem p1 = Restore(home);
				Assert.Equal(ngMediaFetch.MediaState.COMPLETE, p1.Media.State);
				Assert.True(p1.Read);
				// Completion queues exactly one change for the server: feed 42, post p1, read
				// (R1), with all three action counts zero.
				Assert.Equal(new object[] { "42:p1,R1,0;0;0" }, home.Form.MyGlobals.updatedPostsCollection.ToArray());
				Assert.Null(home.Form.MyGlobals.GetMedia("p1"));
			}
		}

		/// <summary>  The in-memory feed cache takes feeds again after it was cleared. </summary>
		[Fact]
		public void ClearedFeedCacheCachesTheNextFeed()
		{
			Globals globals = new Globals(10);
			globals.AddFeedToCache(new ngFeed(), false);
			globals.AddFeedToCache(new ngFeed(), false);
			// The two placeholder feeds put entries in the cache before the clear. Afterwards feed
			// 42 must still be accepted and handed back as the same object.
			globals.ClearFeedCache();
			ngFeed feed = MakeFeed(), cached = null;
			globals.AddFeedToCache(feed, false);
			globals.GetFeedFromCache(42, ref cached);
			Assert.Same(feed, cached);
		}

		private static ngItem Restore(Home home)
		{
			return StoreManager.RestorePostsFromCache(home.FeedStorage, 42).FeedItems["p1"];
		}
	}
}

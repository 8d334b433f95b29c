/*
 * Checks three post lists: ngItemCollection's id lookup as items are added, inserted, removed and
 * replaced; ngRiver's merge of several feeds' posts by date; and ngReadPosts' grouping of read
 * changes by feed. Post makes an item with an id and a time some hours after a fixed start. Feed
 * wraps items in an ngFeed whose title has surrounding spaces.
 */
using System;
using System.Linq;
using Xunit;
using ZalbeRio.NewsGatorAPI;

namespace NewsGatorAPI.Tests
{
	/// <summary>
	/// The lists of posts: ngItemCollection's id map, the river of news and the pending read states.
	/// </summary>
	public class PostListTests
	{
		static ngFeedItem Post(string id, int hour)
		{
			ngFeedItem item = new ngFeedItem();
			item.Id = id;
			item.PubDate = new DateTime(2007, 3, 1).AddHours(hour);
			return item;
		}

		static ngFeed Feed(int id, params ngFeedItem[] items)
		{
			ngFeed feed = new ngFeed();
			feed.Id = id;
			feed.Title = " Feed" + id + " ";
			foreach (ngFeedItem item in items)
				feed.FeedItems.Add(item);
			return feed;
		}

		static string[] Ids(ngItemCollection items)
		{
			return items.Cast<ngItem>().Select(i => i.Id).ToArray();
		}

		[Fact]
		public void ItemCollectionKeepsIdMapThroughInsertAndRemove()
		{
			ngItemCollection items = new ngItemCollection();
			foreach (string id in new[] { "a", "b", "c" })
				items.Add(Post(id, 0));
			items.Insert(1, Post("x", 0));
			items.Insert(0, Post("b", 0));		// known id: ignored
			items.Remove(items["a"]);
			items[0] = Post("y", 0);

			// Trace: a, b, c; inserting x at 1 gives a, x, b, c; the duplicate b is ignored;
			// removing a leaves x, b, c; setting index 0 swaps x for y.
			Assert.Equal(new[] { "y", "b", "c" }, Ids(items));
			for (int i = 0; i < items.Count; i++)
				Assert.Same(items[i], items[items[i].Id]);
			Assert.False(items.Contains("a"));
			Assert.False(items.Contains("x"));
			// Adding the known id c returns its present index 2 and leaves the count at 3.
			Assert.Equal(2, items.Add(Post("c", 0)));
			Assert.Equal(3, items.Count);
		}

		[Fact]
		public void RiverAddFeedKeepsDateOrder()
		{
			ngFeed one = Feed(1, Post("a3", 3), Post("a1", 1));
			ngFeed two = Feed(2, Post("b2", 2), Post("b3", 3), Post("a1", 5));

			ngRiver river = new ngRiver();
			river.AddFeed(one, true);
			river.AddFeed(two, true);
			// newest first, a tie lands ahead, a known id is dropped
			Assert.Equal(new[] { "b3", "a3", "b2", "a1" }, Ids(river.RiverOfNews));
			ngRiverItem first = (ngRiverItem)river.RiverOfNews[0];
			// FeedTitle is the feed's title with its surrounding spaces trimmed.
			Assert.Equal("Feed2", first.FeedTitle);
			Assert.Equal(2, first.FeedId);

			river = new ngRiver();
			river.AddFeed(one, false);
			river.AddFeed(two, false);
			// oldest first, a tie lands after
			Assert.Equal(new[] { "a1", "b2", "a3", "b3" }, Ids(river.RiverOfNews));
		}

		[Fact]
		public void SortRiverOrdersByHourThenHigherFeedId()
		{
			ngFeedItem late = Post("late", 13);
			ngFeedItem p = Post("p", 10);
			p.PubDate = p.PubDate.AddMinutes(20);
			ngRiver river = new ngRiver();
			river.AddFeed(Feed(1, p, late), true);
			river.AddFeed(Feed(2, Post("r", 10)), true);

			// SortRiver compares by hour only, so p at 10:20 and r at 10:00 tie and r from the
			// higher feed id goes first. RiverOfNews keeps the full-time order the adds built.
			Assert.Equal(new[] { "late", "r", "p" }, river.SortRiver().Cast<ngItem>().Select(i => i.Id));
			Assert.Equal(new[] { "late", "p", "r" }, Ids(river.RiverOfNews));
		}

		[Fact]
		public void ReadPostsKeepLastChangeOncePerPost()
		{
			ngReadPosts readPosts = new ngReadPosts();
			readPosts.AddToFeedPosts(1, "a", true, "read");
			readPosts.AddToFeedPosts(2, "b", true, "read");
			readPosts.AddToFeedPosts(1, "c", true, "read");
			readPosts.AddToFeedPosts(1, "a", false, "unread");

			// Feeds keep first-seen order. Re-adding post a for feed 1 moves it behind c and keeps
			// only its last state, 0, and its last action.
			Assert.Equal(new[] { 1, 2 }, readPosts.feedAndPosts.Cast<ngFeedMetadata>().Select(f => f.FeedId));
			ngPostMetadata[] posts = ((ngFeedMetadata)readPosts.feedAndPosts[0]).Posts.Cast<ngPostMetadata>().ToArray();
			Assert.Equal(new[] { "c", "a" }, posts.Select(x => x.PostId));
			Assert.Equal(0, posts[1].State);
			Assert.Equal("unread", posts[1].UserActions);
		}
	}
}

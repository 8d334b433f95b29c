/*
 * Builds a small tree in the Home's tree view and checks FrmHome's GetNextFeed and GetPreviousFeed
 * against it, in display order. Next wraps both calls and returns the found feed id, or -1. By
 * these tests, FETCHED and MEDIA_FETCHED feeds count as neighbours, FETCHING and FETCH_FAILED
 * feeds are skipped, and the walk stops at either end instead of wrapping around.
 */
namespace GoPPC.Tests
{
	/// <summary>
	/// Next and previous feed from the post list: FrmHome walks its tree in display order, across
	/// folders, to the neighbouring feed that has posts in the cache.
	/// </summary>
	public class FeedNavigationTests
	{
		private static ngTreeNode Node(int id, bool feed, ngTreeNode.FetchedState state)
		{
			ngTreeNode node = new ngTreeNode();
			node.Id = id;
			node.Feed = feed;
			node.Title = "Node " + id;
			node.Text = node.Title;
			node.Fetched = state;
			return node;
		}

		/// <summary>
		/// My Feeds { A { 1 fetched, 2 queued }, B { 3 fetched with media }, 4 fetched, 5 failed }
		/// </summary>
		private static void BuildTree(Home home)
		{
			ngTreeNode root = Node(0, false, ngTreeNode.FetchedState.NOT_FETCHED);
			ngTreeNode a = Node(100, false, ngTreeNode.FetchedState.NOT_FETCHED);
			ngTreeNode b = Node(200, false, ngTreeNode.FetchedState.NOT_FETCHED);
			a.Nodes.Add(Node(1, true, ngTreeNode.FetchedState.FETCHED));
			a.Nodes.Add(Node(2, true, ngTreeNode.FetchedState.FETCHING));
			b.Nodes.Add(Node(3, true, ngTreeNode.FetchedState.MEDIA_FETCHED));
			root.Nodes.Add(a);
			root.Nodes.Add(b);
			root.Nodes.Add(Node(4, true, ngTreeNode.FetchedState.FETCHED));
			root.Nodes.Add(Node(5, true, ngTreeNode.FetchedState.FETCH_FAILED));
			home.Tree.Nodes.Add(root);
		}

		private static int Next(Home home, int feedId, bool previous)
		{
			ngTreeNode node = null;
			int id = -1, count = -1;
			string file = string.Empty, title = string.Empty;
			bool found = previous
				? home.Form.GetPreviousFeed(feedId, ref node, ref id, ref file, ref title, ref count)
				: home.Form.GetNextFeed(feedId, ref node, ref id, ref file, ref title, ref count);
			if (found)
			{
				Assert.Equal("Node " + id, title);
				// A found feed reports the title of its node and a file path ending in a
				// backslash, then the feed id and ".xml".
				Assert.EndsWith("\\" + id + ".xml", file);
			}
			return found ? id : -1;
		}

		[Fact]
		public void NextFeedSkipsUnfetchedFeedsAndCrossesFolders()
		{
			using (Home home = new Home())
			{
				BuildTree(home);
				// From 1 the walk skips 2, which is FETCHING, and leaves folder A for 3 in folder
				// B.
				Assert.Equal(3, Next(home, 1, false));
				Assert.Equal(4, Next(home, 3, false));
				// After 4 only 5 remains, and its fetch failed, so there is no next feed.
				Assert.Equal(-1, Next(home, 4, false));
			}
		}

		[Fact]
		public void PreviousFeedSkipsUnfetchedFeedsAndCrossesFolders()
		{
			using (Home home = new Home())
			{
				BuildTree(home);
				Assert.Equal(3, Next(home, 4, true));
				Assert.Equal(1, Next(home, 3, true));
				// Feed 1 is the first feed in the tree, so nothing comes before it.
				Assert.Equal(-1, Next(home, 1, true));
			}
		}
	}
}

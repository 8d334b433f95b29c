namespace ZalbeRio.GoPPC.Utils
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Net;
	using System.Reflection;
	using System.Runtime.Serialization;
	using System.Text.RegularExpressions;
	using System.Web.Services.Protocols;
	using ZalbeRio.NewsGatorAPI;
	using ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem;

	/// <summary>  Container class for application globals. </summary>
	public class Globals
	{
		/// <summary>  Set default screen orientation here. </summary>
		[Flags]
		public enum ScreenOrientation
		{
			Portrait = 0,
			Landscape = 1
		}

		/// <summary>  What the feed tree shows when it has no feeds. </summary>
		public enum MessageState
		{
			NoContent,
			NoChange,
			Reset
		}

		/// <summary>  The SyncFrequency setting's codes, as FrmAllSettings stores them. </summary>
		public enum SyncInterval
		{
			None = 0,
			EveryFifteenMinutes = 1,
			EveryHour = 2,
			OnceADay = 3
		}

		/// <summary>
		/// Keep track of the collection of ngFeeds that have been cached locally.
		/// We'll only allow this.numberOfFeedsToCache at a time
		/// </summary>
		private ArrayList feedsCached = null;

		public ngFeed[] feedsRestored=new ngFeed[4];

		public int insertIndex=0;

		private int feedsCachedInsertIndex = 0;

		private int numberOfFeedsToCache=0;

		public ArrayList readPosts = new ArrayList();

		public ArrayList unreadPosts = new ArrayList();

		/// <summary>  ClippedPost entries waiting for the next ClipPosts call. </summary>
		public ArrayList clippedPosts = new ArrayList();

		/// <summary>
		/// Pending read-state changes, one "feedId:postId,state,userActions" string per post, as
		/// FrmHome.UpdateReadState parses them.
		/// </summary>
		public ArrayList updatedPostsCollection = new ArrayList();

		/// <summary>  Where LogException last wrote in the ring-buffer log file. </summary>
		public long Offset = 0;

		/// <summary>  Media downloads in progress or done this session, by post id. </summary>
		private Hashtable media = Hashtable.Synchronized(new Hashtable());

		public Globals(int numberOfFeedsToCache)
		{
			feedsCached = new ArrayList(numberOfFeedsToCache);
			this.numberOfFeedsToCache=numberOfFeedsToCache;
		}

		public void AddFeedToCache(ngFeed feed, bool wrap)
		{
			try
			{
				if (this.feedsCachedInsertIndex >= this.numberOfFeedsToCache)
				{
					if (wrap)
					{//We'll loop back
						this.feedsCachedInsertIndex=0;
					}
					else
					{//We'll quit
						return;
					}
				}
				//Only cache it if it's not already there
				if (!this.feedsCached.Contains(feed))
				{
					//We'll overwrite the item with this insert
					if (this.feedsCachedInsertIndex < this.feedsCached.Count)
					{
						this.feedsCached[this.feedsCachedInsertIndex] = feed;
					}
					else
					{
						this.feedsCached.Insert(this.feedsCachedInsertIndex, feed);
					}
					this.feedsCachedInsertIndex++;
				}
			}
			catch
			{}
		}

		public void AddToReadUnreadPosts(bool read, string id)
		{
			if (read)
			{
				//New id we've read
				if (!this.readPosts.Contains(id))
				{
					this.readPosts.Add(id);
				}
				//if we read it, it should be removed from unread (if it's in there)
				if (this.unreadPosts.Contains(id))
				{
					this.unreadPosts.Remove(id);
				}
			}
			else
			{ //We need to remove it from read, and put it back in unread
				//New id marked as unread
				if (!this.unreadPosts.Contains(id))
				{
					this.unreadPosts.Add(id);
				}
				//if it's unread, it should be removed from read (if it's in there)
				if (this.readPosts.Contains(id))
				{
					this.readPosts.Remove(id);
				}
			}
		}

		public void AddToClippedPosts(ClippedPost post)
		{//New post we've clipped
			foreach (ClippedPost clipped in this.clippedPosts)
			{
				if (clipped.PostId == post.PostId)
				{
					return;
				}
			}
			this.clippedPosts.Add(post);
		}

		/// <summary>
		/// Queues the item's current state for the server, replacing any entry already queued for
		/// the same post. The state is "R1" for read and "R0" for unread. The user actions are the
		/// item's counts "clickThrus;enclosureViews;emailed", with emailed 1 or 0; none of the
		/// parts may hold ':' or ','.
		/// </summary>
		public void AddToUpdatedPosts(string feedId, ngItem item)
		{
			string key = feedId + ":" + item.Id + ",";
			for (int i = this.updatedPostsCollection.Count - 1; i >= 0; i--)
			{
				if (((string)this.updatedPostsCollection[i]).StartsWith(key))
				{
					this.updatedPostsCollection.RemoveAt(i);
				}
			}
			this.updatedPostsCollection.Add(key + (item.Read ? "R1" : "R0") + "," + item.ClickThruCount + ";" + item.EnclosureViewCount + ";" + (item.Emailed ? "1" : "0"));
		}

		/// <summary>  Puts back an entry that was saved to posts0.dat. </summary>
		public void InsertUpdatedPosts(string postData)
		{
			this.updatedPostsCollection.Add(postData);
		}

		public void AddMedia(string postId, ngMediaFetch mediaFetch)
		{
			this.media[postId] = mediaFetch;
		}

		/// <summary>  Returns null when no download was started for the post. </summary>
		public ngMediaFetch GetMedia(string postId)
		{
			return (ngMediaFetch)this.media[postId];
		}

		public void RemoveMedia(string postId)
		{
			this.media.Remove(postId);
		}

		/// <summary>
		/// Stops every download; each stopped one reports through its stop handler before Stop
		/// returns.
		/// </summary>
		public void StopAllMedia()
		{
			foreach (ngMediaFetch mediaFetch in new ArrayList(this.media.Values))
			{
				mediaFetch.Stop();
			}
			this.media.Clear();
		}

		public void ClearFeedCache()
		{
			this.feedsCached.Clear();
			this.feedsCachedInsertIndex = 0;
		}

		public void GetFeedFromCache(int feedId, ref ngFeed feed)
		{
			try
			{
				foreach (object cachedFeed in this.feedsCached)
				{
					ngFeed tmpFeed = (ngFeed)cachedFeed;
					if (tmpFeed.Id == feedId)
					{
						feed=tmpFeed;
						break;
					}
				}
			}
			catch
			{}
		}

		/// <summary>
		/// Appends "where what: message" to errors.log in the program folder, a ring buffer of 64
		/// KB.
		/// </summary>
		public static void LogException(string where, string what, string exMessage, ref long offset)
		{
			string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
			ErrorLogging.Log(path, "errors.log", 65536, where + " " + what + ": " + exMessage, ref offset);
		}

		/// <summary>
		/// Timer callback on a thread-pool thread. Abort cancels the pending web request, so the
		/// blocked call throws and is handled by that call's own catch.
		/// </summary>
		public static void WebServiceTimeoutHandler(object state)
		{
			WebClientProtocol service = state as WebClientProtocol;
			if (service != null)
			{
				service.Abort();
			}
		}

		public static void DecodeHTML(ref string text)
		{
			text = WebUtility.HtmlDecode(text);
		}

		/// <summary>  Drops the a tags and keeps the text they enclose. </summary>
		public static void RemoveAnchors(ref string text)
		{
			text = Regex.Replace(text, @"</?a\b[^>]*>", string.Empty, RegexOptions.IgnoreCase);
		}

		public static void RemoveImages(ref string text)
		{
			text = Regex.Replace(text, @"<img\b[^>]*>", string.Empty, RegexOptions.IgnoreCase);
		}

		public static int GetUnreadPostCount(ngFeed feed)
		{
			int postCount = 0;
			foreach (ngItem item in feed.FeedItems)
			{
				if (item.Read == false)
				{
					postCount++;
				}
			}
			return postCount;
		}

		/// <summary>
		/// Walks the tree under root in display order. Once the feed feedNodeId has been passed
		/// (found), next becomes the first feed after it that can be opened, that is a fetched
		/// one; it stays null when there is none.
		/// </summary>
		public static void GetNextFeed(ref int feedNodeId, ref bool found, ref ngTreeNode root, ref ngTreeNode next)
		{
			foreach (ngTreeNode node in root.Nodes)
			{
				if (next != null)
				{
					return;
				}
				if (node.Feed == false)
				{
					ngTreeNode folder = node;
					GetNextFeed(ref feedNodeId, ref found, ref folder, ref next);
				}
				else if (found && IsFetched(node))
				{
					next = node;
				}
				else if (node.Id == feedNodeId)
				{
					found = true;
				}
			}
		}

		/// <summary>
		/// Walks the tree under root in display order, keeping in current the last fetched feed
		/// seen. On reaching the feed feedNodeId, previous takes that feed (null when there is
		/// none), and current becomes the feed itself, which ends the walk.
		/// </summary>
		public static void GetPreviousFeed(ref int feedNodeId, ref ngTreeNode root, ref ngTreeNode current, ref ngTreeNode previous)
		{
			foreach (ngTreeNode node in root.Nodes)
			{
				if (current != null && current.Id == feedNodeId)
				{
					return;
				}
				if (node.Feed == false)
				{
					ngTreeNode folder = node;
					GetPreviousFeed(ref feedNodeId, ref folder, ref current, ref previous);
				}
				else if (node.Id == feedNodeId)
				{
					previous = current;
					current = node;
				}
				else if (IsFetched(node))
				{
					current = node;
				}
			}
		}

		/// <summary>  Only these feeds have posts in the cache; FrmHome opens no other. </summary>
		private static bool IsFetched(ngTreeNode node)
		{
			return node.Fetched == ngTreeNode.FetchedState.FETCHED || node.Fetched == ngTreeNode.FetchedState.MEDIA_FETCHED;
		}

		/// <summary>
		/// Hands on to ngMediaFetch.GetStorageInfo, whose outputs come in the other order. That
		/// method reads no field, so no constructor (which makes a tmp folder) is run. Both outputs
		/// are 1 when the query fails.
		/// </summary>
		public static void GetStorageInfo(string path, out ulong free, out ulong total)
		{
			ngMediaFetch fetch = (ngMediaFetch)FormatterServices.GetUninitializedObject(typeof(ngMediaFetch));
			fetch.GetStorageInfo(path, out total, out free);
		}
	}
}

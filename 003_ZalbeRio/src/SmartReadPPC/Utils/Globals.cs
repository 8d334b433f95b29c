namespace ZalbeRio.SmartReadPPC.Utils
{
	using System;
	using System.Collections;
	using ZalbeRio.NewsGatorAPI;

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

		public ArrayList clippedPosts = new ArrayList();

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

		public void AddToClippedPosts(string id)
		{//New id we've clipped
			if (!this.clippedPosts.Contains(id))
			{
				this.clippedPosts.Add(id);
			}
		}

		public void ClearFeedCache()
		{
			this.feedsCached.Clear();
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
	}
}

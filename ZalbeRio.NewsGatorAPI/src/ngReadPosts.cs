using System.Collections;
using System.Web;
using System.Windows.Forms;


namespace ZalbeRio.NewsGatorAPI
{
	/// <summary>
	/// A class for maintaining a list of posts that have had their "state" changed locally
	/// </summary>
	public class ngReadPosts
	{
		/// <summary>
		/// Holds ngFeedMetadata entries, at most one per feed id, in the order they were first
		/// added.
		/// </summary>
		public ArrayList feedAndPosts = new ArrayList();

		/// <summary>
		/// Finds or creates the entry for the feed. A feed seen for the first time is appended at
		/// the end.
		/// </summary>
		public void AddToFeedPosts(int feedId, string postId, bool read, string userAction)
		{
			bool feedIdFound = false;
			foreach (ngFeedMetadata feedMeta in this.feedAndPosts)
			{
				if (feedMeta.FeedId == feedId)
				{
					feedIdFound = true;
					feedMeta.AddToPosts(postId, read, userAction);
					break;
				}
			}

			// if we don't have one for this feed, add a new feedMetadata
			if (feedIdFound == false)
			{
				ngFeedMetadata feedMeta = new ngFeedMetadata(feedId);
				feedMeta.AddToPosts(postId, read, userAction);

				feedAndPosts.Add(feedMeta);
			}
		}

		/// <summary>
		/// Inner lists are cleared too, so any reference held elsewhere to a feed's Posts list also
		/// sees it empty.
		/// </summary>
		public void Clear()
		{
			foreach(ngFeedMetadata feedMeta in feedAndPosts)
				feedMeta.Posts.Clear();

			feedAndPosts.Clear();
		}
	}

	/// <summary>
	/// A class for maintaining a list of posts for each feed that have had their "state" changed locally
	/// </summary>
	public class ngFeedMetadata
	{
		int feedId = 0; 
		public int FeedId
		{
			get { return feedId; }
			set { feedId = value; }
		}

		// stores: postId, state
		public ArrayList Posts = new ArrayList();

		public ngFeedMetadata(int feedId)
		{
			this.feedId = feedId;
		}

		/// <summary>
		/// The latest call wins. An existing entry for the post is removed and the new one
		/// appended, so the list keeps one entry per post, ordered by last change.
		/// </summary>
		public void AddToPosts(string postId, bool read, string userAction)
		{
			bool foundPostId = false;
			int count = 0;
			foreach(ngPostMetadata post in Posts)
			{
				if (post.PostId == postId)
				{
					foundPostId = true;
					break;
				}

				count++;
			}

			ngPostMetadata postMeta = null;
			// The state is 1 for read and 0 for unread.
			if (read == true)
				postMeta = new ngPostMetadata(postId, 1, userAction);
			else
				postMeta = new ngPostMetadata(postId, 0, userAction);

			if (foundPostId == true)
				Posts.RemoveAt(count);

			Posts.Add(postMeta);
		}
	}

	/// <summary>
	/// A class for maintaining the state of each post in a particular feed that has had it's "state" changed locally
	/// </summary>
	public class ngPostMetadata
	{
		private string postId;
		public string PostId
		{
			get { return postId; }
			set { postId = value; }
		}

		private int state;
		public int State
		{
			get { return state; }
			set { state = value; }
		}

		private string userActions;
		public string UserActions
		{
			get { return userActions; }
			set { userActions = value; }
		}

		public ngPostMetadata(string postId, int state, string userActions)
		{
			this.postId = postId;
			this.state = state;
			this.userActions = userActions;
		}
	}
}

// Client proxy of the feed-sync service's post endpoint, SOAP 1.1 document/literal, as served by
// the stand-in stubs/SyncService.
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;

namespace ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem
{
	/// <summary>
	/// The read state of posts of one feed. State 1 is read, 0 unread.
	/// </summary>
	[XmlType(Namespace = Sync.SoapNamespace)]
	public class PostMetadata
	{
		private string postId;
		private int state;
		private bool stateSpecified;
		private string userActions;

		public string PostID {
			get {return postId;}
			set {postId = value;}
		}

		public int State {
			get {return state;}
			set {state = value;}
		}

		[XmlIgnore]
		public bool StateSpecified {
			get {return stateSpecified;}
			set {stateSpecified = value;}
		}

		public string UserActions {
			get {return userActions;}
			set {userActions = value;}
		}
	}

	/// <summary>
	/// A feed id with the metadata of some of its posts.
	/// </summary>
	[XmlType(Namespace = Sync.SoapNamespace)]
	public class FeedMetadata
	{
		private string feedId;
		private PostMetadata[] postMetadata;

		public string FeedID {
			get {return feedId;}
			set {feedId = value;}
		}

		public PostMetadata[] PostMetadata {
			get {return postMetadata;}
			set {postMetadata = value;}
		}
	}

	/// <summary>
	/// A post to keep in a clippings folder.
	/// </summary>
	[XmlType(Namespace = Sync.SoapNamespace)]
	public class ClippedPost
	{
		private string postId;
		private int folderId;

		public string PostId {
			get {return postId;}
			set {postId = value;}
		}

		public int FolderId {
			get {return folderId;}
			set {folderId = value;}
		}
	}

	/// <summary>
	/// A post of a feed, as the older read-state reply named it.
	/// </summary>
	[XmlType(Namespace = Sync.SoapNamespace)]
	public class PostState
	{
		private string feedId;
		private string postId;

		public string FeedID {
			get {return feedId;}
			set {feedId = value;}
		}

		public string PostID {
			get {return postId;}
			set {postId = value;}
		}
	}

	/// <summary>
	/// Read state, clippings and sending posts.
	/// </summary>
	[WebServiceBinding(Namespace = Sync.SoapNamespace)]
	public class PostItem : SoapHttpClientProtocol
	{
		[SoapDocumentMethod(Sync.SoapNamespace + "UpdatePostMetadata")]
		public FeedMetadata[] UpdatePostMetadata(string location, FeedMetadata[] feeds, bool returnUnread, bool allFeeds)
		{
			return (FeedMetadata[])Invoke("UpdatePostMetadata", new object[] { location, feeds, returnUnread, allFeeds })[0];
		}

		[SoapDocumentMethod(Sync.SoapNamespace + "ClipPosts")]
		public void ClipPosts(ClippedPost[] posts)
		{
			Invoke("ClipPosts", new object[] { posts });
		}

		[SoapDocumentMethod(Sync.SoapNamespace + "GetClippingsFolders")]
		public XmlElement GetClippingsFolders()
		{
			return (XmlElement)Invoke("GetClippingsFolders", new object[0])[0];
		}

		[SoapDocumentMethod(Sync.SoapNamespace + "SendPost")]
		public void SendPost(long postId, string title, string comments, string recipients, string channel)
		{
			Invoke("SendPost", new object[] { postId, title, comments, recipients, channel });
		}
	}
}

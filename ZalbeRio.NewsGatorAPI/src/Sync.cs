using System;
using System.Net;
using System.Web.Services.Protocols;
using System.Xml;
using ZalbeRio.NewsGatorAPI.com.newsgator.services.feed;
using ZalbeRio.NewsGatorAPI.com.newsgator.services.location;
using ZalbeRio.NewsGatorAPI.com.newsgator.services.postItem;
using ZalbeRio.NewsGatorAPI.com.newsgator.services.subscription;
using ZalbeRio.NewsGatorAPI.com.newsgator.services.utility;

namespace ZalbeRio.NewsGatorAPI
{
	/// <summary>
	/// The client of the feed-sync service. Each call runs on the web-service object that the
	/// callers' watchdog timers abort, with the current credentials and the location sent by
	/// name. The sync token is only read here: the callers move it.
	/// </summary>
	public class Sync
	{
		/// <summary>
		/// The XML namespace of the service's messages.
		/// </summary>
		public const string SoapNamespace = "urn:ZalbeRio:sync/";

		#region Class Level Variables

		private ICredentials credentials;
		private ngLocation location = new ngLocation();
		private string syncToken = String.Empty;
		private FeedWebService feedService = new FeedWebService();
		private SubscriptionWebService subscriptionService = new SubscriptionWebService();
		private PostItem postService = new PostItem();
		private LocationWebService locationService = new LocationWebService();
		private UtilityWebService utilityService = new UtilityWebService();
		#endregion

		#region Properties

		public ICredentials Credentials {
			get { return credentials; }
			set { credentials = value; }
		}

		public ngLocation Location {
			get { return location; }
			set { location = value; }
		}

		public string SyncToken {
			get { return syncToken; }
			set { syncToken = value; }
		}

		public FeedWebService feedWebService {
			get { return feedService; }
		}

		public SubscriptionWebService subscriptionWebService {
			get { return subscriptionService; }
		}

		public PostItem postItem {
			get { return postService; }
		}

		private string LocationName {
			get { return location == null ? String.Empty : location.Name; }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Service URLs are httpPrefix + servicesDomain + the service's path; proxyServer, when
		/// set, carries every call. locationName, when given, names the starting location.
		/// </summary>
		public Sync(string locationName, string httpPrefix, string servicesDomain, string proxyServer)
		{
			if (locationName != null) { location.Name = locationName; }
			string baseUrl = httpPrefix + servicesDomain;
			Init(feedService, baseUrl + "/feed", proxyServer);
			Init(subscriptionService, baseUrl + "/subscription", proxyServer);
			Init(postService, baseUrl + "/postItem", proxyServer);
			Init(locationService, baseUrl + "/location", proxyServer);
			Init(utilityService, baseUrl + "/utility", proxyServer);
		}

		private static void Init(SoapHttpClientProtocol service, string url, string proxyServer)
		{
			service.Url = url;
			service.Timeout = 60000;
			service.PreAuthenticate = true;
			if (proxyServer != null && proxyServer.Length > 0) { service.Proxy = new WebProxy(proxyServer); }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Gives the service the current credentials before a call.
		/// </summary>
		private T Use<T>(T service) where T : SoapHttpClientProtocol
		{
			service.Credentials = credentials;
			return service;
		}

		/// <summary>
		/// Aborts the calls in flight; the next calls run as usual.
		/// </summary>
		public void AbortCalls()
		{
			feedService.Abort();
			subscriptionService.Abort();
			postService.Abort();
			locationService.Abort();
			utilityService.Abort();
		}

		/// <summary>
		/// The outline of this location's subscriptions. incremental sends SyncToken, so that
		/// ng:updated tells which feeds changed since; the new token is the ng:token attribute of
		/// the returned element.
		/// </summary>
		public XmlElement GetSubscriptionList(bool incremental)
		{
			return Use(subscriptionService).GetSubscriptionList(LocationName, incremental ? syncToken : String.Empty);
		}

		/// <summary>
		/// The feed's posts as RSS: with an empty token its current posts, else the ones that
		/// changed since the token. maxPosts 0 means no cap.
		/// </summary>
		public XmlElement GetNews(int feedId, bool unreadOnly, string syncToken, bool markRead, int maxPosts, bool clippedOnly, bool scrubHtml)
		{
			return Use(feedService).GetNews(LocationName, feedId, unreadOnly, syncToken, markRead, maxPosts, clippedOnly, scrubHtml);
		}

		/// <summary>
		/// Sends read-state changes and returns, per feed of this location, the posts unread on
		/// the service.
		/// </summary>
		public FeedMetadata[] UpdatePostMetadata(FeedMetadata[] changes, bool returnUnread, bool allFeeds)
		{
			FeedMetadata[] unread = Use(postService).UpdatePostMetadata(LocationName, changes, returnUnread, allFeeds);
			if (unread == null) { return new FeedMetadata[0]; }
			foreach (FeedMetadata feed in unread)
			{
				if (feed.PostMetadata == null) { feed.PostMetadata = new PostMetadata[0]; }
			}
			return unread;
		}

		public void ClipPosts(ClippedPost[] posts)
		{
			Use(postService).ClipPosts(posts);
		}

		/// <summary>
		/// The clippings folders as OPML; each outline's ng:id is a folder id for ClipPosts.
		/// </summary>
		public XmlElement GetClippingsFolders()
		{
			return Use(postService).GetClippingsFolders();
		}

		public void SendPost(long postId, string title, string comments, string recipients, string channel)
		{
			Use(postService).SendPost(postId, title, comments, recipients, channel);
		}

		/// <summary>
		/// Subscribes to the feed at url in the folder (0 is the root) and adds it to this
		/// location; returns the feed id.
		/// </summary>
		public int AddSubscription(string url, int folderId, bool notify)
		{
			return Use(subscriptionService).AddSubscription(LocationName, url, folderId, notify);
		}

		/// <summary>
		/// Subscribes to every feed of an OPML document, its nesting giving folders.
		/// </summary>
		public void MergeSubscriptions(XmlElement opml, bool replace)
		{
			Use(subscriptionService).MergeSubscriptions(LocationName, opml, replace);
		}

		/// <summary>
		/// Removes the feed from this location only.
		/// </summary>
		public void RemoveSubscriptionFromGo(int feedId)
		{
			Use(subscriptionService).RemoveSubscriptionFromGo(LocationName, feedId);
		}

		/// <summary>
		/// Removes the feed from the account and all its locations.
		/// </summary>
		public void DeleteSubscription(int feedId)
		{
			Use(subscriptionService).DeleteSubscription(feedId);
		}

		public int CreateFeedFolder(string name, int parentFolderId)
		{
			return Use(subscriptionService).CreateFeedFolder(name, parentFolderId);
		}

		public Location[] GetLocations()
		{
			Location[] locations = Use(locationService).GetLocations();
			return locations == null ? new Location[0] : locations;
		}

		public int CreateLocation(string name)
		{
			return Use(locationService).CreateLocation(name);
		}

		/// <summary>
		/// A message when a newer version than version is out, else "".
		/// </summary>
		public string CheckForUpdates(string product, string version, string beta)
		{
			string message = Use(utilityService).CheckForUpdates(product, version, beta);
			return message == null ? String.Empty : message;
		}

		/// <summary>
		/// type "feeds" gives an OPML document of matching feeds, "posts" an RSS document of
		/// matching posts.
		/// </summary>
		public string Search(string type, string text, int max)
		{
			return Use(utilityService).Search(type, text, max);
		}

		/// <summary>
		/// The posts read most often between start and end, as RSS.
		/// </summary>
		public XmlElement GetHighlyViewedPosts(int max, DateTime start, DateTime end, bool scrubHtml)
		{
			return Use(utilityService).GetHighlyViewedPosts(max, start, end, scrubHtml);
		}

		#endregion
	}
}

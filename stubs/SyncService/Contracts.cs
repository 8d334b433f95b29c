// The stand-in's SOAP contracts: the five endpoints that the library's proxies
// (ZalbeRio.NewsGatorAPI.com.newsgator.services.*) call, and their data types.
using System;
using System.ServiceModel;
using System.Xml;
using System.Xml.Serialization;

namespace SyncService
{
	static class Ns
	{
		public const string Soap = "urn:ZalbeRio:sync/";
		public const string Opml = "http://newsgator.com/schema/opml";
		public const string Rss = "http://newsgator.com/schema/extensions";
	}

	[ServiceContract(Namespace = Ns.Soap)]
	public interface IFeedService
	{
		[OperationContract(Action = Ns.Soap + "GetNews")]
		XmlElement GetNews(string location, int feedId, bool unreadOnly, string syncToken, bool markRead, int maxPosts, bool clippedOnly, bool scrubHtml);
	}

	[ServiceContract(Namespace = Ns.Soap)]
	public interface ISubscriptionService
	{
		[OperationContract(Action = Ns.Soap + "GetSubscriptionList")]
		XmlElement GetSubscriptionList(string location, string syncToken);
		[OperationContract(Action = Ns.Soap + "AddSubscription")]
		int AddSubscription(string location, string url, int folderId, bool notify);
		[OperationContract(Action = Ns.Soap + "MergeSubscriptions")]
		void MergeSubscriptions(string location, XmlElement opml, bool replace);
		[OperationContract(Action = Ns.Soap + "RemoveSubscriptionFromGo")]
		void RemoveSubscriptionFromGo(string location, int feedId);
		[OperationContract(Action = Ns.Soap + "DeleteSubscription")]
		void DeleteSubscription(int feedId);
		[OperationContract(Action = Ns.Soap + "CreateFeedFolder")]
		int CreateFeedFolder(string name, int parentFolderId);
	}

	[ServiceContract(Namespace = Ns.Soap)]
	public interface IPostItemService
	{
		[OperationContract(Action = Ns.Soap + "UpdatePostMetadata")]
		FeedMetadata[] UpdatePostMetadata(string location, FeedMetadata[] feeds, bool returnUnread, bool allFeeds);
		[OperationContract(Action = Ns.Soap + "ClipPosts")]
		void ClipPosts(ClippedPost[] posts);
		[OperationContract(Action = Ns.Soap + "GetClippingsFolders")]
		XmlElement GetClippingsFolders();
		[OperationContract(Action = Ns.Soap + "SendPost")]
		void SendPost(long postId, string title, string comments, string recipients, string channel);
	}

	[ServiceContract(Namespace = Ns.Soap)]
	public interface ILocationService
	{
		[OperationContract(Action = Ns.Soap + "GetLocations")]
		Location[] GetLocations();
		[OperationContract(Action = Ns.Soap + "CreateLocation")]
		int CreateLocation(string name);
	}

	[ServiceContract(Namespace = Ns.Soap)]
	public interface IUtilityService
	{
		[OperationContract(Action = Ns.Soap + "CheckForUpdates")]
		string CheckForUpdates(string product, string version, string beta);
		[OperationContract(Action = Ns.Soap + "Search")]
		string Search(string type, string text, int max);
		[OperationContract(Action = Ns.Soap + "GetHighlyViewedPosts")]
		XmlElement GetHighlyViewedPosts(int max, DateTime start, DateTime end, bool scrubHtml);
	}

	[XmlType(Namespace = Ns.Soap)]
	public class PostMetadata
	{
		public string PostID { get; set; }
		public int State { get; set; }
		[XmlIgnore] public bool StateSpecified { get; set; }
		public string UserActions { get; set; }
	}

	[XmlType(Namespace = Ns.Soap)]
	public class FeedMetadata
	{
		public string FeedID { get; set; }
		public PostMetadata[] PostMetadata { get; set; }
	}

	[XmlType(Namespace = Ns.Soap)]
	public class ClippedPost
	{
		public string PostId { get; set; }
		public int FolderId { get; set; }
	}

	[XmlType(Namespace = Ns.Soap)]
	public class Location
	{
		public int id { get; set; }
		public string name { get; set; }
	}
}

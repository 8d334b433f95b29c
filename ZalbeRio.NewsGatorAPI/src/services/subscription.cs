// Client proxy of the feed-sync service's subscription endpoint, SOAP 1.1 document/literal, as
// served by the stand-in stubs/SyncService.
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;

namespace ZalbeRio.NewsGatorAPI.com.newsgator.services.subscription
{
	/// <summary>
	/// The subscriptions and folders of a user, and which of them a location holds.
	/// </summary>
	[WebServiceBinding(Namespace = Sync.SoapNamespace)]
	public class SubscriptionWebService : SoapHttpClientProtocol
	{
		/// <summary>
		/// Each SOAP action is the service namespace plus the operation name. Invoke sends the
		/// values in the order of the object array, so that order must match the parameter list.
		/// </summary>
		[SoapDocumentMethod(Sync.SoapNamespace + "GetSubscriptionList")]
		public XmlElement GetSubscriptionList(string location, string syncToken)
		{
			// Invoke returns the response's out values, with element 0 holding the return value. A
			// result of another type throws InvalidCastException.
			return (XmlElement)Invoke("GetSubscriptionList", new object[] { location, syncToken })[0];
		}

		[SoapDocumentMethod(Sync.SoapNamespace + "AddSubscription")]
		public int AddSubscription(string location, string url, int folderId, bool notify)
		{
			// The service's integer result is unboxed straight to int.
			return (int)Invoke("AddSubscription", new object[] { location, url, folderId, notify })[0];
		}

		[SoapDocumentMethod(Sync.SoapNamespace + "MergeSubscriptions")]
		public void MergeSubscriptions(string location, XmlElement opml, bool replace)
		{
			// Returns nothing, so the method completes with no result to read.
			Invoke("MergeSubscriptions", new object[] { location, opml, replace });
		}

		[SoapDocumentMethod(Sync.SoapNamespace + "RemoveSubscriptionFromGo")]
		public void RemoveSubscriptionFromGo(string location, int feedId)
		{
			Invoke("RemoveSubscriptionFromGo", new object[] { location, feedId });
		}

		[SoapDocumentMethod(Sync.SoapNamespace + "DeleteSubscription")]
		public void DeleteSubscription(int feedId)
		{
			// Unlike the other removal method, this call takes only the feed id and no location.
			Invoke("DeleteSubscription", new object[] { feedId });
		}

		[SoapDocumentMethod(Sync.SoapNamespace + "CreateFeedFolder")]
		public int CreateFeedFolder(string name, int parentFolderId)
		{
			return (int)Invoke("CreateFeedFolder", new object[] { name, parentFolderId })[0];
		}
	}
}

// Client proxy of the feed-sync service's feed endpoint, SOAP 1.1 document/literal, as served by
// the stand-in stubs/SyncService.
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;

namespace ZalbeRio.NewsGatorAPI.com.newsgator.services.feed
{
	/// <summary>
	/// The posts of one subscribed feed as an RSS element.
	/// </summary>
	[WebServiceBinding(Namespace = Sync.SoapNamespace)]
	public class FeedWebService : SoapHttpClientProtocol
	{
		[SoapDocumentMethod(Sync.SoapNamespace + "GetNews")]
		public XmlElement GetNews(string location, int feedId, bool unreadOnly, string syncToken, bool markRead, int maxPosts, bool clippedOnly, bool scrubHtml)
		{
			return (XmlElement)Invoke("GetNews", new object[] { location, feedId, unreadOnly, syncToken, markRead, maxPosts, clippedOnly, scrubHtml })[0];
		}
	}
}

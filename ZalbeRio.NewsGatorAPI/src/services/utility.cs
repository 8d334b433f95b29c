// Client proxy of the feed-sync service's utility endpoint (update check, search, top posts),
// SOAP 1.1 document/literal, as served by the stand-in stubs/SyncService.
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;

namespace ZalbeRio.NewsGatorAPI.com.newsgator.services.utility
{
	/// <summary>
	/// Calls that belong to no location: the update check, search and the most read posts.
	/// </summary>
	[WebServiceBinding(Namespace = Sync.SoapNamespace)]
	public class UtilityWebService : SoapHttpClientProtocol
	{
		[SoapDocumentMethod(Sync.SoapNamespace + "CheckForUpdates")]
		public string CheckForUpdates(string product, string version, string beta)
		{
			return (string)Invoke("CheckForUpdates", new object[] { product, version, beta })[0];
		}

		[SoapDocumentMethod(Sync.SoapNamespace + "Search")]
		public string Search(string type, string text, int max)
		{
			return (string)Invoke("Search", new object[] { type, text, max })[0];
		}

		[SoapDocumentMethod(Sync.SoapNamespace + "GetHighlyViewedPosts")]
		public XmlElement GetHighlyViewedPosts(int max, DateTime start, DateTime end, bool scrubHtml)
		{
			return (XmlElement)Invoke("GetHighlyViewedPosts", new object[] { max, start, end, scrubHtml })[0];
		}
	}
}

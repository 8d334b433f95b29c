// Client proxy of the feed-sync service's location endpoint, SOAP 1.1 document/literal, as served
// by the stand-in stubs/SyncService.
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace ZalbeRio.NewsGatorAPI.com.newsgator.services.location
{
	/// <summary>
	/// A place the user reads from (a device or the web), with its own set of subscriptions.
	/// </summary>
	[XmlType(Namespace = Sync.SoapNamespace)]
	public class Location
	{
		private int locationId;
		private string locationName;

		public int id {
			get {return locationId;}
			set {locationId = value;}
		}

		public string name {
			get {return locationName;}
			set {locationName = value;}
		}
	}

	/// <summary>
	/// Lists and creates the user's locations.
	/// </summary>
	[WebServiceBinding(Namespace = Sync.SoapNamespace)]
	public class LocationWebService : SoapHttpClientProtocol
	{
		[SoapDocumentMethod(Sync.SoapNamespace + "GetLocations")]
		public Location[] GetLocations()
		{
			return (Location[])Invoke("GetLocations", new object[0])[0];
		}

		[SoapDocumentMethod(Sync.SoapNamespace + "CreateLocation")]
		public int CreateLocation(string name)
		{
			return (int)Invoke("CreateLocation", new object[] { name })[0];
		}
	}
}

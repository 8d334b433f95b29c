/*
 * Describes one media enclosure: its url, its length, a type string and a download state taken
 * from ngMediaFetch.MediaState, plus a list in YahooMedia.
 */
using System;
using System.Collections;

namespace ZalbeRio.NewsGatorAPI
{
	/// <summary>
	/// Summary description for ngMedia.
	/// </summary>
	public class ngMedia
	{	
		#region Properties

		public ngMediaFetch.MediaState State {
			get { return state; }
			set { state = value; }
		}
		public ArrayList YahooMedia {
			get { return yahooMedia; }
			set { yahooMedia = value; }
		}
		public string Url {
			get { return url; }
			set { url = value; }
		}
		public long Length {
			get { return length; }
			set { length = value; }
		}
		public string Type {
			get { return type; }
			set { type = value; }
		}
		#endregion

		#region Class Level Variables
		/// <summary>
		/// The parameterless constructor keeps these defaults: NOT_STARTED, an empty list, empty
		/// strings and zero length. The four-argument constructor does not touch YahooMedia.
		/// </summary>
		private ngMediaFetch.MediaState state = ngMediaFetch.MediaState.NOT_STARTED;
		private ArrayList yahooMedia = new ArrayList();
		private string url = String.Empty;
		private long length = 0;
		private string type = String.Empty;
		#endregion

		#region Constructors
		public ngMedia(string url, long length, string type, ngMediaFetch.MediaState state) {									 
			this.url = url;
			this.length = length;
			this.type = type;
			this.state = state;
		}
		
		public ngMedia() {				
		}
		
		#endregion
	}
}

/*
 * Carries one snapshot of a media download to the ngMediaFetch callbacks: the item id, feed id,
 * total size and its display string, bytes downloaded so far, a bit-rate string and the source
 * url. ngMediaFetch builds a new instance for every event instead of updating a shared one.
 * FileSize is -1 when the size is still unknown.
 */
using System;

namespace ZalbeRio.NewsGatorAPI
{
	public class MediaArgs
	{
		#region Properties

		public string Url {
			get { return url; }
			set { url = value; }
		}

		public string BitRate {
			get { return bitRate; }
			set { bitRate = value; }
		}

		public string Id {
			get { return id; }
			set { id = value; }
		}

		public int FeedID {
			get {return feedID;}
			set {feedID = value;}
		}

		public long FileSize {
			get {return fileSize;}
			set {fileSize = value;}
		}

		public string FileSizeString {
			get {return fileSizeString;}
			set {fileSizeString = value;}
		}

		public long BytesDownloaded {
			get {return bytesDownloaded;}
			set {bytesDownloaded = value;}
		}
		#endregion

		#region Class Level Variables
		private long fileSize = 0;
		private string fileSizeString = String.Empty;
		private string id = "-1";		
		private int feedID = -1;
		private long bytesDownloaded = 0;
		private string url=String.Empty;
		private string bitRate=String.Empty;
		#endregion

		#region Constructors
		/// <summary>
		/// This is the only constructor, and it sets all seven fields, so the initializers above
		/// are always overwritten. The argument order puts bytesDownloaded before bitRate, and
		/// bitRate before url.
		/// </summary>
		public MediaArgs(string id, int feedID, long fileSize, string fileSizeString, long bytesDownloaded, string bitRate, string url) {
			this.id = id;
			this.feedID = feedID;
			this.fileSize = fileSize;
			this.fileSizeString = fileSizeString;
			this.bytesDownloaded = bytesDownloaded;						
			this.url = url;
			this.bitRate = bitRate;
		}
		#endregion
	}
}

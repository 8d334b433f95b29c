/*
 * Holds the details of one media content entry: streaming and content urls, file size, type and
 * medium, whether it is the default, an expression string, and audio and video figures (bit rate,
 * frame rate, sampling rate, channels, duration, height, width). It also holds a language, title,
 * description and thumbnail url with its size. The empty constructor leaves the field initializers
 * in place, so numbers start at -1 and strings start empty.
 */
using System;

namespace ZalbeRio.NewsGatorAPI
{
	/// <summary>
	/// Summary description for ngYahooMedia.
	/// </summary>
	public class ngYahooMedia
	{

		#region Properties
		public string StreamingUrl {
			get { return streamingUrl; }
			set { streamingUrl = value; }
		}
		public string ContentUrl {
			get { return contentUrl; }
			set { contentUrl = value; }
		}
		/// <summary>
		/// A size of -1 means it was never set, so a caller can tell a missing size from a real
		/// zero.
		/// </summary>
		public long ContentFilesize {
			get { return contentFilesize; }
			set { contentFilesize = value; }
		}
		public string ContentType {
			get { return contentType; }
			set { contentType = value; }
		}
		public string ContentMedium {
			get { return contentMedium; }
			set { contentMedium = value; }
		}
		/// <summary>
		/// Starts false and stays false unless it is set.
		/// </summary>
		public bool ContentIsDefault {
			get { return contentIsDefault; }
			set { contentIsDefault = value; }
		}
		public string ContentExpression {
			get { return contentExpression; }
			set { contentExpression = value; }
		}
		public int ContentBitrate {
			get { return contentBitrate; }
			set { contentBitrate = value; }
		}
		public int ContentFramerate {
			get { return contentFramerate; }
			set { contentFramerate = value; }
		}
		/// <summary>
		/// This is the only double here; its unset value of -1 still marks it as not given.
		/// </summary>
		public double ContentSamplingrate {
			get { return contentSamplingrate; }
			set { contentSamplingrate = value; }
		}
		public int ContentChannels {
			get { return contentChannels; }
			set { contentChannels = value; }
		}
		/// <summary>
		/// Like the other int figures, the duration is -1 until it is assigned.
		/// </summary>
		public int ContentDuration {
			get { return contentDuration; }
			set { contentDuration = value; }
		}
		public int ContentHeight {
			get { return contentHeight; }
			set { contentHeight = value; }
		}
		public int ContentWidth {
			get { return contentWidth; }
			set { contentWidth = value; }
		}
		public string ContentLang {
			get { return contentLang; }
			set { contentLang = value; }
		}
		public string Title {
			get { return title; }
			set { title = value; }
		}
		public string Description {
			get { return description; }
			set { description = value; }
		}
		public string ThumbnailUrl {
			get { return thumbnailUrl; }
			set { thumbnailUrl = value; }
		}
		/// <summary>
		/// Thumbnail width and height also start at -1, apart from ThumbnailUrl, which starts
		/// empty.
		/// </summary>
		public int ThumbnailWidth {
			get { return thumbnailWidth; }
			set { thumbnailWidth = value; }
		}
		public int ThumbnailHeight {
			get { return thumbnailHeight; }
			set { thumbnailHeight = value; }
		}
		#endregion
		#region Class Level Variables

		private string streamingUrl = String.Empty;
		private string contentUrl = String.Empty;
		/// <summary>
		/// The numeric defaults use -1 instead of 0, so that "not supplied" stays distinct from a
		/// real zero value.
		/// </summary>
		private long contentFilesize = -1;
		private string contentType = String.Empty;
		private string contentMedium = String.Empty;
		private bool contentIsDefault = false;
		private string contentExpression = String.Empty;
		private int contentBitrate = -1;
		private int contentFramerate = -1;
		private double contentSamplingrate = -1;
		private int contentChannels = -1;
		private int contentDuration = -1;
		private int contentHeight = -1;
		private int contentWidth = -1;
		private string contentLang = String.Empty;
		private string title = String.Empty;
		private string description = String.Empty;
		private string thumbnailUrl = String.Empty;
		private int thumbnailWidth = -1;
		private int thumbnailHeight = -1;

		#endregion


		#region Constructors
		/// <summary>
		/// The constructor does nothing, so each instance starts from the field initializers above.
		/// </summary>
		public ngYahooMedia() {
			
		}
		#endregion


		}
}

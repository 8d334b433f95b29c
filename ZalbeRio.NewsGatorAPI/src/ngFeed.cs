using System;
using System.Xml;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Globalization;

// XML errata:
// http://support.microsoft.com/default.aspx?scid=kb;en-us;Q316714
// http://searchdotnet.techtarget.com/originalContent/0,289142,sid26_gci955681,00.html?Offer=chimp&Campaign=chimpbot

namespace ZalbeRio.NewsGatorAPI
{
    /// <summary>
	/// This class is used to maintain a list of a single website's RSS or ATOM feed items.
	/// Once all feed items are downloaded, everything is stored in memory - so users can
	/// create an instance of this object, fill it, store it, and then discard it no problem.
    /// </summary>
    public class ngFeed
	{
		/// <summary>
		/// Parse looks up the sync token under this namespace, so Serialize writes the token with
		/// the same URI, and Store binds the ng prefix to it.
		/// </summary>
		public static readonly string NG_OPML_NS = "http://newsgator.com/schema/extensions";

		public ngItemCollection FeedItems
		{
			get { return feedItems; }
		}

		public DateTime LastSyncAttemptDate
		{
			get { return lastSyncAttemptDate; }
			set { lastSyncAttemptDate = value; }
		}

		public bool HasMedia
		{
			get { return hasMedia; }
			set { hasMedia = value; }
		}

		public string SyncToken
		{
			get { return syncToken; }
			set { syncToken = value; }
		}

		public bool ThrottlePostList
		{
			get { return throttlePostList; }
			set { throttlePostList = value; }
		}

		/// <summary>
		/// One mutex guards the item collection for HasUnreadPosts, Serialize, Parse and Store.
		/// Store calls Serialize while holding it, which works because a Mutex can be taken again
		/// by the thread that owns it, as long as each WaitOne gets its own ReleaseMutex.
		/// </summary>
		private Mutex myMutex = new Mutex();

		/// <summary>
		/// Each Parse call overwrites this.
		/// </summary>
		private bool sortPostsDescendingDate = true;			// most recent on the top



		private ngItemCollection					feedItems = new ngItemCollection();		// contains ALL the feed items

		private DateTime							lastSyncAttemptDate = DateTime.MinValue;
		private bool								hasMedia = false;
		private string								syncToken = String.Empty;
		private bool								throttlePostList = false;

		private int									id = 0;							// this is the feed id from the newsgator
		private int									folderId = 0;
		/// <summary>
		/// Counts posts not kept in feedItems; only AddFeedItem increments it.
		/// </summary>
		private int									overMaxPostCount = 0;			// if we have more than 50 postst that we are not retrieving to limit memory usage, store count here

		private string								title = String.Empty;			// feed title element
		private string								link = String.Empty;			// feed page link element
		private string								description = String.Empty;		// feed description element
		private string								copyright = String.Empty;		// feed copyright notice element
		private DateTime							pubDate = DateTime.MinValue;	// feed's last publication element (OLD VERSION of lastBuildDate)
		private DateTime							lastBuildDate = DateTime.MinValue; // feed's last build date element
		private bool								dirtyFlag = false; // if an error occurs trying to get data for this website's feed, this flag is true

        public ngFeed()
		{
		}

		/// <summary>
		/// Stops at the first unread item. An empty collection gives false.
		/// </summary>
		public bool HasUnreadPosts()
		{
			bool hasUnread = false;

			try
			{
				myMutex.WaitOne();

				foreach(ngFeedItem feedItem in feedItems)
				{
					if (feedItem.Read == false)
					{
						hasUnread = true;
						break;
					}

				}
			}
			catch
			{
			}
			finally
			{
				myMutex.ReleaseMutex();
			}

			return hasUnread;
		}

		public int Id
		{
			get { return id; }
			set { id = value; }
		}

		public int FolderId
		{
			get { return folderId; }
			set { folderId = value; }
		}

		public int OverMaxPostCount
		{
			get { return overMaxPostCount; }
			set { overMaxPostCount = value; }
		}

        public string Title
		{
			get { return title; }
			set { title = value; }
		}

		public string Link
		{
			get { return link; }
			set { link = value; }
		}

		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		public string Copyright
		{
			get { return copyright; }
			set { copyright = value; }
		}

		public DateTime PubDate
		{
			get { return pubDate; }
			set { pubDate = value; }
		}

		public DateTime LastBuildDate
		{
			get { return lastBuildDate; }
			set { lastBuildDate = value; }
		}

		public bool DirtyFlag
		{
			get { return dirtyFlag; }
			set { dirtyFlag = value; }
		}

		public override string ToString()
		{
			return title;
		}

		/// <summary>
		/// Unread items are always written. Read items are written only when saveUnreadItems is
		/// true.
		/// </summary>
		public void Serialize(ref XmlTextWriter writer, bool saveUnreadItems)
		{
			try
			{
				myMutex.WaitOne();

				writer.WriteStartElement("channel");

				writer.WriteElementString("ng", "token", ngFeed.NG_OPML_NS, this.SyncToken);
				writer.WriteElementString("title", this.Title);

				writer.WriteElementString("ng:id", this.Id.ToString());
				writer.WriteElementString("ng:folderId", this.FolderId.ToString());
				// Formatted with the current culture, so the text depends on the machine's
				// settings.
				writer.WriteElementString("ng:lastSyncAttemptDate", this.LastSyncAttemptDate.ToString());

				writer.WriteElementString("link", this.Link);
				writer.WriteElementString("description", this.Description);

				try
				{
					foreach (ngFeedItem feedItem in feedItems)
					{
						if (feedItem.Read == false || saveUnreadItems)
							WriteItem(feedItem, writer, true);
					}
				}
				catch (Exception e)
				{
					throw e;
				}

				writer.WriteEndElement();
			}
			catch (Exception e)
			{
				throw e;
			}
			finally
			{
				myMutex.ReleaseMutex();
			}
		}


		/// <summary>
		/// The enclosure element is closed before the media:content elements are written, so those
		/// become siblings of the enclosure inside the item, not children of it.
		/// </summary>
		private void WriteMedia(ngMedia media, XmlWriter writer)
		{
			writer.WriteStartElement("enclosure");

			if (media.Url != null  && media.Url.Length != 0)
				writer.WriteAttributeString("url", media.Url);

			// AddFeedItem uses -1 when the length is missing or cannot be parsed, so that value
			// leaves the attribute out.
			if (media.Length >= 0)
				writer.WriteAttributeString("length", media.Length.ToString());

			if (media.Type != null && media.Type.Length != 0)
				writer.WriteAttributeString("type", media.Type);

			// Written as the enum's integer value; AddFeedItem casts the integer back to
			// MediaState.
			writer.WriteAttributeString("state", ((int)media.State).ToString());

			writer.WriteEndElement();

			if (media.YahooMedia.Count > 0)
			{
				foreach (ngYahooMedia ym in media.YahooMedia)
				{
					WriteYahooMedia(ym, writer);
				}
			}
		}

		/// <summary>
		/// Numeric fields are written even when they hold -1, the value AddFeedItem gives them when
		/// an attribute was missing.
		/// </summary>
		private void WriteYahooMedia(ngYahooMedia yahooMedia, XmlWriter writer)
		{
			writer.WriteStartElement("media:content");

			if (yahooMedia.ContentUrl != null && yahooMedia.ContentUrl.Length != 0)
				writer.WriteAttributeString("url", yahooMedia.ContentUrl);

			writer.WriteAttributeString("fileSize", yahooMedia.ContentFilesize.ToString());

			if (yahooMedia.ContentType != null && yahooMedia.ContentType.Length != 0)
				writer.WriteAttributeString("type", yahooMedia.ContentType);

			if (yahooMedia.ContentMedium != null && yahooMedia.ContentMedium.Length != 0)
				writer.WriteAttributeString("medium", yahooMedia.ContentMedium);

			// Always written as "true" or "false" so Convert.ToBoolean can read it back.
			if (yahooMedia.ContentIsDefault == true)
				writer.WriteAttributeString("isDefault", "true");
			else
				writer.WriteAttributeString("isDefault", "false");

			if (yahooMedia.ContentExpression != null && yahooMedia.ContentExpression.Length != 0)
				writer.WriteAttributeString("expression", yahooMedia.ContentExpression);

			writer.WriteAttributeString("bitrate", yahooMedia.ContentBitrate.ToString());
			writer.WriteAttributeString("framerate", yahooMedia.ContentFramerate.ToString());
			writer.WriteAttributeString("samplingrate", yahooMedia.ContentSamplingrate.ToString());
			writer.WriteAttributeString("channels", yahooMedia.ContentChannels.ToString());
			writer.WriteAttributeString("duration", yahooMedia.ContentDuration.ToString());
			writer.WriteAttributeString("height", yahooMedia.ContentHeight.ToString());
			writer.WriteAttributeString("width", yahooMedia.ContentWidth.ToString());

			if (yahooMedia.ContentLang != null && yahooMedia.ContentLang.Length != 0)
				writer.WriteAttributeString("language", yahooMedia.ContentLang);

			if (yahooMedia.StreamingUrl != null && yahooMedia.StreamingUrl.Length !=0)
			{
				writer.WriteStartElement("media:streaming");
				writer.WriteAttributeString("url", yahooMedia.StreamingUrl);
				writer.WriteEndElement();
			}

			if (yahooMedia.ThumbnailUrl != null && yahooMedia.ThumbnailUrl.Length !=0)
			{
				writer.WriteStartElement("media:thumbnail");
				writer.WriteAttributeString("url", yahooMedia.ThumbnailUrl);
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// With useGMTDate, the date is converted to UTC and written with the "r" pattern, such as
		/// "Sun, 06 Nov 1994 08:49:37 GMT", which Convert.ToDateTime reads back as the same time.
		/// </summary>
		private void WriteItem(ngFeedItem feedItem, XmlWriter writer, bool useGMTDate)
		{
			writer.WriteStartElement("item");

			if (feedItem.Media != null)
				WriteMedia(feedItem.Media, writer);


			if (feedItem.Title != null && feedItem.Title.Length !=0)
				writer.WriteElementString("title", feedItem.Title);

			if (feedItem.Id != null  && feedItem.Id.Length != 0)
				writer.WriteElementString("ng:postId", feedItem.Id);


			// "True" and "False" are the strings Convert.ToBoolean parses when the file is loaded.
			if (feedItem.Read == true)
				writer.WriteElementString("ng:read", "True");
			else
				writer.WriteElementString("ng:read", "False");

			if (feedItem.Clipped == true)
				writer.WriteElementString("ng:clipped", "True");
			else
				writer.WriteElementString("ng:clipped", "False");

			if (feedItem.Scrubbed == true)
				writer.WriteElementString("ng:scrubbed", "True");
			else
				writer.WriteElementString("ng:scrubbed", "False");


			if (feedItem.Author != null && feedItem.Author.Length != 0)
				writer.WriteElementString("author", feedItem.Author);

			if (feedItem.NGRating != null && feedItem.NGRating.Length != 0)
				writer.WriteElementString("ng:avgRating", feedItem.NGRating);

			if (feedItem.Link != null && feedItem.Link.Length != 0)
				writer.WriteElementString("link", feedItem.Link);


			if (useGMTDate)
				writer.WriteElementString("pubDate", feedItem.PubDate.ToUniversalTime().ToString("r", DateTimeFormatInfo.InvariantInfo));
			else
				writer.WriteElementString("pubDate", feedItem.PubDate.ToLocalTime().ToString("F", DateTimeFormatInfo.InvariantInfo));

			if (feedItem.Category != null && feedItem.Category.Length != 0)
				writer.WriteElementString("category", feedItem.Category);

			// A guid is written only when the Id is not the link itself, and it is marked as not a
			// permalink.
			if (feedItem.Id != null && feedItem.Id.Length != 0 && feedItem.Id.Equals(feedItem.Link) == false)
			{
				writer.WriteStartElement("guid");
				writer.WriteAttributeString("isPermaLink", "false");
				writer.WriteString(feedItem.Id);
				writer.WriteEndElement();
			}


			if (feedItem.Author != null && feedItem.Author.Length != 0)
				writer.WriteElementString("creator", "http://purl.org/dc/elements/1.1/", feedItem.Author);

			if (feedItem.ParentId != null && feedItem.ParentId.Length != 0)
			{
				writer.WriteStartElement("annotate", "reference", "http://purl.org/rss/1.0/modules/annotate/");
				writer.WriteAttributeString("rdf", "resource", "http://www.w3.org/1999/02/22-rdf-syntax-ns#", feedItem.ParentId);
				writer.WriteEndElement();
			}


			writer.WriteStartElement("description");
			// Description must not be null here, or Trim throws and the item is left half written.
			writer.WriteCData(feedItem.Description.Trim());
			writer.WriteEndElement();

			// bool.ToString gives "True" or "False".
			writer.WriteElementString("dirtyFlag", feedItem.DirtyFlag.ToString());

			if (feedItem.CommentCount != 0)
			{
				writer.WriteStartElement("slash", "comments", "http://purl.org/rss/1.0/modules/slash/");
				writer.WriteString(feedItem.CommentCount.ToString());
				writer.WriteEndElement();
			}


			// Each optional node is written verbatim through WriteRaw, so its OuterXml must
			// already be well-formed.
			foreach (XmlNode optional in feedItem.OptionalElements.Values)
			{
				writer.WriteRaw(optional.OuterXml);
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// New items are merged into the existing collection; nothing is cleared first. An item
		/// that cannot be read, such as one with a date or flag the converters cannot parse, stops
		/// the parse: items added before it stay, and the exception reaches the caller.
		/// </summary>
		public void Parse(XmlElement xe, int unreadPostCount, bool sortPostsDescendingDate)
		{
			try
			{
				myMutex.WaitOne();

				this.sortPostsDescendingDate = sortPostsDescendingDate;

				// sync token element
				XmlNodeList nl = xe.GetElementsByTagName("token", ngFeed.NG_OPML_NS);
				// When there is no token element, the previous SyncToken is kept.
				if (nl.Count > 0)
					SyncToken = nl[0].InnerText;

				// now, the items
				nl = xe.GetElementsByTagName("item");

				foreach (XmlElement itemElem in nl)
				{
					AddFeedItem(itemElem, unreadPostCount);
				}
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				myMutex.ReleaseMutex();
			}
		}

		private void RemoveAnchors(ref string inString)
		{
		}

		public void AddFeedItem(XmlElement itemElem, int unreadPostCount)
		{
            XmlNamespaceManager nsMgr = new XmlNamespaceManager(itemElem.OwnerDocument.NameTable);
            nsMgr.AddNamespace("ng", ngFeed.NG_OPML_NS);

			ngFeedItem feedItem = new ngFeedItem();
			feedItem.DirtyFlag = false;



			// Matching uses the qualified name, uppercased. "ng:read" matches only when the prefix
			// is literally "ng"; the namespace URI is never checked.
			foreach(XmlNode itemNode in itemElem.ChildNodes)
			{
				if (itemNode.Name.Trim().ToUpper() == "TITLE")
				{
					feedItem.Title = itemNode.InnerText;
					// Line breaks become spaces, so "A\r\nB" becomes "A B".
					feedItem.Title = feedItem.Title.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");
				}
				else if (itemNode.Name.Trim().ToUpper() == "LINK")
					feedItem.Link = itemNode.InnerText.Trim();

				else if (itemNode.Name.Trim().ToUpper() == "DESCRIPTION")
				{
					string description = itemNode.InnerText.Trim();
					RemoveAnchors(ref description);
					feedItem.Description = description;
				}
				else if (itemNode.Name.Trim().ToUpper() == "PUBDATE")
					feedItem.PubDate = System.Convert.ToDateTime(itemNode.InnerText);

				else if (itemNode.Name.Trim().ToUpper() == "NG:POSTID")
					feedItem.Id = itemNode.InnerText;

				else if (itemNode.Name.Trim().ToUpper() == "NG:READ")
					feedItem.Read = System.Convert.ToBoolean(itemNode.InnerText);

				else if (itemNode.Name.Trim().ToUpper() == "NG:CLIPPED")
					feedItem.Clipped = System.Convert.ToBoolean(itemNode.InnerText);

				else if (itemNode.Name.Trim().ToUpper() == "NG:SCRUBBED")
					feedItem.Scrubbed = System.Convert.ToBoolean(itemNode.InnerText);

				else if (itemNode.Name.Trim().ToUpper() == "AUTHOR")
					feedItem.Author = itemNode.InnerText.Trim();

				else if (itemNode.Name.Trim().ToUpper() == "NG:AVGRATING")
				{
					try
					{
						// A rating is rounded to two places, so 3.14159 is stored as "3.14". Zero,
						// a negative value or unparsable text leaves NGRating unset.
						decimal rating = System.Convert.ToDecimal(itemNode.InnerText);
						if (rating > 0)
						{
							rating = System.Math.Round(rating, 2);
							feedItem.NGRating  = rating.ToString();
						}
					}
					catch
					{

					}
				}

				else if (itemNode.Name.Trim().ToUpper() == "ENCLOSURE")
				{
					// Retrieves url
					string url = "";
					try
					{
						// Each attribute is optional. A missing attribute makes the indexer return
						// null, and reading its Value then throws; the empty catch keeps the default
						// above. The same holds for every attribute read below.
						url = itemNode.Attributes["url"].Value.ToString();
					}
					catch 
					{

					}
						
						
					// Retrieves Length
					long len = -1;
					try
					{
						string strLen = itemNode.Attributes["length"].Value.ToString();
						if (strLen != null)
							len = System.Convert.ToInt64(strLen);
					}
					catch
					{
					}

					int state = 0; // not started
					try
					{
						string strState = itemNode.Attributes["state"].Value.ToString();
						if (strState != null)
							state = System.Convert.ToInt32(strState);
					}
					catch
					{
					}

					// Retrieves type
					string type = "";
					try
					{
						type = itemNode.Attributes["type"].Value.ToString();
					}
					catch
					{
					}

					// A second enclosure in the same item overwrites the first one's fields
					// instead of adding another.
					if (feedItem.Media == null)
					{
						HasMedia = true;
						feedItem.Media = new ngMedia(url, len, type, (ngMediaFetch.MediaState)state);
					}
					else
					{
						feedItem.Media.Url = url;
						feedItem.Media.Length = len;
						feedItem.Media.Type = type;
						feedItem.Media.State = (ngMediaFetch.MediaState)state;
					}
				}

				else if (itemNode.Name.Trim().ToUpper() == "MEDIA:CONTENT")
				{
                    string streamingUrl = "";
                    string thumbnailUrl = "";

					// If the same child element appears more than once, the last url wins.
					foreach(XmlNode mediaContentNode in itemNode.ChildNodes)
					{
                        if (mediaContentNode.Name.Trim().ToUpper() == "MEDIA:STREAMING")
                        {
                            try
                            {
                                streamingUrl = mediaContentNode.Attributes["url"].Value.ToString();
                            }
                            catch
                            {
                            }
                        }

                        if (mediaContentNode.Name.Trim().ToUpper() == "MEDIA:THUMBNAIL")
                        {
                            try
                            {
                                thumbnailUrl = mediaContentNode.Attributes["url"].Value.ToString();
                            }
                            catch
                            {
                            }
                        }
					}

					// Retrieves url
					string url = "";
					try
					{
						url = itemNode.Attributes["url"].Value.ToString();
					}
					catch 
					{
					}

					// Retrieves filesize
					long fileSize = -1;
					try
					{
						fileSize = System.Convert.ToInt64(itemNode.Attributes["fileSize"].Value.ToString());
					}
					catch
					{
					}

					// content type
					string contentType = "";
					try
					{
						contentType = itemNode.Attributes["type"].Value.ToString();
					}
					catch
					{
					}

					// medium
					string medium = "";
					try
					{
						medium = itemNode.Attributes["medium"].Value.ToString();
					}
					catch
					{
					}

					bool isDefault = false;
					try
					{
						isDefault = System.Convert.ToBoolean(itemNode.Attributes["isDefault"].Value.ToString());
					}
					catch
					{
					}

					string expression = "";
					try
					{
						expression = itemNode.Attributes["expression"].Value.ToString();
					}
					catch
					{
					}

					int bitrate = -1;
					try
					{
						bitrate = System.Convert.ToInt32(itemNode.Attributes["bitrate"].Value.ToString());
					}
					catch
					{
					}

					int framerate = -1;
					try
					{
						framerate = System.Convert.ToInt32(itemNode.Attributes["framerate"].Value.ToString());
					}
					catch
					{
					}

					double samplingrate = -1;
					try
					{
						samplingrate = System.Convert.ToDouble(itemNode.Attributes["samplingrate"].Value.ToString());
					}
					catch
					{
					}

					int channels = -1;
					try
					{
						channels = System.Convert.ToInt32(itemNode.Attributes["channels"].Value.ToString());
					}
					catch
					{
					}

					int duration = -1;
					try
					{
						duration = System.Convert.ToInt32(itemNode.Attributes["duration"].Value.ToString());
					}
					catch
					{
					}

					int height = -1;
					try
					{
						height = System.Convert.ToInt32(itemNode.Attributes["height"].Value.ToString());
					}
					catch
					{
					}

					int width = -1;
					try
					{
						width = System.Convert.ToInt32(itemNode.Attributes["width"].Value.ToString());
					}
					catch
					{
					}

					string lang = "";
					try
					{
						lang = itemNode.Attributes["language"].Value.ToString();
					}
					catch
					{
					}

					// A media:content without an enclosure still needs an ngMedia to hold its
					// YahooMedia list.
					if (feedItem.Media == null)
					{
						HasMedia = true;
						feedItem.Media = new ngMedia();
					}

					ngYahooMedia ym = new ngYahooMedia();
					
					ym.ContentChannels = channels;
					ym.ContentDuration = duration;
					ym.ContentExpression = expression;
					ym.ContentFilesize = fileSize;
					ym.ContentFramerate = framerate;
					ym.ContentBitrate = bitrate;
					ym.ContentHeight = height;
					ym.ContentIsDefault = isDefault;
					ym.ContentLang = lang;
					ym.ContentMedium = medium;
					ym.ContentSamplingrate = samplingrate;
					ym.ContentType = contentType;
					ym.ContentUrl = url;
					ym.ContentWidth = width;
					ym.StreamingUrl = streamingUrl;
					ym.ThumbnailUrl = thumbnailUrl;

					feedItem.Media.YahooMedia.Add(ym);

				}
			}

			//
			// some items/posts don't have a title - take a chunk of text off of the description and call that
			// the title
			//

			if (feedItem.Id != String.Empty)
			{
				if (feedItem.Title.Length == 0)
				{
					// A missing title is built from the description. Each <br> becomes a space,
					// other tags are removed, &nbsp; and line breaks become spaces. Text over 30
					// characters is cut to 27 and then back to the last space, with "..." added.
					// For example, "The quick brown fox jumps over the lazy dog" becomes "The
					// quick brown fox jumps...".
					System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("<br>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
					feedItem.Title = r.Replace(feedItem.Description," ");

					r = new System.Text.RegularExpressions.Regex("<[^>]*>");
					feedItem.Title = r.Replace(feedItem.Title, "");

					feedItem.Title = feedItem.Title.Replace("&nbsp;", " ");
					feedItem.Title = feedItem.Title.Replace("\r", " ");
					feedItem.Title = feedItem.Title.Replace("\n", " ");

					if (feedItem.Title.Length > 30)
					{
						feedItem.Title = feedItem.Title.Substring(0, 27);
						int lastSpaceIndex = feedItem.Title.LastIndexOf(' ');
						// When there is no space, or only a leading one, all 27 characters are
						// kept.
						if (lastSpaceIndex > 0)
						{
							feedItem.Title = feedItem.Title.Substring(0, lastSpaceIndex);
						}

						feedItem.Title = feedItem.Title + "...";
					}

					feedItem.Title = feedItem.Title.Trim();
				}


				// Duplicates are matched by Id. A known post only has its read flag updated.
				if(feedItems.Contains(feedItem.Id) == false)
				{
					// With throttling on, an item is inserted only while fewer than 50 items are
					// held.
					if ((throttlePostList == false) || (throttlePostList == true && feedItems.Count < 50))
					{
						// unreadPostCount is passed by value, so the caller's count is not
						// changed.
						unreadPostCount++;

						int insertionPoint = 0;
						// Newest first: the item goes before the first item that is not newer, so
						// a tie lands ahead of existing items. Oldest first: a tie lands after
						// them.
						if (sortPostsDescendingDate)
						{
							foreach(ngFeedItem fi in FeedItems)
							{
								if (feedItem.PubDate >= fi.PubDate)
									break;

								insertionPoint++;
							}
						}
						else
						{
							foreach(ngFeedItem fi in FeedItems)
							{
								if (feedItem.PubDate < fi.PubDate)
									break;

								insertionPoint++;
							}
						}

						FeedItems.Insert(insertionPoint, feedItem);
					}

					// An item not inserted above: once the throttled count reaches 50, the oldest
					// unread item is replaced if it is older than the new one.
					else if (throttlePostList == true && unreadPostCount >= 50)
					{
						ngItem oldestFeedItem = GetOldestFeedItem(this.feedItems);
						if (oldestFeedItem != null)
						{
							if (oldestFeedItem.PubDate < feedItem.PubDate)
							{
								this.feedItems.Remove(oldestFeedItem);
								feedItems.Add(feedItem);
							}
						}
						else
						{
							unreadPostCount++;
							feedItems.Add(feedItem);
						}
					}
					else
					{
						OverMaxPostCount++;
					}
				}
				else
				{
					// post is already in our collection, but is read and was unread - make it read
					if (feedItem.Read == true)
					{
						unreadPostCount--;
						feedItems[feedItem.Id].Read = true;
					}
				}
			}
		}

		/// <summary>
		/// Expects at least one item. The first item is the starting candidate even if it is read;
		/// only later items must be unread to replace it.
		/// </summary>
		private ngItem GetOldestFeedItem(ngItemCollection feedItems)
		{
			ngItem oldest = feedItems[0];

			for (int index = 1; index < feedItems.Count; index++)
			{
				ngItem candidate = feedItems[index];
				if (candidate.Read == false && candidate.PubDate < oldest.PubDate)
					oldest = candidate;
			}

			return oldest;
		}


		/// <summary>
		/// Writes &lt;feedFileFolder&gt;\&lt;Id&gt;.xml, replacing any existing file. The document is
		/// built in memory and written only once complete, so an error leaves the existing file as
		/// it was and reaches the caller.
		/// </summary>
		public void Store(string feedFileFolder, bool saveUnreadItems)
		{
			XmlTextWriter writer = null;
			System.IO.MemoryStream document = new System.IO.MemoryStream();

			try
			{
				myMutex.WaitOne();

                writer = new XmlTextWriter(document, System.Text.UTF8Encoding.UTF8);
				writer.WriteStartDocument();
				writer.WriteStartElement("rss");
				writer.WriteAttributeString("version", "2.0");
				// Declares the ng and media prefixes on the root element for the prefixed names
				// written below.
				writer.WriteAttributeString("xmlns", "ng", null, ngFeed.NG_OPML_NS);
				writer.WriteAttributeString("xmlns", "media", null, "http://search.yahoo.com/mrss/");
				this.Serialize(ref writer, saveUnreadItems);
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				myMutex.ReleaseMutex();

				if (writer != null)
				{
					// close <rss> element
					writer.WriteEndElement();

					writer.WriteEndDocument();
					writer.Flush();
					writer.Close();
				}
			}

			System.IO.File.WriteAllBytes(feedFileFolder + @"\" + this.Id + ".xml", document.ToArray());
		}
	}
}

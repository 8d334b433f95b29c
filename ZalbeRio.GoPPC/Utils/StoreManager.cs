/*
 * Saves one feed as an RSS 2.0 XML file and reads such a file back into an ngFeed. Store either
 * writes on the calling thread or starts a worker thread that writes the file and then marshals
 * FeedStored to the owning form through ControlInvoker. RestorePostsFromCache walks the file with
 * an XmlTextReader, matching element and attribute names case-insensitively by upper-casing them.
 * It fills the channel fields and builds one ngFeedItem per item element, including media:content
 * and enclosure data. Failures in both directions are swallowed: a restore returns whatever was
 * parsed before the error, and an empty feed when the file does not exist.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;
using ZalbeRio.NewsGatorAPI;
using ZalbeRio.GoPPC.Utils;
using ZalbeRio.GoPPC.Controls;

namespace ZalbeRio.GoPPC.Utils
{
	/// <summary>
	/// Holds one feed and the path of its file. Store copies its flag into saveUnreadItems before
	/// WriteFeedFile reads it, so the worker thread writes with the flag passed to Store.
	/// </summary>
	public class StoreManager
	{		
		/// <summary>
		/// When null, no FeedStored callback is made. The callbacks cast it to FrmHome, so a
		/// non-null parent must be an FrmHome.
		/// </summary>
		private System.Windows.Forms.Form parent;
		private ZalbeRio.NewsGatorAPI.ngFeed feed;
		private int feedId;
		private Settings settings;
		private string feedFile;
		/// <summary>
		/// Only the form constructor creates this, and only for a non-null parent. With the other
		/// constructor it stays null, and every use checks parent first.
		/// </summary>
		private ControlInvoker controlInvoker;
		private bool saveUnreadItems;


		/// <summary>
		/// The ref parameter's current reference is copied into the field, so a later reassignment
		/// by the caller is not seen here.
		/// </summary>
		public StoreManager(Form parent, ref ngFeed feed, int feedId, string feedFileFolder)
		{
			// store relevant data

			this.parent = parent;
			this.feed = feed;
			this.feedId = feedId;

			// For example, folder "C:\Feeds" and id 42 give "C:\Feeds\42.xml". This is the same
			// path the folder-and-id restore overload builds, so a file written here is found
			// there.
			feedFile = feedFileFolder + "\\" + feedId.ToString() + ".xml";

			if (parent != null)
			{
				controlInvoker = new ControlInvoker(this.parent);
			}
		}

		
		/// <summary>
		/// Takes the file path as given and the id from the feed itself. It sets no form, so Store
		/// never calls back.
		/// </summary>
		public StoreManager(ngFeed feed, string feedFile)  
		{
			this.feed = feed;
			feedId = feed.Id;
			this.feedFile = feedFile;
		}

		/// <summary>
		/// Writes the feed to its file. Read items are kept only when saveUnreadItems is true. On
		/// the background path the form learns of completion through FeedStored; the synchronous
		/// path returns with no callback.
		/// </summary>
		public void Store(bool useBackgroundThread, bool saveUnreadItems)
		{
			// Kept in a field because the worker thread reaches it only through WriteFeedFile.
			this.saveUnreadItems = saveUnreadItems;
			if (useBackgroundThread)
			{
				try
				{
					// The thread runs StatePeristenceWorker and Store returns at once.
					Thread storeThread = new Thread(StatePeristenceWorker);
					storeThread.Start();
				}
				catch (Exception)
				{
					// If the thread cannot start, the form is still told, so it does not wait for
					// a save that never runs.
					if (parent != null)
						controlInvoker.Invoke(new MethodCallInvoker(((FrmHome)parent).FeedStored), new object[] { this.feed });
				}
			}
			else
			{
				// Runs on the caller's thread and returns after the file is closed.
				WriteFeedFile();
			}
		}

		/// <summary>
		/// This runs on a worker thread. FeedStored is marshalled to the UI thread through the
		/// invoker.
		/// </summary>
		private void StatePeristenceWorker()
		{
			// FeedStored is queued only after the file is written and closed, so the form sees a
			// finished file.
			WriteFeedFile();
			if (parent != null)
				controlInvoker.Invoke(new MethodCallInvoker(((FrmHome)parent).FeedStored), new object[] { this.feed });
		}

		/// <summary>
		/// Writes the root rss element with its namespace declarations, then lets the feed write
		/// its channel content. Exceptions are swallowed. If the writer was created, finally still
		/// closes the root element and the document.
		/// </summary>
		private void WriteFeedFile()
		{
			XmlTextWriter xmlWriter = null;
			try
			{
				// Creates the file, or truncates and overwrites an existing one.
				xmlWriter = new XmlTextWriter(feedFile, System.Text.Encoding.UTF8);
				xmlWriter.WriteStartDocument();
				xmlWriter.WriteStartElement("rss");
				xmlWriter.WriteAttributeString("version", "2.0");
				// Declares the "ng" and "media" prefixes on the root. The restore code matches on
				// the prefixed names "ng:id", "media:content" and so on, so the prefixes must stay.
				xmlWriter.WriteAttributeString("xmlns", "ng", null, "http://newsgator.com/schema/opml");
				xmlWriter.WriteAttributeString("xmlns", "media", null, "http://search.yahoo.com/mrss/");
				// The feed writes its own content into the open rss element. The flag decides
				// whether read items are included.
				feed.Serialize(ref xmlWriter, saveUnreadItems);
			}
			catch (Exception)
			{ }
			finally
			{
				if (xmlWriter != null)
				{
					// Closes the "rss" element opened above. The file is only a complete document
					// once this and WriteEndDocument have run.
					xmlWriter.WriteEndElement();
					// Closes any elements still open, then flushes and closes the file.
					xmlWriter.WriteEndDocument();
					xmlWriter.Flush();
					xmlWriter.Close();
				}
			}
		}
		


		/// <summary>
		/// Builds the same folder-and-id path as the form constructor. For example, id 42 gives
		/// "&lt;folder&gt;\42.xml".
		/// </summary>
		public static ngFeed RestorePostsFromCache(string feedFileFolder, int feedId) 
		{
			string feedFile = feedFileFolder + "\\" + feedId.ToString() + ".xml";

			return RestorePostsFromCache(feedFile);
		}


		/// <summary>
		/// Never returns null. A missing file yields a new empty ngFeed, and a parse error yields
		/// the fields and items read up to that point.
		/// </summary>
		public static ngFeed RestorePostsFromCache(string feedFile) 
		{
			StreamReader sr = null;
			XmlTextReader xmlReader = null;

			// Created before the existence check so that every exit path has a feed to return.
			ngFeed feed = new ngFeed();

			try 
			{
				if (File.Exists(feedFile)) 
				{
					sr = new StreamReader(feedFile);
					xmlReader = new XmlTextReader(sr);
					// No external DTDs or entities are fetched while reading.
					xmlReader.XmlResolver = null;

					ngFeedItem feedItem;
            

					// Skips everything before the channel element. The inner loop then reads to
					// the end of the document, so this loop does not run again.
					while (xmlReader.Read())
					{	
						if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "CHANNEL")
						{
							while (xmlReader.Read())
							{								
								// Every TITLE, DESCRIPTION or LINK element outside an item sets
								// the channel field, at any depth. The last one read wins.
								if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "TITLE")   
								{
									// ReadString returns the element's text and leaves the reader
									// on its end tag.
									feed.Title = xmlReader.ReadString().Trim();
								}
								else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "NG:ID")
								{
									// A value that is not an integer throws here. The outer catch
									// then ends the whole restore and returns the partly filled
									// feed.
									feed.Id = Convert.ToInt32(xmlReader.ReadString().Trim());
								}
								else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "NG:FOLDERID")
								{
									feed.FolderId = Convert.ToInt32(xmlReader.ReadString().Trim());
								}
								else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "NG:LASTSYNCATTEMPTDATE")
								{
									// Parsed with the current culture. A failure ends the restore
									// like a bad id does.
									feed.LastSyncAttemptDate = Convert.ToDateTime(xmlReader.ReadString().Trim());
								}
								else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "DESCRIPTION")
								{
									feed.Description = xmlReader.ReadString().Trim();
								}
								else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "LINK")
								{
									feed.Link = xmlReader.ReadString().Trim();
								}
								else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "ITEM")
								{
									// The item is added to the feed only when its end tag is read,
									// so an item cut short by a parse error is dropped.
									feedItem = new ngFeedItem();

          							while(xmlReader.Read())
          							{	
										if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Name.ToUpper() == "ITEM")
										{
											feed.FeedItems.Add(feedItem);	
											break;
										}
										else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "TITLE")   
										{
											feedItem.Title = xmlReader.ReadString().Trim();
										}
										else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "LINK")
										{
											feedItem.Link = xmlReader.ReadString().Trim();
										}
										else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "DESCRIPTION")
										{
											feedItem.Description = xmlReader.ReadString().Trim();
										}
										else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "PUBDATE")
										{
											// A bad date ends the whole restore, because no local
											// try surrounds this call.
											feedItem.PubDate = Convert.ToDateTime(xmlReader.ReadString().Trim());
										}
										else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "NG:POSTID")
										{
											feedItem.Id = xmlReader.ReadString().Trim();
										}
										else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "NG:READ")
										{
											// Convert.ToBoolean accepts "True" or "False" in any
											// case. Other text throws and ends the restore.
											feedItem.Read = Convert.ToBoolean(xmlReader.ReadString().Trim());
										}
										else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "NG:CLIPPED")
										{
											feedItem.Clipped = Convert.ToBoolean(xmlReader.ReadString().Trim());
										}
										else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "AUTHOR")
										{
											feedItem.Author = xmlReader.ReadString().Trim();
										}
										else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "NG:AVGRATING")
										{
											// Has its own try, so a bad rating leaves NGRating
											// unset and parsing continues.
											try 
											{
												decimal ngRatingAvg = 0;
												ngRatingAvg = Convert.ToDecimal(xmlReader.ReadString().Trim());
												// Zero and negative ratings are skipped. For
												// example, "3.456" is rounded to 3.46 and stored as
												// the string "3.46".
												if (ngRatingAvg > 0) 
												{
													ngRatingAvg = Math.Round(ngRatingAvg, 2);
													feedItem.NGRating = ngRatingAvg.ToString();											
												}
											}
											catch {}
										}

										else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "MEDIA:CONTENT")
										{  

												// These defaults, -1 for numbers and empty for
												// strings, stay in place for any attribute that is
												// absent or fails to parse.
												bool isEmpty;
												string temp;
												string streamingUrl = String.Empty;
												string thumbnailUrl = String.Empty;
												string contentUrl = String.Empty;
												long contentFilesize = -1;
												string contentType = String.Empty;
												string contentMedium = String.Empty;
												bool isDefault = false;
												string contentExpression = String.Empty;
												int contentBitrate = -1;
												int contentFramerate = -1;
												double contentSamplingrate = -1;
												int contentChannels = -1;
												int contentDuration = -1;
												int contentHeight = -1;
												int contentWidth = -1;
												string contentLang = String.Empty;
											
											    // Must be read before moving to the attributes,
											    // because IsEmptyElement is false while the reader
											    // sits on an attribute.
											    isEmpty = xmlReader.IsEmptyElement;
												
												// attributes

												while(xmlReader.MoveToNextAttribute())
												{
													// Each attribute has its own try, so one unparseable
													// value keeps its default without affecting the
													// others.
													if (xmlReader.Name.ToUpper() == "URL")
													{
														try 
														{
															contentUrl = xmlReader.Value.ToString();
														}
														catch {}
													}
													else if (xmlReader.Name.ToUpper() == "FILESIZE")
													{
														try 
														{
															contentFilesize = Convert.ToInt64(xmlReader.Value.ToString());
														}
														catch {}
													}
													else if (xmlReader.Name.ToUpper() == "TYPE")
													{
														try 
														{
															contentType = xmlReader.Value.ToString();
														}
														catch {}
													}
													else if (xmlReader.Name.ToUpper() == "MEDIUM")
													{
														try 
														{
															contentMedium = xmlReader.Value.ToString();
														}
														catch {}
													}
													else if (xmlReader.Name.ToUpper() == "ISDEFAULT")
													{
														try 
														{
															isDefault = Convert.ToBoolean(xmlReader.Value.ToString());
														}
														catch {}
													}
													else if (xmlReader.Name.ToUpper() == "EXPRESSION")
													{
														try 
														{
															contentExpression = xmlReader.Value.ToString();
														}
														catch {}
													}
													else if (xmlReader.Name.ToUpper() == "BITRATE")
													{
														try 
														{
															contentBitrate = Convert.ToInt32(xmlReader.Value.ToString());
														}
														catch {}
													}
													else if (xmlReader.Name.ToUpper() == "FRAMERATE")
													{
														try 
														{
															contentFramerate = Convert.ToInt32(xmlReader.Value.ToString());
														}
														catch {}
													}
													else if (xmlReader.Name.ToUpper() == "SAMPLINGRATE")
													{
														try 
														{
															contentSamplingrate = Convert.ToDouble(xmlReader.Value.ToString());
														}
														catch {}
													}
													else if (xmlReader.Name.ToUpper() == "CHANNELS")
													{
														try 
														{
															contentChannels = Convert.ToInt32(xmlReader.Value.ToString());
														}
														catch {}
													}
													else if (xmlReader.Name.ToUpper() == "DURATION")
													{
														try 
														{
															contentDuration = Convert.ToInt32(xmlReader.Value.ToString());
														}
														catch {}
													}
													else if (xmlReader.Name.ToUpper() == "HEIGHT")
													{
														try 
														{
															contentHeight = Convert.ToInt32(xmlReader.Value.ToString());
														}
														catch {}
													}
													else if (xmlReader.Name.ToUpper() == "WIDTH")
													{
														try 
														{
															contentWidth = Convert.ToInt32(xmlReader.Value.ToString());
														}
														catch {}
													}
													else if (xmlReader.Name.ToUpper() == "LANGUAGE")
													{
														try 
														{
															contentLang = xmlReader.Value.ToString();
														}
														catch {}
													}
												}

												// child elements

												if (!isEmpty)
												{

													// Reads the children up to the matching
													// media:content end tag. GetAttribute returns null
													// when url is missing, and the resulting exception
													// leaves the URL empty. If several children appear,
													// the last one wins.
													while(xmlReader.Read())
													{
														if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "MEDIA:STREAMING")
														{
															try 
															{
																streamingUrl = xmlReader.GetAttribute("url").ToString();
															}
															catch {}
														}
														else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "MEDIA:THUMBNAIL")
														{
															try 
															{
																thumbnailUrl = xmlReader.GetAttribute("url").ToString();
															}
															catch {}
														}
														else if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.Name.ToUpper() == "MEDIA:CONTENT")
														{
															break;
														}
													}
												}
												
												// The first media:content or enclosure in an item
												// creates the media holder and marks the feed as
												// having media.
												if (feedItem.Media == null) 
												{
													feed.HasMedia = true;	// uck

													feedItem.Media = new ngMedia();
												}


												ngYahooMedia ngMediaItem = new ngYahooMedia();
												ngMediaItem.StreamingUrl = streamingUrl;
												ngMediaItem.ThumbnailUrl = thumbnailUrl;
												ngMediaItem.ContentUrl = contentUrl;
												ngMediaItem.ContentFilesize = contentFilesize;
												ngMediaItem.ContentType = contentType;
												ngMediaItem.ContentMedium = contentMedium;
												ngMediaItem.ContentIsDefault = isDefault;
												ngMediaItem.ContentExpression = contentExpression;
												ngMediaItem.ContentBitrate = contentBitrate;
												ngMediaItem.ContentFramerate = contentFramerate;
												ngMediaItem.ContentSamplingrate = contentSamplingrate;
												ngMediaItem.ContentChannels = contentChannels;
												ngMediaItem.ContentDuration = contentDuration;
												ngMediaItem.ContentHeight = contentHeight;
												ngMediaItem.ContentWidth = contentWidth;
												ngMediaItem.ContentLang = contentLang;
												// Each media:content element adds one entry, in
												// document order.
												feedItem.Media.YahooMedia.Add(ngMediaItem);
                            
										} // if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "MEDIA:CONTENT")
										else if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "ENCLOSURE")   
											{  
												string enclosureUrl = String.Empty;
												long enclosureLength = -1;
												string enclosureType = String.Empty;
												// 0 is used when the state attribute is absent or
												// not an integer, and is cast to MediaState.
												int state = 0;

												// attributes

												while(xmlReader.MoveToNextAttribute())
												{
													if (xmlReader.Name.ToUpper() == "URL")
													{
														try 
														{
															enclosureUrl = xmlReader.Value.ToString();
														}
														catch {}
													}
													else if (xmlReader.Name.ToUpper() == "LENGTH")
													{
														try 
														{
															enclosureLength = Convert.ToInt64(xmlReader.Value.ToString());
														}
														catch {}
													}
													else if (xmlReader.Name.ToUpper() == "TYPE")
													{
														try 
														{
															enclosureType = xmlReader.Value.ToString();
														}
														catch {}
													}
													else if (xmlReader.Name.ToUpper() == "STATE")
													{
														try 
														{
															state = Convert.ToInt32(xmlReader.Value.ToString());
														}
														catch {}
													}
												}

												// If a media:content already created the holder, the
												// enclosure overwrites its url, length, type and
												// state instead of creating a new one.
												if (feedItem.Media == null) 
												{
													feed.HasMedia = true;	// uck
													
													feedItem.Media = new ngMedia(enclosureUrl, enclosureLength, enclosureType, (ngMediaFetch.MediaState) state);

												}
												else 
												{
													feedItem.Media.Url = enclosureUrl;
													feedItem.Media.Length = enclosureLength;
													feedItem.Media.Type = enclosureType;
													feedItem.Media.State = (ngMediaFetch.MediaState) state;
												}
												
																					

											} // if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "ENCLOSURE")

										} // while	
									 } // if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.ToUpper() == "ITEM")
								} 
							}
						}


					// Reached after the reader reaches the end of the file without an exception.
					return feed;
				}
			}
			catch (Exception)
			{
			}	
			finally 
			{
				// The reader is closed before the stream it wraps. Both run on every path,
				// including after a parse error.
				if (xmlReader != null)
				{
					xmlReader.Close();
				}
				if (sr != null)
				{
					sr.Close();
				}
			}

			// Reached when the file does not exist or after an exception, returning an empty or
			// partly filled feed.
			return feed;
		} // method

	}
}

/*
 * Decides whether a URL serves an OPML outline, a feed, or neither, and finds RSS or Atom feeds
 * advertised in an HTML page's link tags. GetUrlType first sends a HEAD request through
 * GetContentType and decides from the Content-Type header. Only for generic XML types does it
 * fetch the start of the body through GetResponseExcerpt and look for root-element markers.
 * GetFeeds reads a page up to its head section and pulls title and href from matching link tags
 * into ngFeed objects. GetOpmlDocument loads a URL as XML and returns its opml root, and no state
 * is shared between calls.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using ZalbeRio.NewsGatorAPI;
using System.Xml;
using System.Collections.Generic;

namespace FeedFinder
{
	public class Discovery
	{
		public enum UrlType { Feed, Opml, AutoDiscoveredFeeds, NoFeeds }
		/// <summary>
		/// Falls back to NoFeeds when the header is empty or matches no known type; network errors
		/// from either request reach the caller.
		/// </summary>
		public static UrlType GetUrlType(string url)
		{
			UrlType urlType = UrlType.NoFeeds;

			string contentType = GetContentType(url);
			if (contentType.Length > 0)
			{
				// OPML types are tested before plain XML because "text/xml+opml" also contains
				// "text/xml". Substring matching lets a value such as "text/xml; charset=utf-8"
				// still reach the generic XML branch.
				if ((contentType.IndexOf("text/xml+opml") >= 0) ||
					(contentType.IndexOf("text/x-opml") >= 0) ||
					(contentType.IndexOf("application/opml+xml") >= 0))
				{
					urlType = UrlType.Opml;
				}
				else if ((contentType.IndexOf("application/rss+xml") >= 0) ||
						 (contentType.IndexOf("application/atom+xml") >= 0))
				{
					urlType = UrlType.Feed;
				}
				else if ((contentType.IndexOf("text/xml") >= 0) ||
						 (contentType.IndexOf("application/xml") >= 0))
				{
					// Only about 512 bytes are read, since the root element that identifies an
					// OPML document or a feed is expected near the start.
					string excerpt = GetResponseExcerpt(url, 512);
					if (excerpt.IndexOf("<opml") >= 0)
					{
						urlType = UrlType.Opml;
					}
					else if ((excerpt.IndexOf("<feed") >= 0) ||
							 (excerpt.IndexOf("<rss") >= 0) ||
							 (excerpt.IndexOf("<rdf:RDF") >= 0) ||
						 	 (excerpt.IndexOf("http://www.w3.org/1999/02/22-rdf-syntax-ns#") >= 0) ||
						 	 (excerpt.IndexOf("http://purl.org/rss/1.0/") >= 0))
					{
						urlType = UrlType.Feed;
					}
				}
			}
			return urlType;
		}

		/// <summary>
		/// Returns roughly the first size bytes of the body, decoded as UTF-8 in 8-byte chunks.
		/// Because each read adds up to 8, the total can pass size by up to 7 bytes before the loop
		/// stops.
		/// </summary>
		private static string GetResponseExcerpt(string url, int size)
		{
			HttpWebRequest request = null;
			Stream responseStream = null;
			int responseLength = 0;
			int read = -1;
			string results = string.Empty;
			try
			{
				request = (HttpWebRequest)WebRequest.Create(url);
				request.Method = "GET";
				HttpWebResponse response = (HttpWebResponse)request.GetResponse();
				responseStream = response.GetResponseStream();
				Byte[] buffer = new Byte[8];
				StringBuilder sb = new StringBuilder();
				// An empty body makes this first read return 0, so nothing is appended, the loop
				// is skipped and an empty string is returned.
				read = responseStream.Read(buffer, 0, 8);
				responseLength += read;
				UTF8Encoding enc = new UTF8Encoding();
				string text = enc.GetString(buffer, 0, read);
				sb.Append(text);
				while (read > 0 && responseLength < size)
				{
					responseStream.Flush();
					read = responseStream.Read(buffer, 0, 8);
					responseLength += read;
					text = enc.GetString(buffer, 0, read);
					sb.Append(text);
				}
				results = sb.ToString();
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				// Each cleanup step has its own try so that a failing Abort does not prevent the
				// stream from being closed.
				try
				{
					if (request != null)
					{
						request.Abort();
						request = null;
					}
				}
				catch {}
				try
				{
					if (responseStream != null)
					{
						responseStream.Flush();
						responseStream.Close();
					}
				}
				catch {}
			}
			
			return results;
		}

		/// <summary>
		/// XmlDocument.Load fetches the URL itself. Setting XmlResolver to null stops it from
		/// resolving external DTDs or entities. SelectSingleNode("opml") yields null when the root
		/// element has another name, and the caller then gets null.
		/// </summary>
		public static XmlElement GetOpmlDocument(string url)
		{
			HttpWebRequest request = null;
			Stream responseStream = null;
			XmlElement element = null;
			try
			{
				XmlDocument document = new XmlDocument();
				document.XmlResolver = null;
				document.Load(url);
				element = (XmlElement)document.SelectSingleNode("opml");
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				try
				{
					if (request != null)
					{
						request.Abort();
						request = null;
					}
				}
				catch {}
				try
				{
					if (responseStream != null)
					{
						responseStream.Flush();
						responseStream.Close();
					}
				}
				catch {}
			}
			
			return element;
		}

		public static List<ngFeed> GetFeeds(string url)
		{
			HttpWebRequest request = null;
			Stream responseStream = null;
			int responseLength = 0;
			int read = -1;
			List<ngFeed> results = new List<ngFeed>();
			try
			{
				request = (HttpWebRequest)WebRequest.Create(url);
				request.Method = "GET";
				// Sends a browser-style User-Agent string and follows redirects, so the page is
				// read from its final location.
				request.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0b; Windows NT 6.0)";
				request.AllowAutoRedirect = true;
				
				HttpWebResponse response = (HttpWebResponse)request.GetResponse();
				responseStream = response.GetResponseStream();
				Byte[] buffer = new Byte[1024];
				StringBuilder sb = new StringBuilder();
				read = responseStream.Read(buffer, 0, 1024);
				responseLength += read;
				UTF8Encoding enc = new UTF8Encoding();
				string text = enc.GetString(buffer, 0, read);
				sb.Append(text);
				// Reading stops once the text contains "</head>" (case-sensitive) or the stream
				// ends. A page that only has "</HEAD>" is therefore read to the end.
				while (read > 0 && sb.ToString().IndexOf("</head>") < 0)
				{
					responseStream.Flush();
					read = responseStream.Read(buffer, 0, 1024);
					responseLength += read;
					text = enc.GetString(buffer, 0, read);
					sb.Append(text);
				}

				string html = sb.ToString();
				// Matches whole link tags with any attributes, for example <link rel="alternate"
				// type="application/rss+xml" title="News" href="/rss.xml" />, so their attributes
				// can be searched one by one.
				string linkExpression = "</?link+((\\s+\\w+(\\s*=\\s*(?:\".*?\"|'.*?'|[^'\">\\s]+))?)+\\s*|\\s*)/?>";
				Regex linkRegEx = new Regex(linkExpression, RegexOptions.Multiline | RegexOptions.IgnoreCase);
				foreach (Match linkRegExMatch in linkRegEx.Matches(html))
				{
					string typeExpression = "type+(\\s*=\\s*(?:\".*?\"|'.*?'|[^'\">\\s]+))";
					string titleExpression = "title+(\\s*=\\s*(?:\".*?\"|'.*?'|[^'\">\\s]+))";
					string hrefExpression = "href+(\\s*=\\s*(?:\".*?\"|'.*?'|[^'\">\\s]+))";
					string title = string.Empty;
					string link = string.Empty;
					Regex tagRegEx = new Regex(typeExpression, RegexOptions.Multiline | RegexOptions.IgnoreCase);
					Match typeRegExMatch = tagRegEx.Match(linkRegExMatch.Value);
					// Regex.Match returns an unsuccessful match with an empty Value rather than
					// null, so a tag without a type attribute fails the type test below and is
					// skipped.
					if (typeRegExMatch != null)
					{
						if (typeRegExMatch.Value.IndexOf("application/rss+xml") >= 0 ||
							typeRegExMatch.Value.IndexOf("application/atom+xml") >= 0)
						{
							tagRegEx = new Regex(titleExpression, RegexOptions.Multiline | RegexOptions.IgnoreCase);
							Match titleRegExMatch = tagRegEx.Match(linkRegExMatch.Value);
							if (titleRegExMatch != null)
							{
								// For the Value title="News", the text after '=' is "News" in
								// quotes; removing one leading and one trailing quote leaves News.
								int index = titleRegExMatch.Value.IndexOf('=');
								if (index >= 0)
								{
									title = titleRegExMatch.Value.Substring(index + 1);
									if (title.StartsWith("'") || title.StartsWith("\""))
										title = title.Remove(0, 1);
									if (title.EndsWith("'") || title.EndsWith("\""))
										title = title.Remove(title.Length - 1, 1);
								}
							}

							tagRegEx = new Regex(hrefExpression, RegexOptions.Multiline | RegexOptions.IgnoreCase);
							Match hrefRegExMatch = tagRegEx.Match(linkRegExMatch.Value);
							if (hrefRegExMatch != null)
							{
								int index = hrefRegExMatch.Value.IndexOf('=');
								if (index >= 0)
								{
									link = hrefRegExMatch.Value.Substring(index + 1);
									if (link.StartsWith("'") || link.StartsWith("\""))
										link = link.Remove(0, 1);
									if (link.EndsWith("'") || link.EndsWith("\""))
										link = link.Remove(link.Length - 1, 1);
								}
							}
							
							// A tag missing either a title or an href yields no feed. The href is
							// kept as written, so a relative value like /rss.xml is not resolved
							// against url.
							if (link.Length > 0 && title.Length > 0)
							{
								ngFeed feed = new ngFeed();
								feed.Title = title;
								feed.Link = link;
								results.Add(feed);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				try
				{
					if (request != null)
					{
						request.Abort();
						request = null;
					}
				}
				catch { }
				try
				{
					if (responseStream != null)
					{
						responseStream.Flush();
						responseStream.Close();
					}
				}
				catch { }
			}

			return results;
		}

		/// <summary>
		/// Sends a HEAD request and returns the Content-Type header, or an empty string if there is
		/// none. A failed request, such as a 404, throws to the caller.
		/// </summary>
		private static string GetContentType(string url)
		{
			HttpWebRequest request = null;
			HttpWebResponse response = null;
			string results = string.Empty;
			try
			{
				request = (HttpWebRequest)WebRequest.Create(url);
				request.Method = "HEAD";
				response = (HttpWebResponse)request.GetResponse();
				if (response.Headers["Content-Type"] != null)
					results = response.Headers["Content-Type"].ToString();
				response.Close();
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				if (response != null)
					response.Close();
			}
			return results;
		}
	}
}

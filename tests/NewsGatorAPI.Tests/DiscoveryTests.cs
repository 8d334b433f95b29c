/*
 * Exercises Discovery against a small in-process HTTP server that maps paths to fixed bodies,
 * content types and optional encodings. The nested Server is filled fluently with Add and starts
 * serving on a background thread in its constructor. Dispose closes the listener, which ends that
 * thread; DecompressedResponseTests reuses the class. The tests cover three things: classifying a
 * URL from its Content-Type or, failing that, its body; picking the titled feed links of a page;
 * and returning an OPML root only for OPML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using FeedFinder;
using Xunit;

namespace NewsGatorAPI.Tests
{
	/// <summary>
	/// FeedFinder.Discovery against pages served on 127.0.0.1.
	/// </summary>
	public class DiscoveryTests
	{
		const string Opml = "<?xml version=\"1.0\"?><opml version=\"1.1\"><head><title>L</title></head>"
			+ "<body><outline text=\"A\" xmlUrl=\"http://a.example/rss\"/></body></opml>";
		const string Rss = "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>F</title></channel></rss>";
		/// <summary>
		/// The page mixes a stylesheet link, double- and single-quoted feed links, a self-closing
		/// tag and an untitled feed link. Only the two titled feed links may come back.
		/// </summary>
		const string Page = "<html><head><title>Blog</title>"
			+ "<link rel=\"stylesheet\" type=\"text/css\" href=\"s.css\">"
			+ "<link rel=\"alternate\" type=\"application/rss+xml\" title=\"Posts\" href=\"http://blog.example/rss\">"
			+ "<link rel='alternate' type='application/atom+xml' title='Atom feed' href='/atom'/>"
			+ "<link rel=\"alternate\" type=\"application/rss+xml\" href=\"/untitled\">"
			+ "</head><body>Hello</body></html>";

		/// <summary>
		/// Serves fixed bodies by path on a free port of 127.0.0.1; HEAD gets the headers only.
		/// </summary>
		internal sealed class Server : IDisposable
		{
			readonly HttpListener listener = new HttpListener();
			/// <summary>
			/// Both maps are keyed by the path with a leading slash. types holds the content type
			/// at index 0 and the Content-Encoding at index 1, or null for none.
			/// </summary>
			readonly Dictionary<string, string[]> types = new Dictionary<string, string[]>();
			readonly Dictionary<string, byte[]> bodies = new Dictionary<string, byte[]>();
			public readonly string Url;

			public Server()
			{
				// HttpListener prefixes must end with a slash, so tests append paths without a
				// leading one.
				Url = "http://127.0.0.1:" + SyncFixture.FreePort() + "/";
				listener.Prefixes.Add(Url);
				listener.Start();
				new Thread(Serve) { IsBackground = true }.Start();
			}

			public Server Add(string path, string type, string body)
			{
				return Add(path, type, Encoding.UTF8.GetBytes(body), null);
			}

			public Server Add(string path, string type, byte[] body, string encoding)
			{
				types["/" + path] = new[] { type, encoding };
				bodies["/" + path] = body;
				return this;
			}

			void Serve()
			{
				while (true)
				{
					HttpListenerContext context;
					// GetContext throws once Dispose closes the listener, and returning here ends
					// the serving thread.
					try { context = listener.GetContext(); }
					catch { return; }
					HttpListenerResponse response = context.Response;
					string path = context.Request.Url.AbsolutePath;
					try
					{
						// Requests are answered one at a time on this thread; an unknown path gets
						// 404 with no body.
						if (!bodies.ContainsKey(path))
							response.StatusCode = 404;
						else
						{
							response.ContentType = types[path][0];
							if (types[path][1] != null)
								response.AddHeader("Content-Encoding", types[path][1]);
							if (context.Request.HttpMethod != "HEAD")
								response.OutputStream.Write(bodies[path], 0, bodies[path].Length);
						}
						response.Close();
					}
					catch
					{
						// the client may drop the connection once it has read enough
					}
				}
			}

			public void Dispose()
			{
				listener.Close();
			}
		}

		[Fact]
		public void GetUrlTypeFromContentTypeOrBody()
		{
			using (Server server = new Server()
				.Add("typed", "text/xml+opml", "x")
				.Add("x-opml", "text/x-opml", "x")
				.Add("opml-xml", "application/opml+xml", "x")
				.Add("rss", "application/rss+xml", "x")
				.Add("list.opml", "text/xml", Opml)
				.Add("feed.xml", "application/xml", Rss)
				.Add("page", "text/html", Page))
			{
				// The first three bodies are just "x", so only their OPML or RSS content type can
				// decide. list.opml and feed.xml have generic XML types, so their bodies decide.
				Assert.Equal(Discovery.UrlType.Opml, Discovery.GetUrlType(server.Url + "typed"));
				Assert.Equal(Discovery.UrlType.Opml, Discovery.GetUrlType(server.Url + "x-opml"));
				Assert.Equal(Discovery.UrlType.Opml, Discovery.GetUrlType(server.Url + "opml-xml"));
				Assert.Equal(Discovery.UrlType.Feed, Discovery.GetUrlType(server.Url + "rss"));
				Assert.Equal(Discovery.UrlType.Opml, Discovery.GetUrlType(server.Url + "list.opml"));
				Assert.Equal(Discovery.UrlType.Feed, Discovery.GetUrlType(server.Url + "feed.xml"));
				Assert.Equal(Discovery.UrlType.NoFeeds, Discovery.GetUrlType(server.Url + "page"));
				// An unknown path answers 404, which surfaces as a WebException instead of a
				// NoFeeds result.
				Assert.ThrowsAny<WebException>(() => Discovery.GetUrlType(server.Url + "missing"));
			}
		}

		[Fact]
		public void GetFeedsTakesTitledFeedLinksOfThePage()
		{
			using (Server server = new Server().Add("page", "text/html", Page))
			{
				var feeds = Discovery.GetFeeds(server.Url + "page");
				Assert.Equal(new[] { "Posts|http://blog.example/rss", "Atom feed|/atom" },
					feeds.Select(f => f.Title + "|" + f.Link));
			}
		}

		[Fact]
		public void GetOpmlDocumentReturnsOpmlRootOnly()
		{
			using (Server server = new Server().Add("list.opml", "text/xml", Opml).Add("feed.xml", "text/xml", Rss))
			{
				XmlElement opml = Discovery.GetOpmlDocument(server.Url + "list.opml");
				Assert.Equal("http://a.example/rss", opml.SelectSingleNode("body/outline/@xmlUrl").Value);
				Assert.Null(Discovery.GetOpmlDocument(server.Url + "feed.xml"));
			}
		}
	}
}

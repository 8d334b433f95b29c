/*
 * Checks the queue of post state changes held in Globals. The queue is written to posts0.dat and
 * read back into an empty Globals, then sent as one UpdatePostMetadata request. A local
 * HttpListener takes that single request, keeps its body and answers with an empty response. Sent
 * turns the captured body into the same "feed:post,Rstate,actions" text as the queue, so the
 * expected strings read like queue entries.
 */
using System.Net;
using System.Text;
using System.Xml;

namespace GoPPC.Tests
{
	public class ReadStateTests
	{
		/// <summary>
		/// The expected strings show where the counts land in the actions text: two click-throughs
		/// give "2;0;0" and emailed gives "0;0;1".
		/// </summary>
		private static ngFeedItem Item(string id, bool read, int clickThrus, bool emailed)
		{
			ngFeedItem item = new ngFeedItem();
			item.Id = id;
			item.Read = read;
			item.ClickThruCount = clickThrus;
			item.Emailed = emailed;
			return item;
		}

		/// <summary>
		/// Read marks queued in Globals survive a restart through posts0.dat and reach the service
		/// as FrmHome.UpdateReadState parses them: one entry per feed, the latest change of each
		/// post, read as state 1, and the user actions as queued.
		/// </summary>
		[Fact]
		public void QueuedReadStatesSurviveRestartAndReachTheService()
		{
			using (Home home = new Home())
			{
				Globals globals = home.Form.MyGlobals;
				globals.AddToUpdatedPosts("42", Item("p1", false, 0, false));
				globals.AddToUpdatedPosts("42", Item("p2", false, 0, false));
				globals.AddToUpdatedPosts("7", Item("p9", true, 0, true));
				// This second change to p1 replaces the first. The expected order puts p1 after p2
				// within feed 42's entry.
				globals.AddToUpdatedPosts("42", Item("p1", true, 2, false));
				home.Call("PersistPostStateChanges");
				// An empty Globals here means the restored queue can only have come from
				// posts0.dat.
				home.Form.MyGlobals = new Globals(10);
				home.Call("RestorePostStateChanges");

				int port = SyncFixture.FreePort();
				HttpListener service = new HttpListener();
				service.Prefixes.Add("http://127.0.0.1:" + port + "/");
				service.Start();
				XmlDocument request = new XmlDocument();
				Thread serve = new Thread(delegate()
				{
					// GetContext is called once, so the listener serves only the single request
					// that UpdateReadState sends.
					HttpListenerContext context = service.GetContext();
					request.Load(context.Request.InputStream);
					byte[] reply = Encoding.UTF8.GetBytes("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
						+ "<UpdatePostMetadataResponse xmlns=\"" + Sync.SoapNamespace + "\"/></soap:Body></soap:Envelope>");
					context.Response.ContentType = "text/xml; charset=utf-8";
					context.Response.OutputStream.Write(reply, 0, reply.Length);
					context.Response.Close();
				});
				serve.Start();
				try
				{
					home.Form.MySync = new Sync(null, "http://", "127.0.0.1:" + port, string.Empty);
					home.Call("UpdateReadState");
				}
				finally
				{
					// Join waits at most ten seconds; closing the listener then ends a GetContext
					// that is still waiting.
					serve.Join(10000);
					service.Close();
				}

				Assert.Equal("42:p2,R0,0;0;0 42:p1,R1,2;0;0 7:p9,R1,0;0;1", Sent(request));
				Assert.Empty(home.Form.MyGlobals.updatedPostsCollection);
				// A successful send empties the queue and removes posts0.dat, which lives beside
				// the Globals assembly.
				Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(typeof(Globals).Assembly.Location), "posts0.dat")));
			}
		}

		/// <summary>
		/// H21 offline: an exit whose send fails still writes the pending read marks to posts0.dat
		/// for the next start.
		/// </summary>
		[Fact]
		public void ExitWithTheServiceUnreachableKeepsTheMarks()
		{
			using (Home home = new Home())
			{
				home.Form.MyGlobals.AddToUpdatedPosts("42", Item("p1", true, 0, false));
				int port = SyncFixture.FreePort();
				// Nothing listens on this free port, so the send made during closing fails.
				home.Form.MySync = new Sync(null, "http://", "127.0.0.1:" + port, string.Empty);
				home.Call("FrmHome_Closing", home.Form, new System.ComponentModel.CancelEventArgs());

				home.Form.MyGlobals = new Globals(10);
				home.Call("RestorePostStateChanges");
				Assert.Equal("42:p1,R1,0;0;0", home.Queued());
			}
		}

		/// <summary>  The sent changes written back as "feed:post,state,actions" entries. </summary>
		private static string Sent(XmlDocument request)
		{
			StringBuilder sent = new StringBuilder();
			// Matching by local-name ignores the SOAP namespaces. Requiring an ID child keeps only
			// the feed and post items, skipping any element of the same name that only wraps them.
			foreach (XmlElement feed in request.SelectNodes("//*[local-name()='FeedMetadata'][*[local-name()='FeedID']]"))
			{
				foreach (XmlElement post in feed.SelectNodes(".//*[local-name()='PostMetadata'][*[local-name()='PostID']]"))
				{
					sent.Append(sent.Length > 0 ? " " : string.Empty).Append(feed.SelectSingleNode("*[local-name()='FeedID']").InnerText)
						.Append(':').Append(post.SelectSingleNode("*[local-name()='PostID']").InnerText)
						.Append(post.SelectSingleNode("*[local-name()='State']").InnerText == "1" ? ",R1," : ",R0,")
						.Append(post.SelectSingleNode("*[local-name()='UserActions']").InnerText);
				}
			}
			return sent.ToString();
		}
	}
}

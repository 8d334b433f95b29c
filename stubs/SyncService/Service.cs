// The stand-in's operations: every call of ZalbeRio.NewsGatorAPI.Sync, done on the state in Store for the
// user that the Basic authorization named. Business errors are thrown as exceptions, which
// SoapCore sends as SOAP faults (HTTP 500) with the message as faultstring. Flags that the
// program always sends with one value are taken and not used: GetNews' markRead and clippedOnly,
// UpdatePostMetadata's returnUnread and allFeeds, AddSubscription's notify, MergeSubscriptions'
// replace and CheckForUpdates' beta.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.AspNetCore.Http;

namespace SyncService
{
	public class Service : IFeedService, ISubscriptionService, IPostItemService, ILocationService, IUtilityService
	{
		private readonly Store store;
		private readonly IHttpContextAccessor context;

		public Service(Store store, IHttpContextAccessor context)
		{
			this.store = store;
			this.context = context;
		}

		private State State => store.State;

		private User Me => store.UserNamed((string)context.HttpContext.Items["user"]);

		private static InvalidOperationException Fault(string message) => new InvalidOperationException(message);

		/// <summary>
		/// The user's location of that name, made on first use.
		/// </summary>
		private Place PlaceOf(User user, string name)
		{
			name = (name ?? string.Empty).Trim();
			if (name.Length == 0) { throw Fault("No location was given."); }
			Place place = user.Locations.FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
			if (place == null) { user.Locations.Add(place = new Place { Id = State.NextId++, Name = name }); }
			return place;
		}

		private Subscription SubscriptionOf(User user, int feedId)
		{
			Subscription sub = user.Subscriptions.FirstOrDefault(s => s.FeedId == feedId);
			if (sub != null) { return sub; }
			throw Fault(State.Feeds.Any(f => f.Id == feedId) ? "You are not subscribed to feed " + feedId + "." : "Unknown feed " + feedId + ".");
		}

		private static long TokenValue(string token) => long.TryParse(token, out long value) ? value : 0;

		/// <summary>
		/// Fetches the feeds again and adds their new posts; a feed that can't be had keeps what it has.
		/// </summary>
		private void Refresh(IEnumerable<int> feedIds)
		{
			List<Feed> feeds;
			lock (store) { feeds = State.Feeds.Where(f => feedIds.Contains(f.Id)).ToList(); }
			foreach (Feed feed in feeds)
			{
				FetchedFeed fetched;
				try { fetched = Store.Fetch(feed.Url); }
				catch (InvalidOperationException) { continue; }
				lock (store) { store.Merge(feed, fetched); store.Save(); }
			}
		}

		#region Feed

		public XmlElement GetNews(string location, int feedId, bool unreadOnly, string syncToken, bool markRead, int maxPosts, bool clippedOnly, bool scrubHtml)
		{
			lock (store) { SubscriptionOf(Me, feedId); }
			Refresh(new[] { feedId });
			lock (store)
			{
				User me = Me;
				long since = TokenValue(syncToken);
				IEnumerable<Post> posts = State.Posts.Where(p => p.FeedId == feedId);
				if (since > 0) { posts = posts.Where(p => p.Seq > since || (me.Marks.TryGetValue(p.Id, out Mark m) && m.Seq > since)); }
				else if (unreadOnly) { posts = posts.Where(p => !me.IsRead(p.Id)); }
				posts = posts.OrderByDescending(p => p.PubDate);
				if (maxPosts > 0) { posts = posts.Take(maxPosts); }
				Feed feed = State.Feeds.First(f => f.Id == feedId);
				return Rss(me, feed.Title, posts, scrubHtml).DocumentElement;
			}
		}

		/// <summary>
		/// Posts as RSS 2.0 with the ng: elements the client reads, and the current token.
		/// </summary>
		private XmlDocument Rss(User me, string title, IEnumerable<Post> posts, bool scrubHtml)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement rss = doc.CreateElement("rss");
			rss.SetAttribute("version", "2.0");
			rss.SetAttribute("xmlns:ng", Ns.Rss);
			doc.AppendChild(rss);
			XmlElement channel = Add(rss, "channel", null);
			Add(channel, "title", title);
			Add(channel, "ng:token", State.Seq.ToString());
			foreach (Post post in posts)
			{
				XmlElement item = Add(channel, "item", null);
				Add(item, "title", post.Title ?? string.Empty);
				Add(item, "link", post.Link ?? string.Empty);
				string description = post.Description ?? string.Empty;
				if (scrubHtml)
				{
					description = Regex.Replace(description, @"<(script|style|iframe|object|embed)\b.*?(</\1\s*>|/>)", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
					description = Regex.Replace(description, @"\son\w+\s*=\s*(""[^""]*""|'[^']*'|[^\s>]+)", string.Empty, RegexOptions.IgnoreCase);
				}
				Add(item, "description", null).AppendChild(doc.CreateCDataSection(description.Replace("]]>", "]]&gt;")));
				Add(item, "pubDate", post.PubDate.ToString("r"));
				if (post.Author != null) { Add(item, "author", post.Author); }
				Add(item, "ng:postId", post.Id.ToString());
				Add(item, "ng:read", me.IsRead(post.Id) ? "true" : "false");
				Add(item, "ng:clipped", me.Clippings.Any(c => c.PostId == post.Id) ? "true" : "false");
				Add(item, "ng:scrubbed", scrubHtml ? "true" : "false");
				if (post.EnclosureUrl != null)
				{
					XmlElement enclosure = Add(item, "enclosure", null);
					enclosure.SetAttribute("url", post.EnclosureUrl);
					if (post.EnclosureLength != null) { enclosure.SetAttribute("length", post.EnclosureLength); }
					enclosure.SetAttribute("type", post.EnclosureType ?? string.Empty);
				}
				if (post.MediaContent != null)
				{
					XmlDocument media = new XmlDocument();
					media.LoadXml(post.MediaContent);
					item.AppendChild(doc.ImportNode(media.DocumentElement, true));
				}
			}
			return doc;
		}

		private static XmlElement Add(XmlElement parent, string name, string text)
		{
			XmlElement e = name.StartsWith("ng:") ? parent.OwnerDocument.CreateElement(name, Ns.Rss) : parent.OwnerDocument.CreateElement(name);
			if (text != null) { e.InnerText = text; }
			return (XmlElement)parent.AppendChild(e);
		}

		#endregion

		#region Subscription

		public XmlElement GetSubscriptionList(string location, string syncToken)
		{
			List<int> feedIds;
			lock (store) { feedIds = PlaceOf(Me, location).Feeds.ToList(); store.Save(); }
			Refresh(feedIds);
			lock (store)
			{
				User me = Me;
				Place place = PlaceOf(me, location);
				long since = TokenValue(syncToken);
				XmlDocument doc = new XmlDocument();
				XmlElement opml = doc.CreateElement("opml");
				opml.SetAttribute("version", "1.0");
				opml.SetAttribute("xmlns:ng", Ns.Opml);
				opml.SetAttribute("token", Ns.Opml, State.Seq.ToString());
				doc.AppendChild(opml);
				opml.AppendChild(doc.CreateElement("head")).AppendChild(doc.CreateElement("title")).InnerText = "subscriptions";
				XmlElement body = (XmlElement)opml.AppendChild(doc.CreateElement("body"));
				Dictionary<int, XmlElement> folders = new Dictionary<int, XmlElement> { [0] = body };
				foreach (Folder folder in me.Folders) { folders[folder.Id] = Outline(doc, folder.Name, folder.Id); }
				foreach (Folder folder in me.Folders) { (folders.TryGetValue(folder.ParentId, out XmlElement parent) ? parent : body).AppendChild(folders[folder.Id]); }
				foreach (Subscription sub in me.Subscriptions.Where(s => place.Feeds.Contains(s.FeedId)))
				{
					Feed feed = State.Feeds.First(f => f.Id == sub.FeedId);
					List<Post> posts = State.Posts.Where(p => p.FeedId == feed.Id).ToList();
					bool updated = since == 0 || sub.Seq > since
						|| posts.Any(p => p.Seq > since || (me.Marks.TryGetValue(p.Id, out Mark m) && m.Seq > since));
					int folderId = folders.ContainsKey(sub.FolderId) ? sub.FolderId : 0;
					XmlElement outline = Outline(doc, feed.Title, feed.Id);
					outline.SetAttribute("xmlUrl", feed.Url);
					outline.SetAttribute("folderId", Ns.Opml, folderId.ToString());
					outline.SetAttribute("unread", Ns.Opml, posts.Any(p => !me.IsRead(p.Id)) ? "true" : "false");
					outline.SetAttribute("updated", Ns.Opml, updated ? "true" : "false");
					folders[folderId].AppendChild(outline);
				}
				return opml;
			}
		}

		private static XmlElement Outline(XmlDocument doc, string title, int id)
		{
			XmlElement outline = doc.CreateElement("outline");
			outline.SetAttribute("title", title);
			outline.SetAttribute("text", title);
			outline.SetAttribute("id", Ns.Opml, id.ToString());
			return outline;
		}

		public int AddSubscription(string location, string url, int folderId, bool notify)
		{
			url = (url ?? string.Empty).Trim();
			Feed feed;
			lock (store)
			{
				FolderOf(Me, folderId);
				feed = State.Feeds.FirstOrDefault(f => f.Url == url);
			}
			if (feed == null)
			{
				FetchedFeed fetched = Store.Fetch(url);
				lock (store)
				{
					feed = State.Feeds.FirstOrDefault(f => f.Url == url);
					if (feed == null) { State.Feeds.Add(feed = new Feed { Id = State.NextId++, Url = url }); }
					store.Merge(feed, fetched);
				}
			}
			lock (store)
			{
				User me = Me;
				if (!me.Subscriptions.Any(s => s.FeedId == feed.Id)) { me.Subscriptions.Add(new Subscription { FeedId = feed.Id, FolderId = folderId, Seq = ++State.Seq }); }
				Place place = PlaceOf(me, location);
				if (!place.Feeds.Contains(feed.Id)) { place.Feeds.Add(feed.Id); }
				store.Save();
				return feed.Id;
			}
		}

		private static void FolderOf(User user, int folderId)
		{
			if (folderId != 0 && !user.Folders.Any(f => f.Id == folderId)) { throw Fault("Unknown folder " + folderId + "."); }
		}

		/// <summary>
		/// Subscribes to each outline's xmlUrl; an outline without one is a folder for those inside it.
		/// </summary>
		public void MergeSubscriptions(string location, XmlElement opml, bool replace)
		{
			List<string> failed = new List<string>();
			int feeds = 0;
			void Walk(XmlElement parent, int folderId)
			{
				foreach (XmlElement outline in parent.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "outline"))
				{
					string url = outline.GetAttribute("xmlUrl");
					if (url.Length > 0)
					{
						feeds++;
						try { AddSubscription(location, url, folderId, false); }
						catch (InvalidOperationException e) { failed.Add(e.Message); }
					}
					else
					{
						string name = outline.GetAttribute("text");
						Walk(outline, CreateFeedFolder(name.Length > 0 ? name : outline.GetAttribute("title"), folderId));
					}
				}
			}
			XmlElement body = opml?.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "body");
			if (body == null) { throw Fault("That is not an OPML document."); }
			Walk(body, 0);
			if (feeds == 0) { throw Fault("The OPML document lists no feeds."); }
			if (failed.Count > 0) { throw Fault(string.Join(" ", failed)); }
		}

		public void RemoveSubscriptionFromGo(string location, int feedId)
		{
			lock (store)
			{
				Place place = PlaceOf(Me, location);
				if (!place.Feeds.Remove(feedId)) { throw Fault("Feed " + feedId + " is not in location " + place.Name + "."); }
				store.Save();
			}
		}

		public void DeleteSubscription(int feedId)
		{
			lock (store)
			{
				User me = Me;
				me.Subscriptions.Remove(SubscriptionOf(me, feedId));
				foreach (Place place in me.Locations) { place.Feeds.Remove(feedId); }
				store.Save();
			}
		}

		/// <summary>
		/// The id of the folder of that name under the parent (0 is the root), made if missing.
		/// </summary>
		public int CreateFeedFolder(string name, int parentFolderId)
		{
			lock (store)
			{
				User me = Me;
				name = (name ?? string.Empty).Trim();
				if (name.Length == 0) { throw Fault("A folder needs a name."); }
				FolderOf(me, parentFolderId);
				Folder folder = me.Folders.FirstOrDefault(f => f.ParentId == parentFolderId && f.Name == name);
				if (folder == null) { me.Folders.Add(folder = new Folder { Id = State.NextId++, Name = name, ParentId = parentFolderId }); }
				store.Save();
				return folder.Id;
			}
		}

		#endregion

		#region PostItem

		/// <summary>
		/// Applies the read bits (unknown posts are skipped) and answers, for every feed of the
		/// location, the posts unread on the service.
		/// </summary>
		public FeedMetadata[] UpdatePostMetadata(string location, FeedMetadata[] feeds, bool returnUnread, bool allFeeds)
		{
			lock (store)
			{
				User me = Me;
				foreach (PostMetadata change in (feeds ?? new FeedMetadata[0]).SelectMany(f => f.PostMetadata ?? new PostMetadata[0]))
				{
					if (!long.TryParse(change.PostID, out long postId) || !State.Posts.Any(p => p.Id == postId)) { continue; }
					bool read = change.State == 1;
					if (read && !me.IsRead(postId)) { State.Views.Add(new View { PostId = postId, When = DateTime.UtcNow }); }
					if (me.IsRead(postId) != read || !me.Marks.ContainsKey(postId)) { me.Marks[postId] = new Mark { Read = read, Seq = ++State.Seq }; }
				}
				List<int> feedIds = PlaceOf(me, location).Feeds;
				store.Save();
				return feedIds.Select(id => new FeedMetadata
				{
					FeedID = id.ToString(),
					PostMetadata = State.Posts.Where(p => p.FeedId == id && !me.IsRead(p.Id))
						.Select(p => new PostMetadata { PostID = p.Id.ToString(), State = 0, StateSpecified = true, UserActions = string.Empty }).ToArray(),
				}).ToArray();
			}
		}

		public void ClipPosts(ClippedPost[] posts)
		{
			lock (store)
			{
				User me = Me;
				foreach (ClippedPost clip in posts ?? new ClippedPost[0])
				{
					if (clip.FolderId != 0) { throw Fault("Unknown clippings folder " + clip.FolderId + "."); }
					if (!long.TryParse(clip.PostId, out long postId) || !State.Posts.Any(p => p.Id == postId)) { continue; }
					if (!me.Clippings.Any(c => c.PostId == postId)) { me.Clippings.Add(new Clipping { PostId = postId, FolderId = clip.FolderId }); }
				}
				store.Save();
			}
		}

		/// <summary>
		/// The clippings folders: the root "Clippings", id 0.
		/// </summary>
		public XmlElement GetClippingsFolders()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<opml version=\"1.0\" xmlns:ng=\"" + Ns.Opml + "\"><body><outline title=\"Clippings\" text=\"Clippings\" ng:id=\"0\" ng:feed=\"false\"/></body></opml>");
			return doc.DocumentElement;
		}

		/// <summary>
		/// "Sends" the post by appending it to outbox.txt in the data folder.
		/// </summary>
		public void SendPost(long postId, string title, string comments, string recipients, string channel)
		{
			lock (store)
			{
				Post post = State.Posts.FirstOrDefault(p => p.Id == postId);
				if (post == null) { throw Fault("Unknown post " + postId + "."); }
				string[] to = (recipients ?? string.Empty).Split(';').Select(r => r.Trim()).Where(r => r.Length > 0).ToArray();
				if (to.Length == 0) { throw Fault("No recipients were given."); }
				File.AppendAllText(Path.Combine(store.DataFolder, "outbox.txt"),
					"Date: " + DateTime.UtcNow.ToString("r") + "\nFrom: " + Me.Name + "\nTo: " + string.Join("; ", to) + "\nChannel: " + channel
					+ "\nSubject: " + title + "\nLink: " + post.Link + "\n\n" + comments + "\n\n");
			}
		}

		#endregion

		#region Location

		public Location[] GetLocations()
		{
			lock (store) { return Me.Locations.Select(l => new Location { id = l.Id, name = l.Name }).ToArray(); }
		}

		public int CreateLocation(string name)
		{
			lock (store)
			{
				int id = PlaceOf(Me, name).Id;
				store.Save();
				return id;
			}
		}

		#endregion

		#region Utility

		/// <summary>
		/// "" when version is not older than the version the service was started with, else a
		/// message naming that version.
		/// </summary>
		public string CheckForUpdates(string product, string version, string beta)
		{
			if (!Version.TryParse(version, out Version given)) { throw Fault("'" + version + "' is not a version number."); }
			return given < store.Latest ? product + " " + store.Latest + " is available." : string.Empty;
		}

		/// <summary>
		/// "feeds": the known feeds whose title, description or URL hold the text, as OPML;
		/// "posts": the posts whose title or text hold it, as RSS.
		/// </summary>
		public string Search(string type, string text, int max)
		{
			bool Holds(string s) => s != null && s.Contains(text ?? string.Empty, StringComparison.OrdinalIgnoreCase);
			lock (store)
			{
				int take = max > 0 ? max : int.MaxValue;
				if (type == "posts")
				{
					return Rss(Me, "Search", State.Posts.Where(p => Holds(p.Title) || Holds(p.Description)).OrderByDescending(p => p.PubDate).Take(take), true).OuterXml;
				}
				if (type != "feeds") { throw Fault("Unknown search type '" + type + "'."); }
				XmlDocument doc = new XmlDocument();
				XmlElement body = (XmlElement)doc.AppendChild(doc.CreateElement("opml")).AppendChild(doc.CreateElement("body"));
				doc.DocumentElement.SetAttribute("version", "1.0");
				foreach (Feed feed in State.Feeds.Where(f => Holds(f.Title) || Holds(f.Description) || Holds(f.Url)).Take(take))
				{
					XmlElement outline = (XmlElement)body.AppendChild(doc.CreateElement("outline"));
					outline.SetAttribute("title", feed.Title);
					outline.SetAttribute("description", feed.Description);
					outline.SetAttribute("xmlUrl", feed.Url);
				}
				return doc.OuterXml;
			}
		}

		/// <summary>
		/// The posts read most often between start and end, most read first.
		/// </summary>
		public XmlElement GetHighlyViewedPosts(int max, DateTime start, DateTime end, bool scrubHtml)
		{
			DateTime from = start.ToUniversalTime(), to = end.ToUniversalTime();
			lock (store)
			{
				IEnumerable<Post> posts = State.Views.Where(v => v.When >= from && v.When <= to).GroupBy(v => v.PostId)
					.OrderByDescending(g => g.Count()).Select(g => State.Posts.First(p => p.Id == g.Key));
				return Rss(Me, "Top posts", max > 0 ? posts.Take(max) : posts, scrubHtml).DocumentElement;
			}
		}

		#endregion
	}
}

// The stand-in's state: accounts, locations, folders, subscriptions, posts, read
// state, clippings and reads, kept in memory and saved to state.json in the data folder; and the
// fetching of subscribed feeds (RSS 2.0 or Atom) from their URLs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Xml;
using System.Xml.Linq;

namespace SyncService
{
	public class Feed
	{
		public int Id { get; set; }
		public string Url { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
	}

	public class Post
	{
		public long Id { get; set; }
		public int FeedId { get; set; }
		public string Key { get; set; }
		public string Title { get; set; }
		public string Link { get; set; }
		public string Description { get; set; }
		public DateTime PubDate { get; set; }
		public string Author { get; set; }
		public string EnclosureUrl { get; set; }
		public string EnclosureLength { get; set; }
		public string EnclosureType { get; set; }
		/// <summary>  The item's media:content element as fetched (Yahoo Media RSS), or null. </summary>
		public string MediaContent { get; set; }
		public long Seq { get; set; }
	}

	public class Place
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public List<int> Feeds { get; set; } = new List<int>();
	}

	public class Folder
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public int ParentId { get; set; }
	}

	public class Subscription
	{
		public int FeedId { get; set; }
		public int FolderId { get; set; }
		public long Seq { get; set; }
	}

	/// <summary>
	/// A post's read bit for a user, and the change that set it.
	/// </summary>
	public class Mark
	{
		public bool Read { get; set; }
		public long Seq { get; set; }
	}

	public class Clipping
	{
		public long PostId { get; set; }
		public int FolderId { get; set; }
	}

	/// <summary>
	/// A post turning read, counted by the top posts.
	/// </summary>
	public class View
	{
		public long PostId { get; set; }
		public DateTime When { get; set; }
	}

	public class User
	{
		public string Name { get; set; }
		public List<Place> Locations { get; set; } = new List<Place>();
		public List<Folder> Folders { get; set; } = new List<Folder>();
		public List<Subscription> Subscriptions { get; set; } = new List<Subscription>();
		public Dictionary<long, Mark> Marks { get; set; } = new Dictionary<long, Mark>();
		public List<Clipping> Clippings { get; set; } = new List<Clipping>();

		public bool IsRead(long postId) => Marks.TryGetValue(postId, out Mark m) && m.Read;
	}

	/// <summary>
	/// Everything the service keeps. Ids of folders, feeds and locations come from one sequence so
	/// they never collide; Seq counts changes and its values are the sync tokens.
	/// </summary>
	public class State
	{
		public int NextId { get; set; } = 1;
		public long NextPostId { get; set; } = 100001;
		public long Seq { get; set; }
		public List<Feed> Feeds { get; set; } = new List<Feed>();
		public List<Post> Posts { get; set; } = new List<Post>();
		public List<User> Users { get; set; } = new List<User>();
		public List<View> Views { get; set; } = new List<View>();
	}

	/// <summary>
	/// A feed document as read from its URL.
	/// </summary>
	public class FetchedFeed
	{
		public string Title;
		public string Description;
		public List<Post> Items = new List<Post>();
	}

	public class Store
	{
		private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
		private static readonly XNamespace atom = "http://www.w3.org/2005/Atom";
		private static readonly XNamespace dc = "http://purl.org/dc/elements/1.1/";
		private static readonly XNamespace content = "http://purl.org/rss/1.0/modules/content/";
		private static readonly XNamespace media = "http://search.yahoo.com/mrss/";
		private readonly string statePath;
		private readonly Dictionary<string, string> accounts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public State State { get; }
		public string DataFolder { get; }
		public Version Latest { get; }

		/// <summary>
		/// accountsFile holds one "user password" a line; '#' starts a comment.
		/// </summary>
		public Store(string dataFolder, string accountsFile, Version latest)
		{
			DataFolder = dataFolder;
			Latest = latest;
			Directory.CreateDirectory(dataFolder);
			foreach (string line in File.ReadAllLines(accountsFile))
			{
				string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 2 && !parts[0].StartsWith("#")) { accounts[parts[0]] = parts[1]; }
			}
			statePath = Path.Combine(dataFolder, "state.json");
			State = File.Exists(statePath) ? JsonSerializer.Deserialize<State>(File.ReadAllText(statePath)) : new State();
		}

		public void Save()
		{
			File.WriteAllText(statePath + ".tmp", JsonSerializer.Serialize(State));
			File.Move(statePath + ".tmp", statePath, true);
		}

		/// <summary>
		/// The account name for a Basic authorization header, or null. The name may come as
		/// Org\user or domain\user: the part after the last backslash counts.
		/// </summary>
		public string Authenticate(string header)
		{
			if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) { return null; }
			string pair;
			try { pair = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())); }
			catch (FormatException) { return null; }
			int colon = pair.IndexOf(':');
			if (colon < 0) { return null; }
			string name = pair.Substring(0, colon);
			name = name.Substring(name.LastIndexOf('\\') + 1);
			return accounts.TryGetValue(name, out string password) && password == pair.Substring(colon + 1) ? name : null;
		}

		public User UserNamed(string name)
		{
			User user = State.Users.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));
			if (user == null) { State.Users.Add(user = new User { Name = name }); }
			return user;
		}

		/// <summary>
		/// Reads the feed at url; throws with a readable message when it can't be had or is no
		/// RSS 2.0 or Atom document.
		/// </summary>
		public static FetchedFeed Fetch(string url)
		{
			if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
			{
				throw new InvalidOperationException("'" + url + "' is not a web address.");
			}
			string text;
			try { text = http.GetStringAsync(uri).GetAwaiter().GetResult(); }
			catch (Exception e) { throw new InvalidOperationException("Could not fetch " + url + ": " + e.Message); }
			XElement root;
			try
			{
				using (XmlReader reader = XmlReader.Create(new StringReader(text), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
				{
					root = XDocument.Load(reader).Root;
				}
			}
			catch (XmlException) { root = null; }
			FetchedFeed feed = new FetchedFeed();
			if (root != null && root.Name == "rss" && root.Element("channel") != null)
			{
				XElement channel = root.Element("channel");
				feed.Title = (string)channel.Element("title");
				feed.Description = (string)channel.Element("description");
				foreach (XElement item in channel.Elements("item"))
				{
					XElement enclosure = item.Element("enclosure");
					Post post = new Post
					{
						Title = (string)item.Element("title"),
						Link = (string)item.Element("link"),
						Description = (string)item.Element(content + "encoded") ?? (string)item.Element("description"),
						PubDate = Date((string)item.Element("pubDate")),
						Author = (string)item.Element("author") ?? (string)item.Element(dc + "creator"),
						EnclosureUrl = (string)enclosure?.Attribute("url"),
						EnclosureLength = (string)enclosure?.Attribute("length"),
						EnclosureType = (string)enclosure?.Attribute("type"),
						MediaContent = item.Element(media + "content")?.ToString(SaveOptions.DisableFormatting),
					};
					post.Key = (string)item.Element("guid") ?? post.Link ?? post.Title;
					feed.Items.Add(post);
				}
			}
			else if (root != null && root.Name == atom + "feed")
			{
				feed.Title = (string)root.Element(atom + "title");
				feed.Description = (string)root.Element(atom + "subtitle");
				foreach (XElement entry in root.Elements(atom + "entry"))
				{
					XElement link = entry.Elements(atom + "link").FirstOrDefault(l => ((string)l.Attribute("rel") ?? "alternate") == "alternate");
					XElement enclosure = entry.Elements(atom + "link").FirstOrDefault(l => (string)l.Attribute("rel") == "enclosure");
					XElement body = entry.Element(atom + "content") ?? entry.Element(atom + "summary");
					Post post = new Post
					{
						Title = (string)entry.Element(atom + "title"),
						Link = (string)link?.Attribute("href"),
						Description = body == null ? null : body.HasElements ? string.Concat(body.Elements().Nodes()) : body.Value,
						PubDate = Date((string)entry.Element(atom + "published") ?? (string)entry.Element(atom + "updated")),
						Author = (string)entry.Element(atom + "author")?.Element(atom + "name"),
						EnclosureUrl = (string)enclosure?.Attribute("href"),
						EnclosureLength = (string)enclosure?.Attribute("length"),
						EnclosureType = (string)enclosure?.Attribute("type"),
					};
					post.Key = (string)entry.Element(atom + "id") ?? post.Link ?? post.Title;
					feed.Items.Add(post);
				}
			}
			else
			{
				throw new InvalidOperationException(url + " is not a feed: it holds no RSS 2.0 or Atom document.");
			}
			return feed;
		}

		private static DateTime Date(string text)
		{
			return DateTimeOffset.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out DateTimeOffset d)
				? d.UtcDateTime : DateTime.UtcNow;
		}

		/// <summary>
		/// Adds the fetched posts that the feed lacks, each with a new id, and takes the feed's
		/// title and description. Call with the state locked.
		/// </summary>
		public void Merge(Feed feed, FetchedFeed fetched)
		{
			feed.Title = string.IsNullOrWhiteSpace(fetched.Title) ? feed.Url : fetched.Title.Trim();
			feed.Description = fetched.Description ?? string.Empty;
			HashSet<string> known = new HashSet<string>(State.Posts.Where(p => p.FeedId == feed.Id).Select(p => p.Key));
			foreach (Post post in fetched.Items)
			{
				if (post.Key == null || !known.Add(post.Key)) { continue; }
				post.Id = State.NextPostId++;
				post.FeedId = feed.Id;
				post.Seq = ++State.Seq;
				State.Posts.Add(post);
			}
		}
	}
}

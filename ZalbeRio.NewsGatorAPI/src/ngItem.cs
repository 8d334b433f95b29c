using System;
using System.Collections;

namespace ZalbeRio.NewsGatorAPI
{
	/// <summary>
	/// One post of a feed. ngFeedItem and ngRiverItem add to it; ngItemCollection keys items by Id.
	/// </summary>
	public class ngItem
	{
		#region Properties
		public string Id {
			get {return id;}
			set {id = value;}
		}

		public string Title {
			get {return title;}
			set {title = value;}
		}

		public string Link {
			get {return link;}
			set {link = value;}
		}

		public string Description {
			get {return description;}
			set {description = value;}
		}

		public string Author {
			get {return author;}
			set {author = value;}
		}

		public string Category {
			get {return category;}
			set {category = value;}
		}

		public string ParentId {
			get {return parentId;}
			set {parentId = value;}
		}

		public string NGRating {
			get {return ngRating;}
			set {ngRating = value;}
		}

		public DateTime PubDate {
			get {return pubDate;}
			set {pubDate = value;}
		}

		public bool Read {
			get {return read;}
			set {read = value;}
		}

		public bool Clipped {
			get {return clipped;}
			set {clipped = value;}
		}

		public bool Scrubbed {
			get {return scrubbed;}
			set {scrubbed = value;}
		}

		public bool DirtyFlag {
			get {return dirtyFlag;}
			set {dirtyFlag = value;}
		}

		public bool Emailed {
			get {return emailed;}
			set {emailed = value;}
		}

		public int CommentCount {
			get {return commentCount;}
			set {commentCount = value;}
		}

		public int EnclosureViewCount {
			get {return enclosureViewCount;}
			set {enclosureViewCount = value;}
		}

		public int ClickThruCount {
			get {return clickThruCount;}
			set {clickThruCount = value;}
		}

		public ngMedia Media {
			get {return media;}
			set {media = value;}
		}

		public Hashtable OptionalElements {
			get {return optionalElements;}
			set {optionalElements = value;}
		}
		#endregion

		#region Class Level Variables
		private string id;
		private string title;
		private string link;
		private string description;
		private string author;
		private string category;
		private string parentId;
		private string ngRating;
		private DateTime pubDate;
		private bool read;
		private bool clipped;
		private bool scrubbed;
		private bool dirtyFlag;
		private bool emailed;
		private int commentCount;
		private int enclosureViewCount;
		private int clickThruCount;
		private ngMedia media;
		private Hashtable optionalElements;
		#endregion

		#region Constructors
		/// <summary>
		/// Strings start empty, so an item without a post id is known by Id == String.Empty and
		/// Title and Description can be read without a null check. Media stays null until the post
		/// has an enclosure; OptionalElements holds extra XmlNodes written back verbatim.
		/// </summary>
		public ngItem() {
			id = String.Empty;
			title = String.Empty;
			link = String.Empty;
			description = String.Empty;
			author = String.Empty;
			category = String.Empty;
			parentId = String.Empty;
			ngRating = String.Empty;
			pubDate = DateTime.MinValue;
			media = null;
			optionalElements = new Hashtable();
		}
		#endregion
	}
}

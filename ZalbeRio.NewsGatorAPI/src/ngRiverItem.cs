/*
 * An ngItem that also carries the title and id of the feed it came from, plus a Persist flag.
 * ngRiver creates these when it merges feeds.
 */
using System;

namespace ZalbeRio.NewsGatorAPI
{
	/// <summary>
	/// Summary description for ngRiverItem.
	/// </summary>
	public class ngRiverItem : ngItem
	{
		#region Properties
		public string FeedTitle {
			get {return feedTitle;}
			set {feedTitle = value;}
		}

		public int FeedId{
			get {return feedId;}
			set {feedId=value;}
		}

		public bool Persist {
			get {return persist;}
			set {persist=value;}
		}
		#endregion

		#region Class Level Variables
		private string feedTitle;		
		private int feedId;
		private bool persist;
		#endregion


		#region Constructors
		/// <summary>
		/// Starts with an empty feed title, feed id 0 and Persist false.
		/// </summary>
		public ngRiverItem() {
			feedTitle = String.Empty;
			feedId = 0;
			persist = false;
		}
		#endregion
	}
}

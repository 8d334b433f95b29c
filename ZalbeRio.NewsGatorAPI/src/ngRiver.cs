/*
 * Builds one date-ordered "river" of ngRiverItem copies from the items of any number of feeds.
 * AddFeed copies each feed item and inserts it at a position found by scanning the river from the
 * start. SortRiver returns a separately sorted copy and leaves the river itself unchanged.
 */
using System;
using System.Collections;

namespace ZalbeRio.NewsGatorAPI
{
	/// <summary>
	/// Summary description for ngRiver.
	/// </summary>
	public class ngRiver
	{
		#region Properties

		public ngItemCollection RiverOfNews	{
			get { return riverOfNews; }
			set { riverOfNews = value; }
		}
		#endregion

		#region Class Level Variables
		private ngItemCollection riverOfNews;
		#endregion 

		#region Constructors
		public ngRiver() {
			riverOfNews = new ngItemCollection();
		}
		#endregion
		#region Class Methods
		public void AddFeed (ngFeed feed, bool sortPostsDescendingDate) {											
      
			foreach (ngFeedItem item in feed.FeedItems) {
				ngRiverItem newRiverItem = new ngRiverItem ();
				newRiverItem.FeedTitle = feed.Title.Trim();
				newRiverItem.FeedId = feed.Id;
				newRiverItem.Id = item.Id;
				newRiverItem.PubDate = item.PubDate;
				newRiverItem.Title = item.Title.Trim(); 
				newRiverItem.Link = item.Link;
				newRiverItem.Description = item.Description.Trim();
				newRiverItem.Read = item.Read;

				// sorting to maintain chronology.
				// sorting current set of items (based on posts) - stored in the river
				int insertAt=0;
				// In descending order, the new item goes before the first item that is not newer
				// than it, so it lands ahead of any item with the same date. In ascending order,
				// it goes after every item that is not later than it.
				if ( sortPostsDescendingDate ) {
					foreach (ngRiverItem riverItem in riverOfNews) {
						if ( newRiverItem.PubDate >= riverItem.PubDate ) {
							break;
						}
						insertAt++;
					}
				}
				else {
				    foreach (ngRiverItem riverItem in riverOfNews) {
						if ( newRiverItem.PubDate < riverItem.PubDate ) {
							break;
						}
						insertAt++;
				    }
				}
				// ngItemCollection.Insert ignores an Id that is already present, so adding the
				// same feed again adds nothing.
				riverOfNews.Insert (insertAt, newRiverItem);
			}
		}

		/// <summary>
		/// Copies the river into a new ArrayList and sorts only that copy.
		/// </summary>
		public ArrayList SortRiver () {
			ArrayList newList = new ArrayList ();

			foreach (ngRiverItem riverItem in riverOfNews) {
				newList.Add ( riverItem );
			}

			RiverItemComparer comparer = new RiverItemComparer ();
			newList.Sort ( comparer );
			return newList;
		}

		#endregion
	}

	public class RiverItemComparer : IComparer {
		#region IComparer Members

		int IComparer.Compare(object x, object y) {
			int result = 0;
			// The result is the gap y minus x in whole hours, so newer items come first. For
			// example, x at 10:00 and y at 12:00 gives 2, which puts x after y. Gaps under about
			// half an hour round to 0.
			result = Convert.ToInt32 ( ((ngRiverItem)y).PubDate.Subtract ( ((ngRiverItem)x).PubDate).TotalHours );
			//When the dates are equal, fall back to a case insensitive compare of the feed ids.
			if (result == 0 ) {
				// FeedId is an int, so the comparison is numeric, and because y comes first,
				// higher feed ids sort first.
				result = new CaseInsensitiveComparer().Compare(((ngRiverItem)y).FeedId, ((ngRiverItem)x).FeedId);
			}

			return result ;
		}

		#endregion
	}
}

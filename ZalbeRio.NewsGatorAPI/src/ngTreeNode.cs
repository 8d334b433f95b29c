/*
 * A Windows Forms tree node that carries feed or folder data: its ids, unread and total counts, a
 * title, flags for deletion, a full fetch and being a feed, and a fetch state.
 */
using System;
using System.Windows;
using System.Windows.Forms;

namespace ZalbeRio.NewsGatorAPI
{
	/// <summary>
	/// Summary description for ngTreeNode.
	/// </summary>
	public class ngTreeNode : TreeNode
	{
		#region Properties
		
		public FetchedState Fetched {
			get { return fetched; }
			set { fetched = value; }
		}

		public bool Delete {
			get { return delete; }
			set { delete = value; }
		}

		public bool DoFullFetch {
			get { return doFullFetch; }
			set { doFullFetch = value; }
		}

		public bool Feed {
			get { return feed; }
			set { feed = value; }
		}

		public int Id {
			get { return id; }
			set { id = value; }
		}

		public int FolderId {
			get { return folderId; }
			set { folderId = value; }
		}

		public int UnreadCount {
			get { return unreadCount; }
			set { unreadCount = value; }
		}

		public int TotalCount {
			get { return totalCount; }
			set { totalCount = value; }
		}

		public string Title {
			get { return title; }
			set { title = value; }
		}
		#endregion

		#region Lcoal Enumerators
		/// <summary>
		/// NOT_FETCHED is a new feed node, not yet queued; FETCHING one waiting for or in its
		/// fetch. The integer values are written to folders.opml.
		/// </summary>
		public enum FetchedState {
			/// <summary>
			/// The values are numbered explicitly, so changing a number changes how stored values
			/// read back.
			/// </summary>
			NOT_FETCHED=0, FETCHING=1, FETCHED=2, FETCH_FAILED=3, FETCHED_NO_UNREAD=4, MEDIA_FETCHED=5}
		#endregion
		#region Class Level Variables

		/// <summary>
		/// Nodes start as NOT_FETCHED; the constructor does not change this.
		/// </summary>
		private ngTreeNode.FetchedState fetched = FetchedState.NOT_FETCHED;
		private bool delete;

		private bool doFullFetch;
		private bool feed;
		private int id;
		private int folderId;
		private int unreadCount;
		private int totalCount;
		private string title;
		#endregion

		#region Constructors
		/// <summary>
		/// doFullFetch is not set here, so it keeps the field default of false, as all the other
		/// flags do.
		/// </summary>
		public ngTreeNode() {
			delete = false;
			feed = false;
			unreadCount = 0;
			totalCount = 0;
			id = 0;
			folderId = 0;
			title = String.Empty;
		}
		#endregion
	}
}

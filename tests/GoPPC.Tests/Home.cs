namespace GoPPC.Tests
{
	/// <summary>
	/// A FrmHome built as Main builds it, with the globals and settings its first activation would
	/// set, and a temporary feed storage folder.
	/// </summary>
	public class Home : IDisposable
	{
		public readonly FrmHome Form;
		public readonly string FeedStorage;

		public Home()
		{
			FeedStorage = Path.Combine(Path.GetTempPath(), "goppc-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(FeedStorage);
			Form = new FrmHome();
			Form.MySettings.Fetch();
			Form.MySettings.SetSetting("FeedStorage", FeedStorage);
			Form.MyGlobals = new Globals(10);
		}

		/// <summary>  Calls a method of FrmHome, picked by name and argument count. </summary>
		public object Call(string method, params object[] args)
		{
			return Jobs.Call(Form, method, args);
		}

		public T Field<T>(string name)
		{
			return Jobs.Field<T>(Form, name);
		}

		public TreeView Tree
		{
			get { return Field<TreeView>("treFeeds"); }
		}

		/// <summary>  The node of the tree with this title, searched depth first. </summary>
		public ngTreeNode Node(string title)
		{
			return Find(Tree.Nodes, title);
		}

		private static ngTreeNode Find(TreeNodeCollection nodes, string title)
		{
			foreach (ngTreeNode node in nodes)
			{
				ngTreeNode found = node.Title == title ? node : Find(node.Nodes, title);
				if (found != null) { return found; }
			}
			return null;
		}

		/// <summary>
		/// Waits for the fetch worker to end: it hands back the Sync key and reopens the auto-sync
		/// gate (the start from the cache gives the key back at once).
		/// </summary>
		public void Synced()
		{
			Jobs.Until(delegate { return Field<MenuItem>("mnuSync").Text == "Sync" && Field<ManualResetEvent>("autoSyncEvent").WaitOne(0); });
		}

		/// <summary>  The read marks queued for the service, "feed:post,state,actions" each. </summary>
		public string Queued()
		{
			return string.Join(" ", (string[])Form.MyGlobals.updatedPostsCollection.ToArray(typeof(string)));
		}

		public void Dispose()
		{
			Form.Dispose();
			Directory.Delete(FeedStorage, true);
		}
	}
}

using System.Diagnostics;
using System.Reflection;

namespace GoPPC.Tests
{
	/// <summary>
	/// What the tests of the program's jobs share: FrmHome against the stand-in sync service, the
	/// program's folder put back after each test (AppConfig.xml, and the files the jobs write
	/// deleted), and a timer that answers what the jobs open: message boxes get reply and their
	/// captions go to boxes, other dialogs go to their handler in dialogs once they are shown.
	/// The static helpers run the forms' own handlers through reflection.
	/// </summary>
	public abstract class Jobs : IClassFixture<SyncFixture>, IDisposable
	{
		private const BindingFlags Members = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
		protected readonly SyncFixture service;
		protected readonly string folder = Path.GetDirectoryName(typeof(FrmHome).Assembly.Location);
		protected readonly string temp = Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid().ToString("N"));
		protected readonly List<string> boxes = new List<string>();
		protected readonly Dictionary<Type, Action<Form>> dialogs = new Dictionary<Type, Action<Form>>();
		protected readonly List<Form> seen = new List<Form>();
		protected DialogResult reply = DialogResult.Yes;
		private readonly string config;
		private readonly string path = Environment.GetEnvironmentVariable("PATH");
		private readonly System.Windows.Forms.Timer answerer = new System.Windows.Forms.Timer();

		protected Jobs(SyncFixture service)
		{
			this.service = service;
			config = File.ReadAllText(Path.Combine(folder, "AppConfig.xml"));
			answerer.Interval = 50;
			answerer.Tick += Answer;
			answerer.Start();
		}

		public virtual void Dispose()
		{
			answerer.Dispose();
			Environment.SetEnvironmentVariable("PATH", path);
			File.WriteAllText(Path.Combine(folder, "AppConfig.xml"), config);
			foreach (string file in new string[] { "folders.opml", "locations.dat", "clippings.opml", "posts0.dat", "posts2.dat", "contacts.txt" }) { File.Delete(Path.Combine(folder, file)); }
			if (Directory.Exists(temp)) { Directory.Delete(temp, true); }
		}

		protected virtual void Answer(object sender, EventArgs e)
		{
			foreach (Form form in new ArrayList(Application.OpenForms))
			{
				if (seen.Contains(form) || !form.Visible) { continue; }
				if (form.GetType().Name == "MessageBoxForm")
				{
					seen.Add(form);
					boxes.Add(form.Text);
					form.DialogResult = reply;
				}
				else if (dialogs.ContainsKey(form.GetType()))
				{
					seen.Add(form);
					Action<Form> handle = dialogs[form.GetType()];
					form.BeginInvoke((MethodInvoker)delegate { handle(form); });
				}
			}
		}

		/// <summary>
		/// Calls a method of target or of one of its base classes, picked by name and argument
		/// count, and throws what it throws.
		/// </summary>
		public static object Call(object target, string name, params object[] args)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				foreach (MethodInfo method in type.GetMethods(Members))
				{
					ParameterInfo[] parameters = method.GetParameters();
					if (method.Name == name && parameters.Length == args.Length && (args.Length == 0 || parameters[0].ParameterType != typeof(object[])))
					{
						try { return method.Invoke(target, args); }
						catch (TargetInvocationException e) { throw e.InnerException; }
					}
				}
			}
			throw new MissingMethodException(name);
		}

		/// <summary>  A menu or soft key tap: the handler with target as sender. </summary>
		public static void Click(object target, string handler)
		{
			Call(target, handler, target, EventArgs.Empty);
		}

		/// <summary>  A field of target or of one of its base classes. </summary>
		public static T Field<T>(object target, string name)
		{
			for (Type type = target.GetType(); ; type = type.BaseType)
			{
				FieldInfo field = type.GetField(name, Members);
				if (field != null) { return (T)field.GetValue(target); }
			}
		}

		public static void Until(Func<bool> done)
		{
			for (DateTime end = DateTime.Now.AddSeconds(60); !done(); Thread.Sleep(20))
			{
				Assert.True(DateTime.Now < end, "timed out");
				Application.DoEvents();
			}
		}

		/// <summary>
		/// A key press as the message loop hands it on: pre-processed by the control, then, unless
		/// that took it, dispatched to it.
		/// </summary>
		protected static void Key(Control control, Keys key)
		{
			Message message = Message.Create(control.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
			if (!control.PreProcessMessage(ref message)) { Call(control, "WndProc", message); }
			Application.DoEvents();
		}

		protected static void Close(Form form)
		{
			form.Close();
			Until(delegate { return form.IsDisposed; });
		}

		protected static T Opened<T>() where T : Form
		{
			foreach (Form form in Application.OpenForms) { if (form is T) { return (T)form; } }
			return null;
		}

		/// <summary>
		/// Puts an xdg-open first on PATH that writes what the program hands to the device's browser
		/// or player to a file, for Opened to read.
		/// </summary>
		protected void RecordOpens()
		{
			Directory.CreateDirectory(temp);
			string open = Path.Combine(temp, "xdg-open");
			File.WriteAllText(open, "#!/bin/sh\necho \"$1\" >> \"" + Path.Combine(temp, "opened") + "\"\n");
			Process.Start("chmod", "+x " + open).WaitForExit();
			Environment.SetEnvironmentVariable("PATH", temp + ":" + path);
		}

		protected string Opened()
		{
			string file = Path.Combine(temp, "opened");
			Until(delegate { return File.Exists(file); });
			string text = File.ReadAllText(file);
			File.Delete(file);
			return text.Trim();
		}

		/// <summary>  A FrmHome connected as user to location "Go". </summary>
		protected Home Connect(string user)
		{
			Home home = new Home();
			home.Form.MySync = service.Connect(user, "Go");
			return home;
		}

		/// <summary>
		/// A FrmHome connected as user to location "Go", where folders (a name, then "path|title|..."
		/// feeds that Serve serves) are subscribed, after a Reset Sync.
		/// </summary>
		protected Home Open(string user, params string[][] folders)
		{
			Home home = Connect(user);
			IntPtr handle = home.Form.Handle;
			foreach (string[] feeds in folders)
			{
				int id = home.Form.MySync.CreateFeedFolder(feeds[0], 0);
				for (int i = 1; i < feeds.Length; i++) { home.Form.MySync.AddSubscription(Serve(feeds[i].Split('|')), id, false); }
			}
			Click(home.Form, "mnuFullSync_Click");
			home.Synced();
			return home;
		}

		/// <summary>  Serves the feed of a split "path|title|..." spec as the test class reads it; returns its URL. </summary>
		protected virtual string Serve(string[] feed)
		{
			throw new NotSupportedException();
		}

		/// <summary>  Opens a feed from the tree, as a tap on it does, once its posts are restored. </summary>
		protected static FrmFeedItems List(Home home, string title)
		{
			Call(home.Form, "ViewFeed", home.Node(title));
			return Restored(home.Field<FrmFeedItems>("frmFeedItems"));
		}

		protected static FrmFeedItems Restored(FrmFeedItems list)
		{
			if (!list.Visible) { list.Show(); }
			Until(delegate { return list.IsDisposed || list.restoreComplete.WaitOne(0); });
			return list;
		}
	}
}

/*
 * Shared fixture for SyncTests. It starts the sync service from its built DLL as a child dotnet
 * process on a free port, with a fresh data folder and an accounts file. It also runs a second
 * HttpListener whose documents the tests publish through Serve. The constructor blocks until the
 * service accepts TCP connections. Dispose stops the listener, kills the process and deletes the
 * folder. Connect makes a Sync for a user and location name, and Rss and Item build feed text for
 * Serve.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ZalbeRio.NewsGatorAPI;

namespace NewsGatorAPI.Tests
{
	/// <summary>
	/// Runs the built stand-in stubs/SyncService on a free 127.0.0.1 port with a temp data folder,
	/// and an HttpListener that serves the feeds the tests make. Every test logs in as its own
	/// user (any name, password "pw").
	/// </summary>
	public class SyncFixture : IDisposable
	{
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "sync-" + Guid.NewGuid().ToString("N"));
		public readonly int Port = FreePort();
		public readonly string FeedBase;
		/// <summary>
		/// A path the feed server answers only after five seconds.
		/// </summary>
		public string SlowPath;
		private readonly Dictionary<string, string> documents = new Dictionary<string, string>();
		private readonly HttpListener feeds = new HttpListener();
		private readonly Process service;

		public SyncFixture()
		{
			string root = AppDomain.CurrentDomain.BaseDirectory;
			// Walks up from the test output folder until the solution file is found, giving the
			// repository root.
			while (!File.Exists(Path.Combine(root, "ZalbeRio.sln"))) { root = Path.GetDirectoryName(root.TrimEnd('/', '\\')); }
			// For an output folder ending in bin/Debug/net10.0 this yields Debug, so the service
			// is taken from the same build configuration.
			string config = Path.GetFileName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\')));
			string dll = Path.Combine(root, "stubs", "SyncService", "bin", config, "net10.0", "SyncService.dll");
			Directory.CreateDirectory(Folder);
			StringBuilder accounts = new StringBuilder();
			// Every name gets password pw, one account per line, so each test can use an account
			// of its own.
			foreach (string user in "login reader faults state incr places clip search top1 top2 mail updates abort".Split(' ')) { accounts.Append(user + " pw\n"); }
			File.WriteAllText(Path.Combine(Folder, "accounts.txt"), accounts.ToString());
			ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + dll + "\" --urls http://127.0.0.1:" + Port + " --data \"" + Folder
				+ "\" --accounts \"" + Path.Combine(Folder, "accounts.txt") + "\" --latest 2.1.0");
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			service = Process.Start(start);
			// Both redirected streams are drained into empty handlers so the child process never
			// blocks on a full pipe.
			service.OutputDataReceived += delegate { };
			service.ErrorDataReceived += delegate { };
			service.BeginOutputReadLine();
			service.BeginErrorReadLine();

			int feedPort = FreePort();
			FeedBase = "http://127.0.0.1:" + feedPort;
			feeds.Prefixes.Add(FeedBase + "/");
			feeds.Start();
			new Thread(ServeFeeds) { IsBackground = true }.Start();

			// Polls every 200 ms for up to 30 seconds until a TCP connect succeeds, and gives up
			// early if the process has exited.
			for (DateTime end = DateTime.Now.AddSeconds(30); ; Thread.Sleep(200))
			{
				try { new TcpClient("127.0.0.1", Port).Close(); break; }
				catch (SocketException) { if (DateTime.Now > end || service.HasExited) { throw new InvalidOperationException("SyncService did not start: " + dll); } }
			}
		}

		/// <summary>  A port of 127.0.0.1 that nothing listens on. </summary>
		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			// The port is released before returning, so the caller binds it afterwards.
			listener.Stop();
			return port;
		}

		private void ServeFeeds()
		{
			while (feeds.IsListening)
			{
				HttpListenerContext context;
				try { context = feeds.GetContext(); }
				catch (Exception) { return; }
				// Each request runs on the thread pool, so a slow path does not hold up other
				// requests.
				ThreadPool.QueueUserWorkItem(delegate
				{
					string path = context.Request.Url.AbsolutePath, text;
					if (path == SlowPath) { Thread.Sleep(5000); }
					lock (documents) { documents.TryGetValue(path, out text); }
					// Unknown paths get 404 with the body "missing"; only .rss and .opml endings
					// set a content type.
					context.Response.StatusCode = text == null ? 404 : 200;
					if (path.EndsWith(".rss")) { context.Response.ContentType = "application/rss+xml"; }
					if (path.EndsWith(".opml")) { context.Response.ContentType = "text/xml"; }
					byte[] body = Encoding.UTF8.GetBytes(text ?? "missing");
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				});
			}
		}

		/// <summary>
		/// Serves text at path and returns its URL.
		/// </summary>
		public string Serve(string path, string text)
		{
			lock (documents) { documents[path] = text; }
			return FeedBase + path;
		}

		public static string Rss(params string[] items)
		{
			return "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>Feed</title><description>About things</description>"
				+ string.Join("", items) + "</channel></rss>";
		}

		public static string Item(string guid, string title, int daysAgo)
		{
			return "<item><guid>" + guid + "</guid><title>" + title + "</title><link>http://posts.example/" + guid + "</link><description>Text of "
				+ title + "</description><pubDate>" + DateTime.UtcNow.AddDays(-daysAgo).ToString("r") + "</pubDate></item>";
		}

		public Sync Connect(string user, string location)
		{
			Sync sync = new Sync(null, "http://", "127.0.0.1:" + Port, "");
			sync.Credentials = new NetworkCredential(user, "pw");
			sync.Location = new ngLocation();
			sync.Location.Name = location;
			return sync;
		}

		public void Dispose()
		{
			feeds.Close();
			if (!service.HasExited) { service.Kill(); }
			service.WaitForExit(5000);
			Directory.Delete(Folder, true);
		}
	}
}

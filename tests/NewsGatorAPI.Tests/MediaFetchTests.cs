/*
 * Runs ngMediaFetch against an HttpListener that serves a fixed 250000-byte payload, honouring an
 * open-ended Range request, and checks where the downloaded file ends up. Each test gets its own
 * temp folder and port from the constructor. Dispose closes the listener and deletes the folder.
 * Download sets the start and complete callbacks, starts the fetch and waits on threadComplete, so
 * both callbacks have run before their arguments are read.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;
using ZalbeRio.NewsGatorAPI;

namespace NewsGatorAPI.Tests
{
	/// <summary>
	/// ngMediaFetch: enclosure downloads from a local HTTP server into a storage folder, whole and
	/// resumed from a partial tmp file. The free-space check runs through libcoredll.so.
	/// </summary>
	public class MediaFetchTests : IDisposable
	{
		private readonly byte[] content = new byte[250000];
		private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly HttpListener listener = new HttpListener();
		private readonly string url;
		private string rangeHeader;

		public MediaFetchTests()
		{
			// The fixed seed gives the same payload on every run.
			new Random(7).NextBytes(content);
			Directory.CreateDirectory(folder);
			int port = SyncFixture.FreePort();
			url = "http://127.0.0.1:" + port + "/media/ep.mp3";
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			listener.Close();
			Directory.Delete(folder, true);
		}

		// Serves the content, from the offset of a "bytes=N-" range when one is asked for.
		private void Serve()
		{
			try
			{
				while (true)
				{
					HttpListenerContext context = listener.GetContext();
					rangeHeader = context.Request.Headers["Range"];
					// Substring(6) skips "bytes=" and TrimEnd drops the dash, so "bytes=100000-"
					// gives offset 100000.
					int offset = rangeHeader == null ? 0 : int.Parse(rangeHeader.Substring(6).TrimEnd('-'));
					if (offset > 0)
					{
						context.Response.StatusCode = 206;
						context.Response.AddHeader("Content-Range", "bytes " + offset + "-" + (content.Length - 1) + "/" + content.Length);
					}
					// The length is what remains after the offset, for example 150000 bytes when
					// resuming at 100000.
					context.Response.ContentLength64 = content.Length - offset;
					context.Response.OutputStream.Write(content, offset, content.Length - offset);
					context.Response.Close();
				}
			}
			catch (Exception)
			{
				// The listener was closed.
			}
		}

		// Runs one download to its end and returns the complete callback's arguments (null when it
		// failed or stopped).
		private MediaArgs Download(ngMediaFetch fetch, out MediaArgs started)
		{
			MediaArgs start = null, complete = null;
			fetch.GetMediaDownloadStartHandler = delegate(MediaArgs a) { start = a; };
			fetch.GetMediaDownloadCompleteHandler = delegate(MediaArgs a) { complete = a; };
			fetch.Start();
			Assert.True(fetch.threadComplete.WaitOne(20000));
			started = start;
			return complete;
		}

		[Fact]
		public void WholeDownloadIsMovedOutOfTmp()
		{
			ngMediaFetch fetch = new ngMediaFetch(7, "42", folder, "ep.mp3", url, content.Length);
			MediaArgs started;
			MediaArgs complete = Download(fetch, out started);

			Assert.NotNull(started);
			Assert.Equal(content.Length, started.FileSize);
			// 250000 divided by 1024 is about 244.1, shown as 244 KB.
			Assert.Equal("244 KB", started.FileSizeString);
			Assert.NotNull(complete);
			Assert.Equal("42", complete.Id);
			Assert.Equal(7, complete.FeedID);
			Assert.Equal(content.Length, complete.BytesDownloaded);
			Assert.Equal(content, File.ReadAllBytes(Path.Combine(folder, "ep.mp3")));
			Assert.False(File.Exists(Path.Combine(folder, "tmp", "ep.mp3")));
		}

		[Fact]
		public void PartialTmpFileIsResumedWithRange()
		{
			byte[] part = new byte[100000];
			Array.Copy(content, part, part.Length);
			Directory.CreateDirectory(Path.Combine(folder, "tmp"));
			// The first 100000 bytes placed in the tmp subfolder make the fetch ask only for the
			// rest with a Range header. The final file must still equal the whole payload.
			File.WriteAllBytes(Path.Combine(folder, "tmp", "ep.mp3"), part);

			ngMediaFetch fetch = new ngMediaFetch(7, "42", folder, "ep.mp3", url, content.Length);
			MediaArgs started;
			MediaArgs complete = Download(fetch, out started);

			Assert.Equal("bytes=100000-", rangeHeader);
			Assert.NotNull(complete);
			Assert.Equal(content.Length, complete.BytesDownloaded);
			Assert.Equal(content, File.ReadAllBytes(Path.Combine(folder, "ep.mp3")));
			Assert.False(File.Exists(Path.Combine(folder, "tmp", "ep.mp3")));
		}
	}
}

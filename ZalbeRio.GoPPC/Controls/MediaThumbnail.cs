using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;

namespace ZalbeRio.GoPPC.Controls
{
	/// <summary>
	/// Fetches one thumbnail on its own thread and puts it into thumbnails under its URL, where
	/// TaskListControl draws it from. A failed fetch leaves no entry, so the next paint asks again.
	/// </summary>
	public class MediaThumbnail
	{
		// TaskListControl draws the source rectangle 0,0,112,84 into its 56 x 42 slot.
		private const int Width = 112;
		private const int Height = 84;

		private string thumbnailUrl;
		private Hashtable thumbnails;

		public MediaThumbnail(string thumbnailUrl, Hashtable thumbnails)
		{
			this.thumbnailUrl = thumbnailUrl;
			this.thumbnails = thumbnails;
			Thread fetchThread = new Thread(new ThreadStart(Fetch));
			fetchThread.IsBackground = true;
			fetchThread.Start();
		}

		private void Fetch()
		{
			try
			{
				// The image is read whole first, because a bitmap needs a seekable stream.
				MemoryStream data = new MemoryStream();
				using (WebResponse response = WebRequest.Create(thumbnailUrl).GetResponse())
				using (Stream stream = response.GetResponseStream())
				{
					stream.CopyTo(data);
				}
				using (Bitmap image = new Bitmap(data))
				{
					Bitmap thumbnail = new Bitmap(image, Width, Height);
					lock (thumbnails.SyncRoot)
					{
						thumbnails[thumbnailUrl] = thumbnail;
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}
}

/*
 * Downloads one media file over HTTP on a background thread. It writes into a tmp subfolder of
 * localPath and then moves the finished file up into localPath. When a partial tmp file from an
 * earlier run exists, it resumes with a byte-range request. Start resets threadComplete and
 * launches DownloadThread; Stop clears run, aborts the current request and blocks until
 * DownloadThread sets threadComplete at the end of its finally block. The run flag, req, fileSize
 * and fileSizeString are shared between the caller's thread and the download thread. Six delegate
 * properties report progress and the outcome, each called on the download thread with a new
 * MediaArgs.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;
using System.Runtime.InteropServices;

namespace ZalbeRio.NewsGatorAPI
{
	/// <summary>
	/// Summary description for ngMediaFetch.
	/// </summary>
	public class ngMediaFetch
	{			
		#region Events and Delegates

		/// <summary>
		/// Each handler gets its own MediaArgs and runs on the download thread, not on the thread
		/// that called Start.
		/// </summary>
		public delegate void MEDIA_DOWNLOAD_UPDATE (MediaArgs args);
		public delegate void MEDIA_DOWNLOAD_SIZE_EXCEPTION (MediaArgs args);
		public delegate void MEDIA_DOWNLOAD_COMPLETE (MediaArgs args);
		public delegate void MEDIA_DOWNLOAD_STOP (MediaArgs args);
		public delegate void MEDIA_DOWNLOAD_FAIL(MediaArgs args);
		public delegate void MEDIA_DOWNLOAD_START (MediaArgs args);
		
		#endregion

		#region Local Enumerators
		/// <summary>
		/// Apart from NOT_STARTED, each value is a distinct power of two. The integer values are
		/// written to the feed cache. STOPPED is a download stopped, to be resumed; UNKNOWN_LENGTH
		/// one that can be resumed but whose size is unknown; NOMEDIA a list row without media.
		/// </summary>
		public enum MediaState {
			NOT_STARTED = 0, COMPLETE = 1, DELETED=2, STOPPED=4, FAILED=8, IN_PROCESS=16,
			UNKNOWN_LENGTH = 32, NOMEDIA = 64}
		
		#endregion

		#region External Methods
		/// <summary>
		/// GetDiskFreeSpaceEx from coredll.dll, the Windows CE system library. GetStorageInfo is
		/// its only caller here.
		/// </summary>
		[DllImport("coredll.dll")]
		private static extern bool GetDiskFreeSpaceEx( string lpDirectoryName, out ulong lpFreeBytesAvailableToCaller, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes );
		#endregion

		#region Properties
		public string Url {
			get { return url; }
			set { url = value; }
		}

		public string ItemId {
			get { return itemId; }
			set { itemId = value; }
		}

		public int FeedID {
			get { return feedID; }
			set { feedID = value; }
		}

		/// <summary>
		/// Name is the bare file name. DownloadThread joins it to both localPath and localPath\tmp.
		/// </summary>
		public string Name {
			get {return localFile;}
			set {localFile = value;}
		}

		/// <summary>
		/// A value of -1 means the size is unknown. DownloadThread may replace it with an on-disk
		/// length or with a size taken from the response header. The setter does not refresh
		/// fileSizeString.
		/// </summary>
		public long FileSize {
			get {return fileSize;}
			set 
			{
				fileSize = value;
			}
		}

		/// <summary>
		/// A handler left null is simply skipped. Assign handlers before Start, because
		/// DownloadThread reads these properties as it goes.
		/// </summary>
		public MEDIA_DOWNLOAD_UPDATE GetMediaDownloadHandler {
			get { return m_pfnMediaDownloadHandler; }
			set { m_pfnMediaDownloadHandler = value; }
		}

		public MEDIA_DOWNLOAD_FAIL GetMediaDownloadFailHandler {
			get { return m_pfnMediaDownloadFailHandler; }
			set { m_pfnMediaDownloadFailHandler = value; }
		}

		public MEDIA_DOWNLOAD_START GetMediaDownloadStartHandler {
			get { return m_pfnMediaDownloadStartHandler; }
			set { m_pfnMediaDownloadStartHandler = value; }
		}

		public MEDIA_DOWNLOAD_STOP GetMediaDownloadStopHandler {
			get { return m_pfnMediaDownloadStopHandler; }
			set { m_pfnMediaDownloadStopHandler = value; }
		}

		public MEDIA_DOWNLOAD_COMPLETE GetMediaDownloadCompleteHandler {
			get { return m_pfnMediaDownloadCompleteHandler; }
			set { m_pfnMediaDownloadCompleteHandler = value; }
		}

		public MEDIA_DOWNLOAD_SIZE_EXCEPTION GetMediaDownloadSizeExceptionHandler {
			get { return m_pfnMediaDownloadSizeExceptionHandler; }
			set { m_pfnMediaDownloadSizeExceptionHandler = value; }
		}

		#endregion

		#region Class Level Variables
		private Thread downloadThread;
		private HttpWebRequest req = null;
		/// <summary>
		/// This starts signalled, so Stop returns at once if no download was ever started.
		/// </summary>
		public ManualResetEvent threadComplete = new ManualResetEvent(true);
		/// <summary>
		/// Stop clears this flag. The read loop checks it before each block, and the finally block
		/// uses it to choose between the complete or fail report and the stop report.
		/// </summary>
		private bool run = true;
		/// <summary>
		/// This is the number of bytes asked for per Read. DownloadThread sizes its buffer and its
		/// flush point from this value, so change it before Start.
		/// </summary>
		public int blockSize = 1024;
		private string url = String.Empty;
		private string itemId = "-1";
		private int feedID = -1;
		private string localPath = String.Empty;
		private string localFile = String.Empty;
		private string fileSizeString = String.Empty;
		private long fileSize = 0;		
		private MEDIA_DOWNLOAD_UPDATE m_pfnMediaDownloadHandler;
		private MEDIA_DOWNLOAD_FAIL m_pfnMediaDownloadFailHandler;
		private MEDIA_DOWNLOAD_START m_pfnMediaDownloadStartHandler;
		private MEDIA_DOWNLOAD_STOP m_pfnMediaDownloadStopHandler;
		private MEDIA_DOWNLOAD_COMPLETE m_pfnMediaDownloadCompleteHandler;
		private MEDIA_DOWNLOAD_SIZE_EXCEPTION m_pfnMediaDownloadSizeExceptionHandler;
		#endregion

		#region Constructors
		/// <summary>
		/// Throws if localPath does not exist, and creates localPath\tmp if it is missing. Paths
		/// are joined with a backslash.
		/// </summary>
		public ngMediaFetch(int feedID, string itemId, string localPath, string localFile, string url, long fileSize) {
			this.feedID = feedID;
			this.itemId = itemId;
			this.localPath = localPath;
			this.localFile = localFile;
			this.url = url;
			this.fileSize = fileSize;
			// An unknown size of -1 falls through to the plain-number branch and gives the string
			// "-1".
			this.fileSizeString = CreateByteString (fileSize);

			if ( ! Directory.Exists( localPath ) ) {
				throw (new Exception ("Storage directory " + localPath + " does not exist" ) );
			}

			if ( ! Directory.Exists( localPath + "\\tmp" ) ) {
				try {
					Directory.CreateDirectory ( localPath + "\\tmp" );
				}
				catch {
					throw (new Exception ("Could not create directory " + localPath + "\\tmp" ) );
				}
			}
		}
		#endregion
		#region Class Methods
		
		public void Start()
		{
			try {
				// Resetting before the thread exists means that a Stop issued right after Start
				// waits for this download's finally block.
				threadComplete.Reset ();
				if ( downloadThread != null) {
					// Clearing the reference does not end a thread that is still running.
					downloadThread = null;
				}
				run = true;
				downloadThread = new Thread (new ThreadStart (this.DownloadThread));
				downloadThread.Start ();
			}
			catch
			{
				throw;
			}
		}

		public void Stop()
		{
			run = false;
			// Read once: the download thread clears req as it finishes.
			HttpWebRequest request = req;
			if ( request != null) {
				// Aborting makes the pending GetResponse or Read throw, so the download thread
				// reaches its finally block quickly. Because run is now false, it takes the stop
				// branch.
				request.Abort();
			}
			// Calling Stop from inside one of the handlers would block forever, because the
			// handlers run before threadComplete is set.
			threadComplete.WaitOne();
		}

		/// <summary>
		/// Writes the first count bytes of buffer and flushes them. Any failure passes to the
		/// caller.
		/// </summary>
		private void SaveToFile(ref System.IO.FileStream fs, byte[] buffer, int count)
		{
			try {
                fs.Write (buffer, 0, count);
				fs.Flush ();
			}
			catch (Exception e) {
				throw e;
			}
		}

		/// <summary>
		/// Body of the background thread. It decides whether the file is already on disk, resumes
		/// or starts the HTTP download into tmp, streams it in blocks with progress reports, and in
		/// finally closes everything, moves the file and reports exactly one outcome.
		/// </summary>
		protected void DownloadThread()
		{
			bool allreadyDownloaded = false;
			bool endedWithNoErrors = true;
			System.IO.FileStream fs=null;
			Stream stream = null;		
			long downloadFileSize = 0;
			int count = -1;
			int cachedBytes = 0;
			MediaArgs args = null;

			DateTime start = DateTime.Now;
			DateTime finish = DateTime.Now;
			// The buffer holds 100 blocks. A flush happens once 99 blocks minus one byte have
			// built up, so the next read of up to blockSize still fits. With blockSize 1024, the
			// buffer is 102400 bytes and flushing starts at 101375.
			int flushThreshold = blockSize * 99 - 1;

			try
			{			
				long prevLength = 0;

				// A finished file in localPath counts as done, and its real length replaces the
				// expected size, so no request is made.
				if ( File.Exists ( localPath + "\\" + localFile ) ){
					allreadyDownloaded = true;
					fileSize = new FileInfo (localPath + "\\" + localFile).Length;
				}
				else {

					// determine the length of the tmp 
					if ( File.Exists ( localPath + "\\tmp\\" + localFile ) ) {
						prevLength =  new FileInfo (localPath + "\\tmp\\" + localFile).Length;
						// A tmp file at least as long as the expected size counts as complete. An
						// unknown size of -1 is excluded, since every length is at least -1.
						if ( prevLength >= fileSize && fileSize != -1 ) {
							fileSize = prevLength;
							allreadyDownloaded = true;
						}
					}
				}

				// When the file is already there, the finally block still runs the move-or-delete
				// step and reports completion.
				if (allreadyDownloaded) {
					downloadFileSize = fileSize;
					fileSizeString = CreateByteString (fileSize);
				}
				else {
					req = (HttpWebRequest) WebRequest.Create(url);
					req.Method = "GET";
					// This asks for the bytes from prevLength to the end; a prevLength of 0 asks
					// for the whole file.
					req.AddRange ((int) prevLength);

					HttpWebResponse resp = (HttpWebResponse) req.GetResponse();
					stream = resp.GetResponseStream();

					// Size was unknown, so take it from the header, which counts the bytes after
					// prevLength; a header that does not parse leaves fileSize at -1.
					if ( fileSize == -1 && resp.Headers ["Content-Length"] != null ) {
						try { 
							fileSize = prevLength + Convert.ToInt64 (resp.Headers ["Content-Length"].ToString()); 
							fileSizeString = CreateByteString (fileSize);
							// Because fileSize is prevLength plus the header value, this holds
							// only when the header says no bytes remain.
							if ( prevLength >= fileSize ) {
								allreadyDownloaded = true;
							}
						}
						catch {
						}
					}
				

					if ( ! allreadyDownloaded) {
						ulong uFreeSpace = 0, uTotalSpace = 0;
						GetStorageInfo (localPath, out uTotalSpace, out uFreeSpace);

						// An unknown size of -1 never trips this check. If GetStorageInfo fails,
						// free space reads as 1, so any known size above one byte trips it. The
						// whole file size is compared, including bytes already in tmp.
						if (fileSize > Convert.ToInt64 ( uFreeSpace )) {
							args = new MediaArgs (itemId, feedID, fileSize, fileSizeString, downloadFileSize, "0 bps", url);
							if (GetMediaDownloadSizeExceptionHandler != null) {
								GetMediaDownloadSizeExceptionHandler (args);
							}
							// This throw lands in the catch below. With run still true, the fail
							// handler fires in finally after the size-exception handler.
							throw new Exception ("There is not enough space in " + localPath + " to download this media file");
						}

						// The start report gives 0 bytes downloaded, even when a download is
						// resumed.
						args = new MediaArgs (itemId, feedID, fileSize, fileSizeString, 0, "0 bps", url);
						if (GetMediaDownloadStartHandler != null) {
							GetMediaDownloadStartHandler (args);
						}

						byte[] buffer= new byte[blockSize * 100];
						// The first read happens before the file is opened. A read of 0 bytes
						// skips the loop and writes nothing.
						count = stream.Read (buffer, 0, blockSize);
						cachedBytes = count;					
						downloadFileSize = prevLength;
						downloadFileSize += count;				

						// Append creates the tmp file or extends it, so resumed bytes follow the
						// ones already saved.
						fs = new FileStream (localPath + "\\tmp\\" + localFile, System.IO.FileMode.Append);												

						while (run && count > 0) {
							if ( cachedBytes >= flushThreshold ) {
								fs.Write (buffer, 0, cachedBytes);
								cachedBytes = 0;
							}
							// Each read lands after the bytes already held in the buffer, which
							// collects data until the flush point.
							count = stream.Read (buffer, cachedBytes, blockSize);		
							cachedBytes += count;
							downloadFileSize += count;

							stream.Flush ();

							finish = DateTime.Now;						
							TimeSpan diff = finish - start;
							// A progress report goes out at most once every two seconds, with an
							// empty bit-rate string.
							if ( diff.TotalMilliseconds > 2000) {
								string BitRate = String.Empty;
								start = finish;											
								args = new MediaArgs (itemId, feedID, fileSize, fileSizeString, downloadFileSize, BitRate, url);
								if (GetMediaDownloadHandler != null) {
									GetMediaDownloadHandler (args);
								}
							}
						}

						// This also runs after Stop, so the bytes already received stay in the tmp
						// file for a later resume.
						if ( cachedBytes > 0) {
							fs.Write (buffer, 0, cachedBytes);
							fs.Flush ();
						}

					}

				}
            
			}
			catch (WebException){				
				endedWithNoErrors = false;
			}
			catch (Exception ) {				
				// Every failure, including one caused by Stop's Abort, ends up here and leaves the
				// outcome to the finally block.
				endedWithNoErrors = false;
			}
			finally {

				try {
					// The file is closed before the move below, which could not rename a file that
					// is still open.
					if ( fs != null) {
						fs.Flush();
						fs.Close();				
					}
				}
				catch {
				}

				try {
					if ( req != null) {
						req.Abort();
						// Clearing req lets a later Stop skip the abort. Stop reads the field only
						// once for this reason.
						req = null;
					}
				}
				catch { 
				}

				
				try {
					if ( stream != null) {
						stream.Flush();
						stream.Close();
					}
				}
				catch {
				}

				// On success, the tmp file moves into localPath. If the move fails, for example
				// because the target already exists, the tmp copy is deleted. Completion is
				// reported either way.
				if ( endedWithNoErrors  && run) {
					try {
                        File.Move (localPath + "\\tmp\\" + localFile, localPath + "\\" + localFile);
					}
					catch { 
						try {
							File.Delete ( localPath + "\\tmp\\" + localFile );
						}
						catch {}
					}
					args = new MediaArgs (itemId, feedID, fileSize, fileSizeString, downloadFileSize, "0 bps", url);
					if (GetMediaDownloadCompleteHandler != null ) {
						GetMediaDownloadCompleteHandler ( args );
					}
				}
				else if (run) {
					// After an error, the thread waits 2.5 seconds before it calls the fail
					// handler.
					Thread.Sleep ( 2500 );
					args = new MediaArgs (itemId, feedID, fileSize, fileSizeString, downloadFileSize, "0 bps", url);
					if ( GetMediaDownloadFailHandler != null ){
						GetMediaDownloadFailHandler ( args );
					}
				}
				else {
					// After a stop, the tmp file is neither moved nor deleted, and the handler
					// gets the bytes downloaded so far.
					args = new MediaArgs (itemId, feedID, fileSize, fileSizeString, downloadFileSize, "O bps", url);
					if ( GetMediaDownloadStopHandler != null ) {
						GetMediaDownloadStopHandler ( args );
					}
				}

				// This is set last, so Stop returns only after the outcome handler has finished.
				threadComplete.Set();
			}
		}

		/// <summary>
		/// Sends a HEAD request for url and reads the response to its end. Request errors reach the
		/// caller, and finally closes the response and the stream either way.
		/// </summary>
		public void GetEnclosureInfo() {
			HttpWebRequest req = null;
			HttpWebResponse response= null;
			Stream stream = null;
			StreamReader streamReader = null;					
			XmlTextReader xmlReader = null;

			try {
				req = (HttpWebRequest) WebRequest.Create(url);
				req.Method = "HEAD";
				response = (HttpWebResponse) req.GetResponse();							
				WebHeaderCollection header=req.Headers;
				string Host = header.Get("Host");
							
				stream = response.GetResponseStream();
				streamReader = new StreamReader( stream );
				string rawResp = streamReader.ReadToEnd();
				response.Close();
				stream.Close();
			}
			catch (Exception e) {
				throw e;
			}
			finally {
				if (response != null) { response.Close(); }
				if (stream != null) { stream.Close(); }
				if (xmlReader != null) { xmlReader.Close(); }
			}
		}

		#endregion
		#region Internal Methods

		/// <summary>
		/// Formats a byte count for display. The KB count is cut off, not rounded, and the decimals
		/// treat it as thousands. 2048 gives "2 KB", 5000000 gives 4882 KB and so "4.88 MB",
		/// 2000000000 gives 1953125 KB and so "1.95 GB". Counts up to 1024 come back as a bare
		/// number with no unit.
		/// </summary>
		private string CreateByteString (long bytes) {
			string result = String.Empty;

			if ( bytes > 1024000000 ) {
				string lengthString = ( bytes >> 10 ).ToString();
				result = lengthString.Substring (0, lengthString.Length - 6) + "." + lengthString.Substring (lengthString.Length - 6, 2) + " GB";
			}
			else if ( bytes > 1024000 ) {
				string lengthString = ( bytes >> 10 ).ToString();
				result = lengthString.Substring (0, lengthString.Length - 3) + "." + lengthString.Substring (lengthString.Length - 3, 2) + " MB";
			}
			else if ( bytes > 1024) {
				result = (bytes >> 10).ToString () + " KB";
			}
			else {
				result = bytes.ToString ();
			}

			return result;
		}

		/// <summary>
		/// Returns the bytes free to the caller as availBytes and the volume size as totalBytes,
		/// and drops the third value. If the call fails, both come back as 1.
		/// </summary>
		public void GetStorageInfo (string storagePath, out ulong totalBytes, out ulong availBytes  ) {
			ulong uFreeSpace = 0, uTotalSpace = 0, uTotalFree=0;
			bool results;

			results = GetDiskFreeSpaceEx(storagePath, out uFreeSpace, out uTotalSpace, out uTotalFree);
			if ( results ) {
				totalBytes = uTotalSpace;
				availBytes = uFreeSpace;
			}
			else {
				totalBytes = 1;
				availBytes = 1;
			}
		}
		#endregion

	}
}

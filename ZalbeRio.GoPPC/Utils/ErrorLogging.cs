using System;
using System.IO;
using System.Text;


namespace ZalbeRio.GoPPC.Utils
{
	/// <summary>
	/// The caller keeps offset between calls, starting at 0, so each call writes where the last one
	/// ended.
	/// </summary>
	public class ErrorLogging
	{
		/// <summary>
		/// This method writes a message to a log file on the system
		/// </summary>
	    /// <param name="filePath">The path to the log file (not including the log file name). For example "\Program Files\My Folder"</param>
		///<param name="fileName">The name of the log file. For example "MyLog.txt"</param>
		///<param name="size">The maximum size of the log file. When the offset reaches it, writing starts again at the top</param>
		///<param name="logMessage">The text to write to the log.</param>
		///<param name="offset">Keeps track of where the logger last wrote to the file. This is used so it can treat the file like a ring buffer</param>
		public static void Log(string filePath, string fileName, long size, string logMessage, ref long offset)
		{

			if (!Directory.Exists(filePath))
				Directory.CreateDirectory(filePath);
			// Creating an empty file up front lets FileInfo read a length.
			if (!File.Exists(filePath + "\\" + fileName))
			{
				StreamWriter sw = File.CreateText(filePath + "\\" + fileName);
				sw.Close();
			}
			StreamWriter writer = null;
			try
			{
				FileInfo fi = new FileInfo((filePath + "\\" + fileName));
				//if we went over the bounds, we'll kit this in case someone messed with the file
				//and reset to 0
				if (offset > fi.Length)
				{
					offset = 0;
				}

				// OpenWrite does not truncate, so new text overwrites old bytes from the offset
				// and older entries past it stay. ASCII writes one byte per character.
				writer = new StreamWriter(File.OpenWrite(filePath + "\\" + fileName),
					Encoding.ASCII);
				writer.BaseStream.Seek(offset,System.IO.SeekOrigin.Begin);
				

				string x = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
				x = x + ": " + logMessage + "\r\n";
				offset = offset + x.Length;
				//reset to the top offset if we get past the size
				if (offset >= size)
				{
					offset = 0;
				}

				writer.WriteLine(x);
				writer.Flush();

			}
			catch
			{
				//just in case we have some sort of file read/write error we don't wanna error out
				
			
			}
			finally
			{
				if (writer != null)
					writer.Close();
			}
		}
	}
}

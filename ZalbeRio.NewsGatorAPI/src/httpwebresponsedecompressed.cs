using System;
using System.IO;
using System.Net;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace ZalbeRio.NewsGatorAPI
{
    /// <summary>
    /// Wraps a web response so callers get the body already unpacked when the server sent it gzip
    /// or deflate encoded. Every other member passes straight through to the wrapped response.
    /// </summary>
    class HttpWebResponseDecompressed : WebResponse
    {
        private HttpWebResponse response;

        /// <summary>
        /// The request is sent here, so network and HTTP errors surface from the constructor rather
        /// than on the first read.
        /// </summary>
        public HttpWebResponseDecompressed(WebRequest request)
        {
            response = (HttpWebResponse)request.GetResponse();
        }

        public override void Close()
        {
            response.Close();
        }

        public override Stream GetResponseStream()
        {
            Stream stream = null;

            // ContentEncoding is compared exactly, so any other value, including one cased
            // differently, falls through to the raw stream.
            if (response.ContentEncoding == "gzip")
            {
                stream = new GZipInputStream(response.GetResponseStream());
            }
            else if (response.ContentEncoding == "deflate")
            {
                // An HTTP deflate body is a zlib stream: deflate data behind a two-byte header.
                stream = new InflaterInputStream(response.GetResponseStream());
            }

            // compressed response stream
            // decompress into a memory stream
            if (stream != null)
            {
                // The whole decompressed body is buffered in memory before anything is returned.
                MemoryStream memoryStream = new MemoryStream();

                int totalByteCount = 0;         // Total count
                int byteCount = 2048;           // Bytes to read, count changes on last read
                byte[] buffer = new byte[2048]; // 2K buffer

                // Read the response into a Stream object.
                while (true)
                {
                    // Read the contents of this stream into the buffer, the return value for the read function is the nunber of bytes read.
                    byteCount = stream.Read(buffer, 0, byteCount);

                    // Accumulate 
                    totalByteCount += byteCount;

                    // Error or end
                    if (byteCount <= 0)
                        break;

                    // Copy into stream.
                    memoryStream.Write(buffer, 0, byteCount);
                }

                // Rewind so the caller reads from the first decompressed byte.
                memoryStream.Seek(0, SeekOrigin.Begin);

                return memoryStream;
            }

            // uncompressed response stream
            return response.GetResponseStream();
        }

        // Override properties to pass through to response object.

        public override long ContentLength
        {
            // For a compressed body this is the encoded length from the server, not the length of
            // the stream GetResponseStream returns.
            get { return response.ContentLength; }
        }

        public override string ContentType
        {
            get { return response.ContentType; }
        }

        public override System.Net.WebHeaderCollection Headers
        {
            get { return response.Headers; }
        }

        public override Uri ResponseUri
        {
            get { return response.ResponseUri; }
        }
    }
}

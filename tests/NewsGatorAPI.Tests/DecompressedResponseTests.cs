/*
 * Checks that a response wrapper, built by reflection over a request to a local server, reads a
 * gzip or zlib body already unpacked. Each case packs a 5003-character text, serves it with the
 * matching Content-Encoding, and compares what the stream gives back.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Xunit;
using ZalbeRio.NewsGatorAPI;

namespace NewsGatorAPI.Tests
{
	public class DecompressedResponseTests
	{
		[Theory]
		[InlineData("gzip")]
		[InlineData("deflate")]
		public void CompressedBodyIsReadUnpacked(string encoding)
		{
			string text = new string('x', 5000) + "end";
			MemoryStream packed = new MemoryStream();
			// an HTTP deflate body is a zlib stream
			using (Stream packer = encoding == "gzip" ? new GZipStream(packed, CompressionMode.Compress) : (Stream)new DeflaterOutputStream(packed))
			{
				byte[] bytes = Encoding.UTF8.GetBytes(text);
				packer.Write(bytes, 0, bytes.Length);
			}
			// ToArray comes after the using block because the packer writes its closing bytes only
			// on dispose. MemoryStream still allows ToArray once it has been closed.
			using (DiscoveryTests.Server server = new DiscoveryTests.Server().Add("gz", "text/plain", packed.ToArray(), encoding))
			{
				// the class is internal to the library and has no caller there yet
				Type type = typeof(ngFeed).Assembly.GetType("ZalbeRio.NewsGatorAPI.HttpWebResponseDecompressed");
				WebResponse response = (WebResponse)Activator.CreateInstance(type, WebRequest.Create(server.Url + "gz"));
				using (StreamReader reader = new StreamReader(response.GetResponseStream()))
					Assert.Equal(text, reader.ReadToEnd());
				response.Close();
			}
		}
	}
}

// Stand-in for an http(s) System.Net.WebRequest (the internet, see WebEndpoints): the request
// body is kept in <local file>.request and the answer is the local file; with no file the request
// fails as a 404 would.
using System;
using System.IO;
using System.Net;

namespace HeadlessServices
{
	public class LocalWebRequest : WebRequest
	{
		internal class Creator : IWebRequestCreate
		{
			public WebRequest Create(Uri uri)
			{
				return new LocalWebRequest(uri);
			}
		}

		private readonly Uri mUri;
		private readonly MemoryStream mBody = new MemoryStream();
		private WebHeaderCollection mHeaders = new WebHeaderCollection();

		private LocalWebRequest(Uri uri)
		{
			mUri = uri;
			Method = "GET";
		}

		public override Uri RequestUri { get { return mUri; } }
		public override string Method { get; set; }
		public override string ContentType { get; set; }
		public override long ContentLength { get; set; }
		public override WebHeaderCollection Headers { get { return mHeaders; } set { mHeaders = value; } }

		/// <summary>The local file that answers this request.</summary>
		public string LocalPath
		{
			get { return WebEndpoints.Resolve(mUri.AbsoluteUri); }
		}

		public override Stream GetRequestStream()
		{
			// A closed MemoryStream still gives its bytes, so the caller may dispose it.
			return mBody;
		}

		public override WebResponse GetResponse()
		{
			string path = LocalPath;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path + ".request", mBody.ToArray());
			if (!File.Exists(path))
			{
				throw new WebException("404 Not Found: no local answer at " + path, WebExceptionStatus.ProtocolError);
			}
			return new LocalWebResponse(mUri, File.ReadAllBytes(path));
		}
	}
}

// Stand-in for an http(s) System.Net.WebRequest (the internet, see WebEndpoints): the request
// body is kept in persistentDataPath/web/<host>/<path>.request and the answer is the local file;
// with no file the request fails as a 404 would.
using System;
using System.IO;
using System.Net;
using UnityEngine;

namespace HeadlessServices
{
	internal class LocalWebRequest : WebRequest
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

		public override string Method { get; set; }
		public override string ContentType { get; set; }
		public override long ContentLength { get; set; }
		public override WebHeaderCollection Headers { get { return mHeaders; } set { mHeaders = value; } }

		public override Stream GetRequestStream()
		{
			// A closed MemoryStream still gives its bytes, so the caller may dispose it.
			return mBody;
		}

		public override WebResponse GetResponse()
		{
			string local = WebEndpoints.PathOf(Application.persistentDataPath, mUri);
			Directory.CreateDirectory(Path.GetDirectoryName(local));
			File.WriteAllBytes(local + ".request", mBody.ToArray());
			string answer = File.Exists(local) ? local : WebEndpoints.PathOf(AppContext.BaseDirectory, mUri);
			if (!File.Exists(answer))
			{
				throw new WebException("404 Not Found: no local answer at " + local, WebExceptionStatus.ProtocolError);
			}
			return new LocalWebResponse(File.ReadAllBytes(answer));
		}
	}
}

// Stand-in for a System.Net.WebResponse from the internet (see WebEndpoints): the local file's bytes.
using System;
using System.IO;
using System.Net;

namespace HeadlessServices
{
	public class LocalWebResponse : WebResponse
	{
		private readonly Uri mUri;
		private readonly byte[] mBytes;

		internal LocalWebResponse(Uri uri, byte[] bytes)
		{
			mUri = uri;
			mBytes = bytes;
		}

		public override Uri ResponseUri { get { return mUri; } }
		public override long ContentLength { get { return mBytes.Length; } set { throw new NotSupportedException(); } }

		public override Stream GetResponseStream()
		{
			return new MemoryStream(mBytes, false);
		}
	}
}

// Stand-in for a System.Net.WebResponse from the internet (see WebEndpoints): the local file's bytes.
using System.IO;
using System.Net;

namespace HeadlessServices
{
	internal class LocalWebResponse : WebResponse
	{
		private readonly byte[] mBytes;

		internal LocalWebResponse(byte[] bytes)
		{
			mBytes = bytes;
		}

		public override Stream GetResponseStream()
		{
			return new MemoryStream(mBytes, false);
		}
	}
}

// Stand-in for UnityEngine.WWW (headless engine): reads local files (file:// URLs or plain paths) at once; an http(s) URL is
// answered by the local web stand-in (HeadlessServices.WebEndpoints); any other URL fails.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly byte[] mBytes;
		AssetBundle mBundle;
		Texture2D mTexture;

		public WWW(string url) : this(url, null, null) { }
		/// <summary>A post (or an http(s) get) goes to the local web stand-in; a local file can only be read.</summary>
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			string path = LocalPath(url);
			if (url != null && (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)))
			{
				try { mBytes = Request(url, postData, headers); }
				catch (System.Net.WebException e) { error = e.Message; }
			}
			else if (path == null || postData != null) error = "Cannot connect to destination host (no network in the headless engine): " + url;
			else if (!File.Exists(path)) error = "Couldn't open file " + path;
			else mBytes = File.ReadAllBytes(path);
		}
		/// <summary>Nothing is cached headless: the bundle is read from the local file each time.</summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

		static byte[] Request(string url, byte[] postData, Dictionary<string, string> headers)
		{
			System.Net.WebRequest request = System.Net.WebRequest.Create(url);
			if (headers != null) foreach (KeyValuePair<string, string> h in headers) request.Headers[h.Key] = h.Value;
			if (postData != null)
			{
				request.Method = "POST";
				request.GetRequestStream().Write(postData, 0, postData.Length);
			}
			using (System.Net.WebResponse response = request.GetResponse())
			using (var body = new MemoryStream())
			{
				response.GetResponseStream().CopyTo(body);
				return body.ToArray();
			}
		}

		static string LocalPath(string url)
		{
			if (string.IsNullOrEmpty(url)) return null;
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) return Uri.UnescapeDataString(url.Substring(7));
			return url.Contains("://") ? null : url;
		}

		public string url { get; }
		public string error { get; }
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public override bool keepWaiting { get { return false; } }
		public byte[] bytes { get { return mBytes ?? new byte[0]; } }
		public string text { get { return mBytes == null ? "" : new UTF8Encoding(false).GetString(mBytes).TrimStart('\uFEFF'); } }
		/// <summary>A texture sized from the PNG header, or Unity's 8x8 placeholder for other data.</summary>
		public Texture2D texture
		{
			get
			{
				if (mTexture == null)
				{
					mTexture = new Texture2D(8, 8) { name = Path.GetFileNameWithoutExtension(url) };
					if (mBytes != null) mTexture.LoadImage(mBytes);
				}
				return mTexture;
			}
		}
		public AssetBundle assetBundle
		{
			get { return mBundle ?? (mBundle = mBytes == null ? null : AssetBundle.FromBytes(mBytes, url)); }
		}
		public void Dispose() { }
	}
}

// Stand-in for the internet (System.Net web requests, and the URL mapping the engine's WWW may
// use): no request leaves this machine. An http(s) URL is answered from a local file: by default
// persistentDataPath/web/<host>/<path>, else the file this stand-in ships next to the program under
// web/<host>/<path> (the query is dropped); the setting file
// persistentDataPath/services/endpoints.json ({"<url prefix>": "<local directory>"}) points a
// prefix elsewhere. Registered for every http/https WebRequest when this assembly loads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace HeadlessServices
{
	public static class WebEndpoints
	{
		public const string FILE_NAME = "endpoints";

		/// <summary>The local file that answers the URL, or the URL itself if it is not http(s).</summary>
		public static string Resolve(string url)
		{
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
			{
				return url;
			}

			string withoutQuery = uri.GetLeftPart(UriPartial.Path);
			string bestPrefix = null;
			foreach (KeyValuePair<string, string> pair in ServiceFiles.Load<Dictionary<string, string>>(FILE_NAME))
			{
				if (withoutQuery.StartsWith(pair.Key, StringComparison.OrdinalIgnoreCase) && (bestPrefix == null || pair.Key.Length > bestPrefix.Length))
				{
					bestPrefix = pair.Key;
				}
			}
			if (bestPrefix != null)
			{
				string directory = ServiceFiles.Load<Dictionary<string, string>>(FILE_NAME)[bestPrefix];
				return Path.Combine(directory, withoutQuery.Substring(bestPrefix.Length).TrimStart('/'));
			}
			string local = Path.Combine(Application.persistentDataPath, "web", uri.Host, uri.AbsolutePath.TrimStart('/'));
			string shipped = Path.Combine(AppContext.BaseDirectory, "web", uri.Host, uri.AbsolutePath.TrimStart('/'));
			return File.Exists(local) || !File.Exists(shipped) ? local : shipped;
		}

		[ModuleInitializer]
		internal static void Register()
		{
			WebRequest.RegisterPrefix("http:", new LocalWebRequest.Creator());
			WebRequest.RegisterPrefix("https:", new LocalWebRequest.Creator());
		}
	}
}

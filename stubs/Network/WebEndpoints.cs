// Stand-in for the internet (System.Net web requests, which the engine's WWW uses too): no request
// leaves this machine. An http(s) URL is answered from persistentDataPath/web/<host>/<path>, else from
// the file this stand-in ships next to the program under web/<host>/<path> (the query is dropped).
// Registered for every http/https WebRequest when this assembly loads.
using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;

namespace HeadlessServices
{
	internal static class WebEndpoints
	{
		/// <summary>The file under root/web that stands for the URL.</summary>
		internal static string PathOf(string root, Uri uri)
		{
			return Path.Combine(root, "web", uri.Host, uri.AbsolutePath.TrimStart('/'));
		}

		[ModuleInitializer]
		internal static void Register()
		{
			WebRequest.RegisterPrefix("http:", new LocalWebRequest.Creator());
			WebRequest.RegisterPrefix("https:", new LocalWebRequest.Creator());
		}
	}
}

// Stand-in for the Facebook account on this device (Facebook SDK for Unity and Facebook's
// servers): the local user and their token, kept in persistentDataPath/services/facebook.json.
// UserId defaults to one derived from the device id; the backend stand-in checks tokens with
// UserIdForToken.
using System;
using HeadlessServices;
using UnityEngine;

namespace Facebook.Unity
{
	public class FacebookLocalUser
	{
		public const string FILE_NAME = "facebook";
		private static readonly TimeSpan TokenLifetime = TimeSpan.FromDays(60);

		public string UserId;
		/// <summary>The token handed out at the last log-in; null when signed out.</summary>
		public string TokenString;
		public DateTime ExpirationTime;

		public static FacebookLocalUser Load()
		{
			return ServiceFiles.Load<FacebookLocalUser>(FILE_NAME);
		}

		public void Save()
		{
			ServiceFiles.Save(FILE_NAME, this);
		}

		/// <summary>The user id a held, unexpired token belongs to; null for any other token.</summary>
		public static string UserIdForToken(string tokenString)
		{
			FacebookLocalUser user = Load();
			bool valid = tokenString != null && tokenString == user.TokenString && user.ExpirationTime > DateTime.Now;
			return valid ? user.UserId : null;
		}

		internal void SignIn()
		{
			if (string.IsNullOrEmpty(UserId))
			{
				// A stable number from the device id (FNV-1a), shaped like a Facebook user id.
				ulong hash = 14695981039346656037UL;
				foreach (char c in SystemInfo.deviceUniqueIdentifier)
				{
					hash = (hash ^ c) * 1099511628211UL;
				}
				UserId = (10000000000000UL + hash % 90000000000000UL).ToString();
			}
			TokenString = Guid.NewGuid().ToString("N");
			Refresh();
		}

		internal void Refresh()
		{
			ExpirationTime = DateTime.Now + TokenLifetime;
		}

		internal AccessToken ToToken()
		{
			return new AccessToken(TokenString, UserId, ExpirationTime);
		}
	}
}

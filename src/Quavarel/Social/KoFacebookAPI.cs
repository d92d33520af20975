/*
 * Wraps the Facebook SDK for the loader and the rest of the app. Start registers the component
 * with KoLoader, which then runs BeginLoad; that initialises the SDK if needed, waits until it
 * reports ready, reads the saved access token and refreshes it when it has expired. Token is
 * static and shared: initialisation, refresh, Login and Logout all overwrite it. Login and Logout
 * also dispatch global events.
 */
namespace Quavarel.Social {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Extensions;
	using Facebook.Unity;
	using Managers;
	using Newtonsoft.Json;
	using UnityEngine;

	public class KoFacebookAPI : KoBaseMonoBehaviour, ILoadable
	{
		public const string LOG_CATEGORY = "Facebook";

		public const string LOGGED_INTO_FACEBOOK = "loggedIntoFacebook";
		public const string LOGGED_OUT_OF_FACEBOOK = "loggedOutOfFacebook";

		public delegate void FacebookLoginResult(ILoginResult loginResult);

		public bool IsLoaded { get; set; }
		public static bool IsInitialized { get { return FB.IsInitialized; } }
		public static bool IsLoggedIn { get { return FB.IsLoggedIn; } }
		public static AccessToken Token { get; protected set; }

		public IEnumerator BeginLoad()
		{
			yield return StartCoroutine(InitializeFacebook());
		}

		public LoadResponse GetLoadResponse()
		{
			LoadResponse response = new LoadResponse();
			response.success = true;
			response.loadComplete = true;
			return response;
		}

		public void ResetData()
		{
		}


		protected override void Start()
		{
			base.Start();
			// Registration happens in Start, so BeginLoad is driven by the loader and not called
			// from here.
			KoSingletonManager<KoLoader>.Get.Register(this, -1);
		}

		public static void Login(FacebookLoginResult callback = null)
		{
			// Passes null as the permission list. In the SDK callback, Token is updated first so
			// the caller's callback already sees it, and LOGGED_INTO_FACEBOOK is dispatched for
			// every result, including cancelled and failed logins.
			FB.LogInWithReadPermissions(null, (loginResult) =>
				{
					OnLoginFacebookResult(loginResult);

					// Fire initiation callback
					if (callback != null)
					{
						callback(loginResult);
					}

					// Global Notifications
					KoEvents.DispatchEvent(LOGGED_INTO_FACEBOOK, loginResult);
				}
			);
		}

		public static void Logout() 
		{
			FB.LogOut();
			// Clears the static token so later reads of Token do not see the old session.
			Token = null;

			// Global Notifications
			KoEvents.DispatchEvent(LOGGED_OUT_OF_FACEBOOK);
		}


		public IEnumerator InitializeFacebook()
		{
			// Init is called only when needed; if the SDK is already initialised, the wait below
			// ends at once.
			if (!IsInitialized)
			{
				FB.Init();
			}

			yield return new WaitUntil(() => IsInitialized);
			yield return null;

			KoLogger.Log(LOG_CATEGORY, "[KoFacebookAPI] Initialized successfully");
			// The token comes from the SDK's current token after init and may be null when no
			// session was saved.
			Token = AccessToken.CurrentAccessToken;

			KoLogger.Debug(LOG_CATEGORY, string.Format("[KoFacebookAPI] Access token: {0}", Token != null ? "(present)" : "(null)"));

			if (Token != null)
			{
				// The token counts as expired when its expiration time is at or before now, and
				// the refresh then runs before BeginLoad finishes.
				bool expired = Token.ExpirationTime <= System.DateTime.Now;

				if (expired)
				{
					KoLogger.Log(LOG_CATEGORY, "[KoFacebookAPI] Access token expired, refreshing...");
					yield return StartCoroutine(RefreshCurrentAccessToken());
				}
			}
		}

		public static IEnumerator RefreshCurrentAccessToken()
		{
			bool isWaiting = true;
			// The SDK answers through a callback, so a local flag set inside it is polled by
			// WaitWhile once per frame until the callback has run. A null result clears Token.
			FB.Mobile.RefreshCurrentAccessToken((refreshResult) =>
			{
				isWaiting = false;
				if(refreshResult != null)
				{
					Token = refreshResult.AccessToken;
					KoLogger.Debug(LOG_CATEGORY, string.Format("[KoFacebookAPI] Access token: {0}", Token != null ? "(present)" : "(null)"));
				}
				else
				{
					Token = null;
				}
				
				KoLogger.Log(LOG_CATEGORY, string.Format("[KoFacebookAPI] Refreshed access token. Has token: {0}", Token != null));
			});

			yield return new WaitWhile(() =>
			{
				return isWaiting;
			});

			KoLogger.Log(LOG_CATEGORY, string.Format("[KoFacebookAPI] User is logged in: {0}", IsLoggedIn));
		}


		protected static void OnLoginFacebookResult(ILoginResult loginResult)
		{	
			// Token is set before the branches, so a cancelled or failed login also overwrites it
			// with whatever token the result holds.
			Token = loginResult.AccessToken;

			if (loginResult.Cancelled)
			{
				KoLogger.Log(LOG_CATEGORY, "[KoFacebookAPI] User cancelled login");
			}
			else if (!string.IsNullOrEmpty(loginResult.Error))
			{
				KoLogger.LogError(LOG_CATEGORY, string.Format("[KoFacebookAPI] Error logging in:\n{0}", loginResult.Error));
			}
			else
			{
				KoLogger.Log(LOG_CATEGORY, string.Format("[KoFacebookAPI] Login successful"));
				KoLogger.Debug(LOG_CATEGORY, string.Format("[KoFacebookAPI] Access token: {0}", loginResult.AccessToken != null ? "(present)" : "(null)"));
			}
		}
	}
}

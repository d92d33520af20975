/*
 * Draws an immediate-mode debug panel for the sideloading cache with three columns: a list of
 * stored entries, a form that stores typed text as a new asset, and a form that looks up an id and
 * shows the loaded value. The fields keep the typed text and the last result between OnGUI calls,
 * since immediate-mode widgets hold no state of their own.
 */
namespace Quavarel.Sideloading
{
	using System.Text;
	using Extensions;
	using Managers;
	using UnityEngine;

	/// <summary>
	///     Displays a debug UI for the sideloading cache
	/// </summary>
	internal class KoSideloadingCacheGUI : KoBaseMonoBehaviour
	{
		private GUIStyle boxStyle;
		private GUIStyle buttonStyle;
		private string newAssetID = "(new asset id)";
		private string newAssetValue = "(new asset value)";
		private string requestedAssetID = "(requested asset id)";
		/// <summary>
		/// Held as object so it can carry either a string message or a loaded Texture;
		/// DrawRequestAsset draws only those two kinds, so any other value shows nothing.
		/// </summary>
		private object requestedAssetValue = string.Empty;
		private GUIStyle textStyle;

	
		
		void OnGUI()
		{
			// Styles are rebuilt on every OnGUI call from GUI.skin, which can only be used inside
			// OnGUI, and each gets font size 35.
			boxStyle = new GUIStyle(GUI.skin.box);
			boxStyle.fontSize = 35;

			textStyle = new GUIStyle(GUI.skin.textField);
			textStyle.fontSize = 35;

			buttonStyle = new GUIStyle(GUI.skin.button);
			buttonStyle.fontSize = 35;

			// The columns call into the cache singleton, so they are skipped until it exists and
			// reports that it has loaded.
			if (KoSingletonManager<KoSideloadingCache>.Exists && KoSingletonManager<KoSideloadingCache>.Get.IsLoaded)
			{
				GUILayout.BeginHorizontal();
				GUILayout.BeginVertical();
				DrawStoredAssets();
				GUILayout.EndVertical();

				GUILayout.BeginVertical();
				DrawNewAsset();
				GUILayout.EndVertical();
				GUILayout.BeginVertical();
				DrawRequestAsset();
				GUILayout.EndVertical();

				GUILayout.EndHorizontal();
			}
			else
			{
				GUILayout.Box("KoSideloadingCache is not ready", boxStyle);
			}
		}

		private void DrawStoredAssets()
		{
			var builder = new StringBuilder();
			builder.AppendLine("Cached Files");

			// Iterates the copy returned by StoredAssetMetaDatas, so only stored entries are
			// listed and baked ones never appear.
			KoSingletonManager<KoSideloadingCache>.Get.StoredAssetMetaDatas.ForEachValue((assetMeta) =>
			{
				builder.AppendLine(string.Format("{0} : {1}", assetMeta.id, assetMeta.assetType));
			});

			GUILayout.Box(builder.ToString(), boxStyle, GUILayout.MinWidth(Screen.width*0.25f), GUILayout.MinHeight(Screen.height));
		}

		private void DrawNewAsset()
		{
			newAssetID = GUILayout.TextField(newAssetID, textStyle, GUILayout.MinWidth(Screen.width*0.25f));
			newAssetValue = GUILayout.TextField(newAssetValue, textStyle, GUILayout.MinWidth(Screen.width*0.25f));

			if (GUILayout.Button("Store Asset", buttonStyle, GUILayout.MinWidth(Screen.width*0.25f)))
			{
				byte[] valueData = Encoding.UTF8.GetBytes(newAssetValue);
				// Entries made here are always typed "Text" and have no flags set, so StoreAsset
				// never encrypts them; the hash is taken from the typed value.
				var assetMetaData = new SLAssetMetaData
				{
					id = newAssetID,
					assetType = "Text",
					hash = HashedString.StringToUInt(newAssetValue),
				};

				bool success = KoSingletonManager<KoSideloadingCache>.Get.StoreAsset(assetMetaData, valueData);
				if (!success)
				{
					// A failed store overwrites the value field, so the error shows in the text
					// box.
					newAssetValue = "!ERROR!";
				}
			}
		}

		private void DrawRequestAsset()
		{
			requestedAssetID = GUILayout.TextField(requestedAssetID, textStyle, GUILayout.MinWidth(Screen.width*0.25f));

			if (requestedAssetValue is string)
			{
				GUILayout.TextField(requestedAssetValue.ToString(), textStyle, GUILayout.MinWidth(Screen.width*0.25f));
			}
			else if (requestedAssetValue is Texture)
			{
				GUILayout.Box(requestedAssetValue as Texture, GUILayout.MinWidth(Screen.width*0.25f));
			}

			if (GUILayout.Button("Request Asset", buttonStyle, GUILayout.MinWidth(Screen.width*0.25f)))
			{
				// Uses the default lookup, which also accepts baked metadata, so an id known only
				// from the baked catalogue passes this check and goes on to a load request.
				SLAssetMetaData? assetMetaData = KoSingletonManager<KoSideloadingCache>.Get.GetAssetMetaData(requestedAssetID);
				if (assetMetaData.HasValue)
				{
					switch (assetMetaData.Value.assetType)
					{
						case "Texture":
							// A null texture is replaced by the "!ERROR!" string; the cast to
							// object lets ?? mix a Texture and a string.
							KoSingletonManager<KoSideloadingCache>.Get.GetTextureAsync(requestedAssetID, (texture) => { requestedAssetValue = (object) texture ?? "!ERROR!"; });
							break;

						default:
							KoSingletonManager<KoSideloadingCache>.Get.GetTextAsync(requestedAssetID, (result) => { requestedAssetValue = result ?? "!ERROR!"; });
							break;
					}
				}
				else
				{
					requestedAssetValue = "404: Not found";
				}
			}
		}
	}
}

namespace Quavarel.Sideloading
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Text;
	using Cryptography;
	using Extensions;
	using Managers;
	using Newtonsoft.Json;
	using UnityEngine;

	/// <summary>
	/// Keeps downloaded assets under persistentDataPath/QuavarelCache as one .bin file per asset
	/// id, plus a JSON database of their metadata. Entries from the baked catalogue are used as a
	/// fallback when no stored entry exists.
	/// </summary>
	public class KoSideloadingCache : KoLoadableManager<KoSideloadingCache>, ILoadable
	{
		public const string LOG_CATEGORY = "Caching";

		public bool validateDatabaseOnLoad = true;


		public bool IsInitialized { get; private set; }


		#region ILoadable


		private SLCatalogue _bakedCatalogue;


		public override int LoadPrority
		{
			get { return -100; }
		}

		public IEnumerator BeginLoad()
		{
			// LoadBinaryFile returns null when the database file is absent or unreadable;
			// RecoverDatabase then starts from an empty dictionary.
			byte[] databaseBinary = LoadBinaryFile(GetDatabasePath());
			RecoverDatabase(databaseBinary);

			// Cache baked assets as AppMetaData
			if (bakedCatalogue != null)
			{
				// Keyed by id, so if the catalogue lists an id twice, the later entry replaces the
				// earlier one.
				bakedAssetMetaDatas.Clear();
				for (var i = 0; i < bakedCatalogue.files.Count; i++)
				{
					SLAssetMetaData bakedMetaData = bakedCatalogue.files[i];
					bakedAssetMetaDatas[bakedMetaData.id] = bakedMetaData;
				}
			}

			// Runs after recovery so it checks the entries read from disk. It saves the database
			// even when nothing was removed.
			if (validateDatabaseOnLoad)
			{
				ValidateAndRepairCache();
			}

			yield break;
		}

		public LoadResponse GetLoadResponse()
		{
			return new LoadResponse {loadComplete = true, success = true,};
		}

		public void ResetData()
		{
		}

		#endregion

		#region Caching Interaction


		private Dictionary<HashedString, SLAssetMetaData> storedAssetMetaDatas = new Dictionary<HashedString, SLAssetMetaData>();
		private Dictionary<HashedString, SLAssetMetaData> bakedAssetMetaDatas = new Dictionary<HashedString, SLAssetMetaData>();

		/// <summary>
		/// Loaded from Resources only once. A missing asset or bad JSON is logged and replaced by
		/// an empty catalogue, so the getter returns null only if null was assigned through the
		/// setter.
		/// </summary>
		public SLCatalogue bakedCatalogue
		{
			get
			{
				if (_bakedCatalogue == null)
				{
					try
					{
						// Load Baked Catalogue from resources
						var bakedCatalogueTextAsset = Resources.Load<TextAsset>("bakedCatalogue");
						_bakedCatalogue = JsonConvert.DeserializeObject<SLCatalogue>(bakedCatalogueTextAsset.text);
					}
					catch (Exception ex)
					{
						KoLogger.LogException(ex);
						_bakedCatalogue = new SLCatalogue();
					}
				}

				return _bakedCatalogue;
			}

			set
			{
				_bakedCatalogue = value;
			}
		}

		[Conditional("UNITY_EDITOR")]
		public void SaveBakedCatalogue()
		{
		}

		/// <summary>
		///     Gets a copy of the dictionary of stored asset meta data
		/// </summary>
		public Dictionary<HashedString, SLAssetMetaData> StoredAssetMetaDatas
		{
			// Returns a copy so callers can iterate while the cache changes. The values are
			// structs, so editing them does not touch the cache.
			get { return new Dictionary<HashedString, SLAssetMetaData>(storedAssetMetaDatas); }
		}


		/// <summary>
		///     Gets the meta data for an asset from the cache database
		/// </summary>
		/// <param name="assetID">The ID of the asset</param>
		/// <returns>Null if not found, otherwise an instance of AppMetaData</returns>
		public SLAssetMetaData? GetAssetMetaData(string assetID, bool allowBakedMetadata = true)
		{
			// Before RecoverDatabase has run, the stored dictionary is empty, so only baked
			// entries can be found.
			if (!IsInitialized)
			{
				KoLogger.LogError(LOG_CATEGORY, string.Format("[KoSideloadingCache] Requesting asset `{0}` before the cache has been initialized. This will always yield baked in data", assetID));
			}

			// Search stored data first
			if (storedAssetMetaDatas.ContainsKey(assetID))
			{
				return storedAssetMetaDatas[assetID];
			}

			// Fall back on baked data
			if (allowBakedMetadata && bakedAssetMetaDatas.ContainsKey(assetID))
			{
				return bakedAssetMetaDatas[assetID];
			}

			return null;
		}

		/// <summary>
		///     Validates all currently stored assets and removes invalid entries (eg. assets that were in the cache but no
		///     longer exist)
		/// </summary>
		/// <returns>The number of entries that were removed from the cache</returns>
		public int ValidateAndRepairCache()
		{
			int validationFailures = 0;
			// Builds a new dictionary rather than removing entries inside the foreach, which would
			// throw InvalidOperationException.
			Dictionary<HashedString, SLAssetMetaData> validatedAssets = new Dictionary<HashedString, SLAssetMetaData>();
			foreach (SLAssetMetaData storedAssetMetaData in storedAssetMetaDatas.Values)
			{
				// Check asset is still valid
				var fileInfo = new FileInfo(GetPersistentAssetPath(storedAssetMetaData));
				if (fileInfo.Exists)
				{
					validatedAssets[storedAssetMetaData.id] = storedAssetMetaData;
				}
				else
				{
					KoLogger.LogWarning(LOG_CATEGORY, string.Format("[KoSideloadingCache] ValidateAndRepairCache: Removing asset from database `{0}`", storedAssetMetaData.id));
					validationFailures++;
				}
			}

			storedAssetMetaDatas = validatedAssets;

			// Save changes to the database
			SaveDatabase();

			return validationFailures;
		}


		/// <summary>
		///     Stores an asset in cache
		/// </summary>
		/// <param name="assetMetaData">The meta data for the asset</param>
		/// <param name="assetBinary">The raw bytes of the asset</param>
		/// <returns>TRUE if the cache was successful, FALSE if storing failed</returns>
		public bool StoreAsset(SLAssetMetaData assetMetaData, byte[] assetBinary)
		{
			bool success = false;
			string assetPath = GetPersistentAssetPath(assetMetaData);

			if (!string.IsNullOrEmpty(assetPath) && assetBinary != null)
			{
				// Encrypt
				if ((assetMetaData.flags & SLAssetFlags.SecureInCache) != 0)
				{
					if (KoSingletonManager<KoCryptography>.Exists && KoSingletonManager<KoCryptography>.Get.Encryptor != null)
					{
						try
						{
							assetBinary = KoSingletonManager<KoCryptography>.Get.Encryptor.Encrypt(assetBinary);
						}
						catch (Exception ex)
						{
							KoLogger.LogException(ex);
						}
					}
				}


				// Metadata is recorded only after the write succeeds, so the database never lists
				// a file whose write failed. The whole database is rewritten on every store.
				if (WriteBinaryFile(assetPath, assetBinary))
				{
					storedAssetMetaDatas[assetMetaData.id] = assetMetaData;
					success = true;
					SaveDatabase();
				}
			}

			return success;
		}

		/// <summary>
		///     Load an asset from the cache
		/// </summary>
		/// <param name="assetID">The ID of the asset</param>
		/// <returns>An asset data, or NULL if the asset was not found</returns>
		public byte[] GetAsset(string assetID)
		{
			byte[] asset = null;
			// Baked metadata is excluded because only stored entries have a file on disk.
			SLAssetMetaData? assetMetaData = GetAssetMetaData(assetID, false);
			if (assetMetaData.HasValue)
			{
				string assetPath = GetPersistentAssetPath(assetMetaData.Value);
				if (!string.IsNullOrEmpty(assetPath))
				{
					asset = LoadBinaryFile(assetPath);

					// Decrypt
					if ((assetMetaData.Value.flags & SLAssetFlags.SecureInCache) != 0)
					{
						if (KoSingletonManager<KoCryptography>.Exists && KoSingletonManager<KoCryptography>.Get.Decryptor != null)
						{
							try
							{
								asset = KoSingletonManager<KoCryptography>.Get.Decryptor.Decrypt(asset);
							}
							catch (Exception ex)
							{
								KoLogger.LogException(ex);
							}
						}
					}
				}
			}

			return asset;
		}

		public delegate void GetAssetAsyncCallback<TAsset>(TAsset asset) where TAsset : class;

		public void GetAssetAsync(string assetID, GetAssetAsyncCallback<byte[]> callback)
		{
			// Starts true and is cleared once the coroutine owns the callback. The callback
			// therefore runs exactly once: right away with null when there is no stored entry or
			// path, or later from the coroutine.
			bool hasInvokedOnFailToLoad = true;
			SLAssetMetaData? assetMetaData = GetAssetMetaData(assetID, false);
			if (assetMetaData.HasValue)
			{
				string assetPath = GetPersistentAssetPath(assetMetaData.Value);
				if (!string.IsNullOrEmpty(assetPath))
				{
					StartCoroutine(AsyncLoadBinaryFile(assetPath, (result) =>
					{
						// Decrypt
						if ((assetMetaData.Value.flags & SLAssetFlags.SecureInCache) != 0)
						{
							if (KoSingletonManager<KoCryptography>.Exists && KoSingletonManager<KoCryptography>.Get.Decryptor != null)
							{
								try
								{
									result = KoSingletonManager<KoCryptography>.Get.Decryptor.Decrypt(result);
								}
								catch (Exception ex)
								{
									KoLogger.LogException(ex);
								}
							}
						}

						if (callback != null)
						{
							callback(result);
						}
					}));

					hasInvokedOnFailToLoad = false;
				}
			}

			// If callback has not yet been invoked, return null result to callback
			if (hasInvokedOnFailToLoad && callback != null)
			{
				callback(null);
			}
		}


		/// <summary>
		///     Writes the metadata database as binary
		/// </summary>
		public void SaveDatabase()
		{
			// The whole dictionary is rewritten each time. A write failure is only logged inside
			// WriteBinaryFile.
			string jsonString = JsonConvert.SerializeObject(storedAssetMetaDatas, Formatting.Indented);
			byte[] binary = Encoding.UTF8.GetBytes(jsonString);
			WriteBinaryFile(GetDatabasePath(), binary);
		}

		public static void ClearCache()
		{
			FileInfo databaseFile = new FileInfo(GetDatabasePath());
			// Deletes the entire QuavarelCache directory, which removes every asset file along
			// with the database.
			DirectoryInfo databaseDir = databaseFile.Directory;
			if (databaseDir.Exists)
			{
				databaseDir.Delete(true);
			}

			// The in-memory entries are cleared too, so a later SaveDatabase does not write the
			// deleted entries back.
			if (KoSingletonManager<KoSideloadingCache>.Exists)
			{
				KoSingletonManager<KoSideloadingCache>.Get.storedAssetMetaDatas.Clear();
			}
		}


		#endregion

		#region File IO


		public static string GetDatabasePath()
		{
			// The database and the asset files share this directory; ClearCache relies on that to
			// remove both.
			return string.Format("{0}/QuavarelCache/database.kem", Application.persistentDataPath);
		}


		/// <summary>
		///     Write binary data to a file at the specified path
		/// </summary>
		/// <param name="path">The path to save the file</param>
		/// <param name="binary">The binary data to save</param>
		/// <returns>TRUE if successful, FALSE if failed</returns>
		public static bool WriteBinaryFile(string path, byte[] binary)
		{
			bool success;
			try
			{
				var fileInfo = new FileInfo(path);
				// Creates QuavarelCache on the first write.
				if (!fileInfo.Directory.Exists)
				{
					fileInfo.Directory.Create();
				}

				File.WriteAllBytes(fileInfo.FullName, binary);
				success = true;
			}
			catch (Exception ex)
			{
				KoLogger.LogException(ex);
				success = false;
			}

			return success;
		}


		/// <summary>
		///     Load a group of bytes from the specified file path
		/// </summary>
		/// <param name="path">The file path</param>
		/// <returns>Null if the file does not exist</returns>
		public static byte[] LoadBinaryFile(string path)
		{
			byte[] data = null;
			// Both a missing file and a read error yield null.
			if (File.Exists(path))
			{
				try
				{
					data = File.ReadAllBytes(path);
				}
				catch (Exception ex)
				{
					KoLogger.LogException(ex);
				}
			}

			return data;
		}


		public static IEnumerator AsyncLoadBinaryFile(string path, GetAssetAsyncCallback<byte[]> callback)
		{
			path = "file://" + path;
			var fileRequest = new WWW(path);
			yield return fileRequest;

			if (!string.IsNullOrEmpty(fileRequest.error))
			{
				KoLogger.LogError(LOG_CATEGORY, string.Format("Error loading binary asset from cache:\n{0}", fileRequest.error));

				if (callback != null)
				{
					callback(null);
				}
			}
			else if (fileRequest.bytes == null)
			{
				KoLogger.LogError(LOG_CATEGORY, string.Format("The binary asset loaded successfully but was empty"));

				if (callback != null)
				{
					callback(null);
				}
			}
			else
			{
				// The callback receives its own array, separate from the request disposed below.
				var buffer = new byte[fileRequest.bytes.Length];
				fileRequest.bytes.CopyTo(buffer, 0);

				if (callback != null)
				{
					callback(buffer);
				}
			}

			fileRequest.Dispose();
			fileRequest = null;
		}

		#endregion

		protected string GetPersistentAssetPath(SLAssetMetaData assetMetaData)
		{
			// The id is used directly as the file name, so storing the same id again overwrites
			// its file.
			return string.Format("{0}/QuavarelCache/{1}.bin", Application.persistentDataPath, assetMetaData.id);
		}


		/// <summary>
		/// On null input or bad JSON, the existing dictionary is kept. JSON that deserializes to
		/// null is replaced by an empty dictionary. IsInitialized is set even when recovery failed.
		/// </summary>
		protected void RecoverDatabase(byte[] encodedDatabase)
		{
			// Attempt to read the encoded database
			if (encodedDatabase != null)
			{
				try
				{
					string decoded = Encoding.UTF8.GetString(encodedDatabase);
					storedAssetMetaDatas = JsonConvert.DeserializeObject<Dictionary<HashedString, SLAssetMetaData>>(decoded);
				}
				catch (Exception ex)
				{
					KoLogger.LogException(ex);
				}
			}

			// If no database list has been created then create a new one
			if (storedAssetMetaDatas == null)
			{
				storedAssetMetaDatas = new Dictionary<HashedString, SLAssetMetaData>();
			}

			IsInitialized = true;
		}

		#region Explicit ILoadable


		bool ILoadable.IsLoaded
		{
			get { return IsLoaded; }
			set { IsLoaded = value; }
		}

		#endregion
	}
}

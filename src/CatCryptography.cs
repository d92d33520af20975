using UnityEngine;
using System.Collections;
using Quavarel;
using Quavarel.Cryptography;
using Quavarel.Managers;
using Quavarel.Newtonsoft.Json;

/// <summary>
/// Builds the KoRijndael used as encryptor and decryptor from key and IV bytes stored in a JSON
/// resource.
/// </summary>
public class CatCryptography : KoLoadableManager<CatCryptography>, ILoadable {
	#region Constants & Delegates
	protected const string path = "Other/TestResource";

     public delegate void CryptographerChanged( IEncryptor encryptor, IDecryptor decryptor );
	#endregion

	#region Events
	public event CryptographerChanged OnCryptographerChanged;
	#endregion

	#region Member Variables
	/// <summary>
	/// Cryptography object to manage encryption/decription on our data
	/// </summary>
	protected KoRijndael cryptographer;
	/// <summary>
	/// Load response used to determine load completion;
	/// </summary>
	private LoadResponse loadResponse;
	#endregion

	#region Initialization Methods
	public override int LoadPrority { get { return -10; } }
	/// <summary>
	/// Initialize the cryptographer
	/// </summary>
	protected void Initialize() {
		TextAsset asset = Resources.Load<TextAsset>(path);
		if(asset != null) {
			StringIO data = JsonConvert.DeserializeObject<StringIO>(asset.text);
			// Each call replaces the cryptographer. OnEditorAwake and BeginLoad both call
			// Initialize.
			cryptographer = new KoRijndael { Key = data.testString0, IV = data.testString1 };

            // Subscribers hear about the change only on this path, not when the fallback below is
            // used.
            if(OnCryptographerChanged != null) {
                OnCryptographerChanged( Encryptor, Decryptor );
            }
		} else {
			Debug.LogError("[CatCryptography] Could not initialize");
			// If the resource is missing, a KoRijndael with its default settings is used and no
			// event is raised.
			cryptographer = new KoRijndael();
		}
	}

	/// <summary>
	/// Runs before any asser are initialized
	/// </summary>
	protected void OnEditorAwake() {
		Initialize();
	}
	#endregion

	#region ILoadable Interface Methods
	public IEnumerator BeginLoad() {
		Initialize();
		SetLoadResponse(true, true, string.Empty);
		yield break;
	}

	public virtual void ResetData() {}

	public LoadResponse GetLoadResponse() {
		return loadResponse;
	}

	public void SetLoadResponse(bool loadComplete, bool success = true, string message = "") {
		loadResponse.loadComplete = loadComplete;
		loadResponse.success = success;
		loadResponse.message = message;
	}
	#endregion

	#region Fetch Data Methods
	/// <summary>
	/// Provide the encryptor currently in use
	/// </summary>
	public IEncryptor Encryptor { get { return cryptographer; } }
	/// <summary>
	/// Provide the decryptor currently in use
	/// </summary>
	public IDecryptor Decryptor { get { return cryptographer; } }
	#endregion

	#region Nested Classes
	/// <summary>
	/// Field names must match the JSON property names. Json.NET reads byte[] fields from base64
	/// strings.
	/// </summary>
	private struct StringIO {
		public byte[] testString0;
		public byte[] testString1;
	}
	#endregion

	#region ILoadable Explicit Methods
	bool ILoadable.IsLoaded {
		get { return IsLoaded; }
		set { IsLoaded = value; }
	}
	#endregion
}

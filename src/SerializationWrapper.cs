using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Newtonsoft.Json;

/// <summary>
/// DONOT DELETE, ADD, OR RENAME any fields in this class without discussing with gameplay programmers and PM. The save wrapper is intended to be a fer-save structure, and
/// changes within it need to be versioned in the serializer. Changes on both sides need to be coordinated, otherwise players will not be able to load their game if the change
/// was not done correctly.
/// </summary>
[AutoImport(typeof(KoSerializationManager))]
public class SerializationWrapper : KoSingletonManager<SerializationWrapper>, ISavableSystem, Catastrophe.ISaveData
{
	protected const string DATABASE = "DATABASE";
	protected Dictionary<string, string> database = new Dictionary<string, string>();

	public void Save(KoSavingContext context)
	{
		context.SaveObject<Dictionary<string, string>>(DATABASE, this.database);
	}

	public void Load(KoLoadingContext context)
	{
		// A save with no database entry loads as an empty dictionary.
		this.database = context.LoadObject<Dictionary<string, string>>(DATABASE, new Dictionary<string, string>());
	}

	/// <summary>
	/// A missing key returns an empty string, so an absent key can't be told apart from a stored
	/// empty value.
	/// </summary>
	public string GetString(string key)
	{
		if (this.database.ContainsKey(key))
		{
			return this.database[key];
		}
		return string.Empty;
	}

	public void SetString(string key, string value)
	{
		this.database[key] = value;
	}
}

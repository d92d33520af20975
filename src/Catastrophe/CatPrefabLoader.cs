using Quavarel;
using Quavarel.Managers;
using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// The game's prefab loader: the framework loader, plus the cats' textures.
    /// </summary>
    public class CatPrefabLoader : KoPrefabLoader
    {
        public static new CatPrefabLoader Get
        {
            get { return KoSingletonManager<KoPrefabLoader>.Get as CatPrefabLoader; }
        }

        /// <summary>Fills the managed assets (id and Resources path) from StaticData/ManagedAssets, then streams the atlases.</summary>
        public override void Initialize()
        {
            foreach (KoManagedAssetData data in KoAssetLoader.LoadJSONList<KoManagedAssetData>("StaticData/ManagedAssets"))
            {
                managedAssetDataLookupTable[data.id] = data;
            }
            base.Initialize();
        }

        /// <summary>A texture of the cat's skeleton, from Resources/Cats/&lt;actorID&gt;/&lt;name&gt;.</summary>
        public static Texture2D GetCatTexturePath(CatData data, string textureName)
        {
            return Resources.Load<Texture2D>("Cats/" + data.actorID + "/" + textureName);
        }
    }
}

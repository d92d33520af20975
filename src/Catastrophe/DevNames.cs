using System.Collections.Generic;
using Quavarel;
using Quavarel.Core;
using Quavarel.Utils;

namespace Catastrophe
{
    /// <summary>
    /// Dev names is a simple map from a string unique identifier to a readable
    /// name. Usually, this will be used to map an ad ID to a user name, which
    /// is pretty simple.
    /// </summary>
    public class DevNames : PureSingletonNoUpdate<DevNames>
    {
        /// <summary>
        /// The path to the static data for the dev names. This is a JSON array of objects
        /// with a value and the respective ID that value mapps to.
        /// </summary>
        public static readonly string DEVNAMES_ASSET_PATH = "StaticData/devNames";

        /// <summary>
        /// Internal mapping from the dev ID to the dev name.
        /// </summary>
        private Dictionary<string, string> mDevNames;

        /// <summary>
        /// Gets the dictionary that represents the mapping from the dev ID to the dev name.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetDevNames()
        {
            // The map is built lazily on first use and reused by every later call.
            if (mDevNames == null)
                LoadDevNames();

            return mDevNames;
        }

        /// <summary>
        /// Loads the dev names from the Catastrophe/Resources/StaticData/devNames.json
        /// asset and stores it in the internal mDevNames dictionary.
        /// </summary>
        private void LoadDevNames()
        {
            List<DevNameData> devNameLists = KoAssetLoader.LoadJSONList<DevNameData>
            (
                DEVNAMES_ASSET_PATH, true, true
            );

            // An entry is registered under its adID, its uniqueDeviceID, or both, and null or
            // empty IDs are skipped. The indexer assignment means a repeated ID keeps the name
            // from the last entry that has it.
            mDevNames = new Dictionary<string, string>();
            for (int i = 0; i < devNameLists.Count; i++)
            {
                DevNameData devName = devNameLists[i];

                // Handle the different ID-use cases for dev names (ad ID, GUID, etc)
                if (!string.IsNullOrEmpty(devName.adID))
                {
                    // Just removing potential dupes
                    mDevNames[devName.adID] = devName.niceName;
                }

                if (!string.IsNullOrEmpty(devName.uniqueDeviceID))
                {
                    // Just removing potential dupes
                    mDevNames[devName.uniqueDeviceID] = devName.niceName;
                }
            }
        }
    }
}

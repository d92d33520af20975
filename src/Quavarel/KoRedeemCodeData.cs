/*
 * Describes one redeem code; KoPRManager stores it under codeHash, which must equal the hash of
 * the typed code after uppercasing and stripping whitespace.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;
using Quavarel;

namespace Quavarel {
    public class KoRedeemCodeData {
        public uint codeHash;
        public string windowID;
        public List<KoReward> rewards;

        public string TitleID { get; set; }
        public string DescriptionID { get; set; }
        public string SpriteID { get; set; }
    }

}

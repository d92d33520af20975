using System.Collections.Generic;

namespace Quavarel.Dashboard {
    /// <summary>
    /// A compensation is an alteration that is given to all users (and is saved to the user's data)
    /// <para> 
    /// This should only be done when compensating for users for a "wrongdoing" on the game's part
    /// </para>
    /// </summary>
    public class KoCompensation {
        /// <summary>
        /// Checked against the saved claimedCompensations list, so a guid must stay unique and must
        /// not change once users have claimed it.
        /// </summary>
        public uint guid;

        public string titleID;
        public string descriptionID;
        public List<KoReward> rewards = new List<KoReward>();

        public string notes; //this is never read by the game and is a designer-only field

        public List<string> notifyMessageRecipients = new List<string> ();
        public string notifyMessageTitle;
        public string notifyMessageBody;
    }
}

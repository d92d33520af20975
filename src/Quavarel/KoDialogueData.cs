using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// One dialogue (StaticData/Tutorials): the popup it shows, its title and lines of text in order, and the
    /// dialogues that must be completed before it may run. Dialogues of one family belong to the
    /// same tutorial.
    /// </summary>
    public class KoDialogueData
    {
        public string id;
        public string family;
        public string prototypeID;
        public string titleID;
        public List<string> lineIDs = new List<string>();
        public List<string> requiredDialogues = new List<string>();
    }
}

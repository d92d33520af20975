using System.Collections.Generic;
using Quavarel.Managers;

namespace Catastrophe
{
    /// <summary>
    /// Facts about the cat ids 1 to 805: a cat is usable when the game has data for it.
    /// </summary>
    public static class ActorIDConst
    {
        public const int FIRST_CAT = (int)ActorID.Cat0001;
        public const int LAST_CAT = (int)ActorID.Cat0805;

        public static bool IsCatExcluded(int catNumber)
        {
            return catNumber < FIRST_CAT || catNumber > LAST_CAT
                || KoSingletonManager<CharacterManager>.Get.GetCatData((ActorID)catNumber) == null;
        }

        public static int NumUsableCats
        {
            get { return CreateCatList().Count; }
        }

        /// <summary>Every usable cat, in id order.</summary>
        public static List<ActorID> CreateCatList()
        {
            List<ActorID> cats = new List<ActorID>();
            for (int i = FIRST_CAT; i <= LAST_CAT; i++)
            {
                if (!IsCatExcluded(i))
                {
                    cats.Add((ActorID)i);
                }
            }
            return cats;
        }

        /// <summary>The id after this one, wrapping from the last cat to the first.</summary>
        public static ActorID GetNextCat(ActorID actorID)
        {
            int next = (int)actorID + 1;
            return (ActorID)(next < FIRST_CAT || next > LAST_CAT ? FIRST_CAT : next);
        }

        /// <summary>The cat's short English name from its data, or "" without data.</summary>
        public static string GetNiceName(ActorID actorID)
        {
            CatData data = KoSingletonManager<CharacterManager>.Get.GetCatData(actorID);
            return data != null ? data.analyticsName : string.Empty;
        }
    }
}

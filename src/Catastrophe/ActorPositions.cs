using System.Collections.Generic;
using Quavarel.Managers;

namespace Catastrophe
{
    /// <summary>
    /// Keeps cats that share an arena position from standing on top of each other. The taken
    /// offsets are gathered from the ticker saves and cached until the layout changes.
    /// </summary>
    public static class ActorPositions
    {
        private const float STEP = 0.5f;
        private static Dictionary<ActorPosition, List<KeyValuePair<float, float>>> sTaken;

        public static void DestroyLists()
        {
            sTaken = null;
        }

        /// <summary>
        /// The nearest offset on a grid of STEP around the position that no saved cat there uses
        /// yet, searched ring by ring outwards.
        /// </summary>
        public static void FindNonCollidingOffset(ActorPosition actorPos, out float offsetX, out float offsetY)
        {
            List<KeyValuePair<float, float>> taken = TakenAt(actorPos);
            for (int ring = 0; ; ring++)
            {
                for (int x = -ring; x <= ring; x++)
                {
                    for (int y = -ring; y <= ring; y++)
                    {
                        if (System.Math.Max(System.Math.Abs(x), System.Math.Abs(y)) == ring && !taken.Contains(new KeyValuePair<float, float>(x * STEP, y * STEP)))
                        {
                            offsetX = x * STEP;
                            offsetY = y * STEP;
                            taken.Add(new KeyValuePair<float, float>(offsetX, offsetY));
                            return;
                        }
                    }
                }
            }
        }

        private static List<KeyValuePair<float, float>> TakenAt(ActorPosition actorPos)
        {
            if (sTaken == null)
            {
                sTaken = new Dictionary<ActorPosition, List<KeyValuePair<float, float>>>();
                List<TickerSave> saves = KoSingletonManager<PlayerInfo>.Get.tickerSaves;
                for (int i = 0; i < saves.Count; i++)
                {
                    Taken(saves[i].actorPos).Add(new KeyValuePair<float, float>(saves[i].userOffsetX, saves[i].userOffsetY));
                }
            }
            return Taken(actorPos);
        }

        private static List<KeyValuePair<float, float>> Taken(ActorPosition actorPos)
        {
            List<KeyValuePair<float, float>> list;
            if (!sTaken.TryGetValue(actorPos, out list))
            {
                list = new List<KeyValuePair<float, float>>();
                sTaken[actorPos] = list;
            }
            return list;
        }
    }
}

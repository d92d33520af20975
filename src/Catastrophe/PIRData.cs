using Quavarel;

namespace Catastrophe
{
    /// <summary>
    /// One prize of the fairy popup (StaticData/PIR): its picture and the reward it offers, which
    /// the player can double.
    /// </summary>
    public class PIRData
    {
        public string id;
        public string atlasID;
        public string spriteID;
        public string titleLoc;
        public KoReward reward;
    }
}

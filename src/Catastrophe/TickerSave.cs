using System;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Newtonsoft.Json;

namespace Catastrophe
{
    /// <summary>
    /// What a slotted cat keeps between sessions: its slot and place in the arena, its level, its
    /// click and death times. Saved by PlayerInfo as one JSON string per slot.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TickerSave
    {
        /// <summary>Seconds a cat stays dead before it revives by itself.</summary>
        public const int DEFAULT_REVIVE_DURATION = 60;

        [JsonProperty] public CatInstance catInstance;
        [JsonProperty] public CatSlotID catSlot;
        [JsonProperty] public ActorPosition actorPos;
        [JsonProperty] public float userOffsetX;
        [JsonProperty] public float userOffsetY;
        [JsonProperty] public int level;
        [JsonProperty] public int extraLevels;
        [JsonProperty] public int reviveDuration = DEFAULT_REVIVE_DURATION;
        [JsonProperty] public bool clicked;
        [JsonProperty] public DateTime lastTimeClicked;
        [JsonProperty] public DateTime lastTimeDied;
        [JsonProperty] public DateTime lastTimePowerClicked;
        [JsonProperty] public DateTime purchasedTime;

        public TickerSave()
        {
        }

        public TickerSave(CatInstance catInstance, DateTime lastTimeClicked, DateTime lastTimeDied, CatSlotID catSlot,
                          ActorPosition actorPos, float userOffsetX, float userOffsetY, int startingLevel)
        {
            this.catInstance = catInstance;
            this.lastTimeClicked = lastTimeClicked;
            this.lastTimeDied = lastTimeDied;
            this.catSlot = catSlot;
            this.actorPos = actorPos;
            this.userOffsetX = userOffsetX;
            this.userOffsetY = userOffsetY;
            level = Math.Max(1, startingLevel);
            purchasedTime = MainGame.GameNow;
            catInstance.tickerSave = this;
        }

        public ActorID CatID
        {
            get { return catInstance.data.actorID; }
        }

        public int Stars
        {
            get { return catInstance.NumberOfBoostedStars; }
        }

        /// <summary>A collared (locked) cat stays through prestige.</summary>
        public bool Collared
        {
            get { return catInstance.IsLocked; }
        }

        /// <summary>Seconds left until the cat revives after its last death.</summary>
        public double DeathTimeRemaining
        {
            get { return Math.Max(0, reviveDuration - (MainGame.GameNow - lastTimeDied).TotalSeconds); }
        }

        /// <summary>Hard currency to revive now: one per started minute left, with ReviveCost modifiers.</summary>
        public double ReviveCost
        {
            get
            {
                Modifier cost = KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers(ModifierManager.REVIVE_COST);
                cost.Flat += Math.Ceiling(DeathTimeRemaining / 60.0);
                return cost.Result;
            }
        }

        /// <summary>Keeps the saved level within the cat's current cap.</summary>
        public void CapLevel()
        {
            level = Math.Max(1, Math.Min(level, catInstance.MaxLevel));
        }

        public void Kill()
        {
            lastTimeDied = MainGame.GameNow;
            catInstance.DealDamage(catInstance.CurrentHealth);
        }

        public void Revive()
        {
            lastTimeDied = new DateTime();
            catInstance.ResetHealth();
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>Null when the text is not a save of a known cat.</summary>
        public static TickerSave FromString(string text)
        {
            TickerSave save = JsonConvert.DeserializeObject<TickerSave>(text);
            if (save == null || save.catInstance == null || save.catInstance.data == null)
            {
                return null;
            }
            save.catInstance.tickerSave = save;
            return save;
        }
    }
}

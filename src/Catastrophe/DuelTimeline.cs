/*
 * Models the boss side of a duel as a timeline of per-segment progress rates plus a random
 * difficulty bonus. Construction splits a total progress amount across the segments and rolls the
 * bonus. Evaluate then advances elapsed time and returns one frame's progress. ToString and
 * FromString round-trip only the weights and the bonus as JSON, so a restored timeline restarts at
 * zero elapsed time.
 */
using UnityEngine;
using Quavarel;
using Quavarel.Extensions.RichString;
using Quavarel.Managers;
using IA = UnityEngine.SerializeField;
using SE = System.SerializableAttribute;
using NJ = Quavarel.Newtonsoft.Json.JsonConvert;


namespace Catastrophe
{

  public class DuelTimeline : ISavableAsset
  {
    public const uint DEFAULT_POINTS = 4;

    [SE()]
    protected struct CoreData {
      public float difficultyIncrease;
      public float[] bossWeight;
    }

		public float elapsedTime = 0f;
    protected float difficultyIncrease = 0f;
    protected float[] bossWeight;

    public DuelTimeline() {
      ConstructTimeline(DEFAULT_POINTS);
    }

    public DuelTimeline(uint points) {
      ConstructTimeline(points);
    }

    public static float DuelDuration {
      get { return KoSingletonManager<StaticVariables>.Get.GetFloat("duelDuration"); }
    }

    public uint Points {
      get { return (uint)(bossWeight != null ? bossWeight.Length : 0); }
    }

    /// <summary>
    /// Draws a new bonus by multiplying KoRandomizer.NextDouble() by a ceiling that grows with
    /// location number and is capped at duelRandomVariance; e.g. location 6, threshold 3 and 0.1
    /// per step give 0.2, capped to 0.15 by a variance of 0.15.
    /// </summary>
    public void RecalculateDifficulty() {
      float previousDifficulty = difficultyIncrease;

      float randomVariance = KoSingletonManager<StaticVariables>.Get.GetFloat("duelRandomVariance");
      float minimumDifficulty = KoSingletonManager<StaticVariables>.Get.GetFloat("duelMinimumDifficulty");
      float increasePerLocatoin = KoSingletonManager<StaticVariables>.Get.GetFloat("duelDifficultyIncreasePerLocation");
      float increaseThreshold = KoSingletonManager<StaticVariables>.Get.GetFloat("duelIncreaseThreshold");

      int locationNumber = KoSingletonManager<LocationManager>.Get.LocationNumber;
      float max = (locationNumber / increaseThreshold) * increasePerLocatoin;

      if (max > randomVariance) {
        max = randomVariance;
      }


      // Once a bonus exists it replaces the ceiling, so each later draw is scaled from the
      // previous bonus, and a bonus at or below duelMinimumDifficulty is kept unchanged.
      if (previousDifficulty != 0) {
        max = previousDifficulty;
      }

      if(previousDifficulty == 0 || previousDifficulty > minimumDifficulty) {
        difficultyIncrease = (float)KoRandomizer.NextDouble() * max;
      }

      Debug.LogFormat("Previous: {0}\nCurrent: {1}", previousDifficulty.ToString().blue(), difficultyIncrease.ToString().blue().bold());
    }

    public float Evaluate(float deltaTime) {
      float progress = 0f;
      if (bossWeight != null && Points > 0) {
        elapsedTime += deltaTime;
        // Each weight covers DuelDuration / Points seconds of elapsed time, and later times stay on the
        // last weight. Example: with 4 points over 16 seconds, elapsed 9 gives index 2 and elapsed 30
        // gives index 3.
        uint index = (uint)Mathf.Min((int)(elapsedTime / (DuelDuration / Points)), (int)Points - 1);
        // The bonus scales the rate, so a bonus of 0.15 makes every segment 15% faster.
        progress = bossWeight[index] * deltaTime * (1f + difficultyIncrease);
      }
      return progress;
    }

    public override string ToString()
    {
      return NJ.SerializeObject(new CoreData(){
        bossWeight = this.bossWeight,
        difficultyIncrease = this.difficultyIncrease
      });
    }

    public static DuelTimeline FromString(string str)
    {
      // Building through the default constructor still generates weights and rolls a bonus,
      // reading StaticVariables and LocationManager, before both are overwritten.
      DuelTimeline dt = new DuelTimeline();
      var nd = NJ.DeserializeObject<CoreData>(str);
      dt.bossWeight = nd.bossWeight;
      dt.difficultyIncrease = nd.difficultyIncrease;
      dt.elapsedTime = 0f;
      return dt;
    }

    protected void ConstructTimeline(uint points) {
      if (points == 0) {
        points = DEFAULT_POINTS;
        Debug.LogError("[DuelTimeline] ConstructTimeline: The timeline must have atleast 1 point, defaulting to " + DEFAULT_POINTS);
      }
      bossWeight = new float[points];
      difficultyIncrease = 0f;

      RecalculateDifficulty();

      float healthDecrease = KoSingletonManager<StaticVariables>.Get.GetFloat("duelProgressDecrease");
      // Total progress for the whole duel; each weight is a rate, so weight times segment width
      // summed over all segments equals this total.
      float healthDecreaseRemaining = healthDecrease * DuelDuration;
      // Calculate the normalized time window (segments in the timeline)
      if (points == 1) {
        bossWeight[0] = healthDecrease;
      } else {
        float duelTimeWidth = DuelDuration / points;
        for(int i = 0; i < points - 1; ++i) {
          // Each earlier segment takes 10% to 35% of what remains and the last takes the rest;
          // e.g. total 32 over 4-second segments, a draw of 8 gives weight 2 and leaves 24.
          float randomProgress = Random.Range(healthDecreaseRemaining * 0.1f, healthDecreaseRemaining * 0.35f);

          float t  = randomProgress / duelTimeWidth;
          healthDecreaseRemaining -= randomProgress;
          bossWeight[i] = t;
				}
				bossWeight[points - 1] = healthDecreaseRemaining / duelTimeWidth;
      }
    }

  }

}

using Quavarel;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;
using Xunit;

namespace Catastrophe.Tests
{
    /// <summary>Jobs 1 (start) and 2 (idle combat and gold).</summary>
    [Collection("engine")]
    public class StartTests : IEventListener
    {
        private static string Shown(string path)
        {
            return HeadlessEngine.Find(path).GetComponent<Text>().text;
        }

        [Fact]
        public void FromTheStartTheCatsKillWavesAndTheirCoinsAreCollectedAsTheLocationsAdvance()
        {
            Game.Start();
            Assert.True(Game.Frames(300, () => Object.FindObjectsOfType<DogUI>().Length > 0), "the first wave never appeared");
            Assert.Equal(PlayerInfo.Get.currentEnemyGroup.enemies.Count, Object.FindObjectsOfType<DogUI>().Length);
            Assert.Equal("0", Shown("GlobalUI/HUD/SoftFunds"));
            Assert.Equal("1", Shown("GlobalUI/HUD/Location"));
            int killed = 0, collected = 0;
            KoEvents.RegisterEventListener(MainGame.ENEMY_DIED, this, e => killed++);
            KoEvents.RegisterEventListener("COIN_COLLECTED", this, e => collected++);

            HeadlessEngine.Wait(60);

            Assert.True(killed >= 5, "enemies killed: " + killed);
            Assert.True(collected > 0);
            Assert.True(PlayerInfo.Get.SoftCurrency > 0);
            Assert.Equal(((int)PlayerInfo.Get.SoftCurrency).ToString(), Shown("GlobalUI/HUD/SoftFunds"));
            Assert.True(PlayerInfo.Get.location >= 2);
            Assert.Equal(PlayerInfo.Get.location.ToString(), Shown("GlobalUI/HUD/Location"));
            Assert.Equal(PlayerInfo.Get.waveNumber.ToString(), Shown("GlobalUI/HUD/Wave"));
            Assert.Equal(0, HeadlessEngine.ErrorCount);
            KoEvents.RemoveListener(this);
        }

        [Fact]
        public void ASecondStartOverTheSameDataComesBackToTheArenaWithTheSavedFundsAndLocation()
        {
            string data = Game.NewDataDir();
            Game.Start(data);
            HeadlessEngine.Wait(30);
            HeadlessEngine.Quit();
            double soft = PlayerInfo.Get.SoftCurrency;
            int location = PlayerInfo.Get.location;
            Assert.True(soft > 0);

            MainGame game = Game.Start(data);

            Assert.Equal(soft, PlayerInfo.Get.SoftCurrency, 6);
            Assert.Equal(location, PlayerInfo.Get.location);
            Assert.True(game.TickerCount > 0);
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        /// <summary>
        /// Each stack pays its share once: stacks still flying when the next drop takes their slot
        /// are paid then, and collected (hidden) stacks are shown and paid again when reused.
        /// </summary>
        [Fact]
        public void CoinStacksPayTheirShareOnceAlsoWhenTheirSlotIsTakenOrReused()
        {
            MainGame game = Game.Start();
            game.EjectAllCats(true);
            HeadlessEngine.Wait(2);
            double start = PlayerInfo.Get.SoftCurrency;
            Transform area = HeadlessEngine.Find("ArenaPositions/DogFXArea1").transform;

            CoinDropper2.Spawn(5, 100, GlobalUI.Get);
            CoinDropper2.Spawn(5, 50, GlobalUI.Get);
            HeadlessEngine.Wait(2);
            Assert.Equal(start + 150, PlayerInfo.Get.SoftCurrency, 6);
            CoinDropper2.Spawn(5, 10, GlobalUI.Get);
            Assert.Equal(5, area.GetComponentsInChildren<CollectableStack>().Length);
            HeadlessEngine.Wait(2);

            Assert.Equal(start + 160, PlayerInfo.Get.SoftCurrency, 6);
            Assert.Empty(area.GetComponentsInChildren<CollectableStack>());
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }
    }
}

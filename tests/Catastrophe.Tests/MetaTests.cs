using System.Collections.Generic;
using System.IO;
using Gacha;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Store;
using Quavarel.Tuning;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.Purchasing.Headless;
using Xunit;

namespace Catastrophe.Tests
{
    [Collection("engine")]
    public class MetaTests
    {
        private KoPurchaseResult? mResult;

        /// <summary>
        /// Brings up the managers a purchase goes through, the way Bootstrap holds them.
        /// </summary>
        private static void StartManagers()
        {
            HeadlessEngine.Reset();
            KoEvents.Shutdown();
            StoreStandIn.Reset();
            string data = Path.Combine(Path.GetTempPath(), "meta-tests-" + Path.GetRandomFileName());
            Directory.CreateDirectory(data);
            HeadlessEngine.SetPaths(data);

            HeadlessEngine.RegisterScene("Bootstrap", () =>
            {
                GameObject managers = new GameObject("Managers");
                managers.AddComponent<KoLoader>();
                managers.AddComponent<StaticVariables>();
                managers.AddComponent<KoStatManager>();
                managers.AddComponent<KoTimeManager>();
                managers.AddComponent<CatCryptography>();
                managers.AddComponent<CatSerializationManager>();
                managers.AddComponent<CatLocalizationManager>();
                managers.AddComponent<CatPlayFabManager>();
                managers.AddComponent<CharacterManager>();
                managers.AddComponent<ModifierManager>();
                managers.AddComponent<LocationManager>();
                managers.AddComponent<CatBaseAudioManager>();
                managers.AddComponent<PlayerInfo>();
                managers.AddComponent<CatQuestManager>();
                managers.AddComponent<GachaponManager>();
                managers.AddComponent<CatInventoryManager>();
                managers.AddComponent<CatRewardManager>();
                managers.AddComponent<CatDialogueManager>();
                managers.AddComponent<CatPurchaseManager>();
            });
            UnityEngine.SceneManagement.SceneManager.LoadScene("Bootstrap");
            HeadlessEngine.Frames(60);
        }

        private void Buy(KoPurchaseItem item, KoPurchaseManager.PurchaseCompleteCallback then = null)
        {
            mResult = null;
            CatPurchaseManager.Get.PurchaseItem(item, "MetaTests", (bought, location, result, scalar) =>
            {
                mResult = result;
                if (then != null)
                {
                    then(bought, location, result, scalar);
                }
            });
            HeadlessEngine.Frames(10);
        }

        [Fact]
        public void GachaBoxBoughtWithGameCurrencyRollsACatIntoTheInventory()
        {
            StartManagers();
            PlayerInfo.Get.SetCurrency(CurrencyType.Prestige, 25);
            KoPurchaseItem item = CatPurchaseManager.Get.GetShopItemData("shop_gacha_common").PurchaseItem;
            GachaBoxData box = GachaponManager.Get.GetGachaBoxData("gacha_common");
            int catsBefore = CatInventoryManager.Get.GetItemsOfType<CatInstance>().Count;
            int errorsBefore = HeadlessEngine.ErrorCount;

            // Rolled in the purchase callback, as the summon entry does for a bought box.
            Buy(item, (bought, location, result, scalar) =>
            {
                if (result.IsSuccessful)
                {
                    KoReward? reward = GachaponManager.Get.GetRandomReward(box.id, new CatOwnedRestriction());
                    Assert.True(CatRewardManager.Get.Award(reward.Value));
                }
            });

            Assert.True(mResult.HasValue && mResult.Value.IsSuccessful);
            Assert.Equal(15, PlayerInfo.Get.GetCurrency(CurrencyType.Prestige));
            List<CatInstance> cats = CatInventoryManager.Get.GetItemsOfType<CatInstance>();
            Assert.Equal(catsBefore + 1, cats.Count);
            Assert.Contains(cats[cats.Count - 1].data.actorID, new[] { ActorID.Cat0001, ActorID.Cat0002, ActorID.Cat0003 });
            Assert.Equal(errorsBefore, HeadlessEngine.ErrorCount);

            // Not enough currency for a second box: nothing is taken and no cat is rolled.
            PlayerInfo.Get.SetCurrency(CurrencyType.Prestige, 5);
            Buy(item);
            Assert.Equal(PurchaseResultConstants.RESULT_NOT_ENOUGH_CURRENCY, mResult.Value.resultCode);
            Assert.Equal(5, PlayerInfo.Get.GetCurrency(CurrencyType.Prestige));
            Assert.Equal(catsBefore + 1, CatInventoryManager.Get.GetItemsOfType<CatInstance>().Count);
        }

        [Fact]
        public void RealMoneyItemFailsAsUnpaidUnlessTheTestPays()
        {
            StartManagers();
            KoPurchaseItem item = CatPurchaseManager.Get.GetPurchaseItem("purchase_hard_small");
            double hardBefore = PlayerInfo.Get.GetCurrency(CurrencyType.Hard);

            Buy(item);
            Assert.Equal(PurchaseResultConstants.RESULT_IAP_FAILED_PAYMENT_DECLINED, mResult.Value.resultCode);
            Assert.Equal(hardBefore, PlayerInfo.Get.GetCurrency(CurrencyType.Hard));
            Assert.DoesNotContain(item.ID, CatPurchaseManager.Get.GetPurchasedItemIDs());

            StoreStandIn.Pay("iap_hard_small");
            Buy(item);
            Assert.True(mResult.Value.IsSuccessful);
            Assert.Equal(hardBefore + 100, PlayerInfo.Get.GetCurrency(CurrencyType.Hard));
            Assert.Contains(item.ID, CatPurchaseManager.Get.GetPurchasedItemIDs());
        }
    }
}

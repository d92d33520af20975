using System.Collections.Generic;
using System.IO;
using System.Linq;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Utils;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Catastrophe.Tests
{
    [Collection("engine")]
    public class CoreTests : IEventListener
    {
        private int mLoadingCompleteCount;

        private static void StartEngine()
        {
            HeadlessEngine.Reset();
            KoEvents.Shutdown();
            string data = Path.Combine(Path.GetTempPath(), "core-tests-" + Path.GetRandomFileName());
            Directory.CreateDirectory(data);
            HeadlessEngine.SetPaths(data);
        }

        [Fact]
        public void LoaderBringsManagersUpInPriorityOrderAndCountsFailures()
        {
            StartEngine();
            List<string> loaded = new List<string>();
            System.Action<string> onLog = line =>
            {
                int at = line.IndexOf("[Loader] Loading ");
                if (at >= 0) loaded.Add(line.Substring(at + "[Loader] Loading ".Length).Trim());
            };
            HeadlessEngine.Logged += onLog;
            KoEvents.RegisterEventListener(KoLoader.LOADING_COMPLETE, this, () => mLoadingCompleteCount++);

            HeadlessEngine.RegisterScene("Bootstrap", () =>
            {
                GameObject managers = new GameObject("Managers");
                // Registered out of order: the loader sorts by LoadPrority.
                managers.AddComponent<KoPlayFabFriendRequests>();   // 10, fails: no KoPlayFabManager
                managers.AddComponent<DailyLoginManager>();         // 0
                managers.AddComponent<KoLoader>();
                managers.AddComponent<CatCryptography>();           // -10
                managers.AddComponent<StaticVariables>();           // 0
            });
            UnityEngine.SceneManagement.SceneManager.LoadScene("Bootstrap");
            HeadlessEngine.Frames(10);
            HeadlessEngine.Logged -= onLog;

            KoLoader loader = KoSingletonManager<KoLoader>.Get;
            Assert.Equal(new[] { "CatCryptography", "DailyLoginManager", "StaticVariables", "KoPlayFabFriendRequests" }, loaded.ToArray());
            Assert.Equal(4, loader.TotalManagers);
            Assert.Equal(3, loader.LoadedManagers);
            Assert.Equal(1, loader.FailedManagers);
            Assert.False(loader.IsLoading);
            Assert.Equal(1, mLoadingCompleteCount);
            Assert.True(KoSingletonManager<StaticVariables>.Get.IsLoaded);
            Assert.False(KoSingletonManager<KoPlayFabFriendRequests>.Get.IsLoaded);
            Assert.Equal(30f, StaticVariables.Get.GetFloat("bossTime"));
        }

        [Fact]
        public void SingletonFindsDerivedManagerUnderItsBase()
        {
            StartEngine();
            GameObject managers = new GameObject("Managers");
            CatLocalizationManager localization = managers.AddComponent<CatLocalizationManager>();
            HeadlessEngine.Frames(2);

            Assert.Same(localization, KoSingletonManager<KoLocalizationManager>.Get);
            Assert.Same(localization, KoSingletonManager<KoLocalizationManager>.GetAsIs);
            Assert.Same(localization, CatLocalizationManager.Get);
            Assert.True(KoSingletonManager<CatLocalizationManager>.Exists);

            Object.Destroy(localization);
            HeadlessEngine.Frame();
            Assert.False(KoSingletonManager<KoLocalizationManager>.Exists);
            Assert.Null(KoSingletonManager<KoLocalizationManager>.GetAsIs);
        }
    }
}

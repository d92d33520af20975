using System.Collections;
using System.IO;
using Quavarel;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Catastrophe.Tests
{
    [Collection("engine")]
    public class UITests
    {
        /// <summary>Asks a yes/no question the way the game's coroutines do and keeps the answer.</summary>
        public class Asker : MonoBehaviour
        {
            public UITHandle<PopupSimpleYesNo> handle;
            public bool answered;
            public bool answer;

            public IEnumerator Ask()
            {
                handle = GlobalUI.Get.FullscreenUI.SpawnEntityType<PopupSimpleYesNo>("ui_popup_simple_yesno", "Leave feedback?", "Tell us what you think.");
                yield return handle;
                answer = handle.Entity.GetReturnValue<bool>(UIReturnFrom.Yes);
                answered = true;
            }
        }

        [Fact]
        public void YesNoPopupAnswersItsCallerAndDespawns()
        {
            HeadlessEngine.Reset();
            KoEvents.Shutdown();
            string data = Path.Combine(Path.GetTempPath(), "ui-tests-" + Path.GetRandomFileName());
            Directory.CreateDirectory(data);
            HeadlessEngine.SetPaths(data);

            Object.Instantiate(Resources.Load<GameObject>("UI/GlobalUI")).name = "GlobalUI";
            Asker asker = new GameObject("Asker").AddComponent<Asker>();
            HeadlessEngine.Frame();

            asker.StartCoroutine(asker.Ask());
            HeadlessEngine.Wait(0.5f);

            string popup = HeadlessEngine.PathOf(asker.handle.Entity.gameObject);
            Assert.StartsWith("GlobalUI/FullscreenUI/", popup);
            Assert.Contains(popup + "/Title: \"Leave feedback?\"", HeadlessEngine.Screen());
            Assert.True(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_popup_simple_yesno"));
            Assert.False(asker.answered);

            Assert.True(HeadlessEngine.Click(popup + "/YesButton"));
            HeadlessEngine.Wait(0.5f);

            Assert.True(asker.answered);
            Assert.True(asker.answer);
            Assert.False(asker.handle.isAlive);
            Assert.False(GlobalUI.Get.FullscreenUI.IsIDSpawned("ui_popup_simple_yesno"));
            Assert.Null(HeadlessEngine.Find(popup));
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }
    }
}

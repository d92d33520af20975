using System;
using System.IO;
using Quavarel;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Catastrophe.Tests
{
    /// <summary>Starts the game through the host's code, as `dotnet run --project host` does, and drives it by path.</summary>
    public static class Game
    {
        public const string HUD = "GlobalUI/HUD/", Popups = "GlobalUI/FullscreenUI/", Dialogue = "Managers/DialogueUI/PopupSimpleOkay(Clone)";

        /// <summary>A fresh data folder under the temp dir.</summary>
        public static string NewDataDir()
        {
            return Path.Combine(Path.GetTempPath(), "catastrophe-tests-" + Path.GetRandomFileName());
        }

        /// <summary>Starts over dataDir (a fresh one when null), nothing paid, and runs frames until the arena is up and its cat slots laid out.</summary>
        public static MainGame Start(string dataDir = null)
        {
            KoEvents.Shutdown();
            UnityEngine.Purchasing.Headless.StoreStandIn.Reset();
            Host.Program.Start(dataDir ?? NewDataDir());
            Assert.True(Frames(6000, () => MainGameBehaviour.Exists && MainGameBehaviour.Get.IsInitialized), "the arena never came up");
            MainGame game = MainGameBehaviour.Get.mMainGame;
            Frames(600, () => game.CatSlotUpdaterCount > 0 || game.TickerCount > 0);
            return game;
        }

        /// <summary>Runs frames until done holds (checked before each), at most max; true if it held.</summary>
        public static bool Frames(int max, Func<bool> done)
        {
            for (int i = 0; i < max; i++)
            {
                if (done()) return true;
                HeadlessEngine.Frame();
            }
            return done();
        }

        /// <summary>Runs 20 fps frames for at most the seconds until done holds.</summary>
        public static bool Until(float seconds, Func<bool> done)
        {
            for (float t = 0; t < seconds; t += 0.05f)
            {
                if (done()) return true;
                HeadlessEngine.Frame(0.05f);
            }
            return done();
        }

        public static bool Active(string path)
        {
            GameObject go = HeadlessEngine.Find(path);
            return go != null && go.activeInHierarchy;
        }

        /// <summary>The text shown at the path; null when it is not shown.</summary>
        public static string Shown(string path)
        {
            return Active(path) ? HeadlessEngine.Find(path).GetComponent<UnityEngine.UI.Text>().text : null;
        }

        public static void Click(string path, int frames = 1)
        {
            Assert.True(HeadlessEngine.Click(path), "click " + path);
            HeadlessEngine.Frames(frames);
        }

        public static void Tap(string path)
        {
            Assert.True(HeadlessEngine.Tap(path), "tap " + path);
            HeadlessEngine.Frame();
        }

        /// <summary>Clicks a debug menu button: opens the menu, clicks it and closes the menu.</summary>
        public static void DebugButton(string button)
        {
            Click("Managers/Debug");
            Click("Managers/" + button);
            Click("Managers/Close Debug");
        }

        /// <summary>Oks the guide's dialogues: waits the frames for one, then until none comes for 90 frames.</summary>
        public static void DismissDialogues(int wait = 90)
        {
            while (Frames(wait, () => Active(Dialogue)))
            {
                Click(Dialogue + "/OkayButton");
                Frames(120, () => !Active(Dialogue));
                wait = 90;
            }
        }
    }
}

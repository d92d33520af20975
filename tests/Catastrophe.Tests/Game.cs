using System;
using System.IO;
using Quavarel;
using UnityEngine.Headless;
using Xunit;

namespace Catastrophe.Tests
{
    /// <summary>Starts the game through the host's code, as `dotnet run --project host` does.</summary>
    public static class Game
    {
        /// <summary>A fresh data folder under the temp dir.</summary>
        public static string NewDataDir()
        {
            return Path.Combine(Path.GetTempPath(), "catastrophe-tests-" + Path.GetRandomFileName());
        }

        /// <summary>
        /// Starts over dataDir (a fresh one when null) and runs frames until MainGameBehaviour is
        /// initialized and the cat slots are laid out.
        /// </summary>
        public static MainGame Start(string dataDir = null)
        {
            KoEvents.Shutdown();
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
                if (done())
                {
                    return true;
                }
                HeadlessEngine.Frame();
            }
            return done();
        }
    }
}

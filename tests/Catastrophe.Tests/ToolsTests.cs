/*
 * Tests that drive the headless engine through the game's debug menu and goal listeners, by
 * clicking GUI buttons by their "Managers/..." path and reading the engine's screen text. Each
 * test starts a game, acts through clicks, frames or listeners, checks player or game state, and
 * ends by requiring that the engine logged no errors. The xUnit collection attribute keeps these
 * tests from running in parallel with others in the "engine" collection, as they all use the
 * static HeadlessEngine.
 */
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Utils;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;
using static Catastrophe.Tests.Game;

namespace Catastrophe.Tests
{
    /// <summary>Jobs 29 (debug menu) and 30 (goal trackers).</summary>
    [Collection("engine")]
    public class ToolsTests
    {
        [Fact]
        public void DebugMenuButtonsDoWhatTheirLabelsSay()
        {
            Game.Start();
            // The debug buttons are not on screen until the Debug button opens the menu.
            Assert.DoesNotContain("Managers/Set Gold to 1.57M", HeadlessEngine.Screen());
            Click("Managers/Debug");
            Click("Managers/Set Gold to 1.57M");
            Assert.Equal(1.57e6, PlayerInfo.Get.SoftCurrency);
            Click("Managers/Add 1000% soft currency");
            Assert.Equal(1.57e7 + 10, PlayerInfo.Get.SoftCurrency);
            // A button whose action returns a text is renamed.
            Click("Managers/Block offline earnings");
            // After the click, the same button shows its new label, so its next click would undo
            // the block.
            Assert.Contains("Managers/Unblock offline earnings: [gui button]", HeadlessEngine.Screen());

            Click("Managers/Toggle Graphs");
            // Two seconds of engine time give the graphs and the FPS counter samples to show.
            HeadlessEngine.Wait(2f);
            string screen = HeadlessEngine.Screen();
            // The DPS label may be a plain or decimal number, with an optional space and K, M or B
            // suffix.
            Assert.Matches("DebugGrapher: \"[0-9.]+ ?[KMB]?DPS\"", screen);
            Assert.StartsWith("FPS: 60 ", Shown("DebugMenu/FPS"));
            Assert.Contains("Managers: \"FPS: 60\"", screen);
            Click("Managers/Toggle Graphs");
            // Unity destroys objects at the end of a frame, so one frame must pass before the
            // grapher is gone.
            HeadlessEngine.Frame();
            Assert.Null(GameObject.Find("DebugGrapher"));
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        [Fact]
        public void DebugCatButtonsFillAndEmptyTheSlots()
        {
            MainGame game = Game.Start();
            Click("Managers/Debug");
            // The DPS report reads each cat's hint report, rebuilt with its base damage.
            Click("Managers/Log DPS hint");
            // A cat with an ability: its health reads the abilities, which ask whether it is alive.
            Click("Managers/0006 midas");
            Click("Managers/Get Next Cat");
            // In this fresh game, the next cat goes to slot 02.
            TickerSave midas = PlayerInfo.Get.FindTickerSave(CatSlotID.CatSlot02);
            Assert.Equal(ActorID.Cat0006, midas.CatID);
            Assert.True(midas.catInstance.IsAlive);
            // No cat from 200 up: every slot is empty, twice over.
            Click("Managers/Get Halloween Cats");
            Click("Managers/Get Halloween Cats");
            // With both slots cleared, no tickers remain, yet more than one slot updater exists.
            Assert.Equal(0, game.TickerCount);
            Assert.True(game.CatSlotUpdaterCount > 1);
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }

        [Fact]
        public void GoalListenersFireWhenTheGameReachesTheirGoals()
        {
            Game.Start();
            var fired = new List<string>();
            // Builds a listener with a fixed result and logs "<type> reached" or "<type> lost"
            // each time it is satisfied or unsatisfied.
            KoActionListener Listen(KoActionListener.BaseActionListenerTypes type, string target, KoDynamicNumber.BaseNumberTypes goalType, string goal,
                KoStatManager.Operators op = KoStatManager.Operators.GreaterThanOrEqual)
            {
                var init = new KoActionListenerInit { actionType = (int)type, actionTarget = target, goalType = (int)goalType, goalTarget = goal, mathOperator = op, isResultFixed = true };
                var listener = new KoActionListener(init);
                listener.onActionListenerSatisfied += (l, done) => fired.Add(type + (done ? " reached" : " lost"));
                return listener;
            }
            var number = KoDynamicNumber.BaseNumberTypes.MutableNumber;
            // The goals are two enemies killed, any ENEMY_DIED event, and three seconds of time.
            KoActionListener kills = Listen(KoActionListener.BaseActionListenerTypes.Stat, "ENEMIES_KILLED", number, "2");
            KoActionListener died = Listen(KoActionListener.BaseActionListenerTypes.Event, MainGame.ENEMY_DIED, number, "0");
            KoActionListener time = Listen(KoActionListener.BaseActionListenerTypes.Time, "", number, "3");
            // Fewer kills than seconds gone: the goal is a KoDynamicNumber that counts the seconds, and its first tick fires it.
            KoActionListener slow = Listen(KoActionListener.BaseActionListenerTypes.Stat, "BOSSES_KILLED", KoDynamicNumber.BaseNumberTypes.Time, "", KoStatManager.Operators.LessThan);
            Assert.Empty(fired);

            // Runs at most 3600 frames, a minute at 60 FPS, until all four listeners have fired;
            // on failure the message lists what did fire.
            Assert.True(Game.Frames(60 * 60, () => fired.Count == 4), string.Join(", ", fired));
            // Sorting makes the check independent of the order in which the listeners fired.
            fired.Sort();
            Assert.Equal(new[] { "Event reached", "Stat reached", "Stat reached", "Time reached" }, fired);
            Assert.True(kills.IsCompleted && died.IsCompleted && time.IsCompleted && slow.IsCompleted);
            // Progress is at least the goal of 2 and at most the game's current kill count.
            Assert.InRange(kills.GetProgressedValue(), 2, KoStatManager.Get.GetStat("game", "ENEMIES_KILLED"));
            foreach (KoActionListener listener in new[] { kills, died, time, slow })
            {
                listener.Dispose();
            }
            Assert.Equal(0, HeadlessEngine.ErrorCount);
        }
    }
}

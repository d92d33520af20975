/*
 * Reports frame rate and timing on screen and exposes helpers for general debug buttons. DebugMenu
 * starts an FPS coroutine that, after each window of at least one second, writes frame rate,
 * fixed-step uptime and wall-clock time into fpsLabel. When a DebugManager singleton also exists,
 * it publishes FPS, internet, local and game time and play-time totals through KoDebugger. Those
 * totals are formatted by CalcDayHoursMinsStringFromMinutes. AddButton and RenameButtonText
 * forward to DebugManager's general buttons and do nothing, or return false, when it is absent.
 */
using System;
using Quavarel;
using Quavarel.Managers;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Catastrophe {
    /// <summary>
    /// Pairs a button label with a string-returning callback; the delegate type is also what
    /// AddButton takes.
    /// </summary>
    class ButtonAction {
        public string buttonText;
        public ButtonFunc action;
        public ButtonAction( string buttonText, ButtonFunc action ) {
            this.action = action;
            this.buttonText = buttonText;
        }

        public delegate string ButtonFunc();
    }

    class DebugMenu : MonoBehaviour {
        
        public Text fpsLabel;
        int numFramesExecuted = 0;

        public int fontHeight = 20;

        void Start() {
            StartCoroutine(FPSCounter());
        }

        void FixedUpdate() {
            // Counted once per physics step, so numFramesExecuted * fixedDeltaTime below
            // approximates seconds of fixed-step time, e.g. 3000 steps at 0.02 s gives 60.
            numFramesExecuted++;
        }

        public IEnumerator FPSCounter() {
            float timeSinceLastCount = 0.0f;

            int frameCount = 0;
            while(true) {
                // The loop yields once per frame at its end, so this counts rendered frames in the
                // current window.
                frameCount++;
                timeSinceLastCount += UnityEngine.Time.deltaTime;
                // The rate is frames over the real length of the window, e.g. 61 frames in 1.016 s
                // shows "61" ... formatted with N0 as 60.
                if(timeSinceLastCount >= 1.0f) {
                    if(fpsLabel != null) {
                        fpsLabel.text = string.Format("FPS: {0} Time:{1} SysTime:{2}", ((float)frameCount / timeSinceLastCount).ToString("N0"), (int)(numFramesExecuted * Time.fixedDeltaTime), DateTime.Now.TimeOfDay);

                        // Nested inside the fpsLabel check, so the KoDebugger labels are only
                        // published when fpsLabel is also assigned.
                        if(KoSingletonManager<DebugManager>.Get != null) {
                            KoDebugger.SetLabel("FPS",((float)frameCount / timeSinceLastCount).ToString("N0"));

                            if(KoSingletonManager<KoTimeManager>.Get.HasInternetTime)
                                KoDebugger.SetLabel("\'Net Time", KoTimeManager.Now.ToString("HH:mm:ss"));
                            else
                                KoDebugger.SetLabel("\'Net Time", "??:??:??");

                            KoDebugger.SetLabel("Local Time",DateTime.Now.ToString("HH:mm:ss"));
                            KoDebugger.SetLabel("Game Time",MainGame.GameNow.ToString("HH:mm:ss"));

                            KoDebugger.SetLabel("Total Mins", CalcDayHoursMinsStringFromMinutes(KoSingletonManager<PlayerInfo>.Get.totalMinutesPlayed));
                            KoDebugger.SetLabel("Quest Round Mins", CalcDayHoursMinsStringFromMinutes(KoSingletonManager<PlayerInfo>.Get.roundMinutesPlayed));
                        }
                    }

                    // Reset only after a full window, so every reading averages over at least one
                    // second.
                    frameCount = 0;
                    timeSinceLastCount = 0f;
                }

                yield return new WaitForEndOfFrame();
            }
        }



        /// <summary>
        /// Below 60 minutes the value is rounded up and suffixed "mins", e.g. 45.2 gives "46mins";
        /// otherwise whole days (1440) and hours (60) are peeled off and the rest floored, e.g.
        /// 3000 gives 2 days (2880), 2 hours (120), 0 left, "2d 2h 0m", and 90 gives "1h 30m".
        /// </summary>
        public static string CalcDayHoursMinsStringFromMinutes(double minutes) {
            string result = string.Empty;

            if(minutes < 60) {
                int mins = (int)Math.Ceiling(minutes);
                result += mins + "mins";
            } else {
                int days = (int)Math.Floor(minutes / 1440.0f); minutes -= days * 1440;
                int hours = (int)Math.Floor(minutes / 60.0f); minutes -= hours * 60;
                int mins = (int)Math.Floor(minutes);

                if(days > 0) {
                    result += days + "d " + hours + "h " + mins + "m";
                } else if(hours > 0) {
                    result += hours + "h " + mins + "m";
                } else {
                    result += mins + "m";
                }
            }

            return result;
        }

        public static void AddButton( string buttonText, ButtonAction.ButtonFunc action ) {
            var mgr = KoSingletonManager<DebugManager>.Get;
            if( mgr != null ) {
                // When no DebugManager exists the button is silently dropped; otherwise the
                // delegate's Invoke is handed to the manager as its callback.
                mgr.AddGeneralButton( buttonText, action.Invoke );
            }
        }

        public static bool RenameButtonText( string oldText, string newText ) {
            var mgr = KoSingletonManager<DebugManager>.Get;
            if( mgr != null ) {
                // The manager's own result is passed through; false also covers the case where no
                // manager exists.
                return mgr.RenameGeneralButtonText( oldText, newText );
            }
            return false;
        }
    }
}

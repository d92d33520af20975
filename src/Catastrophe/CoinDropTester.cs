/*
 * Gives an on-screen test panel for coin animations, one row per entry in coinAnimSeqNames plus a
 * final row of one-shot effect buttons. A row's first button spawns a copy of coinDropPrefab to
 * play that row's start clip and keeps it in the matching coinPiles slot. Its "collect" and "auto"
 * buttons play an end clip on that kept instance, schedule it for removal after a second and empty
 * the slot. Every glow, fountain or explosion effect is a separate throwaway instance that
 * GOTweaker removes after one second. Setting GUI.enabled from the slot state means a row can only
 * be started while its slot is empty and only collected while it is filled; Awake must size
 * coinPiles before OnGUI indexes it.
 */
#pragma warning disable 0649
using UnityEngine;

namespace Catastrophe {
    public class CoinDropTester : MonoBehaviour {

        /// <summary>
        /// Every instance made here, piles and effects alike, is a copy of this one prefab, so it
        /// has to hold an animation for every name in both tables.
        /// </summary>
        public GameObject coinDropPrefab;

        // [{0}][0] Start Anim Name
        // [{0}][1] Collect Anim Name
        // [{0}][2] Auto Collect Anim Name
        private string[][] coinAnimSeqNames = {
            new string[]{"Coin_Collect_High_Stack_1_Start", "Coin_Collect_High_Stack_1_End", "Coin_Auto_Collect_High_Stack_1_End"},
            new string[]{"Coin_Collect_High_Stack_2_Start", "Coin_Collect_High_Stack_2_End", "Coin_Auto_Collect_High_Stack_2_End"},
            new string[]{"Coin_Collect_High_Stack_3_Start", "Coin_Collect_High_Stack_3_End", "Coin_Auto_Collect_High_Stack_3_End"},
            new string[]{"Coin_Collect_High_Stack_4_Start", "Coin_Collect_High_Stack_4_End", "Coin_Auto_Collect_High_Stack_4_End"},
            new string[]{"Coin_Collect_High_Stack_5_Start", "Coin_Collect_High_Stack_5_End", "Coin_Auto_Collect_High_Stack_5_End"},
            new string[]{"Coin_Collect_High_Stack_6_Start", "Coin_Collect_High_Stack_6_End", "Coin_Auto_Collect_High_Stack_6_End"},
            new string[]{"Coin_Collect_Low_Stack_1_Start", "Coin_Collect_Low_Stack_1_End", "Coin_Auto_Collect_Low_Stack_1_End"},
            new string[]{"Coin_Collect_Low_Stack_2_Start", "Coin_Collect_Low_Stack_2_End", "Coin_Auto_Collect_Low_Stack_2_End"},
            new string[]{"Coin_Collect_Low_Stack_3_Start", "Coin_Collect_Low_Stack_3_End", "Coin_Auto_Collect_Low_Stack_3_End"},
            new string[]{"Coin_Collect_Low_Stack_4_Start", "Coin_Collect_Low_Stack_4_End", "Coin_Auto_Collect_Low_Stack_4_End"},
        };

        // [0] Coin_Counter_Glow
        // [1] Burst/Explosion
        private string[] coinAnimNames = {
            "Coin_Counter_Glow",
            "Coin_Explosion_Glow",
        };

        /// <summary>
        /// One slot per row of coinAnimSeqNames, at the same index, holding the pile that row
        /// started; null means the row has no live pile.
        /// </summary>
        GameObject[] coinPiles;

        void Awake() {
            // Sized from the table, so row i and slot i always line up, and a row added to the
            // table gets its own slot.
            coinPiles = new GameObject[coinAnimSeqNames.Length];
        }


        void OnGUI() {
            // Each row lays out its three buttons side by side; a button's if-block runs only on
            // the GUI pass that handles the click.
            for( int i = 0; i < coinAnimSeqNames.Length; i++ ) {
                GUILayout.BeginHorizontal();
                
                // Start
                GUI.enabled = coinPiles[i] == null;
                // The start button's label is the start clip name itself.
                if( GUILayout.Button(coinAnimSeqNames[i][0]) ) {
                    GameObject rootGO = GameObject.Instantiate( coinDropPrefab,
                                                                Vector3.zero,
                                                                Quaternion.identity ) as GameObject;

                    // drop the coin pile
                    GOTweaker.TriggerAnim( rootGO, coinAnimSeqNames[i][0] );

                    // record for future use
                    coinPiles[i] = rootGO;

                    // start the coin fountain
                    rootGO = GameObject.Instantiate( coinDropPrefab,
                                                     Vector3.zero,
                                                     Quaternion.identity ) as GameObject;
                    // The fountain instance is not stored anywhere, so the one-second timer below
                    // is its only lifetime.
                    GOTweaker.TriggerAnim( rootGO, coinAnimNames[1] );

                    // automatically destroy after a second
                    GOTweaker.DestroyInSeconds( rootGO, 1f );
                }

                // End
                GUI.enabled = coinPiles[i] != null;
                // This button is disabled while the slot is empty, so coinPiles[i] is non-null
                // inside this block.
                if( GUILayout.Button("collect") ) {
                    // only allowed if an instance exists
                    // recorded as coinPiles[i]

                    // play the end animation
                    GOTweaker.TriggerAnim( coinPiles[i], coinAnimSeqNames[i][1] );

                    // destroy after it completes
                    GOTweaker.DestroyInSeconds( coinPiles[i], 1f );

                    // Emptying the slot at once re-enables this row's start button, so a new pile
                    // can be started while the old one still plays its end clip for up to a
                    // second.
                    coinPiles[i] = null;

                    // do the explosion
                    GameObject rootGO = GameObject.Instantiate( coinDropPrefab,
                                                                 Vector3.zero,
                                                                 Quaternion.identity ) as GameObject;
                    // Index 0 is the counter glow; the fountain in the start branch uses index 1.
                    GOTweaker.TriggerAnim( rootGO, coinAnimNames[0] );

                    // automatically destroy after a second
                    GOTweaker.DestroyInSeconds( rootGO, 1f );

                    // hide now, show again after a wee bit
                    GOTweaker.SetActiveInSeconds( rootGO, 0.5f, true );
                    // Hidden after the half-second reactivation is scheduled; together with the
                    // one-second destroy, the glow is only visible for roughly the second half of
                    // its life.
                    rootGO.SetActive( false );
                }

                // Auto collect
                GUI.enabled = coinPiles[i] != null;
                // Unlike "collect", this plays the row's third clip, and its glow is shown
                // straight away rather than after a delay.
                if( GUILayout.Button("auto") ) {
                    // only allowed if an instance exists
                    // recorded as coinPiles[i]

                    // play the auto end animation
                    GOTweaker.TriggerAnim( coinPiles[i], coinAnimSeqNames[i][2] );

                    // destroy after it completes
                    GOTweaker.DestroyInSeconds( coinPiles[i], 1f );

                    coinPiles[i] = null;

                    // do the explosion
                    GameObject rootGO = GameObject.Instantiate( coinDropPrefab,
                                                                 Vector3.zero,
                                                                 Quaternion.identity ) as GameObject;
                    GOTweaker.TriggerAnim( rootGO, coinAnimNames[0] );

                    // automatically destroy after a second
                    GOTweaker.DestroyInSeconds( rootGO, 1f );
                }

                // Each button above sets GUI.enabled itself, but the extras loop below does not,
                // so this reset keeps those buttons from inheriting the last row's disabled state.
                GUI.enabled = true;

                GUILayout.EndHorizontal();
            }

            // extras
            // Some animations don't have start/end
            for( int i = 0; i < coinAnimNames.Length; i++ ) {
                // Nothing is tracked for these, so repeated clicks stack several instances, each
                // removed one second after its own click.
                if( GUILayout.Button(coinAnimNames[i]) ) {
                    GameObject rootGO = GameObject.Instantiate( coinDropPrefab,
                                                                Vector3.zero,
                                                                Quaternion.identity ) as GameObject;
                    GOTweaker.TriggerAnim( rootGO, coinAnimNames[i] );
                    GOTweaker.DestroyInSeconds( rootGO, 1f );
                }
            }
        }
    }
}
#pragma warning restore 0649

/*
 * Keeps a singleton stack of game phases, with the base phase at index 0 and the current phase at
 * the end of the list. Shift, Pop, Push, PopUntil and ClearAndPush change the stack and, unless
 * told not to, dispatch NEW_PHASE through KoEvents with this object passed as an IGamePhasesConst.
 * Calls that change nothing send no event.
 */
using System.Collections.Generic;
using Quavarel.Core;
using Quavarel;

namespace Catastrophe
{
    public class GamePhases : PureSingletonNoUpdate<GamePhases>, IGamePhasesConst
    {
        public const string NEW_PHASE = "NEW_PHASE";

        private List<GamePhase> phaseStack = new List<GamePhase>();

        // . . . 
        // push
        // push <- current step
        // . . .
        // /////////////////////

        // . . . 
        // push <-pop
        // push <- current step
        // . . .
        // /////////////////////

        private IGamePhasesConst GetAsConst()
        {
            // Listeners receive the object through its IGamePhasesConst interface rather than as
            // the class.
            return (IGamePhasesConst)this;
        }

        /// <summary>
        /// Replaces the current phase instead of stacking a new one, e.g. [A, B] shifted to C
        /// becomes [A, C]; on an empty stack it adds the phase.
        /// </summary>
        public void Shift(GamePhase newPhase, bool sendEvent = true) {
            if(phaseStack.Count > 0 && phaseStack[phaseStack.Count - 1] == newPhase) {
                return;
            }

            if (phaseStack.Count > 0)
            {
                phaseStack[phaseStack.Count - 1] = newPhase;
            }
            else
            {
                phaseStack.Add(newPhase);
            }

            if(sendEvent)
                SendEvent ();
        }


        /// <summary>
        /// An empty stack is left alone and sends no event.
        /// </summary>
        public void Pop(bool sendEvent = true) {
            if (phaseStack.Count > 0)
            {
                phaseStack.RemoveAt(phaseStack.Count - 1);
                if (sendEvent)
                    SendEvent();
            }
        }

        /// <summary>
        /// On an empty stack this and PeekBottom return GamePhase.Invalid rather than throwing.
        /// </summary>
        public GamePhase PeekTop() {
            if (phaseStack.Count > 0)
            {
                return phaseStack[phaseStack.Count-1];
            }
            return GamePhase.Invalid;
        }

        public GamePhase PeekBottom() {
            if (phaseStack.Count > 0) {
                return phaseStack[0];
            }
            return GamePhase.Invalid;
        }

        public void Push(GamePhase newSubPhase, bool sendEvent = true) {
            phaseStack.Add(newSubPhase);
            if (sendEvent)
                SendEvent();
        }

        /// <summary>
        /// Pops until newTop is on top. If newTop is absent, the whole stack is emptied, e.g. [A,
        /// B, C] popped until B leaves [A, B], and until D leaves [].
        /// </summary>
        public void PopUntil(GamePhase newTop, bool sendEvent = true) {
            bool wereThereChanges = false;
            while (phaseStack.Count > 0 && phaseStack[phaseStack.Count - 1] != newTop) { // equals operator is overloaded for GamePhase class
                phaseStack.RemoveAt(phaseStack.Count - 1);
                wereThereChanges = true;
            }

            if(wereThereChanges && sendEvent)
                SendEvent();
        }

        /// <summary>
        /// Skips both the work and the event when newPhase is already the only phase.
        /// </summary>
        public void ClearAndPush(GamePhase newPhase, bool sendEvent = true) {
            if(phaseStack.Count == 1 && phaseStack[0] == newPhase) { 
                // equals operator is overloaded for GamePhase class
                return;
            }
            phaseStack.Clear();
            phaseStack.Add(newPhase);
            if (sendEvent)
                SendEvent();
        }

        private void SendEvent()
        {
            KoEvents.DispatchEvent(NEW_PHASE, GetAsConst());
        }

        /// <summary>
        /// Joins the phases bottom to top with slashes, e.g. A/B/C; an empty stack gives an empty
        /// string.
        /// </summary>
        public override string ToString() {
            string result = string.Empty;
            for(int x = 0; x < phaseStack.Count; x++) {
                if(result.Length > 0) {
                    result += "/"; 
                }
                result += phaseStack[x].ToString();
            }
            return result;
        }
    }
}

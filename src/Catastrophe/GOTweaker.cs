/*
 * A static registry maps each game object to its GOTweaker. The static helpers fetch or create
 * that entry through For and append a tweak, and the chained methods return the same tweaker so
 * more tweaks can follow. Every tweak is a GOTweakerUpdate: Step counts elapsed time and calls
 * Apply with a 0..1 progress, and a true result from Step removes the tweak. An entry leaves the
 * registry when its object is gone, when it has no tweaks left, or when a clearing method drops
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quavarel;
using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// Timed tweaks of game objects (moves, scales, layer changes, animations, delayed actions).
    /// Each object with tweaks has one GOTweaker; its tweaks run in tweakID order, in the order
    /// they were added within an ID, each after its own delay. GlobalUpdate advances them all
    /// (MainGameBehaviour calls it every frame); tweaks of destroyed objects are dropped.
    /// </summary>
    public class GOTweaker
    {
        public enum MoveStyle
        {
            Linear,
            AccAndDec,
            Acceleration2,
            Deceleration
        }

        public enum RectVar
        {
            Left
        }

        #region Tweaks
        /// <summary>
        /// One tweak: waits delay seconds, then runs over duration seconds.
        /// </summary>
        public abstract class GOTweakerUpdate
        {
            /// <summary>
            /// Sets the stepping order within a frame and groups tweaks for ClearAllTweaksWithID.
            /// </summary>
            public readonly int tweakID;
            /// <summary>
            /// Set after construction by StartLater, Oscillate and the action tweaks.
            /// </summary>
            public float delay;
            protected readonly float duration;
            /// <summary>
            /// Time since the tweak was added, including its delay.
            /// </summary>
            private float mTime;

            protected GOTweakerUpdate(float duration, int tweakID)
            {
                this.duration = duration;
                this.tweakID = tweakID;
            }

            /// <summary>Advances by deltaTime; true once finished.</summary>
            public virtual bool Step(GameObject go, float deltaTime)
            {
                mTime += deltaTime;
                if (mTime < delay)
                {
                    return false;
                }
                // Example: with delay 0.5 and duration 1, after 1 second of steps the progress is
                // 0.5. A duration of 0 jumps straight to 1 and finishes on the first step past the
                // delay.
                float progress = duration > 0f ? Mathf.Clamp01((mTime - delay) / duration) : 1f;
                Apply(go, progress);
                // The finishing step applies progress exactly 1, so the end state is set before
                // the tweak is removed.
                return progress >= 1f;
            }

            /// <summary>Puts the object at a point of the tweak, 0 = start, 1 = end.</summary>
            public abstract void Apply(GameObject go, float progress);
        }

        public class GOTweakerMove : GOTweakerUpdate
        {
            private readonly Vector3 mStart, mEnd;
            private readonly bool mLocal;
            private readonly MoveStyle mStyle;

            public GOTweakerMove(Vector3 start, Vector3 end, float duration, bool local, MoveStyle style, string name, int tweakID = 0)
                : base(duration, tweakID)
            {
                mStart = start;
                mEnd = end;
                mLocal = local;
                mStyle = style;
            }

            public override void Apply(GameObject go, float progress)
            {
                // The style eases the progress before interpolation; with mLocal set, the
                // positions are relative to the parent.
                Vector3 position = Vector3.Lerp(mStart, mEnd, AdjustExtent(progress, mStyle));
                if (mLocal)
                {
                    go.transform.localPosition = position;
                }
                else
                {
                    go.transform.position = position;
                }
            }
        }

        public class GOTweakerMoveScale : GOTweakerUpdate
        {
            private readonly GameObject mTarget;
            private readonly Vector3 mFrom, mTo;
            private readonly MoveStyle mStyle;

            public GOTweakerMoveScale(GameObject target, Vector3 from, Vector3 to, float duration, MoveStyle style, int tweakID = 0)
                : base(duration, tweakID)
            {
                mTarget = target;
                mFrom = from;
                mTo = to;
                mStyle = style;
            }

            public override void Apply(GameObject go, float progress)
            {
                // mTarget may differ from the object the tweak is registered on; once mTarget is
                // destroyed, the tweak changes nothing but still runs to its end.
                if (mTarget)
                {
                    mTarget.transform.localScale = Vector3.Lerp(mFrom, mTo, AdjustExtent(progress, mStyle));
                }
            }
        }

        /// <summary>A scale that grows quickly at first and settles (Deceleration).</summary>
        public class GOTweakerGrowScale : GOTweakerMoveScale
        {
            public GOTweakerGrowScale(GameObject target, Vector3 from, Vector3 to, float duration, int tweakID = 0)
                : base(target, from, to, duration, MoveStyle.Deceleration, tweakID)
            {
            }
        }

        /// <summary>A sine swing: center + amplitude * sin(2π cycles t); absolute sets the local
        /// position, otherwise the swing is added to the (world) position that other tweaks set.</summary>
        private class GOTweakerOscillate : GOTweakerUpdate
        {
            private readonly float mCycles;
            private readonly Vector3 mCenter, mAmplitude;
            private readonly bool mAbsolute;
            private Vector3 mLastOffset;

            public GOTweakerOscillate(float duration, float cycles, Vector3 center, Vector3 amplitude, bool absolute, int tweakID)
                : base(duration, tweakID)
            {
                mCycles = cycles;
                mCenter = center;
                mAmplitude = amplitude;
                mAbsolute = absolute;
            }

            public override void Apply(GameObject go, float progress)
            {
                // Example: with cycles 1 and amplitude (0,1,0), progress 0.25 gives (0,1,0) and
                // 0.5 gives zero; whole cycles end at offset zero.
                Vector3 offset = mAmplitude * Mathf.Sin(2f * Mathf.PI * mCycles * progress);
                if (mAbsolute)
                {
                    go.transform.localPosition = mCenter + offset;
                }
                else
                {
                    // Only the change since the last frame is added, so moves made by other tweaks
                    // in between are kept. The first frame adds the full center plus offset
                    // because mLastOffset starts at zero.
                    go.transform.position += mCenter + offset - mLastOffset;
                    mLastOffset = mCenter + offset;
                }
            }
        }

        private class GOTweakerRect : GOTweakerUpdate
        {
            private readonly float mStart, mEnd;
            private readonly MoveStyle mStyle;

            public GOTweakerRect(float start, float end, float duration, MoveStyle style, int tweakID)
                : base(duration, tweakID)
            {
                mStart = start;
                mEnd = end;
                mStyle = style;
            }

            public override void Apply(GameObject go, float progress)
            {
                // Needs a RectTransform on the object; offsetMin.x is the left edge's offset from
                // its anchor.
                RectTransform rect = go.GetComponent<RectTransform>();
                Vector2 offsetMin = rect.offsetMin;
                offsetMin.x = Mathf.Lerp(mStart, mEnd, AdjustExtent(progress, mStyle));
                rect.offsetMin = offsetMin;
            }
        }

        /// <summary>Runs an action once its delay is over.</summary>
        private class GOTweakerAction : GOTweakerUpdate
        {
            private readonly Action<GameObject> mAction;

            public GOTweakerAction(float delay, int tweakID, Action<GameObject> action)
                : base(0f, tweakID)
            {
                this.delay = delay;
                mAction = action;
            }

            public override void Apply(GameObject go, float progress)
            {
                mAction(go);
            }
        }

        /// <summary>Runs its tweaks one after another.</summary>
        private class GOTweakerSequence : GOTweakerUpdate
        {
            private readonly Queue<GOTweakerUpdate> mSteps;

            public GOTweakerSequence(IEnumerable<GOTweakerUpdate> steps, int tweakID)
                : base(0f, tweakID)
            {
                mSteps = new Queue<GOTweakerUpdate>(steps);
            }

            public override bool Step(GameObject go, float deltaTime)
            {
                // When a step finishes, the next one is stepped at once with zero time, so it
                // shows its start state this frame; the unused part of the frame's time is not
                // carried over.
                while (mSteps.Count > 0 && mSteps.Peek().Step(go, deltaTime))
                {
                    mSteps.Dequeue();
                    deltaTime = 0f;
                }
                return mSteps.Count == 0;
            }

            public override void Apply(GameObject go, float progress)
            {
            }
        }
        #endregion

        /// <summary>
        /// Keys are game objects, so an object has at most one tweaker here.
        /// </summary>
        private static readonly Dictionary<GameObject, GOTweaker> sTweakers = new Dictionary<GameObject, GOTweaker>();

        private readonly GameObject mGO;
        private readonly List<GOTweakerUpdate> mUpdates = new List<GOTweakerUpdate>();

        private GOTweaker(GameObject go)
        {
            mGO = go;
        }

        private static GOTweaker For(GameObject go)
        {
            GOTweaker tweaker;
            if (!sTweakers.TryGetValue(go, out tweaker))
            {
                tweaker = new GOTweaker(go);
                // Created on first use; Update removes it again once it runs empty.
                sTweakers[go] = tweaker;
            }
            return tweaker;
        }

        private GOTweaker Add(GOTweakerUpdate update)
        {
            mUpdates.Add(update);
            return this;
        }

        #region Chained tweaks
        public GOTweaker Oscillate(float duration, float delay, float cycles, Vector3 center, Vector3 amplitude, bool absolute, int tweakID)
        {
            return Add(new GOTweakerOscillate(duration, cycles, center, amplitude, absolute, tweakID) { delay = delay });
        }

        public GOTweaker Sequence(int tweakID, List<GOTweakerUpdate> steps)
        {
            return Add(new GOTweakerSequence(steps, tweakID));
        }

        /// <summary>Plays a (Spine) animation after seconds, as SpineTools.TriggerAnim.</summary>
        public GOTweaker TriggerAnimInSeconds(float seconds, string animName, bool loop = false, string followupAnim = null,
            global::Spine.AnimationState.StartEndDelegate endOfAnimFunc = null, float blendTime = 0f, bool resetPose = false, int tweakID = 0)
        {
            return Add(new GOTweakerAction(seconds, tweakID, go => SpineTools.TriggerAnim(go, animName, loop, followupAnim, endOfAnimFunc, resetPose, blendTime)));
        }
        #endregion

        #region Static tweaks
        public static GOTweaker Move(GameObject go, Vector3 start, Vector3 end, float duration, bool applyNow, bool local, MoveStyle style, string name, int tweakID)
        {
            GOTweakerMove move = new GOTweakerMove(start, end, duration, local, style, name, tweakID);
            if (applyNow)
            {
                // Puts the object at start right away, before the first GlobalUpdate, so it does
                // not show at its old place for a frame.
                move.Apply(go, 0f);
            }
            return For(go).Add(move);
        }

        public static GOTweaker AdjustRect(GameObject go, float start, float end, RectVar variable, float duration, MoveStyle style, int tweakID)
        {
            // Animates offsetMin.x from start to end.
            return For(go).Add(new GOTweakerRect(start, end, duration, style, tweakID));
        }

        public static GOTweaker StartLater(GameObject go, float seconds, GOTweakerUpdate update)
        {
            // Overwrites any delay the update already had.
            update.delay = seconds;
            return For(go).Add(update);
        }

        public static GOTweaker ChangeLayerInSeconds(GameObject go, float seconds, string sortingLayerName)
        {
            return ChangeLayerInSeconds(go, seconds, sortingLayerName, 0, 0);
        }

        public static GOTweaker ChangeLayerInSeconds(GameObject go, float seconds, string sortingLayerName, int sortingOrder, int tweakID)
        {
            return For(go).Add(new GOTweakerAction(seconds, tweakID, g => UITools.SetSpriteLayer(g, sortingLayerName, sortingOrder)));
        }

        public static GOTweaker PerformActionInSeconds(GameObject go, float seconds, int tweakID, Action<GameObject> action)
        {
            return For(go).Add(new GOTweakerAction(seconds, tweakID, action));
        }

        public static GOTweaker SetActiveInSeconds(GameObject go, float seconds, bool active)
        {
            return For(go).Add(new GOTweakerAction(seconds, 0, g => g.SetActive(active)));
        }

        public static GOTweaker DestroyInSeconds(GameObject go, float seconds)
        {
            return For(go).Add(new GOTweakerAction(seconds, 0, g => UnityEngine.Object.Destroy(g)));
        }

        /// <summary>Plays a (Spine) animation now.</summary>
        public static void TriggerAnim(GameObject go, string animName, bool loop = false)
        {
            SpineTools.TriggerAnim(go, animName, loop, null, null, false);
        }
        #endregion

        #region Clearing
        /// <summary>Drops the object's tweaks (and its children's with includeChildren).</summary>
        public static void ClearAllTweaks(GameObject go, bool includeChildren)
        {
            // Drops the whole tweaker entry, not single tweaks.
            ForgetAbout(go, includeChildren);
        }

        public static void ClearAllTweaksWithID(GameObject go, int tweakID, bool includeChildren)
        {
            foreach (GameObject target in Targets(go, includeChildren))
            {
                // Keys from Targets come out of sTweakers, so the indexer finds each one.
                sTweakers[target].mUpdates.RemoveAll(u => u.tweakID == tweakID);
            }
        }

        public static void ForgetAbout(GameObject go, bool includeChildren = false)
        {
            foreach (GameObject target in Targets(go, includeChildren))
            {
                // Only the registry entry goes; a tweaker in the copy being walked by the current
                // GlobalUpdate still gets that frame's step.
                sTweakers.Remove(target);
            }
        }

        public static void DestroyGO(ref GameObject go)
        {
            if (go)
            {
                ForgetAbout(go, true);
                UnityEngine.Object.Destroy(go);
            }
            // The caller's reference is set to null even when the object was already destroyed.
            go = null;
        }

        private static List<GameObject> Targets(GameObject go, bool includeChildren)
        {
            // The k check skips keys whose objects are destroyed; IsChildOf also matches go itself
            // and descendants at any depth.
            return sTweakers.Keys.Where(k => k == go || (includeChildren && k && k.transform.IsChildOf(go.transform))).ToList();
        }
        #endregion

        /// <summary>Advances every tweak by deltaTime seconds.</summary>
        public static void GlobalUpdate(float deltaTime)
        {
            // Walks a copy because Update removes entries from sTweakers while the loop runs.
            foreach (GOTweaker tweaker in sTweakers.Values.ToArray())
            {
                tweaker.Update(deltaTime);
            }
        }

        private void Update(float deltaTime)
        {
            // OrderBy is stable, so tweaks with equal IDs keep the order they were added; the
            // array copy lets tweaks be removed during the loop.
            foreach (GOTweakerUpdate update in mUpdates.OrderBy(u => u.tweakID).ToArray())
            {
                // An action may destroy the object; the remaining tweaks are then skipped.
                if (!mGO)
                {
                    break;
                }
                // The Contains check skips tweaks that an earlier action in this loop removed, for
                // example through ClearAllTweaksWithID.
                if (mUpdates.Contains(update) && update.Step(mGO, deltaTime))
                {
                    mUpdates.Remove(update);
                }
            }
            if (!mGO || mUpdates.Count == 0)
            {
                // Removes the entry only while it still belongs to this tweaker, so a tweaker
                // created for the same object after ForgetAbout is kept.
                if (sTweakers.TryGetValue(mGO, out GOTweaker current) && current == this)
                {
                    sTweakers.Remove(mGO);
                }
            }
        }

        /// <summary>
        /// Eases a 0..1 progress by the style.
        /// </summary>
        public static float AdjustExtent(float progress, MoveStyle style)
        {
            switch (style)
            {
                case MoveStyle.AccAndDec:
                    // Smoothstep: 0.25 gives 0.15625 and 0.5 gives 0.5, slow at both ends.
                    return progress * progress * (3f - 2f * progress);
                case MoveStyle.Acceleration2:
                    // 0.5 gives 0.25: a slow start.
                    return progress * progress;
                case MoveStyle.Deceleration:
                    // 0.5 gives 0.75: a fast start and a slow end.
                    return 1f - (1f - progress) * (1f - progress);
                default:
                    return progress;
            }
        }

        /// <summary>The object's path from its root, "Root/Child/Leaf".</summary>
        public static string FullGOName(Transform transform)
        {
            // Recurses up to the root, so a Button under Panel under Canvas gives
            // "Canvas/Panel/Button".
            return transform.parent == null ? transform.name : FullGOName(transform.parent) + "/" + transform.name;
        }
    }
}

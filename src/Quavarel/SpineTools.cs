/*
 * Static helpers around Spine's SkeletonAnimation. They read an animation's event timelines
 * (counts, times, distinct names and duration), find skeleton components and bone transforms in a
 * hierarchy, attach event handlers, and start animations on track 0 with mixing, a queued
 * follow-up and an end callback. Animations are looked up by name through
 * skeletonData.FindAnimation; depending on the method, a missing name gives zero, null, false or
 * an empty list. OnGUI_Events keeps a description of the current animation's events in a string
 * held by the caller, and two material helpers switch a mesh renderer between the Spine skeleton
 * shader and a black-and-white shader.
 */
namespace Quavarel
{
    using Quavarel.Utils;
    using System;
    using System.Collections.Generic;
    using Spine.Unity;
    using UnityEngine;

    public static class SpineTools
    {
        public static int CountTriggersInAnim(SkeletonAnimation skelAnim, string animName, string triggerName)
        {
            int count = 0;
            // Needs a non-null state; unlike HasAnimation, this method does not check for it.
            global::Spine.Animation animation = skelAnim.state.Data.skeletonData.FindAnimation(animName);
            if (animation != null)
            {
                foreach (global::Spine.Timeline timeline in animation.Timelines)
                {
                    // An exact type match, so a subclass of EventTimeline would be skipped.
                    if (timeline.GetType() == typeof(global::Spine.EventTimeline))
                    {
                        global::Spine.EventTimeline eventTimeline = (global::Spine.EventTimeline)timeline;
                        for (int i = 0; i < eventTimeline.Events.Length; i++)
                        {
                            if (eventTimeline.Events[i].Data.name == triggerName)
                            {
                                count++;
                            }
                        }
                    }
                }
            }
            return count;
        }

        public static List<float> ExtractTriggerTimesFromAnim(SkeletonAnimation skelAnim, string animName, string triggerName)
        {
            List<float> list = new List<float>();
            int count = 0;
            global::Spine.Animation animation = skelAnim.state.Data.skeletonData.FindAnimation(animName);
            if (animation != null)
            {
                foreach (global::Spine.Timeline timeline in animation.Timelines)
                {
                    if (timeline.GetType() == typeof(global::Spine.EventTimeline))
                    {
                        global::Spine.EventTimeline eventTimeline = (global::Spine.EventTimeline)timeline;
                        for (int i = 0; i < eventTimeline.Events.Length; i++)
                        {
                            if (eventTimeline.Events[i].Data.name == triggerName)
                            {
                                // frames and Events share the same index, so frames[i] is the time
                                // of event i.
                                list.Add(eventTimeline.frames[i]);
                                count++;
                            }
                        }
                    }
                }
            }
            // Returns null rather than an empty list when the animation is missing or has no
            // matching event.
            return (count <= 0) ? null : list;
        }

        public static List<string> ExtractTriggerNamesFromAnim(SkeletonAnimation skelAnim, string animName)
        {
            List<string> list = new List<string>();
            global::Spine.Animation animation = skelAnim.state.Data.skeletonData.FindAnimation(animName);
            if (animation != null)
            {
                foreach (global::Spine.Timeline timeline in animation.Timelines)
                {
                    if (timeline.GetType() == typeof(global::Spine.EventTimeline))
                    {
                        global::Spine.EventTimeline eventTimeline = (global::Spine.EventTimeline)timeline;
                        for (int i = 0; i < eventTimeline.Events.Length; i++)
                        {
                            string name = eventTimeline.Events[i].Data.name;
                            // Keeps names in the order first seen and drops duplicates.
                            if (!list.Contains(name))
                            {
                                list.Add(name);
                            }
                        }
                    }
                }
            }
            return list;
        }

        public static float CalcAnimDuration(SkeletonAnimation skelAnim, string animName)
        {
            float result = 0f;
            global::Spine.Animation animation = skelAnim.state.Data.skeletonData.FindAnimation(animName);
            if (animation != null)
            {
                // Stays 0 when the animation is not found, which looks the same as a zero-length
                // animation.
                result = animation.duration;
            }
            return result;
        }

        public static bool HasAnimation(SkeletonAnimation skelAnim, string animName)
        {
            // A null component only warns, a null state logs an error, and both return false.
            if (skelAnim == null)
            {
                Debug.LogWarningFormat("Calling HasAnimation with a NULL skelAnim (animName='{0}')", new object[] { animName });
                return false;
            }
            if (skelAnim.state == null)
            {
                Debug.LogErrorFormat("'{0}' is calling HasAnimation with a skelAnim that has a NULL state (animName='{1}')", new object[]
                {
                    skelAnim.gameObject.name,
                    animName
                });
                return false;
            }
            global::Spine.Animation animation = skelAnim.state.Data.skeletonData.FindAnimation(animName);
            return animation != null;
        }

        public static SkeletonAnimation FindSkelAnim(GameObject go, int index = -1)
        {
            SkeletonAnimation[] componentsInChildren = go.transform.GetComponentsInChildren<SkeletonAnimation>();
            if (componentsInChildren != null)
            {
                // A negative index means exactly one skeleton is expected. With more than one it
                // warns and returns the first; with none it logs an error and returns null.
                if (index < 0)
                {
                    string message = string.Format("FindSkelAnim called on {0} that has {1} skelAnims, not 1", go.name, componentsInChildren.Length);
                    if (componentsInChildren.Length > 1)
                    {
                        Debug.LogWarning(message);
                    }
                    else if (componentsInChildren.Length == 0)
                    {
                        Debug.LogError(message);
                        return null;
                    }
                    return componentsInChildren[0];
                }
                // With 3 components, index 2 returns the third; index 3 logs an error and returns
                // null.
                if (componentsInChildren.Length > index)
                {
                    return componentsInChildren[index];
                }
                Debug.LogErrorFormat("FindSkelAnim called on {0} with index {1} that has {2} skelAnims", new object[]
                {
                    go.name,
                    index,
                    componentsInChildren.Length
                });
            }
            return null;
        }

        public static List<string> FindAnimationNames(SkeletonAnimation skelAnim)
        {
            List<string> list = new List<string>();
            global::Spine.ExposedList<global::Spine.Animation> exposedList = null;
            // Checks each level, so a skeleton that is not yet set up gives an empty list instead
            // of throwing.
            if (skelAnim.state != null && skelAnim.state.Data != null && skelAnim.state.Data.skeletonData != null)
            {
                exposedList = skelAnim.state.Data.skeletonData.animations;
            }
            if (exposedList != null)
            {
                int i = 0;
                int count = exposedList.Count;
                // Reads Items only up to Count, because the backing array of ExposedList can hold
                // more slots than are in use.
                while (i < count)
                {
                    global::Spine.Animation item = exposedList.Items[i];
                    list.Add(item.name);
                    i++;
                }
            }
            return list;
        }

        public static void AddEventHandlerToAllAnims(GameObject go, global::Spine.AnimationState.EventDelegate eventHandler)
        {
            // Without the includeInactive argument, only skeletons on active objects get the
            // handler.
            SkeletonAnimation[] componentsInChildren = go.transform.GetComponentsInChildren<SkeletonAnimation>();
            for (int i = 0; i < componentsInChildren.Length; i++)
            {
                SkeletonAnimation skelAnim = componentsInChildren[i];
                AddEventHandlerToAnim(skelAnim, eventHandler);
            }
        }

        public static void AddEventHandlerToAnim(SkeletonAnimation skelAnim, global::Spine.AnimationState.EventDelegate eventHandler)
        {
            // Adds to the existing handlers, so calling this twice registers the handler twice.
            skelAnim.state.Event += eventHandler;
        }

        public static void SetEventHandlerToAnim(SkeletonAnimation skelAnim, global::Spine.AnimationState.EventDelegate eventHandler)
        {
            // ClearEventHandlers runs before the add, so handlers attached earlier are dropped.
            skelAnim.state.ClearEventHandlers();
            skelAnim.state.Event += eventHandler;
        }

        public static Transform FindBone(Transform root, string boneName)
        {
            // Searches depth-first in child order and returns the first match; root itself is
            // never compared.
            int childCount = root.childCount;
            for (int i = 0; i < childCount; i++)
            {
                Transform child = root.GetChild(i);
                if (child.name == boneName)
                {
                    return child;
                }
                Transform transform = FindBone(child, boneName);
                if (transform != null)
                {
                    return transform;
                }
            }
            return null;
        }

        /// <summary>
        /// Plays animStr on track 0, mixing from the current animation over blendTime. When loop is
        /// false, a looping followupAnim is queued to start with no mix, and endOfAnimFunc is added
        /// to the End event of animStr's track entry.
        /// </summary>
        public static void TriggerAnim(SkeletonAnimation skelAnim, string animStr, bool loop, string followupAnim, global::Spine.AnimationState.StartEndDelegate endOfAnimFunc, bool resetPose, float blendTime = 0f)
        {
            if (skelAnim == null)
            {
                Debug.LogError("TriggerAnim called with NULL skelAnim");
            }
            else
            {
                if (skelAnim.state == null)
                {
                    // Reset is tried once to build a missing state; if state is still null, the
                    // method logs an error and starts nothing.
                    skelAnim.Reset();
                    if (skelAnim.state == null)
                    {
                        Debug.LogError("TriggerAnim failed to initialize skelAnim.state on " + KoObjectTools.FullGOName(skelAnim.transform));
                        return;
                    }
                    Debug.LogWarning("TriggerAnim had to initialize state on " + KoObjectTools.FullGOName(skelAnim.transform));
                }
                global::Spine.TrackEntry current = skelAnim.state.GetCurrent(0);
                if (current != null)
                {
                    // The mix time from the current animation to animStr is stored in state.Data
                    // and stays set for later transitions between these two animations.
                    skelAnim.state.Data.SetMix(current.animation.name, animStr, blendTime);
                }
                global::Spine.TrackEntry entry = skelAnim.state.SetAnimation(0, animStr, loop);
                if (resetPose)
                {
                    // Runs after SetAnimation, putting the bones back in their setup pose so
                    // values keyed by the previous animation do not carry over.
                    skelAnim.skeleton.SetBonesToSetupPose();
                }
                if (!loop)
                {
                    if (!string.IsNullOrEmpty(followupAnim))
                    {
                        // A mix time of 0 makes the follow-up cut in with no blend; it is queued
                        // on the same track to play after animStr.
                        skelAnim.state.Data.SetMix(animStr, followupAnim, 0f);
                        skelAnim.state.AddAnimation(0, followupAnim, true, 0f);
                    }
                    if (endOfAnimFunc != null)
                    {
                        // Attached only to animStr's entry, so it does not fire for the queued
                        // follow-up.
                        entry.End += endOfAnimFunc;
                    }
                }
            }
        }

        public static void TriggerAnim(GameObject go, string animStr, bool loop, string followupAnim, global::Spine.AnimationState.StartEndDelegate endOfAnimFunc, bool resetPose, float blendTime = 0f)
        {
            if (go != null)
            {
                // Includes inactive children and uses the first skeleton found; if none is found,
                // nothing happens and nothing is logged.
                SkeletonAnimation[] componentsInChildren = go.GetComponentsInChildren<SkeletonAnimation>(true);
                if (componentsInChildren != null && componentsInChildren.Length > 0)
                {
                    SkeletonAnimation skelAnim = componentsInChildren[0];
                    TriggerAnim(skelAnim, animStr, loop, followupAnim, endOfAnimFunc, resetPose, blendTime);
                }
            }
            else
            {
                Debug.LogError("TriggerAnim called with NULL go");
            }
        }

        public static void TriggerAnim(GameObject go, int skelAnimIndex, string animStr, bool loop, string followupAnim, global::Spine.AnimationState.StartEndDelegate endOfAnimFunc, bool resetPose, float blendTime = 0f)
        {
            if (go != null)
            {
                SkeletonAnimation[] componentsInChildren = go.GetComponentsInChildren<SkeletonAnimation>(true);
                if (componentsInChildren != null && componentsInChildren.Length > 0)
                {
                    // The index refers to the array that includes inactive children.
                    SkeletonAnimation skelAnim = componentsInChildren[skelAnimIndex];
                    TriggerAnim(skelAnim, animStr, loop, followupAnim, endOfAnimFunc, resetPose, blendTime);
                }
            }
            else
            {
                Debug.LogError("TriggerAnim called with NULL go");
            }
        }

        public static void OnGUI_Events(ref string mEventStr, SkeletonAnimation component)
        {
            // Once built, the string is only displayed on later GUI passes; the caller must clear
            // it to rebuild it.
            if (!string.IsNullOrEmpty(mEventStr))
            {
                GUILayout.Label(mEventStr, new GUILayoutOption[0]);
            }
            else if (string.IsNullOrEmpty(component.AnimationName))
            {
                // With no current animation the string stays null, so the next pass checks again.
                mEventStr = null;
            }
            else
            {
                List<string> list = ExtractTriggerNamesFromAnim(component, component.AnimationName);
                if (list.Count == 0)
                {
                    mEventStr = component.AnimationName + " has no events";
                }
                else
                {
                    // For events a, b and c, the text ends "'a', 'b' and 'c'"; for two events it
                    // ends "'a' and 'b'"; for one it ends "'a'".
                    mEventStr = component.AnimationName + " has events ";
                    for (int i = 0; i < list.Count; i++)
                    {
                        mEventStr = mEventStr + "'" + list[i] + "'";
                        if (i < list.Count - 2)
                        {
                            mEventStr += ", ";
                        }
                        else if (i < list.Count - 1)
                        {
                            mEventStr += " and ";
                        }
                    }
                }
            }
        }

        public static bool SkeletonSaturateState(MeshRenderer meshRend)
        {
            // True only when the material uses the Spine/Skeleton shader, which
            // SaturateSkeletonMaterial sets when hasColor is true.
            return meshRend.sharedMaterial.shader == Shader.Find("Spine/Skeleton");
        }

        public static void SaturateSkeletonMaterial(MeshRenderer meshRend, bool hasColor)
        {
            // Edits sharedMaterial, so every renderer that uses this material changes too.
            if (hasColor)
            {
                meshRend.sharedMaterial.shader = Shader.Find("Spine/Skeleton");
            }
            else
            {
                meshRend.sharedMaterial.shader = Shader.Find("Custom/BlendVertexBWNoEdges");
            }
        }
    }
}

// Stand-in engine internals (headless engine): the coroutine scheduler and Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Headless
{
	/// <summary>
	/// Runs each coroutine as a stack of IEnumerators and steps it to its next yield as soon as it
	/// starts, then again from FixedPass, UpdatePass or EndOfFramePass according to the Wait kind
	/// it recorded. The frame, fixed-step and end-of-frame counters stamped at each yield keep a
	/// routine from resuming in the same phase that suspended it. When a routine finishes, any live
	/// routine waiting on it is stepped at once. Invoke timers fire in UpdatePass after the
	/// coroutines and use Time.time; a repeating timer moves its due time forward by its interval.
	/// </summary>
	internal static class Routines
	{
		internal enum Wait { Frame, Seconds, Fixed, EndOfFrame, Routine, Async, Custom }

		sealed class Invoker { public MonoBehaviour owner; public string method; public float due, repeat; }

		static readonly List<Coroutine> sAll = new List<Coroutine>();
		static readonly List<Invoker> sInvokes = new List<Invoker>();
		internal static int sFixedSteps, sEndOfFrames;

		internal static void Clear() { sAll.Clear(); sInvokes.Clear(); sFixedSteps = 0; sEndOfFrames = 0; }

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine(owner, routine);
			owner.mRoutines.Add(c);
			sAll.Add(c);
			Step(c);
			return c;
		}

		/// <summary>Runs the coroutine to its next yield and records what it waits for.</summary>
		static void Step(Coroutine c)
		{
			while (!c.mDone)
			{
				IEnumerator top = c.mStack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e, c.mOwner); Finish(c); return; }
				if (c.mDone) return;
				if (!moved)
				{
					c.mStack.Pop();
					if (c.mStack.Count == 0) { Finish(c); return; }
					continue;
				}
				object y = top.Current;
				c.mWaitFor = y;
				switch (y)
				{
					case null: c.mWait = Wait.Frame; break;
					case WaitForSeconds w: c.mWait = Wait.Seconds; c.mUntil = Time.time + w.mSeconds; break;
					case WaitForFixedUpdate _: c.mWait = Wait.Fixed; break;
					case WaitForEndOfFrame _: c.mWait = Wait.EndOfFrame; break;
					case Coroutine other:
						if (other.mDone) continue;
						c.mWait = Wait.Routine; break;
					case AsyncOperation _: c.mWait = Wait.Async; break;
					case CustomYieldInstruction custom:
						if (!KeepWaiting(c, custom)) { if (c.mDone) return; continue; }
						c.mWait = Wait.Custom; break;
					case IEnumerator nested: c.mStack.Push(nested); continue;
					default: c.mWait = Wait.Frame; break;
				}
				c.mFrame = Time.frameCount; c.mFixed = sFixedSteps; c.mEnd = sEndOfFrames;
				return;
			}
		}
		static bool KeepWaiting(Coroutine c, CustomYieldInstruction custom)
		{
			try { return custom.keepWaiting; }
			catch (Exception e) { Debug.LogException(e, c.mOwner); Finish(c); return false; }
		}

		static void Finish(Coroutine c)
		{
			if (c.mDone) return;
			c.mDone = true;
			sAll.Remove(c);
			c.mOwner.mRoutines.Remove(c);
			foreach (Coroutine w in sAll.ToArray())
				if (!w.mDone && w.mWait == Wait.Routine && w.mWaitFor == c && Alive(w)) Step(w);
		}
		internal static void Stop(Coroutine c) { Finish(c); }
		static bool Alive(Coroutine c) { return c.mOwner && c.mOwner.gameObject.activeInHierarchy; }

		#region Phases
		internal static void FixedPass()
		{
			sFixedSteps++;
			foreach (Coroutine c in sAll.ToArray())
				if (!c.mDone && c.mWait == Wait.Fixed && c.mFixed < sFixedSteps && Alive(c)) Step(c);
		}
		/// <summary>After Update: yield null, WaitForSeconds, custom instructions, async operations; then Invoke timers.</summary>
		internal static void UpdatePass()
		{
			foreach (Coroutine c in sAll.ToArray())
			{
				if (c.mDone) continue;
				if (!Alive(c)) { Stop(c); continue; }
				bool ready;
				switch (c.mWait)
				{
					case Wait.Frame: ready = c.mFrame < Time.frameCount; break;
					case Wait.Seconds: ready = c.mFrame < Time.frameCount && Time.time >= c.mUntil; break;
					case Wait.Custom: ready = !KeepWaiting(c, (CustomYieldInstruction)c.mWaitFor); break;
					case Wait.Async: ready = ((AsyncOperation)c.mWaitFor).isDone; break;
					case Wait.Routine: ready = ((Coroutine)c.mWaitFor).mDone; break;
					default: ready = false; break;
				}
				if (ready && !c.mDone) Step(c);
			}
			foreach (Invoker i in sInvokes.ToArray())
			{
				if (!sInvokes.Contains(i) || Time.time < i.due) continue;
				if (!i.owner) { sInvokes.Remove(i); continue; }
				if (!i.owner.gameObject.activeInHierarchy) continue;
				if (i.repeat > 0f) i.due += i.repeat; else sInvokes.Remove(i);
				MethodInfo m = Messages.Find(i.owner.GetType(), i.method, 0);
				if (m != null) Messages.Call(i.owner, m, null);
			}
		}
		internal static void EndOfFramePass()
		{
			sEndOfFrames++;
			foreach (Coroutine c in sAll.ToArray())
				if (!c.mDone && c.mWait == Wait.EndOfFrame && c.mEnd < sEndOfFrames && Alive(c)) Step(c);
		}
		#endregion

		#region Invoke
		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			if (Messages.Find(owner.GetType(), method, 0) == null)
			{
				Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + method + " couldn't be called.");
				return;
			}
			sInvokes.Add(new Invoker { owner = owner, method = method, due = Time.time + time, repeat = repeat });
		}
		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			sInvokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
		}
		#endregion
	}
}

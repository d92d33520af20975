// Stand-in for Unity's yield instructions (headless engine): Coroutine, WaitFor*, WaitUntil/While, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine
{
	public class YieldInstruction { }

	/// <summary>A running coroutine; yield it to wait until it ends.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour mOwner;
		internal readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
		internal bool mDone;
		internal Routines.Wait mWait;
		internal object mWaitFor;
		internal float mUntil;
		internal int mFrame, mFixed, mEnd;

		internal Coroutine(MonoBehaviour owner, IEnumerator root)
		{
			mOwner = owner;
			mStack.Push(root);
		}
	}

	/// <summary>Waits the given seconds of scaled game time.</summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float mSeconds;
		public WaitForSeconds(float seconds) { mSeconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> mPredicate;
		public WaitUntil(Func<bool> predicate) { mPredicate = predicate; }
		public override bool keepWaiting { get { return !mPredicate(); } }
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> mPredicate;
		public WaitWhile(Func<bool> predicate) { mPredicate = predicate; }
		public override bool keepWaiting { get { return mPredicate(); } }
	}

	/// <summary>An operation that finishes in a later frame; yield it to wait until it is done.</summary>
	public class AsyncOperation : YieldInstruction
	{
		internal bool mDone;
		internal float mProgress;
		public bool isDone { get { return mDone; } }
		public float progress { get { return mProgress; } }
		public bool allowSceneActivation { get; set; } = true;
		internal void Complete() { mDone = true; mProgress = 1f; }
	}
}

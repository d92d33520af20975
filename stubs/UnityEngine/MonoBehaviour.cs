// Stand-in for UnityEngine.MonoBehaviour (headless engine): script component with messages, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Headless;

namespace UnityEngine
{
	/// <summary>
	/// StartCoroutine takes only an IEnumerator and StopCoroutine only a Coroutine here, where
	/// Unity also takes method names; CancelInvoke and IsInvoking are absent.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool mAwoken, mOn, mStarted, mStartQueued, mRegistered;
		[NonSerialized] internal readonly List<Coroutine> mRoutines = new List<Coroutine>();
		public static void print(object message) { Debug.Log(message); }

		#region Coroutines
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
			if (gameObject == null || !gameObject.mLive || !gameObject.activeInHierarchy || mDestroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Routines.Start(this, routine);
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) Routines.Stop(routine); }
		public void StopAllCoroutines() { foreach (Coroutine c in mRoutines.ToArray()) Routines.Stop(c); }
		#endregion

		#region Invoke
		public void Invoke(string methodName, float time) { Routines.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Routines.AddInvoke(this, methodName, time, repeatRate); }
		#endregion
	}
}

// Stand-in for UnityEngine.MonoBehaviour (headless engine): script component with messages, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Headless;

namespace UnityEngine
{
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
			return Routines.Start(this, routine, null);
		}
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Messages.Find(GetType(), methodName);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			var e = m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null) as IEnumerator;
			if (e == null) return null;
			Coroutine c = StartCoroutine(e);
			if (c != null) c.mMethodName = methodName;
			return c;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) Routines.Stop(routine); }
		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in mRoutines.ToArray()) if (c.mRoot == routine) Routines.Stop(c);
		}
		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in mRoutines.ToArray()) if (c.mMethodName == methodName) Routines.Stop(c);
		}
		public void StopAllCoroutines() { foreach (Coroutine c in mRoutines.ToArray()) Routines.Stop(c); }
		#endregion

		#region Invoke
		public void Invoke(string methodName, float time) { Routines.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Routines.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { Routines.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { Routines.CancelInvoke(this, methodName); }
		public bool IsInvoking(string methodName) { return Routines.IsInvoking(this, methodName); }
		#endregion
	}
}

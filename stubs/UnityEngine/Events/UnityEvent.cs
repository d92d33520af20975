// Stand-in for UnityEngine.Events (headless engine): UnityAction delegates and UnityEvents with persistent (prefab) and runtime listeners.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.Headless;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>A listener set in a prefab: a method on an object, with a fixed argument or the event's own.</summary>
	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string methodName;
		public string argument;
		public bool hasArgument;

		internal void Invoke(object dynamicArg, bool hasDynamicArg)
		{
			if (!target) return;
			Type type = target.GetType();
			MethodInfo m = hasArgument ? Messages.Find(type, methodName, 1)
				: Messages.Find(type, methodName, 0) ?? (hasDynamicArg ? Messages.Find(type, methodName, 1) : null);
			if (m == null) { Debug.LogError("UnityEvent: no method " + type.Name + "." + methodName); return; }
			object[] args = null;
			if (m.GetParameters().Length == 1)
			{
				Type pt = m.GetParameters()[0].ParameterType;
				string a = argument?.Trim('"');
				args = new[] { !hasArgument ? dynamicArg : pt.IsEnum ? Enum.Parse(pt, a) : Convert.ChangeType(a, pt, CultureInfo.InvariantCulture) };
			}
			try { m.Invoke(target, args); }
			catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw(); }
		}
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] internal List<PersistentCall> mPersistent = new List<PersistentCall>();

		/// <summary>Persistent calls first, then runtime listeners, as Unity; an exception goes to the caller.</summary>
		internal void InvokePersistent(object arg, bool hasArg)
		{
			foreach (PersistentCall call in mPersistent.ToArray()) call.Invoke(arg, hasArg);
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		[NonSerialized] readonly List<UnityAction> mCalls = new List<UnityAction>();
		public void AddListener(UnityAction call) { mCalls.Add(call); }
		/// <summary>
		/// Only the first matching delegate is removed, unlike Unity, which removes every runtime
		/// listener with the same target and method.
		/// </summary>
		public void RemoveListener(UnityAction call) { mCalls.Remove(call); }
		public void Invoke()
		{
			InvokePersistent(null, false);
			foreach (UnityAction call in mCalls.ToArray()) call();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		[NonSerialized] readonly List<UnityAction<T0>> mCalls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { mCalls.Add(call); }
		/// <summary>
		/// Only the first matching delegate is removed, unlike Unity, which removes every runtime
		/// listener with the same target and method.
		/// </summary>
		public void RemoveListener(UnityAction<T0> call) { mCalls.Remove(call); }
		public void Invoke(T0 arg0)
		{
			InvokePersistent(arg0, true);
			foreach (UnityAction<T0> call in mCalls.ToArray()) call(arg0);
		}
	}
}

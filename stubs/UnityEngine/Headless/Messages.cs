// Stand-in engine internals (headless engine): finds and calls MonoBehaviour messages by reflection, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Headless
{
	internal static class Messages
	{
		static readonly Dictionary<(Type, string, int), MethodInfo> sCache = new Dictionary<(Type, string, int), MethodInfo>();
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>The most derived instance method of that name, any visibility, inherited private ones included;
		/// with <paramref name="args"/> -1 it may take no or one parameter.</summary>
		internal static MethodInfo Find(Type type, string name, int args = -1)
		{
			if (sCache.TryGetValue((type, name, args), out MethodInfo found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					int n = m.GetParameters().Length;
					if (m.Name == name && (args < 0 ? n <= 1 : n == args) && !m.IsGenericMethodDefinition) { found = m; break; }
				}
			sCache[(type, name, args)] = found;
			return found;
		}

		/// <summary>Calls the message if the behaviour has it; an exception is logged and the loop goes on.</summary>
		internal static void Send(MonoBehaviour b, string name) { Send(b, name, null, 0); }
		internal static void Send(MonoBehaviour b, string name, object arg, int args = 1)
		{
			MethodInfo m = Find(b.GetType(), name, args);
			if (m == null) return;
			Call(b, m, arg);
		}
		internal static void Call(Object target, MethodInfo m, object arg)
		{
			if (m == null) return;
			try
			{
				object result = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
				if (result is IEnumerator e && target is MonoBehaviour b && b) b.StartCoroutine(e);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
			catch (Exception e) { Debug.LogException(e, target); }
		}
	}
}

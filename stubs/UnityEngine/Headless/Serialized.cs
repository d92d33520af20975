// Stand-in engine internals (headless engine): which fields Unity serializes (used by Instantiate and the prefab loader).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Headless
{
	internal static class Serialized
	{
		static readonly Dictionary<Type, FieldInfo[]> sFields = new Dictionary<Type, FieldInfo[]>();

		/// <summary>Public or [SerializeField] instance fields of a serializable type, inherited private ones included.</summary>
		internal static FieldInfo[] Fields(Type type)
		{
			if (sFields.TryGetValue(type, out FieldInfo[] found)) return found;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializable(f.FieldType))
						list.Add(f);
			return sFields[type] = list.ToArray();
		}
		internal static FieldInfo Field(Type type, string name) { return Fields(type).FirstOrDefault(f => f.Name == name); }

		internal static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			Type e = Element(t);
			if (e != null) return Element(e) == null && IsSerializable(e);
			if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return true;
			return IsPlainClass(t);
		}
		/// <summary>A [Serializable] class or struct of the game or engine (copied field by field).</summary>
		internal static bool IsPlainClass(Type t)
		{
			return !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)
				&& t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly;
		}
		/// <summary>The element type of an array or List&lt;T&gt;, else null.</summary>
		internal static Type Element(Type t)
		{
			if (t.IsArray && t.GetArrayRank() == 1) return t.GetElementType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
			return null;
		}
		internal static object New(Type t)
		{
			try { return Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
		}
	}
}

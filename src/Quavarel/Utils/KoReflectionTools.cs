/*
 * Reflection helpers: finding a type by name across every loaded assembly, binding a named public
 * method to a delegate type, and walking a type's base classes to find a generic definition. None
 * of them keep state between calls.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Reflection;

using ICSharpCode.SharpZipLib.GZip;


namespace Quavarel.Utils
{
    public static class KoReflectionTools
    {
        public static Assembly[] GetAllLoadedAssemblies ()
        {
            return AppDomain.CurrentDomain.GetAssemblies ();
        }

        public static System.Type GetTypeByName (string fullName, bool ignoreCase = false)
        {
            Type foundType = null;

            Assembly[] assemblies = GetAllLoadedAssemblies ();
            for (int i = 0; i < assemblies.Length && foundType == null; ++i) {
                foundType = assemblies [i].GetType (fullName, false, ignoreCase);
            }
            return foundType;
        }

        public static TDelegate BindDelegate<TDelegate> (System.Type type, string methodName, params System.Type[] parameterList) where TDelegate:class
        {
            TDelegate boundDelegate = null as TDelegate;
            // verify that TDelegate is handled
            if (typeof(TDelegate).IsSubclassOf (typeof(Delegate)) == false) {
                throw new InvalidOperationException ("BindDelegate<TDelegate> TDelegate must inherit from TDelegate");
            }

            MethodInfo mi = null;

            // Without a parameter list, lookup is by name only, and a name with several public
            // overloads throws AmbiguousMatchException. Pass the parameter types to choose one.
            if ((parameterList == null) || (parameterList.Length == 0)) {
                mi = type.GetMethod (methodName);
            } else {
                mi = type.GetMethod (methodName, parameterList);
            }
            if (mi != null) {
                boundDelegate = Delegate.CreateDelegate (typeof(TDelegate), mi, false) as TDelegate;
            }

            return boundDelegate;
        }

        public static TDelegate BindDelegate<TDelegate> (object instance, string methodName, params System.Type[] parameterList) where TDelegate:class
        {
            TDelegate boundDelegate = null as TDelegate;
            Type type = instance.GetType ();
            // verify that TDelegate is handled
            if (typeof(TDelegate).IsSubclassOf (typeof(Delegate)) == false) {
                throw new InvalidOperationException ("BindDelegate<TDelegate> TDelegate must inherit from TDelegate");
            }

            MethodInfo mi = null;

            if ((parameterList == null) || (parameterList.Length == 0)) {
                mi = type.GetMethod (methodName);
            } else {
                mi = type.GetMethod (methodName, parameterList);
            }
            if (mi != null) {
                boundDelegate = Delegate.CreateDelegate (typeof(TDelegate), instance, mi, false) as TDelegate;
            }

            return boundDelegate;
        }

        /// <summary>
        /// Determine if given type inherits directly or descends from a
        /// generic definition
        /// </summary>
        /// <param name="currentType">a <see cref="Type"/></param>
        /// <param name="genericClassDefinition">a <see cref="Type"/></param>
        /// <param name="implementingType">out actual type implementing generic definition</param>
        /// <returns><see cref="Boolean"/>True if Type currentType inherits from the generic type defintion Type genericClassDefinition, otherwise false</returns>
        public static bool InheritsGenericDefinition (Type currentType, Type genericClassDefinition, out Type implementingType)
        {
            // Given class Foo : List<int> and typeof(List<>), Foo is not generic, so the walk
            // moves to List<int>. Its definition matches, and implementingType becomes List<int>.
            if (currentType.IsGenericType) {
                Type cgt = currentType.GetGenericTypeDefinition ();
                if (genericClassDefinition == cgt) {
                    implementingType = currentType;
                    return true;
                }
            }
            // The chain ends at object. Only base classes are walked, so interfaces never match.
            if (currentType.BaseType == null) {
                implementingType = null;
                return false;
            }
            return InheritsGenericDefinition (currentType.BaseType, genericClassDefinition, out implementingType);
        }
    }

}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Quavarel
{
    /// <summary>
    /// Finds the classes marked [AutoImport] for an importer, in this assembly and in every loaded
    /// assembly that references it.
    /// </summary>
    public class UnityImporter
    {
        /// <summary>
        /// One new instance (through the parameterless constructor) of each concrete class that is
        /// marked for importer, or for a base of importer, and can be assigned to T.
        /// </summary>
        public List<T> CreateAndImportInstances<T>(Type importer)
        {
            return FindImportedTypes(importer)
                .Where(type => typeof(T).IsAssignableFrom(type))
                .Select(type => (T)Activator.CreateInstance(type, true))
                .ToList();
        }

        /// <summary>
        /// Concrete classes marked [AutoImport(X)] where importer is X or derives from it, sorted by
        /// full name so the order does not depend on how the assemblies list them.
        /// </summary>
        public static List<Type> FindImportedTypes(Type importer)
        {
            Assembly own = typeof(AutoImportAttribute).Assembly;
            string ownName = own.GetName().FullName;
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => assembly == own || assembly.GetReferencedAssemblies().Any(name => name.FullName == ownName))
                .SelectMany(assembly => assembly.GetTypes())
                .Where(type => type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters)
                .Where(type => type.GetCustomAttributes<AutoImportAttribute>(true).Any(attribute => attribute.ImporterType.IsAssignableFrom(importer)))
                .OrderBy(type => type.FullName, StringComparer.Ordinal)
                .ToList();
        }
    }
}

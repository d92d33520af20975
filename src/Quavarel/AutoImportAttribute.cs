using System;

namespace Quavarel
{
    /// <summary>
    /// Marks a class to be picked up by an importer of the given type (or of a type derived from
    /// it): KoSerializationManager saves and loads the live instances, UnityImporter creates new
    /// ones. Subclasses inherit the mark.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class AutoImportAttribute : Attribute
    {
        public Type ImporterType { get; private set; }

        public AutoImportAttribute(Type importerType)
        {
            ImporterType = importerType;
        }
    }
}

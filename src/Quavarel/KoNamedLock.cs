namespace Quavarel
{
    /// <summary>
    /// A lock holder known by its name: two with the same name are the same holder.
    /// </summary>
    public class KoNamedLock
    {
        public string Name { get; private set; }

        public KoNamedLock(string name)
        {
            Name = name;
        }

        public override bool Equals(object obj)
        {
            KoNamedLock other = obj as KoNamedLock;
            return other != null && other.Name == Name;
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

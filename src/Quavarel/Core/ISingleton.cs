namespace Quavarel.Core
{
    /// <summary>
    /// A plain-class singleton that a SingletonBehaviour drives once a frame.
    /// </summary>
    public interface ISingleton
    {
        void Update(float deltaTime);
    }
}

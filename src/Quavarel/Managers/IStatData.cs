namespace Quavarel.Managers
{
    /// <summary>
    /// A tracked stat's identity and how long it waits between counts.
    /// </summary>
    public interface IStatData
    {
        string ID { get; set; }

        float Cooldown { get; set; }
    }
}

/// <summary>
/// A sampling profiler that ProfilerRef forwards its named sections to.
/// </summary>
public interface IProfiler
{
    void Begin(string name);

    void End();
}

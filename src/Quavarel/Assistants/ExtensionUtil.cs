namespace Quavarel.Assistants
{
    /// <summary>
    /// The framework's extension helpers. MathTools names it (alias EU) and uses none of it.
    /// </summary>
    public static class ExtensionUtil
    {
    }
}

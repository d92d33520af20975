/*
 * Wraps the engine's Debug log calls so callers can pass an optional category. Each level has a
 * plain overload that forwards the message unchanged and a categorized overload that prefixes it
 * first, and Debug writes at the same level as Log.
 */
using System;

/// <summary>
/// The framework's log: messages go to the engine console, prefixed with their category.
/// </summary>
public static class KoLogger
{
    public static void Log(string message)
    {
        UnityEngine.Debug.Log(message);
    }

    public static void Log(string category, string message)
    {
        UnityEngine.Debug.Log(Format(category, message));
    }

    public static void Debug(string message)
    {
        UnityEngine.Debug.Log(message);
    }

    public static void Debug(string category, string message)
    {
        UnityEngine.Debug.Log(Format(category, message));
    }

    public static void LogWarning(string message)
    {
        UnityEngine.Debug.LogWarning(message);
    }

    public static void LogWarning(string category, string message)
    {
        UnityEngine.Debug.LogWarning(Format(category, message));
    }

    public static void LogError(string message)
    {
        UnityEngine.Debug.LogError(message);
    }

    public static void LogError(string category, string message)
    {
        UnityEngine.Debug.LogError(Format(category, message));
    }

    public static void LogException(Exception exception)
    {
        UnityEngine.Debug.LogException(exception);
    }

    /// <summary>
    /// For example, category UI and message Cannot create X give "[UI] Cannot create X"; a null
    /// category leaves the brackets empty, since string concatenation treats null as empty.
    /// </summary>
    private static string Format(string category, string message)
    {
        return "[" + category + "] " + message;
    }
}

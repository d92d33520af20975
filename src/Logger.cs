using System;

/// <summary>
/// The engine-free game code's log. Each level does nothing until a handler is installed
/// (UnityLogger.Install sends them to the engine console).
/// </summary>
public static class Logger
{
    public static Action<string> infoHandler;
    public static Action<string> warningHandler;
    public static Action<string> errorHandler;

    public static void Info(string message)
    {
        if (infoHandler != null)
        {
            infoHandler(message);
        }
    }

    public static void Warning(string message)
    {
        if (warningHandler != null)
        {
            warningHandler(message);
        }
    }

    public static void Error(string message)
    {
        if (errorHandler != null)
        {
            errorHandler(message);
        }
    }
}

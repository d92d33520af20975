// The start: does the engine's part (paths, scenes, frames) and reads commands on standard input.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(Path.GetTempPath(), "catastrophe-data");
            Start(data);
            Console.WriteLine("started; data in " + data);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!Run(line.Trim())) break;
            }
            HeadlessEngine.Quit();
            return HeadlessEngine.ErrorCount == 0 ? 0 : 1;
        }

        /// <summary>Sets the application paths, registers the scenes and loads Bootstrap (the first frame builds it).</summary>
        public static void Start(string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            HeadlessEngine.Reset();
            HeadlessEngine.SetPaths(dataFolder, Path.Combine(AppContext.BaseDirectory, "StreamingAssets"));
            GameScenes.Register();
            SceneManager.LoadScene(GameScenes.Bootstrap);
        }

        /// <summary>Runs one command; false on quit.</summary>
        public static bool Run(string line)
        {
            if (line.Length == 0) return true;
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
            bool ok = true;
            switch (command)
            {
                case "frames": HeadlessEngine.Frames(int.Parse(arg)); break;
                case "wait": HeadlessEngine.Wait(float.Parse(arg, CultureInfo.InvariantCulture)); break;
                case "screen": Console.Write(HeadlessEngine.Screen()); break;
                case "click": ok = HeadlessEngine.Click(arg); HeadlessEngine.Frame(); break;
                case "tap": ok = HeadlessEngine.Tap(arg); HeadlessEngine.Frame(); break;
                case "hold":
                    // The pointer is let go after the held frames; the next frame runs without it.
                    int last = arg.LastIndexOf(' ');
                    ok = last > 0 && HeadlessEngine.Hold(arg.Substring(0, last), float.Parse(arg.Substring(last + 1), CultureInfo.InvariantCulture));
                    break;
                case "type":
                    // A path with spaces is written in quotes: type "A B/Field" text
                    string[] parts = arg.StartsWith("\"") ? arg.Substring(1).Split('"', 2) : arg.Split(' ', 2);
                    ok = HeadlessEngine.Type(parts[0], parts.Length > 1 ? parts[1].Trim() : "");
                    HeadlessEngine.Frame();
                    break;
                case "drag":
                    string[] paths = arg.Split(' ', 2);
                    ok = HeadlessEngine.Drag(paths[0], paths.Length > 1 ? paths[1].Trim() : "");
                    break;
                case "key": HeadlessEngine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); HeadlessEngine.Frames(2); break;
                case "quit": return false;
                default: Console.Error.WriteLine("unknown command: " + line); ok = false; break;
            }
            Console.WriteLine(ok ? "ok" : "failed: " + line);
            return true;
        }
    }
}

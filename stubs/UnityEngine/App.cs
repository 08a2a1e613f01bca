// Stand-in of Unity's application services: Debug, Application, Time, Screen, PlayerPrefs, JsonUtility, ScreenCapture.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using System.Threading;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        internal static int mainThread = -1;
        internal static readonly ConcurrentQueue<(string, LogType)> fromOtherThreads = new ConcurrentQueue<(string, LogType)>();

        public static void Log(object message) => Emit(message?.ToString() ?? "Null", LogType.Log);
        public static void LogWarning(object message) => Emit(message?.ToString() ?? "Null", LogType.Warning);
        public static void LogError(object message) => Emit(message?.ToString() ?? "Null", LogType.Error);
        public static void LogException(Exception e) => Emit(e.GetType().Name + ": " + e.Message, LogType.Exception);

        /// <summary>Prints the line and raises Application.logMessageReceived on the main thread.</summary>
        private static void Emit(string message, LogType type)
        {
            if (mainThread != -1 && Thread.CurrentThread.ManagedThreadId != mainThread)
            {
                fromOtherThreads.Enqueue((message, type));
                return;
            }
            Deliver(message, type);
        }

        internal static void Deliver(string message, LogType type)
        {
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : "Error: ";
            Headless.Out.WriteLine(prefix + message);
            Application.Raise(message, type);
        }

        internal static void DeliverQueued()
        {
            while (fromOtherThreads.TryDequeue(out (string, LogType) item)) Deliver(item.Item1, item.Item2);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        public static string version => Headless.Version;
        public static string dataPath => Folder("Data");
        public static string persistentDataPath => Folder("Persistent");
        public static string temporaryCachePath => Folder("Cache");

        private static string Folder(string name)
        {
            string path = Path.Combine(Headless.DataRoot, name);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// The stack trace is always empty in this stub, unlike Unity, which passes the logged
        /// message's stack trace.
        /// </summary>
        internal static void Raise(string message, LogType type) => logMessageReceived?.Invoke(message, "", type);

        public static void OpenURL(string url)
        {
            // Nothing is opened here: the URL is only recorded and printed, unlike Unity, which
            // hands it to the system's browser.
            Headless.OpenedUrls.Add(url);
            Headless.Out.WriteLine("OpenURL: " + url);
        }

        public static void Quit()
        {
            // Here Quit only records the request and sends OnApplicationQuit; Unity also shuts the
            // player down.
            if (Headless.QuitRequested) return;
            Headless.QuitRequested = true;
            foreach (MonoBehaviour mb in Engine.LiveBehaviours()) Engine.Send(mb, "OnApplicationQuit");
        }
    }

    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        /// <summary>
        /// Frame time is fixed at 1/60 s in this stub, unlike Unity, which measures each frame.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        public static float unscaledDeltaTime => 1f / 60f;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size is fixed at 1920 by 1080 here, whatever the window, unlike Unity, which
        /// reports the real size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    /// <summary>Preferences kept in a JSON file in the data folder.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;
        private static string loadedFrom;

        private static string FilePath => Path.Combine(Headless.DataRoot, "PlayerPrefs.json");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(loadedFrom)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(loadedFrom))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);
        public static void SetString(string key, string value) => Values[key] = value;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetFloat(string key, float value) => Values[key] = value.ToString("R", CultureInfo.InvariantCulture);
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out string v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;

        public static void Save()
        {
            Directory.CreateDirectory(Headless.DataRoot);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    /// <summary>Hands on to System.Text.Json with public fields, as Unity serializes them.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
    }

    public static class ScreenCapture
    {
        /// <summary>Writes a blank placeholder PNG of the screen's size (nothing is rendered here).</summary>
        public static void CaptureScreenshot(string filename)
        {
            // The file is written at once here, while Unity writes it after the current frame has
            // rendered.
            int w = Screen.width, h = Screen.height;
            byte[] raw = new byte[(w * 3 + 1) * h];
            MemoryStream idat = new MemoryStream();
            using (ZLibStream z = new ZLibStream(idat, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
            using FileStream file = File.Create(filename);
            file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            byte[] header = new byte[13];
            BigEndian(header, 0, w);
            BigEndian(header, 4, h);
            header[8] = 8;
            header[9] = 2;
            Chunk(file, "IHDR", header);
            Chunk(file, "IDAT", idat.ToArray());
            Chunk(file, "IEND", new byte[0]);
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] len = new byte[4];
            BigEndian(len, 0, data.Length);
            s.Write(len);
            byte[] body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
            data.CopyTo(body, 4);
            s.Write(body);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            byte[] crcBytes = new byte[4];
            BigEndian(crcBytes, 0, (int)~crc);
            s.Write(crcBytes);
        }

        private static void BigEndian(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }
    }
}

// Stand-in for the engine's platform services: time, screen, input, application and scene loading,
// the log, PlayerPrefs (kept in a file in the working folder), local notifications and the iOS device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float timeScale = 1f;

        internal static void Reset()
        {
            time = deltaTime = 0f;
            timeScale = 1f;
        }

        internal static void Advance(float _realDelta)
        {
            deltaTime = _realDelta * timeScale;
            time += deltaTime;
        }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1024;
        public static int height { get; internal set; } = 768;
    }

    public enum TouchPhase { Began, Moved, Ended }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; internal set; }
        public static Touch[] touches { get; internal set; } = new Touch[0];
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public class AsyncOperation
    {
        public float progress { get; internal set; }
    }

    public static class Application
    {
        public static string loadedLevelName { get; internal set; } = string.Empty;

        /// <summary>The local network: reachable when this machine has a network interface up. Tests may set it.</summary>
        public static NetworkReachability internetReachability { get; set; } =
            NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

        /// <summary>Scenes are not written: on a later frame the scene is emptied and named _name.</summary>
        public static AsyncOperation LoadLevelAsync(string _name)
        {
            Engine.mLevelToLoad = _name;
            Engine.mLoadOperation = new AsyncOperation();
            return Engine.mLoadOperation;
        }

        /// <summary>
        /// Only prints the address; nothing is opened, unlike the engine.
        /// </summary>
        public static void OpenURL(string _url) { Console.WriteLine("OpenURL: " + _url); }

        public static void Quit()
        {
            PlayerPrefs.Save();
            Engine.QuitRequested = true;
        }
    }

    public static class Debug
    {
        public static void Log(object _message) { Console.WriteLine(_message); }
        public static void LogWarning(object _message) { Console.WriteLine("Warning: " + _message); }
        public static void LogError(object _message) { Console.WriteLine("Error: " + _message); }
    }

    public static class PlayerPrefs
    {
        private const string mFile = "PlayerPrefs.txt";
        private static Dictionary<string, object> mValues;

        private static Dictionary<string, object> Values
        {
            get
            {
                if (mValues == null) { Load(); }
                return mValues;
            }
        }

        internal static void Reload() { mValues = null; }

        private static void Load()
        {
            mValues = new Dictionary<string, object>();
            if (!File.Exists(mFile)) { return; }
            foreach (string line in File.ReadAllLines(mFile))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3) { continue; }
                string value = Uri.UnescapeDataString(parts[2]);
                mValues[Uri.UnescapeDataString(parts[1])] = parts[0] == "i" ? int.Parse(value, CultureInfo.InvariantCulture)
                                                           : parts[0] == "f" ? float.Parse(value, CultureInfo.InvariantCulture)
                                                           : (object)value;
            }
        }

        public static void Save()
        {
            File.WriteAllLines(mFile, Values.Select(p => string.Join("\t", p.Value is int ? "i" : p.Value is float ? "f" : "s",
                Uri.EscapeDataString(p.Key), Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture)))));
        }

        public static bool HasKey(string _key) { return Values.ContainsKey(_key); }
        public static void DeleteKey(string _key) { Values.Remove(_key); }
        public static void DeleteAll() { Values.Clear(); }

        public static int GetInt(string _key) { return GetInt(_key, 0); }
        public static int GetInt(string _key, int _default) { return Values.TryGetValue(_key, out object v) && v is int i ? i : _default; }
        public static float GetFloat(string _key, float _default) { return Values.TryGetValue(_key, out object v) && v is float f ? f : _default; }
        public static string GetString(string _key) { return GetString(_key, string.Empty); }
        public static string GetString(string _key, string _default) { return Values.TryGetValue(_key, out object v) && v is string s ? s : _default; }

        public static void SetInt(string _key, int _value) { Values[_key] = _value; }
        public static void SetFloat(string _key, float _value) { Values[_key] = _value; }
        public static void SetString(string _key, string _value) { Values[_key] = _value ?? string.Empty; }
    }

    public class LocalNotification
    {
        public DateTime fireDate;
        public string alertBody;
    }

    public static class NotificationServices
    {
        private static readonly List<LocalNotification> mScheduled = new List<LocalNotification>();

        public static int localNotificationCount { get { return mScheduled.Count; } }
        public static LocalNotification[] scheduledLocalNotifications { get { return mScheduled.ToArray(); } }

        public static void ScheduleLocalNotification(LocalNotification _notification)
        {
            // The notification is only kept in the list and printed. Nothing fires at fireDate, so
            // it stays scheduled until CancelAllLocalNotifications.
            mScheduled.Add(_notification);
            Console.WriteLine("Notification scheduled for " + _notification.fireDate.ToString("yyyy-MM-dd HH:mm") + ": " + _notification.alertBody);
        }

        public static void CancelAllLocalNotifications()
        {
            if (mScheduled.Count > 0) { Console.WriteLine("Notifications cancelled: " + mScheduled.Count); }
            mScheduled.Clear();
        }
    }

    public enum iPhoneGeneration { iPad1Gen, iPad2Gen, iPhone4S, iPad3Gen }

    public static class iPhone
    {
        /// <summary>
        /// Always iPhone4S, whatever machine runs it, where the engine reports the actual device.
        /// </summary>
        public static iPhoneGeneration generation { get { return iPhoneGeneration.iPhone4S; } }
    }
}

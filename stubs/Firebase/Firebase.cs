// Stand-in for the Firebase SDK (App, Analytics, Messaging, Remote Config): dependencies are available;
// analytics events are printed; remote-config values come from the local JSON file named by
// the FIREBASE_REMOTE_CONFIG_PATH setting (no file: the fetch fails).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available }

    public class FirebaseApp
    {
        /// <summary>
        /// Always Available in this stub; the real SDK checks Google Play services on Android and
        /// can return other statuses.
        /// </summary>
        public static DependencyStatus CheckDependencies()
        {
            return DependencyStatus.Available;
        }
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
    }

    public static class FirebaseAnalytics
    {
        static void Record(string line)
        {
            Console.WriteLine("[Analytics] " + line);
        }

        public static void LogEvent(string name, string parameterName, int parameterValue) { Record(name + " " + parameterName + "=" + parameterValue); }
        public static void LogEvent(string name, string parameterName, long parameterValue) { Record(name + " " + parameterName + "=" + parameterValue); }
        public static void LogEvent(string name, string parameterName, double parameterValue) { Record(name + " " + parameterName + "=" + parameterValue); }
        public static void LogEvent(string name, string parameterName, string parameterValue) { Record(name + " " + parameterName + "=" + parameterValue); }

        /// <summary>
        /// The parameters are dropped here and only the name is printed, while Firebase logs them
        /// with the event.
        /// </summary>
        public static void LogEvent(string name, params Parameter[] parameters)
        {
            Record(name);
        }

        public static void SetCurrentScreen(string screenName, string screenClass)
        {
            Record("screen " + screenName);
        }
    }
}

namespace Firebase.Messaging
{
    public class TokenReceivedEventArgs : EventArgs
    {
    }

    public class MessageReceivedEventArgs : EventArgs
    {
    }

    public static class FirebaseMessaging
    {
        static FirebaseMessaging()
        {
            UnityEngine.PlayerLoop.Resetting += () => { TokenReceived = null; MessageReceived = null; };
        }

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
    }
}

namespace Firebase.RemoteConfig
{
    public struct ConfigValue
    {
        public string StringValue { get; internal set; }
    }

    public static class FirebaseRemoteConfig
    {
        static Dictionary<string, string> fetched;
        static Dictionary<string, string> activated = new Dictionary<string, string>();

        static FirebaseRemoteConfig()
        {
            UnityEngine.PlayerLoop.Resetting += () => { fetched = null; activated = new Dictionary<string, string>(); };
        }

        /// <summary>
        /// cacheExpiration is ignored and the file is read at every call, whereas the real SDK
        /// serves cached values until they expire.
        /// </summary>
        public static Task FetchAsync(TimeSpan cacheExpiration)
        {
            string path = Environment.GetEnvironmentVariable("FIREBASE_REMOTE_CONFIG_PATH");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return Task.FromException(new Exception("remote config fetch failed"));
            fetched = new Dictionary<string, string>();
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path)))
            {
                foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                    fetched[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
            }
            return Task.CompletedTask;
        }

        public static bool ActivateFetched()
        {
            if (fetched == null)
                return false;
            activated = fetched;
            fetched = null;
            return true;
        }

        public static ConfigValue GetValue(string key)
        {
            activated.TryGetValue(key, out string value);
            return new ConfigValue { StringValue = value ?? string.Empty };
        }
    }
}

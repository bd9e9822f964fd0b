// Stand-in for the Unity engine's plain types, not the engine: values, time, random numbers, prefs,
// sound, animation, the Android bridge and the social API, with the members the game's scripts call.
// Outward effects a player would notice are printed as one line each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }

        /// <summary>
        /// t is clamped to 0..1.
        /// </summary>
        public static Color Lerp(Color a, Color b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public class Random
    {
        /// <summary>
        /// max is excluded.
        /// </summary>
        public static int Range(int min, int max)
        {
            return System.Random.Shared.Next(min, max);
        }

        /// <summary>
        /// Both ends included.
        /// </summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * (float)(System.Random.Shared.Next() / (double)(int.MaxValue - 1));
        }
    }

    public class WaitForSeconds
    {
        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }

        public float Seconds { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is dropped, so nothing is added, where Unity adds the required component to the
        /// GameObject along with this one.
        /// </summary>
        public RequireComponent(Type type)
        {
        }
    }

    public static class Application
    {
        /// <summary>
        /// The level loads at the end of the frame.
        /// </summary>
        public static void LoadLevel(int level)
        {
            Engine.PendingLevel = level;
        }

        public static void Quit()
        {
            Console.WriteLine("[Engine] quit");
            Engine.Running = false;
        }
    }

    public static class Handheld
    {
        public static void Vibrate()
        {
            Console.WriteLine("[Engine] vibrate");
        }
    }

    /// <summary>
    /// Key/value lines in a text file whose path the host sets.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, string> Values = new Dictionary<string, string>();
        private static string file;

        public static string Path
        {
            get { return file; }
            set
            {
                file = value;
                lock (Values)
                {
                    Values.Clear();
                    if (File.Exists(value))
                    {
                        foreach (var line in File.ReadAllLines(value).Where(l => l.Contains('=')))
                        {
                            Values[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
                        }
                    }
                }
            }
        }

        public static bool HasKey(string key)
        {
            lock (Values)
            {
                return Values.ContainsKey(key);
            }
        }

        public static int GetInt(string key)
        {
            int value;
            return int.TryParse(GetString(key), out value) ? value : 0;
        }

        public static string GetString(string key)
        {
            lock (Values)
            {
                string value;
                return Values.TryGetValue(key, out value) ? value : string.Empty;
            }
        }

        public static void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }

        public static void SetString(string key, string value)
        {
            lock (Values)
            {
                Values[key] = value;
            }
        }

        public static void Save()
        {
            lock (Values)
            {
                File.WriteAllLines(file, Values.Select(v => v.Key + "=" + v.Value));
            }
        }
    }

    public class AudioClip : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class AudioSource : Behaviour
    {
        /// <summary>
        /// Plays nothing, where Unity plays the clip once on this source.
        /// </summary>
        public void PlayOneShot(AudioClip clip)
        {
        }
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash;
    }

    /// <summary>
    /// Keeps triggers and bools. Controllers are scene assets, so the host gives the transitions
    /// (trigger to state path); from the frame after such a trigger the animator is in transition
    /// to that state.
    /// </summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> Bools = new Dictionary<string, bool>();
        private int TransitionFrame = int.MaxValue;
        private int NextState;

        public Dictionary<string, string> Transitions { get; } = new Dictionary<string, string>();

        public List<string> Triggers { get; } = new List<string>();

        public static int StringToHash(string name)
        {
            // Uses string.GetHashCode, which current .NET varies from one run to the next, unlike
            // Unity's hash, which is stable; compare these values only within one process.
            return name.GetHashCode();
        }

        public void SetTrigger(string name)
        {
            Triggers.Add(name);
            string state;
            if (Transitions.TryGetValue(name, out state))
            {
                NextState = StringToHash(state);
                TransitionFrame = Time.frameCount;
            }
        }

        public void SetBool(string name, bool value)
        {
            Bools[name] = value;
        }

        public bool GetBool(string name)
        {
            bool value;
            return Bools.TryGetValue(name, out value) && value;
        }

        public bool IsInTransition(int layer)
        {
            // The layer is ignored, and once a mapped trigger has fired this stays true for good,
            // where Unity reports a transition only on the given layer and only until it
            // completes.
            return Time.frameCount > TransitionFrame;
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layer)
        {
            return new AnimatorStateInfo { fullPathHash = NextState };
        }
    }

    /// <summary>
    /// No Android here: the bridge answers with plain objects and does nothing.
    /// </summary>
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className)
        {
        }

        public T GetStatic<T>(string fieldName)
        {
            // Reads no Java field, where Unity returns the static field's value from the named
            // Java class.
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(fieldName) : default(T);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            // Calls no Java method and gives default(T), where Unity calls the named method on the
            // Java object.
            return default(T);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    /// <summary>
    /// Hands each call to the active platform.
    /// </summary>
    public static class Social
    {
        public static ISocialPlatform Active { get; set; }

        public static ILocalUser localUser { get { return Active.localUser; } }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Active.ReportProgress(achievementID, progress, callback);
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Active.ReportScore(score, board, callback);
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }

        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }

        void ReportProgress(string achievementID, double progress, Action<bool> callback);

        void ReportScore(long score, string board, Action<bool> callback);
    }
}

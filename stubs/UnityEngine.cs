// Stand-in for the Unity engine (UnityEngine, with its Social API): only the members that the game,
// the Purchaser and the start call. Nothing is drawn or heard. The start (example/) plays the
// engine's part: it makes the objects, feeds touches, keys, time and the network into the statics
// below, and calls the behaviours' messages and coroutines frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public static readonly Vector2 zero = new Vector2(0f, 0f);

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);

        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public static readonly Vector3 zero = new Vector3(0f, 0f, 0f);
        public static readonly Vector3 one = new Vector3(1f, 1f, 1f);
        public static readonly Vector3 up = new Vector3(0f, 1f, 0f);
        public static readonly Vector3 down = new Vector3(0f, -1f, 0f);
        public static readonly Vector3 forward = new Vector3(0f, 0f, 1f);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);

        public static float Distance(Vector3 a, Vector3 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color Lerp(Color from, Color to, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
        }
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    /// <summary>
    /// Unlike Unity's AnimationCurve, this stub holds no keys and has no Evaluate.
    /// </summary>
    public class AnimationCurve
    {
    }

    public class GameObject
    {
        // Every object of the loaded scene in the order made: what Physics2D and the start look through.
        public static List<GameObject> loaded = new List<GameObject>();

        public string name;
        public string tag = "Untagged";
        public readonly Transform transform;

        private readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            loaded.Add(this);
        }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public string name => gameObject.name;

        public bool CompareTag(string tag) => gameObject.tag.Equals(tag);

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class Transform : Component
    {
        public Vector3 position;
        /// <summary>
        /// Setting parent here moves nothing. Position stays in world units and does not follow the
        /// parent, whereas in Unity a child moves with its parent. Only activeInHierarchy reads the
        /// parent.
        /// </summary>
        public Transform parent;

        private Vector3 angles;

        // Read back in 0..360 whatever was set, as the engine reports a rotation.
        public Vector3 eulerAngles
        {
            get => angles;
            set => angles = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z));
        }

        private static float Wrap(float degrees)
        {
            degrees %= 360f;
            return degrees < 0f ? degrees + 360f : degrees;
        }
    }

    public class WaitForSeconds
    {
        public readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout = true;

        private class Routine
        {
            public string name;
            public IEnumerator body;
            public int frame;
            public float time;
            public bool stopped;
        }

        private readonly List<Routine> routines = new List<Routine>();

        // Runs the named method at once up to its first yield, as the engine does.
        public void StartCoroutine(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Routine routine = new Routine { name = methodName, body = (IEnumerator)method.Invoke(this, null) };
            routines.Add(routine);
            Step(routine);
        }

        // Stops every coroutine started under that name, also the one that is running now: it ends at
        // its next yield.
        public void StopCoroutine(string methodName)
        {
            foreach (Routine routine in routines.Where(r => r.name.Equals(methodName)))
                routine.stopped = true;

            routines.RemoveAll(r => r.stopped);
        }

        // Called by the host once a frame, after Update: resumes each coroutine whose wait is over.
        public void ResumeCoroutines()
        {
            foreach (Routine routine in routines.ToArray())
            {
                // A little slack, so that a wait of 0.4 s ends on the frame at 0.4 s despite rounding.
                if (!routine.stopped && Time.frameCount >= routine.frame && Time.time >= routine.time - 0.001f)
                    Step(routine);
            }
        }

        private void Step(Routine routine)
        {
            if (routine.body.MoveNext() && !routine.stopped)
            {
                routine.frame = Time.frameCount + 1;
                routine.time = Time.time + ((routine.body.Current as WaitForSeconds)?.seconds ?? 0f);
            }

            else
                routines.Remove(routine);
        }
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor;
        public float orthographicSize = 5f;

        // Orthographic: the screen's centre is the camera's position, and its height spans twice
        // orthographicSize.
        public Vector3 ScreenToWorldPoint(Vector3 point)
        {
            float unit = 2f * orthographicSize / Screen.height;
            return new Vector3(transform.position.x + (point.x - Screen.width / 2f) * unit, transform.position.y + (point.y - Screen.height / 2f) * unit, point.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 point)
        {
            float unit = 2f * orthographicSize / Screen.height;
            return new Vector3((point.x - transform.position.x) / unit + Screen.width / 2f, (point.y - transform.position.y) / unit + Screen.height / 2f, point.z);
        }
    }

    public class AudioSource : Behaviour
    {
        // Nothing is heard here.
        public void Play()
        {
        }
    }

    public static class AudioListener
    {
        public static float volume = 1f;
    }

    public class BoxCollider2D : Behaviour
    {
        public Vector2 size;
    }

    public struct RaycastHit2D
    {
        public Transform transform;
        public Vector2 point;
    }

    public static class Physics2D
    {
        // The game casts with a zero direction only: the hit is the topmost (smallest z) active
        // collider under origin, or none.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            RaycastHit2D hit = new RaycastHit2D { point = origin };

            foreach (GameObject found in GameObject.loaded)
            {
                BoxCollider2D box = found.GetComponent<BoxCollider2D>();
                Vector3 at = found.transform.position;

                // Only the size and the position are used. A BoxCollider2D whose enabled is false
                // still gets hit here, though Unity leaves disabled colliders out of physics
                // queries.
                if (box != null && found.activeInHierarchy && Math.Abs(origin.x - at.x) <= box.size.x / 2f && Math.Abs(origin.y - at.y) <= box.size.y / 2f
                    && (hit.transform == null || at.z < hit.transform.position.z))
                    hit.transform = found.transform;
            }

            return hit;
        }
    }

    public enum TouchPhase
    {
        Began,
        Ended
    }

    public enum KeyCode
    {
        Escape
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        // What the device reports this frame; the host fills these before each Update.
        public static List<Touch> touches = new List<Touch>();
        public static List<KeyCode> keysHeld = new List<KeyCode>();

        public static int touchCount => touches.Count;

        public static Touch GetTouch(int index) => touches[index];

        public static bool GetKey(KeyCode key) => keysHeld.Contains(key);
    }

    public static class Time
    {
        // Set by the host each frame.
        public static float deltaTime;
        public static float time;
        public static int frameCount;
    }

    /// <summary>
    /// In DeltaAngle a half turn comes out as -180 here: current 0, target 180 gives (180 + 540) %
    /// 360 - 180 = -180. Unity's DeltaAngle gives 180 for that case.
    /// </summary>
    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);

        // The shortest turn from current to target, in -180..180, across 0 where that is shorter.
        public static float DeltaAngle(float current, float target) => ((target - current) % 360f + 540f) % 360f - 180f;
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>
        /// NextDouble stays below 1, so max itself is never returned. Unity's float Range can
        /// return max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);

        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Screen
    {
        public static int sleepTimeout;
        /// <summary>
        /// The screen is fixed at 720 by 1280 in this stub, where Unity reads the device's screen.
        /// </summary>
        public static int width = 720;
        public static int height = 1280;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public enum RuntimePlatform
    {
        Android
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    public enum SystemLanguage
    {
        English,
        German,
        Japanese,
        Korean,
        Unknown
    }

    public static class Application
    {
        public static int targetFrameRate;
        public static bool runInBackground;

        // The device's network; the host switches it.
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// The platform is always Android here, whatever machine runs the program.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;

        // The machine's own language, Unknown where the engine names none like it.
        public static SystemLanguage systemLanguage
        {
            get
            {
                // This stub takes the language from the .NET UI culture; Unity takes it from the
                // device. A culture such as ko-KR goes to its parent ko, whose English name Korean
                // parses. A language missing from this short enum, such as French, gives Unknown
                // here, although Unity would name it.
                CultureInfo culture = CultureInfo.CurrentUICulture;
                string language = (culture.IsNeutralCulture ? culture : culture.Parent).EnglishName;
                return Enum.TryParse(language, out SystemLanguage found) ? found : SystemLanguage.Unknown;
            }
        }

        public static void OpenURL(string url)
        {
            // This only prints the address and opens nothing.
            Console.WriteLine("Application.OpenURL " + url);
        }

        public static void Quit()
        {
            // This only prints. Unlike Unity, the app goes on running.
            Console.WriteLine("Application.Quit");
        }
    }

    public static class PlayerPrefs
    {
        // Kept in a file so that progress lasts between runs; the start names the folder, and each
        // test its own.
        public static string folder = AppContext.BaseDirectory;

        private static string FilePath => Path.Combine(folder, "PlayerPrefs.txt");

        private static Dictionary<string, string> Read()
        {
            if (!File.Exists(FilePath))
                return new Dictionary<string, string>();

            return File.ReadAllLines(FilePath).Select(line => line.Split('\t', 2)).ToDictionary(pair => pair[0], pair => pair[1]);
        }

        private static void Write(string key, string value)
        {
            Dictionary<string, string> prefs = Read();
            prefs[key] = value;
            Directory.CreateDirectory(folder);
            // Every Set rewrites the whole file at once. Unity keeps changes in memory until Save
            // or quit.
            File.WriteAllLines(FilePath, prefs.Select(pair => pair.Key + "\t" + pair.Value));
        }

        public static int GetInt(string key) => int.TryParse(GetString(key), out int value) ? value : 0;

        public static string GetString(string key) => Read().TryGetValue(key, out string value) ? value : "";

        public static void SetInt(string key, int value) => Write(key, value.ToString());

        public static void SetString(string key, string value) => Write(key, value);
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Social
    {
        // Set by the platform that activates itself (Google Play Games here).
        public static ISocialPlatform Active;

        /// <summary>
        /// Active stays null until a platform activates itself, so every call here throws before
        /// that. Unity's Social.Active falls back to a default platform instead.
        /// </summary>
        public static ILocalUser localUser => Active.localUser;

        public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => Active.ReportProgress(achievementID, progress, callback);

        public static void ShowLeaderboardUI() => Active.ShowLeaderboardUI();

        public static void ShowAchievementsUI() => Active.ShowAchievementsUI();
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

        void ReportScore(long score, string board, Action<bool> callback);

        void ReportProgress(string achievementID, double progress, Action<bool> callback);

        void ShowLeaderboardUI();

        void ShowAchievementsUI();
    }
}

// Stand-in for Unity's Time, Input, Application, Screen, Debug, PlayerPrefs and QualitySettings (Unity itself is absent).
// Time follows the stand-in's frame loop; input is set by the host or a test for the next frame; PlayerPrefs persist to a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float timeSinceLevelLoad { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get { return scale; }
            set { scale = Math.Max(0f, value); }
        }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * scale;
            time += deltaTime;
            timeSinceLevelLoad += deltaTime;
            // realtimeSinceStartup adds up the stepped frame times instead of reading the wall
            // clock as Unity does, so it stands still between calls to Advance and runs as fast or
            // slow as the steps given.
            realtimeSinceStartup += dt;
            frameCount++;
        }

        internal static void LevelLoaded()
        {
            timeSinceLevelLoad = 0f;
        }

        // The real time since the process started goes on, as the game's own static timers expect.
        internal static void Reset()
        {
            scale = 1f;
            deltaTime = unscaledDeltaTime = time = timeSinceLevelLoad = 0f;
            frameCount = 0;
        }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly List<Touch> touchList = new List<Touch>();

        public static Vector3 mousePosition { get; set; }
        /// <summary>Gravity in the device's frame; by default the device is held as deviceOrientation says, in landscape left.</summary>
        public static Vector3 acceleration { get; set; } = new Vector3(-1f, 0f, 0f);
        public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.LandscapeLeft;
        public static bool multiTouchEnabled { get; set; } = true;

        /// <summary>Presses a key (or mouse button, as KeyCode.Mouse0...) for the next frame; it is released after it.</summary>
        public static void PressKey(KeyCode key)
        {
            held.Add(key);
            pressed.Add(key);
        }

        public static void SetAxis(string name, float value)
        {
            axes[name] = value;
        }

        public static void AddTouch(Touch touch)
        {
            touchList.Add(touch);
        }

        /// <summary>Stand-in only: a finger put down at a screen point, drawn by delta (pixels) evenly over the given time, frame by frame, then lifted.</summary>
        public static void Swipe(Vector2 from, Vector2 delta, float seconds, float deltaTime = 1f / 30f)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / deltaTime));
            Vector2 last = from;
            for (int i = 0; i <= frames + 1; i++)
            {
                Vector2 position = from + delta * (Math.Min(i, frames) / (float)frames);
                TouchPhase phase = i == 0 ? TouchPhase.Began : i > frames ? TouchPhase.Ended : TouchPhase.Moved;
                AddTouch(new Touch { fingerId = 0, position = position, deltaPosition = position - last, deltaTime = deltaTime, phase = phase, tapCount = 1 });
                last = position;
                Engine.Step(deltaTime);
            }
        }

        internal static void EndFrame()
        {
            released.Clear();
            foreach (KeyCode key in pressed)
            {
                held.Remove(key);
                released.Add(key);
            }
            pressed.Clear();
            touchList.Clear();
            axes.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            pressed.Clear();
            released.Clear();
            axes.Clear();
            touchList.Clear();
            mousePosition = Vector3.zero;
            acceleration = new Vector3(-1f, 0f, 0f);
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return pressed.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return released.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return GetKeyUp(KeyCode.Mouse0 + button);
        }

        public static float GetAxis(string axisName)
        {
            // An axis not set this frame reads 0, whereas Unity throws an ArgumentException for an
            // axis name its input settings do not define and reads defined axes from the devices.
            return axes.TryGetValue(axisName, out float value) ? value : 0f;
        }

        public static int touchCount
        {
            get { return touchList.Count; }
        }

        public static Touch[] touches
        {
            get { return touchList.ToArray(); }
        }

        public static Touch GetTouch(int index)
        {
            return touchList[index];
        }
    }

    public static class Application
    {
        static string dataPath;

        /// <summary>The game was built for Android: the stand-in runs it as an Android player.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        /// <summary>On a local network: the online stand-ins keep their data locally. A test may set it not reachable.</summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static bool isPlaying { get; } = true;
        public static bool isEditor { get; } = false;
        public static int targetFrameRate { get; set; } = 30;
        public static bool runInBackground { get; set; }
        public static bool isQuitting { get; private set; }
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>Where saves and preferences go: the LONEWOLF_DATA environment variable, else PersistentData under the working directory.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    dataPath = Environment.GetEnvironmentVariable("LONEWOLF_DATA");
                    if (string.IsNullOrEmpty(dataPath))
                        dataPath = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
                    Directory.CreateDirectory(dataPath);
                }
                return dataPath;
            }
            set
            {
                dataPath = value;
                Directory.CreateDirectory(value);
            }
        }

        public static string temporaryCachePath
        {
            get
            {
                string path = Path.Combine(persistentDataPath, "Cache");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string loadedLevelName
        {
            get { return Engine.LoadedLevel; }
        }

        public static void LoadLevel(string name)
        {
            Engine.QueueLevel(name, null);
        }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            var operation = new AsyncOperation();
            Engine.QueueLevel(name, operation);
            return operation;
        }

        public static bool CanStreamedLevelBeLoaded(string name)
        {
            return Engine.HasScene(name);
        }

        public static void OpenURL(string url)
        {
            // The URL is only recorded and logged; Unity hands it to the system to open.
            OpenedUrls.Add(url);
            Debug.Log("OpenURL " + url);
        }

        /// <summary>The game leaves: as on an Android device, the scene's scripts first get OnApplicationPause(true).</summary>
        public static void Quit()
        {
            Engine.Pause();
            // The process keeps running, unlike Unity's player, which exits; only isQuitting is
            // set after the pause.
            isQuitting = true;
        }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static void RegisterLogCallback(LogCallback handler)
        {
            Debug.callback = handler;
        }

        public static void RegisterLogCallbackThreaded(LogCallback handler)
        {
            Debug.callback = handler;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1024;
        public static int height { get; set; } = 768;
        public static float dpi { get; set; } = 132f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool showCursor { get; set; } = true;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static int sleepTimeout { get; set; }

        public static Resolution currentResolution
        {
            // refreshRate is always 60 here, where Unity reports the display's own rate.
            get { return new Resolution { width = width, height = height, refreshRate = 60 }; }
        }
    }

    public static class Debug
    {
        internal static Application.LogCallback callback;

        public static bool isDebugBuild { get; set; }

        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            Console.Error.WriteLine(type == LogType.Log ? text : type + ": " + text);
            // The callback always gets an empty stack trace, where Unity passes the stack trace of
            // the message.
            callback?.Invoke(text, "", type);
        }

        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        public static void Log(object message, Object context)
        {
            Write(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception);
        }

        public static void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception);
        }

        /// <summary>
        /// Draws nothing, where Unity shows the line in the editor's Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f)
        {
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, object>();
                return values;
            }
        }

        /// <summary>Forgets the values read so far, so that the next call reads the file of the current persistentDataPath.</summary>
        public static void Reload()
        {
            values = null;
        }

        static void Set(string key, object value)
        {
            Values[key] = value;
            // Each set writes the whole file at once, whereas Unity keeps changes in memory and
            // writes them on Save or when the application quits.
            Save();
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value);
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value);
        }

        public static void SetString(string key, string value)
        {
            Set(key, value);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out object v) && (v is long || v is int) ? Convert.ToInt32(v) : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out object v) && (v is double || v is float) ? Convert.ToSingle(v) : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
                Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }
    }

    public static class QualitySettings
    {
        static int level = 2;

        public static string[] names { get; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };

        public static int GetQualityLevel()
        {
            return level;
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            level = Math.Max(0, Math.Min(names.Length - 1, index));
        }
    }
}

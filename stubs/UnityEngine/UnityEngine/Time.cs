// Stand-in for the Unity engine's Time, Input, Screen, Application and Debug (the engine is not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // All read from the one clock that Engine.Step advances.
    public static class Time
    {
        // Scaled time since the start.
        public static float time
        {
            get { return (float)Engine.s_Time; }
        }

        // Scaled duration of the current frame.
        public static float deltaTime
        {
            get { return Engine.s_DeltaTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return Engine.s_UnscaledDeltaTime; }
        }

        // Unscaled time since the start (in frame steps, as realtimeSinceStartup).
        public static float unscaledTime
        {
            get { return (float)Engine.s_RealTime; }
        }

        // Unscaled time since the start.
        public static float realtimeSinceStartup
        {
            get { return (float)Engine.s_RealTime; }
        }

        public static float timeScale
        {
            get { return Engine.s_TimeScale; }
            set { Engine.s_TimeScale = Math.Max(0f, value); }
        }
    }

    public enum KeyCode
    {
        Escape = 27,
        Mouse0 = 323
    }

    /// <summary>
    /// Keys and pointer, set by the start (SetKey, mousePosition). A key change takes effect at
    /// the next Engine.Step; several changes queued for one key take one frame each.
    /// </summary>
    public static class Input
    {
        private class KeyState
        {
            public bool m_Down;
            public int m_DownFrame = -1;
            public int m_UpFrame = -1;
            public readonly Queue<bool> m_Pending = new Queue<bool>();
        }

        private static readonly Dictionary<KeyCode, KeyState> s_Keys = new Dictionary<KeyCode, KeyState>();

        // Pointer position in pixels, origin bottom-left.
        public static Vector3 mousePosition { get; set; }

        public static void SetKey(KeyCode key, bool down)
        {
            State(key).m_Pending.Enqueue(down);
        }

        // Held.
        public static bool GetKey(KeyCode key)
        {
            return State(key).m_Down;
        }

        // The first frame of a press.
        public static bool GetKeyDown(KeyCode key)
        {
            KeyState s = State(key);
            return s.m_Down && s.m_DownFrame == Engine.s_Frame;
        }

        // The first frame after the release.
        public static bool GetKeyUp(KeyCode key)
        {
            KeyState s = State(key);
            return !s.m_Down && s.m_UpFrame == Engine.s_Frame;
        }

        private static KeyState State(KeyCode key)
        {
            KeyState s;
            if (!s_Keys.TryGetValue(key, out s))
            {
                s = new KeyState();
                s_Keys[key] = s;
            }
            return s;
        }

        internal static void Apply(int frame)
        {
            foreach (KeyState s in s_Keys.Values)
            {
                while (s.m_Pending.Count > 0)
                {
                    bool down = s.m_Pending.Dequeue();
                    if (down == s.m_Down)
                        continue;
                    s.m_Down = down;
                    if (down)
                        s.m_DownFrame = frame;
                    else
                        s.m_UpFrame = frame;
                    break;
                }
            }
        }

        internal static void Reset()
        {
            s_Keys.Clear();
            mousePosition = Vector3.zero;
        }
    }

    // Set by the start.
    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 400f;

        internal static void Reset()
        {
            width = 1080;
            height = 1920;
            dpi = 400f;
        }
    }

    // A phone build.
    public static class Application
    {
        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isMobilePlatform
        {
            get { return true; }
        }

        public static bool runInBackground { get; set; }

        // No browser here: logs the address.
        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL " + url);
        }
    }

    // One line each on standard error.
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(Text(message));
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + Text(message));
        }

        private static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }
    }
}

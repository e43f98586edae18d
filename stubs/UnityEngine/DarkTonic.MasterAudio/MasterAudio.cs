// Stand-in for the Master Audio plug-in's MasterAudio class (the plug-in and an audio device are not available here).
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    /// <summary>
    /// There is no sound: a fired event is logged, with "(muted)" while the mixer is muted.
    /// Engine.Cleared unmutes.
    /// </summary>
    public static class MasterAudio
    {
        private static bool s_MixerMuted;
        private static bool s_PlaylistsMuted;

        static MasterAudio()
        {
            Engine.Cleared += OnCleared;
        }

        public static bool MixerMuted
        {
            get { return s_MixerMuted; }
            set { s_MixerMuted = value; }
        }

        public static bool PlaylistsMuted
        {
            get { return s_PlaylistsMuted; }
            set { s_PlaylistsMuted = value; }
        }

        public static void FireCustomEvent(string customEventName, Vector3 originPosition, bool logDupe)
        {
            Debug.Log("MasterAudio: sound " + customEventName + (s_MixerMuted ? " (muted)" : string.Empty));
        }

        private static void OnCleared()
        {
            s_MixerMuted = false;
            s_PlaylistsMuted = false;
        }
    }
}

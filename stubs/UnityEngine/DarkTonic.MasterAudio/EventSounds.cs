// Stand-in for the Master Audio plug-in's EventSounds component (the plug-in and an audio device are not available here).
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    /// <summary>Plays sounds on its object's events; there is no sound here, so it only holds the switch.</summary>
    public class EventSounds : MonoBehaviour
    {
        public bool disableSounds;
    }
}

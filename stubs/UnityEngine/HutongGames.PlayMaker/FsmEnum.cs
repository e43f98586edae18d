// Stand-in for the PlayMaker plug-in's FsmEnum variable (the plug-in is not available here).
using System;

namespace HutongGames.PlayMaker
{
    /// <summary>An enum value set on an action (in the editor; by the scene here).</summary>
    public class FsmEnum
    {
        public Enum Value { get; set; }
    }
}

// Stand-in for the PlayMaker plug-in's Fsm class (the plug-in is not available here).
namespace HutongGames.PlayMaker
{
    /// <summary>The state machine of a PlayMakerFSM.</summary>
    public class Fsm
    {
        private readonly PlayMakerFSM m_Owner;

        internal Fsm(PlayMakerFSM owner)
        {
            m_Owner = owner;
        }

        /// <summary>Sends the event: logs it and runs the actions the scene attached to it.</summary>
        public void Event(string fsmEventName)
        {
            m_Owner.Run(fsmEventName);
        }
    }
}

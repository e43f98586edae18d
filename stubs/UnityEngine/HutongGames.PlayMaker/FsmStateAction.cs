// Stand-in for the PlayMaker plug-in's FsmStateAction base class (the plug-in is not available here).
namespace HutongGames.PlayMaker
{
    /// <summary>
    /// An action of a state. The scene runs one by attaching its OnEnter to an event:
    /// fsm.On("Event", () => action.OnEnter()).
    /// </summary>
    public abstract class FsmStateAction
    {
        internal bool m_Finished;

        /// <summary>Puts the action's fields back to their defaults.</summary>
        public virtual void Reset()
        {
        }

        /// <summary>Runs when the state is entered.</summary>
        public virtual void OnEnter()
        {
        }

        /// <summary>Marks the action done.</summary>
        public void Finish()
        {
            m_Finished = true;
        }
    }
}

// Stand-in for the PlayMaker plug-in's PlayMakerFSM component (the plug-in and its editor-made state machines are not available here).
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

/// <summary>
/// A state machine reduced to what the scene gives it: for each event name, the actions to run
/// (On). An event sent while the component is disabled or its object inactive is ignored.
/// </summary>
public class PlayMakerFSM : MonoBehaviour
{
    private Fsm m_Fsm;
    private readonly Dictionary<string, List<Action>> m_Actions = new Dictionary<string, List<Action>>();

    public Fsm Fsm
    {
        get
        {
            if (m_Fsm == null) m_Fsm = new Fsm(this);
            return m_Fsm;
        }
    }

    public void SendEvent(string eventName)
    {
        Fsm.Event(eventName);
    }

    /// <summary>
    /// Scene set-up: runs action each time eventName is sent. Several actions for one event
    /// run in the order they were added.
    /// </summary>
    public void On(string eventName, Action action)
    {
        List<Action> actions;
        if (!m_Actions.TryGetValue(eventName, out actions))
        {
            actions = new List<Action>();
            m_Actions.Add(eventName, actions);
        }
        actions.Add(action);
    }

    internal void Run(string eventName)
    {
        if (!enabled || !gameObject.activeInHierarchy) return;

        Debug.Log("FSM " + gameObject.name + ": " + eventName);

        List<Action> actions;
        if (!m_Actions.TryGetValue(eventName, out actions)) return;
        Action[] toRun = actions.ToArray();
        for (int i = 0; i < toRun.Length; i++)
        {
            toRun[i]();
        }
    }
}

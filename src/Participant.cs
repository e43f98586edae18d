using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One side of a battle: who plays it, its grid and fleet, and its counters for the current turn.
/// </summary>
[Serializable]
public class Participant
{
    [Serializable]
    public class Stats
    {
        public int m_Wins = 0;
        public int m_Losses = 0;
    }

    public Color m_Color = Color.white;
    public GameGrid m_GameGrid = null;
    public string m_PlayerName = "?";
    public Stats m_Stats = new Stats();
    public bool m_IsAI = false;

    // The ships this participant has on its grid (only the sunk ones, for a remote opponent).
    public List<Ship> m_Ships = new List<Ship>(10);

    // Counted from the start of each turn.
    public int m_ShotsThisTurn = 0;
    public int m_HitsThisTurn = 0;
}

using System;
using System.Collections.Generic;

/// <summary>
/// The rules of a battle. The values on GameManager are loaded from PlayerPrefs, or from the server
/// for an online game.
/// </summary>
[Serializable]
public class GameRules
{
    /// <summary>
    /// Fleets offered by the game rules menu, as ship lengths joined by '-'. [0] is the default
    /// (fast mode) fleet, [1] the classic fleet.
    /// </summary>
    public static List<string> m_ShipConfigurations = new List<string>(new string[] { "4-3-2-2-1", "5-4-3-3-2" });

    public bool m_AdjacentShips = false;     // ships may touch each other
    public bool m_RepeatAfterHit = false;    // a hit grants another shot
    public int m_ShotsPerTurn = 2;
    public string m_CurrentShipConf = m_ShipConfigurations[0];
}

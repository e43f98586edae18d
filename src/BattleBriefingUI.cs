/*
 * Fills the pre-battle briefing with both players' names and win/loss records and the match rules,
 * all in one SetBriefingInfo call.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleBriefingUI : MonoBehaviour
{
    public Text m_OpponentName;
    public Text m_OpponentStats;

    public Text m_LocalPlayerName;
    public Text m_LocalPlayerStats;

    public Text m_AdjacentShips;
    public Text m_RepeatAfterHit;

    public Text m_ShotCount;

    public Text m_ShipComposition;

    public void SetBriefingInfo(Participant localPlayer, Participant opponent, GameRules gameRules)
    {
        m_LocalPlayerName.text = localPlayer.m_PlayerName;
        // The counts are formatted before Localize, so the lookup receives already-filled text
        // such as "3 victories, 1 defeats".
        m_LocalPlayerStats.text = Localization.Localize(string.Format("{0} victories, {1} defeats", localPlayer.m_Stats.m_Wins, localPlayer.m_Stats.m_Losses));

        m_OpponentName.text = opponent.m_PlayerName;
        m_OpponentStats.text = Localization.Localize(string.Format("{0} victories, {1} defeats", opponent.m_Stats.m_Wins, opponent.m_Stats.m_Losses));

        m_AdjacentShips.text = gameRules.m_AdjacentShips ? Localization.Localize("Yes") : Localization.Localize("No");
        m_RepeatAfterHit.text = gameRules.m_RepeatAfterHit ? Localization.Localize("Yes") : Localization.Localize("No");

        m_ShotCount.text = gameRules.m_ShotsPerTurn.ToString();

        // The ship configuration string is shown as-is, without localization.
        m_ShipComposition.text = gameRules.m_CurrentShipConf;
    }
}

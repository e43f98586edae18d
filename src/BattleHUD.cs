/*
 * Drives the battle HUD: a status line and shot counter colored by whose turn it is, and a list of
 * remaining ship types built from the fleet composition. ResetShipList creates one entry per ship
 * type with a nonzero count, and ClearShipList destroys them. OnParticipantFired marks a ship type
 * as destroyed only when the local player, GameManager's m_Player1, sinks a ship.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BattleHUD : MonoBehaviour
{
    public Text m_GameStatusText;

    public Text m_ShotsLeftText;

    public LayoutGroup m_BattleLogLayout;
    public Text m_OpponentLogPrefab;
    public Text m_PlayerLogPrefab;

    public LayoutGroup m_ShipListLayout;
    public RemainingShipUI m_ShipText;

    public Color m_PlayerTurnColor;
    public Color m_OpponentTurnColor;

    /// <summary>
    /// One entry per ship type with a nonzero count, in composition order; the lookup in
    /// OnShipDestroyed walks the list in that order.
    /// </summary>
    private List<RemainingShipUI> m_ShipTexts = new List<RemainingShipUI>(5);
    private List<Text> m_BattleLogs;

    /// <summary>
    /// The last number shown; it reads 0 while the bonus-shot text is displayed.
    /// </summary>
    [NonSerialized] public int m_DisplayedShotsLeft;

    private void Awake()
    {
        m_BattleLogs = new List<Text>(10);

        // Starts with an empty status in the player's color.
        SetGameStatus(string.Empty, true);
    }


    public void SetGameStatus(string status, bool isPlayerTurn)
    {
        m_GameStatusText.text = status;

        Color color = isPlayerTurn ? m_PlayerTurnColor : m_OpponentTurnColor;
        m_GameStatusText.color = color;
        m_ShotsLeftText.color = color;
    }


    public void SetShotsLeft(int shots)
    {
        // Example: -1 shows "Bonus shot!" and stores 0 as the displayed count.
        if (shots < 0)
        {
            SetBonusShot();
            return;
        }

        m_ShotsLeftText.text = Localization.Localize(string.Format("Shots: {0}", shots));


        m_DisplayedShotsLeft = shots;
    }

    public void SetBonusShot()
    {
        m_DisplayedShotsLeft = 0;
        m_ShotsLeftText.text = Localization.Localize("Bonus shot!");
    }


    public void OnParticipantFired(Participant aParticipant, bool wasHit, Ship shipSunk)
    {
        // Any participant other than m_Player1 is treated as the opponent.
        bool opponentLog = aParticipant != GameManager.Instance.m_Player1;
        Text prefab = opponentLog ? m_OpponentLogPrefab : m_PlayerLogPrefab;

        if (wasHit)
        {
            // Only the player's sinkings update the list, which tracks the opponent's fleet.
            if (shipSunk != null && !opponentLog)
            {
                OnShipDestroyed(shipSunk);
            }
        }
    }

    private void AddBattleLog(Text logPrefab, string aString)
    {
    }


    private void ClearLogs()
    {
        for (int i = 0; i < m_BattleLogs.Count; i++)
        {
            ObjectManager.Destroy(m_BattleLogs[i]);
        }
        m_BattleLogs.Clear();
    }

    public void ResetShipList(List<ShipCount> shipComposition)
    {
        ClearShipList();

        for (int i = 0; i < shipComposition.Count; i++)
        {
            // Ship types with zero count get no entry.
            if (shipComposition[i].m_Count == 0) continue;

            RemainingShipUI rs = ObjectManager.Instantiate(m_ShipText, m_ShipListLayout.transform);
            rs.transform.SetAsLastSibling();
            Ship proto = shipComposition[i].m_ShipProto;
            rs.Initialize(proto, shipComposition[i].m_Count);
            m_ShipTexts.Add(rs);
        }
    }

    private void OnShipDestroyed(Ship ship)
    {
        for (int i = 0; i < m_ShipTexts.Count; i++)
        {
            // Ships are matched by grid length and the first match wins, so types of equal length
            // all update the first such entry.
            if (ship.m_GridLength == m_ShipTexts[i].m_Prefab.m_GridLength)
            {
                m_ShipTexts[i].ShipDestroyed();

                break;
            }
        }
    }


    public void ClearShipList()
    {
        for (int i = 0; i < m_ShipTexts.Count; i++)
        {
            ObjectManager.Destroy(m_ShipTexts[i]);
        }
        m_ShipTexts.Clear();
    }
}

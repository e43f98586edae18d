/*
 * Shows the end-of-game panel. Display activates it and sets the colour and text according to who
 * won, and whether the opponent is the AI or a named player. The outcome it stores decides whether
 * a click sends "Win" or "Loss" to the canvas state machine. Awake builds the localized
 * consolation lines used on defeat and wires the click handler.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CongratsUI : MonoBehaviour{
    public Text m_VictoryText;
    public Text m_LoserText;
    public Color m_YouWinColor= Color.blue;
    public Color m_OpponentWInsColor= Color.red;

    private Button m_Button;
    private List<string> m_LoserTexts = new List<string>(10);
    /// <summary>
    /// Written by Display and read by OnClick, so Display has to run before the button is clicked.
    /// </summary>
    private bool m_LocalPlayerWins;

    private void Awake() {
        m_LoserTexts.Add(Localization.Localize("WILL YOU TOLERATE DEFEAT?"));
        m_LoserTexts.Add(Localization.Localize("YOU DRIFT AT SEA AND PLAN YOUR REVENGE"));
        m_LoserTexts.Add(Localization.Localize("HAS DEFEAT DEFEATED YOU?"));
        m_LoserTexts.Add(Localization.Localize("YOU ARE RESCUED BY MERMAIDS"));
        m_LoserTexts.Add(Localization.Localize("YOU RIDE A WHALE BACK TO BASE"));
        m_LoserTexts.Add(Localization.Localize("ARE THOSE DOLPHINS LAUGHING AT YOU?"));
        
        // Needs a Button component on the same GameObject.
        m_Button = GetComponent<Button>();
        m_Button.onClick.AddListener(OnClick);
    }

    public void Display(bool localPlayerWins, string opponentName, bool opponentIsAI){
        m_LocalPlayerWins = localPlayerWins;
        gameObject.SetActive(true);
        if(localPlayerWins){
            m_VictoryText.color = m_YouWinColor;
            m_VictoryText.text = Localization.Localize("You are victorious!");
            if(opponentIsAI){
                m_LoserText.text = Localization.Localize("But the enemy will be back...");
            }
            else{
                // The localized format string keeps {0} as the slot for the opponent's name.
                m_LoserText.text = string.Format(Localization.Localize("But {0} will be back..."), opponentName);
            }
        }
        else{
            m_VictoryText.color = m_OpponentWInsColor;
            if(opponentIsAI){
                m_VictoryText.text = Localization.Localize("The enemy prevails");
            }
            else{
                m_VictoryText.text = string.Format(Localization.Localize("{0} is victorious!"), opponentName);
            }
            // On defeat, one of the six consolation lines from Awake is picked at random.
            m_LoserText.text = Randomize.ElementInList(m_LoserTexts);
        }
    }

    private void OnClick(){
        if(m_LocalPlayerWins){
            GameLinker.Instance.m_CanvasFSM.Fsm.Event("Win");
        }
        else{
            GameLinker.Instance.m_CanvasFSM.Fsm.Event("Loss");
        }
    }
}

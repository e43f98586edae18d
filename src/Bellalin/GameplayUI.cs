/*
 * Drives the pause panel's Animator "Visible" bool from the Pause property, so setting Pause shows
 * or hides the panel.
 */
using UnityEngine;

namespace Bellalin
{
	public class GameplayUI : MonoBehaviour 
	{
		public GameObject pausePanel;
		private bool pause;

		public bool Pause
		{
			get
			{
				return pause;
			}
			set
			{
				pause = value;
				if(pause)
				{
					pausePanel.GetComponent<Animator>().SetBool("Visible", true);
				}
				else
				{
					pausePanel.GetComponent<Animator>().SetBool("Visible", false);
				}
			}
		}
	}
}

/*
 * Loads the scene chosen in sceneName through GSAppExampleControl.Instance when the required
 * Button on this object is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Bellalin
{
	[RequireComponent (typeof (Button))]
	public class SceneTransitionsButton : MonoBehaviour 
	{
		public ESceneNames sceneName;
		
		// Use this for initialization
		void Start () 
		{
			GetComponent<Button> ().onClick.AddListener( delegate {ButtonClick(); });
		}
		
		void ButtonClick()
		{
			GSAppExampleControl.Instance.LoadScene(sceneName); 
		}
	}
}

using UnityEngine;
using UnityEngine.UI;

public class GameDebugUI : MonoBehaviour
{
    public Text myFPSText;
    public Text myGameSpeedText;
    public Text myProfilingText;
    public Camera myGizmoCamera;

	private float	myLastFPSUpdateTime ;

	private float	myLastDrawGizmoTime;

	// Use this for initialization
	void Start ()
	{
		myLastFPSUpdateTime = Time.unscaledTime ;    
	}
	
	// Update is called once per frame
	void Update ()
	{
        UpdateFPS();
		UpdateGameSpeed();
    }

    /// <summary>
    /// Shows the last frame's rate, not an average, e.g. 0.016 s gives 62, refreshed every half
    /// second.
    /// </summary>
    void UpdateFPS()
    {
        // Compute FPS and uipdate it every X sec
        if (Time.unscaledTime - myLastFPSUpdateTime > 0.5f)
        {
            // USE UNSCALED TIME FOR THIS IN CASE TIMESCALE <> 1.0f
            float fps = Mathf.Floor(1 / Time.unscaledDeltaTime );
            myFPSText.text = "FPS: " + fps;

            myLastFPSUpdateTime = Time.unscaledTime;
        }

		//Allow the game to record and display Gizmos
		bool shouldRecordGizmos = Time.time - myLastDrawGizmoTime < 0.5f;
		// Shapes are queued only while gizmos drew within the last 0.5 s; otherwise the queue is
		// cleared.
		DebugDrawer.SetActive(shouldRecordGizmos);
    }

	void UpdateGameSpeed()
	{
		// Display current game speed rounded to 1/10
		float	curTimeScale = Time.timeScale ;
            
		// Rounds to one decimal: 0.33 becomes 3.3, then 3, shown as 0.3x.
		curTimeScale *= 10f ;
		curTimeScale = Mathf.Round(curTimeScale) ;
		myGameSpeedText.text = "Game Speed: " + curTimeScale / 10f + "x" ;
	}

	//this function is called by editor once things have been rendered, thus it cannot be called by other gameplay related scripts
	private void OnDrawGizmos()
	{
		//flag that Gizmos were displayed (to allow drawing in-game if debug-ui is also active in a build)
		myLastDrawGizmoTime = Time.time;

		// Drawing for one camera only reduces each shape's time once per pass, not once per view.
		if (Application.isPlaying && Camera.current == myGizmoCamera)
		{
			DebugDrawer.Draw();
		}
	}
}

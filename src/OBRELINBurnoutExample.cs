using UnityEngine;

// This script plays a programmable burnout effect on all child mesh renderers by setting
// the value of material "_BurnOut". "_BurnOut" range is from 0 to 2, 2 being full burnt.
public class OBRELINBurnoutExample : MonoBehaviour
{
	MeshRenderer[]	turretParts ;
	int	BurnoutID ;
	// Use this for initialization
	void Start ()
	{
		BurnoutID = Shader.PropertyToID("_BurnOut") ;

		// Get all mesh renderers that are parts of the turret
		turretParts = GetComponentsInChildren<MeshRenderer>() ;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Accessing .material gives each renderer its own material instance. Sin/2 spans -0.5 to
		// 0.5 and Lerp clamps t, so _BurnOut cycles between 0 and 1.
		for(int n = 0 ; n < turretParts.Length ; n++)
			turretParts[n].material.SetFloat(BurnoutID, Mathf.Lerp(0f, 2f, Mathf.Sin(Time.time) / 2f)) ;
	}
}

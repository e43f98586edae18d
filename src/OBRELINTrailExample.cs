using UnityEngine;

// Sample script to move a trail renderer using a sin function
public class OBRELINTrailExample : MonoBehaviour
{
	// MULT defines amplitude of sin wave
	public float Mult ;
	// TimeMult defines how fast sin wave repeats
	public float	TimeMult ;

	Vector3 defaultPos ;
		
	// Use this for initialization
	void Start ()
	{
		defaultPos = transform.position ;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Circles the start position in the XZ plane with radius Mult, one lap every 2π/TimeMult
		// seconds.
		transform.position = defaultPos + new Vector3(Mathf.Sin(Time.time * TimeMult) * Mult, 0, Mathf.Cos(Time.time * TimeMult) * Mult) ;
	}
}

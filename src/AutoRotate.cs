/*
 * Rotates the object each frame by a per-second rate scaled by frame time.
 */
using UnityEngine;

public class AutoRotate : MonoBehaviour {
    public Vector3 m_RotationPerSecond;
	
	void Update () {
	    transform.Rotate(m_RotationPerSecond*Time.deltaTime);
	}
}

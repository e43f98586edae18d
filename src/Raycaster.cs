/*
 * Shows a forward ray in the Scene view: a magenta sphere and line mark the origin and the ray,
 * and red spheres mark each hit.
 */
using UnityEngine;

public class Raycaster : MonoBehaviour 
{
    public LayerMask myLayerMask;
    private float myLength = 10000f;

    void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawSphere(transform.position, 0.2f);
        Gizmos.DrawLine(transform.position, transform.position + transform.forward * myLength);

        Gizmos.color = Color.red;
        // RaycastAll returns every hit along the 10000-unit ray that matches myLayerMask.
        RaycastHit[] someHits  = Physics.RaycastAll(transform.position, transform.forward, myLength, myLayerMask);
        foreach (RaycastHit hit in someHits)
        {
            Gizmos.DrawSphere(hit.point, 0.6f);
        }
    }
}

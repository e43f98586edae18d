using UnityEngine;

/// <summary>
/// Treats all the renderers under this object as one, e.g. a peg made of several parts.
/// </summary>
public class Renderers : MonoBehaviour
{
    // Sets the material on every renderer of this object and its children; inactive children are
    // included only when asked.
    public void SetMaterial(Material aMaterial, bool includeInactive)
    {
        Renderer[] renderers = GetComponentsInChildren<Renderer>(includeInactive);
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].material = aMaterial;
        }
    }
}

/*
 * Scales the object uniformly to myScale whenever its inspector values change.
 */
using UnityEngine;

public class EasyScale : MonoBehaviour
{
    public float myScale = 1;

    private void OnValidate()
    {
        transform.localScale = Vector3.one * myScale;
    }
}

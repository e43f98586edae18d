/*
 * Bobs the object up and down on a sine wave without physics. Each frame it removes the last
 * vertical offset and applies a new one.
 */
using UnityEngine;

public class Buoyancy : MonoBehaviour
{
    public float m_FakeBuoyancySpeed = 1;
    public float m_FakeBuoyancyAmplitude = 1;
    
    #region Private vars
    
    // not using the rigid body / water machnic
    private Vector3 m_CurrentOffset;
    private float m_SpawnTime;

    #endregion

    #region Mono Methods

    
    private void Awake()
    {
    }

    private void OnEnable()
    {
        m_CurrentOffset = Vector3.zero;
        m_SpawnTime = Time.time;
    }


    private void OnDisable()
    {
        // Removing the offset returns the object to its base position when the script is disabled.
        transform.position -= m_CurrentOffset;
    }

    #endregion

    public void Update()
    {
        // Subtracting last frame's offset keeps any other movement applied to the transform.
        Vector3 cachedPosition = transform.position - m_CurrentOffset;
        // Example: with speed 1 and amplitude 1, about 1.57 s after enabling, the offset is 1.
        m_CurrentOffset.y = Mathf.Sin((Time.time - m_SpawnTime) * m_FakeBuoyancySpeed) * m_FakeBuoyancyAmplitude;
        transform.position = cachedPosition + m_CurrentOffset;
    }
}

using UnityEngine;

// A missile: a guided one flies to a fixed target, reports the hit and removes itself; an unguided
// one flies straight ahead and is removed after its lifetime.
public class OBRELINMissile : MonoBehaviour
{
    public enum MissileType
    {
        Unguided,
        Guided
    }

    public MissileType missileType = MissileType.Unguided;
    // Units per second (a guided missile launched 5000 units above the grids lands in about 1.5 s)
    public float m_Speed = 3500f;
    // Seconds an unguided missile flies before it is removed
    public float m_Lifetime = 3f;

    private Vector3 m_Target;
    private bool m_HasTarget;
    private bool m_HasHit;
    private float m_FlightTime;
    private Functional.VoidDelegate m_HitCallback;

    public void SetFixedTarget(Vector3 aTarget)
    {
        m_Target = aTarget;
        m_HasTarget = true;
    }

    // Called once, when a guided missile reaches its target.
    public void SetHitCallback(Functional.VoidDelegate aCallback)
    {
        m_HitCallback = aCallback;
    }

    void Update()
    {
        if (m_HasHit)
            return;

        float step = m_Speed * Time.deltaTime;

        if (missileType == MissileType.Guided && m_HasTarget)
        {
            Vector3 toTarget = m_Target - transform.position;
            float distance = toTarget.magnitude;
            if (distance <= step)
            {
                transform.position = m_Target;
                m_HasHit = true;
                if (m_HitCallback != null)
                {
                    m_HitCallback();
                }
                Destroy(gameObject);
                return;
            }

            // Nose toward the target, then move
            transform.rotation = Quaternion.LookRotation(toTarget);
            transform.position += toTarget * (step / distance);
        }
        else
        {
            transform.position += transform.forward * step;

            m_FlightTime += Time.deltaTime;
            if (m_FlightTime >= m_Lifetime)
            {
                m_HasHit = true;
                Destroy(gameObject);
            }
        }
    }
}

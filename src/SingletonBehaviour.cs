using UnityEngine;

/// <summary>
/// A component of which the scene holds one: Instance is set when it wakes, and looked up in the
/// scene when it is asked for before that (or after the one it held was destroyed).
/// </summary>
public class SingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T m_Instance;

    public static T Instance
    {
        get
        {
            // A destroyed instance compares equal to null, so a new scene's one is found again.
            if (m_Instance == null)
            {
                m_Instance = FindObjectOfType<T>();
            }
            return m_Instance;
        }
    }

    // Subclasses that need their own Awake call base.Awake() first.
    protected void Awake()
    {
        m_Instance = this as T;
    }
}

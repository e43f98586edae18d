using UnityEngine;

namespace Bellalin
{
    // Loads scenes for the UI kit's transition buttons. The game is one scene with no scene system,
    // so a load request is logged.
    public class GSAppExampleControl : MonoBehaviour
    {
        private static GSAppExampleControl m_Instance;

        public static GSAppExampleControl Instance
        {
            get
            {
                // Found in the scene, or made when the scene has none.
                if (m_Instance == null)
                {
                    m_Instance = FindObjectOfType<GSAppExampleControl>();
                    if (m_Instance == null)
                    {
                        m_Instance = new GameObject("GSAppExampleControl").AddComponent<GSAppExampleControl>();
                    }
                }
                return m_Instance;
            }
        }

        void Awake()
        {
            m_Instance = this;
        }

        public void LoadScene(ESceneNames sceneName)
        {
            Debug.Log("LoadScene: " + sceneName.ToString());
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared yield instructions, so coroutines do not allocate a new one every time they wait.
/// </summary>
public static class Yielders
{
    private static Dictionary<float, WaitForSeconds> m_WaitForSeconds = new Dictionary<float, WaitForSeconds>(50);

    public static WaitForSeconds Seconds(float seconds)
    {
        WaitForSeconds wait;
        if (!m_WaitForSeconds.TryGetValue(seconds, out wait))
        {
            wait = new WaitForSeconds(seconds);
            m_WaitForSeconds.Add(seconds, wait);
        }
        return wait;
    }
}

/*
 * Spawns numbered target indicators over grid cells and tracks them, so they can be removed one at
 * a time or all together.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TargettingUI : MonoBehaviour {
    public GameObject m_TargetIndicatorProto;

    private List<GameObject> m_TargetIndicators = new List<GameObject>(10);

    public void ClearTargets() {
        for (int i = 0; i < m_TargetIndicators.Count; i++) {
            ObjectManager.Destroy(m_TargetIndicators[i]);
        }
        m_TargetIndicators.Clear();
    }

    public GameObject AddTarget(GridCell aCell, int targetNumber) {
        // target number is number of the target in an ordered list of targets
        GameObject targetIndicator = ObjectManager.Instantiate(m_TargetIndicatorProto, transform, aCell.transform.TransformPoint(0f, 1f, 0f), aCell.transform.rotation * Quaternion.Euler(90f, 90f, 0f));
        targetIndicator.GetComponentInChildren<Text>().text = targetNumber.ToString();
        m_TargetIndicators.Add(targetIndicator);
        return targetIndicator;
    }

    public void RemoveIndicator(GameObject aTargetIndicator) {
        m_TargetIndicators.Remove(aTargetIndicator);
        ObjectManager.Destroy(aTargetIndicator);
    }
}

/*
 * Slides a panel from its home position plus m_SlideOffset back to home each time it is enabled.
 * Disabling snaps it out to the offset again, so the next enable replays the slide.
 */
using UnityEngine;
using DG.Tweening;

public class SlidingUIPanel : MonoBehaviour {

	public Vector3 m_SlideOffset;
	public float m_SlideTime = 1f;
	public Ease m_Ease = Ease.InOutBack;

	private RectTransform m_RectTransform;
	private Vector3 m_InitialPos;

	void Awake() {
		m_InitialPos = transform.localPosition;
		transform.localPosition = m_InitialPos + m_SlideOffset;
	}

	void OnEnable() {
		DOTween.Kill(this);
		transform.DOLocalMove(m_InitialPos, m_SlideTime).SetEase(m_Ease).SetId(this);
	}

	void OnDisable() {
		transform.localPosition = m_InitialPos + m_SlideOffset;
	}

	void GoHide() {

	}
}

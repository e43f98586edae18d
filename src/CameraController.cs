/*
 * Tweens the camera to a target's position and rotation over m_MoveTime with DOTween. The target
 * is recorded as followed only when the rotation tween completes.
 */
using DG.Tweening;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public Transform m_FollowedTransform;
    public PlayMakerFSM m_Fsm;

    public float m_MoveTime = 2f;

    private void Awake()
    {
    }

    public void SetFollowedTransform(Transform t)
    {
        if (t != m_FollowedTransform)
        {
            if (t != null)
            {
                // Following is cleared and running tweens are killed, so a new target mid-move
                // starts from the current pose. A null or unchanged target is ignored.
                m_FollowedTransform = null;
                DOTween.Kill(transform);
                transform.DOMove(t.transform.position, m_MoveTime).SetEase(Ease.InOutQuad);
                transform.DORotate(t.transform.eulerAngles, m_MoveTime).SetEase(Ease.InOutQuad).OnComplete(() => { m_FollowedTransform = t; });
            }
        }
    }
}

using System.Collections;
using UnityEngine;

/// <summary>
/// The race camera: after each frame it eases to a point behind and above its target, facing it.
/// </summary>
public class SmoothFollow : MonoBehaviour
{
    public Transform target;
    public float distance = 10f;
    public float height = 5f;
    public float damping = 3f;

    private Vector3 followPosition;
    private Vector3 shakeOffset;

    private void LateUpdate()
    {
        if (target == null)
            return;
        followPosition = Vector3.Lerp(followPosition, BehindTarget(), Time.deltaTime * damping);
        transform.position = followPosition + shakeOffset;
        transform.forward = target.position - transform.position;
    }

    private Vector3 BehindTarget()
    {
        return target.position - target.forward * distance + Vector3.up * height;
    }

    /// <summary>
    /// Puts the camera behind its target at once.
    /// </summary>
    public void ResetCam()
    {
        followPosition = BehindTarget();
        transform.position = followPosition;
        transform.forward = target.position - transform.position;
    }

    /// <summary>
    /// Shakes the camera for half a second when shake is true; does nothing when it is false.
    /// </summary>
    public IEnumerator CameraShake(bool shake)
    {
        float end = Time.time + 0.5f;
        while (shake && Time.time < end)
        {
            shakeOffset = Vector3.up * (0.3f * Mathf.Sin(Time.time * 60f));
            yield return null;
        }
        shakeOffset = Vector3.zero;
    }
}

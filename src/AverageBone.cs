/*
 * Each frame after animation, sets this bone's local rotation to a blend between a fixed rotation
 * and a target bone's local rotation.
 */
using UnityEngine;

public class AverageBone : MonoBehaviour 
{
    public GameObject targetBone;
    public Vector3 forward;
    public Vector3 top;

    public float ratio = 0.5f;
    protected Quaternion _baseRotation;

    public void LateUpdate()
    {
        _baseRotation = Quaternion.LookRotation(forward, top);

        // A ratio of 0 keeps the fixed forward/top rotation, 1 copies the target, and the default
        // 0.5 lands halfway.
        transform.localRotation = Quaternion.Lerp(_baseRotation, targetBone.transform.localRotation, ratio);
    }
}

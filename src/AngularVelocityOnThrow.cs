/*
 * When launched, spins the attached Rigidbody by adding the configured torque in its local space.
 */
using UnityEngine;

public class AngularVelocityOnThrow : MonoBehaviour
{
    public Vector3 angularVelocity;

    public void OnLaunch()
    {
        GetComponent<Rigidbody>().AddRelativeTorque(angularVelocity);
    }
}

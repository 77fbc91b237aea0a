/*
 * Spins the object every frame by rotation in degrees per second, on either the game clock or the
 * RealTime clock.
 */
using UnityEngine;

public class Rotator : MonoBehaviour
{
    public bool useRealtime = false;
    public Vector3 rotation = Vector3.zero;
	
	public void Update ()
    {
        if(this.useRealtime == true)
        {
            this.transform.Rotate(this.rotation * RealTime.deltaTime);
        }
        else
        {
            this.transform.Rotate(this.rotation * Time.deltaTime);
        }
	}
}

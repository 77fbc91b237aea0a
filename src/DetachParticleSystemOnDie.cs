/*
 * On Die, unparents the target so it outlives this object, adds a HitImpact if missing, and stops
 * emission and looping so the particles wind down.
 */
using UnityEngine;

public class DetachParticleSystemOnDie : MonoBehaviour
{
    public GameObject target;
    protected bool _triggered;

    public void Die()
    {
        // _triggered makes any later Die messages do nothing.
        if (_triggered == false)
        {
            _triggered = true;

            if (target != null)
            {
                target.transform.parent = null;

                if (target.GetComponent<HitImpact>() == null)
                {
                    target.AddComponent<HitImpact>();
                }

                target.GetComponent<ParticleSystem>().enableEmission = false;
                target.GetComponent<ParticleSystem>().loop = false;

                enabled = false;
            }
        }
    }
}

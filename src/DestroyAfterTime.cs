/*
 * Destroys its object once life seconds of scaled time have passed; a life of zero or less never
 * triggers it.
 */
using UnityEngine;

public class DestroyAfterTime : MonoBehaviour
{
    public float life = 1.0f;

    void Update()
    {
        if(life > 0.0f)
        {
            life -= Time.deltaTime;
            if(life <= 0.0f)
            {
                Destroy(gameObject);
            }
        }
    }
}

/*
 * After lifeTime seconds the trap stops working and fades away. FadeOut disables its FloorTrigger
 * and collider, then tweens the projector size, light range and audio volume to zero over
 * fadeTime. When the light tween completes, the object is destroyed.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class DisappearingRadTrap : MonoBehaviour
{
    public Projector projector;
    public Light light;
    public AudioSource source;

    public float lifeTime = 30.0f;
    public float fadeTime = 1.0f;

    public void Start()
    {
        Invoke("FadeOut", lifeTime);
    }

    public void FadeOut()
    {
        GetComponent<FloorTrigger>().enabled = false;
        GetComponent<Collider>().enabled = false;
        HOTween.To(projector, fadeTime, new TweenParms().Prop("orthographicSize", 0.0f));
        // Only the light tween's completion destroys the object; the other two tweens run over the
        // same fadeTime.
        HOTween.To(light, fadeTime, new TweenParms().Prop("range", 0.0f).OnComplete(DestroyThis));
        HOTween.To(source, fadeTime, new TweenParms().Prop("volume", 0.0f));
    }

    public void DestroyThis()
    {
        Destroy(gameObject);
    }
}

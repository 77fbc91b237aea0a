/*
 * Plays a legacy Animation clip by hand: the clip starts at speed zero, and LateUpdate samples it
 * at a position advanced by unscaled time. The position holds still while the pause menu is open,
 * unless the object sits under the Globals root. A non-looping clip stops at its end and fires
 * onAnimationEnd once, and the callback is then cleared.
 */
using UnityEngine;

public class HUDAnimation : MonoBehaviour
{
    public delegate void Callback();

    protected bool _isPlaying;
    protected bool _dirty;
    protected string _animation;
    protected float _position;
    public Callback onAnimationEnd;

    public void Stop()
    {
        _isPlaying = false;
        _UpdatePlay();
        enabled = false;
    }

    public void Rewind()
    {
        GetComponent<Animation>().Rewind();
        _position = 0;
        Stop();
        GetComponent<Animation>().Sample();
        _UpdatePlay();
    }

    public void Play(string animation_name)
    {
        // Calling Play while already playing keeps the position, so a new clip continues from the
        // same time.
        if (!_isPlaying)
            _position = 0;

        _animation = animation_name;
        _isPlaying = true;
        _UpdatePlay();

        GetComponent<Animation>()[_animation].time = _position;
        GetComponent<Animation>().Sample();

        enabled = true;
    }

    public void OnEnable()
    {
        _UpdatePlay();
    }

    public void LateUpdate()
    {
        if (_dirty)
        {
            _dirty = false;
            _UpdatePlay();
        }

        if (_isPlaying)
        {
            Animation anim = GetComponent<Animation>();

            if (transform.root == Globals.GetInstance().transform || !Globals.GetInstance().pauseMenu.IsActive())
                _position += RealTime.deltaTime;

            anim[_animation].time = _position;
            anim.Sample();

            if (anim[_animation] != null && _position >= anim[_animation].length)
            {
                if (anim[_animation].wrapMode == WrapMode.Loop)
                {
                    _position = 0;
                }
                else
                {
                    _isPlaying = false;
                    Callback cb = onAnimationEnd;
                    onAnimationEnd = null;
                    if (cb != null) cb();
                }
            }
        }
    }

    protected void _UpdatePlay()
    {
        // While the object is inactive, the change is deferred through _dirty and applied on
        // OnEnable or the next LateUpdate.
        if (!gameObject.activeSelf)
        {
            _dirty = true;
            return;
        }

        if (_isPlaying)
        {
            GetComponent<Animation>().Play(_animation);
            GetComponent<Animation>()[_animation].speed = 0;
        }
        else
        {
            GetComponent<Animation>().Stop();
        }
    }
}

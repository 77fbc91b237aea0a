/*
 * Runs one cutscene at a time. LoadCutscene picks a Cutscene, either reusing the given object when
 * it is already in the scene or cloning it, and hands it to _SetCutscene, which disposes of the
 * previous one and initializes the new one. Play hides the "cutscene" HUD group and starts
 * playback. Update then advances a play timer, shows the skip hint, counts how long Accept is
 * held, and polls Think until the cutscene reports completion. Stop resets skip state, clears the
 * cutscene and restores the HUD and the camera's parent. LoadCutscene must come before Play, since
 * Play calls straight into the current cutscene.
 */
using UnityEngine;

public class CutsceneManager : MonoBehaviour
{
    protected bool _isPlaying;
    protected Cutscene _currentCutscene;
    protected bool _cutsceneInstanced;

    public bool skip = false;
    protected float _cutscenePlayTime = 0.0f;
    public float skipKeyHeld = 0.0f;
    public bool IsActive()
    {
        return _isPlaying;
    }

    public Cutscene LoadCutscene(Cutscene cutscene_prefab)
    {
        // First look for an espisting instance
        foreach (Cutscene scene in GameObject.FindObjectsOfType<Cutscene>())
        {
            // FindObjectsOfType only returns objects in loaded scenes, so this matches only when
            // the passed Cutscene is itself a scene object; that object is then used as is.
            if (scene == cutscene_prefab)
            {
                // We've found one
                _SetCutscene(cutscene_prefab);
                // The flag is set after _SetCutscene because _SetCutscene reads the old value to
                // decide whether to destroy the previous cutscene. A scene object is marked false
                // so it is never destroyed here later.
                _cutsceneInstanced = false;
                return cutscene_prefab;
            }
        }

        // We've failed to find one so instantiate a copy
        GameObject new_instance = GameObject.Instantiate(cutscene_prefab.gameObject) as GameObject;
        Cutscene scene_instance = new_instance.GetComponent<Cutscene>();

        // The clone takes the source's parent and local position and rotation, so it sits exactly
        // where the source sits.
        new_instance.transform.parent = cutscene_prefab.transform.parent;
        new_instance.transform.localPosition = cutscene_prefab.transform.localPosition;
        new_instance.transform.localRotation = cutscene_prefab.transform.localRotation;

        
        _SetCutscene(scene_instance);
        _cutsceneInstanced = true;

        return scene_instance;
    }

    public void Play()
    {
        _cutscenePlayTime = 0.0f;

        Globals.GetInstance().GetDungeon().hud.Hide("cutscene");

        _isPlaying = true;
        _currentCutscene.Play();
    }

    /// <summary>
    /// The previous cutscene is destroyed only if LoadCutscene cloned it. Passing null just clears
    /// the current one, which is how Stop ends playback.
    /// </summary>
    protected void _SetCutscene(Cutscene new_cutscene)
    {
        if (_currentCutscene != null)
        {
            if (_cutsceneInstanced)
            {
                GameObject.Destroy(_currentCutscene.gameObject);
            }

            _currentCutscene = null;
        }

        _currentCutscene = new_cutscene;
        if (_currentCutscene != null)
        {
            _currentCutscene.Initialize();
        }
    }

	public void Update ()
    {
        if (_isPlaying)
        {
            // The timer uses RealTime and only advances while the world is not paused, so a paused
            // cutscene neither ages nor becomes skippable.
            if (!Globals.GetInstance().GetWorldPaused(false, false))
            {
                _cutscenePlayTime += RealTime.deltaTime;
            }

            // Holding any key after more than 0.5 s of play shows the skip hint, but only for
            // skippable cutscenes.
            if(GameInput.GetInstance().IsAnyKeyHeld() && _cutscenePlayTime > 0.5f)
            {
                if (_currentCutscene.skippable)
                {
                    Globals.GetInstance().skipCutsceneText.alpha = 1.0f;
                }
            }

            // The hold must be continuous: any frame without Accept, or with an input receiver
            // focused, resets the count. Reaching 1 second, for example about 60 frames at 60 fps,
            // skips the cutscene.
            if (GameInput.GetInstance().GetButton("Accept") && GameInput.GetInstance().GetFocusedInputReceiver() == null && _currentCutscene.skippable)
            {
                skipKeyHeld += RealTime.deltaTime;
            }
            else
            {
                skipKeyHeld = 0.0f;
            }

            if (skipKeyHeld >= 1.0f)
            {
                Globals.GetInstance().skipCutsceneText.alpha = 0.0f;
                skipKeyHeld = 0.0f;
                _currentCutscene.Skip();
                GameInput.GetInstance().IgnoreFrameInputs();
            }
            
            // The cutscene is cached because Stop clears _currentCutscene. OnComplete still runs
            // on a cloned cutscene, since Unity defers the Destroy issued in Stop to the end of
            // the frame.
            if (_currentCutscene != null && _currentCutscene.Think())
            {
                Cutscene cache_cutscene = _currentCutscene;
                Stop();

                if (cache_cutscene != null)
                {
                    cache_cutscene.OnComplete();
                    cache_cutscene.onComplete = null;
                }
            }
        }
	}

    public void Stop()
    {
        _cutscenePlayTime = 0.0f;

        skip = false;
        Globals.GetInstance().skipCutsceneText.alpha = 0.0f;
        
        _isPlaying = false;

        _SetCutscene(null);

        Globals.GetInstance().GetDungeon().hud.Show("cutscene");

        // With a player, the camera is detached and then parented to the player, with
        // CheckParentChange after each change. Without a player, it is left unparented.
        if (Globals.GetInstance().GetPlayer())
        {
            Globals.GetInstance().GetMainCamera().transform.parent = null;
            Globals.GetInstance().GetMainCamera().CheckParentChange();
            Globals.GetInstance().GetMainCamera().transform.parent = Globals.GetInstance().GetPlayer().transform;
            Globals.GetInstance().GetMainCamera().CheckParentChange();
        }
        else
        {
            Globals.GetInstance().GetMainCamera().transform.parent = null;
        }
    }

}

/*
 * Plays every child Animation one after another as a title sequence, then loads the Main Menu
 * scene. Start rewinds, samples and hides all of them; PopQueue stops the current one and starts
 * the next. Update calls PopQueue when a clip's length has elapsed, or with skip set when Pause or
 * Escape is pressed after the first second. The played-through key is set only when the final pop
 * is not a skip.
 */
using UnityEngine;
using System.Collections.Generic;

public class TitleScreen : MonoBehaviour
{
	protected List<Animation> _animations;
	protected Animation _animation;
	public float animationTime;

	public void Start()
	{
		// Ensure globals is initialized.
		Globals.GetInstance();
		
		_animations = new List<Animation>(GetComponentsInChildren<Animation>(true));
		foreach(Animation a in _animations)
		{
			a.Rewind();
			// Sampling the rewound state poses each object at its first frame before it is hidden.
			a.Sample();
			a.gameObject.SetActive(false);
		}
		
		PopQueue();
	}

	public void PopQueue(bool skip = false)
	{
		// Because of the count check, the last animation is not stopped or hidden here before the
		// scene loads.
		if(_animations.Count > 0 && _animation != null)
		{
			_animation.Stop();
			_animation.gameObject.SetActive(false);
			foreach(AudioSource audioSource in _animation.gameObject.GetComponentsInChildren<AudioSource>())
			{
				audioSource.Stop();
			}
		}
		_animation = null;
		if(_animations.Count > 0)
		{
			_animation = _animations[0];
			_animations.RemoveAt(0);
			_animation.gameObject.SetActive(true);
			_animation.Rewind();
			_animation.Sample();
			_animation.Play();
			animationTime = 0;
		}
		else
		{
			Globals.GetInstance().soundFade = 0;
			if(skip == false)
			{
				Globals.GetInstance().AddKey("title_sequence_played_through");
			}
			Application.LoadLevel("Main Menu");
		}
	}

	public void Update()
	{
		ModManager.GetInstance().PromptModErrors();
		animationTime += Time.deltaTime;
		if(_animation != null && animationTime >= _animation.clip.length)
		{			
			PopQueue();
		}
		else if(animationTime > 1.0f)
		{
			// animationTime is reset for each animation, so this one-second grace applies to every
			// clip in turn.
			if(GameInput.GetInstance().GetButtonDown("Pause") || Input.GetKeyDown(KeyCode.Escape))
			{
				PopQueue(true);
			}
		}
	}
}

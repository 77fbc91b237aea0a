/*
 * Runs player-to-NPC conversations and drives the main camera while they last. Activate parents
 * the camera to the handler and saves its original FOV and rotation. OnSetActor tweens zoomLevel
 * from 0 to 1 over 2 s. Each LateUpdate sets the camera at the initiator's eyes and blends
 * rotation and FOV from the saved start values toward framing the actor, using zoomLevel.
 * EndConversation swaps the start values for the originals and tweens back to 0 over 1 s, then
 * Deactivate restores the camera's parent. While a topic is loaded, any rigidbody the player is
 * holding is hidden.
 */
using UnityEngine;
using Holoville.HOTween;

// A topic handler for player<->NPC conversations.
public class ConversationTopicHandler : MenuBasedTopicHandler, ICameraController
{
	/// <summary>
	/// Camera parent at activation, put back in Deactivate.
	/// </summary>
	protected Transform _previousCameraParent;
	protected LayerMask _layerMask;
	protected Quaternion _originalRotation;
	protected Quaternion _startRotation;
	protected float _originalFOV;
	/// <summary>
	/// _original* values come from activation and are the final return target; _start* values are
	/// where the current blend begins.
	/// </summary>
	protected float _startFOV;
	
	private Camera mainCamera;
	protected bool _playedCameraZoom;
	public float zoomLevel;

	// Overridden from MenuBasedTopicHandler
	public override void InitializeTopic(int start_node = 0)
	{
		base.InitializeTopic(start_node);
		// Hides a held object while the topic is loaded; UnloadTopic shows it again before the
		// base unload.
		if(_initiator is Player && (_initiator as Player).GetHeldRigidbody() != null)
		{
			(_initiator as Player).GetHeldRigidbody().gameObject.SetActive(false);
		}
	}

	// Overridden from MenuBasedTopicHandler
	public override void UnloadTopic()
	{
		if(_initiator is Player && (_initiator as Player).GetHeldRigidbody() != null)
		{
			(_initiator as Player).GetHeldRigidbody().gameObject.SetActive(true);
		}
		base.UnloadTopic ();
	}
	
	// Overridden from MenuBasedTopicHandler
	public override void Activate()
	{
		base.Activate();
		
		zoomLevel = 0f;
		
		_playedCameraZoom = false;
		
		mainCamera = Globals.GetInstance().GetMainCamera().GetComponent<Camera>();
		_previousCameraParent = Globals.GetInstance().GetMainCamera().transform.parent;
		mainCamera.transform.parent = transform;
		
		_originalFOV = mainCamera.fieldOfView;
		_originalRotation = mainCamera.transform.rotation;
	}
	
	// Overridden from MenuBasedTopicHandler
	// actor = the conversation target
	public override void OnSetActor(TopicActor actor)
	{
		if(actor != null)
		{
			// An active barker on the new conversation target is switched off before the actor is
			// set.
			NPCBarker barker = (actor as MonoBehaviour).GetComponent<NPCBarker>();

			if(barker != null && barker.IsActive())
			{
				barker.Deactivate();
			}
		}

		base.OnSetActor(actor);

		zoomLevel = 0f;
		// Captured on each actor change, so a switch of speaker blends from the current view
		// rather than snapping.
		_startFOV = mainCamera.fieldOfView;
		_startRotation = mainCamera.transform.rotation;

		// Killing first stops an earlier zoom tween from fighting the new one over zoomLevel.
		HOTween.Kill(this);
		HOTween.To(this, 2f,
			new TweenParms()
			.Prop("zoomLevel", 1f)
			.Ease(EaseType.EaseInOutQuad));
	}

	// Overridden from BaseConversationHandler
	// Displays conversation text.
	public override void ShowCaption(string text)
	{
		if(Globals.GetInstance().hideAllCaptions)
		{
			conversationText.text = string.Empty;
			return;
		}
		
		base.ShowCaption(text);
	}
	
	// Overridden from BaseConversationHandler
	// Resets the speaker name.
	public override void ResetSpeakerName()
	{
		if(Globals.GetInstance().hideAllCaptions)
		{
			speakerName.text = string.Empty;
			return;
		}
		
		base.ResetSpeakerName();
	}

	// Overridden from BaseConversationHandler
	// Called at the end of a conversation
	public override void EndConversation()
	{
		if(speakerName != null)
		{
			speakerName.text = string.Empty;
		}

		// With both start values reset to the originals, the 1-to-0 tween ends with the camera
		// exactly on its activation FOV and rotation.
		_startFOV = _originalFOV;
		_startRotation = _originalRotation;
		
		zoomLevel = 1f;
		HOTween.Kill(this);
		HOTween.To(this, 1f,
			new TweenParms()
			.Prop("zoomLevel", 0f)
			.Ease(EaseType.EaseInOutQuad)
			.OnComplete(Deactivate));
	}

	// Overridden from BaseConversationHandler
	// Deactivates the handler.
	public override void Deactivate()
	{
		base.Deactivate();

		HOTween.Kill(this);

		mainCamera.transform.parent = _previousCameraParent;
		Globals.GetInstance().GetMainCamera().CheckParentChange ();
		// Cleared so the next conversation fetches the camera again in Activate.
		mainCamera = null;
	}
	
	public void OnCameraAttached(MainCamera camera)
	{
		_layerMask = camera.camera.cullingMask;
		// Saves the full mask, then clears only the bit of the "Third Person Model" layer; for
		// example layer 9 clears bit value 512. OnCameraDeattached restores the saved mask.
		camera.camera.cullingMask &= ~(1 << LayerMask.NameToLayer("Third Person Model"));
	}
	
	public void OnCameraDeattached(MainCamera camera)
	{
		camera.camera.cullingMask = _layerMask;
	}

	public void LateUpdate()
	{
		if(Globals.GetInstance().hideAllCaptions)
		{
			speakerName.text = string.Empty;
		}
		
		if(_actor != null)
		{
			float fov = 0f;
			float lerp = 1f;

			Vector3 focalPoint = (_actor as MonoBehaviour).transform.position;

			if(_initiator != null)
			{
				// The camera sits at the initiator's eyes every frame, so only rotation and FOV
				// are blended.
				mainCamera.transform.position = _initiator.eyes.transform.position;
			}

			if(_actor is BaseCharacter)
			{
				// Characters are framed at their eyes; other actors are framed at their transform
				// position.
				focalPoint = (_actor as BaseCharacter).eyes.transform.position;
			}
			
			float distance = (mainCamera.transform.position - focalPoint).magnitude;
			// FOV = 2·atan(1/d) in degrees, which keeps about one unit above and below the focal
			// point in view. At d = 1 this gives 90°; at d = 2, atan(0.5) ≈ 26.6°, so about 53°.
			fov = Mathf.Rad2Deg * Mathf.Atan(1/distance)*2;

			// Lerp rotation
			mainCamera.transform.rotation = Quaternion.Lerp(_startRotation, Quaternion.LookRotation(focalPoint - mainCamera.transform.position), zoomLevel);

			// Change FOV
			mainCamera.fieldOfView = Mathf.Lerp(_startFOV, fov, zoomLevel);
		}
	}
	
	public override bool Think()
	{
		return base.Think ();
	}

}

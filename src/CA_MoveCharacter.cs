/*
 * Walks a character through a list of waypoint objects, or to the single target when the list is
 * empty. Each point is handed to the character's pathing, and the action advances when the
 * character arrives. Activate completes any other move action on the same character, so only one
 * drives it. Update steers the facing and runs pathing each frame, and NextNode completes after
 * the last point. Skip teleports to the final point.
 */
using UnityEngine;
using System.Collections.Generic;

public class CA_MoveCharacter : BaseCharacterCutsceneAction
{
	public GameObject target;
	protected int _currentPosition;
	public List<GameObject> targets;
	public float moveSpeed = 6f;
	protected Vector3 _startPosition;
	protected Quaternion _startRotation;
	public bool lookTowardsMovement = true;

	public override void Activate()
	{
		base.Activate();
		// The list is copied so the loop is not disturbed if completing an action changes the
		// character's own list.
		List<BaseCharacterCutsceneAction> cutsceneActions = new List<BaseCharacterCutsceneAction>(character.characterCutsceneActions);
		foreach (BaseCharacterCutsceneAction action in cutsceneActions)
		{
			if (action is CA_MoveCharacter && action != this)
			{
				action.Complete();
			}
		}
		_currentPosition = 0;
		GameObject t = GetTarget();
		_startPosition = character.transform.position;
		_startRotation = character.GetLookDirection();
		character.MoveTowards(t.transform.position, true, moveSpeed);
	}

	public GameObject GetTarget()
	{
		// When waypoints exist, _currentPosition indexes them. Otherwise the single target is
		// returned whatever the index.
		if (targets.Count > 0)
		{
			return targets[_currentPosition];
		}
		return target;
	}

	public override void Update()
	{
		// The direction mode is forced to Movement only for this UpdateDirection call, so the
		// character faces its walk direction, and then it is restored.
		if (lookTowardsMovement)
		{
			BaseCharacter.AIDirectionMode prevMode = character.directionMode;
			character.directionMode = BaseCharacter.AIDirectionMode.Movement;
			character.UpdateDirection();
			character.directionMode = prevMode;
		}
		else
		{
			// rotate with position offset
			Vector3 moveVector = character.transform.position - GetTarget().transform.position;
			// Otherwise the facing blends by the remaining horizontal distance ratio. Starting 4
			// units away and now 1 unit away gives t 0.25, which is 75% of the way from the start
			// rotation to the target's rotation.
			Vector3 modVector = _startPosition - GetTarget().transform.position;
			moveVector.y = 0;
			modVector.y = 0;
			character.SetLookDirection(Quaternion.Lerp(GetTarget().transform.rotation, _startRotation, moveVector.magnitude / modVector.magnitude), false);
		}
		character.HandlePathing();
		if (character.IsAtDestination(GetTarget().transform.position))
		{
			NextNode();
		}
	}

	public void NextNode()
	{
		_currentPosition++;
		// With an empty targets list, arriving at the single target moves the index from 0 to 1,
		// which is past Count 0, so the action completes.
		if (_currentPosition >= targets.Count)
		{
			Complete();
		}
		else
		{
			GameObject t = GetTarget();
			_startPosition = character.transform.position;
			_startRotation = character.GetLookDirection();
			character.MoveTowards(t.transform.position, true, moveSpeed);
		}
	}

	public bool IsLastNode()
	{
		if (targets == null)
		{
			return true;
		}
		// With an empty list, Count - 1 is -1, so index 0 counts as the last node.
		if (_currentPosition >= targets.Count - 1)
		{
			return true;
		}
		return false;
	}

	public override void Deactivate()
	{
		character.StopMovingTowardsPosition();
		base.Deactivate();
	}

	public override void Skip()
	{
		character.StopMovingTowardsPosition();
		character.SetDesiredMovement(Vector3.zero, false, false);
		// Setting the index to the last waypoint makes GetTarget return the final point. With an
		// empty list it returns the single target, because GetTarget checks Count first.
		_currentPosition = targets.Count - 1;
		GameObject t = GetTarget();
		if (!lookTowardsMovement)
		{
			character.SetLookDirection(t.transform.rotation, false);
		}
		else
		{
			Vector3 moveVector = t.transform.position - character.transform.position;
			moveVector.y = 0;
			if (moveVector.magnitude > 0)
			{
				character.SetLookDirection(Quaternion.LookRotation(moveVector, Vector3.up), false);
			}
		}
		// The position is set last, so the facing above is worked out from where the character
		// stood before the teleport.
		character.transform.position = t.transform.position;
	}
}

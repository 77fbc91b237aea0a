/*
 * Lets one character occupy a scripted spot and moves them through tweened sequences of nodes. Use
 * reserves the point, zeroes the user's gravity, ignores collisions with the point's solid
 * colliders, attaches addedParts and plays startSequence. StopUsing detaches the parts and plays
 * stopSequence, whose completion callback _StopUsing restores collisions and frees the point. Each
 * sequence is copied and consumed one node at a time: AdvanceNode starts an AnimateNode coroutine
 * for the front node, which removes that node when done and calls AdvanceNode again until the list
 * is empty and the callback fires. Player interaction toggles between Use and StopUsing and is
 * refused while a sequence is running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;

public class CharacterInteractPoint
	: MonoBehaviour, Interactable
{
	[System.Serializable]
	public class InteractionSequenceNode
	{
		public AnimationClip			clip;
		/// <summary>
		/// When this object has children, AnimateNode picks one of them as the actual destination.
		/// </summary>
		public GameObject				targetTransform;
		public float					durationOverride	= 0.0f;	// Determines the length of time to interpolate to this node.
		public EaseType					easeType			= EaseType.EaseInCubic;
	}

	public string						interactableName	= "Interactable";
	public delegate void				Callback();

	/// <summary>
	/// Current occupant; null means the point is free. Set by Reserve and cleared by _StopUsing.
	/// </summary>
	protected BaseCharacter				_user				= null;
	public bool							allowFacingTarget	= true;
	/// <summary>
	/// Child index of the chosen destination. Use resets it to -1 so the first node picks a child,
	/// and later nodes with children reuse the same index.
	/// </summary>
	protected int						_index				= -1;

	/// <summary>
	/// Tweens of the current node. They are killed when the node is cleaned or the sequence ends.
	/// </summary>
	protected List<Tweener>				_tweeners;
	protected InteractionSequenceNode	_currentNode		= null;
	public List<GameObject>				addedParts;

	protected bool						_isBeingUsed		= false;
	/// <summary>
	/// User position when Use began. Distances to candidate children are measured from here.
	/// </summary>
	protected Vector3					_startPosition		= new Vector3();
	/// <summary>
	/// Remaining nodes of the running sequence; the front node is the one animating.
	/// </summary>
	protected List<InteractionSequenceNode> _currentSequence	= null;
	public List<InteractionSequenceNode> startSequence;
	public List<InteractionSequenceNode> stopSequence;
	/// <summary>
	/// Run once when the current sequence runs out, then cleared.
	/// </summary>
	protected Callback					_callback			= null;

	public void Awake()
	{
		_tweeners			= new List<Tweener>();
	}

	/// <summary>
	/// Links both sides: the point records the character, and the character records the point.
	/// </summary>
	public void Reserve(BaseCharacter character)
	{
		_user = character;
		_user.SetInteractPoint(this);
	}

	public bool IsAvailable()
	{
		return _user == null;
	}

	public BaseCharacter GetUser()
	{
		return _user;
	}

	/// <summary>
	/// If another character has reserved the point but is not using it, that character is released.
	/// If the point is in use, the call does nothing, and a Player must also be grounded.
	/// </summary>
	public void Use(BaseCharacter character)
	{
		if (!IsBeingUsed () && _user != character && _user != null)
		{
			_user.SetInteractPoint(null);
		}
		else if (IsBeingUsed())
		{
			return;
		}

		if (character is Player)
		{
			if (!character.IsGrounded())
			{
				return;
			}
		}


		Reserve (character);

		_index = -1;
		_startPosition = _user.transform.position;

		// Gravity is zeroed so the tweens control the user's position. The solid colliders are
		// ignored for the user and moved to layer 4 until _StopUsing puts them back on Default.
		_user.SetGravity (0.0f);
		foreach (Collider collider in GetComponentsInChildren<Collider>())
		{
			if (!collider.isTrigger)
			{
				Physics.IgnoreCollision(_user.GetComponent<Collider>(), collider, true);
				collider.gameObject.layer = 4;
			}
		}

		foreach (GameObject part in addedParts)
		{
			_user.characterModel.AddModel(part);
		}

		_isBeingUsed = true;
		StartAnimation (startSequence, null);
	}

	public void StartAnimation(List<InteractionSequenceNode> sequence, Callback callback)
	{
		// The list is copied because nodes are removed as they finish, which keeps startSequence
		// and stopSequence intact.
		_currentSequence = new List<InteractionSequenceNode> (sequence);
		_callback = callback;
		AdvanceNode ();
	}

	public bool IsBeingUsed()
	{
		return _isBeingUsed;
	}

	public bool IsAnimating()
	{
		if (_currentSequence == null)
		{
			return false;
		}

		if (_currentSequence.Count == 0)
		{
			return false;
		}

		return true;
	}

	public void AdvanceNode()
	{
		// If there are no more nodes, then we're done here! Grab a brew!
		if (_currentSequence == null || _currentSequence.Count <= 0)
		{
			// Ends the sequence: leftover tweens are killed and the list cleared, so IsAnimating
			// and IsInteractable report idle before the callback runs and is cleared.
			foreach (Tweener tweener in _tweeners)
			{
				tweener.Kill ();
			}
			_tweeners.Clear ();
			_currentSequence = null;

			if (_callback != null)
			{
				_callback();
			}
			_callback = null;

			return;
		}

		// For NPC's, we don't want to animate to every single node in the sequence.
		// We can't animate the interpolation if they're inside/between nodes.
		// We instead only go to the last node in the sequence.
		if (_user is NPC && !(_user as NPC).IsInterpolationComplete ())
		{
			while (_currentSequence.Count > 1)
			{
				_currentSequence.RemoveAt (0);
			}
		}

		InteractionSequenceNode node = _currentSequence [0];

		// Stops any earlier node coroutine so that only one coroutine drives the user.
		StopAllCoroutines ();
		StartCoroutine (AnimateNode (node));
	}

	/// <summary>
	/// Duration is zero for an NPC whose interpolation is not complete. Otherwise it is
	/// durationOverride when positive, or else the clip length.
	/// </summary>
	public IEnumerator AnimateNode(InteractionSequenceNode current_node)
	{
		_currentNode = current_node;
		float duration = 0.0f;

		if (_user is NPC && !(_user as NPC).IsInterpolationComplete ())
		{
			duration = 0.0f;
		}
		else if (current_node.durationOverride > 0.0f)
		{
			duration = current_node.durationOverride;
		}
		else
		{
			duration = current_node.clip.length;
		}

		GameObject target_position = current_node.targetTransform;
		if (target_position.transform.childCount > 0)
		{
			// Picks the child nearest _startPosition, within 1000 units, where a sphere of the
			// controller's radius overlaps no solid collider outside this point. If no child
			// qualifies, the target itself stays the destination.
			if (_index < 0 || _index >= target_position.transform.childCount)
			{
				float closest = 1000.0f;
				GameObject target = target_position;

				foreach (Transform child in target_position.transform)
				{
					float distance = (child.position - _startPosition).magnitude;

					if (distance < closest)
					{
						bool blocked = false;
						Collider[] colliders = Physics.OverlapSphere(child.position, _user.GetController().radius, (int)Globals.GetInstance().orbitLayerMask);
						foreach (Collider collider in colliders)
						{
							if (collider.transform.IsChildOf(transform))
							{
								continue;
							}

							if (collider.isTrigger)
							{
								continue;
							}

							blocked = true;
							break;
						}

						if (!blocked)
						{
							target = child.gameObject;
							closest = distance;
						}
					}
				}

				_index = target.transform.GetSiblingIndex();
				target_position = target;
			}
			else
			{
				target_position = target_position.transform.GetChild(_index).gameObject;
			}
		}

		Vector3 offset = _user.GetController().skinWidth * Vector3.up;

		// With a positive duration, position and lookDirection are tweened over it; with zero, the
		// user is placed there at once.
		if (duration > 0.0f)
		{
			_tweeners.Add(HOTween.To (_user.transform, duration, new TweenParms().Prop("position", target_position.transform.position + offset).Ease(_currentNode.easeType)));

			_tweeners.Add(HOTween.To (_user, duration, new TweenParms().Prop("lookDirection", target_position.transform.rotation).Ease(_currentNode.easeType)));
		}
		else
		{
			_user.transform.position = target_position.transform.position + offset;

			_user.lookDirection = target_position.transform.rotation;
		}

		_user.PlayScriptedAnimation (current_node.clip, duration);

		if (duration > 0.0f)
		{
			yield return new WaitForSeconds (duration);
		}

		// The node's tweens are killed and the node removed before the next one starts.
		// Zero-duration nodes never yield, so several can run in a row within the same frame.
		CleanNode ();
		_currentSequence.RemoveAt (0);
		AdvanceNode ();
	}

	public void CleanNode()
	{
		if (_currentNode != null)
		{
			foreach (Tweener tweener in _tweeners)
			{
				tweener.Kill ();
			}
			_tweeners.Clear ();

			_currentNode = null;
		}
	}
	
	/// <summary>
	/// Does nothing when no one holds the point. A conscious user with animate set plays
	/// stopSequence and is released by _StopUsing when it ends; otherwise the running coroutine is
	/// stopped and the release happens immediately.
	/// </summary>
	public void StopUsing(bool animate = true)
	{
		if (_user == null)
		{
			return;
		}

		if (_currentNode != null)
		{
			CleanNode();
		}

		foreach (GameObject part in addedParts)
		{
			_user.characterModel.RemoveModel(part);
		}

		if (_user.IsConscious () && animate)
		{
			StartAnimation(stopSequence, _StopUsing);
		}
		else
		{
			StopAllCoroutines ();
			_currentSequence = null;
			_StopUsing ();
		}
	}

	/// <summary>
	/// Final release: the scripted animation is cleared over 0.25 seconds, solid colliders regain
	/// collision and the Default layer, and both sides are unlinked.
	/// </summary>
	protected void _StopUsing()
	{
		_user.PlayScriptedAnimation (null, 0.25f);

		foreach (Collider collider in GetComponentsInChildren<Collider>())
		{
			if (!collider.isTrigger)
			{
				Physics.IgnoreCollision(_user.GetComponent<Collider>(), collider, false);
				collider.gameObject.layer = LayerMask.NameToLayer("Default");
			}
		}

		_user.SetInteractPoint(null);
		_user = null;

		_isBeingUsed = false;
	}

	public string GetInteractText(Player player)
	{
		return "Use\n" + interactableName;
	}

	/// <summary>
	/// Interaction is refused while any sequence is still running.
	/// </summary>
	public bool IsInteractable(Player player)
	{
		if (_currentSequence != null && _currentSequence.Count > 0)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// When an Enemy is using the point, the player's interaction evicts it, unless it is an NPC
	/// whose current node targets this point.
	/// </summary>
	public void OnInteract(Player player)
	{
		if (IsBeingUsed () && _user is Enemy)
		{
			if (_user is NPC)
			{
				NPC npc = (_user as NPC);
				if (npc.GetCurrentNode () != null && npc.GetCurrentNode ().interactPoint == this)
				{
					return;
				}
			}

			StopUsing ();
			return;
		}

		if (_currentSequence != null && _currentSequence.Count > 0)
		{
			return;
		}

		// If the player was sitting already, then stop.
		if (player == _user)
		{
			StopUsing();
		}
		else
		{
			// Use first releases a reservation held by another character that is not using the
			// point.
			Use (player);
		}
	}


	public void OnTarget(Player player)
	{

	}
}

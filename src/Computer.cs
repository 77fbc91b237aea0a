/*
 * A terminal that, when used, runs a Topic through the dungeon's computer topic handler with
 * itself as the actor. A topic set in the inspector is initialized at Start; otherwise one is
 * picked at level initialization from the level type's computer topics. UpdatePoweredState then
 * sets the material and the powered container to match whether a topic exists, and a computer
 * without a topic reports itself broken.
 */
using UnityEngine;
using System.Collections.Generic;

public class Computer : MonoBehaviour, Interactable, TopicActor, TopicStarter{
	public Topic topic;

	public string computerName = "Computer";
	public GameObject poweredContainer;
	public MeshRenderer meshRenderer;
	protected Material _defaultMaterial;
	public Material poweredMaterial;

	protected Dungeon _dungeon;

	public void Awake(){
		if( meshRenderer != null ){
			// The shared material is kept as the unpowered look, restored whenever there is no
			// topic.
			_defaultMaterial = meshRenderer.sharedMaterial;
		}
	}
	public string GetInteractText( Player player ){
		if( topic == null ){
			return "Use\nBroken Computer";
		}
		return "Use\n" + computerName;
	}
	public bool IsInteractable( Player player ){
		return true;
	}
	public void OnInteract( Player player ){
		if( topic == null ){
			Globals.GetInstance().PlayGlobalSound( Globals.GetInstance().errorSound, "notification" );
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage( "This computer is broken." );
		}else{
			StartTopic( topic, player );
		}
	}
	public void OnTarget( Player player ){
	}
	/// <summary>
	/// Returns the clip's length as the time the sound takes, or 0 when there is no clip.
	/// </summary>
	public float PlayTopicSound( AudioClip clip, TopicHandler handler = null ){
		Globals.GetInstance().PlayGlobalSound( clip, "computer" );
		if( clip == null ){
			return 0;
		}
		return clip.length;
	}
	public void Start(){
		_dungeon = FindObjectOfType<Dungeon>();
		if( topic == null ){
			_dungeon.AddLevelInitializeCallback( GetTopic );
		}else{
			topic.Initialize();
		}

		UpdatePoweredState();
	}
	public void OnDestroy(){
		if( _dungeon != null ){
			// Removes the level-initialize callback so that a destroyed computer is not asked to
			// build a topic.
			_dungeon.onLevelInitialize -= GetTopic;
		}
	}
	public void GetTopic(){
		// A level type with an empty room pool gets no topic, which leaves the computer broken.
		if( _dungeon.GetLevelType().GetRoomPool().Count > 0 ){
			List<Topic> _topics =  _dungeon.GetLevelType().GetComputerTopics();
			if( _topics != null && _topics.Count > 0 ){
				Topic topic_prefab = Util.GetRandom<Topic>( _topics, Globals.GetInstance().GetDungeonRandom() );
				if( topic_prefab != null ){
					// The topic instance is parented to this computer and its transform
					// initialized, so it lives with the computer.
					GameObject new_instance = (GameObject)Instantiate( topic_prefab.gameObject );
					new_instance.transform.parent = transform;

					Util.InitializeTransform( new_instance );

					topic = new_instance.GetComponent<Topic>();
					topic.Initialize();
				}
			}
		}

		UpdatePoweredState();
	}
	public void UpdatePoweredState(){
		if( topic == null ){
			if( meshRenderer != null ){
				meshRenderer.material = _defaultMaterial;
			}
			if( poweredContainer != null ){
				poweredContainer.SetActive( false );
			}
		}else{
			if( meshRenderer != null ){
				meshRenderer.material = poweredMaterial;
			}
			if( poweredContainer != null ){
				poweredContainer.SetActive( true );
			}
		}
	}
	public string GetActorName(){
		return string.Empty;
	}
	public void OnBecomeActor( TopicHandler handler ){
	}
	public void OnBecomeNonActor( TopicHandler handler ){
	}
	public void StartTopic( Topic topic, BaseCharacter initiator ){
		Globals.GetInstance().GetDungeon().computerTopicHandler.SetTopic( topic, this, initiator, 0 );
	}
}

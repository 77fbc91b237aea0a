/*
 * In Awake, hooks OnKilled to the parent character's lose-consciousness or death callback, chosen
 * by killMode. OnKilled is empty here for subclasses to override.
 */
using UnityEngine;

public class OnKill : MonoBehaviour
{
	public enum KillMode
	{
		LoseConsciousness,
		DeathOnly
	}
	
	public KillMode killMode;
	
	protected BaseCharacter _character;
	
	void Awake ()
	{
		_character = GetComponentInParent<BaseCharacter>();
		if (killMode == KillMode.LoseConsciousness)
			_character.onLoseConsciousness += new BaseCharacter.Callback(OnKilled);
		else if(killMode == KillMode.DeathOnly)
			_character.onDeath += new BaseCharacter.Callback(OnKilled);
	}
	
	public virtual void OnKilled()
	{
		
	}
}

/*
 * Colours a light, and the tint of optional mesh and trail renderers, by the combat state of the
 * character that owns it. Enemies drive it through onThink, and any character's death switches all
 * of it off.
 */
using UnityEngine;

public class CombatStateLight : MonoBehaviour {
	protected BaseCharacter _character;
	protected Light _light;
	public Color combatLight;
	public Color warningLight;
	public Color normalLight;
	public Renderer meshRenderer;
	public TrailRenderer trailRenderer;

	protected float combatExpireTime;

	void Start () {
		_character = GetComponentInParent<BaseCharacter>();
		_light = GetComponent<Light>();

		if( _character != null ){
			if( _character is Enemy ){
				Enemy enemy = _character as Enemy;
				enemy.onThink += OnThink;
			}

			_character.onDeath += OnDeath;
		}
	}
	public void OnDeath(){
		_light.enabled = false;
		if( meshRenderer != null ){
			meshRenderer.enabled = false;
		}
		if( trailRenderer != null ){
			trailRenderer.enabled = false;
		}
	}
	/// <summary>
	/// After the sight target is lost, the combat colour holds until the 1-second timer, drained by
	/// Time.deltaTime on each think, runs out; then it turns to the warning colour while the enemy
	/// stays in combat.
	/// </summary>
	public void OnThink( BaseCharacter character ){
		if( combatExpireTime > 0 ){
			combatExpireTime -= Time.deltaTime;
		}

		if( (character as Enemy).IsInCombat() ){
			if( (character as Enemy).GetSightTarget() == null && combatExpireTime <= 0 ){
				_light.color = warningLight;
				UpdateOtherColors();
			}else{
				_light.color = combatLight;
				UpdateOtherColors();
				// Seeing a target refills the hold to 1 second.
				if( (character as Enemy).GetSightTarget() != null ){
					combatExpireTime = 1f;
				}
			}
		}else{
			_light.color = normalLight;
			UpdateOtherColors();
		}
	}
	public void UpdateOtherColors(){
		if( meshRenderer != null ){
			meshRenderer.material.SetColor( "_TintColor", _light.color );
		}
		if( trailRenderer != null ){
			trailRenderer.material.SetColor( "_TintColor", _light.color );
		}
	}
}

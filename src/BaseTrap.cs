/*
 * A one-shot trap that springs when it is shot or when a collider on a permitted layer touches it.
 * It plays its sound and animation and gives its condition to the character it hit.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class BaseTrap : MonoBehaviour {
  public LayerMask triggeringLayers;
  public AudioClip triggerSound;
  [FormerlySerializedAs("animation")]
  public Animation animationTarget;
  public string animationName;
  // Work directly with the player & enemies
  public Condition condition;
  /// <summary>
  /// Set on the first spring; every later hit or shot is ignored.
  /// </summary>
  protected bool _sprung = false;

  public Vector3 triggerForce = Vector3.zero;
	
  public BaseTrap() {
  }

  public void OnShot(WeaponHit hit) {
    // A shot passes no collider, so the self and layer checks are skipped.
    Spring(null);
  }

  public void Spring(Collider other) {
    if (_sprung) {
      return;
    }

    if (other != null) {
      if (other == GetComponent<Collider>()) {
        return;
      }

      // Layer mask test: an object on layer 8 passes only if bit 256 (1 << 8) is set in
      // triggeringLayers.
      if ((triggeringLayers & (1 << other.gameObject.layer)) == 0) {
        return;
      }
    }

    _sprung = true;

    BaseCharacter character = BaseCharacter.GetCharacterFromCollider(other);

    if (triggerSound != null) {
      GameSound.PlaySound(triggerSound, this.transform.position);
    }
    if (animationTarget != null) {
      animationTarget.Play(animationName);
    }
    if (character != null) {
      character.AddCondition(condition);
    }
  }

  public void OnCollisionEnter(Collision collision) {
    Spring(collision.collider);
  }

  public void OnTriggerEnter(Collider other) {
    Spring(other);
  }
  public void OnTriggerExit(Collider other) {
  }
}

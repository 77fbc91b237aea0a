/*
 * Makes its Enemy the dungeon's hunter the first time that enemy's sight target is the player,
 * then disables itself.
 */
using UnityEngine;

public class BecomeHunterOnSight : MonoBehaviour {
  protected Enemy _enemy = null;
  public BecomeHunterOnSight() {
  }

  public void Awake() {
    _enemy = GetComponent<Enemy>();
  }

  public void Update() {
    if (_enemy == null) {
      return;
    }

    if (_enemy.GetSightTarget() is Player) {
      Globals.GetInstance().GetDungeon().SetHunterInstance(_enemy);
      this.enabled = false;
    }
  }
}

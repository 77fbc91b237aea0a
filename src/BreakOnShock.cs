/*
 * On any shock, disables itself and credits the shock's source character as attacker when an
 * EntityAttackerTracker is present. It then sends Die and returns true.
 */
using UnityEngine;

public class BreakOnShock : ElectricalTarget {
    public override bool Shock(ShockData data) {
        enabled = false;
        if (GetComponent<EntityAttackerTracker>() != null) {
            GetComponent<EntityAttackerTracker>().SetAttacker(data.sourceCharacter);
        }
        gameObject.SendMessage("Die", SendMessageOptions.DontRequireReceiver);
        return true;
    }
}

/*
 * Rigidbody the player can pick up. Interacting asks the player to hold it, and OnHold and OnDrop
 * switch its physics off and back on. OnHold saves the gravity, kinematic and layer settings,
 * moves the object to the Projectile layer, stops collision detection and parents it to the owner.
 * OnDrop restores the saved settings and unparents it. Collisions with the owner stay ignored
 * until this body next hits something.
 */
using UnityEngine;

public class HoldableRigidbody : OwnableRigidbody, Interactable {
    protected bool _held;
    /// <summary>
    /// Rigidbody kinematic flag, gravity flag and layer, saved in OnHold and restored in OnDrop.
    /// </summary>
    protected bool _isKinematic;
    protected int _layer;
    protected GameRigidbody _gameRigidbody;
    protected bool _useGravity;

    public void Awake() {
        this._gameRigidbody = base.GetComponent<GameRigidbody>();
    }

    public virtual string GetInteractText(Player player) {
        return "Hold\n" + this._gameRigidbody.bodyName;
    }

    public virtual bool IsInteractable(Player player) {
        // A held body cannot be picked up again.
        return !this._held;
    }

    public void OnInteract(Player player) {
        player.HoldRigidbody(this);
    }

    public override void IgnoreCollisions(ArmedEntity character, bool ignore) {
        // Every pair of enabled colliders between this object and the character is set; disabled
        // colliders keep their current setting.
        foreach (Collider collider in base.gameObject.GetComponentsInChildren<Collider>()) {
            foreach (Collider collider2 in character.gameObject.GetComponentsInChildren<Collider>()) {
                if ((collider != collider2) && (collider.enabled && collider2.enabled)) {
                    Physics.IgnoreCollision(collider2, collider, ignore);
                }
            }
        }
    }

    public override void SetOwner(ArmedEntity owner) {
        if (this._owner != null) {
            // Collisions with the previous owner are turned back on before ownership moves.
            this.IgnoreCollisions(this._owner, false);
        }
        this._owner = owner;
        if (this._owner != null) {
            this.IgnoreCollisions(this._owner, true);
        }
    }

    public void OnHold() {
        // Guards against repeat calls overwriting the saved settings with held-state values.
        if (!this._held) {
            this._held = true;
            this._useGravity = base.GetComponent<Rigidbody>().useGravity;
            this._isKinematic = base.GetComponent<Rigidbody>().isKinematic;
            this._layer = base.gameObject.layer;
            Util.SetLayerRecursively(base.gameObject, LayerMask.NameToLayer("Projectile"));
            base.GetComponent<Rigidbody>().detectCollisions = false;
            base.GetComponent<Rigidbody>().isKinematic = true;
            base.GetComponent<Rigidbody>().useGravity = false;
            this.IgnoreCollisions(this._owner, true);
            if (this._owner != null) {
                base.transform.parent = this._owner.transform;
            }
        }
    }

    public override void OnCollisionEnter(Collision collision) {
        // The first collision turns collisions with the owner back on, ending the ignore that was
        // set on drop.
        if (this._owner != null) {
            this.IgnoreCollisions(this._owner, false);
        }
    }

    public void OnDrop() {
        if (this._held) {
            this._held = false;
            base.GetComponent<Rigidbody>().detectCollisions = true;
            base.GetComponent<Rigidbody>().useGravity = this._useGravity;
            base.GetComponent<Rigidbody>().isKinematic = this._isKinematic;
            Util.SetLayerRecursively(base.gameObject, this._layer);
            // Collisions with the owner stay ignored after the drop until this body next collides
            // with something.
            this.IgnoreCollisions(this._owner, true);
            base.transform.parent = null;
        }
    }

    public void OnTarget(Player player) {
    }
}

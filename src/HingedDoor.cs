/*
 * Door that swings between its starting rotation and that rotation turned by openOffset when the
 * player interacts. Interaction flips an open flag, Update eases openRatio toward 1 or 0, and the
 * openRatio setter writes the rotation. The start and end rotations are captured once, in Start or
 * earlier when save data is loaded. The open flag is saved and restored through
 * HingedDoorSaveData.
 */
using UnityEngine;

public class HingedDoor : Saveable, Interactable {
    public string doorName = "Door";
    /// <summary>
    /// Makes InitializeDoor capture the rotations only once, from the unrotated transform.
    /// </summary>
    protected bool _doorInitialized;
    public bool startOpen;
    protected Quaternion _startRotation;
    protected Quaternion _endRotation;
    /// <summary>
    /// Target state that the door animates toward.
    /// </summary>
    protected bool _open;
    public Vector3 openOffset = new Vector3(0f, 90f, 0f);
    /// <summary>
    /// 0 means closed and 1 fully open.
    /// </summary>
    protected float _openRatio;
    public AudioClip openSound;

    public void Awake() {
        // Only sets the target; InitializeDoor applies the matching rotation.
        if (this.startOpen) {
            this._open = true;
        }
    }

    public void InitializeDoor() {
        if (!this._doorInitialized) {
            this._startRotation = base.transform.localRotation;
            // The offset is applied in parent space on top of the start rotation, so the default
            // turns the door 90 degrees about the parent's y axis.
            this._endRotation = Quaternion.Euler(this.openOffset) * this._startRotation;
            this._doorInitialized = true;
            // Snaps straight to the end state with no animation.
            if (this._open) {
                this.openRatio = 1f;
            } else {
                this.openRatio = 0f;
            }
        }
    }

    public virtual string GetInteractText(Player player) {
        if (this._open) {
            return "Close\n" + this.doorName;
        }
        return "Open\n" + this.doorName;
    }

    public virtual bool IsInteractable(Player player) {
        return true;
    }

    public void OnInteract(Player player) {
        // Only flips the target. Update animates the swing, so a press mid-swing reverses from the
        // current angle.
        this._open = !this._open;
        // The sound plays only when both a clip and an AudioSource are present.
        if ((this.openSound != null) && (base.GetComponent<AudioSource>() != null)) {
            AudioSource component = base.GetComponent<AudioSource>();
            component.clip = this.openSound;
            component.Play();
        }
    }

    public void OnTarget(Player player) {
    }

    public float openRatio {
        get {
            return this._openRatio;
        }
        set {
            this._openRatio = value;
            // Interpolates between the two rotations; a ratio of 0.5 gives the halfway angle.
            base.transform.localRotation = Quaternion.Lerp(this._startRotation, this._endRotation, this._openRatio);
        }
    }

    public override SaveableData CreateSaveableData() {
        return new HingedDoorSaveData();
    }

    public override void Start() {
        base.Start();
        // Does nothing here if loading save data already initialized the door, thanks to the
        // guard.
        this.InitializeDoor();
    }

    public void Update() {
        if (this._open && (this.openRatio < 1f)) {
            // Moves 2 per second, so a full swing takes 0.5 s.
            this.openRatio = Mathf.MoveTowards(this.openRatio, 1f, 2f * Time.deltaTime);
        } else if (!this._open && (this.openRatio > 0f)) {
            this.openRatio = Mathf.MoveTowards(this.openRatio, 0f, 2f * Time.deltaTime);
        }
    }

    public class HingedDoorSaveData : SaveableData {
        /// <summary>
        /// Defaults to open.
        /// </summary>
        public bool open = true;

        public override void DeserializeData(Saveable saveable) {
            base.DeserializeData(saveable);
            // Applies only when the saveable is a HingedDoor; anything else is left alone.
            if (saveable is HingedDoor) {
                HingedDoor door = saveable as HingedDoor;
                door._open = this.open;
                // Initialized before openRatio is set, so the rotations being interpolated already
                // exist; the saved state is then applied with no animation.
                door.InitializeDoor();
                if (door._open) {
                    door.openRatio = 1f;
                } else {
                    door.openRatio = 0f;
                }
            }
        }

        public override void SerializeData(Saveable saveable) {
            base.SerializeData(saveable);
            HingedDoor door = saveable as HingedDoor;
            // Saves the target state, not the current ratio, so a door caught mid-swing loads
            // where it was heading.
            this.open = door._open;
        }
    }
}

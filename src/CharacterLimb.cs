/*
 * Lets a character body part be broken off or turned into a physics-driven ragdoll piece. Breaking
 * saves the limb's local position, then strips joints, rigidbodies and colliders from the limb and
 * all its descendants and shrinks them to zero scale, either at once while deserializing or across
 * two physics steps otherwise. A Rigidbody is added lazily on first need, plus a FixedJoint or a
 * configured CharacterJoint when the connected limb also has one. That joint is linked to the
 * connected body only while ragdolling. The owning CharacterModel is found by searching up the
 * hierarchy and cached.
 */
using UnityEngine;
using System.Collections;

public class CharacterLimb : MonoBehaviour
{
    public string limbName;
    public Vector3 gibDirection = Vector3.up;
    protected CharacterModel _model;
    protected Rigidbody _limbRigidbody;
    protected Vector3 _breakPosition = Vector3.zero;
    public bool fixedJoint;
    public CharacterLimb connectedLimb;
    public bool canRagdoll = true;
    public Vector3 axis;
    public Vector3 anchor;
    public Vector3 swingAxis;
    public float lowTwistLimit;
    public float highTwistLimit;
    public float swing1Limit;
    public float swing2Limit;
    protected bool _broken;
    protected int _currentLimbHealth;
    protected CharacterLimb _rootLimb;
    protected BaseCharacter _character;
    protected Joint _joint;
    protected int _cachedLayer = -1;

    public delegate void LimbCallback(CharacterLimb limb);

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        // Draws the local gib direction (red), joint axis (orange) and swing axis (green) in world
        // space, so the serialized vectors can be checked in the editor.
        Gizmos.DrawLine(transform.position, transform.position + transform.TransformDirection(gibDirection) * 0.05f);
        Gizmos.color = new Color(1, 0.5f, 0);
        Gizmos.DrawLine(transform.position, transform.position + transform.TransformDirection(axis) * 0.025f);
        Gizmos.color = Color.green;
        Gizmos.DrawLine(transform.position, transform.position + transform.TransformDirection(swingAxis) * 0.025f);
    }

    public CharacterModel model
    {
        get
        {
            // GetComponentInParent also checks this GameObject itself, and a null result is not
            // cached, so the search repeats on every access until a model exists.
            if (_model == null)
            {
                _model = GetComponentInParent<CharacterModel>();
            }
            return _model;
        }
    }

    public void Break()
    {
        // A second call is a no-op, so the saved position is never overwritten by the
        // already-collapsed one.
        if (!_broken)
        {
            _breakPosition = transform.localPosition;
            _broken = true;
            // While deserializing, the break runs synchronously so the restored state is complete
            // without waiting for physics steps.
            if (Globals.GetInstance().isDeserializing)
            {
                _Break(transform, false);
                transform.localPosition = _breakPosition;
            }
            else
            {
                StartCoroutine(_BreakOnFixedUpdate());
            }
            // Reads the field, not the property, so the model is only told to update if it was
            // already looked up.
            if (_model != null)
            {
                _model.UpdateModel();
            }
        }
    }

    protected IEnumerator _BreakOnFixedUpdate()
    {
        // _Break zeroes the local position. The second physics step passes before the saved
        // position is put back.
        yield return new WaitForFixedUpdate();
        _Break(transform, false);
        yield return new WaitForFixedUpdate();
        transform.localPosition = _breakPosition;
        yield break;
    }

    public Quaternion GetGibDirection()
    {
        return Quaternion.LookRotation(transform.TransformDirection(gibDirection));
    }

    /// <summary>
    /// Recursion and Break both pass false, so in this code every visited transform ends at zero
    /// scale: it is set to one, then overwritten with zero.
    /// </summary>
    public static void _Break(Transform target, bool is_child = false)
    {
        if (target == null)
        {
            return;
        }
        // Children are handled before the parent, so a child's joint is removed before the
        // parent's rigidbody that it may reference.
        foreach (Transform child in target)
        {
            _Break(child, false);
        }
        if (target.GetComponent<Joint>() != null)
        {
            Destroy(target.GetComponent<Joint>());
        }
        if (target.GetComponent<Rigidbody>() != null)
        {
            Destroy(target.GetComponent<Rigidbody>());
        }
        if (target.GetComponent<Collider>() != null)
        {
            Destroy(target.GetComponent<Collider>());
        }
        target.localScale = Vector3.one;
        target.transform.localPosition = Vector3.zero;
        if (!is_child)
        {
            target.transform.localScale = Vector3.one * 0f;
        }
    }

    public void Ragdoll()
    {
        // When canRagdoll is false no rigidbody exists, and the whole call does nothing.
        CreateRigidbodyIfNecessary();
        if (_limbRigidbody != null)
        {
            _limbRigidbody.useGravity = true;
            _limbRigidbody.isKinematic = false;
            _limbRigidbody.WakeUp();
            _limbRigidbody.interpolation = RigidbodyInterpolation.Interpolate;
            _limbRigidbody.sleepThreshold = 1f;
            _limbRigidbody.angularDrag = 0.25f;
            _limbRigidbody.drag = 0.25f;
            if (_joint != null)
            {
                // A joint only exists if connectedLimb was non-null and had a body when it was
                // created, so this dereference relies on that.
                _joint.connectedBody = connectedLimb.limbRigidbody;
            }
        }
    }

    public void UnRagdoll()
    {
        // The joint is detached first so the now-kinematic body is not held to its neighbour.
        if (_joint != null)
        {
            _joint.connectedBody = null;
        }
        CreateRigidbodyIfNecessary();
        if (_limbRigidbody != null)
        {
            _limbRigidbody.useGravity = false;
            _limbRigidbody.isKinematic = true;
            _limbRigidbody.Sleep();
        }
    }

    public Rigidbody limbRigidbody
    {
        get
        {
            CreateRigidbodyIfNecessary();
            return _limbRigidbody;
        }
    }

    protected void CreateRigidbodyIfNecessary()
    {
        // Runs at most once per limb. Reading connectedLimb.limbRigidbody creates the parent's
        // body too, so bodies get built up the chain toward the root.
        if (_limbRigidbody == null && canRagdoll)
        {
            _limbRigidbody = gameObject.AddComponent<Rigidbody>();
            if (connectedLimb != null && connectedLimb.limbRigidbody != null)
            {
                if (fixedJoint)
                {
                    FixedJoint joint = gameObject.AddComponent<FixedJoint>();
                    _joint = joint;
                }
                else
                {
                    CharacterJoint characterJoint = gameObject.AddComponent<CharacterJoint>();
                    characterJoint.axis = axis;
                    characterJoint.anchor = anchor;
                    characterJoint.swingAxis = swingAxis;
                    // SoftJointLimit is a struct, so each limit is copied, edited and assigned
                    // back; editing the copy alone would change nothing.
                    SoftJointLimit softLimit = characterJoint.swing1Limit;
                    softLimit = characterJoint.swing1Limit;
                    softLimit.bounciness = 0.25f;
                    softLimit.limit = swing1Limit;
                    characterJoint.swing1Limit = softLimit;
                    softLimit = characterJoint.swing2Limit;
                    softLimit.limit = swing2Limit;
                    softLimit.bounciness = 0.25f;
                    characterJoint.swing2Limit = softLimit;
                    softLimit = characterJoint.highTwistLimit;
                    softLimit.limit = highTwistLimit;
                    softLimit.bounciness = 0.25f;
                    characterJoint.highTwistLimit = softLimit;
                    softLimit = characterJoint.lowTwistLimit;
                    softLimit.limit = lowTwistLimit;
                    softLimit.bounciness = 0.25f;
                    characterJoint.lowTwistLimit = softLimit;
                    _joint = characterJoint;
                }
            }
            // New joints start unlinked; Ragdoll links them, and UnRagdoll unlinks them again.
            if (_joint != null)
            {
                _joint.connectedBody = null;
            }
        }
    }

    public bool IsBroken()
    {
        return _broken;
    }

    public void AssignCharacter(BaseCharacter character)
    {
        _character = character;
    }

    public BaseCharacter GetCharacter()
    {
        return _character;
    }
}

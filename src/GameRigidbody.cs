/*
 * Filters collision events before passing them to registered CollisionActions. A collision is
 * acted on only if it has contacts, no collision has been handled since the gate last reset, its
 * relative speed reaches collisionThreshhold, and its collider is not already tracked. A coroutine
 * keeps the gate shut until the end of the frame and the following fixed update. trackedCollisions
 * stops a collider from firing again until OnCollisionExit removes it or a level load clears the
 * dictionary.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameRigidbody : MonoBehaviour
{
    protected delegate void Callback();

    protected List<CollisionAction> _collisionActions;

    protected Coroutine coroutine;

    public float collisionThreshhold = 5.0f;
    public Dictionary<Collider, bool> trackedCollisions;
    public string bodyName = string.Empty;

    protected Rigidbody _rigidbody;
    public Rigidbody GetRigidbody()
    {
        return _rigidbody;
    }

    public void OnLevelWasLoaded(int level)
    {
        if (trackedCollisions != null)
        {
            trackedCollisions.Clear();
        }
    }

    public void Awake()
    {
        _rigidbody = GetComponent<Rigidbody>();
        trackedCollisions = new Dictionary<Collider, bool>();
    }

    public void RegisterCollisionAction(CollisionAction action)
    {
        // The list is created on first registration, and actions run in registration order.
        if (_collisionActions == null)
        {
            _collisionActions = new List<CollisionAction>();
        }

        _collisionActions.Add(action);
    }

    public IEnumerator WaitForNextFrame()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForFixedUpdate();
        // Clearing the handle reopens the gate in HandleCollision.
        coroutine = null;
    }

    public void OnCollisionStay(Collision collision)
    {
        HandleCollision(collision);
    }

    public void OnCollisionEnter(Collision collision)
    {
        HandleCollision(collision);
    }

    public void OnCollisionExit(Collision collision)
    {
        trackedCollisions.Remove(collision.collider);
    }

    public void HandleCollision(Collision collision)
    {
        if (coroutine == null && collision.contacts.Length > 0)
        {
            // The gate shuts for any collision with contacts, even one below the threshold or
            // already tracked, so such a collision also blocks others until the wait ends.
            coroutine = StartCoroutine(WaitForNextFrame());

            if (collision.relativeVelocity.magnitude >= collisionThreshhold)
            {
                if (trackedCollisions.ContainsKey(collision.collider))
                {
                    return;
                }

                // Only collisions at or above the threshold become tracked; slower touches never
                // enter the dictionary.
                trackedCollisions[collision.collider] = true;
                
                if (_collisionActions != null)
                {
                    foreach (CollisionAction action in _collisionActions)
                    {
                        action.OnCollision(collision);
                    }
                }
            }
        }
    }
}

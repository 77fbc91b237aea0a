/*
 * Makes "destroying" a pooled object mean deactivating it. RegisterPoolable records the parent,
 * local transform and active state, and OnPooledInstantiate restores them when the object is
 * reused. Destroy only calls Unity's Destroy when the object was never registered with a pool.
 */
using UnityEngine;

public class DestroyingPoolable : MonoBehaviour, IPoolable
{
    protected bool _pooled = false;
    protected Transform _cachedParent;
    protected Vector3 _cachedPosition;
    protected Vector3 _cachedScale;
    protected Quaternion _cachedRotation;
    protected bool _activeAtStart;

    public virtual void OnPooledInstantiate(PooledObject poolable_object)
    {
        gameObject.SetActive(_activeAtStart);

        transform.parent = _cachedParent;

        transform.localRotation = _cachedRotation;
        transform.localPosition = _cachedPosition;
        transform.localScale = _cachedScale;
    }

    public void RegisterPoolable(PooledObject poolable_object)
    { 
        _pooled = true;

        _cachedParent = transform.parent;

        _cachedRotation = transform.localRotation;
        _cachedPosition = transform.localPosition;
        _cachedScale = transform.localScale;

        _activeAtStart = gameObject.activeSelf;
    }

    public void Destroy()
    {
        if (_pooled)
        {
            gameObject.SetActive(false);
            // The object is returned to its recorded parent, so wherever it was moved while in
            // use, it goes back under that parent.
            transform.parent = _cachedParent;
            return;
        }

        Destroy(gameObject);
    }
}

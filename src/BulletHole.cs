/*
 * Pooled decal that gets a random size and roll each time it is created or reused, and that
 * returns itself to the pool after lifeTime seconds.
 */
using UnityEngine;

public class BulletHole : MonoBehaviour, IPoolable {
    public float lifeTime = 1;
    protected float _lifeTime;
	
	public void Start () {
        Initialize();
    }
    
    public void OnPooledInstantiate(PooledObject poolable_object) {
        Initialize();
    }

    public void RegisterPoolable(PooledObject poolable_object) {

    }

    public void Initialize() {
        _lifeTime = lifeTime;
        // The object is detached so the 0.5–1 scale ignores the parent's scale; assigning the
        // parent back in Unity keeps that world scale.
        Transform old_parent = transform.parent;
        transform.parent = null;
        transform.localScale = Vector3.one * Random.Range(0.5f, 1.0f);
        transform.Rotate(0, 0, Random.Range(0f, 360f));
        transform.parent = old_parent;
    }

    public void Update() {
        if (_lifeTime > 0) {
            _lifeTime -= Time.deltaTime;
        } else {
            PoolManager.GetInstance().DestroyOrPool(gameObject);
        }
    }
}

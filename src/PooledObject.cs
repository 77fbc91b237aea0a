/*
 * Ties a pooled copy to its source prefab, and passes each reuse on to every IPoolable on the
 * object or its children, inactive ones included, gathered once in Awake.
 */
using UnityEngine; 
using System.Collections.Generic; 
 
public class PooledObject : MonoBehaviour {
	public GameObject source; 
	 
	protected List<IPoolable> _poolables; 
	 
	public void Awake() { 
		_poolables = new List<IPoolable>(GetComponentsInChildren<IPoolable>(true)); 
		 
		foreach (IPoolable poolable in _poolables) { 
			poolable.RegisterPoolable(this); 
		} 
	} 
	 
	public void OnPooledInstantiate() { 
		foreach (IPoolable poolable in _poolables) { 
			poolable.OnPooledInstantiate(this); 
		} 
	} 
}

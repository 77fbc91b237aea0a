/*
 * Keeps inactive copies of objects, keyed by the prefab they were made from, so they can be reused
 * instead of rebuilt. InstantiateFromPool hands out a parked copy, or instantiates a new one
 * carrying a PooledObject that records its source prefab. DestroyOrPool and Pool deactivate such
 * copies and park them under the manager, while objects without a PooledObject are simply
 * destroyed. The single manager is found in the scene or loaded from resources, and it survives
 * scene loads.
 */
using System; 
using UnityEngine; 
using System.Collections.Generic; 
 
public class PoolManager : MonoBehaviour {
	protected static PoolManager _instance; 
	 
	protected Dictionary<GameObject, List<PooledObject>> _pools; 
	 
	/// <summary>
	/// Resolves the manager lazily and runs Initialize only when the instance is first found or
	/// created, so the pool dictionary exists before any pooling call.
	/// </summary>
	public static PoolManager GetInstance() { 
		if (_instance == null) { 
			_instance = UnityEngine.Object.FindObjectOfType(typeof(PoolManager)) as PoolManager; 
			 
			if (_instance == null) { 
				GameObject manager_go = Instantiate(Resources.Load("Pool Manager")) as GameObject; 
				_instance = manager_go.GetComponent<PoolManager>(); 
			} 
			 
			_instance.Initialize(); 
		} 
		 
		return _instance; 
	} 
	 
	public void DestroyOrPool(GameObject gameobject) { 
		PooledObject pool_info = gameobject.GetComponent<PooledObject>(); 
		 
		if (pool_info == null) { 
			Destroy(gameobject); 
		} else { 
			Pool(pool_info); 
		} 
	} 
	 
	public GameObject InstantiateFromPool(GameObject source) { 
		return InstantiateFromPool(source, Vector3.zero, Quaternion.identity); 
	} 
	 
	public GameObject InstantiateFromPool(GameObject source, Vector3 position, Quaternion rotation) { 
		if (source == null) { 
			return null; 
		} 
		 
		List<PooledObject> pool_list = null; 
	 
		// Takes the entry from the end of the list, which is the most recently pooled copy, so
		// removing it is cheap.
		if (_pools.TryGetValue(source, out pool_list) && pool_list.Count > 0) { 
			PooledObject obj = pool_list[pool_list.Count - 1]; 
			pool_list.RemoveAt(pool_list.Count - 1); 
			obj.gameObject.SetActive(true); 
			obj.transform.parent = null; 
			 
			Util.InitializeTransform(obj.gameObject); 
			obj.transform.position = position; 
			obj.transform.rotation = rotation; 
			 
			obj.OnPooledInstantiate(); 
			 
			return obj.gameObject; 
		} else { 
			GameObject new_obj = UnityEngine.Object.Instantiate(source, position, rotation) as GameObject; 
			PooledObject new_info = new_obj.AddComponent<PooledObject>(); 
			new_info.source = source; 
			 
			if (!_pools.ContainsKey(source)) { 
				_pools[source] = new List<PooledObject>(); 
			} 
			 
			return new_obj; 
		} 
	} 
	 
	public void Pool(PooledObject pooled_object) { 
		if (pooled_object == null) { 
			return; 
		} 
		 
		pooled_object.gameObject.SetActive(false); 
		pooled_object.transform.parent = transform; 
	 
		Util.InitializeTransform(pooled_object.gameObject); 
		 
		if (!_pools.ContainsKey(pooled_object.source)) { 
			_pools[pooled_object.source] = new List<PooledObject>(); 
		} 
		 
		_pools[pooled_object.source].Add(pooled_object); 
	} 
	 
	public void Initialize() { 
		DontDestroyOnLoad(gameObject); 
		_pools = new Dictionary<GameObject, List<PooledObject>>(); 
	} 
}

/// <summary>
/// A part of a pooled object that resets itself when the pool hands the object out again.
/// PooledObject registers each one on Awake and calls OnPooledInstantiate on every reuse.
/// </summary>
public interface IPoolable
{
	void RegisterPoolable(PooledObject poolable_object);
	void OnPooledInstantiate(PooledObject poolable_object);
}

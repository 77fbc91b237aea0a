using UnityEngine;

/// <summary>
/// On death, spawns a prefab at this object's position once and then disables itself.
/// </summary>
public class SpawnOnDie : MonoBehaviour
{
	public GameObject prefab;
	
	protected bool _triggered = false;
	
	public void Die()
	{
		if (!_triggered)
		{
			// The flag ensures that repeated Die calls never spawn a second instance.
			_triggered = true;
			GameObject instantiated = Object.Instantiate(prefab) as GameObject;
			instantiated.transform.position = this.transform.position;
			this.enabled = false;
		}
	}
}

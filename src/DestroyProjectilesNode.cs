/*
 * Destroys the game object of every WeaponProjectile found in the scene at activation, then
 * completes immediately.
 */
using UnityEngine;

public class DestroyProjectilesNode : BaseTopicNode
{
	// Overridden from BaseTopicNode
	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);

		WeaponProjectile[] projectiles = FindObjectsOfType<WeaponProjectile>();
		foreach(WeaponProjectile p in projectiles)
		{
			Destroy(p.gameObject);
		}
		
		Complete();
	}
}

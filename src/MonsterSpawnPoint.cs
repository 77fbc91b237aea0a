/*
 * Spawn point that places one random enemy of the current level type the first time Spawn runs.
 * occupied is set even when nothing spawns, whether because there is no enemy, monsters are off,
 * or the ray hits no ground, so later calls do nothing.
 */
using UnityEngine;

public class MonsterSpawnPoint : MonoBehaviour
{
	public bool occupied;

	public MonsterSpawnPoint() {}

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawCube(transform.position, Vector3.one);
		Gizmos.DrawSphere(transform.position + (Vector3.up * 0.5f), 0.5f);
		Gizmos.DrawSphere(transform.position - (Vector3.up * 0.5f), 0.5f);
    }

	public void Spawn()
	{
		if (!occupied)
		{
            Dungeon dungeon = Globals.GetInstance().GetDungeon();
            Enemy enemy = dungeon.GetLevelType().GetRandomEnemy();
			RaycastHit hitInfo;
			// Casts a ray 100 units down against orbitLayerMask; the enemy goes 1.5 units above
			// the hit point, under this point's parent, and is processed by the level type.
			if (enemy != null && !Globals.GetInstance().noMonsters && Physics.Raycast(transform.position, Vector3.down, out hitInfo, 100, (int)Globals.GetInstance().orbitLayerMask))
			{
				GameObject newEnemy = (GameObject)GameObject.Instantiate(enemy.gameObject);
				newEnemy.transform.position = hitInfo.point + Vector3.up * 1.5f;

				newEnemy.transform.parent = transform.parent;
				dungeon.GetLevelType().ProcessEnemy(newEnemy.GetComponent<Enemy>());
				newEnemy.AddComponent<DeactivateUntilRoomActivation>();
			}
			occupied = true;
		}
	}
}

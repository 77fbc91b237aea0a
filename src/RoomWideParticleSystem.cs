/*
 * Stretches a particle emitter over its parent room's footprint, centred on it, and scales
 * emission by the number of cells.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RoomWideParticleSystem : MonoBehaviour
{
    public float rateMultiplier = 1.0f;

    public void Start()
    {
        Room room = this.GetComponentInParent<Room>();
        if (room == null)
        {
            return;
        }
        this.GetComponent<BaseCullable>().SetCullRoom(room);
        this.transform.localPosition = new Vector3(room.roomWidth * Dungeon.gridUnit * 0.5f, this.transform.localPosition.y, room.roomLength * Dungeon.gridUnit * 0.5f);
        this.transform.localScale = new Vector3(room.roomWidth * Dungeon.gridUnit, 1.0f, room.roomLength * Dungeon.gridUnit);

        ParticleSystem particleSystem = this.GetComponent<ParticleSystem>();
        // Example: a 2 by 3 room multiplies the original emission rate by 6.
        particleSystem.emissionRate *= room.roomWidth * room.roomLength;
    }
}

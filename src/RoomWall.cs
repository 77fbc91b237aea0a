/*
 * Replaces chosen material slots on a wall's renderer with random picks from its room's wall
 * texture set. Because the room hands out one set per room, walls in the same room match. The
 * component runs in edit mode as well.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class RoomWall : MonoBehaviour
{
    public List<Material> materials;

    public int frontMaterialIndex = -1;
    public int sideMaterialIndex = -1;
    public int topMaterialIndex = -1;
    public int bottomMaterialIndex = -1;

    public void Start()
    {
        Room room = this.GetComponentInParent<Room>();
        if(room != null)
        {
            Renderer renderer = this.GetComponent<Renderer>();
            WallTextureDefinition wall_set = room.GetRoomWallSet();
            Material[] mats = renderer.sharedMaterials;
            // An index of -1 leaves that slot untouched, and any other value names the slot to
            // replace.
            if (this.frontMaterialIndex >= 0)
            {
                mats[this.frontMaterialIndex] = Util.GetRandom(wall_set.frontMaterials);
            }
            if(this.sideMaterialIndex >= 0)
            {
                mats[this.sideMaterialIndex] = Util.GetRandom(wall_set.sideMaterials);
            }
            if(this.topMaterialIndex >= 0)
            {
                mats[this.topMaterialIndex] = Util.GetRandom(wall_set.topMaterials);
            }
            if(this.bottomMaterialIndex >= 0)
            {
                mats[this.bottomMaterialIndex] = Util.GetRandom(wall_set.bottomMaterials);
            }
            // The modified array is assigned back so that the renderer picks up the changes.
            renderer.sharedMaterials = mats;
        }
    }
}

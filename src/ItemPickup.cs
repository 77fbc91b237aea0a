/*
 * Represents an item lying in the world that the player can pick up, with save support. SetItem
 * builds its physical form: it swaps in the item's model, makes sure it has convex colliders and a
 * Rigidbody, and sets layer and tags; Start first copies a prefab item so the scene holds its own
 * instance. DroppedItemSaveData stores position, rotation and item data and rebuilds the pickup
 * through SetItem. OnInteract moves as much as fits into the player's inventory and destroys the
 * pickup once nothing is left.
 */
using UnityEngine;
using Newtonsoft.Json;
using JsonDotNet.Extras.CustomConverters;

public class ItemPickup : Saveable, Interactable
{
    public class DroppedItemSaveData : SaveableData
    {
        [JsonConverter(typeof(Vector3Converter))]
        public Vector3 position;
        [JsonConverter(typeof(Vector3Converter))]
        public Vector3 rotation;
        public BaseItem.ItemSaveData itemData;

        public override void SerializeData(Saveable saveable)
        {
            base.SerializeData(saveable);
            ItemPickup pickup = saveable as ItemPickup;

            position = pickup.transform.position;
            // Rotation is saved as Euler angles and turned back into a quaternion on load.
            rotation = pickup.transform.rotation.eulerAngles;
            itemData = pickup._item.SerializeData();
        }

        public override void DeserializeData(Saveable saveable)
        {
            base.DeserializeData(saveable);

            ItemPickup pickup = saveable as ItemPickup;

            pickup.transform.position = position;
            pickup.transform.rotation = Quaternion.Euler(rotation);
            // A fresh item instance is built from the saved data and installed like any other
            // item.
            pickup.SetItem(BaseItem.DeserializeToInstance(itemData));
        }
    }

    public BaseItem item;
    protected BaseItem _item;

    protected GameObject _model;
    protected Rigidbody _body;

	public bool kinematic = false;

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(transform.position, 0.25f);
    }

    public void SetItem(BaseItem new_item)
    {
        // Passing the current item again rebuilds nothing.
        if (new_item != _item)
        {
            if (_item != null)
            {
                // Tears down the old item's dependency, body and model before switching.
                _item.UnregisterDependency();
                DestroyImmediate(_body);

                Destroy(_model.gameObject);

                _body = null;
                _model = null;
            }

            _item = new_item;
            item = _item;

            // Only items that keep a prefab reference are parented under the pickup and register a
            // dependency.
            if (_item.itemPrefab != null)
            {
                _item.transform.parent = transform;
                _item.RegisterDependency();
            }

			GameObject model = _item.SpawnItemModel();
            if (model == null)
				model = GameObject.Instantiate(Resources.Load("Item Drop Model")) as GameObject;

			// Keeps the model's own local rotation across reparenting while its position moves to
			// the pickup's origin.
			Vector3 model_rotation = model.transform.localRotation.eulerAngles;
			model.transform.parent = transform;
			model.transform.localPosition = Vector3.zero;
			model.transform.localRotation = Quaternion.Euler(model_rotation);

            // Models without colliders get them generated: skinned meshes are baked into static
            // MeshFilter meshes first so they too get colliders in the next loop, then each mesh
            // gets a convex MeshCollider.
            if (model.GetComponentInChildren<Collider>() == null)
            {
			    foreach (SkinnedMeshRenderer mesh in model.GetComponentsInChildren<SkinnedMeshRenderer>())
			    {
                    GameObject baked_parent = new GameObject("Baked Mesh");
				    baked_parent.transform.parent = mesh.transform.parent;
				    baked_parent.transform.localPosition = mesh.transform.localPosition;
				    baked_parent.transform.localRotation = mesh.transform.localRotation;

				    MeshFilter baked_mesh = baked_parent.AddComponent<MeshFilter>();
				    MeshRenderer renderer = baked_parent.AddComponent<MeshRenderer>();
                    
				    Mesh new_mesh = new Mesh();
				    mesh.BakeMesh(new_mesh);
				    baked_mesh.mesh = new_mesh;
				    renderer.sharedMaterials = mesh.sharedMaterials;

                    mesh.transform.parent = null;
                    Destroy(mesh.gameObject);
			    }

			    foreach (MeshFilter mesh in model.GetComponentsInChildren<MeshFilter>())
			    {
                    MeshCollider collider = mesh.gameObject.AddComponent<MeshCollider>();
                    collider.convex = true;
                    collider.sharedMesh = mesh.sharedMesh;
			    }
            }
            else
            {
                // Existing mesh colliders are made convex, as Unity does not support concave
                // MeshColliders on a non-kinematic Rigidbody.
                foreach (Collider collider in model.GetComponentsInChildren<Collider>())
                {
                    if (collider is MeshCollider)
                        (collider as MeshCollider).convex = true;
                }
            }
            
			// Reuses a Rigidbody already on the pickup or its children; otherwise adds one with
			// mass 5.
			Rigidbody body = gameObject.GetComponentInChildren<Rigidbody>();
			if (body == null)
			{
				body = gameObject.AddComponent<Rigidbody>();
				body.mass = 5.0f;
			}
			_body = body;
			_body.isKinematic = kinematic;

			// Shifts the model by the negated center of mass, e.g. a center at (0, 0.2, 0) puts
			// the model at (0, -0.2, 0).
			model.transform.localPosition = -body.centerOfMass;

			Util.SetLayerRecursively(gameObject, LayerMask.NameToLayer("World Collider"));
			Util.SetTagRecursively(gameObject, "No Decal");

			_model = model;
        }

        gameObject.AddComponent<HideOnCull>();
    }

	public override void SerializeData()
	{
		base.SerializeData();
	}

	public override SaveableData CreateSaveableData()
	{
		return new DroppedItemSaveData();
	}

	public override void Start()
    {
        base.Start();

        if (item != null)
        {
            if (item.IsPrefab())
            {
                // Prefab items are instantiated so the pickup owns and modifies its own copy.
                GameObject obj = GameObject.Instantiate(item.gameObject) as GameObject;
                BaseItem instance = obj.GetComponent<BaseItem>();
                instance.itemPrefab = item;  // Restore reference to prefab for serialization purposes
                item = instance;
            }

            SetItem(item);
        }
    }

	public bool IsInteractable(Player player)
	{
		return true;
	}

	public virtual string GetInteractText(Player player)
	{
		return "Pick up\n" + _item.GetFormattedName();
	}

	public void OnInteract(Player player)
	{
		HUD hud = Globals.GetInstance().GetDungeon().hud;
		if (player.GetInventory().CanAddItem(_item))
		{
            // If it's stackable, we need to calculate how many we can get at once. The most one can
            // generally get at a time is the stack size, though, so pickup up 20 torches if there's
            // room won't be possible as there is only ever one prefab for one torch but up to a stack
            // of 10 at a time
            int free_stacks = player.GetInventory().GetFreeStackCount(item.GetPrefab());
		    // E.g. GetCount of 15 with room for 10 gives 10 additions.
		    free_stacks = Mathf.Min(_item.GetCount(), free_stacks);
            BaseItem add_file = _item;
            // Pooled items add the prefab to the inventory instead of this instance.
            if (item.pooled)
                add_file = _item.GetPrefab();
            for (int x = 0; x < free_stacks; x++)
            {
                // Each added unit lowers pooledCount of a non-prefab pooled instance, e.g. from 15
                // to 5 after 10 additions.
                if (_item.pooled && !_item.IsPrefab())
                    _item.pooledCount--;
                player.GetInventory().AddItem(add_file, true);
            }

		    // The pickup is destroyed when its pooled count is used up or the item is not pooled;
		    // a partly taken pool stays in the world.
		    if (_item.pooledCount <= 0 || !_item.pooled)
		    {
                if (_item.GetPrefab() != null)
				    _item.UnregisterDependency();
				Destroy(gameObject);
		    }

            // The move sound plays only when a single unit is picked up.
            if (free_stacks > 1)
                hud.AddCombatMessage("Picked up " + free_stacks + " " + _item.GetItemName() + "!");
            else
            {
                hud.AddCombatMessage("Picked up " + _item.GetItemName() + "!");
                Globals.GetInstance().PlayGlobalSound(_item.GetMoveSound(), "item");
            }
		}
		else
		{
            hud.AddCombatMessage("No room to pick up " + item.GetItemName() + "!");
            Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
        }
	}

	public void OnTarget(Player player)
	{
	}
}

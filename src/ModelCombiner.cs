/*
 * Attaches the skinned mesh parts of prefabs to the skeleton of baseModel and removes them again.
 * AddModel instantiates a prefab for a moment and builds a new SkinnedMeshRenderer under baseModel
 * for each skinned mesh. It maps bones by name onto existing bones, or creates missing ones, and
 * then destroys the temporary copy. _partDependencies counts how many added models use each
 * created bone, with -1 marking base model objects that are never removed; RemoveModel decrements
 * these counts and destroys created bones that reach zero. Initialize must be called first,
 * because it creates the dictionaries.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModelCombiner : MonoBehaviour
{
	public GameObject baseModel;
	/// <summary>
	/// Renderers built for each prefab, keyed by the prefab itself, so a prefab is attached at most
	/// once at a time.
	/// </summary>
	private Dictionary<GameObject, List<SkinnedMeshRenderer>> _addedParts;
	/// <summary>
	/// Every bone returned by CreateOrGetBone for a prefab, one entry per lookup, so a bone can
	/// appear several times.
	/// </summary>
	private Dictionary<GameObject, List<GameObject>> _addedBones;
	/// <summary>
	/// Use count per bone object; -1 marks objects of the base model.
	/// </summary>
	private Dictionary<GameObject, int> _partDependencies;
	protected bool _initialized;

	public ModelCombiner () {}

	public bool IsInitialized()
	{
		return _initialized;
	}

	public void Initialize()
	{
		_initialized = true;

		_addedParts = new Dictionary<GameObject, List<SkinnedMeshRenderer> >();
		_addedBones = new Dictionary<GameObject, List<GameObject> >();
		_partDependencies = new Dictionary<GameObject, int>();

		if (baseModel != null)
		{
			MarkBaseModel(baseModel);
		}
	}

	/// <summary>
	/// Marks the model and all its descendants with -1, so CreateOrGetBone never counts them and
	/// RemoveModel never destroys them.
	/// </summary>
	protected void MarkBaseModel(GameObject model)
	{
		foreach (Transform child in model.transform)
		{
			MarkBaseModel(child.gameObject);
		}
		_partDependencies[model] = -1;
	}

	/// <summary>
	/// For a prefab that is not attached, a new empty list is returned and is not stored.
	/// </summary>
	public List<SkinnedMeshRenderer> GetAddedParts(GameObject model_prefab)
	{
		List<SkinnedMeshRenderer> parts;
		if (!_addedParts.TryGetValue(model_prefab, out parts)) {
			parts = new List<SkinnedMeshRenderer>();
		}
		return parts;
	}

	public List<SkinnedMeshRenderer> AddModel(GameObject model_prefab)
	{
		// A repeated call returns the stored list without attaching the model again.
		if (_addedParts.ContainsKey(model_prefab))
		{
			return _addedParts[model_prefab];
		}

		if (model_prefab != null)
		{
			List<SkinnedMeshRenderer> added_parts = new List<SkinnedMeshRenderer>();

			GameObject new_part = (GameObject)GameObject.Instantiate(model_prefab, Vector3.zero, Quaternion.identity);
			
			SkinnedMeshRenderer[] parts = new_part.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
			
			foreach (SkinnedMeshRenderer renderer_to_attach in parts)
			{	
				added_parts.Add(ProcessBonedObject(model_prefab, renderer_to_attach, baseModel));
			}

			_addedParts[model_prefab] = added_parts;
			
			// The temporary copy can go, because the new renderers only reference its shared mesh
			// and materials, and their bones live under the base model.
			new_part.gameObject.SetActive(false);
			new_part.transform.parent = null;
			DestroyObject(new_part);

			return added_parts;
		}

		return null;
	}

	/// <summary>
	/// The keys are copied first because RemoveModel deletes entries from _addedParts during the
	/// loop.
	/// </summary>
	public void Reset()
	{
		List<GameObject> part_keys = new List<GameObject>(_addedParts.Keys);
		foreach (GameObject part_key in part_keys)
		{
			RemoveModel(part_key);
		}
	}

	public void RemoveModel(GameObject model_prefab)
	{
		if (!_addedParts.ContainsKey(model_prefab))
		{
			return;
		}

		// Each entry decrements once, matching one increment in CreateOrGetBone; counts at 0 or -1
		// are skipped. When a bone reaches zero, its children move to its parent before it is
		// destroyed, so bones still used by other parts survive.
		for (int i = 0; _addedBones.ContainsKey(model_prefab) && i < _addedBones[model_prefab].Count; i++)
		{
			GameObject bone = _addedBones[model_prefab][i];
			if (_partDependencies[bone] > 0)
			{
				_partDependencies[bone]--;
				if (_partDependencies[bone] <= 0)
				{
					while (bone.transform.childCount > 0)
					{
						bone.transform.GetChild(0).parent = bone.transform.parent;
					}
					bone.transform.parent = null;
					_partDependencies.Remove(bone);
					DestroyObject(bone);
				}
			}
		}
		_addedBones.Remove(model_prefab);

		foreach (SkinnedMeshRenderer part in _addedParts[model_prefab])
		{
			part.transform.parent = null;
			DestroyObject(part.gameObject);
		}
		_addedParts[model_prefab].Clear();
		_addedParts.Remove(model_prefab);
	}

	/// <summary>
	/// Destroy is deferred and is only for play mode; DestroyImmediate covers use in the editor.
	/// </summary>
	private void DestroyObject(GameObject obj)
	{
		if (Application.isPlaying)
		{
			Destroy(obj);
		}
		else
		{
			DestroyImmediate(obj);
		}
	}

	/// <summary>
	/// Looks up the bone by name under the base object. If it is found, the bone is recorded and
	/// its count is raised, unless it is a base bone. If not, the parent is resolved first by
	/// recursion, and a new bone is created under it with the source's local transform, so a
	/// missing chain is rebuilt downward from the nearest existing ancestor. For example, prefab
	/// Root/Hip/Tail on a base with Root/Hip creates Tail under Hip with count 1. A source bone
	/// with no matching ancestor up to its top returns base_gameobject unrecorded.
	/// </summary>
	public GameObject CreateOrGetBone(GameObject model_prefab, GameObject bone_gameobject, GameObject base_gameobject)
	{
		Transform world_bone_transform = Util.FindChildByName(bone_gameobject.name, base_gameobject.transform);
		
		if (world_bone_transform != null)
		{	
			if (!_addedBones.ContainsKey(model_prefab))
			{
				_addedBones[model_prefab] = new List<GameObject>();
			}
			_addedBones[model_prefab].Add(world_bone_transform.gameObject);
			if (!_partDependencies.ContainsKey(world_bone_transform.gameObject))
			{
				_partDependencies[world_bone_transform.gameObject] = 0;
			}
			if (_partDependencies[world_bone_transform.gameObject] >= 0)
			{
				_partDependencies[world_bone_transform.gameObject]++;
			}
			return world_bone_transform.gameObject;
		}
		else
		{
			if (bone_gameobject.transform.parent == null)
			{
				return base_gameobject;
			}

			GameObject parent_bone = CreateOrGetBone(model_prefab, bone_gameobject.transform.parent.gameObject, base_gameobject);
			world_bone_transform = parent_bone.transform;
			if (world_bone_transform != null) {
				GameObject new_bone = new GameObject(bone_gameobject.name);
				new_bone.transform.parent = world_bone_transform;
				new_bone.transform.localScale = bone_gameobject.transform.localScale;
				new_bone.transform.localRotation = bone_gameobject.transform.localRotation;
				new_bone.transform.localPosition = bone_gameobject.transform.localPosition;
				if (!_addedBones.ContainsKey(model_prefab))
				{
					_addedBones[model_prefab] = new List<GameObject>();
				}
				_addedBones[model_prefab].Add(new_bone);
				if (!_partDependencies.ContainsKey(new_bone))
				{
					_partDependencies[new_bone] = 0;
				}
				if (_partDependencies[new_bone] >= 0)
				{
					_partDependencies[new_bone]++;
				}
				return new_bone;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Creates a new object under the base with the source renderer's local transform, fills its
	/// bones through CreateOrGetBone, and shares the source mesh and materials.
	/// </summary>
	private SkinnedMeshRenderer ProcessBonedObject(GameObject model_prefab, SkinnedMeshRenderer renderer_to_attach, GameObject base_gameobject)
	{
		GameObject fabricated_part = new GameObject(renderer_to_attach.gameObject.name);
		
		fabricated_part.transform.parent = base_gameobject.transform;
		fabricated_part.transform.localPosition = renderer_to_attach.transform.localPosition;
		fabricated_part.transform.localRotation = renderer_to_attach.transform.localRotation;
		fabricated_part.transform.localScale = renderer_to_attach.transform.localScale;

		// A new GameObject starts on the Default layer, so here it takes the base model's layer.
		if (fabricated_part.layer == LayerMask.NameToLayer("Default"))
		{
			fabricated_part.layer = base_gameobject.layer;
		}
		
		SkinnedMeshRenderer fabricated_part_renderer = fabricated_part.AddComponent<SkinnedMeshRenderer>();
		
		Transform[] cloned_bones = new Transform[renderer_to_attach.bones.Length];
		
		for (int i = 0; i < renderer_to_attach.bones.Length; i++)
		{
			cloned_bones[i] = CreateOrGetBone(model_prefab, renderer_to_attach.bones[i].gameObject, base_gameobject).transform;
		}
		// The root bone is only looked up by name, never created, so it is null when the base has
		// no bone of that name.
		fabricated_part_renderer.rootBone = Util.FindChildByName(renderer_to_attach.rootBone.name, base_gameobject.transform);
		fabricated_part_renderer.bones = cloned_bones;
		fabricated_part_renderer.sharedMesh = renderer_to_attach.sharedMesh;
		fabricated_part_renderer.sharedMaterials = renderer_to_attach.sharedMaterials;
		fabricated_part_renderer.receiveShadows = false;
        if (fabricated_part_renderer.updateWhenOffscreen)
        {
            fabricated_part_renderer.updateWhenOffscreen = false;
        }
		
		return fabricated_part_renderer;
	}
	
	/// <summary>
	/// Walks the target hierarchy recursively and runs CreateOrGetBone only for leaf objects
	/// without a Renderer, which also creates any missing ancestors. With copy_child_positions set,
	/// a leaf's local position is copied unless the leaf sits directly under the top object of its
	/// hierarchy. root defaults to baseModel.
	/// </summary>
	public void CopyBones(GameObject model_prefab, GameObject target, GameObject root = null, bool copy_child_positions = false)
	{
		if (root == null)
		{
			root = baseModel;
		}
		if (target.transform.childCount == 0)
		{
			if(target.GetComponent<Renderer>() == null)
			{
				GameObject added_bone = CreateOrGetBone(model_prefab, target, root);
				if (copy_child_positions && target.transform.root != target.transform.parent)
				{
					added_bone.transform.localPosition = target.transform.localPosition;
				}
			}
		}
		else
		{
			foreach (Transform child in target.transform)
			{
				CopyBones(model_prefab, child.gameObject, root, copy_child_positions);
			}	
		}
	}
	
	public static Transform GetBoneGameObjectInTarget(GameObject target, string bone_name)
	{
		return Util.FindChildByName(bone_name, target.transform);
	}
	
	public Transform GetBoneGameObject(string bone_name)
	{
		return Util.FindChildByName(bone_name, baseModel.transform);
	}
}

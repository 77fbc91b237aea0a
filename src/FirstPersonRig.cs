/*
 * Builds first-person arms on a ModelCombiner, in edit mode or in play. Refresh destroys any old
 * rig, instantiates the hand model as the combiner's base model, merges the body, weapon and added
 * parts onto it, and copies bones. Every merged skinned renderer goes through ReplaceShaders,
 * which turns off shadows and, while playing, adds a "Blocker" copy and swaps in first-person
 * shader variants. SetOwner subscribes to the owner's model-updated event, and
 * OnCharacterModelUpdated then reapplies body materials and rebuilds armor pieces from the owner's
 * equipment. SetVisible toggles every renderer collected in _renderers.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
[RequireComponent (typeof(ModelCombiner))]
[RequireComponent (typeof(Animation))]
public class FirstPersonRig : MonoBehaviour {
	/// <summary>
	/// Set in the inspector to run Refresh on the next Update; it is cleared first so Refresh runs
	/// once per set.
	/// </summary>
	public bool refresh;
	public Vector3 offset = Vector3.zero;

	public GameObject rig;

	public GameObject rigModel;
	public GameObject handModel;
	public GameObject weaponModel;

	public List<SkinnedMeshRenderer> handRenderers;

	public List<GameObject> armorPrefabs;

	protected BaseCharacter _owner;

	public List<GameObject> addedParts;

	protected bool _visible = true;

	/// <summary>
	/// Filled from the rig's renderers by Refresh and OnCharacterModelUpdated; UpdateVisibility
	/// applies _visible to every entry.
	/// </summary>
	public List<Renderer> _renderers;

	// Update is called once per frame
	void Update () {
		if (refresh) {
			refresh = false;
			Refresh();
		}
	}

	public void Awake() {
		// Created here because Refresh clears this list without a null check.
		_renderers = new List<Renderer>();
	}

	public void Refresh() {
		// reset armor prefabs
		armorPrefabs.Clear ();

		// reset renderers
		_renderers.Clear ();

		// get model combiner
		ModelCombiner combiner = GetComponent<ModelCombiner> ();

		// reset hand renderers
		handRenderers.Clear ();

		// remove hand
		if (rig != null) {
			// DestroyImmediate removes the old rig at once, which also works in edit mode, where
			// Destroy cannot be used.
			rig.transform.parent = null;
			DestroyImmediate(rig);
			rig = null;
		}

		// add hand model
		rig = (GameObject)Instantiate (handModel.gameObject);
		// Rebuilt from the new rig's skinned renderers, replacing the list cleared above.
		handRenderers = new List<SkinnedMeshRenderer> (rig.GetComponentsInChildren<SkinnedMeshRenderer> ());
		foreach (SkinnedMeshRenderer renderer in handRenderers) {
			renderer.updateWhenOffscreen = true;
		}

		foreach (SkinnedMeshRenderer renderer in handRenderers) {
			ReplaceShaders (renderer);
		}

		// parent rig to this object
		rig.transform.parent = transform;

		// remove the animation
		DestroyImmediate (rig.GetComponent<Animation> ());

		// rename the root bone
		rig.name = "Rig Root";
		Util.InitializeTransform (rig);

		// add the rig
		combiner.baseModel = rig;
		combiner.Initialize ();

		// enter the first person body
		foreach (SkinnedMeshRenderer renderer in combiner.AddModel(rigModel)) {
			// The combiner returns renderers for the body model, and they are destroyed here, so
			// the body adds no meshes of its own.
			renderer.transform.parent = null;
			DestroyImmediate(renderer.gameObject);
		}

		// enter the weapon
		if (weaponModel != null) {
			AddModel(weaponModel);
		}

		// transfer the bones
		combiner.CopyBones (rigModel, rigModel, rig, false);
		if (weaponModel != null) {
			combiner.CopyBones (weaponModel, weaponModel, rig, true);
		}
		combiner.CopyBones (handModel, handModel, rig, true);

		// add body parts
		foreach (GameObject part in addedParts) {
			AddModel(part);
		}

		Util.InitializeTransform (gameObject);

		rig.transform.localPosition = offset;

		// Collects every renderer under the rig, including Blocker copies made under the rig's
		// renderers, so visibility can toggle them all.
		foreach(Renderer renderer in rig.GetComponentsInChildren<Renderer>()) {
			_renderers.Add (renderer);

			if (renderer is SkinnedMeshRenderer && !(renderer as SkinnedMeshRenderer).updateWhenOffscreen) {
				(renderer as SkinnedMeshRenderer).updateWhenOffscreen = true;
			}
		}

		UpdateVisibility ();
	}

	public void SetVisible(bool visible) {
		// Acts only on a change, so repeated calls with the same value skip the renderer loop.
		if (_visible != visible) {
			_visible = visible;
			UpdateVisibility();
		}
	}

	/// <summary>
	/// Merges the prefab through the combiner and returns its renderers after their shaders are
	/// replaced; AddArmorPieces uses the list for texture overrides.
	/// </summary>
	public List<SkinnedMeshRenderer> AddModel(GameObject prefab) {
		// get model combiner
		ModelCombiner combiner = GetComponent<ModelCombiner> ();

		List<SkinnedMeshRenderer> rendererList = combiner.AddModel (prefab);

		foreach (SkinnedMeshRenderer smr in rendererList) {
			ReplaceShaders(smr);
		}

		return rendererList;
	}

	public void UpdateVisibility() {
		foreach (Renderer renderer in _renderers) {
			// Renderers can be destroyed after they are collected, so destroyed entries are
			// skipped.
			if (renderer != null) {
				renderer.enabled = _visible;
			}
		}
	}

	public void ReplaceShaders(SkinnedMeshRenderer renderer) {
		// shadows cast the shadow of the rig, which is dumb
		renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

		// Outside play mode only shadows change, so edit-mode refreshes create no blockers and
		// leave materials alone.
		if (Application.isPlaying) {
			// create a blocker if there isn't one already
			Transform blocker = renderer.transform.Find("Blocker");
			// Found by name, so a renderer that already has a Blocker from an earlier call does
			// not get a second copy.
			if (blocker == null) {
				blocker = ((GameObject) Instantiate(renderer.gameObject)).transform;
				blocker.parent = renderer.transform;
				Util.InitializeTransform (blocker.gameObject);
				blocker.gameObject.name = "Blocker";
			}

			// turn on the first person keyword on the blocker
			foreach(Material mat in blocker.GetComponent<SkinnedMeshRenderer>().materials) {
				mat.EnableKeyword("FIRST_PERSON");

				// For a material whose shader is named X, this looks for "X First Person 2"; if
				// that shader does not exist, the shader is kept and only the keyword is set.
				Shader fpBlockerShader = Shader.Find(mat.shader.name + " First Person 2");

				if (fpBlockerShader != null) {
					mat.shader = fpBlockerShader;
				}
			}

			// replace the shaders with first person versions
			foreach (Material mat in renderer.materials) {
				// Same lookup with the " First Person" suffix, for the visible renderer's own
				// materials.
				Shader fpShader = Shader.Find (mat.shader.name + " First Person");
				mat.EnableKeyword ("FIRST_PERSON");

				if (fpShader != null) {
					mat.shader = fpShader;
				}
			}
		}
	}

	/// <summary>
	/// Takes the first child of the mod model that has no Renderer as the root, finds the
	/// same-named transform under this object, and copies local poses down from there.
	/// </summary>
	public void ApplyModPositions(GameObject mod_model) {
		Transform target = null;
		foreach (Transform child in mod_model.transform) {
			if (child.GetComponent<Renderer>() == null) {
				target = child;
				break;
			}
		}
		
		Transform fpTarget = target != null ? Util.FindChildByName (target.name, transform) : null;
		
		if (fpTarget != null && target != null) {
			_ApplyModPositions (target, target, fpTarget);
		}
	}

	public void _ApplyModPositions(Transform target, Transform mod_model, Transform rig_root) {
		// Recursion stops at any node with a Renderer, so that node's children are not visited.
		if (target.GetComponent<Renderer>()) {
			return;
		}

		// While target descends, mod_model stays the root first passed in, and rig_root stays the
		// matched transform under this object.
		Transform match = Util.FindAnalogByName (target, mod_model, rig_root);
		if (match != null) {
			match.transform.localPosition = target.transform.localPosition;
			match.transform.localRotation = target.transform.localRotation;
		}

		foreach (Transform child in target) {
			_ApplyModPositions (child, mod_model, rig_root);
		}
	}

	public void AddPart(GameObject part) {
		// Each call rebuilds the whole rig; a part added twice is merged twice.
		addedParts.Add (part);
		Refresh ();
	}

	public void SetOwner(BaseCharacter owner) {
		// Unsubscribes from the previous owner before switching, so only one owner's updates reach
		// this rig; OnDestroy passes null to drop the subscription.
		if (_owner != null && _owner.characterModel != null) {
			_owner.characterModel.onModelUpdated -= OnCharacterModelUpdated;
		}

		_owner = owner;

		if (_owner != null && _owner.characterModel != null) {
			_owner.characterModel.onModelUpdated += OnCharacterModelUpdated;
		}
	}

	public void OnCharacterModelUpdated() {
		// _owner is dereferenced without a check; SetOwner subscribes only when the owner is
		// non-null.
		foreach (SkinnedMeshRenderer renderer in handRenderers) {
			_owner.characterModel.ApplyBodyMaterials(renderer);
			ReplaceShaders(renderer);
		}

		_owner.SetMuzzle (null);

		ModelCombiner combiner = GetComponent<ModelCombiner>();

		// Armor from the previous update is removed by prefab before the current equipment is
		// added back, which keeps armorPrefabs in step with the combiner.
		foreach (GameObject prefab in armorPrefabs) {
			combiner.RemoveModel (prefab);
		}
		armorPrefabs.Clear ();

		foreach (BaseEquipment equip in _owner.GetEquippedItems()) {
			// Only the Body, Torso and Misc slots contribute first-person armor.
			if (equip.equipSlot == EquipSlot.Body || equip.equipSlot == EquipSlot.Torso || equip.equipSlot == EquipSlot.Misc) {
				AddArmorPieces(equip);
			}
		}

		_owner.UpdateMuzzle ();

		// Recollected because the armor models changed the rig's renderers.
		if (rig != null) {
			_renderers.Clear ();
			_renderers.AddRange (rig.GetComponentsInChildren<Renderer> ());
		}
		UpdateVisibility ();
	}

	public void AddArmorPieces(BaseEquipment equipment) {
		if (equipment != null && equipment is BaseArmor) {
			BaseArmor armor = equipment as BaseArmor;
			
			List<ModelAddon> addons = armor.maleModelAddons;
			// A female owner uses the female addon list only when it has entries; otherwise the
			// male list is used.
			if (_owner.female && armor.femaleModelAddons.Count > 0) {
				addons = armor.femaleModelAddons;
			}
			
			foreach (ModelAddon addon in addons) {
				if (!addon.includeInFirstPerson) {
					continue;
				}
				
				List<SkinnedMeshRenderer> rList = AddModel(addon.modelPrefab);

				armorPrefabs.Add (addon.modelPrefab);

				foreach(SkinnedMeshRenderer r in rList) {
					// The override texture goes to both the renderer and its Blocker copy so the
					// two match.
					if (addon.textureOverride != null) {
						r.material.mainTexture = addon.textureOverride;
						Transform blocker = r.transform.Find("Blocker");
						if (blocker != null) {
							blocker.GetComponent<SkinnedMeshRenderer>().material.mainTexture = addon.textureOverride;
						}
					}
				}
			}
		}
	}

	public void OnDestroy() {
		SetOwner (null);
	}
}

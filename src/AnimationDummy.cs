/*
 * Builds an edit-mode preview rig from a hand model, rig model, optional weapon model and extra
 * armor parts, using the required ModelCombiner to merge meshes and copy bones. Setting refresh
 * (by hand, or through AddPart) tears down the old rig and rebuilds it all in one pass. An owner
 * can be linked so that its character model's update event repaints the hand renderers with the
 * owner's body materials.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
[RequireComponent(typeof(ModelCombiner))]
public class AnimationDummy : MonoBehaviour
{
    /// <summary>
    /// Acts as an inspector toggle: because the component runs in edit mode, Update sees it, clears
    /// it and rebuilds once.
    /// </summary>
    public bool refresh;

    public GameObject rig;
    public GameObject rigModel;
    public GameObject handModel;
    public GameObject weaponModel;

    /// <summary>
    /// Filled on each Refresh from the instantiated hand model, and used later when owner body
    /// materials are reapplied.
    /// </summary>
    public List<SkinnedMeshRenderer> handRenderers;

    protected BaseCharacter _owner;

    // Armor
    public List<GameObject> addedParts;

    private void Start()
    {
    }


    void Update()
    {
        if (refresh)
        {
            refresh = false;
            Refresh();
        }
    }

    /// <summary>
    /// The order matters: the combiner is reset and the old rig destroyed before a fresh hand
    /// instance becomes the combiner's base model, and the other models are then merged onto it.
    /// </summary>
    public void Refresh()
    {
        ModelCombiner combiner = GetComponent<ModelCombiner>();
        combiner.Initialize();
        handRenderers.Clear();
        if (rig != null)
        {
            // DestroyImmediate is used because this also runs in edit mode, where deferred Destroy
            // is not allowed.
            DestroyImmediate(rig);
            rig = null;
        }

        rig = Instantiate(handModel.gameObject) as GameObject;
        handRenderers = new List<SkinnedMeshRenderer>(rig.GetComponentsInChildren<SkinnedMeshRenderer>());

        foreach (SkinnedMeshRenderer render in handRenderers)
        {
            // Critical to fix issue with DualSwords, might need to be tweaked if performance becomes a problem
            render.updateWhenOffscreen = true;
        }

        rig.transform.parent = transform;
        rig.name = "Rig Root";
        rig.AddComponent<AnimationEventHandler>();
        Util.InitializeTransform(rig);
        if (rig == null)
        {
            return;
        }

        combiner.baseModel = rig;
        // The renderer objects that AddModel returns for rigModel are destroyed at once, so none
        // of its meshes stay in the dummy.
        foreach (SkinnedMeshRenderer renderer in combiner.AddModel(rigModel))
        {
            DestroyImmediate(renderer.gameObject);
        }
        if (weaponModel != null)
        {
            AddModel(weaponModel);
        }
        // Bones are copied into the new rig for the rig model, then the weapon and then the hand
        // model, with the extra true flag on the last two.
        combiner.CopyBones(rigModel, rigModel, rig);
        if (weaponModel != null)
        {
            combiner.CopyBones(weaponModel, weaponModel, rig, true);
        }
        combiner.CopyBones(handModel, handModel, rig, true);

        foreach (GameObject part in addedParts)
        {
            AddModel(part);
        }

        Util.InitializeTransform(gameObject);
    }

    public List<SkinnedMeshRenderer> AddModel(GameObject prefab)
    {
        ModelCombiner combiner = GetComponent<ModelCombiner>();
        List<SkinnedMeshRenderer> instances = combiner.AddModel(prefab);
        return instances;
    }


    public void AddPart(GameObject part)
    {
        addedParts.Add(part);
        Refresh();
    }

    /// <summary>
    /// The handler is detached from the old owner before it is attached to the new one, so only the
    /// current owner's model events reach this dummy. Null clears the link.
    /// </summary>
    public void SetOwner(BaseCharacter owner)
    {
        if (_owner != null && _owner.characterModel != null)
        {
            _owner.characterModel.onModelUpdated -= OnCharacterModelUpdated;
        }

        _owner = owner;

        if (_owner != null && _owner.characterModel != null)
        {
            _owner.characterModel.onModelUpdated += OnCharacterModelUpdated;
        }
    }

    /// <summary>
    /// Repaints each hand renderer with the owner's body materials whenever the owner's character
    /// model reports an update.
    /// </summary>
    public void OnCharacterModelUpdated()
    {
        foreach (SkinnedMeshRenderer render in handRenderers)
        {
            _owner.characterModel.ApplyBodyMaterials(render);
        }
    }

    public void OnDestroy()
    {
        // Unhooks from the owner's event, so a destroyed dummy is not called back.
        SetOwner(null);
    }
}

/*
 * Builds and animates a character's visual model on top of a ModelCombiner. Awake runs Initialize,
 * which collects the limbs owned by this model and sets up the combiner. GenerateCharacter then
 * picks body and head prefabs from the character's race and sex, gathers their materials, and
 * chooses customizations from a CharacterAppearance or from seeded random picks. Every mutator
 * only calls UpdateModel to raise a dirty flag, and LateUpdate does one full rebuild per frame:
 * skin, hair and clothing tinting, armor addon meshes, hiding covered parts, and refreshing
 * colliders and renderers. Update drives the freeze effect, jaw, blinking and eye shader values,
 * and LateUpdate also turns the head toward a look target.
 */
using UnityEngine;
using Smooth;
using System.Collections.Generic;
using Pathfinding;

public class CharacterModel : MonoBehaviour
{
    /// <summary>
    /// Signature shared by onModelPreUpdate and onModelUpdated; both are plain field delegates and
    /// are checked for null before each call.
    /// </summary>
    public delegate void Callback();

    /// <summary>
    /// Fired by GenerateCharacter before the combiner is reset, and by every rebuild before the
    /// previous armor and added parts are removed.
    /// </summary>
    public Callback onModelPreUpdate;
    /// <summary>
    /// Fired at the end of each rebuild, after colliders and modelRenderers have been refreshed; it
    /// never fires when no ModelCombiner exists, because the rebuild returns first.
    /// </summary>
    public Callback onModelUpdated;

    public GameObject head = null;
    public bool rotateHeadOnly = false;

    /// <summary>
    /// When true and a ModelCombiner is present, Initialize detaches, deactivates and destroys
    /// every Renderer under this object.
    /// </summary>
    public bool deleteMeshesOnInitialize = true;

    [Space(10)]

    protected bool _initialized = false;
    /// <summary>
    /// Set by AssignCharacter. While null, generation uses an unseeded random and this object's own
    /// CharacterAppearance, the rebuild applies no equipment, and the head may turn toward any look
    /// target.
    /// </summary>
    protected BaseCharacter _character = null;

    /// <summary>
    /// LateUpdate keeps this bone's local X rotation at no less than 30 degrees times
    /// _mouthOpenAmount.
    /// </summary>
    public GameObject jaw;

    /// <summary>
    /// Looked up in Initialize. When it is null, SetHair and the rebuild do nothing, and
    /// GenerateCharacter only clears customizations.
    /// </summary>
    protected ModelCombiner _modelCombiner = null;

    public CharacterLimb rootLimb = null;

    /// <summary>
    /// Rebuilt on each model update to hold only colliders on this object's layer; UpdateIgnore
    /// moves them between that layer and "Ignore Raycast".
    /// </summary>
    protected List<Collider> _colliders = null;

    /// <summary>
    /// Limbs whose nearest CharacterModel ancestor is this one, so limbs of nested models are left
    /// out.
    /// </summary>
    protected List<CharacterLimb> _limbs;

    /// <summary>
    /// Materials of the first body renderer, in material order; index i here is the index passed to
    /// each armor's GetTexture(i).
    /// </summary>
    public List<Material> bodyMaterials = null;
    /// <summary>
    /// Every material of the head renderers; each rebuild tints them all with skinColor.
    /// </summary>
    public List<Material> faceMaterials = null;
    /// <summary>
    /// The material of the renderer whose name contains "Head", or of the face MeshRenderer; it
    /// carries hair, decal and clothes textures and the eye, blink and mouth shader values.
    /// </summary>
    public Material faceMaterial = null;

    /// <summary>
    /// Filled by GenerateCharacter; ApplyCustomizations applies each entry to this model in list
    /// order.
    /// </summary>
    public List<CharacterCustomization> customizations = null;
    /// <summary>
    /// Armor addon and added-model prefabs put into the combiner by a rebuild; the next rebuild
    /// removes each of them from the combiner first.
    /// </summary>
    protected List<GameObject> _addedParts = null;

    /// <summary>
    /// Prefabs currently combined as hair. SetHair replaces them, and rebuilds tint them, show them
    /// and hide them by coverage.
    /// </summary>
    public List<GameObject> hairParts = null;

    /// <summary>
    /// Either copied from a CharacterAppearance or drawn from the faction's skin colors; applied to
    /// face and body materials on rebuild.
    /// </summary>
    public Color skinColor = Color.white;
    public Color eyeColor = Color.white;

    public Color hairColor = Color.white;

    public Color faceDecalColor = Color.white;
    public Color bodyDecalColor = Color.white;

    /// <summary>
    /// Materials that receive the _frozen shader value; rebuilt on each model update from body,
    /// face, hair and armor meshes.
    /// </summary>
    protected List<Material> _materials = null;

    /// <summary>
    /// When set, faceMaterial comes from this object's MeshRenderer and no head prefab is combined.
    /// </summary>
    public GameObject face = null;

    /// <summary>
    /// Assigned before Initialize, these mark head or body as overridden, so race prefabs will not
    /// replace them in GenerateCharacter.
    /// </summary>
    public GameObject headPrefab = null;
    public GameObject bodyPrefab = null;

    /// <summary>
    /// Whether this model's colliders sit on the "Ignore Raycast" layer; changed only through
    /// IgnoreRays.
    /// </summary>
    protected bool _ignoreRays = false;

    /// <summary>
    /// Extra prefabs combined on every rebuild, whether or not a character is assigned; AddModel
    /// and RemoveModel edit this list.
    /// </summary>
    public List<GameObject> addedModels = null;

    /// <summary>
    /// The x value is driven by how far the smoothed look rotation lags behind the desired one;
    /// added to eyeOffset for _EyePosition.
    /// </summary>
    public Vector2 eyePosition = Vector2.zero;
    /// <summary>
    /// Small horizontal drift, regenerated each time eye_refocus runs out.
    /// </summary>
    public Vector2 eyeOffset = Vector2.zero;

    public List<Renderer> modelRenderers = null;

    protected GameObject _lookTarget = null;
    /// <summary>
    /// Smoothed world rotation that the head blends toward; it persists across frames so the head
    /// eases in rather than snapping.
    /// </summary>
    protected Quaternion _lookTargetRotation = Quaternion.identity;

    /// <summary>
    /// Degrees allowed around the head's current rotation: x limits yaw, y limits pitch.
    /// </summary>
    public Vector2 lookConstraints = new Vector2(70, 45);

    /// <summary>
    /// Euler offset pre-multiplied onto the desired look rotation before clamping.
    /// </summary>
    public Vector3 headRotationOffset = Vector3.zero;

    /// <summary>
    /// Blend weight from 0 to 1 between the animated head rotation and _lookTargetRotation; it
    /// ramps by _lookSpeed per second.
    /// </summary>
    protected float _lookAmount = 0.0f;
    protected float _lookSpeed = 0.0f;

    protected Vector3 _headRotation = Vector3.zero;

    /// <summary>
    /// Set when a body or head prefab is supplied from outside, so GenerateCharacter keeps it
    /// instead of the race default.
    /// </summary>
    protected bool _bodyOverriden = false;
    protected bool _headOverriden = false;

    protected Animation _characterAnimation = null;

    /// <summary>
    /// Eased from 0 to 1 over 0.25 s while mouthOpen is true, and back to 0 while it is false.
    /// </summary>
    protected float _mouthOpenAmount = 0.0f;

    /// <summary>
    /// Countdown to the next eye drift; eye_temp alternates between long and short holds.
    /// </summary>
    public float eye_refocus = 0.0f;
    public bool eye_temp = false;
    /// <summary>
    /// Forced true while the character sleeps; while set, the eyes stay shut and the blink timers
    /// are held.
    /// </summary>
    public bool eyesClosed;

    /// <summary>
    /// Toggled after each blink; while true, the next blink comes after a short gap, which makes a
    /// quick second blink.
    /// </summary>
    public bool doubleBlink;

    /// <summary>
    /// blinkTime counts down to the next blink; blinkDuration counts down the 0.05 s the eyes stay
    /// shut.
    /// </summary>
    public float blinkTime = 0.0f;
    public float blinkDuration = 0.0f;

    /// <summary>
    /// Last value written to _Blinking, so the shader is only updated when it changes.
    /// </summary>
    protected bool _blinking = false;

    public bool mouthOpen = false;

    /// <summary>
    /// Set by UpdateModel and consumed in LateUpdate, so many changes within one frame produce a
    /// single rebuild.
    /// </summary>
    protected bool _dirty = false;

    /// <summary>
    /// Freeze effect strength from 0 to 1, eased over 0.25 s in Update and written to every
    /// material in _materials.
    /// </summary>
    protected float _frozen = 0.0f;

    public virtual Animation GetAnimation()
    {
        return _characterAnimation;
    }

    /// <summary>
    /// Called from Awake. The material list and Animation lookup run on every call, but the rest
    /// runs only once, because of _initialized.
    /// </summary>
    public void Initialize()
    {
        _materials = new List<Material>();

        _characterAnimation = GetComponent<Animation>();

        if (_initialized)
        {
            return;
        }
        _initialized = true;

        _colliders = new List<Collider>();
        // GetComponentsInChildren also finds limbs inside nested CharacterModels, so the loop
        // below keeps only limbs whose closest CharacterModel is this one.
        _limbs = new List<CharacterLimb>(gameObject.GetComponentsInChildren<CharacterLimb>());

        for (int i = 0; i < _limbs.Count; i++)
        {
            if (_limbs[i].GetComponentInParent<CharacterModel>() != this)
            {
                _limbs.RemoveAt(i);
                // Stepping back after RemoveAt keeps the element that shifted into slot i from
                // being skipped.
                i--;
            }
        }

        _bodyOverriden = false;
        _headOverriden = false;

        if (headPrefab != null)
        {
            _headOverriden = true;
        }

        if (bodyPrefab != null)
        {
            _bodyOverriden = true;
        }

        _addedParts = new List<GameObject>();

        // Must come after _limbs is built, because UnRagdoll walks that list.
        UnRagdoll();

        _modelCombiner = GetComponent<ModelCombiner>();

        if (_modelCombiner != null)
        {
            // The combiner is initialized before any renderers are destroyed or any models are
            // added through it.
            _modelCombiner.Initialize();

            if (deleteMeshesOnInitialize)
            {
                foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>())
                {
                    // Destroy is deferred until the end of the frame, so the renderer is detached
                    // and deactivated first to drop it from the hierarchy right away.
                    renderer.transform.parent = null;
                    renderer.gameObject.SetActive(false);
                    Destroy(renderer.gameObject);
                }
            }
        }

        // Delay before the first blink; later delays are chosen in Update.
        blinkTime = UnityEngine.Random.Range(0.5f, 0.75f);
    }

    /// <summary>
    /// Replaces the body prefab and keeps it across GenerateCharacter. Only GenerateCharacter
    /// combines the body prefab, so the rebuild queued here does not swap the mesh by itself.
    /// </summary>
    public void OverrideBody(GameObject model)
    {
        bodyPrefab = model;
        _bodyOverriden = true;

        UpdateModel();
    }

    /// <summary>
    /// The prefab is combined, with bones copied to this object, on the next rebuild in LateUpdate.
    /// </summary>
    public void AddModel(GameObject model_prefab)
    {
        addedModels.Add(model_prefab);
        UpdateModel();
    }

    public void RemoveModel(GameObject model_prefab)
    {
        addedModels.Remove(model_prefab);
        UpdateModel();
    }

    /// <summary>
    /// Must run after Initialize, since it passes the character to every limb in _limbs.
    /// </summary>
    public void AssignCharacter(BaseCharacter character)
    {
        _character = character;

        foreach (CharacterLimb limb in _limbs)
        {
            limb.AssignCharacter(_character);
        }
    }

    /// <summary>
    /// Points the _HairTex texture of faceMaterial at the customization's texture and swaps every
    /// current hair prefab for its model, if it has one. faceMaterial must already be set, normally
    /// by GenerateCharacter.
    /// </summary>
    public void SetHair(CharacterCustomization customization)
    {
        if (_modelCombiner == null)
        {
            return;
        }

        faceMaterial.SetTexture("_HairTex", customization.texture);

        // Each hair prefab is taken out of the combiner before it leaves the list, so none stays
        // combined once it is untracked.
        while (hairParts.Count > 0)
        {
            _modelCombiner.RemoveModel(hairParts[0]);
            hairParts.RemoveAt(0);
        }

        if (customization.model != null)
        {
            _modelCombiner.AddModel(customization.model);
            hairParts.Add(customization.model);
        }
        UpdateModel();
    }

    /// <summary>
    /// Rebuilds the whole look from scratch: it resets the combiner, combines body and head,
    /// gathers materials, picks customizations and applies them. The result is drawn on the next
    /// LateUpdate.
    /// </summary>
    public void GenerateCharacter()
    {
        customizations.Clear();

        if (_modelCombiner == null)
        {
            return;
        }

        if (onModelPreUpdate != null)
        {
            onModelPreUpdate();
        }

        // Clears everything combined before, so body, head and hair are added again below.
        _modelCombiner.Reset();

        SeededRandom r = null;

        if (_character != null)
        {
            // Seeding from the character makes the same seed give the same colors and
            // customizations each time it is generated.
            r = new SeededRandom(_character.GetCharacterGenSeed());
        }
        else
        {
            r = new SeededRandom();
        }
           
        GameObject body = bodyPrefab;

        Texture2D body_texture = null;

        if (_character != null)
        {
            // Race and sex pick the body texture always, and the body prefab only when no override
            // was given.
            if(_character.female)
            {
                if (!_bodyOverriden)
                {
                    body = _character.characterRace.femaleBodyPrefab;
                }
                body_texture = _character.characterRace.femaleBodyTexture;
            }
            else
            {
                if (!_bodyOverriden)
                {   
                    body = _character.characterRace.maleBodyPrefab;
                }
                body_texture = _character.characterRace.maleBodyTexture;
            }
        }

        bodyMaterials = new List<Material>();
        faceMaterials = new List<Material>();

        if (body != null)
        {
            // The first renderer returned for the body prefab is treated as the body mesh;
            // bodyMaterials gets one entry per shared material, in the same order.
            SkinnedMeshRenderer body_mesh = _modelCombiner.AddModel(body)[0];

            int mat_count = body_mesh.sharedMaterials.Length;

            for (int i = 0; i < mat_count; i++)
            {
                body_mesh.materials[i] = (Material)Instantiate(body_mesh.sharedMaterials[i]);

                bodyMaterials.Add(body_mesh.materials[i]);
            }
        }

        // The chosen prefab is stored so that rebuilds can find its combined renderers again, for
        // showing them, hiding them for Replace armor, and ear hiding.
        bodyPrefab = body;

        if (body_texture != null)
        {
            // The race texture goes into _MainTex on the first body material only.
            bodyMaterials[0].SetTexture("_MainTex", body_texture);
        }

        if (_character != null && !_headOverriden)
        {
            headPrefab = _character.characterRace.headPrefab;            
        }

        // The face comes from one of three sources: an explicit face object, a separate head
        // prefab added to the combiner, or head renderers already inside the body prefab. A
        // renderer whose name contains "Head" gives faceMaterial, the last one found wins, and
        // every renderer's materials go into faceMaterials.
        if (face != null)
        {
            faceMaterial = face.GetComponent<MeshRenderer>().material;
        }
        else if(headPrefab != null)
        {
            foreach (SkinnedMeshRenderer rend in _modelCombiner.AddModel(headPrefab))
            {
                if (rend.gameObject.name.Contains("Head"))
                {
                    faceMaterial = rend.material;
                }
                foreach (Material mat in rend.materials)
                {
                    faceMaterials.Add(mat);
                }
            }
        }
        else
        {
            foreach (SkinnedMeshRenderer rend in _modelCombiner.GetAddedParts(body))
            {
                if (rend.gameObject.name.Contains("Head"))
                {
                    faceMaterial = rend.material;
                }
                foreach (Material mat in rend.materials)
                {
                    faceMaterials.Add(mat);
                }
            }
        }

        // An assigned character supplies its appearance; without one, a CharacterAppearance on
        // this object is used.
        CharacterAppearance app = null;

        if (_character != null)
        {
            app = _character.GetAppearance();
        }
        else
        {
            app = GetComponent<CharacterAppearance>();
        }

        // Random picks happen only when there is no appearance and a character exists. With
        // neither, customizations stays empty apart from global overrides.
        if (app == null)
        {
            if (_character != null)
            {
                ContextTagQuery character_tag_query = _character.GetContextTagQuery();

                if (_character.characterRace.useFactionSkinColor)
                { 
                    skinColor = Util.GetRandom(_character.GetFaction().skinColors, r);
                }
                if (_character.characterRace.useFactionHairColor)
                {
                    hairColor = Util.GetRandom(_character.GetFaction().hairColors, r);
                }

                List<CharacterCustomization> custom_list = null;
                bool ignore_context = false;

                // A faction pool restricts the choices and sets ignore_context, which is passed to
                // GetValidCustomizations together with the tag query.
                if (_character.characterRace.useFactionCustomizations && _character.faction.customizationPool.Count > 0)
                {
                    custom_list = new List<CharacterCustomization>();

                    custom_list = _character.faction.customizationPool;

                    ignore_context = true;
                }

                // Slots 0 to 5 are cast to CustomizationSlot. Each slot with at least one valid
                // option gets one pick, drawn from r so the result follows the seed.
                for (int i = 0; i < 6; i++)
                {
                    List<CharacterCustomization> valid_customizations = CustomizationManager.GetInstance().GetValidCustomizations((CharacterCustomization.CustomizationSlot)i, character_tag_query, custom_list, ignore_context);

                    if (valid_customizations.Count > 0)
                    {
                        customizations.Add(Util.GetRandom(valid_customizations, r));
                    }
                }
            }
        }
        else
        {
            // An appearance supplies both the customizations and all five colors directly.
            customizations.AddRange(app.customizations);
            skinColor = app.skinColor;
            hairColor = app.hairColor;
            bodyDecalColor = app.bodyDecalColor;
            eyeColor = app.eyeColor;
            faceDecalColor = app.faceDecalColor;
        }

        ApplyCustomizations();

        UpdateModel();
    }

    /// <summary>
    /// Global customizationOverrides are appended after the chosen entries and therefore applied
    /// last; each entry's Apply receives this model.
    /// </summary>
    public void ApplyCustomizations()
    {
        if(Globals.GetInstance().customizationOverrides.Count > 0)
        {
            customizations.AddRange(Globals.GetInstance().customizationOverrides);
        }

        foreach (CharacterCustomization o in customizations)
        {
            o.Apply(this);
        }

        UpdateModel();
    }

    /// <summary>
    /// Only marks the model dirty; the rebuild runs in LateUpdate.
    /// </summary>
    public void UpdateModel()
    {
        _dirty = true;
    }

    /// <summary>
    /// Rebuild run from LateUpdate. It strips last frame's addons, recolors skin, decals and hair,
    /// lays clothing textures onto the body materials, re-shows base parts, adds armor and pouch
    /// addon meshes, hides whatever each coverage mode covers, re-adds extra models, and finally
    /// refreshes colliders and renderers.
    /// </summary>
    protected void _UpdateModel()
    {
        if (_modelCombiner == null)
        {
            return;
        }

        _materials = new List<Material>();

        if (onModelPreUpdate != null)
        {
            onModelPreUpdate();
        }

        // Removes the armor addons and extra models combined by the previous rebuild, so equipment
        // that was taken off disappears.
        foreach (GameObject part in _addedParts)
        {
            _modelCombiner.RemoveModel(part);
        }

        if (faceMaterial != null)
        {
            if (faceMaterial.HasProperty("_ClothesTex"))
            {
                // The head clothes texture is cleared here and set again below only when head
                // armor provides one.
                faceMaterial.SetTexture("_ClothesTex", null);
            }

            if (faceMaterial.HasProperty("_DecalTex"))
            {
                // With no decal texture, a clear decal color keeps the face from drawing a
                // leftover tint.
                if (faceMaterial.GetTexture("_DecalTex") == null)
                {
                    faceMaterial.SetColor("_DecalColor", Color.clear);
                }
                else
                {
                    faceMaterial.SetColor("_DecalColor", faceDecalColor);
                }
            }

            foreach (Material m in faceMaterials)
            {
                m.color = skinColor;
            }
        }

        if (bodyMaterials != null)
        {
            foreach (Material bodyMaterial in bodyMaterials)
            {
                if (bodyMaterial.HasProperty("_DecalTex") && bodyMaterial.HasProperty("_DecalColor"))
                {
                    // A material whose name contains "Hands" never shows the body decal color.
                    if (bodyMaterial.GetTexture("_DecalTex") == null || bodyMaterial.name.Contains("Hands"))
                    {
                        bodyMaterial.SetColor("_DecalColor", Color.clear);
                    }
                    else
                    {
                        bodyMaterial.SetColor("_DecalColor", bodyDecalColor);
                    }
                }

                bodyMaterial.color = skinColor;
            }
        }

        _materials.AddRange(bodyMaterials);
        _materials.AddRange(faceMaterials);

        if (faceMaterial != null)
        {
            faceMaterial.SetColor("_HairColor", hairColor);
        }

        // Hair meshes are tinted on the renderer material of each combined hair part.
        foreach (GameObject part in hairParts)
        {
            foreach (SkinnedMeshRenderer hair_mesh in _modelCombiner.GetAddedParts(part))
            {
                hair_mesh.material.color = hairColor;
            }
        }

        // Both clothing layers are cleared on every body material, so armor that was removed since
        // the last rebuild leaves no texture behind.
        for (int i = 0; i < bodyMaterials.Count; i++)
        {
            Material mat = bodyMaterials[i];

            mat.SetTexture("_ClothesTex", null);
            mat.SetColor("_ClothesColor", Color.clear);

            mat.SetTexture("_Clothes2Tex", null);
            mat.SetColor("_Clothes2Color", Color.clear);
        }

        if (_character != null)
        {
            // A Body-slot armor fills _ClothesTex on every body material with its texture for that
            // index, and torso and legs are then ignored.
            BaseArmor full_suit = _character.GetEquipmentInSlot(EquipSlot.Body) as BaseArmor;
            BaseArmor primary_armor = null;
            BaseArmor secondary_armor = null;

            if (full_suit != null)
            {
                for (int i = 0; i < bodyMaterials.Count; i++)
                {
                    Material mat = bodyMaterials[i];

                    mat.SetTexture("_ClothesTex", full_suit.GetTexture(i));
                    mat.SetColor("_ClothesColor", Color.white);
                }
            }
            else
            {
                BaseArmor torso = _character.GetEquipmentInSlot(EquipSlot.Torso) as BaseArmor;
                BaseArmor legs = _character.GetEquipmentInSlot(EquipSlot.Legs) as BaseArmor;

                primary_armor = torso;
                secondary_armor = legs;

                // The piece with the higher sortPriority becomes primary and goes to _Clothes2Tex,
                // and the other goes to _ClothesTex. Example: torso 1, legs 2 gives a CompareTo
                // below 0, so legs are primary.
                if (torso != null && legs != null && torso.sortPriority.CompareTo(legs.sortPriority) < 0)
                {
                    primary_armor = legs;
                    secondary_armor = torso;
                }

                for (int i = 0; i < bodyMaterials.Count; i++)
                {
                    Material mat = bodyMaterials[i];

                    if (primary_armor != null)
                    {
                        mat.SetTexture("_Clothes2Tex", primary_armor.GetTexture(i));
                        mat.SetColor("_Clothes2Color", Color.white);
                    }

                    if (secondary_armor != null)
                    {
                        mat.SetTexture("_ClothesTex", secondary_armor.GetTexture(i));
                        mat.SetColor("_ClothesColor", Color.white);
                    }
                }
            }

            // Head, body and hair renderers are switched back on because a previous rebuild may
            // have hidden them for coverage.
            if (headPrefab != null)
            {
                foreach (SkinnedMeshRenderer rend in _modelCombiner.GetAddedParts(headPrefab))
                {
                    rend.gameObject.SetActive(true);
                }
            }

            if(bodyPrefab != null)
            {
                foreach (SkinnedMeshRenderer rend in _modelCombiner.GetAddedParts(bodyPrefab))
                {
                    rend.gameObject.SetActive(true);
                }
            }

            if (hairParts.Count > 0)
            {
                foreach (GameObject part in hairParts)
                {
                    foreach (SkinnedMeshRenderer hair_mesh in _modelCombiner.GetAddedParts(part))
                    {
                        hair_mesh.gameObject.SetActive(true);
                        // Hair materials are collected here so the freeze effect reaches them.
                        _materials.AddRange(hair_mesh.materials);
                    }
                }
            }

            for (int i = 0; i < _limbs.Count; i++)
            {
                CharacterLimb limb = _limbs[i];

                // A broken limb named "head" hides every hair mesh.
                if (limb.IsBroken() && limb.limbName == "head")
                {
                    foreach (GameObject part in hairParts)
                    {
                        foreach (SkinnedMeshRenderer hair_mesh in _modelCombiner.GetAddedParts(part))
                        {
                            hair_mesh.gameObject.SetActive(false);
                        }
                    }
                }
            }

            full_suit = null;

            if (_character != null)
            {
                full_suit = _character.GetEquipmentInSlot(EquipSlot.Body) as BaseArmor;
            }

            if (full_suit != null)
            {
                List<ModelAddon> full_body_addons = full_suit.GetArmorAddons(_character);

                foreach (ModelAddon addon in full_body_addons)
                {
                    // A texture override replaces the addon's main texture; otherwise
                    // useBodyMaterial gives it the body materials, so it shares skin color and
                    // clothing layers.
                    foreach (SkinnedMeshRenderer spawned_armor_mesh in _modelCombiner.AddModel(addon.modelPrefab))
                    {
                        if (addon.textureOverride != null)
                        {
                            spawned_armor_mesh.material.mainTexture = addon.textureOverride;
                        }
                        else if (addon.useBodyMaterial)
                        {
                            ApplyBodyMaterials(spawned_armor_mesh);
                        }

                        _materials.AddRange(spawned_armor_mesh.materials);
                    }

                    // Recorded so the next rebuild removes this addon from the combiner.
                    _addedParts.Add(addon.modelPrefab);
                }

                // Replace coverage hides every combined body renderer, leaving only the addon
                // meshes.
                if (full_suit.coverageMode == BaseArmor.ArmorCoverageMode.Replace && bodyPrefab != null)
                {
                    foreach (SkinnedMeshRenderer body_mesh in _modelCombiner.GetAddedParts(bodyPrefab))
                    {
                        body_mesh.gameObject.SetActive(false);
                    }
                }
            }

            // In the full-suit case both of these are null. Otherwise secondary addons are
            // combined before primary ones.
            if (secondary_armor != null)
            {
                full_suit = secondary_armor;

                if (full_suit != null)
                {
                    List<ModelAddon> full_body_addons = full_suit.GetArmorAddons(_character);

                    foreach (ModelAddon addon in full_body_addons)
                    {
                        foreach (SkinnedMeshRenderer spawned_armor_mesh in _modelCombiner.AddModel(addon.modelPrefab))
                        {
                            if (addon.textureOverride != null)
                            {
                                spawned_armor_mesh.material.mainTexture = addon.textureOverride;
                            }
                            else if (addon.useBodyMaterial)
                            {
                                ApplyBodyMaterials(spawned_armor_mesh);
                            }
                            _materials.AddRange(spawned_armor_mesh.materials);
                        }

                        _addedParts.Add(addon.modelPrefab);
                    }

                    if (full_suit.coverageMode == BaseArmor.ArmorCoverageMode.Replace && bodyPrefab != null)
                    {
                        foreach (SkinnedMeshRenderer body_mesh in _modelCombiner.GetAddedParts(bodyPrefab))
                        {
                            body_mesh.gameObject.SetActive(false);
                        }
                    }
                }
            }

            if (primary_armor != null)
            {
                full_suit = primary_armor;

                if (full_suit != null)
                {
                    List<ModelAddon> full_body_addons = full_suit.GetArmorAddons(_character);

                    foreach (ModelAddon addon in full_body_addons)
                    {
                        foreach (SkinnedMeshRenderer spawned_armor_mesh in _modelCombiner.AddModel(addon.modelPrefab))
                        {
                            if (addon.textureOverride != null)
                            {
                                spawned_armor_mesh.material.mainTexture = addon.textureOverride;
                            }
                            else if (addon.useBodyMaterial)
                            {
                                ApplyBodyMaterials(spawned_armor_mesh);
                            }
                            _materials.AddRange(spawned_armor_mesh.materials);
                        }

                        _addedParts.Add(addon.modelPrefab);
                    }

                    if (full_suit.coverageMode == BaseArmor.ArmorCoverageMode.Replace && bodyPrefab != null)
                    {
                        foreach (SkinnedMeshRenderer body_mesh in _modelCombiner.GetAddedParts(bodyPrefab))
                        {
                            body_mesh.gameObject.SetActive(false);
                        }
                    }
                }
            }

            full_suit = null;

            if (_character != null)
            {
                full_suit = _character.GetEquipmentInSlot(EquipSlot.Head) as BaseArmor;
            }

            if (full_suit != null)
            {
                // Head armor puts its first clothes texture into the face material's _ClothesTex,
                // if the shader has that slot.
                if(full_suit.clothesTextures.Count > 0 && faceMaterial != null && faceMaterial.HasProperty("_ClothesTex"))
                {
                    faceMaterial.SetTexture("_ClothesTex", full_suit.clothesTextures[0]);
                }

                List<ModelAddon> full_head_addons = full_suit.GetArmorAddons(_character);

                foreach (ModelAddon addon in full_head_addons)
                {
                    foreach (SkinnedMeshRenderer spawned_armor_mesh in _modelCombiner.AddModel(addon.modelPrefab))
                    {
                        if (addon.textureOverride != null)
                        {
                            spawned_armor_mesh.material.mainTexture = addon.textureOverride;
                        }
                        _materials.AddRange(spawned_armor_mesh.materials);
                    }

                    _addedParts.Add(addon.modelPrefab);
                }      
                        
                // Cover hides all hair, CoverTop and CoverTopEars hide only hair meshes whose name
                // contains "Upper", and Replace hides the head and all hair.
                if(full_suit.coverageMode == BaseArmor.ArmorCoverageMode.Cover)
                {
                    if (hairParts.Count > 0)
                    {
                        foreach (GameObject part in hairParts)
                        {
                            foreach (SkinnedMeshRenderer hair_mesh in _modelCombiner.GetAddedParts(part))
                            {
                                hair_mesh.gameObject.SetActive(false);
                            }
                        }
                    }
                }
                else if (full_suit.coverageMode == BaseArmor.ArmorCoverageMode.CoverTop ||
                         full_suit.coverageMode == BaseArmor.ArmorCoverageMode.CoverTopEars)
                {
                    if (hairParts.Count > 0)
                    {
                        foreach (GameObject part in hairParts)
                        {
                            foreach (SkinnedMeshRenderer hair_mesh in _modelCombiner.GetAddedParts(part))
                            {
                                if(hair_mesh.gameObject.name.Contains("Upper"))
                                {
                                    hair_mesh.gameObject.SetActive(false);
                                }
                            }
                        }
                    }
                }
                else if (full_suit.coverageMode == BaseArmor.ArmorCoverageMode.Replace)
                {
                    if(headPrefab != null)
                    {
                        foreach (SkinnedMeshRenderer rend in _modelCombiner.GetAddedParts(headPrefab))
                        {
                            rend.gameObject.SetActive(false);
                        }
                    }

                    if (hairParts.Count > 0)
                    {
                        foreach (GameObject part in hairParts)
                        {
                            foreach (SkinnedMeshRenderer hair_mesh in _modelCombiner.GetAddedParts(part))
                            {
                                hair_mesh.gameObject.SetActive(false);
                            }
                        }
                    }
                }

                // These modes also hide the renderer named exactly "Ears", looked up in the head
                // prefab or, when there is none, in the body prefab.
                if(full_suit.coverageMode == BaseArmor.ArmorCoverageMode.CoverTopEars ||
                   full_suit.coverageMode == BaseArmor.ArmorCoverageMode.CoverEars || 
                   full_suit.coverageMode == BaseArmor.ArmorCoverageMode.Cover)
                {
                    if (headPrefab != null)
                    {
                        foreach (SkinnedMeshRenderer rend in _modelCombiner.GetAddedParts(headPrefab))
                        {
                            if (rend.gameObject.name == "Ears")
                            {
                                rend.gameObject.SetActive(false);
                            }
                        }
                    }
                    else
                    {
                        foreach (SkinnedMeshRenderer rend in _modelCombiner.GetAddedParts(bodyPrefab))
                        {
                            if (rend.gameObject.name == "Ears")
                            {
                                rend.gameObject.SetActive(false);
                            }
                        }
                    }
                }
            }

            if (_character != null)
            {
                foreach (BaseEquipment equipment in _character.GetEquippedItems())
                {
                    // Pouch and misc items add their addon meshes, using only texture overrides
                    // and never body materials, and they can hide upper hair and ears just as head
                    // armor does.
                    if (equipment.GetEquipSlot() == EquipSlot.FrontPouch ||
                       equipment.GetEquipSlot() == EquipSlot.SidePouch ||
                       equipment.GetEquipSlot() == EquipSlot.BackPouch ||
                       equipment.GetEquipSlot() == EquipSlot.Misc)
                    {
                        full_suit = equipment as BaseArmor;

                        if (full_suit != null)
                        {
                            List<ModelAddon> full_body_addons = full_suit.GetArmorAddons(_character);

                            foreach (ModelAddon addon in full_body_addons)
                            {
                                foreach (SkinnedMeshRenderer spawned_armor_mesh in _modelCombiner.AddModel(addon.modelPrefab))
                                {
                                    if (addon.textureOverride != null)
                                    {
                                        spawned_armor_mesh.material.mainTexture = addon.textureOverride;
                                    }
                                    _materials.AddRange(spawned_armor_mesh.materials);
                                }

                                _addedParts.Add(addon.modelPrefab);
                            }

                            if (full_suit.coverageMode == BaseArmor.ArmorCoverageMode.CoverTop ||
                               full_suit.coverageMode == BaseArmor.ArmorCoverageMode.CoverTopEars)
                            {
                                if (hairParts.Count > 0)
                                {
                                    foreach (GameObject part in hairParts)
                                    {
                                        foreach (SkinnedMeshRenderer hair_mesh in _modelCombiner.GetAddedParts(part))
                                        {
                                            if (hair_mesh.gameObject.name.Contains("Upper"))
                                            {
                                                hair_mesh.gameObject.SetActive(false);
                                            }
                                        }
                                    }
                                }
                            }

                            if (full_suit.coverageMode == BaseArmor.ArmorCoverageMode.CoverTopEars ||
                               full_suit.coverageMode == BaseArmor.ArmorCoverageMode.CoverEars)
                            {
                                foreach (SkinnedMeshRenderer rend in _modelCombiner.GetAddedParts(headPrefab))
                                {
                                    if(rend.gameObject.name == "Ears")
                                    {
                                        rend.gameObject.SetActive(false);
                                    }
                                }
                            }
                        }
                    }                      
                }
            }
        }

        foreach (GameObject part in addedModels)
        {
            // Bones are copied onto this object before the part is combined; each part is recorded
            // for removal on the next rebuild.
            _modelCombiner.CopyBones(part, part, gameObject, true);
            _modelCombiner.AddModel(part);
            _addedParts.Add(part);
        }

        bool ignore_rays = _ignoreRays;
        // Colliders are first returned to this object's layer, so that ones hidden on "Ignore
        // Raycast" pass the layer filter below; the saved setting is then restored on the new
        // list.
        IgnoreRays(false);
        _colliders = new List<Collider>(GetComponentsInChildren<Collider>());
        for(int i = 0; i < _colliders.Count; i++)
        {
            if(_colliders[i].gameObject.layer != gameObject.layer)
            {
                _colliders.RemoveAt(i);
                i--;
            }
        }
        IgnoreRays(ignore_rays);

        // Refreshed after every combine, so it reflects the renderers that exist now.
        modelRenderers = new List<Renderer>(GetComponentsInChildren<Renderer>());

        if (onModelUpdated != null)
        {
            onModelUpdated();
        }
    }

    /// <summary>
    /// Copies body materials into the target by index, up to the shorter of the two arrays; for
    /// example, with 3 target slots and 2 body materials, slots 0 and 1 are replaced and slot 2
    /// keeps its own material. The array is written back because Renderer.materials returns a copy.
    /// </summary>
    public void ApplyBodyMaterials(SkinnedMeshRenderer target)
    {
        Material[] mats = target.materials;

        for (int i = 0; i < mats.Length; i++)
        {
            if (i >= bodyMaterials.Count)
            {
                break;
            }

            mats[i] = bodyMaterials[i];
        }

        target.materials = mats;
    }

    /// <summary>
    /// Needs _colliders to be built, which Initialize does. Destroyed or null colliders are
    /// skipped.
    /// </summary>
    public void UpdateIgnore()
    {
        int layer = gameObject.layer;

        if (_ignoreRays)
        {
            layer = LayerMask.NameToLayer("Ignore Raycast");
        }

        for(int i = 0; i < _colliders.Count; i++)
        {
            Collider col = _colliders[i];

            if(col != null)
            {
                col.gameObject.layer = layer;
            }
        }
    }

    public void IgnoreRays(bool ignore)
    {
        _ignoreRays = ignore;
        UpdateIgnore();
    }

    //We want to make sure the model is setup before it
    //gets updated by anything
    public void Awake()
    {        
        Initialize();
    }

    /// <summary>
    /// Makes the root Rigidbody, if there is one, kinematic and returns every non-null limb to its
    /// animated state.
    /// </summary>
    public void UnRagdoll()
    {
        if (GetComponent<Rigidbody>() != null)
        {
            GetComponent<Rigidbody>().isKinematic = true;
        }

        foreach (CharacterLimb limb in _limbs)
        {
            if (limb != null)
            {
                limb.UnRagdoll();
            }
        }
    }

    /// <summary>
    /// Stops and disables the Animation before the limbs go to ragdoll; the root Rigidbody is left
    /// unchanged.
    /// </summary>
    public void Ragdoll()
    {
        if (_characterAnimation != null)
        {
            _characterAnimation.Stop();
            _characterAnimation.enabled = false;
        }

        foreach (CharacterLimb limb in _limbs)
        {
            if (limb != null)
            {
                limb.Ragdoll();
            }
        }
    }

    public void LateUpdate()
    {
        if (_dirty)
        {
            // The flag is cleared before the rebuild, so a rebuild that calls UpdateModel again is
            // picked up next frame.
            _dirty = false;
            _UpdateModel();
        }

        if (jaw != null)
        {
            Vector3 fixed_rot = jaw.transform.localRotation.eulerAngles;
            // Max keeps the animated angle when it is already wider; for example, an open amount
            // of 0.5 gives at least 15 degrees.
            jaw.transform.localRotation = Quaternion.Euler(Mathf.Max(30 * _mouthOpenAmount, fixed_rot.x), fixed_rot.y, fixed_rot.z);
        }

        if (_character == null || _character.IsAlive())
        {
            if (_lookAmount > 0 || _lookTarget != null)
            {
                foreach (CharacterLimb limb in _limbs)
                {
                    if (limb.limbName == "head")
                    {
                        bool looking = false;

                        if(_lookTarget != null)
                        {
                            // Only a character-less model or an Enemy out of combat turns its
                            // head. Other characters with a target fall through to the easing-out
                            // branch below.
                            if(_character == null || (_character is Enemy && !(_character as Enemy).IsInCombat()))
                            {
                                Quaternion desired_rotation = Quaternion.LookRotation(_lookTarget.transform.position - limb.transform.position, Vector3.up);

                                desired_rotation = Quaternion.Euler(headRotationOffset) * desired_rotation;

                                Vector3 angles = desired_rotation.eulerAngles;

                                // Clamps yaw to within lookConstraints.x degrees of the head's
                                // current yaw; for example, at head yaw 90 with x = 70, the range
                                // is 20 to 160.
                                angles.y = Util.ClampAngle(angles.y, limb.transform.rotation.eulerAngles.y - lookConstraints.x, limb.transform.rotation.eulerAngles.y + lookConstraints.x);
                                angles.x = Util.ClampAngle(angles.x, limb.transform.rotation.eulerAngles.x - lookConstraints.y, limb.transform.rotation.eulerAngles.x + lookConstraints.y);

                                // Eases toward the clamped rotation at 8 times deltaTime per frame
                                // instead of snapping to it.
                                _lookTargetRotation = Quaternion.Slerp(_lookTargetRotation, Quaternion.Euler(angles), 8 * Time.deltaTime);

                                // The remaining yaw gap, divided by 100 and clamped to ±0.45,
                                // shifts the eyes toward the target; for example, a 30 degree gap
                                // gives 0.3.
                                eyePosition.x = Mathf.Clamp(Mathf.DeltaAngle(_lookTargetRotation.eulerAngles.y, desired_rotation.eulerAngles.y) / 100, -0.45f, 0.45f);

                                if (_lookAmount < 1.0f)
                                {
                                    _lookAmount += Time.deltaTime * _lookSpeed;

                                    if (_lookAmount > 1.0f)
                                    {
                                        _lookAmount = 1.0f;
                                    }
                                }

                                looking = true;
                            }
                        }

                        if (!looking)
                        {
                            eyePosition.x = 0;
                            _lookAmount -= Time.deltaTime * _lookSpeed;

                            if (_lookAmount < 0)
                            {
                                _lookAmount = 0;
                            }
                        }

                        // Runs after animation in LateUpdate, so this blend overrides the animated
                        // head pose for the frame.
                        limb.transform.rotation = Quaternion.Slerp(limb.transform.rotation, _lookTargetRotation, _lookAmount);
                    }
                }
            }
        }
    }

    protected void _ApplyCharacterEffects(Material material)
    {
        // The frozen value is written only when a character is assigned.
        if (_character != null)
        {
            material.SetFloat("_frozen", _frozen);
        }
    }

    /// <summary>
    /// look_speed is the per-second rate of _lookAmount; for example, 2 reaches a full blend in 0.5
    /// s.
    /// </summary>
    public void StartLooking(GameObject look_target, float look_speed)
    {
        _lookTarget = look_target;
        _lookSpeed = look_speed;
    }

    public void StopLooking()
    {
        // The head eases back at the last look speed, as LateUpdate lowers _lookAmount.
        _lookTarget = null;
    }

    public List<GameObject> GetAddedParts()
    {
        // Returns the live list, which each rebuild changes.
        return _addedParts;
    }

    public GameObject GetLookTarget()
    {
        return _lookTarget;
    }

    public void Update()
    {
        // Runs whenever there is no dungeon or the world is not paused.
        if(Globals.GetInstance().GetDungeon() == null || !Globals.GetInstance().GetWorldPaused())
        {
            bool dirty = false;

            //Handle character effects
            if (_character != null)
            {
                if (_character.IsFrozen())
                {
                    if (_frozen < 1.0f)
                    {
                        _characterAnimation.enabled = false;
                        // deltaTime / 0.25 makes a full freeze or thaw take 0.25 s. The animation
                        // is off while freezing and back on while thawing.
                        _frozen = Mathf.MoveTowards(_frozen, 1.0f, Time.deltaTime / 0.25f);
                        dirty = true;
                    }
                }
                else if (_frozen > 0.0f)
                {
                    _characterAnimation.enabled = true;
                    _frozen = Mathf.MoveTowards(_frozen, 0.0f, Time.deltaTime / 0.25f);
                    dirty = true;
                }
            }

            if (dirty)
            {
                // Materials are updated only on frames where _frozen changed.
                foreach (Material mat in _materials)
                {
                    _ApplyCharacterEffects(mat);
                }
            }

            if (_character != null && _character.IsFrozen())
            {
                // While the character is frozen, jaw, blinking and eye motion all stop.
                return;
            }

            if (jaw != null)
            {
                if (mouthOpen)
                {
                    _mouthOpenAmount = Mathf.MoveTowards(_mouthOpenAmount, 1.0f, Time.deltaTime / 0.25f);
                }
                else
                {
                    _mouthOpenAmount = Mathf.MoveTowards(_mouthOpenAmount, 0.0f, Time.deltaTime / 0.25f);
                }
            }

            if (faceMaterial != null)
            {
                bool blink = _blinking;

                if(_character != null && _character.sleeping)
                {
                    eyesClosed = true;
                }

                if (eyesClosed)
                {
                    // Closed eyes hold the blink and reset the timers, so normal blinking resumes
                    // 1 to 1.75 s after the eyes open.
                    blink = true;
                    blinkDuration = 0;
                    blinkTime = UnityEngine.Random.Range(1.0f, 1.75f);
                }
                else
                {
                    if (blinkDuration > 0)
                    {
                        blinkDuration -= Time.deltaTime;
                        blink = true;

                        if (blinkDuration <= 0)
                        {
                            blinkDuration = 0;

                            // Each finished blink toggles doubleBlink, and a toggle to true is
                            // undone half the time. A quick second blink follows after 0.2 to 0.3
                            // s, and the next toggle turns it off again, giving a 1 to 1.75 s gap.
                            doubleBlink = !doubleBlink;

                            if (doubleBlink && UnityEngine.Random.Range(0.0f, 1.0f) < 0.5f)
                            {
                                doubleBlink = !doubleBlink;
                            }

                            if (doubleBlink)
                            {
                                blinkTime = UnityEngine.Random.Range(0.2f, 0.3f);
                            }
                            else
                            {
                                blinkTime = UnityEngine.Random.Range(1.0f, 1.75f);
                            }
                        }
                    }

                    if (blinkTime > 0)
                    {
                        blink = false;
                        blinkTime -= Time.deltaTime;

                        // When the wait runs out, the eyes close for 0.05 s.
                        if (blinkTime <= 0)
                        {
                            blinkDuration = 0.05f;
                        }
                    }
                }

                if (eye_refocus > 0.0f)
                {
                    eye_refocus -= Time.deltaTime;
                }
                else
                {
                    // Offset x is sin(time*10)*0.1, so it stays between -0.1 and 0.1; holds
                    // alternate between 0.25 to 0.5 s and 0.05 to 0.1 s.
                    eyeOffset = new Vector2(Mathf.Sin(Time.time * 10) * 0.1f, 0);

                    eye_temp = !eye_temp;
                    if (eye_temp)
                    {
                        eye_refocus = UnityEngine.Random.Range(0.25f, 0.5f);
                    }
                    else
                    {
                        eye_refocus = UnityEngine.Random.Range(0.05f, 0.1f);
                    }
                }

                faceMaterial.SetVector("_EyePosition", eyePosition + eyeOffset);

                if (blink != _blinking)
                {
                    _blinking = blink;
                    if (_blinking)
                    {
                        faceMaterial.SetFloat("_Blinking", 1);
                    }
                    else
                    {
                        faceMaterial.SetFloat("_Blinking", 0);
                    }
                }

                // _MouthOpen follows the bool directly each frame; the eased _mouthOpenAmount only
                // drives the jaw bone.
                if (mouthOpen)
                {
                    faceMaterial.SetFloat("_MouthOpen", 1);
                }
                else
                {
                    faceMaterial.SetFloat("_MouthOpen", 0);
                }
            }
        }
    }

    public BaseCharacter GetCharacter()
    {
        return _character;
    }

    public ModelCombiner GetModelCombiner()
    {
        return _modelCombiner;
    }

    public List<CharacterLimb> GetLimbs()
    {
        return _limbs;
    }
}

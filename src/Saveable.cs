/*
 * Persists scene objects across saves and area changes. Each Saveable owns a SaveableData record,
 * created by an overridden CreateSaveableData, which is keyed by identifierName in
 * Globals.saveData and listed per area in AreaSaveData. Initialize links an object to its stored
 * record, and it destroys the object when the record says it was destroyed, belongs to another
 * area during deserialization, or is already used by another live object. SaveableData.Deserialize
 * finds or recreates the object that a record describes, then applies the subclass's
 * DeserializeData once per object. SaveableRigidbody is one such subclass and stores a pose.
 */
using UnityEngine;

/// <summary>
/// Holds the save records that belong to one area; Saveable.SetArea fills it.
/// </summary>
public class AreaSaveData
{
    public AreaSaveData()
    {
        this.data = new System.Collections.Generic.List<SaveableData>();
    }

    public System.Collections.Generic.List<SaveableData> data;
}

public class SaveableData
{
    public SaveableData()
    {
        this.identifierName = string.Empty;
        this.prefabName = string.Empty;
    }

    /// <summary>
    /// Set when the object is destroyed outside a loading screen, after which Initialize destroys
    /// any new instance with the same identifier.
    /// </summary>
    public bool destroyed = false;
    public string identifierName = string.Empty;
    public string prefabName = string.Empty;
    public string areaName = string.Empty;

    public Saveable Deserialize(Dungeon context)
    {
        Saveable found_saveable = null;
        foreach(Saveable saveable in context.GetSaveables())
        {
            // With an identifier, any saveable carrying the same identifier matches. Without one,
            // only the saveable whose current data is this very record qualifies, and GetSaveData,
            // which refreshes that record's fields, is evaluated only in that second case.
            if (this.identifierName != string.Empty || this == saveable.GetSaveData())
            {
                if (saveable.identifierName == this.identifierName)
                {
                    found_saveable = saveable;
                    break;
                }
            }
        }

        if (found_saveable == null)
        {
            // Falls back to a scene-wide search for saveables the dungeon has not listed.
            Saveable[] saveables = Object.FindObjectsOfType<Saveable>() as Saveable[];

            foreach (Saveable saveable in saveables)
            {
                if (this.identifierName != string.Empty || this == saveable.GetSaveData())
                {
                    if (saveable.identifierName == this.identifierName)
                    {
                        found_saveable = saveable;
                        break;
                    }
                }
            }
        }

        // When nothing is found, the object is recreated from the prefab path under Resources, and
        // this record and identifier are bound to the new instance.
        if (found_saveable == null && this.prefabName != string.Empty)
        {
            // Create new object from prefab!
            GameObject r = Resources.Load(this.prefabName) as GameObject;
            if(r == null)
            {
                // No resource at that path?
                return null;
            }
            GameObject instance = (GameObject)GameObject.Instantiate(r);

            found_saveable = instance.GetComponent<Saveable>();
            found_saveable.saveablePath = this.prefabName;
            found_saveable.data = this;
            found_saveable.identifierName = this.identifierName;
        }

        if (found_saveable != null)
        {
            // loadedData keeps the same object from having a record applied twice.
            if (found_saveable.loadedData == false)
            {
                if (found_saveable.IsInitialized() == false)
                {
                    context.RegisterSaveable(found_saveable);
                }
                this.InitializeData(found_saveable);
                // The pose is captured before DeserializeData so it can be restored for ghosted
                // objects and for objects being brought into the current area; those keep their
                // present position instead of the saved one.
                Vector3 old_pos = found_saveable.transform.position;
                Quaternion old_rotation = found_saveable.transform.rotation;
                found_saveable.loadedData = true;
                this.DeserializeData(found_saveable);
                if (found_saveable.ghosted == true || found_saveable.bringSaveableToCurrentArea == true)
                {
                    found_saveable.transform.position = old_pos;
                    found_saveable.transform.rotation = old_rotation;
                    if (found_saveable.bringSaveableToCurrentArea == true)
                    {
                        found_saveable.StopGhosting();
                    }
                }
            }
        }
        else
        {
            Debug.Log("Couldn't find saved object with identifier " + this.identifierName);
        }

        return found_saveable;
    }

    /// <summary>
    /// Hooks for subclasses; the base class records only the common fields.
    /// </summary>
    public virtual void SerializeData(Saveable saveable)
    {
    }

    /// <summary>
    /// Binds the component to this record and copies the identifier and prefab path onto it, which
    /// is the reverse direction of GetSaveData.
    /// </summary>
    public void InitializeData(Saveable saveable)
    {
        saveable.data = this;
        saveable.identifierName = this.identifierName;
        saveable.saveablePath = this.prefabName;
    }

    public virtual void DeserializeData(Saveable saveable)
    {
    }
}

[ExecuteInEditMode]
public class Saveable : MonoBehaviour
{
    /// <summary>
    /// Set by Initialize or Start. OnDestroy only marks the record destroyed while this is set, and
    /// SetArea reads the area lists through it.
    /// </summary>
    protected Globals _globals;

    protected bool _initialized = false;

    [System.NonSerialized]
    public string areaName = string.Empty;
    public string saveablePath;

	public string identifierName = string.Empty;
	[System.NonSerialized]
	public bool loadedData = false;
	
	public SaveableData data;
    public bool ghosted = false;
    public bool bringSaveableToCurrentArea = false;

    public virtual void OnLevelWasLoaded(int i)
    {
        // Registers again with the scene's Dungeon after a level load, but only once the object
        // has been initialized.
        if (this._initialized == true)
        {
            Dungeon dungeon = GameObject.FindObjectOfType<Dungeon>();
            dungeon.RegisterSaveable(this);
        }
    }

    public void OnDestroy()
    {
        if(this._globals != null && this._globals.loadingScreen.IsActive() == false)
        {
            this.GetSaveData().destroyed = true;

            if(this.identifierName == string.Empty)
            {
                // Records without an identifier are also removed from their area list.
                SetArea(string.Empty);
            }
        }

        Dungeon dungeon = GameObject.FindObjectOfType<Dungeon>();
        if(dungeon != null)
        {
            dungeon.RemoveFromSaveables(this);
        }
    }

	public void Initialize(Dungeon dungeon) 
    {
        this._globals = Globals.GetInstance();
        // The first call links the object to its record. Every call then assigns the area, lists
        // the object with the dungeon and hides it when ghosted.
        if (dungeon.IsSaveableValid(this) == false)
        {
            return;
        }
        if (this._initialized == false)
        {
            if (this.identifierName != string.Empty)
            {
                if (Globals.GetInstance().saveData.ContainsKey(this.identifierName))
                {
                    SaveableData save_data = Globals.GetInstance().saveData[this.identifierName];
                    if (save_data.destroyed == true)
                    {
                        // A record marked destroyed keeps the object from coming back.
                        GameObject.Destroy(this.gameObject);
                        return;
                    }
                    if(dungeon != null)
                    {
                        // Objects carried under the player are exempt from the area check.
                        if(Globals.GetInstance().GetPlayer() == null || Util.IsChildOf(this.transform, Globals.GetInstance().GetPlayer().transform) == false)
                        {
                            if (save_data.areaName != dungeon.GetSaveableAreaName() && 
                                                   this.bringSaveableToCurrentArea == false && 
                                                   dungeon.IsSaveableArea() == true && 
                                                   Globals.GetInstance().isDeserializing == true)
                            {
                                // Dungeon is bringing save data's into global scope outside their defined area.
                                // Other objects in the same area will be deleting trough the same policy.
                                GameObject.Destroy(this.gameObject);
                                return;
                            }
                        }
                    }
                    this.data = save_data;
                }
                else
                {
                    // With no stored record there is nothing to load, so this instance's fresh
                    // data becomes the stored record.
                    this.loadedData = true;
                    this.data = this.GetSaveData();
                }
                // Stored under the identifier so that later instances and Deserialize find the
                // same record.
                Globals.GetInstance().saveData[this.identifierName] = this.data;
            }
            else
            {
                this.data = this.GetSaveData();
            }
            this._initialized = true;

            this.data.InitializeData(this);

            // Another live object already uses this record. _globals is cleared first so that
            // OnDestroy does not mark the shared record destroyed.
            if (dungeon.loadedSaveData.Contains(this.data))
            {
                this._globals = null;
                GameObject.Destroy(this.gameObject);
                return;
            }
        }
        
        if (this.ghosted == false)
        {
            this.SetArea(dungeon.GetSaveableAreaName());
        }
        dungeon.AddToSaveables(this);
        dungeon.loadedSaveData.Add(this.data);

        // Hide Artificial Saveable's objects while out of current area
        if (this.ghosted == true)
        {
            this.gameObject.SetActive(false);
        }
		// Outside a bulk load, a stored record is applied right away through Deserialize.
		if(Globals.GetInstance().isDeserializing == false && this.identifierName != string.Empty)
		{
            if (Globals.GetInstance().saveData.ContainsKey(this.identifierName))
            {
                SaveableData save_data = this.GetSaveData();
                save_data.Deserialize(dungeon);
            }
		}
    }

    public void StartGhosting()
    {
        // Hides the object without changing its area; StopGhosting moves it into the dungeon's
        // current area and shows it again.
        if (this.ghosted == false)
        {
            this.ghosted = true;
            this.gameObject.SetActive(false);
        }
    }

    public void StopGhosting()
    {
        if (this.ghosted == true)
        {
            this.ghosted = false;
            this.SetArea(Globals.GetInstance().GetDungeon().GetSaveableAreaName());
            this.gameObject.SetActive(true);
        }
    }

    public virtual void Start()
    {
        // Registers with the current dungeon until Initialize has run.
        if (this._initialized == false)
        {
            this._globals = Globals.GetInstance();
            Dungeon dungeon = this._globals.GetDungeon();

            if (dungeon != null)
            {
                dungeon.RegisterSaveable(this);
            }
        }
    }

    public virtual SaveableData CreateSaveableData()
    {
        return null;
    }

    public SaveableData GetSaveData()
    {
        // Creates the record lazily through the subclass, then refreshes the identifier, prefab
        // path and area from the component on every call. A subclass that returns null from
        // CreateSaveableData gets an error log.
        if (this.data == null)
        {
            this.data = this.CreateSaveableData();
            if(this.data == null)
            {
                Debug.LogError("ERROR: " + this + " needs to override CreateSaveableData.");
            }
        }
        this.data.identifierName = this.identifierName;
        if(this.saveablePath != string.Empty)
        {
            this.data.prefabName = this.saveablePath;
        }
        else
        {
            this.data.prefabName = string.Empty;
        }
        this.data.areaName = this.areaName;
        return this.data;
    }

    public void SetArea(string new_area_id)
    {
        // Remove from old area list if neccassary.
        if (this.areaName != string.Empty)
        {
            // The record moves between area lists in Globals. An empty area name means no list,
            // and the "limbo" area only keeps records that have an identifier. Example: a move
            // from area "a" to area "b" removes the record from a's list and adds it once to b's.
            if (this.areaName != "limbo" || string.IsNullOrEmpty(this.data.identifierName) == false)
            {
                if (this._globals.areaSaveData.ContainsKey(this.areaName) &&
                    this._globals.areaSaveData[this.areaName].data.Contains(this.data) == true)
                {
                    this._globals.areaSaveData[this.areaName].data.Remove(this.data);
                }
            }
        }

        // Assign new area.
        this.areaName = new_area_id;
        this.GetSaveData().areaName = new_area_id;

        if (this.areaName != string.Empty)
        {
            if (this.areaName != "limbo" || string.IsNullOrEmpty(this.data.identifierName) == false)
            {
                if (this._globals.GetAreaSaveData(this.areaName).data.Contains(this.data) == false)
                {
                    this._globals.GetAreaSaveData(this.areaName).data.Add(this.data);
                }
            }
        }
    }

    public bool IsInitialized()
    {
        return this._initialized;
    }

    public virtual void SerializeData()
    {
        this.data.SerializeData(this);
    }
}

/// <summary>
/// Saves world position and Euler rotation for an object with a Rigidbody.
/// </summary>
public class SaveableRigidbody : Saveable
{
    public class RigidbodySaveData : SaveableData
    {
        /// <summary>
        /// Vector3 fields are written through the JsonDotNet Vector3 converter.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(JsonDotNet.Extras.CustomConverters.Vector3Converter))]
        public Vector3 position;
        [Newtonsoft.Json.JsonConverter(typeof(JsonDotNet.Extras.CustomConverters.Vector3Converter))]
        public Vector3 rotation;

        public RigidbodySaveData()
        {
        }

        public override void SerializeData(Saveable saveable)
        {
            base.SerializeData(saveable as Saveable);
            SaveableRigidbody s = saveable as SaveableRigidbody;
            this.position = s.transform.position;
            this.rotation = s.transform.rotation.eulerAngles;
        }

        public override void DeserializeData(Saveable saveable)
        {
            base.DeserializeData(saveable as Saveable);
            // Records applied to other saveable types stop after the base step.
            if ((saveable is SaveableRigidbody) == false)
            {
                return;
            }
            SaveableRigidbody s = saveable as SaveableRigidbody;
            Rigidbody r = s.GetComponent<Rigidbody>();
            // Velocities are zeroed, and both the body and the transform are set, so the object
            // does not carry motion from before the load.
            r.velocity = Vector3.zero;
            r.angularVelocity = Vector3.zero;
            r.position = this.position;
            r.rotation = Quaternion.Euler(this.rotation);
            s.transform.position = this.position;
            s.transform.rotation = Quaternion.Euler(this.rotation);
        }
    }

    public override SaveableData CreateSaveableData()
    {
        return new RigidbodySaveData();
    }
}

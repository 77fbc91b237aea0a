/*
 * Saves an NPC's transform together with the character data that NPC.SerializeData returns. On
 * load, the character data is applied first. A dead NPC is then put back at its saved position and
 * rotation, while a living NPC with a schedule re-picks its schedule node instead. With
 * deleteDataOnKill, death erases the saved entry and removes every Saveable on the object and its
 * children.
 */
using UnityEngine;
using Newtonsoft.Json;
using JsonDotNet.Extras.CustomConverters;
using HutongGames.PlayMaker;

public class NPCSaver : Saveable {
    public class NPCSaveData : SaveableData {
		[JsonConverter(typeof(Vector3Converter))]
		public Vector3 position;
        [JsonConverter(typeof(Vector3Converter))]
		public Vector3 rotation;
		public BaseCharacter.CharacterSaveData characterData;

		public NPCSaveData() : base() { }

        public override void SerializeData(Saveable saveable) {
            base.SerializeData(saveable);
            NPCSaver npcSaver = (saveable as NPCSaver);
            this.position = npcSaver.transform.position;
            this.rotation = npcSaver.transform.rotation.eulerAngles;
			this.characterData = npcSaver._npc.SerializeData();
        }

        public override void DeserializeData(Saveable saveable) {
            base.DeserializeData(saveable);
            NPCSaver npcSaver = (saveable as NPCSaver);
			this.characterData.DeserializeData(npcSaver._npc);
            // A living NPC's place comes from its schedule, not the saved transform.
            if(!npcSaver._npc.IsAlive()) {
                npcSaver.transform.position = this.position;
                npcSaver.transform.rotation = Quaternion.Euler(this.rotation);
            } else if (npcSaver._npc.schedule != null) {
				npcSaver._npc.RefreshSchedule();
            }
        }
    }
	protected NPC _npc;
	public bool deleteDataOnKill;
	public void Awake() {
		this._npc = this.GetComponent<NPC>();
		if(this.deleteDataOnKill) {
			this._npc.onDeath += ClearData;
		}
	}

	public void ClearData() {
		this._npc.onDeath -= ClearData;
		// Clearing the area and removing the entry under identifierName keeps the dead NPC out of
		// later saves.
		this.SetArea(string.Empty);
		Globals.GetInstance().RemoveSaveData(this.identifierName);
		foreach(Saveable saveable in this.gameObject.GetComponentsInChildren<Saveable>()) {
			saveable.enabled = false;
			Destroy(saveable);
		}
	}

    public override SaveableData CreateSaveableData() {
        return new NPCSaveData();
    }
}

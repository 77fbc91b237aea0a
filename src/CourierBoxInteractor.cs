/*
 * Loot interaction for the shared courier box container held by Globals, with the slot limit
 * updated before each use. Use needs the infinite cooler mode or the requiredFlag key. Otherwise
 * an error sound plays, followed either by a first-inspection popup that starts rcQuest and adds
 * two keys, or by a HUD message explaining the restriction.
 */
using UnityEngine;

public class CourierBoxInteractor : LootInteractor {
	public string requiredFlag = string.Empty;
	public TextAsset firstInspectionText;

	public Quest rcQuest;


	void Start() {
		container = Globals.GetInstance().courierBox;
	}
	public override void OnInteract(Player player) {
		Globals.GetInstance().UpdateCourierSlotLimit();

		if((!Globals.GetInstance().IsInfiniteCooler() && !Globals.GetInstance().HasKey(requiredFlag))) {
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
            // Taken when HasKey reports "!seen_courier_box". The callback given to ShowPopup
            // starts rcQuest, while both keys are added straight after ShowPopup returns.
            if (Globals.GetInstance().HasKey("!seen_courier_box"))
            {
				Globals.GetInstance().ShowPopup(firstInspectionText, () => {

                    QuestManager.GetInstance().StartQuest(rcQuest);
				});
                
                //add seen_courier_box key here
                Globals.GetInstance().AddKey("seen_courier_box");
                //GIVE ACCESS TO ONY EXPRESS QUEST
                Globals.GetInstance().AddKey("can_visit_ony_express");
            } else {

            Globals.GetInstance().GetDungeon().hud.AddCombatMessage("You can't use the Courier Boxes until you've signed up with the Road Couriers.");
            }
			return;
		}
		base.OnInteract(player);
	}
}

/*
 * Saveable interactable that earns one currency item for each full growTime seconds of world time
 * since _startTime. Interacting collects all completed periods and carries the remainder forward.
 * A _startTime of -1 means not started; it is set at the first level start and restored from save
 * data.
 */
using UnityEngine;

public class MoneyPrinter : Saveable, Interactable
{
	public double _startTime = -1;
	public float growTime = 3600;
	public GameObject readyEffect;
	
	public MoneyPrinter()
	{
		
	}

	public void Awake()
	{
		readyEffect.gameObject.SetActive(false);
		
		Globals.GetInstance().GetDungeon().AddLevelStartCallback(OnLevelStart);
	}

	public void OnLevelStart()
	{
		// Only an unset value is replaced, so a start time that is already set, such as one
		// restored from a save, is kept.
		if (_startTime == -1)
		{
			_startTime = Globals.GetInstance().GetWorldTime();
		}
	}

	public override SaveableData CreateSaveableData() {
		return new MoneyPrinterSaveData();
	}
	
	public string GetInteractText(Player player)
	{
		return "Use\n" + GetInteractName();
	}

	public bool IsInteractable(Player player)
	{
		return true;
	}

	public bool IsReady()
	{
		if (_startTime < 0)
		{
			return false;
		}
		else if (Globals.GetInstance().worldTime >= (_startTime + growTime))
		{
			return true;
		}
		return false;
	}

	public void Update()
	{
		if (IsReady())
		{
			readyEffect.gameObject.SetActive(true);
		}
		else
		{
			readyEffect.gameObject.SetActive(false);	
		}
	}
	
	public void OnInteract(Player player)
	{
		HUD hud = Globals.GetInstance().GetDungeon().hud;
		if (IsReady())
		{
			// With growTime 3600 and 8000 seconds elapsed, amount is 2 and _startTime advances by
			// 7200, leaving 800 seconds toward the next item.
			double elapsedTime = Globals.GetInstance().worldTime - _startTime;
			int amount = Mathf.FloorToInt((float)elapsedTime / growTime);
			_startTime += amount*growTime;
			for (int i = 0; i < amount; i++)
			{
				player.GetInventory().AddItem(Globals.GetInstance().currency, true);
			}
			
			hud.AddCombatMessage("Collected " + amount + " " + Globals.GetInstance().currency.GetItemName() + "!");
		}
		else
		{
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			hud.AddCombatMessage("The Debt Matrix Printer isn't ready!");
		}
	}
	
	public string GetInteractName()
	{
		return "Debt Matrix Printer";
	}
	
	public void OnTarget(Player player)
	{}
	
	public class MoneyPrinterSaveData : SaveableData
	{
		public double startTime = -1;

		public MoneyPrinterSaveData() {}

		public override void SerializeData(Saveable saveable) {
			
			base.SerializeData(saveable);
			MoneyPrinter printer = saveable as MoneyPrinter;
			startTime = printer._startTime;
		}
		
		public override void DeserializeData(Saveable saveable)
		{
			base.DeserializeData(saveable);
			// Deserialization is skipped for any object that is not a MoneyPrinter.
			if (!(saveable is MoneyPrinter))
				return;
			
			MoneyPrinter printer = saveable as MoneyPrinter;
			printer._startTime = startTime;
		}
	}
}

using UnityEngine;

/// <summary>
/// Switches a target GameObject on or off and completes.
/// </summary>
public class SA_SetGameobjectActive : SpecialAttackAction
{
	public GameObject target;
	public bool active = true;
	
	public override void Activate()
	{
		this.target.SetActive(this.active);
		Complete();
	}
	
	/// <summary>
	/// Skipping still applies the active state, so a skipped sequence leaves the object as if this
	/// action had run.
	/// </summary>
	public override void Skip()
	{
		Activate();
	}
}

/*
 * On enable, switches on every MonoBehaviour on this object, this one included, then at the end of
 * that frame sets each back to the enabled state it had before.
 */
using UnityEngine; 
using System.Collections; 
using System.Collections.Generic; 
 
public class PostEffectBase54Hack : MonoBehaviour { 
	private bool[] savedStates; 
	private MonoBehaviour[] effects;
 
	void OnEnable () { 
		SetAllEffectsOff(); 
		StartCoroutine(NextFrame()); 
	} 
 
	private void SetAllEffectsOff() { 
		effects = GetComponents<MonoBehaviour>();
		savedStates = new bool[effects.Length]; 
 
		for(int i = 0; i < effects.Length; ++i) { 
			savedStates[i] = effects[i].enabled; 
			// The states are saved first, so the restore pass undoes exactly this change.
			effects[i].enabled = true; 
		} 
	} 
 
	IEnumerator NextFrame() { 
		yield return new WaitForEndOfFrame(); 
		 
		RevertAllEffectsToNormal(); 
	} 
 
	private void RevertAllEffectsToNormal() { 
		for(int i = 0; i < effects.Length; ++i) { 
			effects[i].enabled = savedStates[i]; 
		} 
	} 
}

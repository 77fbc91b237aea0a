/*
 * Shows a journal update popup on the HUD: it fills in the heading and body text, plays a sound
 * chosen by entry type, and plays the show animation, hiding the object when that animation ends.
 * Stop cancels the pending hide.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDJournalUpdate : MonoBehaviour
{
	public Text heading;
	public Text text;
	
	public AudioClip showSound = null;
	public AudioClip completeSound = null;
	public AudioClip failSound = null;
	
	protected HUDAnimation _animation;
	
	public void Awake()
	{
		_animation = GetComponent<HUDAnimation>();
		_animation.onAnimationEnd += Hide;
	}
	
	public void Show(string heading_text, string displayed_text, JournalUpdateEntry.JournalUpdateEntryType entry_type)
	{
		// Clearing the handler before re-adding Hide at 46 leaves exactly one Hide subscription,
		// however often Show is called.
		_animation.onAnimationEnd = null;
		_animation.Rewind();
		
		heading.text = heading_text;
		text.text = displayed_text;
		
		gameObject.SetActive(true);
		
		// play the appropriate sound
		if(entry_type == JournalUpdateEntry.JournalUpdateEntryType.QuestCompleted)
		{
			Globals.GetInstance().PlayGlobalSound(completeSound, "journal_update");
		}
		else if(entry_type == JournalUpdateEntry.JournalUpdateEntryType.QuestFailed)
		{
			Globals.GetInstance().PlayGlobalSound(failSound, "journal_update");
		}
		else
		{			
			Globals.GetInstance().PlayGlobalSound(showSound, "journal_update");
		}
		
		_animation.onAnimationEnd += Hide;
		_animation.Play("Show_Journal_Update");
	}
	
	public void Stop()
	{
		// With all handlers removed, Hide no longer runs when the animation ends.
		_animation.onAnimationEnd = null;
		_animation.Stop();
	}
	
	public void Hide()
	{
		gameObject.SetActive(false);
	}
	
	public HUDAnimation GetAnimation()
		{ return _animation; }
}

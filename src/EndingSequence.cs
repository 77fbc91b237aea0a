using UnityEngine;

/// <summary>
/// Runs the ending: on each frame when logic is not paused, it fades a white panel in and sound and
/// music out over maxTime. A buff is added to the player every buffInterval seconds. When time runs
/// out, it strips every stack of that buff, recalculates stats, loads the "Ending" level and
/// disables itself.
/// </summary>
public class EndingSequence : MonoBehaviour 
{
	public BaseBuff buff;
	public float maxTime = 30f;
	public float buffInterval = 1f;
	protected float _timeUntilBuff;
	protected float _currentTime;

	public void Start()
	{
	}

	public void Update()
	{
		if(Globals.GetInstance().GetLogicPaused())
		{
			return;
		}

		Color fade = Globals.GetInstance().fadePanel.color;
		fade = Color.white;
		// Alpha is the elapsed fraction; with maxTime 30, after 15 s alpha is 0.5 and the sound
		// and music fades are also 0.5.
		fade.a = Mathf.Clamp01(_currentTime/maxTime);
		Globals.GetInstance().fadePanel.color = fade;
		Globals.GetInstance().soundFade = 1f-fade.a;
		Globals.GetInstance().musicFade = 1f-fade.a;
		_currentTime += Time.deltaTime;

		_timeUntilBuff -= Time.deltaTime;
		// The buff timer starts at zero, so the first buff lands on the first unpaused frame;
		// adding the interval keeps the spacing steady.
		if(_timeUntilBuff <= 0f)
		{
			Globals.GetInstance().GetPlayer().AddBuff(buff);
			_timeUntilBuff += buffInterval;
		}
		
		if(_currentTime >= maxTime)
		{
			Freeze();
			// Disabling stops Update, so Freeze and the level load happen only once.
			enabled = false;
		}
	}

	// Executes at the end of the sequence.
	public void Freeze()
	{	
		// The count is read once up front, so each removal below does not change the number of
		// passes.
		int currentBuffs = Globals.GetInstance().GetPlayer().GetActualBuffCount(buff);
		
		for(int i=0; i<currentBuffs; ++i)
		{
			Globals.GetInstance().GetPlayer().RemoveBuff(buff);
		}

		Globals.GetInstance().GetPlayer().RecalculateStats();

		Globals.GetInstance().LoadLevel("Ending", null, false);
	}
}

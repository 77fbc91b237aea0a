/*
 * Counts down each time the condition's onThink fires and runs the actions when the time reaches
 * zero, with optional repeats. The interval may be computed from an expression.
 */
using System.Collections;
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserData]
public class TimerConditionEvent : ConditionEvent
{
    public string expression;

    public float interval;

    [MoonSharp.Interpreter.MoonSharpHidden]
    public bool repeat;
    public bool repeating
    {
        get { return repeat; }
        set { repeat = value; }
    }

    public bool fireAtStart;
	protected float _currentTime = -1;
	
	public override void Register(Condition context)
	{
		base.Register(context);
		_context.onThink += this.Think;
		// An expression overrides the serialized interval, and it is evaluated with the
		// condition's variables at registration.
		if (expression != null && expression != string.Empty)
			interval = BaseEntity.EvaluateParam(expression, _context, _context.GetCharacter().GetContextTagQuery(), ParamEvalMode.Normal, null, _context.GetVariables());

		// Only a negative time is reset, which lets SetTimeLeft from deserialization survive
		// Register. fireAtStart forces a trigger on the first Think.
		if (fireAtStart)
			_currentTime = 0;
		else if (_currentTime < 0)
			_currentTime = interval;
	}
	
	public override void Unregister()
	{
		base.Unregister();
		_context.onThink -= this.Think;
	}
	
	public void Think (Condition condition)
	{
		_currentTime -= Time.deltaTime;
		if (_currentTime <= 0f)
		{
			// Adding the interval keeps any overshoot: with interval 2 and a time of -0.1, the
			// next countdown starts at 1.9. Without repeat the time is not reset, so Execute runs
			// on every later Think while the time stays at or below zero.
			if (repeat)
				_currentTime += interval;
			Execute();
		}
	}

	/// <summary>
	/// repeat must be stored as a boxed int and interval as a boxed float, or the casts throw.
	/// </summary>
	public override void Parse (Hashtable data)
	{
		if (data.ContainsKey("repeat"))
			repeat = (int)data["repeat"] == 1;
		if (data.ContainsKey("interval"))
			interval = (float)data["interval"];
	}

	public float GetTimeLeft(){
		return _currentTime;
	}
	
	public void SetTimeLeft(float time){
		_currentTime = time;
	}
}

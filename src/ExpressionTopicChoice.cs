using UnityEngine;

/// <summary>
/// Offers the choice only when the expression, evaluated for the initiator and its context tags,
/// reaches at least value; a result of 3 with value 3 passes.
/// </summary>
public class ExpressionTopicChoice : TopicChoice
{
	public string expression = "";
	public float value;
	
	public override bool IsValid(BaseCharacter initiator)
	{
		float result = BaseEntity.EvaluateParam(expression, initiator, initiator.GetContextTagQuery(), ParamEvalMode.Normal, null, null);
		
		return result >= value;
	}
}

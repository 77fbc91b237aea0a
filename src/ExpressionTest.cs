/*
 * Pressing 0 parses the inspector string and logs its value, evaluated with no entity or tags.
 */
using UnityEngine;

public class ExpressionTest : MonoBehaviour
{
	public string expression;

	public ExpressionTest()
	{
	}

	void Update() {
		if(Input.GetKeyDown(KeyCode.Alpha0)) {
			Expression exp = new Expression(expression);
			Debug.Log(exp.Evaluate(null, null, ParamEvalMode.Normal) + string.Empty);
		}
	}
}

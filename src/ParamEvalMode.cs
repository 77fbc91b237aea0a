/// <summary>
/// How an expression is evaluated: Normal rolls its dice, Min and Max take their lowest and highest
/// faces, so a formula's range can be shown without randomness.
/// </summary>
public enum ParamEvalMode
{
	Normal,
	Min,
	Max
}

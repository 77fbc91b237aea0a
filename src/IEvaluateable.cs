using System.Collections.Generic;

/// <summary>
/// Something an Expression can read attribute values from (a character, a weapon, a condition...).
/// </summary>
public interface IEvaluateable
{
	float GetSymbolValue(int symbol_index, ContextTagQuery tags, ParamEvalMode mode, List<BuffAttribute> temporary_buffs);
}

/// <summary>
/// Anything that can be named as the cause of a death (a character, a weapon's fire, a trap, an
/// explosion...), for the kill messages.
/// </summary>
public interface IKillSource
{
	string GetKillName(IKillSource victim, bool possessive, bool victim_first);
}

// Stand-in for PlayMaker (FsmTemplate, global namespace), not the real library: an asset holding a state machine to copy.
using HutongGames.PlayMaker;

public class FsmTemplate : UnityEngine.Object
{
	public Fsm fsm = new Fsm();
}

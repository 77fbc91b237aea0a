/*
 * Advances the game clock to a given 12-hour time of day and completes.
 */
using UnityEngine;

public class CA_SetTime : CutsceneAction
{
    public enum Period
    {
        AM = 0,
        PM = 1,
    };

    public int hour = 0;
    public int minute = 0;
    public Period period = Period.AM;

    public override void Activate()
	{
		base.Activate();
	    // Converts the time to seconds since midnight: 3:30 PM gives 3*3600 + 30*60 + 43200 =
	    // 55800. Hour 12 wraps to 0, so 12 AM is midnight and 12 PM is noon.
	    double seconds = (hour % 12)*60 * 60 + minute % 60 * 60 + ((period == Period.PM) ? 43200 : 0);

        Globals.GetInstance().AdvanceTime( Globals.GetInstance().GetTimeUntilTimeOfDay( seconds ) );
		Complete();
	}

	public override void Skip()
	{
        // Skip does the same time advance and leaves completion to the caller.
        double seconds = (hour % 12) * 60 * 60 + minute % 60 * 60 + ((period == Period.PM) ? 43200 : 0);

        Globals.GetInstance().AdvanceTime(Globals.GetInstance().GetTimeUntilTimeOfDay(seconds));
    }
}

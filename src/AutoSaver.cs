/*
 * Saves the game on a repeating countdown while a dungeon level is running, logic is not paused
 * and saving is allowed.
 */
using UnityEngine;

public class AutoSaver : MonoBehaviour
{
    public float nextSave;
    protected Dungeon _dungeon;

    public void Start()
    {
        _dungeon = GameObject.FindObjectOfType<Dungeon>();
    }

    void Update()
    {
        // An early return leaves the countdown unchanged, so paused or unsaveable time does not
        // count toward the next save.
        if (_dungeon == null || 
            !_dungeon.IsLevelStarted() || 
            Globals.GetInstance().GetLogicPaused(false, false))
        {
            return;
        }

        if (!Globals.GetInstance().CanSave())
        {
            return;
        }

        // With nextSave at its default of 0, the first save happens on the first eligible frame,
        // and saves then repeat every 30 of RealTime.deltaTime.
        if (nextSave <= 0)
        {
            nextSave = 30;
            Globals.GetInstance().SaveGame();
        }
        else
        {
            nextSave -= RealTime.deltaTime;
        }
    }
}

/*
 * Action that resets the assigned Container's contents and ignores cycles.
 */
using UnityEngine;

public class NPCS_ResetInventory : NPCS_BaseAction
{
    public Container target;

    public NPCS_ResetInventory() { }

    public override void Execute(int cycles)
    {
        target.ResetContents();
    }
}

/*
 * Base action whose Execute does nothing unless overridden; cycles defaults to 0.
 */
using UnityEngine;

public class NPCS_BaseAction : MonoBehaviour
{
    public NPCS_BaseAction() { }

    public virtual void Execute(int cycles = 0) { }
}

using UnityEngine;

/// <summary>
/// A practice dummy shaped like a character. Shots hit it with impact effects only: it takes no
/// damage, force or decals, and the HUD never shows it as a target.
/// </summary>
public class Mannequin : BaseCharacter
{
}

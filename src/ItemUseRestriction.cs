/*
 * Gates item use on a context-tag check of the user against the comma-separated required tags.
 */
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class ItemUseRestriction : MonoBehaviour {
    public string requiredTags;
    public string restrictionText;

    /// <summary>
    /// The check is marked hidden from Lua, even though the class itself is exposed as user data.
    /// </summary>
    [MoonSharpHidden]
    public bool CanUse(BaseCharacter user) {
        if (user.HasContextTag(requiredTags.Split(','))) {
            return true;
        }
        return false;
    }
}

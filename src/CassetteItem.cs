/*
 * Item holding a list of voice clips, exposed to MoonSharp scripts; using it does only what
 * BaseItem does.
 */
using MoonSharp.Interpreter;
using System.Collections.Generic;

[MoonSharpUserData]
public class CassetteItem : BaseItem {
    public List<VoiceClip> contents;

    public override void OnUse(BaseCharacter user) {
        base.OnUse(user);
    }
}

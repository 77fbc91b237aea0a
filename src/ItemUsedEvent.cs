using UnityEngine;

//Class used to implement events that alter a cond when the cond is triggered
[MoonSharp.Interpreter.MoonSharpUserData]
public class ItemUsedEvent : ConditionEvent
{
    public string requiredItemTags;

    public override void Register(Condition context)
    {
        base.Register(context);
        _context.GetCharacter().onItemUsed += this.OnItemUsed;
    }

    public override void Unregister()
    {
        base.Unregister();
        _context.GetCharacter().onItemUsed -= this.OnItemUsed;
    }

    public void OnItemUsed(BaseItem item)
    {
        // The whole requiredItemTags string is passed to HasItemTag unsplit, unlike the comma
        // lists in the other events.
        if (item.HasItemTag(requiredItemTags))
            Execute(_context.GetCharacter());
    }
}

/*
 * Shows one buff row: Initialize stores the buff and plays the add animation on the first
 * HUDAnimation found, and UpdateBuffForCharacter rewrites the label from the character's current
 * level.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDBuffDisplay : MonoBehaviour
{
    protected int _barWidth;
    public Text nameLabel;
    protected BaseBuff _buff;

    public void Initialize(BaseBuff buff, BaseCharacter character)
    {
        _buff = buff;

        foreach (HUDAnimation anim in GetComponentsInChildren<HUDAnimation>(true))
        {
            anim.Play("Condition_Add");
            break;
        }

        UpdateBuffForCharacter(character);
    }

    public void UpdateBuffForCharacter(BaseCharacter character)
    {
        int buff_level = character.GetBuffLevel(_buff);

        // A maxStacks above 1 shows text like "Level 2/3", zero or less shows only the level, and
        // exactly 1 shows just the name.
        if (_buff.maxStacks > 1)
            nameLabel.text = _buff.buffName + " (Level " + buff_level + "/" + _buff.maxStacks + ")";
        else if (_buff.maxStacks <= 0)
            nameLabel.text = _buff.buffName + " (Level " + buff_level + ")";
        else
            nameLabel.text = _buff.buffName;
    }

    public BaseBuff GetBuff()
    {
        return _buff;
    }

    public void Update()
    {
    }
}

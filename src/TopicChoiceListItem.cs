/*
 * A list row showing a TopicChoice's choice text in its label.
 */
using UnityEngine.UI;

public class TopicChoiceListItem : BaseListItem<TopicChoice>
{
	public Text label;

	protected override void _UpdateText()
	{
		label.text = _item.choiceText;
	}
}

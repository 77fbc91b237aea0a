/*
 * Shows a list of quests and, for the one under the pointer, its name, current step description
 * and condition rows. Hovering drives selection: SelectItem clears the old condition rows, fills
 * in the text, clones the hidden template once per condition while stacking them downward, and
 * recolors the window images. Cancel closes the whole in-game menu.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.UI;

public class RequestMenu : MenuScreen
{
	public RequestList requestList;
	public Quest _selectedQuest;
	public HUDQuestCondition itemTemplate;
	protected List<HUDQuestCondition> _conditions;

	public Text itemName;
	public Text itemDescription;
	public List<Image> windowImages;

	public Color highlightedColor = Color.white;
	public Color dehighlightedColor = Color.white;

	protected Quest hoveredItem;

	public override void Initialize(IngameMenu context)
	{
		base.Initialize(context);

		requestList.Initialize();
		requestList.onItemClicked += new BaseList<Quest>.ItemClickedCallback(OnItemClicked);
		requestList.onItemHover += new BaseList<Quest>.ItemHoverCallback(OnItemHover);

		_conditions = new List<HUDQuestCondition>();
		// The template stays hidden and only serves as the source for cloned rows.
		itemTemplate.gameObject.SetActive(false);

		// Starts with the empty selection text and the dehighlighted window.
		SelectItem(null);
	}

	public override void Think()
	{
	}

	public override void Activate()
	{
		base.Activate();
		// Cleared on activation so no stale hover carries over from the last visit.
		hoveredItem = null;
		requestList.Activate();
	}

	public override bool Deactivate()
	{
		ClearQuestConditions();
		requestList.Deactivate();
		return base.Deactivate();
	}

	public void OnItemHover(BaseListItem<Quest> list_item, bool hover)
	{
		// Selection follows the pointer; leaving an item shows the empty state.
		if (hover)
		{
			SelectItem(list_item.GetItem());
			hoveredItem = list_item.GetItem();
		}
		else
		{
			SelectItem(null);
			hoveredItem = null;
		}
	}

	public virtual void OnItemClicked(BaseListItem<Quest> list_item, PointerEventData.InputButton button)
	{
		// A left click only refreshes the list; other buttons do nothing.
		if (button == PointerEventData.InputButton.Left)
		{
			RequestListItem request_item = list_item as RequestListItem;
            requestList.Refresh();
        }
	}

	public void ClearQuestConditions()
	{
		foreach (HUDQuestCondition condition in _conditions)
		{
			// Destroy takes effect at frame end, so rows are also hidden and unparented to leave
			// the layout at once.
			GameObject.Destroy(condition.gameObject);
			condition.gameObject.SetActive(false);
			condition.transform.SetParent(null);
		}

		_conditions.Clear();
	}

	public void SelectItem(Quest quest)
	{
		_selectedQuest = quest;
        ClearQuestConditions();
        
		if (_selectedQuest == null)
		{
			itemName.text = "No request";
			itemDescription.text = "No request selected.";

			foreach (Image image in windowImages)
				image.color = dehighlightedColor;
		}
		else
		{
            itemName.text = quest.questName;

            QuestManager.QuestState state = QuestManager.GetInstance().GetQuestState(quest);
            // A quest with no current step shows no description and no condition rows.
            if (state.GetCurrentStep() == null)
            {
                itemDescription.text = string.Empty;
            }
            else
            {
                itemDescription.text = state.GetCurrentStep().stepDescription;

                // The first row sits below the description plus an 8 unit gap; an empty
                // description puts it at the template position.
                float yoffset = itemDescription.preferredHeight;
                if (itemDescription.text == string.Empty)
                    yoffset = 0.0f;
                else
                    yoffset += 8.0f;  // Gap between text and objectives

                foreach (QuestManager.QuestConditionState condition in state.GetConditionStates())
                {
                    GameObject template = GameObject.Instantiate<GameObject>(itemTemplate.gameObject);
                    template.gameObject.SetActive(true);
                    template.transform.SetParent(itemTemplate.transform.parent, false);

                    Vector3 offset = itemTemplate.transform.localPosition;
                    template.transform.localRotation = itemTemplate.transform.localRotation;
                    template.transform.localScale = itemTemplate.transform.localScale;

                    // Rows stack downward, e.g. with a 40 high description and 20 high rows they
                    // sit 48, 68 and 88 below the template.
                    offset.y -= yoffset;
                    template.transform.localPosition = offset;

                    HUDQuestCondition playerCondition = template.GetComponent<HUDQuestCondition>();
                    JournalUpdateEntry.JournalUpdateEntryType type = JournalUpdateEntry.JournalUpdateEntryType.QuestUpdate;
                    // Rows of a completed quest use the step-complete style.
                    if (state.GetQuestCompletionState() == QuestManager.QuestState.QuestCompletionState.Completed)
                        type = JournalUpdateEntry.JournalUpdateEntryType.QuestStepComplete;
                    playerCondition.SetState(condition, type);
                    yoffset += playerCondition.conditionText.preferredHeight;

                    BaseQuestCondition questConditionBase = condition.GetQuestCondition();
                    _conditions.Add(playerCondition);
                }
            }

			foreach (Image image in windowImages)
				image.color = highlightedColor;
		}

	}

	public override void OnReceiveFocus()
	{
		SetInputFocus(requestList);
	}

	public override bool HandleInput()
	{
		if (GameInput.GetInstance().GetButtonDown("Cancel"))
		{
			// Cancel deactivates the owning in-game menu, not just this screen; false is returned
			// in every case.
			_context.Deactivate();
		}

		return false;
	}
}

using UnityEngine;

/// <summary>
/// This class wraps a particular update entry for the journal.
/// </summary>

[System.Serializable]
public class JournalUpdateEntry
{
	/// <summary>
	/// The numeric order matters: QuestManager treats values above QuestFailed as progress entries
	/// that merge.
	/// </summary>
	public enum JournalUpdateEntryType
	{
		QuestAdded = 0,
		QuestCompleted = 1,
		QuestFailed = 2,
		QuestUpdate = 3,
		QuestStepComplete=4
	};

	public JournalUpdateEntryType entryType;
	public QuestManager.QuestState questState;

	public JournalUpdateEntry( QuestManager.QuestState quest_state, JournalUpdateEntryType entry_type ) {
		questState = quest_state;
		entryType = entry_type;
	}
}

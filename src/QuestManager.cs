using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class manages all the quests in the game.
/// </summary>

public class QuestManager : MonoBehaviour
{
	/// <summary>
	/// this class wraps the state of the player's progress on a quest - what state of the quest they're in, that sort of thing.
	/// </summary>
	public class QuestState
	{
		/// <summary>
		/// this enum defines how far in the questing process you are
		/// </summary>
		public enum QuestCompletionState
		{
			NotStarted,
			InProgress,
			Completed,
			Failed
		}	

		/// <summary>
		/// create a copy of the input state.
		/// </summary>
		/// <param name="state"></param>
		public QuestState( QuestState state ) {
			// The copy gets its own condition list, but the step, the quest and each condition
			// state object are still shared with the source. Journal entries keep such a copy as a
			// snapshot.
			_quest = state._quest;
			_completionState = state._completionState;
			_currentStep = state._currentStep;
			_questConditions = new List<QuestConditionState>( state._questConditions );
		}

		/// <summary>
		/// convenient constructor.
		/// </summary>
		/// <param name="quest"></param>
		public QuestState( Quest quest ) {
			_quest = quest;
			_completionState = QuestCompletionState.NotStarted;
			_questConditions = new List<QuestConditionState>();
		}

		/// <summary>
		/// what stage of the quest are we currently at?
		/// </summary>
		/// <returns></returns>
		public QuestStep GetCurrentStep() {
			return _currentStep;
		}

		/// <summary>
		/// Set this quest state's completion state. This will add an appropriate journal entry.
		/// </summary>
		/// <param name="new_state"></param>
		public void SetCompletionState( QuestCompletionState new_state ) {
			if ( _completionState != new_state ) {
				// This check reads the old completion state, so it must run before the assignment
				// below. It releases modifiers and condition hooks only when leaving InProgress
				// with a step set.
				if ( _completionState == QuestCompletionState.InProgress && new_state != QuestCompletionState.InProgress && _currentStep != null ) {
					UnregisterQuestModifiers();

					foreach ( QuestConditionState state in _questConditions ) {
						state.Unregister();
					}
				}

				_completionState = new_state;

				// While a save is loading, no journal entries are queued, so restoring progress
				// does not replay them.
				if ( _completionState == QuestCompletionState.InProgress && Globals.GetInstance().isDeserializing == false ) {
					// Add a journal entry stating that we're starting the quest
					QuestManager.GetInstance().AddJournalEntry( this, JournalUpdateEntry.JournalUpdateEntryType.QuestAdded );
				}

				if ( _completionState == QuestCompletionState.Completed && Globals.GetInstance().isDeserializing == false ) {
					// Add a journal entry stating that we're completing the quest
					QuestManager.GetInstance().AddJournalEntry( this, JournalUpdateEntry.JournalUpdateEntryType.QuestStepComplete );
					// A completion queues two entries: the step complete first, then the quest
					// completed.
					QuestManager.GetInstance().AddJournalEntry( this, JournalUpdateEntry.JournalUpdateEntryType.QuestCompleted );
				}

				if ( _completionState == QuestCompletionState.Failed && Globals.GetInstance().isDeserializing == false ) {
					// Add a journal entry stating that we've failed the quest
					QuestManager.GetInstance().AddJournalEntry( this, JournalUpdateEntry.JournalUpdateEntryType.QuestFailed );
				}
			}
		}


		// Hook up to the quest modifier components attached to the current quest step
		public void RegisterQuestModifiers() {
			// Requires _currentStep to be set. Callers check for null first.
			QuestModifier[] comps = _currentStep.GetComponents<QuestModifier>();
			foreach ( QuestModifier modifier in comps ) {
				modifier.Register();
			}
		}


		// Unhook from the quest modifier components attached to the current quest step
		public void UnregisterQuestModifiers() {
			QuestModifier[] comps = _currentStep.GetComponents<QuestModifier>();
			foreach ( QuestModifier modifier in comps ) {
				modifier.Unregister();
			}
		}


		/// <summary>
		/// Change to a new quest step.
		/// </summary>
		/// <param name="step"></param>
		public void SetQuestStep( QuestStep step ) {
			// Only an in-progress quest changes step. During deserialization the saved step is
			// restored even for completed or failed quests.
			if ( _completionState == QuestCompletionState.InProgress || Globals.GetInstance().isDeserializing ) {
				// The old step's modifiers and condition hooks are released before the switch, so
				// they stop reacting for a step that is no longer current.
				if ( _currentStep != null ) {
					UnregisterQuestModifiers();

					foreach ( QuestConditionState state in _questConditions ) {
						state.Unregister();
					}
				}

				bool print_to_journal = true;
				if ( _currentStep != step && step != null ) {
					print_to_journal = true;
				}

				// A step-complete entry is queued only when an existing step is left.
				if ( _currentStep != null && Globals.GetInstance().isDeserializing == false && print_to_journal ) {
					QuestManager.GetInstance().AddJournalEntry( this, JournalUpdateEntry.JournalUpdateEntryType.QuestStepComplete );
				}

				// This must come after the loop above unregisters the old states, or they would
				// stay registered with nothing referencing them.
				_questConditions.Clear();

				_currentStep = step;

				if ( _currentStep ) {
					// Completed or failed quests restored from a save still get their conditions,
					// but no modifiers.
					if ( _completionState != QuestCompletionState.Completed && _completionState != QuestCompletionState.Failed ) {
						RegisterQuestModifiers();
					}

					BaseQuestCondition[] conditions = _currentStep.GetComponents<BaseQuestCondition>();
					foreach ( BaseQuestCondition condition in conditions ) {
						// The constructor registers with the condition and refreshes the value
						// before onUpdate is attached, so that first refresh never calls
						// CheckQuest.
						QuestConditionState state = new QuestConditionState( this, condition );

						_questConditions.Add( state );

						// A completed quest's conditions get no hook, so they can never advance
						// the step.
						if ( _completionState != QuestCompletionState.Completed ) {
							state.onUpdate += CheckQuest;
						}
					}
				}

				if ( Globals.GetInstance().isDeserializing == false && print_to_journal == true ) {
					QuestManager.GetInstance().AddJournalEntry( this, JournalUpdateEntry.JournalUpdateEntryType.QuestUpdate );
				}

				// Evaluates the new step at once. A step with no conditions, or with conditions
				// already met, advances immediately, and this can recurse through SetQuestStep.
				CheckQuest();
			}
		}


		/// <summary>
		/// Returns this quest's completion state.
		/// </summary>
		/// <returns></returns>
		public QuestCompletionState GetQuestCompletionState() {
			return _completionState;
		}

		/// <summary>
		/// Return a list of caller defined states, each with its own current progress.
		/// </summary>
		/// <returns></returns>
		public List<QuestConditionState> GetConditionStates() {
			return _questConditions;
		}

		/// <summary>
		/// Check to see if we've satisfied all the conditions needed to complete this quest step;
		/// </summary>
		public void CheckQuest() {
			if ( _currentStep == null ) {
				return;
			}

			// An empty condition list counts as complete.
			bool is_complete = true;
			foreach ( QuestConditionState state in _questConditions ) {
				if ( state.IsComplete() == false ) {
					is_complete = false;
					break;
				}
			}

			if ( is_complete ) {
				// Outside deserialization, once CompleteQuest has run, the SetQuestStep below does
				// nothing because the quest is no longer InProgress.
				if ( _currentStep.completeQuestOnStepCompletion ) {
					QuestManager.GetInstance().CompleteQuest( _quest );
				}

				if ( _currentStep.nextStep != null ) {
					SetQuestStep( _currentStep.nextStep );
				}
			}
		}

		/// <summary>
		/// Generates a serializable data set for the current quest state.
		/// </summary>
		/// <returns></returns>
		public QuestStateSaveData SerializeData() {
			QuestStateSaveData state_data = new QuestStateSaveData();
			// Saves are matched back to quests by GameObject name. Renaming the quest object means
			// its saved state is skipped on load.
			state_data.questName = _quest.gameObject.name;
			state_data.completionState = _completionState;
			// The step is stored as an index into the quest's step list. IndexOf gives -1 for a
			// null or foreign step.
			state_data.currentStep = _quest.GetQuestSteps().IndexOf( _currentStep );
			state_data.questStartTime = questStartTime;
			state_data.conditions = new List<QuestConditionState.QuestConditionStateSaveData>();
			foreach ( QuestConditionState state in _questConditions ) {
				state_data.conditions.Add( state.SerializeData() );
			}

			return state_data;
		}

		/// <summary>
		/// Deserializes a quest state save structure.
		/// </summary>
		/// <param name="save_data"></param>
		public void DeserializeData( QuestManager.QuestState.QuestStateSaveData save_data ) {
			// The completion state is restored first, so that SetQuestStep below sees it and
			// passes its InProgress check only under isDeserializing.
			SetCompletionState( save_data.completionState );
			questStartTime = save_data.questStartTime;
			// Out-of-range indices are clamped. For example, -1 loads step 0, and 7 with 5 steps
			// loads step 4.
			SetQuestStep( _quest.GetQuestSteps()[ Mathf.Clamp( save_data.currentStep, 0, _quest.GetQuestSteps().Count - 1 ) ] );

			List<QuestConditionState> condition_states = GetConditionStates();
			// Condition values are matched by position. Extra saved entries are ignored, and
			// missing ones keep the value computed when the state was built.
			for ( int i = 0; i < condition_states.Count; i++ ) {
				if ( i >= save_data.conditions.Count ) {
					Debug.Log( "Error, quest condition state mismatch." );
					break;
				}
				// Only the value is set. onUpdate and CheckQuest are not called, so a restored
				// condition that is already met is not acted on here.
				condition_states[i].DeserializeData( save_data.conditions[i] );
			}
		}

		/// <summary>
		/// Returns a reference to the quest this state represents.
		/// </summary>
		/// <returns></returns>
		public Quest GetQuest() {
			return _quest;
		}

		protected Quest _quest;
		protected QuestStep _currentStep;
		protected QuestCompletionState _completionState;
		public double questStartTime;

		protected List<QuestConditionState> _questConditions;

		// Save file structure for quest state.
		public class QuestStateSaveData
		{
			public string questName = string.Empty;
			public QuestCompletionState completionState;
			public int currentStep;
			public double questStartTime;
			public List<QuestConditionState.QuestConditionStateSaveData> conditions;
		}
	}

	/// <summary>
	/// This class represents a sub-element in a quest state: for example, progress through a list of events, or a count of collectible gear, and whether or not it's satisfied yet.
	/// </summary>
	public class QuestConditionState
	{
		protected QuestState _questState;
		protected BaseQuestCondition _questCondition;
		public int currentValue;

		public delegate void Callback();
		public Callback onUpdate;

		/// <summary>
		/// Constructor. takes a quest state and a condition, and sets up some initial conditions for it.
		/// </summary>
		/// <param name="quest_state"></param>
		/// <param name="condition"></param>
		public QuestConditionState( QuestState quest_state, BaseQuestCondition condition ) {
			_questState = quest_state;
			_questCondition = condition;
			currentValue = 0;
			// A completed quest's condition states are not registered with the condition and
			// receive no progress from it.
			if ( quest_state.GetQuestCompletionState() != QuestState.QuestCompletionState.Completed ) {
				_questCondition.RegisterState( this );
			}
			UpdateQuest();
		}

		/// <summary>
		/// return a reference to the quest condition this state represents.
		/// </summary>
		/// <returns></returns>
		public BaseQuestCondition GetQuestCondition() {
			return _questCondition;
		}

		public override string ToString() {
			return _questCondition.stepDescription;
		}

		/// <summary>
		/// Refreshes the current value from the condition's progress.
		/// </summary>
		public void UpdateQuest() {
			// Capped at requiredProgress, so progress 7 with 5 required stores 5. A journal update
			// is queued only when the value changes.
			int min_val = Mathf.Min( _questCondition.GetCurrentProgress( this ), _questCondition.requiredProgress );
			if ( currentValue != min_val ) {
				currentValue = min_val;
				if ( Globals.GetInstance().isDeserializing == false ) {
					QuestManager.GetInstance().AddJournalEntry( _questState, JournalUpdateEntry.JournalUpdateEntryType.QuestUpdate );
				}
			}

			if ( onUpdate != null ) {
				onUpdate();
			}
		}

		/// <summary>
		/// Advances the condition's progress by the given amount, capped at the required progress.
		/// </summary>
		/// <param name="amount"></param>
		public void IncrementValue( int amount ) {
			// The amount is added to the condition's reported progress, not to currentValue. For
			// example, progress 3 plus 2 with 4 required stores 4.
			int min_val = Mathf.Min( _questCondition.GetCurrentProgress( this ) + amount, _questCondition.requiredProgress );
			if ( currentValue != min_val ) {
				currentValue = min_val;
				QuestManager.GetInstance().AddJournalEntry( _questState, JournalUpdateEntry.JournalUpdateEntryType.QuestUpdate );
			}

			if ( onUpdate != null ) {
				onUpdate();
			}
		}

		/// <summary>
		/// is this condition satisfied?
		/// </summary>
		/// <returns></returns>
		public bool IsComplete() {
			// A requiredProgress of 0 or less is complete from the start, since currentValue
			// begins at 0.
			return currentValue >= _questCondition.requiredProgress;
		}

		public void Unregister() {
			_questCondition.UnregisterState( this );
		}

		/// <summary>
		/// Generates save data for the current state of this quest condition.
		/// </summary>
		/// <returns></returns>
		public QuestConditionStateSaveData SerializeData() {
			QuestConditionStateSaveData data = new QuestConditionStateSaveData();
			data.currentValue = currentValue;
			return data;
		}

		/// <summary>
		/// Deserializes a quest condition state from save data.
		/// </summary>
		/// <param name="save_data"></param>
		public void DeserializeData( QuestConditionStateSaveData save_data ) {
			currentValue = save_data.currentValue;
		}

		/// <summary>
		/// Save data structure for a quest condition state.
		/// </summary>
		public class QuestConditionStateSaveData
		{
			public int currentValue;
		}
	}

	protected static QuestManager _instance;

	public List<Quest> quests;

	/// <summary>
	/// Unity does not serialize this. Reset and DeserializeData rebuild it.
	/// </summary>
	[System.NonSerialized]
	protected Dictionary<Quest, QuestState> _questProgress;
	public List<JournalUpdateEntry> journalUpdateEntries;

	/// <summary>
	/// Uses the scene instance if there is one, otherwise instantiates the "Quest Manager"
	/// resource. Initialize runs whenever a new instance is assigned.
	/// </summary>
	public static QuestManager GetInstance() {
		if ( _instance == null ) {
			//look for it in the hierarchy...
			_instance = GameObject.FindObjectOfType<QuestManager>();
			if ( _instance == null ) {
				_instance = ( Object.Instantiate( Resources.Load( "Quest Manager" ) ) as GameObject ).GetComponent<QuestManager>();
			}
			if ( _instance != null ) {
				_instance.Initialize();
			}
		}
		return _instance;
	}

	public void Reset() {
		if ( journalUpdateEntries == null ) {
			journalUpdateEntries = new List<JournalUpdateEntry>();
		}
		if ( _questProgress != null ) {
			// SetStep(null) releases the hooks of in-progress quests before the states are
			// discarded. Every key already exists, so GetQuestState does not modify the dictionary
			// during this loop.
			foreach ( Quest quest in _questProgress.Keys ) {
				SetStep( quest, null );
			}
		}
		journalUpdateEntries.Clear();
		_questProgress = new Dictionary<Quest, QuestState>();
	}

	public void Initialize() {
		Reset();
		// Keeps quest progress alive across scene loads.
		Object.DontDestroyOnLoad( gameObject );
	}

	/// <summary>
	/// return the completion state of this quest (not started, in progress, completed)
	/// </summary>
	/// <param name="quest"></param>
	/// <returns></returns>
	public QuestState.QuestCompletionState GetQuestCompletionState( Quest quest ) {
		return GetQuestState( quest ).GetQuestCompletionState();
	}

	/// <summary>
	/// This, generally, is how you access a quest's state - how far you've gotten in it. The state is created if it doesn't exist.
	/// </summary>
	/// <param name="quest"></param>
	/// <returns></returns>
	public QuestState GetQuestState( Quest quest ) {
		// Creates a NotStarted state for any quest asked about, including ones missing from
		// quests.
		if ( !_questProgress.ContainsKey( quest ) ) {
			QuestState state = new QuestState( quest );

			_questProgress[ quest ] = state;
		}

		return _questProgress[ quest ];
	}

	/// <summary>
	/// Start a quest, iff it's not started yet.
	/// </summary>
	/// <param name="quest"></param>
	public void StartQuest( Quest quest ) {
		QuestState state = GetQuestState( quest );

		if ( state.GetQuestCompletionState() != QuestState.QuestCompletionState.NotStarted ) {
			// quest has either been completed, is currently in progress, or failed.
			return;
		}

		// Must come before setting the step, because SetQuestStep only acts on InProgress quests.
		state.SetCompletionState( QuestState.QuestCompletionState.InProgress );
		state.questStartTime = Globals.GetInstance().playTime;

		// A state that already has a step keeps it. Otherwise the quest needs at least one step
		// here.
		if ( state.GetCurrentStep() == null ) {
			SetStep( quest, quest.GetQuestSteps()[ 0 ] );
		}
	}

	/// <summary>
	/// bring a quest to a specific step.
	/// </summary>
	/// <param name="quest"></param>
	/// <param name="step"></param>
	public void SetStep( Quest quest, QuestStep step ) {
		// A null step is allowed and clears the current step.
		if ( step != null ) {
			if ( quest.GetQuestSteps().Contains( step ) == false ) {
				Debug.LogError( "Can't change to a quest state that doesn't belong to the current quest!" );
				return;
			}
		}

		GetQuestState( quest ).SetQuestStep( step );
	}

	/// <summary>
	/// quest has been completed!
	/// </summary>
	/// <param name="quest"></param>
	public void CompleteQuest( Quest quest ) {
		QuestState state = GetQuestState( quest );

		// Unlike FailQuest there is no guard, so a failed or not-started quest is marked Completed
		// as well.
		state.SetCompletionState( QuestState.QuestCompletionState.Completed );
	}

	/// <summary>
	/// quest has been failed!
	/// </summary>
	/// <param name="quest"></param>
	public void FailQuest( Quest quest ) {
		QuestState state = GetQuestState( quest );

		// Failing never overrides a completion.
		if ( state.GetQuestCompletionState() != QuestState.QuestCompletionState.Completed ) {
			state.SetCompletionState( QuestState.QuestCompletionState.Failed );
		}
	}

	/// <summary>
	/// Returns all quests that have been started (in progress, completed or failed).
	/// </summary>
	/// <returns></returns>
	public List<Quest> GetDiscoveredQuests() {
		List<Quest> discovered_quests = new List<Quest>();

		// Only quests listed in quests are reported. Each lookup creates a state if none exists.
		foreach ( Quest quest in quests ) {
			if ( GetQuestCompletionState( quest ) != QuestState.QuestCompletionState.NotStarted ) {
				discovered_quests.Add( quest );
			}
		}

		return discovered_quests;
	}

	/// <summary>
	/// Returns all quests that are currently in progress.
	/// </summary>
	/// <returns></returns>
	public List<Quest> GetInProgressQuests() {
		List<Quest> in_progress_quests = new List<Quest>();

		foreach ( Quest quest in quests ) {
			if ( GetQuestCompletionState( quest ) == QuestState.QuestCompletionState.InProgress ) {
				in_progress_quests.Add( quest );
			}
		}

		return in_progress_quests;
	}

	// Generates a serializable data set for the current quest manager.
	public QuestSaveData SerializeData() {
		QuestSaveData manager_save = new QuestSaveData();

		manager_save.questStates = new List<QuestState.QuestStateSaveData>();
		// Only discovered quests are saved. The others are absent from the save and come back
		// NotStarted.
		foreach ( Quest discovered_quest in GetDiscoveredQuests() ) {
			manager_save.questStates.Add( GetQuestState( discovered_quest ).SerializeData() );
		}

		return manager_save;
	}

	// deserializes questmanager save data.
	public void DeserializeData( QuestManager.QuestSaveData save_data ) {
		// Previous states are dropped. Each saved quest gets a fresh state before its data is
		// applied.
		_questProgress = new Dictionary<Quest, QuestState>();// clear quest state..

		foreach ( QuestManager.QuestState.QuestStateSaveData quest_state_data in save_data.questStates ) {
			Quest referenced_quest = null;
			// The first quest with a matching GameObject name is used. Save entries with no match
			// are skipped silently.
			foreach ( Quest quest in GetInstance().quests ) {
				if ( quest_state_data.questName == quest.gameObject.name ) {
					referenced_quest = quest;
					break;
				}
			}

			if ( referenced_quest != null ) {
				GetQuestState( referenced_quest ).DeserializeData( quest_state_data );
			}
		}
	}

	/// <summary>
	/// Add a journal update entry. If the previous journal entry is the same update entry, that previous journal entry gets overwritten.
	/// </summary>
	/// <param name="quest_state"></param>
	/// <param name="entry_type"></param>
	public void AddJournalEntry( QuestState quest_state, JournalUpdateEntry.JournalUpdateEntryType entry_type ) {
		// Nothing is queued without a dungeon or while resetting.
		if ( Globals.GetInstance().GetDungeon() == null || Globals.GetInstance().isResetting ) {
			return;
		}

		if ( journalUpdateEntries.Count > 0 ) {
			// Remove the previous entry and push this one forwards if it's referring to the same objective.
			if ( journalUpdateEntries[ 0 ].questState.GetCurrentStep() == quest_state.GetCurrentStep() && entry_type > JournalUpdateEntry.JournalUpdateEntryType.QuestFailed && journalUpdateEntries[ 0 ].entryType > JournalUpdateEntry.JournalUpdateEntryType.QuestFailed ) {
				journalUpdateEntries.RemoveAt( 0 );
				// The front entry is replaced by a fresh snapshot of the current state and shown
				// again.
				journalUpdateEntries.Insert( 0, new JournalUpdateEntry( new QuestState( quest_state ), entry_type ) );
				if ( Globals.GetInstance().GetDungeon() != null ) {
					Globals.GetInstance().GetDungeon().ShowJournalUpdateEntries();
				}
				return;
			}
			else {
				// Otherwise a queued progress entry for the same step only has its type
				// overwritten, and it keeps its older snapshot.
				foreach ( JournalUpdateEntry entry in journalUpdateEntries ) {
					if ( entry.entryType > JournalUpdateEntry.JournalUpdateEntryType.QuestFailed 
					  && entry_type > JournalUpdateEntry.JournalUpdateEntryType.QuestFailed 
					  && entry.questState.GetCurrentStep() == quest_state.GetCurrentStep() ) {
						entry.entryType = entry_type;
						return;
					}
				}
			}
		}

		journalUpdateEntries.Add( new JournalUpdateEntry( new QuestState( quest_state ), entry_type ) );
		// Display is triggered only when this is the sole queued entry and the level has started.
		if ( Globals.GetInstance().GetDungeon() != null 
		  && Globals.GetInstance().GetDungeon().IsLevelStarted() 
		  && journalUpdateEntries.Count == 1 ) {
			Globals.GetInstance().GetDungeon().ShowJournalUpdateEntries();
		}
	}

	/// <summary>
	/// serializable save structure for quest manager..
	/// </summary>
	public class QuestSaveData
	{
		public List<QuestState.QuestStateSaveData> questStates;
	}
}

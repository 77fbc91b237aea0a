/*
 * Shows one character attribute as a UI row. UpdateForCharacter evaluates a number for the
 * character, writes it with a suffix into a label, and can map the rounded number to a nickname
 * line from a text resource. The name and description are loaded lazily from another text resource
 * chosen by attributeKey. Hover and select toggle the background. When no joystick is in use,
 * hover also asks the owning AttributeList to select this row, so Initialize must supply that list
 * before mouse hover occurs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AttributeDisplay : MonoBehaviour {
	public delegate void AttributeDisplayCallback(AttributeDisplay attribute_display, bool over);

	/// <summary>
	/// Owning list, set by Initialize; OnHover routes mouse selection through it.
	/// </summary>
	protected AttributeList _context;
	public GameObject background;
	public AttributeDisplayCallback onHover;
	public string attributeKey;
	public string attributeExpressionOverride = string.Empty;
	public ExpressionPrefab attributeExpressionOverridePrefab;
	public string suffix = string.Empty;

	public Text attributeNameLabel;

	public Text attributeValueLabel;

	public Text attributeNicknameLabel;
	protected string _attributeName = string.Empty;
	protected string _attributeDescription = string.Empty;

	protected List<string> nicknames;

	public void Initialize(AttributeList context) {
		_context = context;
	}

	public void UpdateForCharacter(BaseCharacter character) {
		if (character == null) {
			return;
		}
		GetDataFromText();

		float val = 0f;
		ContextTagQuery tag_query = character.GetContextTagQuery();
		// Every evaluation below receives the character's context tags plus "show_in_menu".
		tag_query.Add("show_in_menu");

		// Precedence: the expression prefab first, then the expression string, then a plain lookup
		// by attributeKey.
		if (attributeExpressionOverridePrefab != null) {
			val = attributeExpressionOverridePrefab.Evaluate(character, tag_query);
		}
		else if (attributeExpressionOverride != string.Empty) {
			val = BaseEntity.EvaluateParam(attributeExpressionOverride, character, tag_query);
		}
		else {
			val = character.GetAttributeValue(CharacterAttributeManager.GetInstance().GetAttributeIndex(attributeKey), tag_query);
		}
		attributeValueLabel.text = val + suffix;

		if (nicknames.Count > 0 && attributeNicknameLabel != null) {
			// Rounds and clamps the value into the nickname range. For example, 2.6 with three
			// nicknames rounds to 3 and clamps to index 2, and a negative value maps to index 0.
			int index = (int)Mathf.Clamp(Mathf.Round(val), 0, nicknames.Count - 1);
			attributeNicknameLabel.text = nicknames[index];
		}
	}

	public void OnSelect(bool selected) {
		if (selected) {
			background.SetActive(true);
		}
		else {
			background.SetActive(false);
		}
	}

	public void OnHover(bool over) {
		OnSelect(over);
		if (onHover != null) {
			onHover.Invoke(this, over);
		}

		// With a joystick, selection is driven by AttributeList.HandleInput, so hover only changes
		// the background and fires the callback.
		if (GameInput.IsJoystick()) {
			return;
		}
		if (over) {
			_context.SelectItem(this);
		}
		else {
			_context.SelectItem(null);
		}
	}

	public string GetName() {
		GetDataFromText();
		return _attributeName;
	}

	public string GetDescription() {
		GetDataFromText();
		return _attributeDescription;
	}

	public void GetDataFromText() {
		// Loads the nicknames only once, where null means not yet loaded and an empty list means
		// no file. Each '\n'-separated line becomes one entry, indexed by the rounded value.
		if (nicknames == null) {
			nicknames = new List<string>();
			TextAsset nicknames_file = Resources.Load("Text Assets/nicknames_" + attributeKey.ToLower()) as TextAsset;
			if (nicknames_file != null) {
				string[] lines = nicknames_file.text.Split('\n');
				foreach (string line in lines) {
					nicknames.Add(line);
				}
			}
		}

		// Once loaded, the name and description are cached. If the file is missing, both stay
		// empty and loading is retried on every call.
		if (_attributeDescription != string.Empty || _attributeName != string.Empty) {
			return;
		}

		TextAsset file = Resources.Load("Text Assets/attribute_" + attributeKey.ToLower()) as TextAsset;
		if (file != null) {
			string text = file.text;
			// The first line is the name and everything after the first newline is the
			// description.
			_attributeName = text.Substring(0, text.IndexOf('\n'));
			_attributeDescription = text.Substring(text.IndexOf('\n') + 1);
		}
	}
}

/*
 * An optional level variant chosen by LevelType.Initialize. Its comma-separated tags are trimmed
 * and lowercased into a new list on every call.
 */
using System.Collections.Generic;

using UnityEngine;

public class LevelVariant : MonoBehaviour
{
	[SerializeField] public string variantName;
	[SerializeField] public string variantMessage;
	[SerializeField] public string dungeonTags;
	protected List<string> _tags;

	public List<string> GetDungeonTags()
	{
		_tags = new List<string>();
		foreach (string tag in dungeonTags.Split(','))
		{
			_tags.Add(tag.Trim().ToLower());
		}
		return _tags;
	}
}

/*
 * Keeps the object active only when every comma-separated tag fits the current level type's
 * dungeon tags: plain tags must be present, tags prefixed with '!' must be absent, looked up
 * lowercased. Empty entries are skipped, so an empty string leaves it active.
 */
using UnityEngine;

public class RequireDungeonTag : MonoBehaviour
{
	public string requiredTags = string.Empty;
	
	private void Start()
	{
		UpdateStatus();
	}
	
	public void UpdateStatus()
	{
		foreach (string tag in requiredTags.Split(','))
		{
			string cleanTag = tag;
			if (tag.Length > 0)
			{
				bool required = true;
				if (tag[0] == '!')
				{
					cleanTag = cleanTag.Substring(1);
					required = false;
				}
				
				if (Globals.GetInstance().GetDungeon().GetLevelType().GetDungeonTags().Contains(cleanTag.ToLower()) != required)
				{
					gameObject.SetActive(false);
					return;
				}
			}
		}
		
		gameObject.SetActive(true);
	}
}

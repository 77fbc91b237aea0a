/*
 * Interns attribute names as dense integer indices, giving each new name the next index on first
 * lookup and keeping a two-way mapping.
 */
using System.Collections.Generic;

public class CharacterAttributeManager
{
	protected static CharacterAttributeManager _instance;
	protected Dictionary<string, int> _lookupTable;
	protected List<string> _attributes;

	public CharacterAttributeManager()
	{
		_lookupTable = new Dictionary<string, int> ();
		_attributes = new List<string> ();
	}

	public static CharacterAttributeManager GetInstance()
	{
		if (_instance == null)
			_instance = new CharacterAttributeManager ();
		return _instance;
	}

	public int GetAttributeIndex(string attribute)
	{
		int index = -1;
		if (!_lookupTable.TryGetValue(attribute, out index))
		{
			// A name not seen before gets the current count, e.g. the third new name gets 2, so
			// list position always equals the stored index.
			index = _attributes.Count;
			_lookupTable[attribute] = index;
			_attributes.Add(attribute);
		}
		return index;
	}

	public string GetAttributeName(int index)
	{
		// Out-of-range indices yield null instead of throwing.
		if (index >= _attributes.Count || index < 0)
			return null;
		return _attributes[index];
	}
}

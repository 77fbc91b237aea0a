/*
 * Keeps a set of trimmed tag strings and answers whether required tags are present or, with a
 * leading '!', absent. Every Add sets a dirty flag that stays until Flush.
 */
using UnityEngine;
using System.Collections.Generic;

public class ContextTagQuery {
	public ContextTagQuery() {
		tags = new Dictionary<string, bool>();
	}
	public bool IsDirty() {
		return _dirty;
	}
	public void Flush() {
		_dirty = false;
	}
	public void Add(List<string> context_tags) {
		Add(context_tags, string.Empty);
	}
	/// <summary>
	/// Each nonblank tag is stored with the trimmed prefix in front, e.g. prefix "enemy_ " and tag
	/// "dead" give "enemy_dead".
	/// </summary>
	public void Add(ContextTagQuery tag_query, string prefix) {
		prefix = FormatContextTag(prefix);
		foreach (string tag in tag_query.tags.Keys) {
			if (FormatContextTag(tag) != string.Empty) {
				Add(FormatContextTag(prefix + tag));
			}
		}
	}
	public void Add(List<string> context_tags, string prefix) {
		prefix = FormatContextTag(prefix);
		foreach (string tag in context_tags) {
			if (FormatContextTag(tag) != string.Empty) {
				Add(FormatContextTag(prefix + tag));
			}
		}
	}
	/// <summary>
	/// Every tag is preceded by a comma, so tags a and b give ",a,b".
	/// </summary>
	public override string ToString() {
		string result = string.Empty;
		foreach (string s in tags.Keys) {
			result += "," + s;
		}
		return result;
	}
	public void Add(string new_tag) {
		_dirty = true;
		tags[FormatContextTag(new_tag)] = true;
	}
	/// <summary>
	/// Every tag must match; an empty array returns true.
	/// </summary>
	public bool HasContextTag(string[] context_tags) {
		foreach (string tag in context_tags) {
			if (!HasContextTag(tag)) {
				return false;
			}
		}

		return true;
	}
	/// <summary>
	/// An empty tag always matches, and "!open" matches when "open" is absent.
	/// </summary>
	public bool HasContextTag(string context_tag) {
		if (context_tag == string.Empty) {
			return true;
		}
		context_tag = FormatContextTag(context_tag);
		bool flipstate = true;
		if (context_tag[0] == '!') {
			flipstate = false;
			context_tag = context_tag.Remove(0, 1);
		}
		return tags.ContainsKey(context_tag) == flipstate;
	}
	public string FormatContextTag(string context_tag) {
		return context_tag.Trim();
	}
	public Dictionary<string, bool> tags;
	protected bool _dirty = false;
}

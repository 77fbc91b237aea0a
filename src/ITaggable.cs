/// <summary>
/// Something carrying item tags, so lists of it can be filtered by tag (Util.FilterTaggedList).
/// </summary>
public interface ITaggable
{
	bool HasItemTag(string item_tag);
}

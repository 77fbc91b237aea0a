// Stand-in for the Unity engine (not Unity): the UI's rectangle transforms, with a plain anchor layout.
namespace UnityEngine
{
	public class RectTransform : Transform
	{
		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}

		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		// The size beyond the part the anchors give from the parent's rectangle.
		public Vector2 sizeDelta = new Vector2(100f, 100f);

		// The pivot's position from the anchors; anchors and pivots are taken as centred, so it is the local position.
		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		// This rectangle in its own space, around the pivot.
		public Rect rect
		{
			get
			{
				Vector2 size = GetSize();
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Vector2 parentSize = GetParentSize();
			if (axis == Axis.Horizontal)
			{
				sizeDelta.x = size - parentSize.x * (anchorMax.x - anchorMin.x);
			}
			else
			{
				sizeDelta.y = size - parentSize.y * (anchorMax.y - anchorMin.y);
			}
		}

		protected Vector2 GetSize()
		{
			Vector2 parentSize = GetParentSize();
			return new Vector2(sizeDelta.x + parentSize.x * (anchorMax.x - anchorMin.x), sizeDelta.y + parentSize.y * (anchorMax.y - anchorMin.y));
		}

		protected Vector2 GetParentSize()
		{
			RectTransform parentRect = parent as RectTransform;
			return parentRect == null ? Vector2.zero : parentRect.rect.size;
		}
	}
}

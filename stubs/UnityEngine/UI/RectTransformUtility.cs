// Stand-in for the Unity engine (not Unity): rectangle helpers for a UI that is a screen overlay (world space is screen pixels).
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		// The bounds of child's rectangles (its own and those below it) in root's space.
		public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
		{
			RectTransform[] rects = child.GetComponentsInChildren<RectTransform>(false);
			if (rects.Length == 0)
			{
				return new Bounds(Vector3.zero, Vector3.zero);
			}
			Bounds bounds = new Bounds(root.InverseTransformPoint(rects[0].position), Vector3.zero);
			foreach (RectTransform rect in rects)
			{
				Rect r = rect.rect;
				bounds.Encapsulate(root.InverseTransformPoint(rect.TransformPoint(new Vector3(r.x, r.y, 0f))));
				bounds.Encapsulate(root.InverseTransformPoint(rect.TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f))));
			}
			return bounds;
		}

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = rect.InverseTransformPoint(screenPoint);
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector2 local;
			ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local);
			Rect r = rect.rect;
			return local.x >= r.x && local.x <= r.x + r.width && local.y >= r.y && local.y <= r.y + r.height;
		}
	}
}

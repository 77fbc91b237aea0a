// Stand-in for the Unity engine (not Unity): UI graphics (text and images), which keep their state and draw nothing.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}
}

namespace UnityEngine.UI
{
	public class Graphic : UIBehaviour
	{
		public Color color = Color.white;

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}
	}

	public class MaskableGraphic : Graphic
	{
		public class CullStateChangedEvent : UnityEvent<bool>
		{
		}

		// Nothing is culled here, so this is never invoked.
		public CullStateChangedEvent onCullStateChanged = new CullStateChangedEvent();
	}

	public class Text : MaskableGraphic
	{
		public string text = "";
		public int fontSize = 14;
		public TextAnchor alignment = TextAnchor.UpperLeft;

		// A plain estimate: characters half the font size wide, lines the font size high, wrapped to the rectangle's width.
		public float preferredHeight
		{
			get
			{
				if (string.IsNullOrEmpty(text))
				{
					return 0f;
				}
				float width = rectTransform == null ? 0f : rectTransform.rect.width;
				float charWidth = fontSize * 0.5f;
				int lines = 0;
				foreach (string line in text.Split('\n'))
				{
					lines += width > 0f ? Math.Max(1, (int)Math.Ceiling(line.Length * charWidth / width)) : 1;
				}
				return lines * fontSize;
			}
		}
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
		public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
	}

	public static class MaskUtilities
	{
		// Masks are not drawn, so there is nothing to tell.
		public static void Notify2DMaskStateChanged(Component mask)
		{
		}
	}
}

// Stand-in for the Unity engine (not Unity): textures and sprites (blank, but Texture2D keeps real pixels).
namespace UnityEngine
{
	public class Texture : Object
	{
	}

	public class Texture2D : Texture
	{
		protected Color[] _pixels = new Color[0];

		// A blank texture without pixels (for placeholder assets; not Unity's).
		public Texture2D()
		{
		}

		public Color[] GetPixels()
		{
			return (Color[])_pixels.Clone();
		}

		public void SetPixels(Color[] colors)
		{
			_pixels = (Color[])colors.Clone();
		}

		// Pixels live only in memory, so there is nothing to upload.
		public void Apply()
		{
		}
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
		}

		// There is no texture memory: these do nothing.
		public bool Create()
		{
			return true;
		}

		public void Release()
		{
		}

		public void DiscardContents()
		{
		}
	}

	public class Sprite : Object
	{
	}

	public static class Graphics
	{
		// Nothing is drawn.
		public static void Blit(Texture source, RenderTexture dest)
		{
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
		}
	}
}

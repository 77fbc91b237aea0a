// Stand-in for the Unity engine (not Unity): screen, cursor and render/quality settings, kept as plain values.
namespace UnityEngine
{
	public static class Screen
	{
		/// <summary>
		/// Fixed at 1280 by 720 in this stub, unlike Unity, which reports the real window size.
		/// </summary>
		public static int width = 1280;
		public static int height = 720;
	}

	public enum CursorLockMode
	{
		None = 0,
		Locked = 1,
		Confined = 2
	}

	public static class Cursor
	{
		public static CursorLockMode lockState = CursorLockMode.None;
	}

	public static class RenderSettings
	{
		public static Color ambientSkyColor = Color.black;
		public static float ambientIntensity = 1f;
		public static Color fogColor = Color.gray;
		public static Material skybox;
	}

	public enum AnisotropicFiltering
	{
		Disable = 0,
		Enable = 1,
		ForceEnable = 2
	}

	public static class QualitySettings
	{
		public static string[] names = new string[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		public static int vSyncCount = 1;
		public static AnisotropicFiltering anisotropicFiltering = AnisotropicFiltering.Enable;
		public static int antiAliasing = 0;
		public static int pixelLightCount = 4;
	}
}

// Stand-in for the Unity engine (not Unity): cameras (a plain perspective projection, nothing drawn), Component.camera and lights.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public RenderTexture targetTexture;

		// The first enabled, active camera tagged MainCamera.
		public static Camera main
		{
			get
			{
				foreach (Camera camera in allCameras)
				{
					if (camera.gameObject.tag == "MainCamera")
					{
						return camera;
					}
				}
				return null;
			}
		}

		// Set only while a camera renders, and nothing renders here.
		public static Camera current
		{
			get { return null; }
		}

		public static Camera[] allCameras
		{
			get
			{
				List<Camera> cameras = new List<Camera>();
				foreach (Camera camera in Object.FindObjectsOfType<Camera>())
				{
					if (camera.enabled && camera.gameObject.activeInHierarchy)
					{
						cameras.Add(camera);
					}
				}
				return cameras.ToArray();
			}
		}

		// Viewport (0..1, 0..1) to a ray from the camera through that point of the view.
		public Ray ViewportPointToRay(Vector3 position)
		{
			float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			float aspect = (float)Screen.width / Screen.height;
			Vector3 local = new Vector3((position.x * 2f - 1f) * tan * aspect, (position.y * 2f - 1f) * tan, 1f);
			return new Ray(transform.position, transform.rotation * local.normalized);
		}
	}

	public partial class Component
	{
		// Unity 4's shortcut.
		public Camera camera
		{
			get { return GetComponent<Camera>(); }
		}
	}

	public enum LightType
	{
		Spot = 0,
		Directional = 1,
		Point = 2,
		Area = 3
	}

	public enum LightShadows
	{
		None = 0,
		Hard = 1,
		Soft = 2
	}

	public class Light : Behaviour
	{
		public LightType type = LightType.Point;
		public Color color = Color.white;
		public float intensity = 1f;
		public float range = 10f;
		public LightShadows shadows = LightShadows.None;
		public int cullingMask = -1;
	}
}

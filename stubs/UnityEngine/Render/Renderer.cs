// Stand-in for the Unity engine (not Unity): renderers, which keep their state and draw nothing.
using System;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off,
		On,
		TwoSided,
		ShadowsOnly
	}
}

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public bool receiveShadows = true;
		public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
		protected Material[] _sharedMaterials = new Material[0];
		// A copy made by Instantiate makes its own material copies again.
		[NonSerialized] protected bool _materialsInstanced;

		public Material sharedMaterial
		{
			get { return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null; }
			set { sharedMaterials = new Material[] { value }; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])_sharedMaterials.Clone(); }
			set { _sharedMaterials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		// Unity 4's switch for shadowCastingMode.
		public bool castShadows
		{
			get { return shadowCastingMode != Rendering.ShadowCastingMode.Off; }
			set { shadowCastingMode = value ? Rendering.ShadowCastingMode.On : Rendering.ShadowCastingMode.Off; }
		}

		// As in Unity, the first use of material(s) gives this renderer its own copies.
		public Material material
		{
			get { return materials.Length > 0 ? _sharedMaterials[0] : null; }
			set { sharedMaterial = value; _materialsInstanced = true; }
		}

		public Material[] materials
		{
			get
			{
				if (!_materialsInstanced)
				{
					for (int i = 0; i < _sharedMaterials.Length; i++)
					{
						if (_sharedMaterials[i] != null)
						{
							_sharedMaterials[i] = new Material(_sharedMaterials[i]);
						}
					}
					_materialsInstanced = true;
				}
				return (Material[])_sharedMaterials.Clone();
			}
			set { sharedMaterials = value; _materialsInstanced = true; }
		}

		// Nothing is drawn, so the bounds are a point at the renderer's position.
		public Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Transform[] bones = new Transform[0];
		public Transform rootBone;
		public Mesh sharedMesh;
		public bool updateWhenOffscreen;

		public void BakeMesh(Mesh mesh)
		{
		}
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
	}

	public class LineRenderer : Renderer
	{
		protected Vector3[] _positions = new Vector3[2];

		public void SetVertexCount(int count)
		{
			Array.Resize(ref _positions, count);
		}

		public void SetPosition(int index, Vector3 position)
		{
			_positions[index] = position;
		}
	}

	public class TrailRenderer : Renderer
	{
	}

	public class Projector : Behaviour
	{
		public Material material;
		public float orthographicSize = 10f;
	}

	public class TextMesh : Component
	{
		public string text;
	}
}

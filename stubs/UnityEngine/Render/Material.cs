// Stand-in for the Unity engine (not Unity): materials and shaders, which keep their properties.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		protected static Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

		// Every shader name is known: it gives the same blank shader each time.
		public static Shader Find(string name)
		{
			Shader shader;
			if (!_shaders.TryGetValue(name, out shader))
			{
				shader = new Shader();
				shader.name = name;
				_shaders[name] = shader;
			}
			return shader;
		}
	}

	public class Material : Object
	{
		// One named property; a plain class so that Instantiate copies it.
		protected class Property
		{
			public string name;
			public Color color;
			public float number;
			public Vector4 vector;
			public Texture texture;
		}

		public Shader shader;
		protected List<Property> _properties = new List<Property>();

		// A blank material (for placeholder assets; not Unity's).
		public Material()
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			foreach (Property property in source._properties)
			{
				Property copy = GetProperty(property.name, true);
				copy.color = property.color;
				copy.number = property.number;
				copy.vector = property.vector;
				copy.texture = property.texture;
			}
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Vector2 mainTextureOffset
		{
			get { Vector4 v = GetProperty("_MainTex_Offset", true).vector; return new Vector2(v.x, v.y); }
			set { GetProperty("_MainTex_Offset", true).vector = value; }
		}

		// Shaders are blank, so a property exists once something has set it.
		public bool HasProperty(string propertyName)
		{
			return GetProperty(propertyName, false) != null;
		}

		public void SetColor(string propertyName, Color value)
		{
			GetProperty(propertyName, true).color = value;
		}

		public Color GetColor(string propertyName)
		{
			Property property = GetProperty(propertyName, false);
			return property == null ? new Color(0f, 0f, 0f, 0f) : property.color;
		}

		public void SetFloat(string propertyName, float value)
		{
			GetProperty(propertyName, true).number = value;
		}

		public float GetFloat(string propertyName)
		{
			Property property = GetProperty(propertyName, false);
			return property == null ? 0f : property.number;
		}

		public void SetVector(string propertyName, Vector4 value)
		{
			GetProperty(propertyName, true).vector = value;
		}

		public void SetTexture(string propertyName, Texture value)
		{
			GetProperty(propertyName, true).texture = value;
		}

		public Texture GetTexture(string propertyName)
		{
			Property property = GetProperty(propertyName, false);
			return property == null ? null : property.texture;
		}

		// Shader variants are not drawn, so keywords change nothing.
		public void EnableKeyword(string keyword)
		{
		}

		protected Property GetProperty(string propertyName, bool create)
		{
			foreach (Property property in _properties)
			{
				if (property.name == propertyName)
				{
					return property;
				}
			}
			if (!create)
			{
				return null;
			}
			Property added = new Property();
			added.name = propertyName;
			_properties.Add(added);
			return added;
		}
	}
}

// Stand-in for PlayMaker (HutongGames.PlayMaker), not the real library: an FSM's named variables, one list per type.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	[Serializable]
	public class NamedVariable
	{
		/// <summary>
		/// Here a variable holds only its name, while PlayMaker's variables also hold settings such
		/// as a tooltip and whether the variable is used.
		/// </summary>
		public string Name;

		internal NamedVariable Copy()
		{
			return (NamedVariable)MemberwiseClone();
		}
	}

	[Serializable]
	public class FsmInt : NamedVariable
	{
		public int Value;
	}

	[Serializable]
	public class FsmBool : NamedVariable
	{
		public bool Value;
	}

	[Serializable]
	public class FsmFloat : NamedVariable
	{
		public float Value;
	}

	[Serializable]
	public class FsmString : NamedVariable
	{
		public string Value;
	}

	[Serializable]
	public class FsmColor : NamedVariable
	{
		public Color Value;
	}

	[Serializable]
	public class FsmVector2 : NamedVariable
	{
		public Vector2 Value;
	}

	[Serializable]
	public class FsmVector3 : NamedVariable
	{
		public Vector3 Value;
	}

	[Serializable]
	public class FsmRect : NamedVariable
	{
		public Rect Value;
	}

	[Serializable]
	public class FsmQuaternion : NamedVariable
	{
		public Quaternion Value;
	}

	[Serializable]
	public class FsmGameObject : NamedVariable
	{
		public GameObject Value;
	}

	[Serializable]
	public class FsmObject : NamedVariable
	{
		public UnityEngine.Object Value;
	}

	[Serializable]
	public class FsmMaterial : NamedVariable
	{
		public Material Value;
	}

	[Serializable]
	public class FsmTexture : NamedVariable
	{
		public Texture Value;
	}

	[Serializable]
	public class FsmVariables
	{
		/// <summary>
		/// These are lists in this stub, while PlayMaker exposes arrays. PlayMaker's array and enum
		/// variable types have no list here.
		/// </summary>
		public List<FsmFloat> FloatVariables = new List<FsmFloat>();
		public List<FsmInt> IntVariables = new List<FsmInt>();
		public List<FsmBool> BoolVariables = new List<FsmBool>();
		public List<FsmString> StringVariables = new List<FsmString>();
		public List<FsmVector2> Vector2Variables = new List<FsmVector2>();
		public List<FsmVector3> Vector3Variables = new List<FsmVector3>();
		public List<FsmColor> ColorVariables = new List<FsmColor>();
		public List<FsmRect> RectVariables = new List<FsmRect>();
		public List<FsmQuaternion> QuaternionVariables = new List<FsmQuaternion>();
		public List<FsmGameObject> GameObjectVariables = new List<FsmGameObject>();
		public List<FsmObject> ObjectVariables = new List<FsmObject>();
		public List<FsmMaterial> MaterialVariables = new List<FsmMaterial>();
		public List<FsmTexture> TextureVariables = new List<FsmTexture>();

		public FsmVariables()
		{
		}

		// A copy whose variables are new objects with the same names and values.
		public FsmVariables(FsmVariables source)
		{
			FloatVariables = source.FloatVariables.ConvertAll(v => (FsmFloat)v.Copy());
			IntVariables = source.IntVariables.ConvertAll(v => (FsmInt)v.Copy());
			BoolVariables = source.BoolVariables.ConvertAll(v => (FsmBool)v.Copy());
			StringVariables = source.StringVariables.ConvertAll(v => (FsmString)v.Copy());
			Vector2Variables = source.Vector2Variables.ConvertAll(v => (FsmVector2)v.Copy());
			Vector3Variables = source.Vector3Variables.ConvertAll(v => (FsmVector3)v.Copy());
			ColorVariables = source.ColorVariables.ConvertAll(v => (FsmColor)v.Copy());
			RectVariables = source.RectVariables.ConvertAll(v => (FsmRect)v.Copy());
			QuaternionVariables = source.QuaternionVariables.ConvertAll(v => (FsmQuaternion)v.Copy());
			GameObjectVariables = source.GameObjectVariables.ConvertAll(v => (FsmGameObject)v.Copy());
			ObjectVariables = source.ObjectVariables.ConvertAll(v => (FsmObject)v.Copy());
			MaterialVariables = source.MaterialVariables.ConvertAll(v => (FsmMaterial)v.Copy());
			TextureVariables = source.TextureVariables.ConvertAll(v => (FsmTexture)v.Copy());
		}

		public NamedVariable[] GetAllNamedVariables()
		{
			List<NamedVariable> all = new List<NamedVariable>();
			all.AddRange(FloatVariables);
			all.AddRange(IntVariables);
			all.AddRange(BoolVariables);
			all.AddRange(StringVariables);
			all.AddRange(Vector2Variables);
			all.AddRange(Vector3Variables);
			all.AddRange(ColorVariables);
			all.AddRange(RectVariables);
			all.AddRange(QuaternionVariables);
			all.AddRange(GameObjectVariables);
			all.AddRange(ObjectVariables);
			all.AddRange(MaterialVariables);
			all.AddRange(TextureVariables);
			return all.ToArray();
		}

		public NamedVariable GetVariable(string name)
		{
			foreach (NamedVariable variable in GetAllNamedVariables())
			{
				if (variable.Name == name)
				{
					return variable;
				}
			}
			return null;
		}
	}
}

namespace HutongGames.PlayMaker.Actions
{
	// The namespace only: src/ imports it without using a name from it.
	internal class ActionsNamespace
	{
	}
}

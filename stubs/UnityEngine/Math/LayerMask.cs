// Stand-in for the Unity engine (not Unity): layer masks and the table of layer names.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		// One bit per layer.
		public int value;

		// Unity's built-in layers, then the layers the game asks for by name, numbered from 8.
		static readonly string[] _layerNames = new string[]
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"World Collider", "Door", "Ceiling", "Trigger", "Projectile", "Character Containers", "Character Model", "Third Person Model",
			"First Person Weapon", "See Through", "Nav Graph Obstacle", "Entity", "", "", "", "",
			"", "", "", "", "", "", "", ""
		};

		public static implicit operator int(LayerMask mask)
		{
			return mask.value;
		}

		public static implicit operator LayerMask(int intVal)
		{
			LayerMask mask;
			mask.value = intVal;
			return mask;
		}

		// -1 for a name that is not in the table.
		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			return Array.IndexOf(_layerNames, layerName);
		}

		public static string LayerToName(int layer)
		{
			if (layer < 0 || layer >= _layerNames.Length)
			{
				return "";
			}
			return _layerNames[layer];
		}
	}
}

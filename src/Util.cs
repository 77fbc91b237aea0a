using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

/// <summary>
/// Shared helpers for lists, transforms, layers and colours. GetRandom and InitializeTransform are
/// extension methods, so they can also be called on a list or a GameObject directly.
/// </summary>
public static class Util
{
	/// <summary>
	/// A random entry of the list, drawn from rng when one is given, else from UnityEngine.Random.
	/// A null or empty list gives the default value (null for objects).
	/// </summary>
	public static T GetRandom<T>(this List<T> list, SeededRandom rng = null)
	{
		if (list == null || list.Count == 0)
		{
			return default(T);
		}
		if (rng != null)
		{
			return rng.GetRandom(list);
		}
		// The int Range excludes its max, so every index from 0 to Count - 1 can come up.
		return list[Random.Range(0, list.Count)];
	}

	/// <summary>
	/// Shuffles the list in place (Fisher-Yates), so every order is equally likely.
	/// </summary>
	public static void FastShuffle<T>(List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = Random.Range(0, i + 1);
			T tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
	}

	/// <summary>
	/// A new list holding the entries that have every comma-separated tag (a leading '!' asks for
	/// the tag's absence where the entry's HasItemTag supports it). The source list is left as it is.
	/// </summary>
	public static List<T> FilterTaggedList<T>(List<T> list, string tags) where T : ITaggable
	{
		List<T> output = new List<T>();
		if (list == null)
		{
			return output;
		}
		string[] tag_list = string.IsNullOrEmpty(tags) ? new string[0] : tags.Split(',');
		foreach (T item in list)
		{
			bool matches = true;
			foreach (string tag in tag_list)
			{
				if (tag.Trim().Length > 0 && !item.HasItemTag(tag))
				{
					matches = false;
					break;
				}
			}
			if (matches)
			{
				output.Add(item);
			}
		}
		return output;
	}

	/// <summary>
	/// Every component of type T in the loaded scenes, including those on inactive objects; prefabs
	/// and other assets are left out.
	/// </summary>
	public static List<T> FindAllObjectsOfType<T>() where T : Component
	{
		List<T> output = new List<T>();
		foreach (T obj in Resources.FindObjectsOfTypeAll<T>())
		{
			if (!IsPrefab(obj.gameObject))
			{
				output.Add(obj);
			}
		}
		return output;
	}

	/// <summary>
	/// The strings one per line, e.g. for listing names in a popup.
	/// </summary>
	public static string StringifyList(List<string> list)
	{
		return string.Join("\n", list.ToArray());
	}

	/// <summary>
	/// Resets the local position, rotation and scale, so the object sits exactly on its parent.
	/// </summary>
	public static void InitializeTransform(this GameObject obj)
	{
		obj.transform.localPosition = Vector3.zero;
		obj.transform.localRotation = Quaternion.identity;
		obj.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// The first transform named child_name in root or below it (depth first), or null.
	/// </summary>
	public static Transform FindChildByName(string child_name, Transform root)
	{
		if (root == null)
		{
			return null;
		}
		if (root.name == child_name)
		{
			return root;
		}
		foreach (Transform child in root)
		{
			Transform found = FindChildByName(child_name, child);
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// Same search as FindChildByName, with the root given first.
	/// </summary>
	public static Transform FindDescendent(Transform root, string child_name)
	{
		return FindChildByName(child_name, root);
	}

	/// <summary>
	/// The transform under analog_root that sits at the same path of names as target does under
	/// source_root, e.g. the rig's "Arm/Hand" for a model's "Arm/Hand". Null when the path doesn't
	/// exist there or target is not under source_root.
	/// </summary>
	public static Transform FindAnalogByName(Transform target, Transform source_root, Transform analog_root)
	{
		List<string> path = new List<string>();
		Transform current = target;
		while (current != source_root)
		{
			if (current == null)
			{
				return null;
			}
			path.Insert(0, current.name);
			current = current.parent;
		}

		Transform analog = analog_root;
		foreach (string step in path)
		{
			Transform next = null;
			foreach (Transform child in analog)
			{
				if (child.name == step)
				{
					next = child;
					break;
				}
			}
			if (next == null)
			{
				return null;
			}
			analog = next;
		}
		return analog;
	}

	/// <summary>
	/// The first T on the transform or one of its parents, active or not; null when there is none.
	/// </summary>
	public static T FindInParent<T>(Transform transform) where T : Component
	{
		for (Transform current = transform; current != null; current = current.parent)
		{
			T found = current.GetComponent<T>();
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// True when child is parent itself or lies anywhere below it.
	/// </summary>
	public static bool IsChildOf(Transform child, Transform parent)
	{
		for (Transform current = child; current != null; current = current.parent)
		{
			if (current == parent)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// All objects below obj (children, grandchildren...), inactive ones included; obj itself is not
	/// in the list.
	/// </summary>
	public static GameObject[] GetDescendants(GameObject obj)
	{
		List<GameObject> output = new List<GameObject>();
		foreach (Transform child in obj.transform)
		{
			output.Add(child.gameObject);
			output.AddRange(GetDescendants(child.gameObject));
		}
		return output.ToArray();
	}

	/// <summary>
	/// A copy of template placed under parent, keeping the template's local layout (as UI rows need).
	/// </summary>
	public static GameObject CreateChild(GameObject template, GameObject parent)
	{
		GameObject child = Object.Instantiate(template) as GameObject;
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	/// <summary>
	/// With one layer, puts obj and everything below it on that layer. With a replacement layer,
	/// only the objects now on layer move, to replacement (e.g. Default parts take their holder's
	/// layer).
	/// </summary>
	public static void SetLayerRecursively(GameObject obj, int layer, int? replacement = null)
	{
		if (replacement == null)
		{
			obj.layer = layer;
		}
		else if (obj.layer == layer)
		{
			obj.layer = replacement.Value;
		}
		foreach (Transform child in obj.transform)
		{
			SetLayerRecursively(child.gameObject, layer, replacement);
		}
	}

	/// <summary>
	/// Tag counterpart of SetLayerRecursively: with one tag, tags everything; with a replacement,
	/// only the objects carrying tag are retagged.
	/// </summary>
	public static void SetTagRecursively(GameObject obj, string tag, string replacement = null)
	{
		if (replacement == null)
		{
			obj.tag = tag;
		}
		else if (obj.tag == tag)
		{
			obj.tag = replacement;
		}
		foreach (Transform child in obj.transform)
		{
			SetTagRecursively(child.gameObject, tag, replacement);
		}
	}

	/// <summary>
	/// A permanent object survives level loads (DontDestroyOnLoad); turning it off moves it back
	/// into the current scene, so the next level load removes it. Only root objects can be made
	/// permanent, so callers detach them first.
	/// </summary>
	public static void SetObjectPermanence(GameObject obj, bool permanent)
	{
		if (permanent)
		{
			Object.DontDestroyOnLoad(obj);
		}
		else
		{
			SceneManager.MoveGameObjectToScene(obj, SceneManager.GetActiveScene());
		}
	}

	/// <summary>
	/// True for an asset (a prefab reference), which belongs to no scene, rather than a scene object.
	/// </summary>
	public static bool IsPrefab(GameObject obj)
	{
		return string.IsNullOrEmpty(obj.scene.name);
	}

	/// <summary>
	/// Whether obj is part of the static level geometry that can be combined: it has a mesh
	/// renderer and no Rigidbody moves it. Objects under a BaseCullable hide themselves; they count
	/// only when include_culled is set (as for measuring a room), since combining them would stop
	/// their own culling.
	/// </summary>
	public static bool ShouldBeBatched(GameObject obj, bool include_culled = true)
	{
		if (obj.GetComponent<MeshRenderer>() == null)
		{
			return false;
		}
		if (obj.GetComponentInParent<Rigidbody>() != null)
		{
			return false;
		}
		if (!include_culled && obj.GetComponentInParent<BaseCullable>() != null)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// True when obj's class or one of its base classes has the given name, e.g. "Weapon" for a
	/// Weapon or "BaseItem" for any item.
	/// </summary>
	public static bool IsObjectOfType(object obj, string type_name)
	{
		if (obj == null)
		{
			return false;
		}
		for (System.Type type = obj.GetType(); type != null; type = type.BaseType)
		{
			if (type.Name == type_name)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The size of the shortest turn between two angles in degrees, 0 to 180; 350 and 10 give 20.
	/// </summary>
	public static float AngleBetween(float a, float b)
	{
		return Mathf.Abs(Mathf.DeltaAngle(a, b));
	}

	/// <summary>
	/// Clamps an angle in degrees into the arc from min to max, going round the circle: with -20
	/// and 20, 350 gives -10 and 90 gives 20. The result lies between min and max.
	/// </summary>
	public static float ClampAngle(float angle, float min, float max)
	{
		float center = (min + max) * 0.5f;
		float half = (max - min) * 0.5f;
		float offset = Mathf.Clamp(Mathf.DeltaAngle(center, angle), -half, half);
		return center + offset;
	}

	/// <summary>
	/// The point of the segment from a to b that lies nearest to point.
	/// </summary>
	public static Vector3 ClosestPointOnLine(Vector3 a, Vector3 b, Vector3 point)
	{
		Vector3 line = b - a;
		float length_squared = Vector3.Dot(line, line);
		if (length_squared <= 0f)
		{
			return a;
		}
		float t = Mathf.Clamp01(Vector3.Dot(point - a, line) / length_squared);
		return a + line * t;
	}

	/// <summary>
	/// Distance between two points seen from above, ignoring height.
	/// </summary>
	public static float Get2DDistance(Vector3 a, Vector3 b)
	{
		float x = a.x - b.x;
		float z = a.z - b.z;
		return Mathf.Sqrt(x * x + z * z);
	}

	/// <summary>
	/// Packs a colour into one int, 8 bits per channel: red, green, blue, alpha from the top byte.
	/// </summary>
	public static int ColorToInt(Color color)
	{
		return (ToByte(color.r) << 24) | (ToByte(color.g) << 16) | (ToByte(color.b) << 8) | ToByte(color.a);
	}

	/// <summary>
	/// Unpacks a colour stored by ColorToInt.
	/// </summary>
	public static Color IntToColor(int value)
	{
		return new Color(((value >> 24) & 0xFF) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
	}

	static int ToByte(float channel)
	{
		return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f);
	}
}

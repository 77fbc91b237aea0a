// Stand-in for the Unity engine (not Unity): Instantiate's copy, done the way Unity's serialization copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		private static Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
		private static Assembly _engine = typeof(Object).Assembly;

		internal static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			if ((object)original == null || original._destroyed)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject go = original as GameObject;
			if ((object)go == null && original is Component)
			{
				go = ((Component)original).gameObject;
			}
			if ((object)go == null)
			{
				// A plain asset (material, mesh...): a copy of its fields.
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
				copy._name = original._name + "(Clone)";
				return copy;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject root = CopyTree(go._transform, null, map);
			root._name = go._name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, map, 0);
				}
			}
			if (place)
			{
				root._transform._localPosition = position;
				root._transform._localRotation = rotation;
			}
			else
			{
				root._transform._localPosition = go._transform.position;
				root._transform._localRotation = go._transform.rotation;
			}
			if (root.activeInHierarchy)
			{
				EngineHost.OnHierarchyActiveChanged(root, true);
			}
			return map[original];
		}

		// The objects and components of a hierarchy, without their fields yet.
		private static GameObject CopyTree(Transform source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject from = source._gameObject;
			GameObject to = new GameObject(from._name);
			to._activeSelf = from._activeSelf;
			to._tag = from._tag;
			to.layer = from.layer;
			map[from] = to;
			for (int i = 0; i < from._components.Count; i++)
			{
				Component c = from._components[i];
				Component copy;
				if (c is Transform)
				{
					copy = to._transform;
					if (c.GetType() != typeof(Transform))
					{
						to._transform.ReplaceWith((Transform)Activator.CreateInstance(c.GetType(), true));
						copy = to._transform;
						CopyFields(c, copy, map, 0);
					}
				}
				else
				{
					copy = (Component)Activator.CreateInstance(c.GetType(), true);
					copy._gameObject = to;
					to._components.Add(copy);
					if (copy is MonoBehaviour)
					{
						EngineHost._behaviours.Add((MonoBehaviour)copy);
					}
					if (c is Behaviour)
					{
						((Behaviour)copy)._enabled = ((Behaviour)c)._enabled;
					}
				}
				map[c] = copy;
			}
			Transform t = to._transform;
			t._localPosition = source._localPosition;
			t._localRotation = source._localRotation;
			t._localScale = source._localScale;
			if (parent != null)
			{
				t._parent = parent;
				parent._children.Add(t);
			}
			for (int i = 0; i < source._children.Count; i++)
			{
				CopyTree(source._children[i], t, map);
			}
			return to;
		}

		// Copies the serialized fields: for the engine's own types all their fields, for scripts the
		// public ones (not [NonSerialized]) and the [SerializeField] ones.
		private static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo field in GetFields(from.GetType()))
			{
				field.SetValue(to, CopyValue(field.GetValue(from), map, depth));
			}
		}

		private static FieldInfo[] GetFields(Type type)
		{
			FieldInfo[] result;
			if (_fields.TryGetValue(type, out result))
			{
				return result;
			}
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !IsSerializable(f.FieldType))
					{
						continue;
					}
					if (t.Assembly == _engine || f.IsPublic || f.IsDefined(typeof(SerializeField), false))
					{
						list.Add(f);
					}
				}
			}
			result = list.ToArray();
			_fields[type] = result;
			return result;
		}

		internal static bool IsSerializable(Type type)
		{
			if (type.IsArray)
			{
				return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return IsSerializable(type.GetGenericArguments()[0]);
			}
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
			{
				return true;
			}
			if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsPointer || type == typeof(object) || type.IsGenericType)
			{
				return false;
			}
			if (type.Assembly == typeof(object).Assembly)
			{
				return type == typeof(decimal);
			}
			// Any struct counts here, even one without [Serializable]; Unity serializes a custom
			// struct only when it has that attribute.
			return type.IsValueType || type.Assembly == _engine || type.IsDefined(typeof(SerializableAttribute), false);
		}

		// As Unity's serializer does for a new component, a serialized field left null becomes an
		// empty string, an empty list or array, or a new plain object.
		internal static void FillNulls(object obj, int depth)
		{
			foreach (FieldInfo field in GetFields(obj.GetType()))
			{
				Type type = field.FieldType;
				if (field.GetValue(obj) != null || typeof(Object).IsAssignableFrom(type) || type.IsValueType)
				{
					continue;
				}
				if (type == typeof(string))
				{
					field.SetValue(obj, "");
				}
				else if (type.IsArray)
				{
					field.SetValue(obj, Array.CreateInstance(type.GetElementType(), 0));
				}
				else if (typeof(IList).IsAssignableFrom(type))
				{
					field.SetValue(obj, Activator.CreateInstance(type));
				}
				else if (depth < 7 && type.Assembly != _engine && type.IsDefined(typeof(SerializableAttribute), false))
				{
					object value = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
					FillNulls(value, depth + 1);
					field.SetValue(obj, value);
				}
			}
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
			{
				return value;
			}
			Object obj = value as Object;
			if ((object)obj != null)
			{
				Object mapped;
				return map.TryGetValue(obj, out mapped) ? mapped : obj;
			}
			// Unity stops nesting plain classes at a depth of 7.
			if (depth > 7)
			{
				return null;
			}
			Type type = value.GetType();
			if (type.IsArray)
			{
				Array from = (Array)value;
				Array to = Array.CreateInstance(type.GetElementType(), from.Length);
				for (int i = 0; i < from.Length; i++)
				{
					to.SetValue(CopyValue(from.GetValue(i), map, depth), i);
				}
				return to;
			}
			if (value is IList)
			{
				IList from = (IList)value;
				IList to = (IList)Activator.CreateInstance(type);
				for (int i = 0; i < from.Count; i++)
				{
					to.Add(CopyValue(from[i], map, depth));
				}
				return to;
			}
			// A struct comes back as it is, so arrays, lists and Object references inside it are
			// shared with the original and not remapped to the clones; Unity's copy rebuilds and
			// remaps them.
			if (type.IsValueType)
			{
				return value;
			}
			// Unity's serializer needs no constructor: a class without a parameterless one (FloatRange) is copied too.
			object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			CopyFields(value, copy, map, depth + 1);
			return copy;
		}
	}
}

// Stand-in for the Unity engine (not Unity): transforms, with a hierarchy and local and world placement.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		World,
		Self
	}

	public partial class Transform : Component, IEnumerable
	{
		internal Vector3 _localPosition = Vector3.zero;
		internal Quaternion _localRotation = Quaternion.identity;
		internal Vector3 _localScale = Vector3.one;
		internal Transform _parent;
		internal List<Transform> _children = new List<Transform>();

		protected internal Transform()
		{
		}

		public Vector3 localPosition
		{
			get { return _localPosition; }
			set { _localPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return _localRotation; }
			set { _localRotation = value; }
		}

		public Vector3 localScale
		{
			get { return _localScale; }
			set { _localScale = value; }
		}

		public Vector3 position
		{
			get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
			set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
			set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		/// <summary>
		/// This is internal in this stub, unlike Unity, where lossyScale is public.
		/// </summary>
		internal Vector3 lossyScale
		{
			get { return _parent == null ? _localScale : Multiply(_parent.lossyScale, _localScale); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
		}

		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t._parent != null)
				{
					t = t._parent;
				}
				return t;
			}
		}

		public int childCount
		{
			get { return _children.Count; }
		}

		/// <summary>
		/// An index out of range throws the List's ArgumentOutOfRangeException in this stub, unlike
		/// Unity, which throws a UnityException.
		/// </summary>
		public Transform GetChild(int index)
		{
			return _children[index];
		}

		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < _children.Count; i++)
			{
				yield return _children[i];
			}
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if ((object)parent == _parent)
			{
				return;
			}
			if ((object)parent != null && parent.IsChildOf(this))
			{
				Debug.LogError("Can't make " + name + " a child of itself or of its own child.");
				return;
			}
			bool was_active = _gameObject.activeInHierarchy;
			Vector3 world_position = position;
			Quaternion world_rotation = rotation;
			Vector3 world_scale = lossyScale;
			if (_parent != null)
			{
				_parent._children.Remove(this);
			}
			_parent = parent;
			if (parent != null)
			{
				parent._children.Add(this);
			}
			if (worldPositionStays)
			{
				position = world_position;
				rotation = world_rotation;
				Vector3 parent_scale = parent == null ? Vector3.one : parent.lossyScale;
				_localScale = new Vector3(Divide(world_scale.x, parent_scale.x), Divide(world_scale.y, parent_scale.y), Divide(world_scale.z, parent_scale.z));
			}
			bool now_active = _gameObject.activeInHierarchy;
			if (was_active != now_active)
			{
				EngineHost.OnHierarchyActiveChanged(_gameObject, now_active);
			}
		}

		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; t != null; t = t._parent)
			{
				if ((object)t == parent)
				{
					return true;
				}
			}
			return false;
		}

		// A child by name, or by a path of names ("A/B"); inactive children count.
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform found = null;
				for (int i = 0; i < t._children.Count; i++)
				{
					if (t._children[i]._gameObject._name == part)
					{
						found = t._children[i];
						break;
					}
				}
				if (found == null)
				{
					return null;
				}
				t = found;
			}
			return t;
		}

		public int GetSiblingIndex()
		{
			// A transform with no parent always gives 0 in this stub, unlike Unity, which gives
			// its place among the scene's root objects.
			return _parent == null ? 0 : _parent._children.IndexOf(this);
		}

		public void SetSiblingIndex(int index)
		{
			// A root transform is left where it is in this stub, unlike Unity, which reorders it
			// among the scene's roots.
			if (_parent == null)
			{
				return;
			}
			_parent._children.Remove(this);
			_parent._children.Insert(Math.Max(0, Math.Min(index, _parent._children.Count)), this);
		}

		public void SetAsLastSibling()
		{
			if (_parent != null)
			{
				SetSiblingIndex(_parent._children.Count - 1);
			}
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = _localRotation * Multiply(_localScale, position) + _localPosition;
			return _parent == null ? p : _parent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = _parent == null ? position : _parent.InverseTransformPoint(position);
			p = Quaternion.Inverse(_localRotation) * (p - _localPosition);
			return new Vector3(Divide(p.x, _localScale.x), Divide(p.y, _localScale.y), Divide(p.z, _localScale.z));
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public Vector3 TransformVector(Vector3 vector)
		{
			Vector3 v = _localRotation * Multiply(_localScale, vector);
			return _parent == null ? v : _parent.TransformVector(v);
		}

		public void Translate(Vector3 translation)
		{
			Translate(translation, Space.Self);
		}

		public void Translate(Vector3 translation, Space relativeTo)
		{
			position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
		}

		public void Translate(float x, float y, float z)
		{
			Translate(new Vector3(x, y, z));
		}

		public void Rotate(Vector3 eulerAngles)
		{
			Rotate(eulerAngles, Space.Self);
		}

		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			Quaternion r = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self)
			{
				_localRotation = _localRotation * r;
			}
			else
			{
				rotation = r * rotation;
			}
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
		}

		// Puts the given transform (a RectTransform added to this object) in this one's place.
		internal void ReplaceWith(Transform other)
		{
			other._gameObject = _gameObject;
			other._localPosition = _localPosition;
			other._localRotation = _localRotation;
			other._localScale = _localScale;
			other._parent = _parent;
			other._children = _children;
			if (_parent != null)
			{
				_parent._children[_parent._children.IndexOf(this)] = other;
			}
			for (int i = 0; i < _children.Count; i++)
			{
				_children[i]._parent = other;
			}
			_gameObject._components[_gameObject._components.IndexOf(this)] = other;
			_gameObject._transform = other;
			_children = new List<Transform>();
			_parent = null;
			_destroyed = true;
		}

		private static Vector3 Multiply(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		private static float Divide(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}
	}
}

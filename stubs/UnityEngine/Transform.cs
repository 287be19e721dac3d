// Stand-in for UnityEngine.Transform (Unity engine): the hierarchy of GameObjects with local and world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform parentTransform;
		[NonSerialized] internal List<Transform> children = new List<Transform>();
		Vector3 position_ = Vector3.zero;
		Quaternion rotation_ = Quaternion.identity;
		Vector3 scale_ = Vector3.one;

		internal void MoveTo(Transform other)
		{
			other.position_ = position_;
			other.rotation_ = rotation_;
			other.scale_ = scale_;
			other.parentTransform = parentTransform;
			if((object)parentTransform != null)
				parentTransform.children[parentTransform.children.IndexOf(this)] = other;
			other.children = children;
			foreach(Transform child in children)
				child.parentTransform = other;
			children = new List<Transform>();
			parentTransform = null;
		}

		public Vector3 localPosition
		{
			get { return position_; }
			set { position_ = value; }
		}

		public Quaternion localRotation
		{
			get { return rotation_; }
			set { rotation_ = value; }
		}

		public Vector3 localScale
		{
			get { return scale_; }
			set { scale_ = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return rotation_.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return (object)parentTransform == null ? position_ : parentTransform.TransformPoint(position_); }
			set { localPosition = (object)parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (object)parentTransform == null ? rotation_ : parentTransform.rotation * rotation_; }
			set { localRotation = (object)parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return (object)parentTransform == null ? scale_ : Vector3.Scale(parentTransform.lossyScale, scale_); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(position_, rotation_, scale_);
				return (object)parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return localToWorldMatrix.inverse; }
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			return localToWorldMatrix.MultiplyPoint3x4(position);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			return worldToLocalMatrix.MultiplyPoint3x4(position);
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion delta = Quaternion.AngleAxis(angle, axis);
			position = point + delta * (position - point);
			rotation = delta * rotation;
		}

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if(ReferenceEquals(parent, parentTransform))
				return;
			bool wasActive = gameObject.activeInHierarchy;
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			if((object)parentTransform != null)
				parentTransform.children.Remove(this);
			parentTransform = parent;
			if((object)parent != null)
				parent.children.Add(this);
			if(worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				Vector3 parentScale = (object)parent == null ? Vector3.one : parent.lossyScale;
				localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
			}
			if(wasActive != gameObject.activeInHierarchy)
				Engine.OnHierarchyActiveChanged(gameObject, !wasActive);
		}

		static float Divide(float a, float b)
		{
			return b == 0f ? a : a / b;
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while((object)t.parentTransform != null)
					t = t.parentTransform;
				return t;
			}
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public Transform Find(string name)
		{
			Transform current = this;
			foreach(string part in name.Split('/'))
			{
				Transform next = null;
				foreach(Transform child in current.children)
				{
					if(child.name == part && !child.isDestroyed)
					{
						next = child;
						break;
					}
				}
				if((object)next == null)
					return null;
				current = next;
			}
			return current;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		public void SetSiblingIndex(int index)
		{
			if((object)parentTransform == null)
				return;
			List<Transform> siblings = parentTransform.children;
			siblings.Remove(this);
			siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}
	}
}

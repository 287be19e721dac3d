// Stand-in for UnityEngine.RectTransform (Unity engine): the Transform of a uGUI element. Its rect is computed from the parent's rect, the anchors, sizeDelta and pivot as in Unity; a change of size keeps the children's anchored positions and sends OnRectTransformDimensionsChange.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public enum Edge
		{
			Left = 0,
			Right = 1,
			Top = 2,
			Bottom = 3
		}

		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_SizeDelta = new Vector2(100f, 100f);
		Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMax
		{
			get { return m_AnchorMax; }
			set { Change(() => KeepAnchoredPosition(() => m_AnchorMax = value)); }
		}

		public Vector2 pivot
		{
			get { return m_Pivot; }
			set { Change(() => KeepAnchoredPosition(() => m_Pivot = value)); }
		}

		// The rectangle in this transform's local space: its size from the parent's rect, the anchors and sizeDelta; placed around the pivot
		public Rect rect
		{
			get
			{
				Rect parentRect = ParentRect();
				float width = parentRect.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
				float height = parentRect.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
				return new Rect(-m_Pivot.x * width, -m_Pivot.y * height, width, height);
			}
		}

		Rect ParentRect()
		{
			RectTransform parentRect = parentTransform as RectTransform;
			return (object)parentRect != null ? parentRect.rect : new Rect(0f, 0f, 0f, 0f);
		}

		// The point in the parent's space that the anchored position is measured from
		Vector2 AnchorReference()
		{
			Rect parentRect = ParentRect();
			return new Vector2(
				parentRect.x + parentRect.width * Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
				parentRect.y + parentRect.height * Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
		}

		Vector2 AnchoredPosition()
		{
			Vector3 local = localPosition;
			Vector2 reference = AnchorReference();
			return new Vector2(local.x - reference.x, local.y - reference.y);
		}

		void SetAnchoredPosition(Vector2 anchored)
		{
			Vector2 reference = AnchorReference();
			localPosition = new Vector3(reference.x + anchored.x, reference.y + anchored.y, localPosition.z);
		}

		void KeepAnchoredPosition(Action apply)
		{
			Vector2 anchored = AnchoredPosition();
			apply();
			SetAnchoredPosition(anchored);
		}

		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			bool vertical = edge == Edge.Top || edge == Edge.Bottom;
			bool far = edge == Edge.Top || edge == Edge.Right;
			float anchor = far ? 1f : 0f;
			Change(() =>
			{
				Vector2 anchored = AnchoredPosition();
				if(vertical)
				{
					m_AnchorMin.y = anchor;
					m_AnchorMax.y = anchor;
					m_SizeDelta.y = size;
					anchored.y = far ? -inset - size * (1f - m_Pivot.y) : inset + size * m_Pivot.y;
				}
				else
				{
					m_AnchorMin.x = anchor;
					m_AnchorMax.x = anchor;
					m_SizeDelta.x = size;
					anchored.x = far ? -inset - size * (1f - m_Pivot.x) : inset + size * m_Pivot.x;
				}
				SetAnchoredPosition(anchored);
			});
		}

		// Corners in local space, clockwise from bottom left
		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			if(fourCornersArray == null || fourCornersArray.Length < 4)
			{
				Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
				return;
			}
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
			fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
			fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
		}

		// Corners in world space, clockwise from bottom left
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			if(fourCornersArray == null || fourCornersArray.Length < 4)
			{
				Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
				return;
			}
			GetLocalCorners(fourCornersArray);
			for(int i = 0; i < 4; i++)
				fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
		}

		// The rects and anchored positions of a RectTransform subtree, taken before a change
		class Snapshot
		{
			internal RectTransform owner;
			internal Rect rect;
			internal Vector2 anchored;
			internal List<Snapshot> children = new List<Snapshot>();

			internal static Snapshot Take(RectTransform owner)
			{
				Snapshot snapshot = new Snapshot { owner = owner, rect = owner.rect, anchored = owner.AnchoredPosition() };
				foreach(Transform child in owner.children)
				{
					RectTransform childRect = child as RectTransform;
					if((object)childRect != null && !childRect.isDestroyed)
						snapshot.children.Add(Take(childRect));
				}
				return snapshot;
			}

			// The children keep their anchored positions, as in Unity; every rect whose size changed is told
			internal void Apply(bool isRoot)
			{
				if(!isRoot)
					owner.SetAnchoredPosition(anchored);
				Rect now = owner.rect;
				if(now.width != rect.width || now.height != rect.height)
					owner.SendDimensionsChange();
				foreach(Snapshot child in children)
					child.Apply(false);
			}
		}

		void Change(Action apply)
		{
			Snapshot before = Snapshot.Take(this);
			apply();
			before.Apply(true);
		}

		void SendDimensionsChange()
		{
			GameObject owner = gameObject;
			if((object)owner == null || owner.isAsset || !owner.activeInHierarchy)
				return;
			foreach(Component component in owner.components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if(behaviour != null && behaviour.awoken && behaviour.isActiveAndEnabled)
					Messages.Call(behaviour, "OnRectTransformDimensionsChange", null, false);
			}
		}
	}
}

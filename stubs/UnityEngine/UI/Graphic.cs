// Stand-in for UnityEngine.UI.Graphic (Unity uGUI): a drawn uGUI element with its color and RectTransform; nothing is drawn, so no mesh is ever filled.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] Material m_Material;

		public virtual Material material
		{
			get { return m_Material; }
			set { m_Material = value; }
		}

		public Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		// Whether a pointer at the screen point sp hits this graphic; with no pointer input, an active graphic takes any point
		public virtual bool Raycast(Vector2 sp, Camera eventCamera)
		{
			return isActiveAndEnabled;
		}

		// The hook of the Unity 4.6 mesh rebuild; the stand-in draws nothing and never rebuilds, so the base adds no vertex
		protected virtual void OnFillVBO(List<UIVertex> vbo)
		{
		}
	}
}

// Stand-in for UnityEngine.Collider (Unity engine): a shape the code places; there is no physics simulation, but a ray cast against an enabled collider is a real test against its box in its transform's space.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		bool isEnabled = true;
		bool trigger;

		public bool enabled
		{
			get { return isEnabled; }
			set { isEnabled = value; }
		}

		public bool isTrigger
		{
			get { return trigger; }
			set { trigger = value; }
		}

		// The collider's shape as a box in its transform's local space
		internal virtual void LocalBox(out Vector3 center, out Vector3 size)
		{
			center = Vector3.zero;
			size = Vector3.zero;
		}

		internal bool isLive
		{
			get { return isEnabled && (object)gameObject != null && gameObject.activeInHierarchy && !isDestroyed; }
		}

		/// <summary>
		/// Always computed here, whereas Unity gives an empty box when the collider is disabled or
		/// its GameObject is inactive.
		/// </summary>
		public Bounds bounds
		{
			get
			{
				Vector3 center;
				Vector3 size;
				LocalBox(out center, out size);
				return WorldBounds(transform, center, size);
			}
		}

		// The world-space box around a local box
		internal static Bounds WorldBounds(Transform t, Vector3 center, Vector3 size)
		{
			Matrix4x4 m = t.localToWorldMatrix;
			Vector3 half = size * 0.5f;
			Bounds b = new Bounds(m.MultiplyPoint(center - half), Vector3.zero);
			for(int i = 1; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) != 0 ? half.x : -half.x, (i & 2) != 0 ? half.y : -half.y, (i & 4) != 0 ? half.z : -half.z);
				b.Encapsulate(m.MultiplyPoint(center + corner));
			}
			return b;
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			if(!isLive)
				return false;
			Vector3 center;
			Vector3 size;
			LocalBox(out center, out size);
			Transform t = transform;
			Matrix4x4 toLocal = t.worldToLocalMatrix;
			Vector3 origin = toLocal.MultiplyPoint(ray.origin);
			Vector3 direction = toLocal.MultiplyVector(ray.direction);
			float distance;
			int axis;
			float sign;
			if(!RayBox(origin, direction, center - size * 0.5f, center + size * 0.5f, out distance, out axis, out sign) || distance > maxDistance)
				return false;
			Vector3 localNormal = new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f);
			hitInfo.m_Point = ray.GetPoint(distance);
			hitInfo.m_Normal = t.localToWorldMatrix.MultiplyVector(localNormal).normalized;
			hitInfo.m_Distance = distance;
			hitInfo.m_Collider = this;
			return true;
		}

		// Slab test: the parameter where the ray enters the box (0 when it starts inside), the axis of the face it crosses and that face's side
		internal static bool RayBox(Vector3 origin, Vector3 direction, Vector3 min, Vector3 max, out float distance, out int axis, out float sign)
		{
			float enter = 0f;
			float exit = float.PositiveInfinity;
			axis = 0;
			sign = -1f;
			for(int i = 0; i < 3; i++)
			{
				float o = i == 0 ? origin.x : i == 1 ? origin.y : origin.z;
				float d = i == 0 ? direction.x : i == 1 ? direction.y : direction.z;
				float lo = i == 0 ? min.x : i == 1 ? min.y : min.z;
				float hi = i == 0 ? max.x : i == 1 ? max.y : max.z;
				if(Math.Abs(d) < 1e-12f)
				{
					if(o < lo || o > hi)
					{
						distance = 0f;
						return false;
					}
					continue;
				}
				float t1 = (lo - o) / d;
				float t2 = (hi - o) / d;
				float faceSign = -1f;
				if(t1 > t2)
				{
					float swap = t1;
					t1 = t2;
					t2 = swap;
					faceSign = 1f;
				}
				if(t1 > enter)
				{
					enter = t1;
					axis = i;
					sign = faceSign;
				}
				exit = Math.Min(exit, t2);
				if(enter > exit)
				{
					distance = 0f;
					return false;
				}
			}
			distance = enter;
			return true;
		}
	}
}

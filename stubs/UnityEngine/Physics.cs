// Stand-in for UnityEngine.Physics (Unity engine): no simulation; the queries test the colliders the code has placed (their boxes), nearest first.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		static List<Collider> LiveColliders(int layerMask)
		{
			List<Collider> colliders = new List<Collider>();
			foreach(Object found in Object.FindObjectsOfType(typeof(Collider)))
			{
				Collider collider = (Collider)found;
				if(collider.isLive && ((1 << collider.gameObject.layer) & layerMask) != 0)
					colliders.Add(collider);
			}
			return colliders;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool hit = false;
			foreach(Collider collider in LiveColliders(layerMask))
			{
				RaycastHit candidate;
				if(collider.Raycast(ray, out candidate, maxDistance) && (!hit || candidate.distance < hitInfo.distance))
				{
					hitInfo = candidate;
					hit = true;
				}
			}
			return hit;
		}

		// A sphere swept along the ray: tested as the ray against each collider's world box grown by the radius
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool hit = false;
			Ray ray = new Ray(origin, direction);
			Vector3 grow = new Vector3(radius, radius, radius);
			foreach(Collider collider in LiveColliders(layerMask))
			{
				Bounds b = collider.bounds;
				float distance;
				int axis;
				float sign;
				if(!Collider.RayBox(ray.origin, ray.direction, b.min - grow, b.max + grow, out distance, out axis, out sign) || distance > maxDistance)
					continue;
				if(hit && distance >= hitInfo.distance)
					continue;
				hitInfo.m_Distance = distance;
				hitInfo.m_Point = ray.GetPoint(distance);
				hitInfo.m_Normal = new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f);
				hitInfo.m_Collider = collider;
				hit = true;
			}
			return hit;
		}

		// The colliders whose world box meets the sphere
		public static Collider[] OverlapSphere(Vector3 position, float radius)
		{
			List<Collider> found = new List<Collider>();
			foreach(Collider collider in LiveColliders(-1))
			{
				Bounds b = collider.bounds;
				Vector3 min = b.min;
				Vector3 max = b.max;
				Vector3 closest = new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
				if((closest - position).sqrMagnitude <= radius * radius)
					found.Add(collider);
			}
			return found.ToArray();
		}
	}
}

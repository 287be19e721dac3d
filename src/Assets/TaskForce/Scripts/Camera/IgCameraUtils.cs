/*
 * Geometry helpers for the camera, mostly working against the horizontal plane at y = 0.
 * CalcCameraMatrix turns common parameters and a normalized state into a camera position and
 * rotation, and SetupCamera, CalcMinHeight and CalcHeightToZoom build on it. The projection
 * helpers cast rays from screen, viewport or world points onto that plane or onto one at a given
 * height, and the unit-bounds helpers use them. ShowGroupPoints clusters points with FindMiddle,
 * orders the clusters and queues a camera tour through them.
 */
using UnityEngine;

public class IgCameraUtils {
	/// <summary>
	/// The normal points up and the plane passes through the origin, so this is the y = 0 plane.
	/// </summary>
	public static readonly Plane groundPlane = new Plane(Vector3.up, Vector3.zero);

	public static IgCamera.State DefaultState(IgCamera.CommonParams prms) {
		// A zoomLimit of 1 leaves zoom unrestricted, since the limit is applied as min(zoom,
		// zoomLimit) and zoom is clamped to at most 1.
		return new IgCamera.State() {
			zoom = prms.userZoom,
			pitch = 0,
			yaw = 0,
			zoomLimit = 1,
		};
	}

	public static void ClampState(ref IgCamera.State state) {
		state.zoom = Mathf.Clamp01(state.zoom);
		state.pitch = Mathf.Clamp01(state.pitch);
		state.yaw = Mathf.Clamp(state.yaw, -1, 1);
		state.target.y = 0;
	}

	// setup final camera transform
	public static void SetupCamera(Camera cam, IgCamera.CommonParams prms, IgCamera.State state) {
		float baseZoom = Mathf.Min(state.zoom, state.zoomLimit);
		// world reated part
		cam.fieldOfView = Mathf.Lerp(prms.farFOV, prms.nearFOV, baseZoom);
		Vector3 pos;
		Quaternion rot;
		CalcCameraMatrix(prms, state, out pos, out rot);
		
		cam.transform.position = pos + state.shift;
		cam.transform.rotation = rot;
	}
	
	// for external access to result camera params
	public static void CalcCameraMatrix(IgCamera.CommonParams prms, IgCamera.State state,
		out Vector3 pos, out Quaternion rot) {
		float baseZoom = Mathf.Min(state.zoom, state.zoomLimit);
		// base params part
		float pitch = Mathf.Lerp(prms.farPitch, prms.nearPitch, baseZoom);
		// state.pitch pulls the zoom-based angle back toward farPitch; at 1 the angle is farPitch
		// whatever the zoom.
		pitch = Mathf.Lerp(pitch, prms.farPitch, state.pitch);
		float yaw = prms.yaw + IgMath.Linear(state.yaw, -1, 1, -prms.yawLimit, prms.yawLimit);
		rot = Quaternion.Euler(new Vector3(pitch, yaw, 0));

		float distance = Mathf.Lerp(prms.farDistance, prms.nearDistance, baseZoom);
		// zero pitch angle case
		Vector3 localDir = rot * Vector3.forward;
		Vector3 inGroundTarget = state.target;
		inGroundTarget.y = 0;
		// Example: baseZoom 0.5, farDistance 30 and nearDistance 10 give a distance of 20; at
		// pitch 45 and yaw 0 forward is (0, -0.71, 0.71), so the camera sits 14.1 above the target
		// and 14.1 behind it along z.
		pos = inGroundTarget - localDir * distance;
	}

	// need to call this function after SetupCamera
	public static float CalcMinHeight(IgCamera.CommonParams prms, IgCamera.State state,
		IgHeightMap heightMap) {

		Vector3 pos;
		Quaternion rot;
		
		float currentLimit = state.zoomLimit;
		// Positions are computed as if zoom were unlimited, and the limit is put back before
		// returning.
		state.zoomLimit = 1;
		CalcCameraMatrix(prms, state, out pos, out rot);
		
		Vector3 forward = state.target - pos;
		Vector3 vPts = forward;
		forward.Normalize();
		vPts -= forward * prms.heightPrediction;

		// Samples run from the camera position toward the target, stopping heightPrediction short
		// of it, about one cell apart: a 25-long line with heightPrediction 5 and cellSize 4 gives
		// iCount 5 and samples every 4 units, both ends included.
		int iCount = Mathf.CeilToInt(vPts.magnitude / heightMap.cellSize);
		vPts /= iCount;

		float maxY = float.NegativeInfinity;
		
		for (int i = 0; i <= iCount; ++i) {
			Vector3 pt = pos + vPts * i;
			float y = heightMap.GetHeight(pt);
			IgMath.UpdateMax(ref maxY, y);
		}

		state.zoomLimit = currentLimit;
		return maxY + prms.minHeight;
	}

	// plot target height to zoom function
	public static void CalcHeightToZoom(IgCamera.CommonParams prms,
		out AnimationCurve heightToZoom) {
		heightToZoom = new AnimationCurve();
		IgCamera.State state = DefaultState(prms);
		float zoomStep = 0.1f;
		// Eleven samples of zoom from 0 to 1; the keys are (camera height, zoom), so the curve
		// maps a height back to a zoom.
		for (int step = 0; step <= 10; ++step) {
			state.zoom = step * zoomStep;
			
			Vector3 pos;
			Quaternion rot;
			CalcCameraMatrix(prms, state, out pos, out rot);
			heightToZoom.AddKey(new Keyframe(pos.y, state.zoom));
		}
		for (int step = 0; step <= 10; ++step) {
			heightToZoom.SmoothTangents(step, 0.5f);
		}
	}

	// project point from screenspace to plane
	public static Vector3 ProjectScreenPointOnPlane(Camera cam, Vector2 point) {
		Ray ray = cam.ScreenPointToRay(point);
		float distance = 0;
		groundPlane.Raycast(ray, out distance);
		return ray.GetPoint(distance);
	}
	
	public static Vector3 ProjectScreenPointOnPlane(Camera cam, Vector2 point, float y) {
		Ray ray = cam.ScreenPointToRay(point);
		float distance = 0;
		Plane plane = groundPlane;
		// With the normal up, the plane holds the points where y + distance = 0, so a distance of
		// -y puts it at height y; for y = 2 the distance is -2.
		plane.distance = -y;
		plane.Raycast(ray, out distance);
		return ray.GetPoint(distance);
	}

	// project point from viewspace to plane
	public static Vector3 ProjectViewportPointOnPlane(Camera cam, Vector2 point) {
		Ray ray = cam.ViewportPointToRay(point);
		float distance = 0;
		groundPlane.Raycast(ray, out distance);
		return ray.GetPoint(distance);
	}
	
	public static Vector3 ProjectWorldPointOnPlane(Camera cam, Vector3 point) {
		Vector3 ptVp = cam.WorldToViewportPoint(point);
		ptVp.z = 0;
		
		// The ray from the camera through the point's viewport position gives where the view line
		// through the point meets y = 0.
		Ray ray = cam.ViewportPointToRay(ptVp);
		float distance = 0;
		groundPlane.Raycast(ray, out distance);
		return ray.GetPoint(distance);
	}

	// calculate 'meant!' target
	public static Vector3 CalculateTarget(Camera cam, Vector3 point) {
		// Casts from the point along the camera's view direction instead of from the camera.
		Ray ray = new Ray(point, cam.transform.forward);
		float distance = 0;
		groundPlane.Raycast(ray, out distance);
		Vector3 result = ray.GetPoint(distance);
		return result;
	}

	public static Rect UnitScreenBounds(Camera cam, IgUnit unit) {
		return UnitScreenBounds(cam, unit, true);
	}

	// the unit's bounds on the screen, its middle kept on the screen (clamp) or where it is
	static Rect UnitScreenBounds(Camera cam, IgUnit unit, bool clamp) {
		Bounds wldBounds = unit.LogicBounds();
		Vector2 ctrPtScrn = cam.WorldToScreenPoint(wldBounds.center);
		if (clamp)
			IgMath.TruncByRect(ref ctrPtScrn, cam.pixelRect);

		// Moves the box so its middle sits under the possibly clamped screen point, at its own
		// height. The eight corners are then projected and bounded around that point.
		wldBounds.center = ProjectScreenPointOnPlane(cam, ctrPtScrn, wldBounds.center.y);

		Vector3 wldMin = wldBounds.min;
		Vector3 wldMax = wldBounds.max;
		Vector3[] vertices = new Vector3[] {
			wldMin, new Vector3(wldMin.x, wldMin.y, wldMax.z), new Vector3(wldMax.x, wldMin.y, wldMax.z), new Vector3(wldMax.x, wldMin.y, wldMin.z),
			wldMax, new Vector3(wldMax.x, wldMax.y, wldMin.z), new Vector3(wldMin.x, wldMax.y, wldMin.z), new Vector3(wldMin.x, wldMax.y, wldMax.z)
		};
		
		Bounds scrnBounds = new Bounds(ctrPtScrn, Vector3.zero);
		foreach (Vector3 vertex in vertices) {
			scrnBounds.Encapsulate(cam.WorldToScreenPoint(vertex));
		}
		Rect rect = Rect.MinMaxRect(scrnBounds.min.x, scrnBounds.min.y,
			scrnBounds.max.x, scrnBounds.max.y);
		return rect;
	}

	// unit screen bounds projected on the ground: along the screen's vertical (major) and across it at the unit's middle (minor)
	public static void UnitScreenBoundsProjection(Camera cam, IgUnit unit, out IgLine major, out IgLine minor) {
		Rect bounds = UnitScreenBounds(cam, unit, false);
		major = RectProjectionLng(cam, bounds);
		minor = RectProjectionLat(cam, bounds, 0f, 0.5f);
	}

	public static bool IsUnitInFocus(IgCamera camera, IgUnit unit) {
		Rect scrnBounds = camera.focus.area;
		Rect unitScrnBounds = UnitScreenBounds(camera.camera, unit);
		if (unitScrnBounds.xMin < scrnBounds.xMin) return false;
		if (unitScrnBounds.xMax > scrnBounds.xMax) return false;
		if (unitScrnBounds.yMin < scrnBounds.yMin) return false;
		if (unitScrnBounds.yMax > scrnBounds.yMax) return false;
		return true;
	}

	public static Vector3 ScrnWorldMatch(Camera cam, Vector2 scrnPt, Vector3 worldPt) {
		Vector3 scrnVec = ProjectScreenPointOnPlane(cam, scrnPt);
		Vector3 worldVec = ProjectWorldPointOnPlane(cam, worldPt);
		
		// Ground offset from the point seen at scrnPt to the ground point on the view line through
		// worldPt.
		Vector3 result = worldVec - scrnVec;
		return result;
	}
	
	public static IgLine RectProjectionLng(Camera cam, Rect area, float planeHgh) {
		// Vertical line through the rect's center, from its bottom edge to its top edge, on the
		// plane at height planeHgh.
		Vector3 a = ProjectScreenPointOnPlane(cam, new Vector2(area.center.x, area.yMin), planeHgh);
		Vector3 b = ProjectScreenPointOnPlane(cam, new Vector2(area.center.x, area.yMax), planeHgh);
		return new IgLine(a, b);
	}
	
	public static IgLine RectProjectionLng(Camera cam, Rect area) {
		return RectProjectionLng(cam, area, 0f);
	}
	
	public static IgLine RectProjectionLat(Camera cam, Rect area, float planeHgh, float t) {
		float y = Mathf.Lerp(area.yMin, area.yMax, t);
		Vector3 a = ProjectScreenPointOnPlane(cam, new Vector2(area.xMin, y), planeHgh);
		Vector3 b = ProjectScreenPointOnPlane(cam, new Vector2(area.xMax, y), planeHgh);
		return new IgLine(a, b);
	}
	
	public static Vector2 WorldToViewspacePoint(Camera cam, Vector3 _world_pt) {
		Vector3 _vp_pt = cam.WorldToViewportPoint(_world_pt);
		return ViewportToViewspacePoint(cam, _vp_pt);
	}

	public static Vector2 ViewportToViewspacePoint(Camera cam, Vector3 _vp_pt) {
		Vector2 result;
		// Maps viewport 0..1 to -aspect..aspect across and to -1..1 upward; with aspect 1.78,
		// viewport (1, 0.5) gives (1.78, 0).
		result.x = (_vp_pt.x * 2.0f - 1.0f) * cam.aspect;
		result.y = _vp_pt.y * 2.0f - 1.0f;
		// we need this check when projection plane are behind
		if (_vp_pt.z < 0) {
			result = -result;
		}
		return result;
	}
	
	/// <summary>
	/// Grows a cluster from the tail. The last point seeds it; then the unclustered point nearest
	/// the centroid is swapped in at iBound-1 and kept while every member stays within maxRadius of
	/// the new centroid. Resize then cuts the clustered points off, so points is passed by ref.
	/// Example with radius 2 and points at x = 0, 1 and 10: the seed is 10, and adding 1 gives
	/// centroid 5.5, which is too far. It returns 10 and leaves 0 and 1; the next call returns 0.5
	/// and leaves none.
	/// </summary>
	static Vector3 FindMiddle(ref Vector3[] points, float maxRadius) {
		int iBound = points.Length - 1;
		float fMaxRadSqr = maxRadius * maxRadius;
		Vector3 vSum = points[iBound];
		Vector3 vMid = vSum;

		while (true) {
			float fMinMargin = 1e+20f;
			int minMNdx = -1;
			for (int i = 0; i < iBound; ++i) {
				Vector3 toCurr = points[i] - vMid;
				float m = toCurr.sqrMagnitude;
				if (m < fMinMargin) {
					minMNdx = i;
					fMinMargin = m;
				}
			}

			if (minMNdx < 0) break;
			
			int ndx = iBound - 1;
			IgUtils.Swap<Vector3>(ref points[ndx], ref points[minMNdx]);
	
			Vector3 vSumTst = vSum + points[ndx];
			Vector3 vMidTst = vSumTst / (points.Length - ndx);
			int i2 = ndx;
			for (; i2 < points.Length; ++i2) {
				if ((points[i2] - vMidTst).sqrMagnitude > fMaxRadSqr) break;
			}
			if (i2 < points.Length) break;
			
			iBound = ndx;
			vSum = vSumTst;
			vMid = vMidTst;
		}

		System.Array.Resize(ref points, iBound);
		return vMid;
	}
	
	public static IgCameraThread ShowGroupPoints(Vector3[] points, float maxRadius,
		float waitTime, float zoom) {
		if (points.Length == 0) return null;

		var lst = new System.Collections.Generic.List<Vector3>();
		// Each call removes at least the seed point, so the loop ends; the swaps reorder the
		// caller's array in place before the first resize.
		while (points.Length > 0) {
			lst.Add(FindMiddle(ref points, maxRadius));
		}
// сортируем получившиеся точки
		IgCamera.State state = IgSingletonMonoBehaviour<IgCamera>.i.state;
		Vector3 prevTarget = state.target;
		// Greedy nearest-neighbour order starting from the camera's current target, with each pick
		// becoming the reference for the next.
		for (int i = 0; i < lst.Count - 1; ++i) {
			int ndx = i;
			float minMargin = (lst[ndx] - prevTarget).sqrMagnitude;
			for (int j = i + 1; j < lst.Count; ++j) {
				float sqrdist = (lst[j] - prevTarget).sqrMagnitude; 
				if (sqrdist < minMargin) {
					ndx = j;
					minMargin = sqrdist;
				}
			}
			
			prevTarget = lst[ndx];
			lst[ndx] = lst[i];
			lst[i] = prevTarget;
		}
// сортировка перестаёт работать, если точки серьёзно различаются по координате Y
		IgCameraThread thr = new IgCameraThread();
		foreach (var point in lst) {
			thr.Add(new IgCameraLookAt((object)point, 2) & new IgCameraWait(waitTime));
		}
		return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(
			new IgCameraTask[] {
				(new IgCameraZoom(zoom, 2) & thr) | new IgCameraWaitTapScreen(null),
				new IgCameraChangeState(state),
			});
	}
	
	// Проверка позиции объекта
	public static bool IsPointInsideBounds(Vector3 point, out Vector3 edgePoint) {
		Camera cam = IgCamera.getCamera;
		edgePoint = cam.WorldToScreenPoint(point);
		
		Rect area = cam.pixelRect;
		// The inner zone excludes 20% on every side: on a 1000-pixel-wide rect x must stay within
		// 200..800, and edgePoint is clamped into that zone while keeping its screen depth in z.
		float dx = area.width * 0.2f;
		float dy = area.height * 0.2f;
		bool hit = true;
		
		if (edgePoint.x < area.xMin + dx) {
			hit = false;
			edgePoint.x = area.xMin + dx;
		}
		if (edgePoint.x > area.xMax - dx) {
			hit = false;
			edgePoint.x = area.xMax - dx;
		}
		if (edgePoint.y < area.yMin + dy) {
			hit = false;
			edgePoint.y = area.yMin + dy;
		}
		if (edgePoint.y > area.yMax - dy) {
			hit = false;
			edgePoint.y = area.yMax - dy;
		}
		return hit;
	}
	
	public static bool TargetToScreenPoint(Vector3 point, Vector3 screenPoint, out Vector3 result) {
		result = Vector3.zero;

		// Target on screen
		Camera cam= IgCamera.getCamera;
		Ray ray = cam.ScreenPointToRay(screenPoint);		
		Vector3 dir = Vector3.Normalize(ray.direction);
		if (dir.y > 0.0f) return false;
		
		// http://math.stackexchange.com/questions/26444/friendly-form-of-3d-ray-plane-intersection
		float t = -(ray.origin.y - point.y)/dir.y;
		if (t < 0.0f) return false;
		Vector3 intersection = ray.origin + (dir * t);
		// Shifts the camera target by the horizontal offset between the point and where the screen
		// ray meets the plane at the point's height, so the point appears at screenPoint once the
		// camera moves with the target.
		result = IgCamera.i.state.target + (point - intersection);
		return true;
	}
}

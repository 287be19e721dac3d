// Stand-in for UnityEngine.Camera (Unity engine): plain, holds its settings and draws nothing; the screen, viewport and world conversions are real math from its transform, field of view or orthographic size, and the Screen size.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public class Camera : Behaviour
	{
		float fov = 60f;
		float orthoSize = 5f;
		bool ortho;
		float near = 0.3f;
		float depthValue;
		int mask = -1;
		CameraClearFlags clear = CameraClearFlags.Skybox;
		Rect viewport = new Rect(0f, 0f, 1f, 1f);
		float setAspect = -1f;

		// The camera that is drawing now: none, since nothing is drawn
		public static Camera current
		{
			get { return null; }
		}

		public static Camera main
		{
			get
			{
				foreach(Camera camera in Enabled())
				{
					if(camera.CompareTag("MainCamera"))
						return camera;
				}
				return null;
			}
		}

		public static Camera[] allCameras
		{
			get { return Enabled().ToArray(); }
		}

		static List<Camera> Enabled()
		{
			List<Camera> cameras = new List<Camera>();
			foreach(Object found in Object.FindObjectsOfType(typeof(Camera)))
			{
				Camera camera = (Camera)found;
				if(camera.enabled)
					cameras.Add(camera);
			}
			return cameras;
		}

		public float fieldOfView
		{
			get { return fov; }
			set { fov = value; }
		}

		public float orthographicSize
		{
			get { return orthoSize; }
			set { orthoSize = value; }
		}

		public bool orthographic
		{
			get { return ortho; }
			set { ortho = value; }
		}

		public bool isOrthoGraphic
		{
			get { return ortho; }
			set { ortho = value; }
		}

		public float nearClipPlane
		{
			get { return near; }
			set { near = value; }
		}

		public float depth
		{
			get { return depthValue; }
			set { depthValue = value; }
		}

		public int cullingMask
		{
			get { return mask; }
			set { mask = value; }
		}

		public CameraClearFlags clearFlags
		{
			get { return clear; }
			set { clear = value; }
		}

		public Rect pixelRect
		{
			get
			{
				float w = Screen.width;
				float h = Screen.height;
				return new Rect(viewport.x * w, viewport.y * h, viewport.width * w, viewport.height * h);
			}
		}

		public int pixelWidth
		{
			get { return (int)pixelRect.width; }
		}

		public int pixelHeight
		{
			get { return (int)pixelRect.height; }
		}

		public float aspect
		{
			get
			{
				if(setAspect > 0f)
					return setAspect;
				Rect r = pixelRect;
				return r.height > 0f ? r.width / r.height : 1f;
			}
			set { setAspect = value; }
		}

		/// <summary>
		/// Unlike Unity's CopyFrom, this does not copy the other camera's layer.
		/// </summary>
		public void CopyFrom(Camera other)
		{
			if(other == null)
				return;
			fov = other.fov;
			orthoSize = other.orthoSize;
			ortho = other.ortho;
			near = other.near;
			depthValue = other.depthValue;
			mask = other.mask;
			clear = other.clear;
			viewport = other.viewport;
			setAspect = other.setAspect;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
		}

		/// <summary>
		/// Draws nothing here; in Unity it renders the camera once with the replacement shader.
		/// </summary>
		public void RenderWithShader(Shader shader, string replacementTag)
		{
		}

		public RenderTexture targetTexture;

		/// <summary>
		/// Empty here; in Unity it renders the camera once, on demand.
		/// </summary>
		public void Render()
		{
		}

		// Half the height and half the width of the view at distance one (perspective) or in world units (orthographic)
		Vector2 HalfExtents()
		{
			float halfHeight = ortho ? orthoSize : Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);
			return new Vector2(halfHeight * aspect, halfHeight);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
			Vector2 half = HalfExtents();
			float scale = ortho ? 1f : local.z;
			if(scale == 0f)
				scale = 1e-6f;
			return new Vector3(0.5f + local.x / (2f * half.x * scale), 0.5f + local.y / (2f * half.y * scale), local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Transform t = transform;
			Vector2 half = HalfExtents();
			float scale = ortho ? 1f : position.z;
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * half.x * scale, (position.y - 0.5f) * 2f * half.y * scale, position.z);
			return t.position + t.rotation * local;
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.width != 0f ? (position.x - r.x) / r.width : 0f, r.height != 0f ? (position.y - r.y) / r.height : 0f, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		// A ray from the near plane through the point: from the camera's position (perspective) or straight ahead (orthographic)
		public Ray ViewportPointToRay(Vector3 position)
		{
			Transform t = transform;
			Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, near));
			Vector3 direction = ortho ? t.forward : origin - t.position;
			return new Ray(origin, direction);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}
	}
}

// Stand-in for UnityEngine.Input (Unity engine): there is no device: a key is pressed only by the host or a test (EngineHost.PressKey), the mouse stays at zero, there are no touches and every axis is zero.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		// Keys pressed for the next frame, keys held in this frame and those of them first held in it
		static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

		internal static void Press(KeyCode key)
		{
			pressed.Add(key);
		}

		// At the start of a frame: the keys pressed for it are held; a key not held in the frame before is down
		internal static void NextFrame()
		{
			down.Clear();
			foreach(KeyCode key in pressed)
			{
				if(!held.Contains(key))
					down.Add(key);
			}
			held.Clear();
			held.UnionWith(pressed);
			pressed.Clear();
		}

		internal static void Reset()
		{
			pressed.Clear();
			held.Clear();
			down.Clear();
		}

		public static Vector3 mousePosition
		{
			get { return Vector3.zero; }
		}

		public static int touchCount
		{
			get { return 0; }
		}

		public static Touch GetTouch(int index)
		{
			throw new ArgumentException("Index out of bounds.");
		}

		public static bool GetKey(KeyCode key)
		{
			return held.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return down.Contains(key);
		}

		public static bool GetMouseButton(int button)
		{
			return false;
		}

		public static float GetAxis(string axisName)
		{
			return 0f;
		}
	}
}

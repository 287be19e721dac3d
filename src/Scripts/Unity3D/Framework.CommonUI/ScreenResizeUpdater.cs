using System.Collections.Generic;

using UnityEngine;

// Компонент, которому важен размер экрана: получает OnScreenResize, когда размер меняется.
// Проверку размера каждый кадр делает IgApp (UpdateScreenSize)
public abstract class ScreenResizeUpdater : MonoBehaviour {
	static readonly List<ScreenResizeUpdater> updaters = new List<ScreenResizeUpdater>();
	static int screenWidth = -1;
	static int screenHeight = -1;

	protected virtual void Awake() {
		if(!updaters.Contains(this))
			updaters.Add(this);
	}

	protected virtual void OnDestroy() {
		updaters.Remove(this);
	}

	protected virtual void OnScreenResize() {
	}

	public static void UpdateScreenSize() {
		if(Screen.width == screenWidth && Screen.height == screenHeight)
			return;
		screenWidth = Screen.width;
		screenHeight = Screen.height;

		updaters.RemoveAll(u => u == null);
		foreach(ScreenResizeUpdater u in updaters.ToArray()) {
			if(u != null)
				u.OnScreenResize();
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Object = UnityEngine.Object;


[ExecuteInEditMode]
public class IgGUIManager: IgSingletonMonoBehaviour<IgGUIManager>
{
	static public int defWidth = 1024;

	private bool wasPressedBack;
	public IgLocker lockPressBack = new IgLocker();


	private System.Func<bool>[] OnPressBack;

	public void AddPressBackDelegate(System.Func<bool> d)
	{
		IgUtils.ArrayAppendUnique(ref OnPressBack, d);
	}

	public void DelPressBackDelegate(System.Func<bool> d)
	{
		IgUtils.ArrayRemoveIf(ref OnPressBack, (System.Func<bool> i) =>
		                      i == d);
	}
	//
	//	main properties
	public float Scale
	{
		get
		{
			return (Mathf.RoundToInt(Screen.height * defWidth / (2.0f * Screen.width)));
		}
	}


	public void SetSpriteScale(SpriteRoot sr, float delta = 0.0f)
	{
		float width = sr.width;
		float ortho = sr.RenderCamera.orthographicSize;
		float scale = (2.0f * ortho * Screen.width) / (width * Screen.height) + delta;
		sr.gameObject.transform.localScale = new Vector3(scale, scale, 1.0f);
	}

	private float _timeScale = 1.0f;

	public float TimeScale
	{
		get {
			return (_timeScale); 
		}
		set { 
			_timeScale = value;
			Time.timeScale = _timeScale;
		}
	}

	public bool IsUp(Vector3 delta, float tan)
	{
		if (delta.y <= 0.0f)
			return false;
		if (delta.x < 0.001 && delta.x > -0.001)
			return true;
		else if (delta.y/delta.x > tan || delta.y/delta.x < -tan)
			return true;

		return false;
	}
	public bool IsRight(Vector3 delta, float tan)
	{
		if (delta.x <= 0.0f)
			return false;
		if (delta.y < 0.001 && delta.y > -0.001)
			return true;
		else if (delta.x/delta.y > tan || delta.x/delta.y < -tan)
			return true;
		
		return false;
	}
	public bool IsDown(Vector3 delta, float tan)
	{
		if (delta.y >= 0.0f)
			return false;
		if (delta.x < 0.001 && delta.x > -0.001)
			return true;
		else if (delta.y/delta.x > tan || delta.y/delta.x < -tan)
			return true;
		return false;
	}

	void Start()
	{
		SetGUISoundVolume(IgSingletonClassic<IgGameOptions>.instance.guiSoundVolume);
	}
	public override void OnDestroy()
	{
		TimeScale = 1.0f;
		base.OnDestroy();
	}

	//
	//	Scroll list

	private List<UIScrollList> listOfScroll;

	public void AddScroll(UIScrollList sc)
	{
		if (listOfScroll == null)
		{
			listOfScroll = new List<UIScrollList>();
			listOfScroll.Add(sc);
		}
		else if (!listOfScroll.Contains(sc))
			listOfScroll.Add(sc);
	}

	public delegate bool IsScrollingDelegate();

	private List<IsScrollingDelegate> listOfScrollDelegate;

	public void AddScroll(IsScrollingDelegate del)
	{
		if (del == null)
			return;
		
		if (listOfScrollDelegate == null)
		{
			listOfScrollDelegate = new List<IsScrollingDelegate>();
			listOfScrollDelegate.Add(del);
		}
		else if (!listOfScrollDelegate.Contains(del))
			listOfScrollDelegate.Add(del);
	}
	
	public bool IsScrollingList()
	{
		if (listOfScroll != null && listOfScroll.Count != 0)
			for (int i = 0; i < listOfScroll.Count; ++i)
				if (listOfScroll[i] != null && listOfScroll[i].IsScrolling && Util.IsActiveSafe(listOfScroll[i].gameObject))
					return true;
		if (listOfScrollDelegate != null && listOfScrollDelegate.Count != 0)
			for (int i = 0; i < listOfScrollDelegate.Count; ++i)
				if (listOfScrollDelegate[i] != null && listOfScrollDelegate[i]())
					return true;
		return false;
	}

	public void DeletePanelsActions(GameObject parent)
	{
		UIPanel[] panels = parent.GetComponentsInChildren<UIPanel>(true);
		if (panels == null || panels.Length == 0)
			return;
		for (int i = 0; i < panels.Length; ++i)
			panels[i].AllActionsToNull();
	}

	public static void SetStatePanels(UIPanel[] panels, bool bringin, bool immediate)
	{
		if (panels == null || panels.Length == 0)
			return;

		for (int i = 0; i < panels.Length; ++i)
			SetStatePanel(panels[i], bringin, immediate);
	}

	public static void SetStatePanel(UIPanel panel, bool bringin, bool immediate)
	{
		if (panel != null)
		{
			if (immediate)
			{
				if (bringin)
					panel.BringInImmediate();
				else
					panel.DismissImmediate();
			}
			else
			{
				if (bringin && (!panel.IsTransitioning || (panel.prevMode != UIPanelManager.SHOW_MODE.BringInBack && panel.prevMode != UIPanelManager.SHOW_MODE.BringInForward)))
					panel.BringIn();
				if (!bringin && (!panel.IsTransitioning || (panel.prevMode != UIPanelManager.SHOW_MODE.DismissBack && panel.prevMode != UIPanelManager.SHOW_MODE.DismissForward)))
					panel.Dismiss();
			}
		}
	}

	public static void UpdateStatePanel(UIPanel panel, Action act)
	{
		SetStatePanels(new UIPanel[] {panel}, false, false, delegate { 
			if (act != null)
				act();
			SetStatePanel(panel, false, true);
			SetStatePanel(panel, true, false); });
	}

	public static void SetStatePanels(UIPanel[] panels, bool bringin, bool immediate, Action action)
	{
		if (immediate || panels == null || panels.Length == 0)
		{
			SetStatePanels(panels, bringin, immediate);
			if (action != null)
				action();
			return;
		}

		if (action == null)
		{
			SetStatePanels(panels, bringin, immediate);
			return;
		}

		float t = 0.0f;

		for (int i = 0; i < panels.Length; ++i)
		{
			if (panels[i] == null)
				continue;

			UIPanel panel = panels[i];

			if (bringin && (!panel.IsTransitioning || (panel.prevMode != UIPanelManager.SHOW_MODE.BringInBack && panel.prevMode != UIPanelManager.SHOW_MODE.BringInForward)))
			{
				float _t = GetTransitionTime(panel.GetTransition(UIPanelManager.SHOW_MODE.BringInForward));
				if (_t > t)
					t = _t;
				panel.BringIn();
			}
			if (!bringin && (!panel.IsTransitioning || (panel.prevMode != UIPanelManager.SHOW_MODE.DismissBack && panel.prevMode != UIPanelManager.SHOW_MODE.DismissForward)))
			{
				float _t = GetTransitionTime(panel.GetTransition(UIPanelManager.SHOW_MODE.DismissForward));
				if (_t > t)
					t = _t;
				panel.Dismiss();
			}
		}

		RadicalRoutine routine = RadicalRoutine.Create(WaitAction(t, action));
		routine.dontSerialize = true;
		routine.Run();
	}

	private static IEnumerator WaitAction(float time, Action action)
	{
		object locker = new object();
		if (UIManager.IsInstantiated)
			UIManager.instance.LockInput(locker);
		yield return new WaitForSeconds(time);
		if (action != null)
			action();
		if (UIManager.IsInstantiated)
			UIManager.instance.UnlockInput(locker);
	}


	public static IEnumerator SetStatePanelsCoroutine(UIPanel[] panels, bool bringin, bool immediate, bool timing)
	{
		object locker = new object();
		if (UIManager.IsInstantiated)
			UIManager.instance.LockInput(locker);

		if (immediate)
		{
			SetStatePanels(panels, bringin, immediate);
			yield return null;
			if (UIManager.IsInstantiated)
				UIManager.instance.UnlockInput(locker);
			yield break;
		}
		
		float t = 0.0f;
		
		for (int i = 0; i < panels.Length; ++i)
		{
			if (panels[i] == null)
				continue;
			
			UIPanel panel = panels[i];
			
			if (bringin && (!panel.IsTransitioning || (panel.prevMode != UIPanelManager.SHOW_MODE.BringInBack && panel.prevMode != UIPanelManager.SHOW_MODE.BringInForward)))
			{
				if (timing)
				{
					float _t = GetTransitionTime(panel.GetTransition(UIPanelManager.SHOW_MODE.BringInForward));
					if (_t > t)
						t = _t;
				}
				panel.BringIn();
			}
			if (!bringin && (!panel.IsTransitioning || (panel.prevMode != UIPanelManager.SHOW_MODE.DismissBack && panel.prevMode != UIPanelManager.SHOW_MODE.DismissForward)))
			{
				if (timing)
				{
					float _t = GetTransitionTime(panel.GetTransition(UIPanelManager.SHOW_MODE.DismissForward));
					if (_t > t)
						t = _t;
				}
				panel.Dismiss();
			}
			
		}

		yield return null;
		
		if (timing)
			yield return WaitAction(t, null);

		for (int i = 0; i < panels.Length; ++i)
		{
			if (panels[i] == null)
				continue;
			while (panels[i].IsTransitioning)
				yield return null;
		}


		yield return null;
		
		if (UIManager.IsInstantiated)
			UIManager.instance.UnlockInput(locker);
	}


	private static float GetTransitionTime(EZTransition trans)
	{
		float res = 0.0f;
		if (trans == null)
			return res;
		AnimParams[] animParams = trans.animParams;
		if (animParams == null || animParams.Length == 0)
			return res;
		for (int i = 0; i < animParams.Length; ++i)
		{
			if (animParams[i] == null)
				continue;
			float t = animParams[i].delay + animParams[i].duration;
			if (t > res)
				res = t;
		}
		return res;
	}

	public void SetPlacements(GameObject parent)
	{
		if (parent == null)
			return;
		IgPlacement[] list = parent.GetComponentsInChildren<IgPlacement>(true);
		if (list == null || list.Length == 0)
			return;
		for (int i = 0; i < list.Length; ++i)
			list[i].UpdateAlign();
	}


	public void AddInput(IUIObject obj, Action act)
	{
		AddInput(sinvokes, obj, act, true);
	}

	public void AddInput(IUIObject obj, Action act, bool notscroll)
	{
		AddInput(sinvokes, obj, act, notscroll);
	}
	
	public static POINTER_INFO.INPUT_EVENT[] sinvokes = new POINTER_INFO.INPUT_EVENT[] {
		POINTER_INFO.INPUT_EVENT.TAP,
		POINTER_INFO.INPUT_EVENT.RELEASE,
	};

	public void AddInput(POINTER_INFO.INPUT_EVENT[] invokes, IUIObject obj, Action act, bool notscroll)
	{
		if (invokes == null || invokes.Length == 0 || obj == null || act == null)
			return ;
		obj.AddInputDelegate((ref POINTER_INFO ptr) => {
			if (IsButtonClick(invokes, ref ptr, obj, notscroll))
			{
				act();
			}
		});
	}

	public readonly static string destroyTag = "DEST";

	public bool IsButtonClick(POINTER_INFO.INPUT_EVENT[] invokes, ref POINTER_INFO ptr, IUIObject obj, bool notscroll)
	{
        if (invokes == null || obj == null)
			return (false);

		bool found = false;
		for (int i = 0; i < invokes.Length; ++i)
			if (invokes[i] == ptr.evt)
		{
			found = true;
			break;
		}

		if (!found)
			return (false);
		if (notscroll && IsScrollingList())
			return (false);

		if (ptr.pressObject == null || ptr.targetObj != ptr.pressObject)
			return (false);
		
		return (true);
	}

	[Serializable]
	public class SoundClick
	{
		public CLICKS click;
		public AudioSource source;
	}
	[Serializable]
	public enum CLICKS
	{
		NONE = 0,
		CLICK1,
		CLICK2,
		CLICK3,
		CLICK4,
		CLICK5,
		SLIDER1,
		SLIDER2,
		SLIDER3,
		SLIDER4,
		SLIDER5,
		LOCK,
		PANEL,
	}
	public SoundClick[] clicks;

	public void PlaySoundClick(CLICKS click, bool now)
	{
		if (clicks == null || clicks.Length == 0)
			return;
		for (int i = 0; i < clicks.Length; ++i)
		{
			if (clicks[i].source != null && (now || !clicks[i].source.isPlaying))
			{
				clicks[i].source.Stop();
				if (clicks[i].click == click && clicks[i].source.volume > float.Epsilon)
					clicks[i].source.Play();
			}
		}
	}

	public void SetGUISoundVolume(int val)
	{
		if (clicks == null || clicks.Length == 0)
			return;
		float minVal = IgSingletonClassic<IgGameOptions>.instance.guiSoundVolumeMin;
		float maxVal = IgSingletonClassic<IgGameOptions>.instance.guiSoundVolumeMax;
		float volume = minVal + (val / (maxVal - minVal));
		for (int i = 0; i < clicks.Length; ++i)
		{
			if (clicks[i].source == null)
				continue;
			clicks[i].source.ignoreListenerVolume = true;
			clicks[i].source.volume = volume;
		}
	}

	public void PlaySoundClick(CLICKS click)
	{
		PlaySoundClick(click, true);
	}

	public static void PlayGUIAudioSource(AudioSource source)
	{
		if (source == null || source.clip == null)
			return;

		source.ignoreListenerVolume = true;
		float minVal = IgSingletonClassic<IgGameOptions>.i.guiSoundVolumeMin;
		float maxVal = IgSingletonClassic<IgGameOptions>.i.guiSoundVolumeMax;
		float volume = minVal + (IgSingletonClassic<IgGameOptions>.i.guiSoundVolume / (maxVal - minVal));
		source.volume = volume;
		source.Stop();
		if (float.Epsilon > volume)
			return;
		source.Play();
	}

	public void SetProporcionalSize(UIStateToggleBtn btn)
	{
		if (btn == null)
			return;
		float w = 1.0f;
		float h = 1.0f;
		if (btn.renderer != null && btn.renderer.sharedMaterial != null && btn.renderer.sharedMaterial.mainTexture != null)
		{
			w = btn.renderer.sharedMaterial.mainTexture.width;
			h = btn.renderer.sharedMaterial.mainTexture.height;
		}
		float scale = h * btn.states[btn.StateNum].spriteFrames[0].uvs.height / (w * btn.states[btn.StateNum].spriteFrames[0].uvs.width);
		if (Mathf.Approximately(0.0f, scale))
			return;
		btn.SetSize((int)(btn.height / scale), (int)btn.height);
	}

	public void SetProporcionalSize(PackedSprite pd)
	{
		if (pd == null)
			return;
		float w = 1.0f;
		float h = 1.0f;
		if (pd.renderer != null && pd.renderer.sharedMaterial != null && pd.renderer.sharedMaterial.mainTexture != null)
		{
			w = pd.renderer.sharedMaterial.mainTexture.width;
			h = pd.renderer.sharedMaterial.mainTexture.height;
		}
		float scale = h * pd.States[pd.CurAnimIndex].spriteFrames[0].uvs.height / (w * pd.States[pd.CurAnimIndex].spriteFrames[0].uvs.width);
		if (Mathf.Approximately(0.0f, scale))
			return;
		pd.SetSize((int)(pd.height / scale), (int)pd.height);
	}

	public void SetSpriteRootDimensionsToZero(SpriteRoot sr)
	{
		if (sr == null) return;

		sr.SetSize(0, 0);
	}

	public void SetSpriteRootDimensionsToZero(SpriteRoot[] sr)
	{
		SetSpriteRootDimensionsToZero(sr, null);
	}

	public void SetSpriteRootDimensionsToZero(SpriteRoot[] sr, SpriteRoot xor)
	{
		if (sr == null || sr.Length == 0) return;

		for (int i = 0; i < sr.Length; ++i)
			if (sr[i] != xor)
				sr[i].SetSize(0, 0);
	}

	public static void SetEnableEZGUI(MonoBehaviour parent, bool _enabled)
	{
		if (parent == null ||  parent.gameObject == null || parent.tag == destroyTag)
			return;
		SetEnableEZGUI(parent.gameObject, _enabled);
	}

	public static void SetEnableEZGUI(GameObject parent, bool _enabled)
	{
		SetEnableEZGUI(parent, _enabled, false);
	}
	
	
	public static void SetEnableEZGUI(GameObject parent, bool _enabled, bool setActive)
	{
		if (parent == null)
			return;
		if (setActive)
			if (_enabled)
				Util.SetActiveRecursivelySafe(parent, true);

		SetEnabledComponents<SpriteRoot>(parent, i => i.enabled = _enabled);
		SetEnabledComponents<SpriteText>(parent, i => i.enabled = _enabled);
		SetEnabledComponents<MeshRenderer>(parent, i => i.enabled = _enabled);
		SetEnabledComponents<BoxCollider>(parent, i => i.enabled = _enabled);

		if (setActive && !_enabled)
			Util.SetActiveRecursivelySafe(parent, false);
	}

	private static void SetEnabledComponents<T>(GameObject parent, Action<T> set) where T : Component
	{
		T[] toset = parent.GetComponentsInChildren<T>(true);
		if (toset != null)
			for (int i = 0; i < toset.Length; ++i)
				set(toset[i]);
	}
	
	public static bool CheckEnabledEZGUI(GameObject parent, bool _enabled)
	{
		if (parent == null)
			return (false);
		return (CheckEnabledComponents<SpriteRoot>(parent, i => i.enabled == _enabled) &&
		        CheckEnabledComponents<SpriteText>(parent, i => i.enabled == _enabled) &&
		        CheckEnabledComponents<MeshRenderer>(parent, i => i.enabled == _enabled) &&
		        CheckEnabledComponents<BoxCollider>(parent, i => i.enabled == _enabled));
	}

	private static bool CheckEnabledComponents<T>(GameObject parent, Func<T, bool> check) where T : Component
	{
		T[] toset = parent.GetComponentsInChildren<T>(true);
		if (toset != null)
			for (int i = 0; i < toset.Length; ++i)
			if (!check(toset[i]))
				return (false);
		return (true);
	}

	public static void SetEnableEZGUI(GameObject[] parents, bool _enabled, bool setActive)
	{
		if (parents == null || parents.Length == 0)
			return;
		for (int i = 0; i < parents.Length; ++i)
			SetEnableEZGUI(parents[i], _enabled, setActive);
	}

	public static void SetEnableEZGUI(GameObject[] parents, bool _enabled)
	{
		SetEnableEZGUI(parents, _enabled, false);
	}

	public static void SetRenderCamera(GameObject obj, Camera cam)
	{
		UIScrollList[] comps = obj.GetComponentsInChildren<UIScrollList>(true);
		foreach (var comp in comps)
		{
			comp.renderCamera = cam;
			comp.UseAutoRenderCamera = false;
			comp.UpdateCamera();
		}
		List<IUseCamera> ucamlist = new List<IUseCamera>();
		Component[] compss = obj.GetComponentsInChildren<Component>(true);
		if (compss != null) 
			foreach (var comp in compss)
			{
				IUseCamera uc = comp as IUseCamera;
				if (uc != null)
					ucamlist.Add(uc);
			}
		foreach (var comp in ucamlist)
		{
			SpriteRoot comps1 = comp as SpriteRoot;
			if (comps1 != null)
			{
				comps1.useAutoRenderCam = false;
				comps1.Start();
			}
			SpriteText comps2 = comp as SpriteText;
			if (comps2 != null)
			{
				comps2.useAutoRenderCam = false;
				comps2.Start();
			}
			comp.SetCamera(cam);
		}
	}

	public static T GetComponent<T>(GameObject parent) where T : Component
	{
		if (parent == null)
			return null;
		T[] comps = parent.GetComponentsInChildren<T>(true);
		if (comps == null || comps.Length == 0)
			return null;
		return comps[0];
	}

	public static T GetComponent<T>(GameObject parent, string cname) where T : Component
	{
		if (parent == null)
			return null;
		T[] comps = parent.GetComponentsInChildren<T>(true);
		if (comps == null || comps.Length == 0)
			return null;
		for (int i = 0; i < comps.Length; ++i)
			if (comps[i].gameObject.name == cname)
				return comps[i];
		return null;
	}

	public static T[] GetComponent<T>(GameObject parent, string[] cnames) where T : Component
	{
		if (cnames == null || parent == null)
			return null;
		T[] result = new T[cnames.Length];
		T[] comps = parent.GetComponentsInChildren<T>(true);
		for (int i = 0; i < comps.Length; ++i)
		{
			int idx = Array.FindIndex(cnames, obj => obj == comps[i].gameObject.name);
			if (idx != -1)
				result[idx] = comps[i];
		}
		return result;
	}

	public GameObject trash;

	private float time_to_destroy = 0.5f;

	private List<GOD> objects_to_destroy;

	public void DestroyGameObject(GameObject goToDest)
	{
		DestroyGameObject(goToDest, time_to_destroy * (objects_to_destroy == null || objects_to_destroy.Count / 5 == 0 ? 1 : objects_to_destroy.Count / 5));
	}

	public void DestroyGameObject(GameObject goToDest, float time)
	{
		if (goToDest == null || !Application.isPlaying)
			return;
		if (objects_to_destroy == null)
			objects_to_destroy = new List<GOD>();
		goToDest.tag = destroyTag;
		SetEnableEZGUI(goToDest, false);
		Radical.SetParentRadical(goToDest, trash);
		objects_to_destroy.Add(new GOD(){go = goToDest, timeToLive = time});
	}

	public void DestroyListElements(UIScrollList sclist)
	{
		if (sclist == null || sclist.Count == 0)
			return ;
		IUIListObject[] items = new IUIListObject[sclist.Count];
		for (int i = 0; i < sclist.Count; ++i)
			items[i] = sclist.GetItem(i);
		sclist.ClearList(false);
		foreach (IUIListObject obj in items)
		{
			if (obj == null)
				continue;
			DestroyGameObject(obj.gameObject);
		}
	}

	private class GOD
	{
		public GameObject go;
		public float timeToLive;
	}

	private void LateUpdate()
	{
		if (objects_to_destroy == null || objects_to_destroy.Count <= 0)
			return ;

		int idx = -1;
		for (int i = 0; i < objects_to_destroy.Count; ++i)
		{
			objects_to_destroy[i].timeToLive -= IgUtils.RealTimeStep();
			if (idx == -1 && objects_to_destroy[i].timeToLive <= 0.0f)
				idx = i;
		}
		if (idx != -1)
		{
			if (objects_to_destroy[idx].go != null)
				Util.DestroyImmediateSafe(objects_to_destroy[idx].go);
			objects_to_destroy.RemoveAt(idx);
		}
	}

	public class InfoUpdater
	{
		private Info[] elements;
		public Action onStartShow;
		public Action onStartFade;
		public Action onEndShow;
		public Action onEndFade;
		public Action onUpdate;

		public abstract class Info
		{
			public string parameter;
			public bool fade = true;

			public abstract bool NeedUpdate();

			public abstract void Update();

			public abstract GameObject gameObject {
				get;
			}
		}

		public abstract class Info<T> : Info where T : MonoBehaviour
		{
			public T element;

			public Info(T e, string p)
			{
				element = e;
				parameter = p;
			}

			public override GameObject gameObject
			{
				get {
					if (element == null)
						return null;
					return element.gameObject;
				}
			}
		}

		private class InfoEnabler : Info
		{
			private GameObject element;

			public InfoEnabler(GameObject e, bool p, bool fade)
			{
				element = e;
				parameter = p ? string.Empty : null;
				this.fade = fade;
			}
			
			public override GameObject gameObject {
				get {
					return element;
				}
			}

			public override bool NeedUpdate()
			{
				return (element != null && !IgGUIManager.CheckEnabledEZGUI(element, parameter != null));				
			}
			
			public override void Update()
			{
				if (element != null)
					IgGUIManager.SetEnableEZGUI(element, parameter != null);
			}
		}

		private class InfoActivator : Info
		{
			private GameObject element;
			
			public InfoActivator(GameObject e, bool p)
			{
				element = e;
				parameter = p ? string.Empty : null;
			}
			
			public override GameObject gameObject {
				get {
					return element;
				}
			}
			
			public override bool NeedUpdate()
			{
				return (element != null && element.FindRecursively((GameObject i) => Util.IsActiveSafe(i) != (parameter != null)));				
			}
			
			public override void Update()
			{
				if (element != null)
					Util.SetActiveRecursivelySafe(element, parameter != null);
			}
		}
		
		private class InfoButton : Info<IgGUIInputHelper>
		{
			public InfoButton(IgGUIInputHelper e, string p) : base(e, p)
			{
			}

			public override bool NeedUpdate()
			{
				bool b = parameter == null;
				return (element != null && element.gameObject != null && element.block != b);				
			}

			public override void Update()
			{
				if (element == null)
					return;
				bool b = parameter == null;
				IgGUIManager.SetEnableEZGUI(element, !b);
				element.block = b;
			}
		}



		private class InfoResizer : Info
		{
			private SpriteRoot element;
			private Vector2 size;

			public InfoResizer(SpriteRoot e, Vector2 p, bool fade)
			{
				element = e;
				size = p;
				this.fade = fade;
			}
			
			public override GameObject gameObject {
				get {
					return (element == null) ? null : element.gameObject;
				}
			}
			
			public override bool NeedUpdate()
			{
				return (element != null && (element.width != size.x || element.height != size.y));				
			}
			
			public override void Update()
			{
				if (element != null)
					element.SetSize(size.x, size.y);
			}
		}

		public void AddElement(Info e)
		{
			if (e != null)
				IgUtils.ArrayAppend(ref elements, e);
		}

		public void AddElement(SpriteText e, string p)
		{
			IgUtils.ArrayAppend(ref elements, new InfoText(e, p));
		}

		private class InfoText : Info<SpriteText>
		{
			public InfoText(SpriteText e, string p) : base(e, p)
			{
			}
			
			public override bool NeedUpdate()
			{
				return (element != null && element.text != parameter);				
			}
			
			public override void Update()
			{
				if (element != null)
					element.Text = parameter;
			}
		}

		public void AddElement(IgAutoSetupIcon e, string p)
		{
			IgUtils.ArrayAppend(ref elements, new InfoIcon(e, p));
		}
		
		private class InfoIcon : Info<IgAutoSetupIcon>
		{
			public InfoIcon(IgAutoSetupIcon e, string p) : base(e, p)
			{
			}
			
			public override bool NeedUpdate()
			{
				return (element != null && element.icontag != parameter);				
			}
			
			public override void Update()
			{
				if (element != null)
					element.SetupIcon(parameter);
			}
		}

		public void AddElement(GameObject e, string p)
		{
			IgUtils.ArrayAppend(ref elements, new InfoRender(e, p));
		}

		public void AddElement(PackedSprite e, string p)
		{
			IgUtils.ArrayAppend(ref elements, new InfoPackedSprite(e, p));
		}

		private class InfoPackedSprite : Info<PackedSprite>
		{
			public InfoPackedSprite(PackedSprite e, string p) : base(e, p)
			{
			}
			
			public override bool NeedUpdate()
			{
				if (element == null)
					return (false);
				int stateIndex = element.GetStateIndex(parameter);
				if (stateIndex == -1)
					return (false);
				return (stateIndex != element.CurAnimIndex);				
			}
			
			public override void Update()
			{
				if (element != null)
					element.SetState(parameter);
			}
		}

		public void AddElement(IgListText e, string p)
		{
			IgUtils.ArrayAppend(ref elements, new InfoListText(e, p));
		}
		
		private class InfoListText : Info<IgListText>
		{
			public InfoListText(IgListText e, string p) : base(e, p)
			{
			}
			
			public override bool NeedUpdate()
			{
				return (element != null && element.Text != parameter);				
			}
			
			public override void Update()
			{
				if (element != null)
					element.SetString(parameter);
			}
		}
		
		public void AddElement(IgGUIInputHelper e, bool p)
		{
			IgUtils.ArrayAppend(ref elements, new InfoButton(e, (!p) ? null : string.Empty));
		}
		
		public void AddElement(GameObject e, bool p)
		{
			AddElement(e, p, true);
		}
		
		public void AddElement(GameObject e, bool p, bool fade)
		{
			IgUtils.ArrayAppend(ref elements, new InfoEnabler(e, p, fade));
		}
		
		public void AddElementResize(SpriteRoot e, Vector2 p)
		{
			AddElementResize(e, p, true);
		}
		
		public void AddElementResize(SpriteRoot e, Vector2 p, bool fade)
		{
			IgUtils.ArrayAppend(ref elements, new InfoResizer(e, p, fade));
		}
		
		private class InfoRender : Info
		{
			public GameObject element;
			
			public InfoRender(GameObject e, string p)
			{
				element = e;
				parameter = p;
			}
			
			public override bool NeedUpdate()
			{
				return (element != null);				
			}
			
			public override void Update()
			{
				IgGUIManager.SetEnableEZGUI(element, parameter == "true");
			}

			public override GameObject gameObject {
				get {
					return element;
				}
			}
		}

		public void AddAction(GameObject e, Action changeAction, Func<bool> needChange)
		{
			IgUtils.ArrayAppend(ref elements, new InfoAction(e, changeAction, needChange));
		}
		
		public void AddActivator(GameObject e, bool p)
		{
			IgUtils.ArrayAppend(ref elements, new InfoActivator(e, p));
		}

		private class InfoAction : Info
		{
			public GameObject element;
			private Action changeAction;
			private Func<bool> needChange;

			public InfoAction(GameObject e, Action a, Func<bool> f)
			{
				element = e;
				changeAction = a;
				needChange = f;
			}
			
			public override bool NeedUpdate()
			{
				return (element != null && changeAction != null && (needChange == null || needChange()));
			}
			
			public override void Update()
			{
				if (changeAction != null)
					changeAction();
			}
			
			public override GameObject gameObject {
				get {
					return element;
				}
			}
		}

		private static readonly Color colorFade = new Color(1.0f, 1.0f, 1.0f, 0.0f);
		private static readonly Color colorShow = new Color(1.0f, 1.0f, 1.0f, 1.0f);

		public void ProcessUpdate(float duration)
		{
			ProcessUpdate(duration, duration, false, false);
		}

		public void ProcessUpdate(float durationFade, float durationShow, bool notfade, bool activate)
		{
			if (durationFade <= 0.0f && durationShow <= 0.0f || !IgSingletonMonoBehaviour<IgGUIManager>.isInstantiated)
				UpdateImmediately(activate);
			else
				IgSingletonMonoBehaviour<IgGUIManager>.i.StartCoroutine(Update(durationFade, durationShow, notfade, activate));
		}

		public void UpdateImmediately(bool activate)
		{
			for (int i = 0; elements != null && i < elements.Length; ++i)
			{
				Info e = elements[i];
				if (e == null || !e.NeedUpdate() || e.gameObject == null)
					continue;
				if (activate)
					Util.SetActiveRecursivelySafe(e.gameObject, true);
				e.Update();
			}
		}

		private IEnumerator Update(float durationFade, float durationShow, bool notfade, bool activate)
		{
			object locker = new object();
			UIManager.instance.LockInput(locker);

			if (durationFade <= -float.Epsilon)
				durationFade = 0.3f;
			if (durationShow <= -float.Epsilon)
				durationShow = 0.3f;

			if (elements == null || elements.Length == 0)
			{
				yield return null;
				if (onStartFade != null)
					onStartFade();
				yield return new WaitForSeconds(durationFade);
				if (onEndFade != null)
					onEndFade();
				yield return null;
				if (onUpdate != null)
					onUpdate();
				yield return null;
				if (onStartShow != null)
					onStartShow();
				yield return new WaitForSeconds(durationShow);
				if (onEndShow != null)
					onEndShow();
				yield return null;
				UIManager.instance.UnlockInput(locker);
				yield break;
			}

			AnimParams[] animParams;
			EZTransition transition = CreateTransition(out animParams);

			SetAnimationParameters(animParams, durationFade, false);
			FillTransition(transition, false);
			if (!notfade)
				yield return null;

			if (onStartFade != null)
			{
				onStartFade();
				if (!notfade)
					yield return null;
			}

			transition.Start();
			if (notfade)
				transition.StopSafe();
			if (!notfade)
			{
				yield return null;
				while (transition.IsRunning())
					yield return null;
			}

			if (onEndFade != null)
			{
				onEndFade();
				if (!notfade)
					yield return null;
			}

			UpdateImmediately(activate);

			if (onUpdate != null)
				onUpdate();

			yield return null;
			if (onStartShow != null)
			{
				onStartShow();
				yield return null;
			}

			SetAnimationParameters(animParams, durationShow, true);
			FillTransition(transition, false);
			transition.Start();

			yield return null;

			while (transition.IsRunning())
				yield return null;

			if (onEndShow != null)
			{
				onEndShow();
				yield return null;
			}

			UIManager.instance.UnlockInput(locker);
		}

		private EZTransition CreateTransition(out AnimParams[] animParams)
		{
			EZTransition transition = new EZTransition("IgGUIManagerUpdater_" + GetHashCode());
			
			animParams = new AnimParams[]{
				transition.AddElement(EZAnimation.ANIM_TYPE.COLOR),
				transition.AddElement(EZAnimation.ANIM_TYPE.WAIT)
			};
			return transition;
		}
		
		private static void SetAnimationParameters(AnimParams[] animParams, float d, bool show)
		{
			if (animParams == null)
				return ;
				
			foreach (AnimParams animParam in animParams)
			{
				animParam.duration = d;
				animParam.mode = EZAnimation.ANIM_MODE.To;
				animParam.color = !show ? colorFade : colorShow;
			}
		}

		private void FillTransition(EZTransition transition, bool force)
		{
			HashSet<int> hs = new HashSet<int>();
			for (int i = 0; i < elements.Length; ++i)
			{
				Info e = elements[i];
				if (e == null || e.gameObject == null)
					continue;
				
				if (!force && (!e.NeedUpdate() || !e.fade))
					continue;
				
				Transform[] transforms = e.gameObject.GetComponentsInChildren<Transform>(true);
				foreach (Transform t in transforms)
				{
					int id = t.gameObject.GetInstanceID();
					if (hs.Contains(id))
					continue;
					hs.Add(id);
					transition.AddSubSubject(t.gameObject);
				}
			}
		}

		public void Fade()
		{
			AnimParams[] animParams;
			EZTransition transition = CreateTransition(out animParams);
			SetAnimationParameters(animParams, 0.1f, false);
			FillTransition(transition, true);
			transition.Start();
			transition.End();
		}
	}

	public delegate void ChangeValueSuccessDelegate(bool changed);

	public void ChangeValue<T>(ref T v, T a, ChangeValueSuccessDelegate d)
	{
		bool changed = ChangeValue(ref v, a);
		if (d != null)
			d(changed);
	}

	public bool ChangeValue<T>(ref T v, T a)
	{
		if (!v.Equals(a))
		{
			v = a;
			return (true);
		}
		return (false);
	}

	

	private string socPicPath = "SocialPictures/";	

	public void LoadTexture(SpriteRoot sprite, string id)
	{
		StartCoroutine(LoadTextureAsset(sprite, id));
	}

	public Action loadTextureComplete;

	private IEnumerator LoadTextureAsset(SpriteRoot sprite, string id)
	{
		try
		{
			Texture2D tt = (Texture2D)Resources.Load(socPicPath + id);
			if (linkTexture != null)
			{
				if (linkSprite != null && linkSprite.renderer != null && linkSprite.renderer.material != null)
					linkSprite.renderer.material.mainTexture = null;
				Resources.UnloadAsset(linkTexture);
			}
			linkSprite = sprite;
			linkTexture = tt;
			if (linkSprite != null)
			{
				if (sharedMaterial == null)
					LoadSharedMaterial();
				sprite.renderer.material = sharedMaterial;
				sprite.renderer.material.mainTexture = tt;
				sprite.SetUVs(new Rect(0.0f, 0.0f, 1.0f, 1.0f));
				sprite.UpdateUVs();
			}
		} 
		catch (Exception)
		{
		}
		
		if (loadTextureComplete != null)
		{
			loadTextureComplete();
			loadTextureComplete = null;
		}
		yield break;
	}

	public void UnloadTexture()
	{
		if (linkTexture != null)
		{
			if (linkSprite != null && linkSprite.renderer != null && linkSprite.renderer.material != null)
				linkSprite.renderer.material.mainTexture = null;
			Resources.UnloadAsset(linkTexture);
			linkTexture = null;
		}
	}

	[UnityEngine.HideInInspector]
	public Texture2D linkTexture;
	private SpriteRoot linkSprite;
	
	private Material sharedMaterial;
	private void LoadSharedMaterial()
	{
#if ((!UNITY_EDITOR && UNITY_ANDROID) || (UNITY_IOS || UNITY_IPHONE) || (((UNITY_ANDROID) || UNITY_BLACKBERRY || UNITY_TIZEN || UNITY_WP8 || UNITY_WP_8_1) && (!UNITY_EDITOR)))
		sharedMaterial = (Material)Resources.Load("Materials/GUI_LoadTextureMaterial");
#else
		sharedMaterial = (Material)Resources.Load("Materials/GUI_LoadTextureMS_MaterialPC");
#endif
	}

	public static Vector2 TextureTopLeft(Texture2D tex, float d)
	{
		if (tex == null)
			return (Vector2.zero);
		int height = tex.height;
		int width = tex.width;
		
		int maxx = width;
		
		for (int y = 0; y < height && maxx > 0; ++y)
		{
			var shadowArray = tex.GetPixels(0, y, width, 1);
			for (int x = 0; x < width && x < maxx; ++x)
				if ((shadowArray[x].a) >= d)
					maxx = x;
		}

		int maxy = height;
		
		for (int x = 0; x < width && maxy > 0; ++x)
		{
			var shadowArray = tex.GetPixels(x, 0, 1, height);
			for (int y = 0; y < height && y < maxy; ++y)
				if ((shadowArray[height - 1 - y].a) >= d)
					maxy = y;
		}
		
		return new Vector2(maxx, maxy);
	}

	public static Vector2 TextureTopLeftNearest(Texture2D tex, float d)
	{
		if (tex == null)
			return (Vector2.zero);
		int height = tex.height;
		int width = tex.width;
		Color[] arr = tex.GetPixels();
		
		int maxx = width;
		int maxy = height;
		
		for (int y = 0; y < height; ++y)
			for (int x = 0; x < width && maxx * maxx + maxy * maxy > y * y + x * x; ++x)
		{
			Color ll = arr[(height - 1 - y) * width + x];
			if (ll.a >= d)
			{
				maxx = x;
				maxy = y;
			}
		}
		
		return new Vector2(maxx, maxy);
	}

	#region on press back
	private void Update()
	{
		if (UIManager.IsInstantiated && !UIManager.instance.blockInput)
		{
			bool pressed = !lockPressBack && IgSingletonClassic<IgInputManager>.i.GetEscapeDown();
			if (pressed && !wasPressedBack)
			if (OnPressBack != null)
			{
				foreach(var f in OnPressBack)
				{
					if (f != null && f())
						break;
				}
			}
			wasPressedBack = pressed;
		}
	}
	#endregion on press back

	public void SetUnclip(GameObject par, bool unclip)
	{
		if (par == null || par.tag == destroyTag)
			return;
		SpriteRoot[] srs = par.GetComponentsInChildren<SpriteRoot>(true);
		if (srs != null && srs.Length > 0)
			for (int i = 0; i < srs.Length; ++i)
		{
			if (unclip)
			{
				srs[i].ignoreClipping = false;
				srs[i].Unclip();
			}
			srs[i].ignoreClipping = unclip;
		}
		SpriteText[] sts = par.GetComponentsInChildren<SpriteText>(true);
		if (sts != null && sts.Length > 0)
			for (int i = 0; i < sts.Length; ++i)
			{
				if (unclip)
				{
					sts[i].ignoreClipping = false;
					sts[i].Unclip();
				}
				sts[i].ignoreClipping = unclip;
			}
	}


	public void ChangeListItemsCount(UIScrollList list, int _newCount, Func<UIListItemContainer> _createItem)
	{
		while (_newCount < list.Count)
		{
			GameObject obj = list.GetItem(list.Count - 1).gameObject;
			list.RemoveItem(list.Count - 1, false);
			DestroyGameObject(obj);
		}
		while (list.Count < _newCount)
		{
			UIListItemContainer cont = _createItem();
			if (cont == null)
				break;
			list.AddItem(cont);
		}
	}

	public void ChangeListsItemsCount<T>(UIScrollList list, int _newCount, List<T> elementsList, Func<T> _createItem) where T : IgListItemContainer
	{
		IgUtils.Assert(list.Count == elementsList.Count);
		while (_newCount < list.Count)
		{
			elementsList.RemoveAt(elementsList.Count - 1);
			GameObject obj = list.GetItem(list.Count - 1).gameObject;
			list.RemoveItem(list.Count - 1, false);
			DestroyGameObject(obj);
		}
		while (list.Count < _newCount)
		{
			T cont = _createItem();
			if (cont == null)
				break;
			if (cont.container == null)
				break;
			elementsList.Add(cont);
			list.AddItem(cont.container);
		}
		IgUtils.Assert(list.Count == elementsList.Count);
	}



	public IEnumerator StopAnimation(Animation anim, float delay)
	{
		if (anim != null)
		{
			yield return new WaitForSeconds(delay);
			anim.Rewind();
			yield return new WaitForEndOfFrame();
			anim.Stop();
		}
	}

	private void OnApplicationFocus(bool f)
	{
		if (!f && UIManager.IsInstantiated)
			UIManager.instance.DetargetAll();
	}
}

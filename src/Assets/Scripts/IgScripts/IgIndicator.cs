/*
 * Shows a UI indicator over a locator object (icon, background colour, text and alpha) and brings
 * its panel in or out depending on game state. SetIndication and SetVisibility only store values
 * and raise needUpdateIndication. LateUpdate starts UpdateIndicationCoroutine when that flag is
 * set or the hide condition has changed. processUpdate keeps a second coroutine from starting
 * while one waits on panel transitions. The nested Indicator is built from the prefab the first
 * time it must be shown, and on each of its button's late updates it moves to the locator's
 * projected screen position.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class IgIndicator : MonoBehaviour
{
	/// <summary>
	/// Stays null until the coroutine first has to show the indicator.
	/// </summary>
	private Indicator indicator;
	
	public GameObject uiPrefab;
	
	private bool wasStarted = false;
	
	[SerializeField]
	private GameObject locator = null;
	
	/// <summary>
	/// needUpdateIndication requests a refresh, processUpdate is true while a refresh waits on
	/// transitions, and hidden holds the last applied hide state so LateUpdate can notice when
	/// CheckNeedHide changes.
	/// </summary>
	private bool needUpdateIndication = false;
	private bool processUpdate = false;
	private bool hidden = false;
	
	[SerializeField]
	private bool storedGray = false;
	[SerializeField]
	private Color storedColor = Color.white;
	[SerializeField]
	private string storedIcon = IgAutoSetupIconAbstract<SpriteRoot>.empty_tag;
	[SerializeField]
	private string storedText = string.Empty;
	[SerializeField]
	private float storedAlpha = 1f;
	private bool shown = true;

	public string StoredIcon
	{
		get { return storedIcon; }
	}

	/// <summary>
	/// Nothing is applied here. The values take effect on a later LateUpdate, and if several calls
	/// come first, the last one wins.
	/// </summary>
	public void SetIndication(string _text, string _icon, bool _gray, Color _color, float _alpha)
	{
		storedColor = _color;
		storedIcon = _icon;
		storedText = _text;
		storedGray = _gray;
		storedAlpha = _alpha;

		needUpdateIndication = true;
	}

	#region MonoBehaviour
	private void Start ()
	{
		if (wasStarted)
			return;
		wasStarted = true;
		
		// Without a prefab no first refresh is requested, and the coroutine treats a missing
		// prefab as a reason to hide.
		if (uiPrefab == null)
			return;
		
		needUpdateIndication = true;
	}
	
	private IEnumerator UpdateIndicationCoroutine()
	{
		needUpdateIndication = false;
		processUpdate = true;
		
		// Hiding dismisses the panel and waits for its transition to end before clearing
		// processUpdate, so no new refresh starts mid-transition.
		if (CheckNeedHide() || uiPrefab == null)
		{
			if (indicator != null && indicator.panel != null)
				indicator.panel.Dismiss();
			
			if (indicator != null && indicator.panel != null)
			{
				while (indicator.panel.IsTransitioning)
				{
					yield return null;
				}
			}
			
			processUpdate = false;
			hidden = true;
			
			yield break;
		}
		
		hidden = false;
		
		if (indicator == null)
		{
			indicator = new Indicator();
			indicator.Create(this.gameObject, uiPrefab);
			indicator.locator = locator;
			indicator.onLateUpdate();
		}

		// Icon, colour and text are changed only after any running transition has ended.
		if (indicator.panel != null)
		{
			while (indicator.panel.IsTransitioning)
			{
				yield return null;
			}
		}

		if (indicator.back_icon != null)
		{
			indicator.back_icon.SetColorRGB(storedColor);
		}

		if (indicator.icon != null)
		{
			indicator.icon.grayRegim = storedGray;
			indicator.icon.SetupIcon(storedIcon);
			indicator.icon.Alpha = storedAlpha;
		}

		if (indicator.text != null && indicator.text.Text != storedText)
		{
			indicator.text.Text = storedText;
		}

		if (indicator.panel != null)
			indicator.panel.BringIn();

		if (indicator.panel != null)
		{
			while (indicator.panel.IsTransitioning)
			{
				yield return null;
			}
		}

		processUpdate = false;
	}

	public void SetVisibility(bool _shown)
	{
		shown = _shown;
		needUpdateIndication = true;
	}
	
	/// <summary>
	/// Hides when the game or combat singleton is missing, the game is paused, the current turn
	/// team is not player controlled, the combat UI is missing or unit info is open, or
	/// SetVisibility(false) was called.
	/// </summary>
	private bool CheckNeedHide()
	{
		if (!IgSingletonMonoBehaviour<IgGame>.isInstantiated || !IgSingletonMonoBehaviour<IgCombat>.isInstantiated)
			return true;
		
		if (IgSingletonMonoBehaviour<IgGame>.i.isPaused || !IgSingletonMonoBehaviour<IgCombat>.i.turnTeam.isPlayerControlled)
			return true;
		
		if (!IgSingletonMonoBehaviour<IgCombatUI>.isInstantiated || IgSingletonMonoBehaviour<IgCombatUI>.i.IsUnitInfoOpen())
			return true;

		return !shown;
	}
	
	private void LateUpdate ()
	{
		if (LevelSerializer.IsDeserializing)
			return;
		
		if (this.gameObject == null || locator == null)
			return;
		
		if (!processUpdate)
		{
			// Comparing hidden with CheckNeedHide restarts the refresh when game state changes,
			// such as a pause, even without a SetIndication call.
			if (needUpdateIndication || (hidden != CheckNeedHide()))
			{
				StartCoroutine(UpdateIndicationCoroutine());
			}
		}
	}
	#endregion
	#region Indicator
	[CastToUtilExtentions(typeof(IgGUIInputHelperAbstract))]
	[CastToUtilExtentions(typeof(IgAutoSetupIconAbstract<SpriteRoot>))]
	[CastToUtilExtentions(typeof(UIPanel))]
	[CastToUtilExtentions(typeof(SpriteText))]
	[CompToInit(typeof(UIAnchor))]
	[CompToInit(typeof(IgScript))]
	[ComponentsAllToGet]
	public class Indicator : IgPrefabClassConstructor
	{
		public IgGUIInputHelper button;
		public IgAutoSetupIcon icon;
		public PackedSprite back_icon;
		public UIPanel panel;
		public SpriteText text;
		public GameObject obj;
		[CallAdd]
		public GameObject locator;
		
		/// <summary>
		/// Projects the locator's world position to viewport coordinates and then into UI space,
		/// keeping the current local z. It is skipped while the button object is inactive or no
		/// camera exists.
		/// </summary>
		public void onLateUpdate()
		{
			if (locator == null || !Util.IsActiveSafe(button.gameObject))
				return;
			
			var _cm = IgCamera.getCamera;
			if (_cm == null)
				return;
			
			var _vp = _cm.WorldToViewportPoint(locator.transform.position);
			var _up = IgSingletonMonoBehaviour<IgCombatUI>.i.ViewportToUISpace(_vp, obj.transform.localPosition.z);
			obj.transform.localPosition = _up;
		}
		
		public void Create (GameObject parent, GameObject prefab)
		{
			obj = Radical.AddChild (parent, prefab.transform);
			Initialization(obj);
			
			// Positioning is driven by the button's late-update event, not by a MonoBehaviour of
			// its own.
			button.onLateUpdate += onLateUpdate;
		}
	}
	#endregion
}

using System;
using UnityEngine;

// A round button of the unit actions panel: a unit or a skill with its icon, action points and cooldown.
// The owner gives it what a tap, a double tap or a long press does (IgActionButtonInputHelper sorts the
// pointer out) and the key of the action, which works like a tap while the combat takes keys.
public class IgUnitActionButton : MonoBehaviour
{
	public IgGUIInputHelper button;
	public SpriteRoot icon;
	public SpriteRoot back;
	public SpriteRoot back2;
	public SpriteText ap;
	public Color apColor = Color.white;
	public Color apTiredColor = Color.red;
	public SpriteText cooldown;
	public PackedSprite type;

	readonly IgActionButtonInputHelper inputHelper = new IgActionButtonInputHelper();
	IgIconDesc iconDesc;
	bool hasIcon;
	float iconRatio = 1f;
	string keyName;
	bool shown = true;
	bool wasStarted;

	void Start()
	{
		if (wasStarted)
			return;
		wasStarted = true;
		button.Control.AddInputDelegate(OnInput);
	}

	public void Show(bool show)
	{
		if (!wasStarted)
			Start();
		shown = show;
		IgUtils.SetRenderableRecursively(gameObject, show);
		button.block = !show;
		if (!show)
			inputHelper.Reset();
	}

	#region Look

	public void SetupIcon(IgIconDesc desc)
	{
		iconDesc = desc;
		hasIcon = true;
		ApplyIcon();
		if (back != null)
			back.SetRenderableRecursively(false);
		if (back2 != null)
			back2.SetRenderableRecursively(false);
	}

	public void SetupIcon(IgIconDesc desc, IgIconDesc backDesc, IgIconDesc back2Desc)
	{
		SetupIcon(desc);
		if (back != null)
		{
			back.SetRenderableRecursively(shown);
			back.SetupIcon(backDesc);
		}
		if (back2 != null)
		{
			back2.SetRenderableRecursively(shown);
			back2.SetupIcon(back2Desc);
		}
	}

	public void SetupIconColor(Color color)
	{
		icon.SetColorRGB(color);
	}

	// 1: the action is there to take; 0: it is not (the icon goes grey)
	public void SetupIconRatio(float ratio)
	{
		iconRatio = ratio;
		ApplyIcon();
	}

	void ApplyIcon()
	{
		if (!hasIcon)
			return;
		if (iconRatio >= 1f)
			icon.SetupIcon(iconDesc);
		else
			icon.SetupGrayscaleIcon(iconDesc);
	}

	// ap < 0: the action cannot be paid at all
	public void SetupAP(bool show, int points, bool tired)
	{
		ap.SetRenderableRecursively(show && shown);
		ap.Text = !show ? string.Empty : points < 0 ? "-" : points.ToString();
		ap.SetColor(tired ? apTiredColor : apColor);
	}

	public void ShowCooldown(int turns)
	{
		cooldown.SetRenderableRecursively(turns > 0 && shown);
		cooldown.Text = turns > 0 ? turns.ToString() : string.Empty;
	}

	// The mark of a special unit ("Boss"), none for an empty name
	public void SetupType(string name)
	{
		if (type == null)
			return;
		bool has = !string.IsNullOrEmpty(name);
		type.SetRenderableRecursively(has && shown);
		if (has)
			type.PlayAnim(name);
	}

	#endregion

	#region Actions

	public void SetupActionsDouble(Action tap, Action doubleTap, Func<Vector3, bool> swipe, string key)
	{
		inputHelper.Reset();
		inputHelper.isDoubleNotLongTap = true;
		inputHelper.tapAction = tap;
		inputHelper.doubleTapAction = doubleTap;
		inputHelper.longTapAction = null;
		inputHelper.swipeAction = swipe;
		keyName = key;
	}

	public void SetupActionsLong(Action tap, Action<bool> longTap, Func<Vector3, bool> swipe, string key)
	{
		inputHelper.Reset();
		inputHelper.isDoubleNotLongTap = false;
		inputHelper.tapAction = tap;
		inputHelper.doubleTapAction = null;
		inputHelper.longTapAction = longTap;
		inputHelper.swipeAction = swipe;
		keyName = key;
	}

	void OnInput(ref POINTER_INFO ptr)
	{
		if (shown)
			inputHelper.InputHandler(ref ptr);
	}

	void Update()
	{
		if (!shown)
			return;
		inputHelper.Update();

		if (!string.IsNullOrEmpty(keyName) && inputHelper.tapAction != null
			&& IgCombatUI.NeedCheckButtons() && IgSingletonMonoBehaviour<IgCombatUI>.i.NeedCheckControlButtons()
			&& IgSingletonClassic<IgInputManager>.i.GetButtonDown(keyName))
		{
			inputHelper.tapAction();
		}
	}

	#endregion
}

/*
 * A tappable hint that tells the player to end the turn once their team has no action points left.
 * Callers either show a message directly or start the waiting coroutine. Disable and Enable take a
 * caller as the lock owner. Disabling stops rendering without clearing the visible flag, so Enable
 * can restore the hint. A tap hides the hint, and if it was the end-turn prompt, waiting starts
 * again.
 */
using System.Collections;
using UnityEngine;

public class IgNextTurnNotificationUI : MonoBehaviour
{
	public UIPanel panel;
	public Sprite background;
	public SpriteText text;
	[LocalizationField("NextTurnNotificationText")] public IgLocalized textLocalized;
	public IgInvisibleControl control;
	/// <summary>
	/// Counted down in one-second steps; the default of 300 waits about 301 seconds.
	/// </summary>
	public float endTurnNotificationDelay = 300;

	bool visible;
	bool waitingForEndTurn;
	readonly IgLocker disabled = new IgLocker();
	GameObject additionalPrefab;
	
	void Start()
	{
		control.AddInputDelegate(OnInput);
		HidePanel();
	}

	public void Disable(object disabler)
	{
		disabled.Lock(disabler);
		// Only the renderers go off; visible stays true so Enable can bring the panel back.
		if (visible && (bool)disabled)
		{
			panel.DismissImmediate();
			HidePanel();
		}
	}

	public void Enable(object disabler)
	{
		disabled.Unlock(disabler);
		if (visible && !(bool)disabled)
		{
			ShowPanel();
			panel.BringInImmediate();
		}
	}

	float TextWidth()
	{
		Matrix4x4 mtx = Matrix4x4.TRS(text.transform.position, text.transform.rotation, Vector3.one);
		Vector3 min = mtx.MultiplyPoint3x4(text.TopLeft);
		Vector3 max = mtx.MultiplyPoint3x4(text.BottomRight);
		return Mathf.Abs(max.x - min.x);
	}

	public void ShowNextTurnNotification(
		[LocalizationTag("NextTurnNotificationText")] IgLocalizationTag msg)
	{
		if (!IgGame.isInstantiated || !IgGame.i.EnableNextTurnNotification)
			return;

		textLocalized.Localize(msg);
		Vector3 pos = background.transform.localPosition;
		// Right-aligns the background to the text's real width by shifting it by the unused part
		// of maxWidth. For example, maxWidth 400 with text 250 wide gives text x + 150.
		pos.x = text.transform.localPosition.x + text.maxWidth - TextWidth();
		background.transform.localPosition = pos;

		StopWaitForEndTurnNotification();
		if (!visible && !(bool)disabled)
		{
			// Removes any HidePanel handler left by Hide, so a dismissal still in progress cannot
			// hide this new message.
			this.panel.onDismissed -= HidePanel;
			ShowPanel();
			this.panel.BringIn();
		}

		visible = true;
		waitingForEndTurn = false;
	}

	public void Hide()
	{
		if (visible && !(bool)disabled)
		{
			// While disabled, only the flags change; the panel is already not rendered.
			IgUtils.SafeDestroy(ref additionalPrefab);
			this.panel.onDismissed += HidePanel;
			this.panel.Dismiss();
		}
		visible = false;
		waitingForEndTurn = false;
	}

	void StopWaitForEndTurnNotification()
	{
		StopCoroutine("WaitForEndTurnNotification");
		IgUtils.SafeDestroy(ref additionalPrefab);
	}

	public void StartWaitForEndTurnNotification()
	{
		StopWaitForEndTurnNotification();
		StartCoroutine("WaitForEndTurnNotification");
	}

	IEnumerator WaitForEndTurnNotification()
	{
		do
		{
			while (IgCombat.i.TeamHaveActionPoints())
				yield return null;
			// The countdown cannot finish while the hint is disabled. If action points return, the
			// outer loop waits for them to be spent and then starts the countdown again.
			for (float t = endTurnNotificationDelay; t >= 0 || (bool)disabled; --t)
			{
				if (IgCombat.i.TeamHaveActionPoints())
					break;
				yield return new WaitForSeconds(1f);
			}
		} while (IgCombat.i.TeamHaveActionPoints());

		// Shown only for a player-controlled team outside tutorial mode.
		if (IgCombat.i.turnTeam.isPlayerControlled && !IgGame.isTutorialMode && !IgTutorialHacks.blockNextTurn)
		{
			ShowNextTurnNotification(IgLocTag.MESS_END_YOUR_TURN);
			waitingForEndTurn = true;
			additionalPrefab = CreateAdditionalPrefab("Tutorial_04_2", IgCombatUI.i.NextTurnButton.gameObject, new Vector3(-500f, 340f, -12f));
		}
	}

	void ShowPanel()
	{
		IgUtils.SetRenderableRecursively(this.panel.gameObject, true);
		if (additionalPrefab != null)
			IgUtils.SetRenderableRecursively(additionalPrefab, true);
	}

	void HidePanel()
	{
		IgUtils.SetRenderableRecursively(this.panel.gameObject, false);
		if (additionalPrefab != null)
			IgUtils.SetRenderableRecursively(additionalPrefab, false);
	}

	/// <summary>
	/// Loads a tutorial prefab. When a parent object is given, the prefab is wrapped in a temporary
	/// parent placed at position under it. The wrapper is returned, so it becomes additionalPrefab.
	/// </summary>
	GameObject CreateAdditionalPrefab(string name, GameObject parentObject, Vector3 position)
	{
		GameObject go = IgUtils.InstantiatePrefab("Prefabs/Tutorial/" + name, name);
		if (go == null)
			return null;

		var parent = go;
		if (parentObject != null)
		{
			parent = new GameObject("temp_parent");
			parent.SetParentRadical(parentObject);
			parent.transform.localPosition = position;
			go.SetParentRadical(parent);
		}
		StartCoroutine(AnimationSequence(go));
		return parent;
	}
	
	/// <summary>
	/// Plays each clip in turn after the previous one stops, and stops early if the object is
	/// destroyed.
	/// </summary>
	IEnumerator AnimationSequence(GameObject go)
	{
		foreach (AnimationState state in go.animation)
		{
			while (go != null && go.animation.isPlaying)
				yield return null;
			if (go == null)
				break;
			go.animation.Play(state.name);
		}
	}

	void OnInput(ref POINTER_INFO info)
	{
		switch (info.evt)
		{
			case POINTER_INFO.INPUT_EVENT.TAP:
				// Read before Hide clears waitingForEndTurn, so a tapped end-turn prompt starts
				// the wait again.
				bool waiting = waitingForEndTurn;
				Hide();
				if (waiting)
					StartWaitForEndTurnNotification();
				break;
		}
	}
}

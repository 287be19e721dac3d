/*
 * Runs the game's one-time tutorial hints: arrows, fingers and speech balloons that point at parts
 * of the menus and the combat UI. Most public Show* methods first ask CheckHint whether a profile
 * hint is due. If it is, they pass a matching *Impl iterator to StartGuideCoroutine. Most *Impl
 * iterators wait until isDialogLocked is false, then call Lock. They place pointer prefabs on
 * target objects and yield on balloon phrases so each step waits for its phrase. They then destroy
 * the pointers and call UnLock. The lock counter, the notification re-enable routine and the
 * balloon presets are static and shared by every guide, so Lock and UnLock calls must stay paired.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public static class IgGuideDialog
{
	/// <summary>
	/// Length in seconds of each leg of the highlight ping-pong pulse and of the final fade in
	/// FadeHighlight.
	/// </summary>
	private const float HighlightFadeTime	= 0.5f;
	/// <summary>
	/// Delay passed to AddPhrase by most guide steps; a few steps pass 0 or a computed value
	/// instead.
	/// </summary>
	private const float	DialogDefaultTime	= 0.3f;

	/// <summary>
	/// Name given to the instantiated finger object by CreateFingerAnimated.
	/// </summary>
	public const string GuidePointerPrefab	= "GuideFinger";

	/// <summary>
	/// Pending routine that re-enables notifications two seconds after the last UnLock. Lock
	/// cancels it, so a chain of guides keeps notifications off without flicker between steps.
	/// </summary>
	static RadicalRoutine notificationEnableCoroutine;

	// Fields
	static readonly string			dialogUnit			= "CHA_Grenade_1";
	/// <summary>
	/// Count of active guide locks; isDialogLocked is true while it is non-zero and waiting guides
	/// poll it every frame. Each Lock must be matched by an UnLock, because a count left above zero
	/// keeps every later guide waiting.
	/// </summary>
	static int						lockedDialog		= 0;
	/// <summary>
	/// Single token object used for both Disable and Enable on IgNotificationUI, so the enable call
	/// releases the same key the disable call set.
	/// </summary>
	static object					disabler			= new object();
	/// <summary>
	/// When true, the next UnLock decrements IgGUIDialog.BlockLock one extra time and clears this
	/// flag, so the flag is consumed once.
	/// </summary>
	static bool						needUnlock			= false;

	// --------------------------------------------------------------------------------
	// Dialogs
	// --------------------------------------------------------------------------------

	public static readonly IgLocalizationTag	challTip1a		= IgLocTag.GUI_TIP_CHALLENGES_1;
	public static readonly IgLocalizationTag	challTip4a		= IgLocTag.GUI_TIP_CHALLENGES_4;
	/// <summary>
	/// The "c" tags are what the challTip1 and challTip4 properties return, so these are the texts
	/// ShowChallengesInfoImpl shows; the "a" tags are not read by code in this class.
	/// </summary>
	public static readonly IgLocalizationTag	challTip1c		= IgLocTag.GUI_TIP_CHALLENGES_1_C;
	public static readonly IgLocalizationTag	challTip4c		= IgLocTag.GUI_TIP_CHALLENGES_4_C;

	/// <summary>
	/// Balloon layout preset for ShowDialogLocal1: centred anchor at local (0,0), width between 500
	/// and 600, at least 100 high, up to 12 lines.
	/// </summary>
	public static IgSpeechBalloon.Parameters localPosition1 = new IgSpeechBalloon.Parameters
	{
		ballonMaxWidth       = 600,
		ballonMinWidth       = 500,
		ballonMinHeight      = 100,
		ballonMaxNumberLines = 12,
		method				 = IgSpeechBalloon.AnhcorMethod.MIDDLE_CENTER,
		localPos			 = new Vector2( 0, 0 )
	};

	/// <summary>
	/// Narrowest preset, width 300 to 330. ShowShopImpl uses it through ShowDialogLocal2 for its
	/// last equipment tip.
	/// </summary>
	public static IgSpeechBalloon.Parameters localPosition2 = new IgSpeechBalloon.Parameters
	{
		ballonMaxWidth       = 330,
		ballonMinWidth       = 300,
		ballonMinHeight      = 100,
		ballonMaxNumberLines = 12,
		method				 = IgSpeechBalloon.AnhcorMethod.MIDDLE_CENTER,
		localPos			 = new Vector2( 0, 0 )
	};

	/// <summary>
	/// Middle-width preset, width 300 to 400, otherwise the same as the other two.
	/// </summary>
	public static IgSpeechBalloon.Parameters localPosition3 = new IgSpeechBalloon.Parameters
	{
		ballonMaxWidth       = 400,
		ballonMinWidth       = 300,
		ballonMinHeight      = 100,
		ballonMaxNumberLines = 12,
		method				 = IgSpeechBalloon.AnhcorMethod.MIDDLE_CENTER,
		localPos			 = new Vector2( 0, 0 )
	};

	/// <summary>
	/// Yielding the returned CoroutineReturn suspends the calling guide until the dialog's own
	/// routine for that phrase ends. That is how every guide step waits on its text.
	/// </summary>
	private static CoroutineReturn ShowDialogDown([LocalizationTag("GuideDialogDown")] IgLocalizationTag hint, float delay)
	{
		// downPosition and centerPosition are presets held by the IgGUIDialog singleton, not by
		// this class.
		return ShowDialogWithPosition(hint, delay, IgGUIDialog.i.downPosition);
	}
	private static CoroutineReturn ShowDialogCenter( [LocalizationTag( "GuideDialogCenter" )] IgLocalizationTag hint, float delay )
	{
		return ShowDialogWithPosition( hint, delay, IgGUIDialog.i.centerPosition );
	}

	private static CoroutineReturn ShowDialogLocal1([LocalizationTag( "GuideDialogLocal1" )] IgLocalizationTag hint, float delay)
	{
		return ShowDialogWithPosition( hint, delay, localPosition1);
	}

	private static CoroutineReturn ShowDialogLocal2([LocalizationTag( "GuideDialogLocal2" )] IgLocalizationTag hint, float delay)
	{
		return ShowDialogWithPosition(hint, delay, localPosition2);
	}

	private static CoroutineReturn ShowDialogLocal3([LocalizationTag( "GuideDialogLocal3" )] IgLocalizationTag hint, float delay)
	{
		return ShowDialogWithPosition( hint, delay, localPosition3 );
	}

	/// <summary>
	/// Balloon parameters are a single shared setting on the dialog singleton, so every helper
	/// assigns them right before queuing its phrase and the last assignment wins. The tag is turned
	/// into display text here through IgLocString.
	/// </summary>
	private static CoroutineReturn ShowDialogWithPosition(IgLocalizationTag hint, float delay, IgSpeechBalloon.Parameters pos)
	{
		IgGUIDialog.i.balloon.parameters = pos;
		return IgGUIDialog.i.AddPhrase(new IgLocString(hint).text, delay);
	}
	/// <summary>
	/// Loads the localized text and replaces each literal backslash-e pair with a space before
	/// queuing it at the down position. ShowLowImpl uses it for the low-coins and low-gems hints.
	/// </summary>
	private static CoroutineReturn ShowOneDialogDown([LocalizationTag("GuideDialogOneDown")] IgLocalizationTag hint, float delay)
	{
		IgLocString str	= new IgLocString( hint );
		string		tmp	= str.text;
		// The verbatim string is the two characters backslash and 'e', not an escape sequence, so
		// only that literal pair in the text is replaced.
		string		msg = tmp.Replace( @"\e" , " " );
		IgGUIDialog.instance.balloon.parameters = IgGUIDialog.instance.downPosition;
		return IgGUIDialog.i.AddPhrase(msg, delay);
	}
	/// <summary>
	/// Does not touch balloon parameters, so the phrase uses whatever the previous helper or caller
	/// set; ShowTeamFailImpl assigns downPosition just before calling it.
	/// </summary>
	private static CoroutineReturn ShowTextDialog(string txt, float delay)
	{
		return IgGUIDialog.i.AddPhrase(txt, delay);
	}
	/// <summary>
	/// Sends the phrase to the combat UI's portrait dialog instead of the guide balloon, with
	/// dialogUnit as the speaker id; hidePortrait is passed through unchanged.
	/// </summary>
	private static CoroutineReturn ShowPortraitDialog([LocalizationTag("DialogPhrase")] IgLocalizationTag hint, bool hidePortrait)
	{
		return IgCombatUI.instance.Dialog.AddPhrase(dialogUnit, new IgLocString(hint).text, hidePortrait);
	}
	/// <summary>
	/// Same as ShowPortraitDialog but with the "Radiocharacter" speaker id.
	/// </summary>
	private static CoroutineReturn ShowRadioDialog([LocalizationTag("DialogPhrase")] IgLocalizationTag hint, bool hidePortrait)
	{
		return IgCombatUI.instance.Dialog.AddPhrase("Radiocharacter", new IgLocString(hint).text, hidePortrait);
	}

	// --------------------------------------------------------------------------------
	// Client
	// --------------------------------------------------------------------------------

	static void SetOffsetFromDialog(GameObject obj, float offset)
	{
		// Keeps the object's world x and y and sets its world z to the dialog's z plus offset. For
		// example, with the dialog at z = 5, an arrow with offset 0.01 ends at 5.01 and a
		// highlight with 0.005 at 5.005.
		Vector3 pos = obj.transform.position;
		pos.z = IgGUIDialog.i.transform.position.z + offset;
		obj.transform.position = pos;
	}

	/// <summary>
	/// Returns null if the prefab cannot be made. parent is dereferenced without a check, so
	/// callers must pass a live object. angle turns the arrow about Z, and flip adds a 180 degree
	/// turn about Y to mirror it.
	/// </summary>
	static GameObject CreateArrow(GameObject parent, Vector3 pos, float angle, bool flip)
	{
		GameObject arrow = IgUtils.InstantiatePrefab("Prefabs/Tutorial/GuideArrow", "GuideArrow");
		if (arrow == null) return null;

		arrow.transform.parent = parent.transform;
		arrow.transform.localPosition = pos;
		arrow.transform.localEulerAngles = new Vector3(0, !flip ? 0 : 180, angle);
		// Called after parenting and local placement, because setting the parent and local
		// position changes world z and this step must override it last.
		SetOffsetFromDialog(arrow, 0.01f);

		// An empty clip name makes PlayAnimation play the prefab's default clip.
		PlayAnimation(arrow, string.Empty);

		return arrow;
	}

	/// <summary>
	/// Wraps the finger in a proxy that stays at the parent's origin, so the clip moves the finger
	/// relative to the proxy. Unlike CreateArrowAnimated, it returns the finger itself, not the
	/// proxy.
	/// </summary>
	static GameObject CreateFingerAnimated(GameObject parent, string anim)
	{
		GameObject arrow = IgUtils.InstantiatePrefab("Prefabs/Tutorial/GuideFinger", GuidePointerPrefab);
		if (arrow == null) return null;

		GameObject arrowProxy = new GameObject("GuideFingerProxy");
		// With no parent the proxy stays at the scene root at the world origin; the localPosition
		// assignment below then also resolves to the origin.
		if (parent != null)
			arrowProxy.transform.parent = parent.transform;
		else
			arrowProxy.transform.position = Vector3.zero;

		arrow.transform.parent = arrowProxy.transform;
		arrowProxy.transform.localPosition = Vector3.zero;

		// The z offset goes on the proxy so the proxy and its animated child sit together in front
		// of the dialog plane.
		SetOffsetFromDialog(arrowProxy, 0.01f);

		PlayAnimation(arrow, anim);

		return arrow;
	}

	public static GameObject CreateArrow(GameObject parent, Vector3 pos, float angle)
	{
		return CreateArrow(parent, pos, angle, false);
	}

	public static GameObject CreateArrowAnimated(GameObject parent, string anim)
	{
		return CreateArrowAnimated(parent, anim, false);
	}

	/// <summary>
	/// Builds the same proxy structure as CreateFingerAnimated but returns the proxy, so destroying
	/// the result removes the arrow too. If the named clip is missing, the proxy is returned and no
	/// clip is played.
	/// </summary>
	public static GameObject CreateArrowAnimated(GameObject parent, string anim, bool stop)
	{
		GameObject arrow = IgUtils.InstantiatePrefab("Prefabs/Tutorial/GuideArrow", "GuideArrow");
		if (arrow == null) return null;
		
		GameObject arrowProxy = new GameObject("GuideArrowProxy");
		if (parent != null)
			arrowProxy.transform.parent = parent.transform;
		else
			arrowProxy.transform.position = Vector3.zero;

		arrow.transform.parent = arrowProxy.transform;
		arrowProxy.transform.localPosition = Vector3.zero;

		SetOffsetFromDialog(arrowProxy, 0.01f);

		// The legacy Animation indexer gives the state for the named clip, or null when the
		// component has no clip of that name.
		AnimationState ass = arrow.animation[anim];
		if (ass == null) return arrowProxy;
		// With stop set, the clip gets the default wrap mode and its time is moved to the clip's
		// length before Play.
		if (stop)
		{
			ass.wrapMode = WrapMode.Default;
			ass.time     = ass.length;
			PlayAnimation(arrow, anim);
		}
		else
			PlayAnimation(arrow, anim);

		return arrowProxy;
	}

	/// <summary>
	/// Any exception from playing is swallowed, for example when the object has no Animation
	/// component, so a pointer without a working clip still appears, just without motion.
	/// </summary>
	static void PlayAnimation(GameObject go, string anim)
	{
		try
		{
			if (string.IsNullOrEmpty(anim))
				go.animation.Play();
			else
				go.animation.Play(anim);
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Parents a round highlight to the target and sets its world z to half the arrow offset. It
	/// then pulses the sprite colour back and forth between black and mid-grey. If the prefab has
	/// no SpriteRoot, the instance is destroyed and null is returned.
	/// </summary>
	static SpriteRoot CreateHighlight(GameObject parent)
	{
		GameObject highlight = IgUtils.InstantiatePrefab("Prefabs/Tutorial/HighlightRound", "Highlight");
		if (highlight == null) return null;

		highlight.transform.parent = parent.transform;
		// The local z of -1 is overwritten by SetOffsetFromDialog below; only the x and y of this
		// placement survive.
		highlight.transform.localPosition = new Vector3(0, 0, -1);
		highlight.transform.localEulerAngles = Vector3.zero;

		SetOffsetFromDialog(highlight, 0.005f);

		SpriteRoot highlightSprite = highlight.GetComponent<SpriteRoot>();
		if (highlightSprite == null)
		{
			IgUtils.SafeDestroy(ref highlight);
			return null;
		}

		FadeSprite.Do(highlightSprite, EZAnimation.ANIM_MODE.PingPong, new Color(0, 0, 0, 1), new Color(0.5f, 0.5f, 0.5f, 1), EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Linear), HighlightFadeTime, 0, null, null);

		return highlightSprite;
	}
	/// <summary>
	/// Same as CreateHighlight, except the highlight is resized when the parent has a SpriteRoot.
	/// </summary>
	static SpriteRoot CreateHighlightMega(GameObject parent)
	{
		GameObject highlight = IgUtils.InstantiatePrefab("Prefabs/Tutorial/HighlightRound", "Highlight");
		if (highlight == null) return null;

		highlight.transform.parent = parent.transform;
		highlight.transform.localPosition = new Vector3(0, 0, -1);
		highlight.transform.localEulerAngles = Vector3.zero;

		SetOffsetFromDialog(highlight, 0.005f);

		SpriteRoot highlightSprite = highlight.GetComponent<SpriteRoot>();
		if (highlightSprite == null)
		{
			IgUtils.SafeDestroy(ref highlight);
			return null;
		}

		SpriteRoot parentSprite = parent.GetComponent<SpriteRoot>();
		// Sizes the highlight to double the parent sprite, for example 64 by 32 becomes 128 by 64;
		// without a parent sprite the prefab's own size is kept.
		if (parentSprite != null)
			highlightSprite.SetSize(parentSprite.width * 2, parentSprite.height * 2);

		FadeSprite.Do(highlightSprite, EZAnimation.ANIM_MODE.PingPong, new Color(0, 0, 0, 1), new Color(0.5f, 0.5f, 0.5f, 1), EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Linear), HighlightFadeTime, 0, null, null);

		return highlightSprite;
	}

	/// <summary>
	/// Plays a single reverse fade toward black over HighlightFadeTime; a null sprite is ignored.
	/// </summary>
	static void FadeHighlight(SpriteRoot sprite)
	{
		if (sprite == null) return;

		FadeSprite.Do(sprite, EZAnimation.ANIM_MODE.OnceReverse, new Color(0, 0, 0, 1), EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.Linear), HighlightFadeTime, 0, null, null);
	}

	static IgInvisibleControl CloneControl(GameObject obj, float offset)
	{
		if (obj == null) return null;

		BoxCollider collider = obj.GetComponent<BoxCollider>();
		if (collider == null) return null;

		GameObject clone = new GameObject("ControlClone");
		clone.transform.parent = obj.transform;
		clone.transform.localPosition = Vector3.zero;
		clone.transform.localEulerAngles = Vector3.zero;
		clone.layer = obj.gameObject.layer;

		SetOffsetFromDialog(clone, -offset);

		BoxCollider bc = clone.AddComponent<BoxCollider>();
		bc.center = collider.center;
		bc.size   = collider.size;

		return clone.AddComponent<IgInvisibleControl>();
	}

	// --------------------------------------------------------------------------------
	// Tracers
	// --------------------------------------------------------------------------------

	static bool TraceCol(Collider col, Ray ray)
	{
		RaycastHit hit;
		// Tests only this collider against the ray, at unlimited distance; the hit details are
		// discarded.
		return col.Raycast(ray, out hit, float.PositiveInfinity);
	}

	/// <summary>
	/// A null or empty collider array counts as a hit. With no colliders, ShowLowImpl forwards
	/// every pointer event to the button and never treats a tap as outside.
	/// </summary>
	static bool TraceCol(Collider[] cols, Ray ray)
	{
		if (cols == null || cols.Length == 0) return true;

		for (int i = 0; i < cols.Length; i++)
			if (TraceCol(cols[i], ray)) return true;

		return false;
	}

	// --------------------------------------------------------------------------------
	// Dialog Control

	public static bool isDialogLocked { get { return lockedDialog != 0; } }

	// Dialog helpers

	static void Lock()
	{
		// Raises both the guide counter and IgGUIDialog.BlockLock by one each time, so nested
		// locks stack.
		lockedDialog++;

		IgGUIDialog.i.BlockLock++;

		// Cancels any pending re-enable first, so notifications stay disabled when a new guide
		// starts within two seconds of the last one ending.
		StopNotificationEnableCoroutine();
		if ( IgNotificationUI.isInstantiated ) {
			IgNotificationUI.i.Disable(disabler);
		}
	}
	static void UnLock()
	{
		// Reverses Lock. Only when the count reaches zero does it schedule notifications to come
		// back. For example, with two nested locks the first UnLock leaves the count at 1 and
		// schedules nothing.
		lockedDialog--;

		IgGUIDialog.i.BlockLock--;
		if (needUnlock)
		{
			needUnlock = false;
			IgGUIDialog.i.BlockLock--;
		}
		// The old routine is stopped before a new one is stored, so at most one re-enable routine
		// is tracked at a time.
		if (IgNotificationUI.isInstantiated && !isDialogLocked) {
			StopNotificationEnableCoroutine();
			notificationEnableCoroutine = StartGuideCoroutine(NotificationEnable());
		}
	}

	static void StopNotificationEnableCoroutine() {
		// Safe to call with nothing pending; clearing the field lets UnLock and Lock test it for
		// null.
		if (notificationEnableCoroutine == null) return;

		notificationEnableCoroutine.Cancel();
		notificationEnableCoroutine = null;
	}

	/// <summary>
	/// Waits two seconds, then checks the lock again and enables notifications only if no guide
	/// took the lock meanwhile. It clears its own handle at the end.
	/// </summary>
	static IEnumerator NotificationEnable() {
		yield return new WaitForSeconds( 2.0f );

		if ( IgNotificationUI.isInstantiated && !isDialogLocked ) {
			IgNotificationUI.i.Enable( disabler );
		}

		notificationEnableCoroutine = null;
	}

	static bool CheckHint(IgPlayerProfile.TutorialHint hint)
	{
		// The global blockHints switch vetoes every hint before the profile is consulted.
		if (IgTutorialHacks.blockHints) return false;

		return IgPlayerProfile.i.CheckHint(hint);
	}
	/// <summary>
	/// True only when the tutorial pack exists and each of its single missions is complete; a pack
	/// with no single missions counts as complete.
	/// </summary>
	static bool IsTutorialComplete()
	{
		IgDatabase.MissionPack mp = IgDatabase.i.GetMissionPackByIdentificator(IgDatabase.MissionPack.Ident.TUTOR);
		if (mp == null) return false;

		foreach (IgDatabase.Mission m in mp.missions_single)
			if (!IgPlayerProfile.i.IsMissionComplete(m.ident)) return false;
		
		return true;
	}
	public static bool IsMoneyShopOpen()
	{
		// Ties the money shop to the profile's first-tutorial-complete check.
		return IgPlayerProfile.instance.IsFirstTutorialComplete();
	}
	public static bool IsSkillInfoAvailable()
	{
		// Currently returns true unconditionally.
		return true;
	}

	/// <summary>
	/// Despite its class name and our naming conventions, this method is an asynchronous one, not coroutine.
	/// </summary>
	public static RadicalRoutine StartGuideCoroutine(IEnumerator extendedCoRoutine)
	{
		// The routine starts running at once, and the returned handle is the only way to stop it
		// with Cancel, as the upgrade guide does with its cycling arrow.
		RadicalRoutine rr = RadicalRoutine.Create(extendedCoRoutine);
		rr.dontSerialize = true;
		rr.Run();
		return rr;
	}

	// --------------------------------------------------------------------------------
	// Mission Overview
	// --------------------------------------------------------------------------------

	public static void ShowMissionsAbout(GameObject packs_arrowplace, GameObject missions_arrowplace, GameObject misdesc_arrowplace)
	{
		if (CheckHint(IgPlayerProfile.TutorialHint.MISSIONS_ABOUT))
			StartGuideCoroutine(ShowMissionsAboutImpl(packs_arrowplace, missions_arrowplace, misdesc_arrowplace));
	}

	/// <summary>
	/// Three steps, each showing a down-position tip while an animated arrow points at the target.
	/// The first two steps still show their text when their anchor is null. The third runs only
	/// while the energy panel exists and is shown.
	/// </summary>
	static IEnumerator ShowMissionsAboutImpl(GameObject packs_arrowplace, GameObject missions_arrowplace, GameObject misdesc_arrowplace)
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;

		Lock();

		GameObject arrow = null;

		// -------------------------
		{
			if (packs_arrowplace != null)
				arrow = CreateArrowAnimated(packs_arrowplace, "GuideArrowMissionPacksMove");

			yield return ShowDialogDown(IgLocTag.GUI_TIP_MISSION_1, 2.4f);

			IgUtils.SafeDestroy(ref arrow);
		}
		// -------------------------
		{
			if (missions_arrowplace != null)
				arrow = CreateArrowAnimated(missions_arrowplace, "GuideArrowMissionListShortMove");

			yield return ShowDialogDown(IgLocTag.GUI_TIP_MISSION_2, 1.5f);

			IgUtils.SafeDestroy(ref arrow);
		}
		// -------------------------
		if (IgEnergyPanel.isInstantiated && IgEnergyPanel.i.IsShow)
		{
			arrow = CreateArrowAnimated(IgEnergyPanel.i.panel.gameObject, "GuideArrowLogisticsMove");

			yield return ShowDialogDown(IgLocTag.GUI_TIP_MISSION_10, 1.5f);

			IgUtils.SafeDestroy(ref arrow);
		}
		// -------------------------
		UnLock();
	}

	public static void ShowMissionsEldedexPack(GameObject packsPlace)
	{
		// Steam mode only; other modes return before the hint is consulted.
		if (IgGameMode.gameMode != IgGameMode.Mode.Steam) return;
		
		if (CheckHint(IgPlayerProfile.TutorialHint.MISSIONS_ELDEDEX_PACK))
			StartGuideCoroutine(ShowMissionsEldedexPackImpl(packsPlace));
	}

	static IEnumerator ShowMissionsEldedexPackImpl(GameObject packsPlace)
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;

		Lock();

		GameObject arrow = null;

		// -------------------------
		{
			if (packsPlace != null)
				arrow = CreateArrow(packsPlace, new Vector3(-76, 58, 0), 130, true);

			yield return ShowDialogCenter(IgLocTag.GUI_TIP_MISSION_4, 2.4f);

			IgUtils.SafeDestroy(ref arrow);
		}
		// -------------------------
		UnLock();
	}

	public static void ShowMissionComplete(string selectedMissionId)
	{
		// Chooses between two tips. Selecting the first tutorial mission shows the first-mission
		// tip. Otherwise, a mission that lets you change difficulty and is not already on HARD
		// shows the next-mission tip.
		IgDatabase.MissionPack cmp = IgDatabase.i.GetMissionPackByIdentificator(IgDatabase.MissionPack.Ident.TUTOR);
		// The length test comes first so index 0 is read only when the pack has missions.
		if (cmp != null && cmp.missions_single.Length > 0 && (selectedMissionId == cmp.missions_single[0].ident))
		{
			if (CheckHint(IgPlayerProfile.TutorialHint.MISSIONS_SELECT_COMP))
				StartGuideCoroutine(ShowMissionCompleteImpl(true));
		}
		else
		{		
			IgDatabase.Mission sm = IgDatabase.i.GetMissionByIdentificator(selectedMissionId);
			// CheckHint comes last in the chain, so the profile hint is queried only after the
			// mission qualifies.
			if (sm != null && !sm.fixedDifficulty && IgPlayerProfile.i.GetMissionDifficulty(selectedMissionId) != IgMissionDifficulty.HARD && CheckHint(IgPlayerProfile.TutorialHint.MISSIONS_SELECT_NEXT))
				StartGuideCoroutine(ShowMissionCompleteImpl(false));
		}
	}

	static IEnumerator ShowMissionCompleteImpl(bool firstMission)
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;

		Lock();

		if (firstMission)
			yield return ShowDialogDown(IgLocTag.GUI_TIP_MISSION_9, DialogDefaultTime);
		else
			yield return ShowDialogDown(IgLocTag.GUI_TIP_MISSION_8, DialogDefaultTime);

		UnLock();
	}
	
	// --------------------------------------------------------------------------------
	// Team Carousel
	// --------------------------------------------------------------------------------

	public static void ShowCarouselAbout(GameObject[] indicators, Action<Action> flyIcons, Action returnIcons, Func<string, float> rotateToUnit)
	{
		if (CheckHint(IgPlayerProfile.TutorialHint.TEAM_CAROUSEL))
		{
			// Only Steam and Tactics modes have a carousel guide; other modes start nothing even
			// when the hint is due.
			switch(IgGameMode.gameMode)
			{
			case IgGameMode.Mode.Steam:
				StartGuideCoroutine(ShowCarouselAboutSteamImpl(indicators, flyIcons, rotateToUnit));
				break;
			case IgGameMode.Mode.Tactics:
				StartGuideCoroutine(ShowCarouselAboutImpl(indicators, flyIcons, returnIcons));
				break;
			}
		}
	}

	/// <summary>
	/// Tactics flow: wait, show the first tip, run the caller's fly-in animation, then show an
	/// arrow at each indicator. The icons are returned before the lock is released.
	/// </summary>
	static IEnumerator ShowCarouselAboutImpl(GameObject[] indicators, Action<Action> flyIcons, Action returnIcons)
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;

		Lock();

		yield return new WaitForSeconds(1);

		yield return ShowDialogDown(IgLocTag.GUI_TIP_CAROUSEL_2, DialogDefaultTime);

		bool finished = false;
		// The callback only sets a local flag that the loop below polls each frame. If flyIcons
		// never invokes it, the guide keeps the lock indefinitely.
		flyIcons(() => finished = true);
		while (!finished) yield return null;

		yield return new WaitForSeconds(1);

		if (indicators != null && indicators.Length > 0)
		{
			for (int i = 0; i < indicators.Length; i++)
				indicators[i] = CreateArrow(indicators[i], new Vector3(0, -70, 0), 20, true);

			yield return ShowDialogDown(IgLocTag.GUI_TIP_CAROUSEL_4, DialogDefaultTime);
			
			for (int i = 0; i < indicators.Length; i++)
				IgUtils.SafeDestroy(ref indicators[i]);
		}

		returnIcons();

		yield return new WaitForSeconds(1);

		UnLock();

		// Runs after UnLock, so the shop guide it may start can take the freed lock.
		ShowAfterCrousel();
	}

	/// <summary>
	/// Steam flow: icons fly in first, then a finger demonstrates dragging and rotating the
	/// carousel, then the same indicator arrows as the Tactics flow.
	/// </summary>
	static IEnumerator ShowCarouselAboutSteamImpl(GameObject[] indicators, Action<Action> flyIcons, Func<string,float> rotateToUnit)
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;

		Lock();
		
		bool finished = false;
		flyIcons(() => finished = true);
		while (!finished) yield return null;
		
		yield return ShowDialogDown(IgLocTag.GUI_TIP_CAROUSEL_1, DialogDefaultTime);
		
		GameObject arrow = null;
		arrow = CreateFingerAnimated(null, "GuideFingerCarouselDrag");
		yield return ShowDialogDown(IgLocTag.GUI_TIP_CAROUSEL_2, DialogDefaultTime);
		IgUtils.SafeDestroy(ref arrow);
		
		//show arrow of unit
		arrow = CreateFingerAnimated(null, "GuideFingerCarouselRot");		
		yield return new WaitForSeconds(1);
		// rotateToUnit is called when this phrase is queued, and its return value plus 0.5 becomes
		// the phrase delay. For example, a returned 1.2 gives a delay of 1.7.
		yield return ShowDialogDown(IgLocTag.GUI_TIP_CAROUSEL_3, rotateToUnit("CHA_Assault_1") + 0.5f);
		IgUtils.SafeDestroy(ref arrow);
		
		if (indicators != null && indicators.Length > 0)
		{
			for (int i = 0; i < indicators.Length; i++)
				indicators[i] = CreateArrow(indicators[i], new Vector3(0, -70, 0), 20, true);

			yield return ShowDialogDown(IgLocTag.GUI_TIP_CAROUSEL_4, DialogDefaultTime);
			
			for (int i = 0; i < indicators.Length; i++)
				IgUtils.SafeDestroy(ref indicators[i]);
		}
		
		UnLock();
	}

	// --------------------------------------------------------------------------------
	// Team Info
	// --------------------------------------------------------------------------------

	public static void ShowCarouselFixedAbout(GameObject lockedPlace, List<GameObject> unitPlaces, GameObject secondaryIconsPanel, GameObject generalIconsPanel, IgInfoArc arc, GameObject blockedSign)
	{
		// Tactics only. The three branches are tried in order and at most one guide starts.
		if (IgGameMode.gameMode != IgGameMode.Mode.Tactics) return;
		
		if (CheckHint(IgPlayerProfile.TutorialHint.TEAM_CAROUSEL_FIXED))
			StartGuideCoroutine(ShowCarouselFixedAboutImpl(lockedPlace, secondaryIconsPanel, generalIconsPanel, blockedSign));
		else if (IgMissionLoader.ParametersExists && IgMissionLoader.Parameters.mission != null && IgMissionLoader.Parameters.mission.ident == "mini_tutor_2" && !IgGame.isInstantiated && CheckHint(IgPlayerProfile.TutorialHint.UNIT_INFO_UPGRADE_CHRACTERISTICS))
			StartGuideCoroutine(ShowUnitInfoUpgrade2Impl(unitPlaces, arc));
		else if (IgMissionLoader.ParametersExists && IgMissionLoader.Parameters.mission != null && IgMissionLoader.Parameters.mission.ident == "mini_tutor_3" && !IgGame.isInstantiated && CheckHint(IgPlayerProfile.TutorialHint.UNIT_INFO_UPGRADE_LEVEL))
			StartGuideCoroutine(ShowUnitInfoUpgradeLevelImpl(unitPlaces, arc));
	}

	/// <summary>
	/// A fixed sequence of team tips. Each later step is skipped when its anchor is null, and
	/// ShowAfterCrousel runs once the lock is released.
	/// </summary>
	static IEnumerator ShowCarouselFixedAboutImpl(GameObject lockedPlace, GameObject secondaryIconsPanel, GameObject generalIconsPanel, GameObject blockedSign)
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;

		Lock();

		GameObject arrow = null;

		yield return new WaitForSeconds(1);
		
		yield return ShowDialogDown(IgLocTag.GUI_TIP_TEAM_01, DialogDefaultTime);
		// -------------------------
		if (lockedPlace != null)
		{
			arrow = CreateArrow(lockedPlace, new Vector3(0, 0, 0), 200, false);

			yield return ShowDialogDown(IgLocTag.GUI_TIP_TEAM_02, DialogDefaultTime);

			IgUtils.SafeDestroy(ref arrow);
		}
		// -------------------------
		if (secondaryIconsPanel != null)
		{
			arrow = CreateArrowAnimated(secondaryIconsPanel, "GuideArrowInfoArcSecondary");

			yield return ShowDialogDown(IgLocTag.GUI_TIP_TEAM_5, DialogDefaultTime);

			IgUtils.SafeDestroy(ref arrow);
		}
		// -------------------------
		if (generalIconsPanel != null)
		{
			arrow = CreateArrowAnimated(generalIconsPanel, "GuideArrowInfoArcPrimary");

			yield return ShowDialogDown(IgLocTag.GUI_TIP_TEAM_6, DialogDefaultTime);

			IgUtils.SafeDestroy(ref arrow);
		}
		// -------------------------
		if (blockedSign != null)
		{
			arrow = CreateArrow(blockedSign, new Vector3(30, -5, 0), 40, false);

			yield return ShowDialogDown(IgLocTag.GUI_TIP_TEAM_7, DialogDefaultTime);

			IgUtils.SafeDestroy(ref arrow);
		}
		// -------------------------
		UnLock();

		ShowAfterCrousel();
	}

	// --------------------------------------------------------------------------------
	// Unit Info - Overview

	public static bool ShowSecondaryAbout(GameObject secondaryIconsPanel)
	{
		// Returns true only when the guide was actually started, so callers can tell whether a
		// hint is now running.
		if (IgGameMode.gameMode != IgGameMode.Mode.Steam) return false;
		if (IgGame.isInstantiated) return false;
		
		if (!CheckHint(IgPlayerProfile.TutorialHint.TEAM_ARC_SECONDARY)) return false;
		
		StartGuideCoroutine(ShowSecondaryAboutImpl(secondaryIconsPanel));
		
		return true;
	}
	
	/// <summary>
	/// If the panel is null, the lock is taken and released with nothing shown.
	/// </summary>
	static IEnumerator ShowSecondaryAboutImpl(GameObject secondaryIconsPanel)
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;
		
		Lock();
		
		if (secondaryIconsPanel != null)
		{
			GameObject arrow = CreateArrowAnimated(secondaryIconsPanel, "GuideArrowInfoArcSecondary");
			
			yield return ShowDialogDown(IgLocTag.GUI_TIP_TEAM_5, DialogDefaultTime);
			
			IgUtils.SafeDestroy(ref arrow);
		}
		
		UnLock();
	}

	public static bool ShowPrimaryAbout(GameObject generalIconsPanel)
	{
		// Same gating as ShowSecondaryAbout but for the primary icons hint.
		if (IgGameMode.gameMode != IgGameMode.Mode.Steam) return false;
		if (IgGame.isInstantiated) return false;
		
		if (!CheckHint(IgPlayerProfile.TutorialHint.TEAM_ARC_PRIMARY)) return false;
		
		StartGuideCoroutine(ShowPrimaryAboutImpl(generalIconsPanel));
		
		return true;
	}
	
	static IEnumerator ShowPrimaryAboutImpl(GameObject generalIconsPanel)
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;
		
		Lock();
		
		if (generalIconsPanel != null)
		{
			GameObject arrow = CreateArrowAnimated(generalIconsPanel, "GuideArrowInfoArcPrimary");
			
			yield return ShowDialogDown(IgLocTag.GUI_TIP_TEAM_6, DialogDefaultTime);
			
			IgUtils.SafeDestroy(ref arrow);
		}
		
		UnLock();
	}

	// --------------------------------------------------------------------------------
	// Unit Info - Chests Guide

	public static void ShowChestsInfo()
	{
		// Needs the chest storage button to exist and the profile to hold at least one loot item.
		if (!IgChestStorageButton.isInstantiated) return;
		if (IgPlayerProfile.i.GetLootCount() == 0) return;

		if (CheckHint(IgPlayerProfile.TutorialHint.UNIT_INFO_CHESTS))
			StartGuideCoroutine(ShowUnitInfoChestsImpl());
	}

	public static void ShowChallengesInfo(IgChallengeBarClass bar, Camera cam)
	{
		if (CheckHint(IgPlayerProfile.TutorialHint.CHALLENGE_PAUSEINFO))
			StartGuideCoroutine(ShowChallengesInfoImpl(bar, cam));
	}
	
	/// <summary>
	/// Returns the "c" variant; ShowChallengesInfoImpl reads this property rather than the field.
	/// </summary>
	public static IgLocalizationTag challTip1
	{
		get { return challTip1c; }
	}
	
	public static IgLocalizationTag challTip4
	{
		get { return challTip4c; }
	}

	/// <summary>
	/// Steps through four challenge tips. Between tips it points an arrow first at the challenge
	/// bar and then at the bar's child named fingerChallengeMarkPoint. If the camera is given, the
	/// dialog is moved onto it first.
	/// </summary>
	static IEnumerator ShowChallengesInfoImpl(IgChallengeBarClass bar, Camera cam)
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;
		
		Lock();
		
		yield return new WaitForSeconds( 0.6f );

		GameObject arrow = null;
		if (cam != null)
			IgGUIDialog.instance.ReplaceCamera(cam, 0.1f);							

		yield return ShowDialogDown( challTip1 , DialogDefaultTime );
		// Delay 0 queues this phrase right after the previous one ends.
		yield return ShowDialogDown( IgLocTag.GUI_TIP_CHALLENGES_2, 0 );
		
		if (bar != null)
			arrow = CreateArrowAnimated( bar.gameObject, "GuideArrowChallengeBarMove" );

		yield return ShowDialogDown( IgLocTag.GUI_TIP_CHALLENGES_3, 0.0f );

		IgUtils.SafeDestroy(ref arrow);

		if (bar != null)
		{
			Transform mp = IgUtils.FindTransform("fingerChallengeMarkPoint", bar.gameObject.transform);
			if (mp != null)
				arrow = CreateArrowAnimated( mp.gameObject, "GuideArrowChallengeMark" );
		}

		yield return ShowDialogDown( challTip4, DialogDefaultTime );
		
		IgUtils.SafeDestroy(ref arrow);
		
		UnLock();
	}
	
	// --------------------------------------------------------------------------------
	// Unit Info - Upgrade Guide

	public static void ShowUnitInfoUpgrade(IgUnitInfo info)
	{
		// info is dereferenced immediately, so it must not be null.
		if (IgGame.isInstantiated || !info.IsCurrentUnitUpgradable()) return;
		
		if (CheckHint(IgPlayerProfile.TutorialHint.UNIT_INFO_UPGRADE_CHRACTERISTICS))
			StartGuideCoroutine(ShowUnitInfoUpgradeImpl(info));
	}

	/// <summary>
	/// Unlike the other guides, this one does not wait for the lock. If a guide is running, it
	/// skips the arrows and the mode switch and goes straight to the upgrade guide, which does
	/// wait. unitPlaces and arc must be non-null.
	/// </summary>
	static IEnumerator ShowUnitInfoUpgrade2Impl(List<GameObject> unitPlaces, IgInfoArc arc)
	{
		if (!isDialogLocked)
		{
			Lock();
			
			List<GameObject> arrows = new List<GameObject>();
			foreach (GameObject unitPlace in unitPlaces)
				arrows.Add(CreateArrow(unitPlace, new Vector3(0, 0, 0), 200, false));
			yield return new WaitForSeconds(2f);
			// The arrows are removed with Object.Destroy here rather than SafeDestroy.
			foreach (GameObject arrow in arrows)
				UnityEngine.Object.Destroy(arrow);

			arc.SwitchUpgradeMode();
			yield return new WaitForSeconds(1);

			UnLock();
		}
		// Hands off to the main upgrade guide by yielding its iterator, which waits for the lock
		// and takes it again.
		yield return ShowUnitInfoUpgradeImpl(arc.unitInfo);
	}

	/// <summary>
	/// Opens with the health stat, then branches on IgUnitUpgradeHelper.levelsUpgradeMode. Without
	/// levels mode it shows the secondary stats, the upgrade button and action points. With levels
	/// mode it points at the upgrade button and at every stat that can currently be upgraded.
	/// </summary>
	static IEnumerator ShowUnitInfoUpgradeImpl(IgUnitInfo info)
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;

		Lock();
		
		yield return new WaitForSeconds(1);

		// Health
		{
			IgUnitInfo.InfoButton button = info.FindInfoButton(IgUnitInfo.InfoButtonType.HEALTH);
			
			if (button != null)
			{
				// ScrollToButton returns how long its scroll takes, and the guide waits that many
				// seconds before clicking.
				yield return new WaitForSeconds(info.ScrollToButton(button));
				
				// Clicks the button for the player and waits half a second before placing the
				// arrow.
				button.Button.Click();
				yield return new WaitForSeconds(0.5f);
				
				GameObject arrow = CreateArrow(button.Button.gameObject, new Vector3(-100, -15, 0), 200, false);
				
				yield return ShowDialogDown(IgLocTag.GUI_TIP_PERS_1, DialogDefaultTime);
				
				IgUtils.SafeDestroy(ref arrow);
			}
		}

		if (!IgUnitUpgradeHelper.levelsUpgradeMode)
		{
			{
				IgUnitInfo.InfoButton sa = info.FindInfoButton(IgUnitInfo.InfoButtonType.SA);
				IgUnitInfo.InfoButton sb = info.FindInfoButton(IgUnitInfo.InfoButtonType.SB);
				
				// Both SA and SB must exist, because the cycling arrow alternates between the two.
				if (sa != null && sb != null)
				{
					List<GameObject> buttonsObjects = new List<GameObject>();
					buttonsObjects.Add(sa.Button.gameObject);
					buttonsObjects.Add(sb.Button.gameObject);

					yield return new WaitForSeconds(info.ScrollToButton(sa));
					
					info.OnButtonClick(sa, false);
					yield return new WaitForSeconds(0.5f);
					
					Vector3 offset = new Vector3(-100, -15, 0);
					GameObject arrow = CreateArrow(sa.Button.gameObject, offset, 70, false);
					
					// Moves the same arrow between SA and SB once a second while the centre tip is
					// shown; it is cancelled right after the phrase ends.
					RadicalRoutine arrowRoutine = StartGuideCoroutine(ShowUpgradeArrowsImpl(buttonsObjects, offset, arrow));
					
					yield return ShowDialogCenter(IgLocTag.GUI_TIP_PERS_2, DialogDefaultTime);

					if (arrowRoutine != null)
						arrowRoutine.Cancel();
					
					IgUtils.SafeDestroy(ref arrow);
				}
			}
			
			// Upgrade button
			{
				// info.button_upgrade is used without a null check in this branch.
				GameObject arrow = CreateArrow(info.button_upgrade.gameObject, new Vector3(0, 15, 0), 230, false);
				
				yield return ShowDialogCenter(IgLocTag.GUI_TIP_PERS_4A, DialogDefaultTime);
				
				IgUtils.SafeDestroy(ref arrow);
			}
			
			// Action points
			{
				IgUnitInfo.InfoButton button = info.FindInfoButton(IgUnitInfo.InfoButtonType.AP);
				
				// The arrow is placed on the green bar, so the AP step needs both the button and
				// its Green sprite.
				if (button != null && button.Green != null)
				{
					yield return new WaitForSeconds(info.ScrollToButton(button));
					
					button.Button.Click();
					yield return new WaitForSeconds(0.5f);
					
					GameObject arrow = CreateArrow(button.Green.gameObject, Vector3.zero, 200, false);
					yield return ShowDialogDown(IgLocTag.GUI_TIP_PERS_5, DialogDefaultTime);
					IgUtils.SafeDestroy(ref arrow);
				}
			}
		}
		else
		{
			if (info.isUpgradeButtonVisible)
			{
				GameObject arrow = CreateArrow(info.button_upgrade.gameObject, new Vector3(0, 15, 0), 230, false);
				yield return ShowDialogCenter(IgLocTag.GUI_TIP_PERS_1A, DialogDefaultTime);
				IgUtils.SafeDestroy(ref arrow);
			}
			
			// Find all buttons which can be upgraded in current state
			List<GameObject> canUpgradeObjects = new List<GameObject>();
			// Casts every index below ibtMax to a button type. It keeps visible buttons whose
			// green clip rect is at least one unit high. For example, a bar clipped to height 0.4
			// is skipped.
			for (int i = 0; i < IgUnitInfo.ibtMax; ++i)
			{
				IgUnitInfo.InfoButton button = info.FindInfoButton((IgUnitInfo.InfoButtonType)i);
				if (button == null || !button.isVisible) continue;
				if (button.Green == null) continue;
				if (button.Green.ClipRect.height < 1.0f) continue;
				canUpgradeObjects.Add(button.Green.gameObject);
			}
			if (canUpgradeObjects.Count > 0)
			{
				Vector3 offset = Vector3.zero;
				
				// The arrow starts on the first upgradable stat, and the cycling routine then
				// visits the rest in list order.
				GameObject arrow = CreateArrow(canUpgradeObjects[0], offset, 70, false);
				RadicalRoutine arrowRoutine = StartGuideCoroutine(ShowUpgradeArrowsImpl(canUpgradeObjects, offset, arrow));
				
				yield return ShowDialogCenter( IgLocTag.GUI_TIP_PERS_5, DialogDefaultTime );

				if (arrowRoutine != null)
					arrowRoutine.Cancel();
				
				IgUtils.SafeDestroy(ref arrow);
			}
		}

		UnLock();
	}
	
	/// <summary>
	/// No text is shown here, only timed arrows. The arrow rests on the first unit for 2 seconds,
	/// then the arc switches to upgrade mode. After 1 more second, an arrow rests on the upgrade
	/// button for 3 seconds.
	/// </summary>
	static IEnumerator ShowUnitInfoUpgradeLevelImpl(List<GameObject> unitPlaces, IgInfoArc arc)
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;
		
		Lock();
		
		yield return new WaitForSeconds(1);

		GameObject arrow = null;
		if (unitPlaces.Count > 0)
		{
			arrow = CreateArrow(unitPlaces[0], new Vector3(0, 0, 0), 200, false);
			yield return new WaitForSeconds(2);
			IgUtils.SafeDestroy(ref arrow);
		}

		arc.SwitchUpgradeMode();
		yield return new WaitForSeconds(1);

		arrow = CreateArrow(arc.unitInfo.button_upgrade.gameObject, new Vector3(0, 15, 0), 230, false);
		yield return new WaitForSeconds(3);
		IgUtils.SafeDestroy(ref arrow);
		
		UnLock();
	}
	
	/// <summary>
	/// Runs until cancelled. Every second it sets the arrow's world x and y to the next target plus
	/// offset and keeps the arrow's z. The index wraps, so with two targets it visits 0, 1, 0, 1.
	/// Callers always pass at least one target.
	/// </summary>
	static IEnumerator ShowUpgradeArrowsImpl(List<GameObject> canUpgradeObjects, Vector3 offset, GameObject arrow)
	{
		int pos = 0;
		while (true)
		{
			Vector3 p = canUpgradeObjects[pos].transform.position;
			arrow.transform.position = new Vector3(p.x + offset.x, p.y + offset.y, arrow.transform.position.z);
			
			yield return new WaitForSeconds(1.0f);
			
			++pos;
			if (pos >= canUpgradeObjects.Count)
				pos = 0;
		}
	}
	
	/// <summary>
	/// Switches the chest button's state, points at the chest button, opens the storage, shows two
	/// tips, then points at the open-chest button.
	/// </summary>
	static IEnumerator ShowUnitInfoChestsImpl()
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;

		Lock();
		
		IgChestStorageButton.i.ChangeState();

		{
			GameObject arrow = CreateArrow(IgChestStorageButton.i.GetChestButton().gameObject, new Vector3(0, -30, 0), 20, true);
			yield return new WaitForSeconds( 2f );
			IgUtils.SafeDestroy( ref arrow );
		}
		
		// Opens the storage before the tips so the open-chest button referenced below exists on
		// screen.
		IgChestStorageButton.i.ShowChestStorage();

		yield return new WaitForSeconds( 0.5f );

		yield return ShowDialogCenter( IgLocTag.GUI_TIP_EQUIP_1, DialogDefaultTime );

		yield return ShowDialogCenter( IgLocTag.GUI_TIP_EQUIP_1A, DialogDefaultTime );

		{
			GameObject arrow = CreateArrow( IgChestStorageButton.i.storage.openChestButton.gameObject, new Vector3( 0, -30, 0 ), 20, true );
			yield return new WaitForSeconds( 2f );
			IgUtils.SafeDestroy( ref arrow );
		}

		UnLock();
	}

	public static void ShowRarItem()
	{
		if( CheckHint( IgPlayerProfile.TutorialHint.RAR_ITEM ) ) StartGuideCoroutine( ShowRarItemImpl() );
	}

	static IEnumerator ShowRarItemImpl()
	{
		// Waiting previous dialog
		while( isDialogLocked ) yield return null;

		Lock();

		// Waits two seconds after taking the lock before showing the rare-item tip.
		yield return new WaitForSeconds( 2.0f );

		yield return  ShowDialogCenter( IgLocTag.GUI_SHOP_RARITEM, DialogDefaultTime );
		
		UnLock();
	}

	public static void ShowAmmunitionInfo()
	{
		if( CheckHint( IgPlayerProfile.TutorialHint.UNIT_INFO_EQUIPMENT_INFO ) ) StartGuideCoroutine( ShowAmmunitionInfoImpl() );
	}

	/// <summary>
	/// A single centre tip with no pointer.
	/// </summary>
	static IEnumerator ShowAmmunitionInfoImpl()
	{
		// Waiting previous dialog
		while( isDialogLocked ) yield return null;

		Lock();

		
		yield return  ShowDialogCenter( IgLocTag.GUI_TIP_PERS_8, DialogDefaultTime );
		
		UnLock();
	}	

	// --------------------------------------------------------------------------------
	// Shop

	static void ShowAfterCrousel()
	{
		// Tactics only. It also needs the main menu and the shop item button to exist, with that
		// button shown. The shop guide then starts with needOpenShop so it opens the shop itself.
		if (IgGameMode.gameMode != IgGameMode.Mode.Tactics) return;
		
		if (IgMainMenu_Logic.isInstantiated && IgShopItemButton.isInstantiated && IgShopItemButton.i.IsShown() && CheckHint(IgPlayerProfile.TutorialHint.UNIT_INFO_SHOP))
			StartGuideCoroutine(ShowShopImpl(IgShopItemButton.i.shop, true));
	}

	public static void ShowShop()
	{
		if (IgGameMode.gameMode != IgGameMode.Mode.Tactics) return;
		
		// GetShow supplies the shop list; with none available there is nothing to point at.
		IgShopListItem shop = GetShow();
		if (shop == null) return;
		
		if (CheckHint(IgPlayerProfile.TutorialHint.UNIT_INFO_SHOP))
			StartGuideCoroutine(ShowShopImpl(shop, false));
	}

	/// <summary>
	/// Public and returns IEnumerator, so a caller can run it directly without the CheckHint gate.
	/// With needOpenShop it first points at the shop button for 2 seconds, opens the shop and waits
	/// 1.5 seconds. It then preselects the "i_medikit_1" item before the tips.
	/// </summary>
	public static IEnumerator ShowShopImpl(IgShopListItem shop, bool needOpenShop)
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;

		Lock();

		GameObject arrow = null;

		// -------------------------
		if (needOpenShop)
		{
			arrow = CreateArrow(IgShopItemButton.i.button.gameObject, new Vector3(0, -30, 0), 20, true);
			
			yield return new WaitForSeconds(2);
			
			IgUtils.SafeDestroy(ref arrow);

			IgShopItemButton.ToShop(null);
			yield return new WaitForSeconds(1.5f);
		}
		// -------------------------
		shop.SelectItem( "i_medikit_1" );

		// Levels mode adds two extra equipment tips before the item-list step.
		if (IgUnitUpgradeHelper.levelsUpgradeMode) {
			yield return ShowDialogCenter(IgLocTag.GUI_TIP_EQUIP_2A, DialogDefaultTime);
			yield return ShowDialogCenter(IgLocTag.GUI_TIP_EQUIP_2B, DialogDefaultTime);
		}

		// The list arrow is created only for a non-empty scroll list, and it anchors on the first
		// item.
		if (shop.scrollList != null && shop.scrollList.Count != 0)
			arrow = CreateArrowAnimated(shop.scrollList.GetItem(0).gameObject, "GuideArrowItemsMove");

		yield return ShowDialogCenter(IgLocTag.GUI_TIP_EQUIP_3, DialogDefaultTime);

		IgUtils.SafeDestroy(ref arrow);

		// -------------------------
		if (shop.panelBuy3Info != null)
			arrow = CreateArrowAnimated(shop.panelBuy3Info.gameObject, "GuideArrowDescMove");

		
		yield return ShowDialogCenter(IgLocTag.GUI_TIP_EQUIP_4, DialogDefaultTime);

		IgUtils.SafeDestroy(ref arrow);
		// -------------------------
		if (shop.panelBuy3Bg != null)
			arrow = CreateArrowAnimated(shop.panelBuy3Bg.gameObject, "GuideArrowPacksMove");

		// The last tip uses the narrow localPosition2 preset instead of a named position.
		yield return ShowDialogLocal2(IgLocTag.GUI_TIP_EQUIP_5, DialogDefaultTime);

		IgUtils.SafeDestroy(ref arrow);
		// -------------------------
		UnLock();
	}

	/// <summary>
	/// Prefers the shop behind the menu shop button, then the combat UI shop, and returns null when
	/// neither singleton exists.
	/// </summary>
	static IgShopListItem GetShow()
	{
		if (IgShopItemButton.isInstantiated)
			return IgShopItemButton.i.shop;
		if (IgCombatUI.isInstantiated)
			return IgCombatUI.i.Shop;
		return null;
	}

	// --------------------------------------------------------------------------------
	// Workshop

	public static void ShowWorkshop()
	{
		IgShopListItem shop = GetShow();
		if (shop == null) return;
		
		if (CheckHint(IgPlayerProfile.TutorialHint.UNIT_INFO_WORKSHOP))
			StartGuideCoroutine(ShowWorkshopImpl(shop, false));
	}

	/// <summary>
	/// Shows a single workshop tip; the shop and needOpenShop parameters are not read.
	/// </summary>
	public static IEnumerator ShowWorkshopImpl(IgShopListItem shop, bool needOpenShop)
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;

		Lock();

		// -------------------------
		
		yield return ShowDialogCenter(IgLocTag.GUI_TIP_EQUIP_5A, DialogDefaultTime);
		
		UnLock();
	}
	
	// --------------------------------------------------------------------------------
	// Inventory Screen

	public static void ShowUnitInfoInventory()
	{
		// Steam only and never while a game is running.
		if (IgGameMode.gameMode != IgGameMode.Mode.Steam) return;
		
		if (IgGame.isInstantiated) return;
		
		if (CheckHint(IgPlayerProfile.TutorialHint.UNIT_INFO_INVENTORY))
			StartGuideCoroutine(ShowUnitInfoInventoryImpl());
	}
	
	static IEnumerator ShowUnitInfoInventoryImpl()
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;
		
		Lock();
		
		yield return new WaitForSeconds(0.5f);
		yield return ShowDialogCenter(IgLocTag.GUI_TIP_EQUIP_2, DialogDefaultTime);
		
		UnLock();
	}
	
	// --------------------------------------------------------------------------------
	// Achievement Center Screen

	public static bool ShowAchievementsAbout(GameObject total_place, GameObject totalkill_place, GameObject scorePlace)
	{
		// Returns false without starting anything when the hint is not due, true once the guide is
		// started.
		if (!CheckHint(IgPlayerProfile.TutorialHint.ACHIEVEMENTCENTER_ABOUT)) return false;
		
		StartGuideCoroutine(ShowAchievementsAboutImpl(total_place, totalkill_place, scorePlace));
		return true;
	}
	
	/// <summary>
	/// The first step shows two arrows at once, on the total area and the score area; the second
	/// reuses arrow1 for the kill total.
	/// </summary>
	static IEnumerator ShowAchievementsAboutImpl(GameObject total_place, GameObject totalkill_place, GameObject scorePlace)
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;
		
		Lock();

		yield return new WaitForSeconds(0.5f);

		GameObject arrow1 = null;
		GameObject arrow2 = null;
		
		// -------------------------
		if (total_place != null)
			arrow1 = CreateArrowAnimated(total_place, "GuideArrowGameCenterTotal");
		if (scorePlace != null)
			arrow2 = CreateArrow(scorePlace, new Vector3(-30, 0, 0), 130, true);
		yield return ShowDialogDown(IgLocTag.GUI_TIP_ACHIEVEMENTS_2, DialogDefaultTime);
		IgUtils.SafeDestroy(ref arrow1);
		IgUtils.SafeDestroy(ref arrow2);

		// -------------------------
		if (totalkill_place != null)
			arrow1 = CreateArrowAnimated(totalkill_place, "GuideArrowGameCenterTotalKill");
		yield return ShowDialogDown(IgLocTag.GUI_TIP_ACHIEVEMENTS_3, DialogDefaultTime);
		IgUtils.SafeDestroy(ref arrow1);

		// -------------------------

		UnLock();
	}	
	
	// --------------------------------------------------------------------------------
	// Hint Screen

	public static IEnumerator ShowCounterPanel()
	{
		// Iterator for the caller to run. It ends at once when the hint is not due, and otherwise
		// runs the shared counter-panel hint.
		if (!CheckHint( IgPlayerProfile.TutorialHint.COUNTER_PANEL )) yield break;

		yield return ShowCounterPanelHint( IgLocTag.GUI_TIP_COUNTER_1 );
	}

	public static IEnumerator ShowSpawnCounterPanel()
	{
		if (!CheckHint(IgPlayerProfile.TutorialHint.SPAWN_COUNTER_PANEL)) yield break;

		yield return ShowCounterPanelHint( IgLocTag.GUI_TIP_SPAWN_COUNTER );
	}
	
	/// <summary>
	/// Holds the lock only while the counter panel slides out. Its auto pull-in is blocked with a
	/// string key that is removed with the same string after the portrait phrase.
	/// </summary>
	public static IEnumerator ShowCounterPanelHint( [LocalizationTag( "DialogPhrase" )] IgLocalizationTag hint )
	{
		// Waiting previous dialog
		while ( isDialogLocked ) yield return null;
		
		Lock();
		if (IgCombatUI.i.camera != null)
			IgGUIDialog.instance.ReplaceCamera(IgCombatUI.i.camera, 0.1f);

		IgCombatUI.i.CounterPanel.PullOut( false );
		string lockString = "LockGuideDialog";
		// The same string is subtracted at the end, so the panel can pull in again once the hint
		// is over.
		IgCombatUI.i.CounterPanel.autoPullInDisabled += lockString;

		while ( !IgCombatUI.i.CounterPanel.isPulledOut ) yield return null;

		// Released before the arrow and the portrait phrase, so the lock count does not cover the
		// dialog itself.
		UnLock();

		GameObject arrow = CreateArrow( IgCombatUI.i.CounterPanel.guideArrowLocator, new Vector3( 0, 0, 0 ), 120, false );
		
		yield return ShowPortraitDialog( hint, true );
		
		IgUtils.SafeDestroy( ref arrow );

		IgCombatUI.i.CounterPanel.autoPullInDisabled -= lockString;
	}
	
	// --------------------------------------------------------------------------------
	// Spawn Indicator

	public static void ShowSpawnIndications(IgAutoSpawn.PreparedSpawn[] ps)
	{
		// Returns early for a null array, disabled spawn indication, or an array with only nulls;
		// otherwise only the first non-null spawn's end point is shown.
		if (ps == null) return;
		if (!IgGame.i.EnableSpawnIndication) return;
		IgAutoSpawn.PreparedSpawn spawn = ps.FirstOrDefault(x => x != null);
		if (spawn == null) return;
		
		if (CheckHint(IgPlayerProfile.TutorialHint.SPAWN_INDICATOR))
			StartGuideCoroutine(ShowSpawnIndicationsImpl(spawn.endPoint));
	}
	
	/// <summary>
	/// Waits for the lock and for the game to be idle, then turns the camera to the spawn cell. It
	/// points at the cell with an arrow, shows the portrait tip, then returns the camera to the
	/// active ally at the earlier zoom.
	/// </summary>
	static IEnumerator ShowSpawnIndicationsImpl(IgCoord point)
	{
		while (isDialogLocked) yield return null;
		Lock();
		
		while (!IgGame.i.IsIdle(true, false)) yield return null;
		
		if (IgCombatUI.i.camera != null)
			IgGUIDialog.instance.ReplaceCamera(IgCombatUI.i.camera, 0.1f);

		// Aims 0.1 above the cell centre, including its height.
		Vector3 pos = IgGame.i.grid.CalcCellCenterWithHeight(point) + new Vector3(0, 0.1f, 0);
		// The camera state is saved before StopThreads so its zoom can be restored afterwards.
		IgCamera.State prevState = IgCamera.i.state;

		IgCamera.i.StopThreads();
		// Look-at and zoom threads are combined with & and yielded, so the guide continues only
		// after the camera move completes.
		yield return IgCamera.i.AddThread(new IgCameraLookAt(pos, 1f) & new IgCameraZoom(0.5f));
		// The world point is projected into combat UI space and nudged by (15, 25) so the arrow
		// sits beside the spot.
		GameObject arrow = CreateArrow(IgCombatUI.i.gameObject, IgCombatUI.i.WorldToUISpace(pos, 0) + new Vector3(15, 25, 0), 150);

		// The lock is dropped for the portrait phrase and taken again afterwards, so
		// isDialogLocked is false while the text is shown unless another guide holds it.
		UnLock();
		yield return ShowPortraitDialog( IgLocTag.GUI_TIP_SPAWN_INDICATOR, true );
		Lock();

		IgUtils.SafeDestroy( ref arrow );

		yield return IgCamera.i.AddThread(new IgCameraLookAt(IgCombat.instance.activeAlly) & new IgCameraZoom(prevState.zoom));
		// After the restore move, camera threads are cleared and player control is handed back.
		IgCamera.i.StopThreads().AddThread(new IgCameraUserControl());
		UnLock();
	}

	// --------------------------------------------------------------------------------
	// Unit Sign

	public static void ShowUnitSign(IgUnit unit)
	{
		// Only for a live unit during the combat state on the player team's turn.
		if (unit == null || !unit.alive) return;
		
		if (IgSingletonMonoBehaviour<IgGame>.i.gameState != IgGameState.COMBAT) return;
		if (!IgCombat.instance.turnTeam.isPlayerTeam) return;

		if (CheckHint(IgPlayerProfile.TutorialHint.UNIT_INFO_SIGN))
			StartGuideCoroutine(ShowUnitSignImpl(unit));
	}

	/// <summary>
	/// Same camera, arrow and lock pattern as the spawn hint, aimed at the unit offset by (-2, -2,
	/// 0) and pointing 2 units above it.
	/// </summary>
	static IEnumerator ShowUnitSignImpl(IgUnit unit)
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;

		Lock();

		if (IgCombatUI.i.camera != null)
			IgGUIDialog.instance.ReplaceCamera(IgCombatUI.i.camera, 0.1f);

		IgCamera.State prevState = IgCamera.i.state;

		IgCamera.i.StopThreads();
		yield return IgCamera.i.AddThread(new IgCameraLookAt(unit.position + new Vector3(-2, -2, 0), 1f) & new IgCameraZoom(0.5f));
		GameObject arrow = CreateArrow(IgCombatUI.i.gameObject, IgCombatUI.i.WorldToUISpace(unit.position + new Vector3(0, 2, 0), 0) + new Vector3(15, 25, 0), 120);

		UnLock();
		yield return ShowPortraitDialog( IgLocTag.GUI_TIP_DUDE_3, true );
		Lock();

		IgUtils.SafeDestroy(ref arrow);

		yield return IgCamera.i.AddThread(new IgCameraLookAt(IgCombat.instance.activeAlly) & new IgCameraZoom(prevState.zoom));
		IgCamera.i.StopThreads().AddThread(new IgCameraUserControl());
		UnLock();
	}

	// --------------------------------------------------------------------------------
	// Kamikadze

	public static void ShowKamikadze(IgUnit unit, IEnumerator _dialog)
	{
		// No hint check here; callers are expected to gate it with CheckKamikadze.
		StartGuideCoroutine(ShowKamikadzeImpl(unit, _dialog));
	}

	/// <summary>
	/// False on the player's turn, when hints are blocked, when the hint is already recorded, or
	/// when no suicide unit is alive. unit can be non-null even when the final CheckHint returns
	/// false.
	/// </summary>
	public static bool CheckKamikadze(out IgUnit unit)
	{
		unit = null;
		if (IgCombat.instance.turnTeam.isPlayerTeam) return false;
		if (IgTutorialHacks.blockHints) return false;
		if (IgPlayerProfile.instance.GetHint(IgPlayerProfile.TutorialHint.KAMIKADZE)) return false;
		unit = FindKamikadze();
		if (unit == null) return false;
		return CheckHint(IgPlayerProfile.TutorialHint.KAMIKADZE);
	}

	public static IgUnit FindKamikadze()
	{
		// Returns the first alive AI unit of class Suicide, or null.
		IgUnit[] enemies = IgUnit.FindAliveUnitsAITeam();
		foreach (IgUnit u in enemies)
			if (u.parms.clas == IgUnit.Class.Suicide)
				return u;
		return null;
	}
	
	/// <summary>
	/// Pauses the game with a string key and points the camera and an arrow at the unit. The
	/// caller's dialog iterator runs with the lock released. The camera then goes back to the saved
	/// target and zoom, rather than to the active ally.
	/// </summary>
	static IEnumerator ShowKamikadzeImpl(IgUnit unit, IEnumerator _dialog)
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;
		
		Lock();
		
		if (IgCombatUI.i.camera != null)
			IgGUIDialog.instance.ReplaceCamera(IgCombatUI.i.camera, 0.1f);

		string lockString = "LockGuideDialog";
		IgGame.i.pauseByMission += lockString;
		
		IgCamera.State prevState = IgCamera.i.state;
		
		IgCamera.i.StopThreads();
		yield return IgCamera.i.AddThread(new IgCameraLookAt(unit.position + new Vector3(-2, -2, 0), 1f) & new IgCameraZoom(0.5f));
		GameObject arrow = CreateArrow(IgCombatUI.i.gameObject, IgCombatUI.i.WorldToUISpace(
			unit.position + new Vector3(0, 1.5f, 0), 0) + new Vector3(35, 0, 0), 150);
		
		UnLock();
		// Yields the caller's iterator directly, so the guide resumes only when that dialog
		// iterator finishes.
		yield return _dialog;
		Lock();
		
		IgUtils.SafeDestroy(ref arrow);
		
		yield return IgCamera.i.AddThread(new IgCameraLookAt(prevState.target) & new IgCameraZoom(prevState.zoom));
		IgCamera.i.StopThreads().AddThread(new IgCameraUserControl());
		
		IgGame.i.pauseByMission -= lockString;
		UnLock();
	}

	// --------------------------------------------------------------------------------
	// Items Panel

	public static IEnumerator ShowItemsPanelImpl()
	{
		// These checks run only when the caller starts iterating, so they are not evaluated when
		// the iterator object is created.
		if (IgCombatUI.i.ItemsPanel == null) yield break;
		if (!CheckHint(IgPlayerProfile.TutorialHint.ITEMS_PANEL)) yield break;

		// Waiting previous dialog
		while (isDialogLocked) yield return null;
		
		Lock();
		if (IgCombatUI.i.camera != null)
			IgGUIDialog.instance.ReplaceCamera(IgCombatUI.i.camera, 0.1f);
		// Opens the items panel first and waits one second so the arrow anchor is in its open
		// place.
		IgCombatUI.i.ItemsPanel.StandartShowHide( IgItemGamePlay.PanelState.OPENED, false, true );
		yield return new WaitForSeconds( 1.0f );
		GameObject arrow = CreateArrowAnimated(IgCombatUI.i.ItemsPanel.panelElements.gameObject, "GuideArrowItemsPanelMove");

		// The returned object is the proxy, so the clip is looked up among its children. The guide
		// waits while it plays, and with no Animation found it does not wait.
		Animation anim = arrow.GetComponentInChildrenSafe<Animation>();
		while (anim != null && anim.isPlaying)
			yield return null;

		IgUtils.SafeDestroy(ref arrow);
		
		// The lock is released before the radio dialog, so the spoken help runs outside the guide
		// lock.
		UnLock();
		
		yield return ShowRadioDialog( IgLocTag.HELP_HUD_ITEMS_DESC, true );
	}

	// --------------------------------------------------------------------------------
	// Low coins and gems hints
	
	public static void ShowLowCoins(IgGUIInputHelper button, Collider[] cols)
	{
		if (CheckHint(IgPlayerProfile.TutorialHint.MONEY_LOWCOINS_SHOW))
			StartGuideCoroutine(ShowLowImpl(button, cols, IgLocTag.GUI_TIP_LOWCOINS));
	}

	public static void ShowLowGems(IgGUIInputHelper button, Collider[] cols)
	{
		if (CheckHint(IgPlayerProfile.TutorialHint.MONEY_LOWGEMS_SHOW))
			StartGuideCoroutine(ShowLowImpl(button, cols, IgLocTag.GUI_TIP_LOWGEMS));
	}

	/// <summary>
	/// Lets the player press the real button through the dialog. Pointer events whose ray hits cols
	/// are forwarded to the button. Clicking the button, or tapping outside cols, advances the
	/// dialog and removes all three handlers. autonext is turned off so the phrase does not advance
	/// by itself.
	/// </summary>
	static IEnumerator ShowLowImpl(IgGUIInputHelper button, Collider[] cols, [LocalizationTag( "GuideDialogOneDown" )] IgLocalizationTag tag)
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;
		
		Lock();

		yield return new WaitForSeconds( 0.5f );

		EZInputDelegate inputDelegate = (ref POINTER_INFO ptr) =>
		{
			if (TraceCol(cols, ptr.ray))
				button.EmulateInput(ref ptr);
		};
		IgGUIDialog.instance.input += inputDelegate;
		IgGUIDialog.instance.autonext = false;

		// al is declared null first so the lambda can unsubscribe itself by name, and
		// inputDelegate2 is declared early so al can remove it.
		System.Action al = null;
		EZInputDelegate inputDelegate2 = null;

		al = () => 
		{
			button.Clicked -= al;
			IgGUIDialog.instance.Next();
			IgGUIDialog.instance.input -= inputDelegate;
			IgGUIDialog.instance.tapInput -= inputDelegate2;
		};
		button.Clicked += al;

		// A tap whose ray misses every collider ends the hint the same way a button click does.
		inputDelegate2 = (ref POINTER_INFO ptr) =>
		{
			if (!TraceCol(cols, ptr.ray))
				al();
		};
		IgGUIDialog.instance.tapInput += inputDelegate2;

		Transform finger	= button.transform.FindChild("finger");
		// The button must have a child named "finger"; the tap finger animates from there.
		GameObject arrow = CreateFingerAnimated(finger.gameObject, "Tutorial_Finger_Tap_single_45ccw");

		yield return ShowOneDialogDown(tag, DialogDefaultTime);

		IgUtils.SafeDestroy(ref arrow);

		UnLock();
	}

	// scroll arrows

	public class ScrollArrows
	{
		public GameObject go;
		public UISlider scroll;
		public IgPlayerProfile.TutorialHint hint;
	}

	/// <summary>
	/// Creates scroll-hint arrows near the slider's right edge, hidden at first. The first change
	/// the user makes records the hint and hides the arrows for good. Returns null for a null
	/// slider.
	/// </summary>
	public static ScrollArrows CreateScrollArrows(UISlider scroll, GameObject scrollArrowsPrefab, IgPlayerProfile.TutorialHint hint)
	{
		if (scroll == null) return null;
		ScrollArrows arrows = new ScrollArrows();
		arrows.hint	  = hint;
		arrows.go	  = Util.InstantiateGameObject( scrollArrowsPrefab );
		arrows.go.name	  = "ScrollArrows";
		arrows.scroll = scroll;
		if (arrows.go == null) return null;

		Radical.SetParentRadical(arrows.go, scroll.gameObject);

		arrows.go.SetRenderableRecursively(false);
		// x is half the slider width minus 40; for a width of 300 that is 110. z follows the knob
		// start offset.
		arrows.go.transform.localPosition = new Vector3(scroll.width * 0.5f - 40, 0, scroll.knobStartPosDelta.z);

		EZValueChangedDelegate onScroll = null;
		// Removes itself from the slider after the first call, so the hint is set and the arrows
		// hidden only once.
		onScroll = (obj)=> {
			IgPlayerProfile.instance.SetHint(hint);
			if (obj is UISlider)
				((UISlider)obj).RemoveValueChangedByUserDelegate(onScroll);
			SetScrollArrows(arrows, false);
		};
		scroll.AddValueChangedByUserDelegate(onScroll);

		return arrows;
	}

	/// <summary>
	/// Shows the arrows only when asked to, when the hint is not yet recorded, and when the list
	/// exists without all items in view. In every other case they are hidden and their animation
	/// stopped.
	/// </summary>
	public static void SetScrollArrows(ScrollArrows arrows, bool show)
	{
		if (arrows == null) return;
		if (arrows.go == null) return;
		bool t = show && !IgPlayerProfile.instance.GetHint(arrows.hint) && arrows.scroll.scrolllist != null && !arrows.scroll.scrolllist.AllInView;
		arrows.go.SetRenderableRecursively(t);
		if (arrows.go.animation != null)
		{
			if (t)
			{
				// The object is activated before its animation plays.
				Util.SetActiveSafe( arrows.go, true );
				arrows.go.animation.Play();
			}
			else
				arrows.go.animation.Stop();
		}
	}

	public static void CheckScrollArrowsByUser(ScrollArrows arrows)
	{
		if (arrows == null) return;
		if (arrows.go == null) return;
		if (arrows.scroll == null) return;
		// Same visibility test as SetScrollArrows minus the show flag. When the arrows would still
		// be needed, the slider's OnChangeByUser is called.
		bool t = !IgPlayerProfile.instance.GetHint(arrows.hint) && arrows.scroll.scrolllist != null && !arrows.scroll.scrolllist.AllInView;
		if (t)
			arrows.scroll.OnChangeByUser();

	}

	// ---

	// --------------------------------------------------------------------------------
	// Bonus Dialog

	public static void ShowBonusDialog(object lookObj)
	{
		// A null look target is ignored.
		if (lookObj == null) return;
		if (CheckHint(IgPlayerProfile.TutorialHint.BONUS_LOOT))
			StartGuideCoroutine(ShowBonusDialogImpl(lookObj));
	}

	/// <summary>
	/// Pauses the game and hides the main panel, both keyed by lookObj. It then looks at lookObj,
	/// shows the portrait tip with the lock released and restores the camera state saved before the
	/// move. The panel and pause are released with the same key.
	/// </summary>
	static IEnumerator ShowBonusDialogImpl( object lookObj )
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;

		Lock();

		IgGame.instance.pause += lookObj;
		
		IgCombatUI.i.HideMainPanel( lookObj );

		IgCamera.State st = IgCamera.instance.state;
		// An exclusive camera thread is used here instead of the StopThreads pattern the other
		// combat hints use.
		IgCamera.instance.AddExclusiveThread(new IgCameraLookAt(lookObj, 1, true) & new IgCameraZoom(1, 1));
		yield return new WaitForSeconds(1);

		UnLock();
		yield return ShowPortraitDialog(IgLocTag.GUI_TIP_BONUS, true);
		Lock();

		yield return IgCamera.instance.AddExclusiveThread(new IgCameraChangeState(st));

		IgCombatUI.i.ShowMainPanel( lookObj );
		IgGame.instance.pause -= lookObj;
		UnLock();
	}
	
	/// <summary>
	/// Reads the recorded hint with GetHint instead of CheckHint, and also returns false in
	/// tutorial mode or when hints are blocked.
	/// </summary>
	public static bool NeedShowBonusDialog()
	{
		return !IgTutorialHacks.blockHints && !IgGame.isTutorialMode && !IgPlayerProfile.instance.GetHint(IgPlayerProfile.TutorialHint.BONUS_LOOT);
	}

	public static void ShowPickupBonusDialog(IgSkill bonus)
	{
		IgPlayerProfile.TutorialHint hintId;
		// Only bonus types with their own hint id show a pickup tip.
		if (!GetBonusHitId(bonus, out hintId)) return;
		if (CheckHint(hintId))
			StartGuideCoroutine(ShowPickupBonusDialogImpl(bonus));
	}
	
	static IEnumerator ShowPickupBonusDialogImpl(IgSkill bonus)
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;
		
		Lock();
		
		IgGame.instance.pause += bonus;
		
		IgCombatUI.i.HideMainPanel(bonus);

		// The tip tag is built from the bonus type name; see GetBonusTipTag.
		IgLocalizationTag strid = GetBonusTipTag(bonus.raw.bonus);
		UnLock();
		yield return ShowPortraitDialog(strid, true);
		Lock();

		IgCombatUI.i.ShowMainPanel(bonus);
		IgGame.instance.pause -= bonus;
		UnLock();
	}
	
	public static bool NeedShowPickupBonusDialog(IgSkill bonus)
	{
		if (IgGame.isTutorialMode) return false;
		IgPlayerProfile.TutorialHint hintId;
		if (!GetBonusHitId(bonus, out hintId)) return false;
		return !IgTutorialHacks.blockHints && !IgPlayerProfile.instance.GetHint(hintId);
	}

	/// <summary>
	/// Maps the five known bonus types to their hint ids. Any other type returns false and leaves
	/// hintId at BONUS_LOOT.
	/// </summary>
	public static bool GetBonusHitId(IgSkill bonus, out IgPlayerProfile.TutorialHint hintId)
	{
		hintId = IgPlayerProfile.TutorialHint.BONUS_LOOT;
		switch (bonus.raw.bonus)
		{
		case IgDatabase.Skill.BonusType.HP:
			hintId = IgPlayerProfile.TutorialHint.BONUS_LOOT_HP; break;
		case IgDatabase.Skill.BonusType.AP:
			hintId = IgPlayerProfile.TutorialHint.BONUS_LOOT_AP; break;
		case IgDatabase.Skill.BonusType.CD:
			hintId = IgPlayerProfile.TutorialHint.BONUS_LOOT_CD; break;
		case IgDatabase.Skill.BonusType.DMG:
			hintId = IgPlayerProfile.TutorialHint.BONUS_LOOT_DMG; break;
		case IgDatabase.Skill.BonusType.RF:
			hintId = IgPlayerProfile.TutorialHint.BONUS_LOOT_RF; break;
		default:
			return false;
		}
		return true;
	}

	public static void ShowDestroyBonusDialog(IgSkill bonus)
	{
		if (CheckHint(IgPlayerProfile.TutorialHint.BONUS_DESTROY))
			StartGuideCoroutine( ShowDestroyBonusDialogImpl( bonus ) );
	}
	
	/// <summary>
	/// Same pause, panel and lock pattern as the pickup tip, with a fixed destroy text.
	/// </summary>
	static IEnumerator ShowDestroyBonusDialogImpl(IgSkill bonus)
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;
		
		Lock();
		
		IgGame.instance.pause += bonus;

		IgCombatUI.i.HideMainPanel( bonus );

		UnLock();
		yield return ShowPortraitDialog(IgLocTag.GUI_TIP_BONUS_DESTROY, true);
		Lock();

		IgCombatUI.i.ShowMainPanel( bonus );
		IgGame.instance.pause -= bonus;
		UnLock();
	}
	
	/// <summary>
	/// Mirrors NeedShowBonusDialog for the destroy hint.
	/// </summary>
	public static bool NeedShowDestroyBonusDialog()
	{
		return !IgTutorialHacks.blockHints && !IgGame.isTutorialMode && !IgPlayerProfile.instance.GetHint(IgPlayerProfile.TutorialHint.BONUS_DESTROY);
	}
	
	// --------------------------------------------------------------------------------
	// Low FPS hint
	
	public static IEnumerator ShowLowFPSHint()
	{
		// Waiting previous dialog
		while (isDialogLocked || IgGameOptions.i.blockControlFPSHint || (!IgGame.isInstantiated && !IgDialogUI.isInstantiated)) yield return null;
		
		// Waits until no guide is locked, the options do not block this hint, and a game or dialog
		// UI exists. It then raises the counter directly rather than calling Lock. BlockLock and
		// the shared notification token are left alone; the menu branch uses its own token.
		lockedDialog++;
		if (IgGame.isInstantiated)
		{
			// The cutscene scope wraps only the radio phrase and ends when it finishes.
			using (new IgMissionScript.Cutscene(false))
			{
				yield return ShowRadioDialog( IgLocTag.GUI_HIRES, true );
			}
		}
		else
		{
			// A local string token separate from the shared disabler, so this path enables only
			// what it disabled.
			string disabler = "LowFPSHint";
			if (IgNotificationUI.isInstantiated)
				IgNotificationUI.i.Disable( disabler );
			yield return IgDialogUI.i.AddPhrase("Radiocharacter", new IgLocString(IgLocTag.GUI_HIRES).text, true);
			if (IgNotificationUI.isInstantiated)
				IgNotificationUI.i.Enable( disabler );
		}
		lockedDialog--;
	}

	// --------------------------------------------------------------------------------

	// --------------------------------------------------------------------------------
	// New Character Info Highlight
	
	public static void ShowNewCharacterDialog(UIScrollList list, IgTeamIconList.TeamIconButton[] tbuttons, int[] indexes)
	{
		// No hint check; it runs whenever called.
		StartGuideCoroutine(ShowNewCharacterDialogImpl(list, tbuttons, indexes));
	}
	
	/// <summary>
	/// Scrolls the list over one second to the last index given, then pulses each button whose
	/// index appears in indexes. For example, indexes {2, 5} scrolls to item 5 and pulses buttons 2
	/// and 5.
	/// </summary>
	static IEnumerator ShowNewCharacterDialogImpl(UIScrollList list, IgTeamIconList.TeamIconButton[] tbuttons, int[] indexes)
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;
		
		Lock();
		
		yield return new WaitForSeconds( 0.1f );
		
		if (list != null && indexes != null && indexes.Length > 0 && tbuttons != null && tbuttons.Length > 0)
		{
			list.ScrollToItem(indexes[indexes.Length - 1], 1.0f);
			
			for (int i = 0; i < tbuttons.Length; ++i)
			{
				// The predicate runs at once inside the loop, so it compares against the current
				// value of i.
				if (Array.FindIndex(indexes, (obj) => obj == i) != -1)
					AddPulseAnimation(tbuttons[i].border_white);
			}
			
			yield return new WaitForSeconds(2);
		}
		
		UnLock();
	}
	
	/// <summary>
	/// Scales the object to 1.1 over one second with a spring, then back to 1. At the same time it
	/// tints the sprite red and then back to white, each leg taking half of the two seconds.
	/// </summary>
	static void AddPulseAnimation(SpriteRoot obj)
	{
		float delta = 1.1f;
		float seconds = 2f;

		AnimateScale.Do(obj.gameObject, EZAnimation.ANIM_MODE.OnceReverse, new Vector3(delta, delta, 1), EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.SpringOut), seconds * 0.5f, 0,	null, delegate (EZAnimation a)
		{
			AnimateScale.Do( obj.gameObject, EZAnimation.ANIM_MODE.OnceReverse, Vector3.one, EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.SpringOut), seconds * 0.5f, 0, null, null );
		});
		FadeSprite.Do(obj, EZAnimation.ANIM_MODE.OnceReverse, Color.red, EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.BounceIn), seconds * 0.5f, 0, null, delegate (EZAnimation a)
		{
			FadeSprite.Do(obj, EZAnimation.ANIM_MODE.OnceReverse, Color.white, EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.BounceIn),  seconds * 0.5f, 0, null, null);
		});
	}

	/// <summary>
	/// Yields the tip tag for every skill whose bonus is not NONE, the same tags GetBonusTipTag
	/// builds for pickups at runtime.
	/// </summary>
	[LocalizationTag]
	static IEnumerator LocalizationTags()
	{
		foreach (IgDatabase.Skill skill in IgDatabase.i.Skills())
			if (skill.bonus != IgDatabase.Skill.BonusType.NONE)
				yield return GetBonusTipTag(skill.bonus);
	}
	
	static IgLocalizationTag GetBonusTipTag(IgDatabase.Skill.BonusType bonus)
	{
		// The upper-cased enum name is appended to the prefix, for example HP gives
		// GUI_TIP_BONUS_HP.
		return new IgLocalizationTag("GUI_TIP_BONUS_" + bonus.ToString().ToUpper());
	}

	// --------------------------------------------------------------------------------
	// Fail Captions
	
	public static void ShowTeamFail(GameObject[] icons, string[] names)
	{
		// Null or empty icons or names start nothing.
		if (icons == null || icons.Length == 0 || names == null || names.Length == 0) return;
		StartGuideCoroutine(ShowTeamFailImpl(icons, names));
	}
	
	/// <summary>
	/// Points animated arrows at each non-null icon, replacing the caller's array entries. It shows
	/// one text line listing the localized names, then destroys the arrows.
	/// </summary>
	static IEnumerator ShowTeamFailImpl(GameObject[] icons, string[] names)
	{
		// Waiting previous dialog
		while (isDialogLocked) yield return null;
		
		Lock();
		
		IgGUIDialog.i.balloon.parameters = IgGUIDialog.i.downPosition;
		
		for (int i = 0; i < icons.Length; ++i)
			if (icons[i] != null)
				icons[i] = CreateArrowAnimated(icons[i], "GuideArrowTeamIcon");
		
		string s = IgLocalization.instance.GetString(IgLocTag.GUI_TIP_TEAM_COMPL);
		// Names are joined after the prefix with a space before each and a comma after all but the
		// last. For names A and B the result is the prefix followed by " A, B".
		for (int i = 0; i < names.Length; ++i)
		{
			s += " " + IgLocalization.instance.GetString(IgUnit.GetNameTag(names[i]));
			if (i != names.Length - 1)
				s += ",";
		}
		
		yield return ShowTextDialog(s, DialogDefaultTime);
		
		for (int i = 0; i < icons.Length; ++i)
			IgUtils.SafeDestroy(ref icons[i]);
		
		UnLock();
	}
}

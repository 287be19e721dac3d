/*
 * Drives a HUD task panel that slides between an In rest position at local zero and an Out
 * position computed from the width of its visible text rows, either by timed easing or by
 * following a finger drag. Callers queue a task name or a set of challenge rows and mark tasks
 * complete. Update then sequences the work frame by frame: it holds back text changes and
 * dismissal while any strike-through animation runs, pulls the panel in before swapping text, and
 * pulls it out again afterwards. The easing, drag and input handlers all share the state and pos
 * fields, and finishing an easing is what returns state to Idle.
 */
using System;
using System.Collections;
using UnityEngine;

public class IgTaskPanelUI : MonoBehaviour, IgLocalize
{
	public GameObject panel;

	/// <summary>
	/// Invisible drag handle. While dragging, LateUpdate moves the panel to follow it; at other
	/// times it snaps the handle back onto the panel.
	/// </summary>
	public IgInvisibleControl control;

	/// <summary>How many pixels of Task Panel should stay out while pulled out</summary>
	public float tailSpace = 15.0f;

	/// <summary>Duration of pull out in/out in seconds</summary>
	public float pullDuration = 1.0f;
	public EZAnimation.EASING_TYPE pullOutEasing;
	public EZAnimation.EASING_TYPE pullInEasing;

	/// <summary>Limit of pulling out distance</summary>
	public float panelPullOutLimit = -830.0f;

	/// <summary>Duration after drag stopped and automatically brought in or out</summary>
	public float dragDuration = 0.5f;
	public EZAnimation.EASING_TYPE dragEasing;

	/// <summary>How much the finger has to shift during the drag for the panel to decide whether it'll be pulled out or in</summary>
	public float dragToggleThreshold = 30.0f;

	[Serializable]
	public class LineParameters {

		[LocalizationField("TaskName")]
		public SpriteText text;
		public IgLocalized textLoc;

		public Sprite strike;
		public GameObject back;

		[HideInInspector]
		public IgCoroutine performStrike;

		/// <summary>
		/// Set once a strike starts, so StrikeTask acts only once per row. HideStrike resets it.
		/// </summary>
		[HideInInspector]
		public bool striked = false;
		[HideInInspector]
		public bool hiddenText = false;
		[HideInInspector]
		public bool hiddenBack = false;
	}

	public LineParameters[] lines = new LineParameters[0];

	public GameObject guideArrowLocator;
	public IgAutoSetupIcon icons;
	public bool HideAtStart = true;

	/// <summary>Delay from being in panel out state until it is automatically brought in</summary>
	public float autoPullInDelay = 1;

	/// <summary>While there are any lockers here, auto pulling in will be disabled</summary>
	public IgLocker autoPullInDisabled = new IgLocker();

	public float strikeDuration = 1f;
	public float strikeDelay = 0.5f;
	public float strikeAscend = 10;

	public enum ViewType {
		LEFT,
		RIGHT,
		TOP,
		BOTTOM,
	}
	public ViewType viewType;

	//
	private enum State {
		Idle,
		Pull,
		Drag,
		FinishDrag
	}
	/// <summary>
	/// Idle after an easing completes, Pull during a programmatic slide, Drag while the finger
	/// holds the panel, FinishDrag during the settle easing after release.
	/// </summary>
	private State state = State.Idle;

	private enum Pos {
		In,
		Out
	}
	/// <summary>
	/// Holds the target side, not the current location: it changes when an easing starts, so pos
	/// Out with state Pull means the panel is still sliding out.
	/// </summary>
	private Pos pos = Pos.In;

	/// <summary>
	/// Out position on the panel's slide axis, recomputed by UpdatePullOutCoord whenever the
	/// visible text changes.
	/// </summary>
	private float panelPullOutCoord;
	private float panelDragLimit;
	/// <summary>
	/// Drag bias clamped to plus or minus dragToggleThreshold. A negative value at release selects
	/// Out.
	/// </summary>
	private float dragShiftAcc;
	private AnimatePosition easing;
	private Vector3 dragStartPos;

	/// <summary>How long the panel has been staying out</summary>
	private float autoPullInTimer = 0.0f;

	private bool isAutoPullInEnabled {
		get {
			return false; // Never ever pull task panel in or out automatically !
		}
	}

	private void Awake() {
		control.AddInputDelegate(OnInput);
		control.AddDragDropDelegate(OnDrag);
	}

	//
	private void Start() {
		foreach (var x in lines) {
			x.text.Start();
		}

		// The placement is started before UpdatePullOutCoord so that the text positions read there
		// already reflect it.
		var screenPlacement = gameObject.GetComponent<EZScreenPlacement>();
		if (screenPlacement != null) {
			// ギミック下派生したので、ここで初期化しておく。
			screenPlacement.Start();
		}

		UpdatePullOutCoord();

		isVisible = true;

		// Only the first row is shown at start. The others are flagged hidden, so Show leaves them
		// off.
		for (int i = 0; i < lines.Length; ++i) {
			lines[i].hiddenText = (i != 0);
			lines[i].hiddenBack = (i != 0);
			ShowText(i, (i == 0));
			ShowBack(i, (i == 0));
			HideStrike(i);
		}

		if( HideAtStart ) {
			this.SetActiveRecursivelySafe( false );
		}
	}

	//
	bool dismiss = false;
	bool isVisible = false;

	/// <summary>
	/// Pending task name consumed by Update. After applying it, Update sets it to the empty tag
	/// rather than null, so Localize still re-localizes the rows while later frames skip it.
	/// </summary>
	System.Nullable<IgLocalizationTag> taskText = null;

	/// <summary>
	/// Bring task panel into visible state with a specified task name
	/// </summary>
	public void BringIn(IgLocalizationTag strId, Action _onTap) {
		this.SetActiveRecursivelySafe(true);
		taskText = strId;
		onTap = _onTap;
		dismiss = false;
	}

	/// <summary>
	/// Writes the first row directly. Clearing taskText means Update does not run its pull-in and
	/// text swap for this text.
	/// </summary>
	public void BringInText(string txt, Action _onTap) {
		this.SetActiveRecursivelySafe(true);
		taskText = null;
		lines[0].text.Text = txt;
		onTap = _onTap;
		dismiss = false;
	}

	/// <summary>
	/// Non-null once challenges have been shown, which makes Localize re-localize every row.
	/// </summary>
	IgLocalizationTag[] challengesText = null;

	/// <summary>
	/// Bring task panel into visible state with a specified set of tasks
	/// </summary>
	public void BringInChallenges(IgLocalizationTag[] strIds, Action _onTap) {
		// With challenges mode off, only the first tag is used, or the empty tag if the array is
		// empty.
		if( !IgGameMode.isChallengesEnabled ) {
			// 千日手ではないときは一行だけ
			BringIn(strIds.Length > 0 ? strIds[0] : IgLocalizationTag.empty, _onTap);
			return;
		}

		this.SetActiveRecursivelySafe(true);

		challengesText = strIds;
		
		UpdateChallenges();

		// Emptied after use but kept non-null, so Localize still treats the challenge rows as set.
		challengesText = new IgLocalizationTag[0];

		// Passing true re-eases even when the panel is already out, because UpdateChallenges may
		// have moved the Out coordinate.
		PullOut(true);
		onTap = _onTap;
		dismiss = false;
	}

	/// <summary>
	/// Ids past the last row are ignored. The row stays hidden through later Show calls until
	/// UpdateText or UpdateChallenges resets its flag.
	/// </summary>
	public void HideTextLine(int id) {
		if( id >= lines.Length ) {
			return ;
		}

		lines[id].hiddenText = true;
		ShowText(id, false);
		HideStrike(id);
	}

	/// <summary>
	/// Mark a task with id as Completed and start Dismissal process.
	/// 
	/// Strike mark animation will be executed if <c>immediately == false</c>
	/// </summary>
	public void TaskComplete(int id, bool immediately) {
		// Pulling out first makes the strike visible. Setting dismiss makes Update pull the panel
		// in and deactivate it once every strike has finished, and clearing onTap ignores taps in
		// the meantime.
		PullOut(false);
		dismiss = true;
		onTap = null;

		StrikeTask(id, immediately);
	}

	public void StrikeTask(int id, bool immediately) {
		var line = lines[id];

		if (!line.striked) {
			line.striked = true;
			// The strike is animated only while the object is active and not forced immediate.
			// Otherwise it appears at full length at once.
			if (Util.IsActiveSafe(gameObject) && !immediately) {
				lines[id].performStrike = new IgCoroutine(PerformStrike(id));
			} else {
				PerformStrikeImmediate(line);
			}
		}
	}

	/// <summary>
	/// True while the first row's strike animation is still running.
	/// </summary>
	public bool ProcessPerformStrikeTask() {
		return (lines != null && lines.Length != 0 &&  lines[0].performStrike != null) ;
	}

	public void Dismiss() {
		dismiss = true;
	}

	public void Show(bool show) {
		// Hiding finishes any running strike at full length so it is not left half drawn.
		if (!show) {
			foreach (var _line in lines) {
				if (_line.performStrike != null) {
					_line.performStrike = null;
					PerformStrikeImmediate(_line);
				}
			}
		}

		isVisible = show;

		Util.SetActiveRecursivelySafe( gameObject, show );
		// Rows flagged hidden keep their text and background off even when the panel is shown.
		for (int i = 0; i < lines.Length; ++i) {
			if (!lines[i].hiddenBack)
				ShowBack(i, show);
			if (!lines[i].hiddenText) {
				ShowText(i, show);
				ShowStrike(i, lines[i].striked);
			}
		}

		if( icons != null ) {
			icons.SetRenderableRecursively(show);
		}

		// A drag in progress is settled so that state does not remain Drag while the panel is
		// hidden.
		if( !show ) {
			FinishDrag();
		}
	}

	public void PullOut(bool updateText = false)
	{
		// If the panel is already out or sliding out there is nothing to do, unless updateText
		// asks for a fresh easing to a recomputed coordinate. A drag or settle in progress is
		// always overridden.
		if( pos == Pos.Out && (state == State.Idle || state == State.Pull) ) {
			if( !updateText ) {
				return ;
			}
		}

		control.CancelDrag();

		pos = Pos.Out;
		StartEasing(pos, pullOutEasing, pullDuration, EasingComplete);
		state = State.Pull;
	}

	private void PlaySound()
	{
		if( IgGUIManager.isInstantiated ) {
			IgGUIManager.instance.PlaySoundClick( IgGUIManager.CLICKS.PANEL );
		}
	}

	/// <summary>
	/// True only after the slide out has finished, not while it is still easing.
	/// </summary>
	public bool isPulledOut {
		get {
			return pos == Pos.Out && state == State.Idle;
		}
	}

	private void PullIn()
	{
		if( IgTutorialHacks.blockHideTaskPanel ) {
			// タスク消して欲しくないときは消さない。
			// 要するに初めてゲームを起動した時とか。
			return ;
		}

		// Already in or sliding in is a no-op. Unlike PullOut, there is no option to restart the
		// easing.
		if( pos == Pos.In && (state == State.Idle || state == State.Pull) ) {
			return ;
		}

		control.CancelDrag();

		pos = Pos.In;
		StartEasing(pos, pullInEasing, pullDuration, EasingComplete);
		state = State.Pull;
	}

	/// <summary>Last input action to execute after it is completely processed</summary>
	private Action onTap;
	/// <summary>
	/// Only taps count, and only when the panel rests fully out. Taps during a slide or drag are
	/// ignored.
	/// </summary>
	private void OnInput(ref POINTER_INFO _ptr) {
		if (_ptr.evt != POINTER_INFO.INPUT_EVENT.TAP) {
			return;
		}

		if( pos == Pos.Out ) {
			if (state == State.Idle && onTap != null) {
				onTap();
			}
		}
	}

	private void OnDrag(EZDragDropParams p) {
		if( IgTutorialHacks.blockHideTaskPanel ) {
			// タスク消して欲しくないときは消さない。
			// 要するに初めてゲームを起動した時とか。
			return ;
		}

		switch (p.evt) {
		case EZDragDropEvent.START:
			if (easing != null)
				easing.Stop();
			easing = null;

			// Seeding the accumulator at the threshold toward the current side means the finger
			// must travel more than dragToggleThreshold toward the other side to flip it. For
			// example, with a threshold of 30 and the panel In, acc starts at 30; a 40-unit
			// outward move in LateUpdate brings it to -10, so FinishDrag picks Out.
			dragShiftAcc = (pos != Pos.Out) ? dragToggleThreshold : -dragToggleThreshold;

			state = State.Drag;
			break;
		case EZDragDropEvent.END_DRAG:
			p.dragObj.DropHandled = true; // we cannot leave it to be returned to original position.

			FinishDrag();
			break;
		}
	}

	/// <summary>
	/// Chooses the resting side from the drag and eases there with the drag settings. It does
	/// nothing unless a drag is in progress, so Show(false) can call it at any time.
	/// </summary>
	private void FinishDrag() {
		if (state != State.Drag) {
			return;
		}

		Pos origPos = pos;

		switch (viewType) {
		case ViewType.RIGHT:
			// For horizontal views, the panel also goes Out if it was dragged beyond the Out
			// coordinate, whatever the last movement direction.
			pos = (dragShiftAcc < 0 || control.transform.localPosition.x < panelPullOutCoord) ? Pos.Out : Pos.In;
			break;
		case ViewType.LEFT:
			pos = (dragShiftAcc < 0 || control.transform.localPosition.x > panelPullOutCoord) ? Pos.Out : Pos.In;
			break;
		case ViewType.TOP:
			pos = ((dragShiftAcc < 0.0f) ? Pos.Out : Pos.In);
			break;
		case ViewType.BOTTOM:
			pos = ((dragShiftAcc < 0.0f) ? Pos.Out : Pos.In);
			break;
		}

		if (pos != origPos) {
			// if state changes, play sound
			PlaySound();
		}
		StartEasing(pos, dragEasing, dragDuration, EasingComplete);
		state = State.FinishDrag;
	}

	private bool startedAnimation = false;

	void Update() {
		// If the running easing no longer holds its completion delegate, completion is applied
		// here so that state still returns to Idle.
		if (startedAnimation && easing.CompletedDelegate == null) {
			EasingComplete(easing);
		}

		// Any running strike holds back both text changes and dismissal for this frame.
		bool someoneIsStriking = false;
		foreach (var _line in lines) {
			if (_line.performStrike != null) {
				if (_line.performStrike.Process())
					someoneIsStriking = true;
				else
					_line.performStrike = null;
			}
		}

		if (!someoneIsStriking && taskText.HasValue) {
			if (!taskText.Value.IsEmpty()) {
				// Text is swapped only while the panel rests In, so a new task first pulls the
				// panel in over earlier frames. Under the tutorial block, the text is swapped in
				// place and a fresh pull out is forced.
				if ((pos == Pos.In && state == State.Idle) || IgTutorialHacks.blockHideTaskPanel) {
					UpdateText();
					taskText = IgLocalizationTag.empty;
					PullOut(IgTutorialHacks.blockHideTaskPanel);
				} else {
					PullIn();
				}
			}
		}

		if (dismiss && !someoneIsStriking) {
			// Dismissal completes only once the panel rests In. Until then each frame calls
			// PullIn, which is a no-op while the panel is already sliding in.
			if (pos == Pos.In && state == State.Idle) {
				this.SetActiveRecursivelySafe(false);
				
				dismiss = false;
			} else if ( !IgTutorialHacks.blockHideTaskPanel ) {
				// タスク消して欲しくないときは消さない。
				// 要するに初めてゲームを起動した時とか。
				PullIn();
			} else {
				// When pulling in is blocked, the first row is blanked in place instead.
				HideStrike(0);
				ShowText(0, false);
			}
		}

		// Automatically pull in after few seconds of pulled out state :
		if(isAutoPullInEnabled && state == State.Idle && pos == Pos.Out ) {
			autoPullInTimer += Time.deltaTime;
			if(autoPullInTimer > autoPullInDelay) {
				PullIn();
			}
		} else {
			autoPullInTimer = 0;
		}
	}

	private void LateUpdate() {
		// While dragging, the panel follows the control along the slide axis, clamped between zero
		// and panelDragLimit. Each frame's change in panel position feeds dragShiftAcc, signed so
		// that movement toward Out is negative for every view.
		if (state == State.Drag) {
			float horShift = 0.0f;
			switch (viewType) {
			case ViewType.RIGHT:
				horShift = Mathf.Clamp(control.transform.localPosition.x, panelDragLimit, 0.0f);

				dragShiftAcc += horShift - panel.transform.localPosition.x;
				dragShiftAcc = Mathf.Clamp(dragShiftAcc, -dragToggleThreshold, dragToggleThreshold);

				panel.transform.localPosition = new Vector3(horShift, 0, 0);
				break;
			case ViewType.LEFT:
				horShift = Mathf.Clamp(control.transform.localPosition.x, 0.0f, panelDragLimit);

				dragShiftAcc -= horShift - panel.transform.localPosition.x;
				dragShiftAcc = Mathf.Clamp(dragShiftAcc, -dragToggleThreshold, dragToggleThreshold);

				panel.transform.localPosition = new Vector3(horShift, 0, 0);
				break;
			case ViewType.TOP:
				horShift = Mathf.Clamp(control.transform.localPosition.y, panelDragLimit, 0.0f);

				dragShiftAcc += horShift - panel.transform.localPosition.y;
				dragShiftAcc = Mathf.Clamp(dragShiftAcc, -dragToggleThreshold, dragToggleThreshold);

				panel.transform.localPosition = new Vector3(0, horShift, 0);
				break;
			case ViewType.BOTTOM:
				horShift = Mathf.Clamp(control.transform.localPosition.y, 0.0f, panelDragLimit);

				dragShiftAcc -= horShift - panel.transform.localPosition.y;
				dragShiftAcc = Mathf.Clamp(dragShiftAcc, -dragToggleThreshold, dragToggleThreshold);

				panel.transform.localPosition = new Vector3(0, horShift, 0);
				break;
			}
		} else {
			// Outside a drag, the control is kept on top of the panel so the next drag starts from
			// where the panel is.
			control.transform.localPosition = panel.transform.localPosition;
		}
	}

	/// <summary>
	/// Clears and stops any previous easing, then starts a new one toward zero for In or toward
	/// panelPullOutCoord on the x or y axis. It marks an animation as running so Update can notice
	/// a lost completion delegate.
	/// </summary>
	private void StartEasing(Pos p, EZAnimation.EASING_TYPE et, float duration, EZAnimation.CompletionDelegate onComplete) {
		if (easing != null) {
			easing.Clear();
			easing.Stop();
		}

		Vector3 targetPos = Vector3.zero;
		switch (viewType) {
		case ViewType.LEFT:
		case ViewType.RIGHT:
			targetPos = (p != Pos.Out) ? new Vector3(0, 0, 0) : new Vector3(panelPullOutCoord, 0, 0);
			break;
		case ViewType.TOP:
		case ViewType.BOTTOM:
			targetPos = (p != Pos.Out) ? new Vector3(0, 0, 0) : new Vector3(0, panelPullOutCoord, 0);
			break;
		}

		easing = AnimatePosition.Do(panel, EZAnimation.ANIM_MODE.To, targetPos, EZAnimation.GetInterpolator(et), duration, 0.0f, null, onComplete);
		startedAnimation = true;
	}

	/// <summary>
	/// Shared completion for every easing. After initialization, it is the only place that returns
	/// state to Idle.
	/// </summary>
	private void EasingComplete(EZAnimation anim) {
		state = State.Idle;
		startedAnimation = false;
		easing = null;
	}

	/// <summary>
	/// Resets the rows so only the first is shown, localizes it from taskText, then refits its
	/// strike and the Out coordinate to the new text width.
	/// </summary>
	private void UpdateText() {
		if ( lines.Length == 0) {
			return ;
		}

		for (int i = 0; i < lines.Length; ++i) {
			lines[i].hiddenText = (i != 0);
			lines[i].hiddenBack = (i != 0);
			ShowText(i, (i == 0));
			ShowBack(i, (i == 0));
			HideStrike(i);
		}
		if (taskText.HasValue && lines[0].textLoc != null) {
			lines[0].textLoc.Localize(taskText.Value);
		}
		UpdateStrikeWidth(0);

		UpdatePullOutCoord();
	}

	/// <summary>
	/// Each row gets the tag at its index. Rows beyond the array or with empty tags keep their
	/// background but hide their text, which also leaves them out of the Out coordinate.
	/// </summary>
	private void UpdateChallenges() {
		for (int i = 0; i < lines.Length; ++i) {
			bool visible = (i < challengesText.Length && !challengesText[i].IsEmpty());
			lines[i].hiddenText = !visible;
			lines[i].hiddenBack = false;
			if (visible) {
				if (lines[i].textLoc != null) {
					lines[i].textLoc.Localize(challengesText[i]);
				}
				UpdateStrikeWidth(i);
			}
			ShowText(i, visible);
			ShowBack(i, true);
			HideStrike(i);
		}

		UpdatePullOutCoord();
	}

	/// <summary>
	/// After a language change, row texts and therefore their widths may change. The Out coordinate
	/// and the first strike are refitted, and if the panel is out or heading out it re-eases to the
	/// new coordinate.
	/// </summary>
	public void Localize() {
		if (taskText.HasValue || challengesText != null) {
			foreach (var l in lines) {
				if (l.textLoc != null) {
					l.textLoc.Localize();
				}
			}
		}
		UpdatePullOutCoord();
		UpdateStrikeWidth(0);
		if (pos != Pos.In) {
			PullOut(true);
		}
	}

	/// <summary>
	/// Takes the largest extent among visible rows along the slide axis (text position plus text
	/// width plus tailSpace) and negates it. For RIGHT, text at x -200 with width 300 and tailSpace
	/// 15 gives 115, so the Out coordinate is -115; the limit of -830 takes effect only once the
	/// extent exceeds 830.
	/// </summary>
	private void UpdatePullOutCoord() {
		float min = -1000000.0f;

		foreach (var line in lines) {
			if (line.hiddenText) {
				continue;
			}

			switch (viewType) {
			case ViewType.RIGHT:
				IgMath.UpdateMax(ref min, line.text.transform.localPosition.x + TextSize(line) + tailSpace);
				break;
			case ViewType.LEFT:
				IgMath.UpdateMax(ref min, -line.text.transform.localPosition.x + TextSize(line) + tailSpace);
				break;
			case ViewType.TOP:
				IgMath.UpdateMax(ref min, line.text.transform.localPosition.y + TextSize(line) + tailSpace);
				break;
			case ViewType.BOTTOM:
				IgMath.UpdateMax(ref min, -line.text.transform.localPosition.y + TextSize(line) + tailSpace);
				break;
			}
		}


		switch (viewType) {
		case ViewType.RIGHT:
			panelPullOutCoord = Math.Max(-min, panelPullOutLimit);
			break;
		case ViewType.LEFT:
			panelPullOutCoord = Math.Min(-min, panelPullOutLimit);
			break;
		case ViewType.TOP:
			panelPullOutCoord = Math.Max(-min, panelPullOutLimit);
			break;
		case ViewType.BOTTOM:
			panelPullOutCoord = Math.Min(-min, panelPullOutLimit);
			break;
		}
		panelDragLimit = panelPullOutLimit;
	}

	/// <summary>
	/// update strike width according to text size
	/// </summary>
	private void UpdateStrikeWidth(int id) {
		if (id >= lines.Length) {
			return;
		}

		var line = lines[id];

		if (line.strike == null) {
			return;
		}

		// use avarage
		var textPos = line.text.transform.position;
		var ofs = textPos.x - line.strike.transform.position.x;
		float width = TextSize(line) + ofs * 2.0f;

		line.strike.SetSize(width, line.strike.height);

		float angle = Mathf.Atan2(strikeAscend, width);

		line.strike.transform.localRotation = Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg);
	}

	/// <summary>
	/// Returns text size of DisplayText
	/// </summary>
	private float TextSize(LineParameters line) {
		SpriteText text = line.text;

		// Taken from SpriteText.GetScreenRect()
		Matrix4x4 TS = Matrix4x4.TRS(text.transform.position, text.transform.rotation, Vector3.one);
		Vector3 ul = TS.MultiplyPoint3x4(text.TopLeft);
		Vector3 br = TS.MultiplyPoint3x4(text.BottomRight);

		switch (viewType) {
		case ViewType.LEFT:
		case ViewType.RIGHT:
			return Mathf.Abs(br.x - ul.x);
		case ViewType.TOP:
		case ViewType.BOTTOM:
			return Mathf.Abs(br.y - ul.y);
		default:
			return 0.0f;
		}
	}

	/// <summary>
	/// Also clears striked, so the row can be struck again later.
	/// </summary>
	private void HideStrike(int id) {
		if (id >= lines.Length)
			return;

		ShowStrike(id, false);
		lines[id].striked = false;
	}

	private void ShowStrike(int id, bool show) {
		if (id >= lines.Length)
			return;

		var strike = lines[id].strike;
		if (strike != null)
			strike.SetRenderableRecursively(show);
	}

	private void ShowText(int id, bool show) {
		if (id >= lines.Length)
			return;

		// Only the renderer is toggled, leaving the text object active.
		lines[id].text.renderer.enabled = show;
	}

	private void ShowBack(int id, bool show) {
		if (id >= lines.Length)
			return;

		lines[id].back.SetRenderableRecursively(show);
	}

	/// <summary>
	/// Starts the strike at zero length, waits one pull duration (the length of the slide that
	/// TaskComplete starts), grows it to full length over strikeDuration, then holds for
	/// strikeDelay. Update counts this whole time as striking, which delays dismissal and text
	/// changes.
	/// </summary>
	private IEnumerator PerformStrike(int id) {
		if (id >= lines.Length)
			yield break;

		var line = lines[id];

		if (line.strike != null) {
			line.strike.TruncateRight(0);
			// Uses the remembered visibility, so a strike started while the panel is hidden stays
			// invisible.
			line.strike.SetRenderableRecursively(isVisible);
		}

		yield return new WaitForSeconds(pullDuration);

		float t = 0;
		while (t < strikeDuration) {
			t += Time.deltaTime;
			if (line.strike != null) {
				line.strike.TruncateRight(Mathf.Clamp01(t / strikeDuration));
			}
			yield return new WaitForEndOfFrame();
		}

		yield return new WaitForSeconds(strikeDelay);
	}

	/// <summary>
	/// Used when animation is skipped or cut short: the strike is drawn at full length at once.
	/// </summary>
	private void PerformStrikeImmediate(LineParameters line) {
		var strike = line.strike;

		if (strike != null) {
			strike.TruncateRight(1f);
			strike.SetRenderableRecursively(isVisible);
		}
	}

	/// <summary>
	/// Pulses the first row over t seconds: its scale rises to scale in the first half and returns
	/// in the second, while its colour fades to red in the first half. When the red fade ends,
	/// middle runs and the text is set red. Then either the object's own Animation plays (doEnd
	/// false) or the colour fades back to white over another half of t.
	/// </summary>
	public void PulseText(float t, float scale, Action middle, bool doEnd) {
		if (lines.Length == 0) {
			return ;
		}

		var _line = lines[0];

		// TaskPanel の文章を光らせる
		var text = _line.text;
		AnimateScale.Do(text.gameObject, EZAnimation.ANIM_MODE.To,
		                                              new Vector3(scale, scale, 1),
		                                              EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.SinusoidalInOut),
		                                              t * .5f, 0.0f, null,
		                (_anim) => {
			AnimateScale.Do(text.gameObject, EZAnimation.ANIM_MODE.To,
			                                              Vector3.one,
			                                              EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.SinusoidalInOut),
			                                              t * .5f, 0.0f);

		});
		FadeText.Do(text, EZAnimation.ANIM_MODE.To, Color.red, EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.BounceInOut),
		            t * .5f, 0.0f, null, 
		            (_anim) => {
			if (middle != null) {
				middle();
			}
			text.SetColor(Color.red);
			if (!doEnd) {
				if (text.gameObject.animation != null) {
					text.gameObject.animation.Play();
				}
			} else {
				FadeText.Do(text, EZAnimation.ANIM_MODE.To, Color.white, EZAnimation.GetInterpolator(EZAnimation.EASING_TYPE.BounceInOut),
				            t * .5f, 0.0f);
			}
		});
	}
}

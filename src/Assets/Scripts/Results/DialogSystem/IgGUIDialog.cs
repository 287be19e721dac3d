/*
 * Shows queued phrases in a speech balloon, one at a time, through a state machine driven by
 * Update. A queued phrase moves from HIDE or NEXT to SHOW when the balloon is brought in. After
 * its delay it reaches WAITTAP, which shows the tap hint. A tap, or a call to Next, moves it to
 * TONEXT and starts the dismissal. The dismiss callback then sets NEXT and removes the phrase from
 * the queue. BlockLock counts shown phrases and keeps the back blocker active while it is above
 * zero. WaitPhrase lets coroutines wait until phrase ids leave the queue. The notification UI is
 * disabled while phrases are added and enabled again when the dialog empties or is cleared.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IgGUIDialog : IgSingletonMonoBehaviour<IgGUIDialog>
{
	public IgSpeechBalloon balloon;
	public GameObject back;

	private int _blockLock;

	/// <summary>
	/// The setter shows the back blocker whenever the count is positive, so each ShowPhrase
	/// increment must be matched by a decrement from Update or Clear.
	/// </summary>
	public int BlockLock
	{
		get { return _blockLock; }
		set
		{
			_blockLock = value;
			Util.SetActiveSafe(back, _blockLock > 0);
		}
	}

	private State state = State.HIDE;
	/// <summary>
	/// input receives every pointer event on the balloon or back before any filtering; tapInput
	/// runs only for a tap accepted in the WAITTAP state.
	/// </summary>
	[HideInInspector] public EZInputDelegate tapInput;
	[HideInInspector] public EZInputDelegate input;

	public GameObject tapGO;

	public IgSpeechBalloon.Parameters downPosition = new IgSpeechBalloon.Parameters()
	{
		ballonMaxWidth = 600,
		ballonMinWidth = 500,
		ballonMinHeight = 100,
		ballonMaxNumberLines = 12,
		method = IgSpeechBalloon.AnhcorMethod.BOTTOM_CENTER,
		localPos = new Vector2(0, -370),
	};
	public IgSpeechBalloon.Parameters centerPosition = new IgSpeechBalloon.Parameters()
	{
		ballonMaxWidth = 600,
		ballonMinWidth = 500,
		ballonMinHeight = 100,
		ballonMaxNumberLines = 12,
		method = IgSpeechBalloon.AnhcorMethod.MIDDLE_CENTER,
		localPos = new Vector2(0, 0),
	};

	/// <summary>
	/// Adds up real time while in SHOW until it reaches the current phrase's delay.
	/// </summary>
	private float timer;

	private struct PhraseEntry
	{
		public string text;
		/// <summary>
		/// Assigned from idCounter by AddPhraseImpl; the constructor leaves it at 0.
		/// </summary>
		public int id;
		public float delay;

		public PhraseEntry(string t, float d)
		{
			text = t;
			delay = d;
			id = 0;
		}
	}

	/// <summary>
	/// A coroutine return object that finishes once its phrase id is no longer inside the queue's
	/// id range, or at once when it has no manager, as with the parameterless constructor.
	/// </summary>
	public class WaitPhrase : CoroutineReturn
	{
		IgGUIDialog dlgMgr = null;
		int phraseId = -1;

		public WaitPhrase() { }

		public WaitPhrase(int pi, IgGUIDialog dm)
		{
			phraseId = pi;
			dlgMgr = dm;
		}

		public override bool finished
		{
			get
			{
				return dlgMgr == null || !dlgMgr.CheckPhrase(phraseId);
			}
		}

		/// <summary>
		/// Merges two waits into one on the larger id, using the right operand's manager. For
		/// example, waits on ids 3 and 5 combine into a wait that ends only when phrase 5 has left
		/// the queue.
		/// </summary>
		public static WaitPhrase operator &(WaitPhrase l, WaitPhrase r)
		{
			return new WaitPhrase(Mathf.Max(l.phraseId, r.phraseId), r.dlgMgr);
		}
	}

	/// <summary>
	/// Ids only increase, so the queue is ordered by id, and CheckPhrase relies on that order for
	/// its range test.
	/// </summary>
	private int idCounter = 0;
	private LinkedList<PhraseEntry> phrasesQueue = new LinkedList<PhraseEntry>();
	private bool wasStarted;

	public WaitPhrase AddPhrase(string text, float delay)
	{
		WaitPhrase w = null;
		// Splits on the literal two-character sequence backslash-e and drops empty pieces; each
		// piece becomes its own phrase, with newlines turned into spaces. For example, "Hi\eBye"
		// queues two phrases and returns the wait for "Bye". Text with no non-empty pieces returns
		// null.
		string[] splits = text.Split(new string[] { @"\e" }, System.StringSplitOptions.RemoveEmptyEntries);
		foreach (string s in splits)
			w = AddPhraseImpl(new PhraseEntry(s.Replace('\n', ' '), delay));
		return w;
	}

	private WaitPhrase AddPhraseImpl(PhraseEntry p)
	{
		p.id = ++idCounter;
		phrasesQueue.AddLast(p);
		// Every added phrase activates the balloon and disables notifications, even while another
		// phrase is showing.
		Util.SetActiveRecursivelySafe(balloon.gameObject, true);
		if (IgSingletonMonoBehaviour<IgNotificationUI>.isInstantiated)
			IgSingletonMonoBehaviour<IgNotificationUI>.i.Disable(this);
		return new WaitPhrase(p.id, this);
	}

	public void Clear()
	{
		// Notifications are restored and the balloon is hidden only if something was showing or
		// still pending.
		bool wasActive = state != State.HIDE || phrasesQueue.Count > 0;
		// Every state other than HIDE holds one outstanding BlockLock increment from ShowPhrase,
		// and it is released here.
		if (state != State.HIDE)
			BlockLock--;
		// In TONEXT a dismissal is still running, and its panel actions are nulled before the
		// queue is emptied.
		if (state == State.TONEXT && balloon.panel != null)
			balloon.panel.AllActionsToNull();
		phrasesQueue.Clear();
		state = State.HIDE;
		if (wasActive)
		{
			if (IgSingletonMonoBehaviour<IgNotificationUI>.isInstantiated)
				IgSingletonMonoBehaviour<IgNotificationUI>.i.Enable(this);
			Util.SetActiveRecursivelySafe(balloon.gameObject, false);
		}
	}

	public bool CheckPhrase(int id)
	{
		// Returns true when id lies between the first and last queued ids. For example, with ids 4
		// to 6 queued, 5 gives true and 3 gives false; an empty queue gives false.
		return (phrasesQueue.Count > 0) ? (id >= phrasesQueue.First.Value.id && id <= phrasesQueue.Last.Value.id) : false;
	}

	bool _autonext = true;
	private bool renderableBallon = true;

	private void Start()
	{
		if (wasStarted)
			return;
		wasStarted = true;
		//--------------------
		balloon.GetComponent<UIPanel>().AddInputDelegate(OnTap);
		balloon.DismissImmediate();
		back.GetComponent<ControlBase>().AddInputDelegate(OnTap);
		// Setting the lock to 0 also hides the back blocker.
		BlockLock = 0;
		if (tapGO != null) tapGO.SetRenderableRecursively(false);
	}

	private void ProcessScroll()
	{
	}

	private void OnTap(ref POINTER_INFO ptr)
	{
		if (input != null) input(ref ptr);
		// Only a tap made while waiting for one, with a phrase still queued, can advance the
		// dialog.
		if (ptr.evt != POINTER_INFO.INPUT_EVENT.TAP)
			return;
		if (state != State.WAITTAP)
			return;
		if (phrasesQueue.Count == 0)
			return;
		// With autonext off, the tap is only passed on to tapInput, and Next must be called to
		// advance.
		if (_autonext)
		{
			state = State.TONEXT;
			HidePhrase();
		}
		if (tapInput != null)
			tapInput(ref ptr);
	}

	public bool autonext
	{
		get { return _autonext; }
		set
		{
			// The tap hint is visible only when autonext is on, the dialog is waiting for a tap
			// and the balloon is renderable.
			if (tapGO != null) tapGO.SetRenderableRecursively(value && state == State.WAITTAP && renderableBallon);
			_autonext = value;
		}
	}

	public void Next()
	{
		state = State.TONEXT;
		// Forces autonext on and starts the dismissal straight away, even if the phrase's delay
		// has not yet run out.
		_autonext = true;
		HidePhrase();
	}

	private void Update()
	{
		if (phrasesQueue.Count > 0)
		{
			var ph = phrasesQueue.First;
			if (state == State.HIDE || state == State.NEXT)
			{
				ShowPhrase(ph.Value);
				// In NEXT the previous phrase's lock is still held. ShowPhrase increments first
				// and this line then decrements, so a chain of phrases keeps BlockLock at 1 and
				// the back blocker never switches off in between.
				if(state == State.NEXT)
					BlockLock--;
				state = State.SHOW;
				if (tapGO != null) tapGO.SetRenderableRecursively(false);
				timer = 0;
			}
			if (state == State.SHOW)
			{
				if (timer < ph.Value.delay)
					timer += IgUtils.RealTimeStep();
				else
				{
					if (tapGO != null) tapGO.SetRenderableRecursively(autonext && renderableBallon);
					state = State.WAITTAP;
				}
			}
		}
		else if (state == State.NEXT)
		{
			if (IgSingletonMonoBehaviour<IgNotificationUI>.isInstantiated)
				IgSingletonMonoBehaviour<IgNotificationUI>.i.Enable(this);
			BlockLock--;
			Util.SetActiveRecursivelySafe(balloon.gameObject, false);
			state = State.HIDE;
		}
		ProcessScroll();
	}

	private void ShowPhrase(PhraseEntry p)
	{
		balloon.text = p.text;
		balloon.BringIn();
		BlockLock++;
	}

	private void HidePhrase()
	{
		if (state != State.TONEXT)
			return;

		// The entry is removed only when the dismissal completes, so CheckPhrase still counts it
		// as pending during the animation.
		balloon.Dismiss(() =>
		{
			state = State.NEXT;
			phrasesQueue.RemoveFirst();
		});
	}

	enum State
	{
		HIDE = 0,
		SHOW = 1,
		NEXT = 2,

		TONEXT = 3,
		WAITTAP = 4,
	}

	public void ReplaceCamera(Camera cam, float offset)
	{
		// Hands the camera to every IUseCamera child, inactive ones included, then moves the
		// dialog to the camera's z plus offset.
		var comps = gameObject.GetComponentsInChildren(typeof(IUseCamera), true);
		if (comps != null)
			foreach (var c in comps)
				(c as IUseCamera).SetCamera(cam);
		{
			var pos = transform.position;
			pos.z = cam.transform.position.z + offset;
			transform.position = pos;
		}
	}

	public void SetRenderable(bool en)
	{
		// The stored flag also controls the tap hint in the autonext setter and in Update.
		renderableBallon = en;
		balloon.gameObject.SetRenderableRecursively(en);
	}

	[LocalizationTag]
	System.Collections.IEnumerator LocalizationTags()
	{
		yield return balloon.GetTagsField("GuideDialogDown", downPosition, IgLocalizationTagMode.Dialog);
		yield return balloon.GetTagsField("GuideDialogOneDown", downPosition, IgLocalizationTagMode.DialogOne);
		yield return balloon.GetTagsField("GuideDialogCenter", centerPosition, IgLocalizationTagMode.Dialog);

		yield return balloon.GetTagsField("GuideDialogLocal1", IgGuideDialog.localPosition1, IgLocalizationTagMode.Dialog);
		yield return balloon.GetTagsField("GuideDialogLocal2", IgGuideDialog.localPosition2, IgLocalizationTagMode.Dialog);
		yield return balloon.GetTagsField("GuideDialogLocal3", IgGuideDialog.localPosition3, IgLocalizationTagMode.Dialog);
	}
}

using System.Collections.Generic;
using UnityEngine;

// The dialog of the mission: the characters' phrases one after the other, each with the speaker's portrait.
// AddPhrase queues a phrase and gives a WaitPhrase to yield on until the phrase is over. A phrase goes on by
// itself once it could be read, or waits for the player (autoNext false, with the continue mark); a tap or the
// End Turn key skips it. SkipAll drops every phrase, and those added later, until Clear.
public class IgDialogUI : IgSingletonMonoBehaviour<IgDialogUI>
{
	public UIPanel panel;
	public SpriteText text;
	public IgAutoSetupIcon portrait;
	public IgInvisibleControl control;
	public GameObject continueMark;
	public UIPanel skipAllPanel;
	public IgGUIInputHelper skipAllButton;
	public float phraseTimeMin = 2.0f;
	public float phraseTimePerChar = 0.05f;

	class Phrase
	{
		public int id;
		public string character;
		public string text;
		public bool autoNext;
	}

	public class WaitPhrase : CoroutineReturn
	{
		readonly IgDialogUI dialog;
		readonly int phraseId;

		public WaitPhrase()
		{
		}

		public WaitPhrase(int id, IgDialogUI dlg)
		{
			phraseId = id;
			dialog = dlg;
		}

		public override bool finished
		{
			get { return dialog == null || dialog.isSkipAll || !dialog.CheckPhrase(phraseId); }
		}
	}

	readonly LinkedList<Phrase> phrases = new LinkedList<Phrase>();
	int idCounter;
	Phrase current;
	float timer;
	bool visible;
	int emptySinceFrame;
	bool _showSkipAllButton;
	bool wasStarted;

	public bool isSkipAll { get; private set; }

	public bool showSkipAllButton
	{
		get { return _showSkipAllButton; }
		set
		{
			_showSkipAllButton = value;
			UpdateSkipAllButton();
		}
	}

	void Start()
	{
		if (wasStarted)
			return;
		wasStarted = true;
		control.AddInputDelegate(OnInput);
		skipAllButton.Clicked += SkipAll;
		panel.DismissImmediate();
		skipAllPanel.DismissImmediate();
	}

	public WaitPhrase AddPhrase(string character, string phrase)
	{
		return AddPhrase(character, phrase, true);
	}

	// The text may hold several phrases parted by "\e"
	public WaitPhrase AddPhrase(string character, string phrase, bool autoNext)
	{
		if (!wasStarted)
			Start();
		if (isSkipAll)
			return new WaitPhrase();

		WaitPhrase wait = new WaitPhrase();
		foreach (string s in phrase.Split(new string[] { @"\e" }, System.StringSplitOptions.RemoveEmptyEntries))
		{
			var p = new Phrase() { id = ++idCounter, character = character, text = s, autoNext = autoNext };
			phrases.AddLast(p);
			wait = new WaitPhrase(p.id, this);
		}
		return wait;
	}

	public bool CheckPhrase(int id)
	{
		return phrases.Count > 0 && id >= phrases.First.Value.id && id <= phrases.Last.Value.id;
	}

	// The phrase on the screen is over
	public void Next()
	{
		if (current == null)
			return;
		phrases.Remove(current);
		current = null;
		emptySinceFrame = Time.frameCount;
	}

	public void SkipAll()
	{
		isSkipAll = true;
		phrases.Clear();
		current = null;
		HideDialog();
	}

	public void Clear()
	{
		isSkipAll = false;
		phrases.Clear();
		current = null;
		HideDialog();
	}

	void Update()
	{
		if (current == null)
		{
			if (phrases.Count > 0)
				ShowPhrase(phrases.First.Value);
			// the next phrase may come in the frame after the last one: the dialog stays till then
			else if (visible && Time.frameCount > emptySinceFrame + 1)
				HideDialog();
			return;
		}

		timer += IgUtils.RealTimeStep();
		if (current.autoNext && timer >= ReadTime(current.text))
		{
			Next();
			return;
		}
		if (IgSingletonClassic<IgInputManager>.i.GetButtonDown("End Turn"))
			Next();
	}

	float ReadTime(string phrase)
	{
		return Mathf.Max(phraseTimeMin, phrase.Length * phraseTimePerChar);
	}

	void OnInput(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
			Next();
	}

	void ShowPhrase(Phrase p)
	{
		current = p;
		timer = 0f;
		text.Text = p.text;
		// a character not in the team speaks by radio
		string speaker = p.character;
		if (IgSingletonClassic<IgNovell>.isInstantiated && IgSingletonClassic<IgNovell>.i.CheckTalkerRadio(speaker))
			speaker = IgNovell.defaultTalker;
		portrait.SetupIcon(speaker);
		if (continueMark != null)
			continueMark.SetRenderableRecursively(!p.autoNext);

		if (!visible)
		{
			visible = true;
			panel.BringIn();
			if (IgSingletonMonoBehaviour<IgNotificationUI>.isInstantiated)
				IgSingletonMonoBehaviour<IgNotificationUI>.i.Disable(this);
			UpdateSkipAllButton();
		}
	}

	void HideDialog()
	{
		if (!visible)
			return;
		visible = false;
		panel.Dismiss();
		if (IgSingletonMonoBehaviour<IgNotificationUI>.isInstantiated)
			IgSingletonMonoBehaviour<IgNotificationUI>.i.Enable(this);
		UpdateSkipAllButton();
	}

	bool skipAllShown;

	void UpdateSkipAllButton()
	{
		if (!wasStarted)
			return;
		bool show = visible && _showSkipAllButton;
		if (show == skipAllShown)
			return;
		skipAllShown = show;
		if (show)
			skipAllPanel.BringIn();
		else
			skipAllPanel.Dismiss();
	}

	public void ReplaceCamera(Camera cam, float offset)
	{
		var comps = gameObject.GetComponentsInChildren(typeof(IUseCamera), true);
		if (comps != null)
			foreach (var c in comps)
				(c as IUseCamera).SetCamera(cam);
		var pos = transform.position;
		pos.z = cam.transform.position.z + offset;
		transform.position = pos;
	}
}

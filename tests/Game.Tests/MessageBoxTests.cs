using System.Collections;
using System.Collections.Generic;
using UI4;
using UnityEngine;
using Xunit;

public class MessageBoxTests : GameTest
{
	// The modal message box from the prefab of the Start scene's messageBoxPrefab: its texts, a row of a yes and a no
	// button and a row of one button
	internal static IgMessageBoxDialog Dialog()
	{
		// Create makes the box from the prefab; the test then reads it back through the singleton.
		IgMessageBoxDialog.Create(Resources.Load<GameObject>("Prefabs/UI/MessageBox"));
		return IgMessageBoxDialog.i;
	}

	// A yes/no question: the buttons show their answers, the one pressed is called once and the box goes away
	[Fact]
	public void MessageBoxDialogAnswersOnceAndCloses()
	{
		Views.GuiManager();
		IgMessageBoxDialog box = Dialog();
		EngineHost.RunFrames(1);
		var answers = new List<string>();

		box.ShowYesNo(new IgLocString(IgLocTag.GUI_CONFIRM_ABORT_MISSION), () => answers.Add("yes"), () => answers.Add("no"));
		Views.Run(1f);
		Assert.True(box.IsShow);
		Assert.Equal(IgLocalization.i.GetString(IgLocTag.GUI_CONFIRM_ABORT_MISSION), Views.Text(box.text));
		IgMessageBoxDialog.DialogButtons row = box.dialogButons[0];
		// the answer "yes" stands on the second button
		Assert.Equal("No", Views.Text(row.yesText));
		Assert.Equal("Yes", Views.Text(row.noText));

		// noBtn carries "Yes", so this tap answers "yes".
		Assert.True(Views.Tap(row.noBtn));
		// A second tap on the same showing adds no answer; the box answers once, as the list below
		// proves.
		Views.Tap(row.yesBtn);
		Assert.Equal(new[] { "yes" }, answers);
		Views.Run(1f);
		Assert.False(box.IsShow);

		// a box that stays on "no" answers it and still waits for the other answer
		box.DoNotDismissOnNo = true;
		// Through Show, yesBtn calls the first handler ("restart") and noBtn the second ("stay").
		box.Show(IgLocalizationTag.space, new IgLocString(IgLocTag.GUI_CONFIRM_RESTART_MISSION), IgLocTag.GUI_DIALOG_YES, IgLocTag.GUI_DIALOG_NO, () => answers.Add("restart"), () => answers.Add("stay"), false, 0);
		Views.Run(1f);
		// Calls "stay", but the box stays up because DoNotDismissOnNo is set. The flag stays set
		// on the box after this test step.
		Views.Tap(row.noBtn);
		Views.Run(1f);
		Assert.True(box.IsShow);
		Views.Tap(row.yesBtn);
		Views.Run(1f);
		Assert.False(box.IsShow);
		Assert.Equal(new[] { "yes", "stay", "restart" }, answers);
	}

	// A message with one answer (as the start's licence message) hides the box's "no": a tap there does nothing, the box
	// stays until its answer
	[Fact]
	public void TheHiddenNoOfAMessageBoxTakesNoTap()
	{
		Views.GuiManager();
		IgMessageBoxDialog box = Dialog();
		EngineHost.RunFrames(1);
		int oks = 0;

		// A one-answer message: its "no" is hidden and oks counts its only answer.
		IgUtils.SystemMessageBoxOK("Attention", "No connection", null, () => oks++);
		Views.Run(1f);
		IgMessageBoxDialog.DialogButtons row = box.dialogButons[0];
		// The hidden button takes no tap, so Tap reports false.
		Assert.False(Views.Tap(row.noBtn));
		Views.Run(1f);
		Assert.True(box.IsShow);
		Assert.Equal(0, oks);

		Assert.True(Views.Tap(row.yesBtn));
		Views.Run(1f);
		Assert.False(box.IsShow);
		Assert.Equal(1, oks);
	}

	// The small yes/no box of the menus: its buttons call their handlers by name on the box, which answers the caller
	[Fact]
	public void SmallMessageBoxShowsOnlyTheAskedButtons()
	{
		Views.GuiManager();
		GameObject root = new GameObject("MessageBox");
		// Wired while inactive, so the box wakes with its panel and window already set.
		root.SetActive(false);
		IgMessageBox box = root.AddComponent<IgMessageBox>();
		box.panel = root.AddComponent<UIPanel>();
		IgMainMenu_Logic_SmallOkno window = Views.Child<IgMainMenu_Logic_SmallOkno>(root, "Window");
		window.parent = window.gameObject;
		window.text = Views.Label(window.gameObject, "Text");
		window.head = Views.Label(window.gameObject, "Head");
		UIButton yes = Views.Child<UIButton>(window.gameObject, "Yes");
		UIButton no = Views.Child<UIButton>(window.gameObject, "No");
		// The buttons call their handlers by method name, so these strings must match the window's
		// methods.
		yes.scriptWithMethodToInvoke = window;
		yes.methodToInvoke = "ButtonYes";
		no.scriptWithMethodToInvoke = window;
		no.methodToInvoke = "ButtonNo";
		window.yes = yes.gameObject;
		window.no = no.gameObject;
		box.mbox = window;
		root.SetActive(true);
		var answers = new List<bool>();

		// With only a "yes", the "no" is hidden and its tap below is refused; the "yes" answers
		// true.
		box.ShowMessageBoxYes(IgLocTag.GUI_CONFIRM_ABORT_MISSION, IgLocTag.GUI_ATTENTION, answers.Add);
		EngineHost.RunFrames(2);
		Assert.True(box.isActive);
		Assert.Equal(IgLocalization.i.GetString(IgLocTag.GUI_ATTENTION), Views.Text(window.head));
		Assert.False(Views.Tap(no));
		Assert.True(Views.Tap(yes));
		EngineHost.RunFrames(2);
		Assert.False(box.isActive);
		Assert.Equal(new[] { true }, answers);

		// The same list takes both answers: "no" gives false.
		box.ShowMessageBoxYesNo(IgLocTag.GUI_CONFIRM_ABORT_MISSION, IgLocTag.GUI_ATTENTION, answers.Add, answers.Add);
		EngineHost.RunFrames(2);
		Assert.True(Views.Tap(no));
		EngineHost.RunFrames(2);
		Assert.False(box.isActive);
		Assert.Equal(new[] { true, false }, answers);
	}

	// The big message at the right: its answer comes when its panel has gone; with no "yes" the big "no" button shows,
	// and a tap beside it is a "no"
	[Fact]
	public void RightBigMessageAnswersWhenItsPanelIsGone()
	{
		Views.GuiManager();
		GameObject root = new GameObject("RightBigMessage");
		// Wired while inactive, so the message wakes with all its parts.
		root.SetActive(false);
		IgRightBigMessage message = root.AddComponent<IgRightBigMessage>();
		message.parentPanel = Views.Child<UIPanel>(root, "Panel");
		message.yesBtn = Views.Button(message.parentPanel.gameObject, "Yes");
		message.noBtn = Views.Button(message.parentPanel.gameObject, "No");
		message.noBtnBig = Views.Button(message.parentPanel.gameObject, "NoBig");
		message.message = Views.Label(message.parentPanel.gameObject, "Message");
		message.title = Views.Label(message.parentPanel.gameObject, "Title");
		message.blockPanel = Views.Child<IgFullscreenPanel>(root, "Block");
		root.SetActive(true);
		EngineHost.RunFrames(1);
		var answers = new List<string>();

		message.ShowRightBigMessage(IgLocTag.GUI_ATTENTION, IgLocTag.GUI_CONFIRM_ABORT_MISSION, () => answers.Add("yes"), () => answers.Add("no"));
		EngineHost.RunFrames(1);
		Assert.True(message.IsShow);
		Assert.False(message.noBtnBig.gameObject.activeSelf);
		Views.Tap(message.yesBtn);
		// Right after the tap the message is already hidden, but it has not answered yet; the
		// answer comes once its panel is gone.
		Assert.Empty(answers);
		Assert.False(message.IsShow);
		Views.Run(1f);
		Assert.Equal(new[] { "yes" }, answers);
		Assert.False(message.parentPanel.gameObject.activeSelf);

		// With no "yes" handler, the yes and small no buttons hide and the big "no" shows.
		message.ShowRightBigMessage(IgLocTag.GUI_ATTENTION, IgLocTag.GUI_CONFIRM_ABORT_MISSION, null, () => answers.Add("no"));
		EngineHost.RunFrames(1);
		Assert.False(message.yesBtn.gameObject.activeSelf);
		Assert.False(message.noBtn.gameObject.activeSelf);
		Assert.True(message.noBtnBig.gameObject.activeSelf);
		// A release on the block panel beside the message counts as "no".
		Views.Send(message.blockPanel, POINTER_INFO.INPUT_EVENT.RELEASE);
		Views.Run(1f);
		Assert.Equal(new[] { "yes", "no" }, answers);
	}

	// The shipped "not enough coins or gems" message
	internal static IgNoMoneyMessage NoMoneyMessage()
	{
		// Each call makes a new copy of the prefab.
		return Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/Combat/NoMoney")).GetComponent<IgNoMoneyMessage>();
	}

	// "Not enough coins or gems": the text of the currency; without a "yes" only the cancel button shows, in the middle;
	// an answer that waits comes when the panel has gone, the other one at once
	[Fact]
	public void NoMoneyMessageTellsTheCurrencyAndAnswers()
	{
		Views.GuiManager();
		IgNoMoneyMessage message = NoMoneyMessage();
		EngineHost.RunFrames(1);
		var answers = new List<string>();

		message.ShowMessage(IgCurrency.Money, null, false, () => answers.Add("cancel"), false);
		EngineHost.RunFrames(1);
		Assert.True(message.IsShow);
		Assert.Equal(IgLocalization.i.GetString(new IgLocalizationTag("MESS_NO_COINS")), Views.Text(message.message));
		// With no "yes", the cancel button stands alone at the middle, x = 0; with a "yes" it
		// moves to x = 57.
		Assert.Equal(0f, message.noBtn.transform.localPosition.x);
		Assert.False(message.yesBtn.GetComponent<UIButton>().enabled);
		Views.Tap(message.noBtn);
		Assert.Equal(new[] { "cancel" }, answers);
		Assert.False(message.IsShow);
		Views.Run(1f);

		// With true, the "bank" answer waits for the panel to go, so only the earlier "cancel" is
		// in the list right after the tap.
		message.ShowMessage(IgCurrency.Gems, () => answers.Add("bank"), true, () => answers.Add("cancel"), false);
		EngineHost.RunFrames(1);
		Assert.Equal(IgLocalization.i.GetString(new IgLocalizationTag("MESS_NO_GEMS")), Views.Text(message.message));
		Assert.Equal(57f, message.noBtn.transform.localPosition.x);
		Views.Tap(message.yesBtn);
		Assert.Single(answers);
		Views.Run(1f);
		Assert.Equal(new[] { "cancel", "bank" }, answers);
	}

	// The uGUI message of the hot-seat menus: a question with yes and no, or a notice with OK, shown until answered
	[Fact]
	public void UIMessageWaitsForTheAnswer()
	{
		Views.EventSystem();
		GameObject root = new GameObject("Message");
		// Wired while inactive. The names passed to Set must match UIMessage's private fields, or
		// Set throws.
		root.SetActive(false);
		UIMessage message = root.AddComponent<UIMessage>();
		UICanvasPanel panel = Views.Child<UICanvasPanel>(root, "Panel");
		ButtonExtension yes = Views.UButton(panel.gameObject, "Yes");
		ButtonExtension no = Views.UButton(panel.gameObject, "No");
		ButtonExtension ok = Views.UButton(panel.gameObject, "Ok");
		UITextArea text = Views.Child<UITextArea>(panel.gameObject, "Text");
		Views.Set(message, "panel", panel);
		Views.Set(message, "textArea", text);
		Views.Set(message, "buttonYes", yes);
		Views.Set(message, "buttonNo", no);
		Views.Set(message, "buttonOk", ok);
		root.SetActive(true);
		EngineHost.RunFrames(1);
		var answers = new List<string>();

		IEnumerator question = message.ShowMessage("Hire?", () => answers.Add("yes"), () => answers.Add("no"));
		// ShowMessage only returns a coroutine; nothing shows until it is started.
		message.StartCoroutine(question);
		Views.Run(1f);
		Assert.Equal("Hire?", text.OriginalText);
		Assert.True(yes.gameObject.activeSelf);
		Assert.False(ok.gameObject.activeSelf);
		Views.Click(yes);
		Assert.Empty(answers);
		Views.Run(1f);
		Assert.Equal(new[] { "yes" }, answers);
		Assert.False(panel.gameObject.activeSelf);

		bool done = false;
		// The notice has no handlers; Notice learns of the OK only when the nested coroutine ends.
		message.StartCoroutine(Notice(message, () => done = true));
		Views.Run(1f);
		Assert.False(yes.gameObject.activeSelf);
		Assert.True(ok.gameObject.activeSelf);
		Assert.False(done);
		Views.Click(ok);
		Views.Run(1f);
		Assert.True(done);
		// OK adds nothing to the yes/no answers.
		Assert.Equal(new[] { "yes" }, answers);
	}

	static IEnumerator Notice(UIMessage message, System.Action done)
	{
		// In a Unity coroutine, yielding an IEnumerator runs it to its end before the next line.
		yield return message.ShowMessage("No money");
		done();
	}
}

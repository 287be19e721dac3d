/*
 * Builds and plays mission dialogs. SkipableDialogWithArt shows optional art and plays each
 * available phrase with a skip-all button, then waits for the art to close and clears the dialog.
 * The random variants build phrases from an IgNovell dialog and do nothing while skipAllDialogs is
 * set. Dialog and DialogWithContinue log each phrase to the mission log and queue it in the dialog
 * UI, returning a wait handle.
 */
using System;
using System.Collections;
using UnityEngine;

public partial class IgMissionScript {
	public struct Phrase {
		public string character;

		public IgLocalizationTag msgId;

		public Phrase(string character, [LocalizationTag("DialogPhrase")]IgLocalizationTag msgId) {
			this.character = character;
			this.msgId = msgId;
		}
	}

	protected static IEnumerator SkipableDialog(params Phrase[] phrases) {
		return SkipableDialogWithArt(null, phrases);
	}

	protected static IEnumerator SkipableDialogWithArt(string art, params Phrase[] phrases) {
		// A null or empty phrase list shows no art and no dialog, so RandomDialogPhrases returning
		// an empty array is a no-op.
		if(phrases == null || phrases.Length == 0) {
			yield break;
		}
		IgNovell.instance.UpdateTalkersForGame();
		if(art != null) {
			IgArtScreen.i.Show(art);
		}
		IgCombatUI.i.Dialog.showSkipAllButton = true;
		foreach(var i in phrases) {
			if(IgNovell.i.IsPhraseAvailable(i.msgId)) {
				yield return Dialog(i.character, i.msgId);
			}
		}
		IgCombatUI.i.Dialog.showSkipAllButton = false;
		if(art != null) {
			// Without skip-all the art closes on a click and the loop below waits for it. With
			// skip-all it is hidden at once.
			if(!IgCombatUI.i.Dialog.isSkipAll) {
				IgArtScreen.i.SetHideByClick();
			} else {
				IgArtScreen.i.Hide();
			}
		}
		if(art != null && IgArtScreen.i.isShown) {
			while(IgArtScreen.i.isShown) {
				if(IgCombatUI.i.Dialog.isSkipAll) {
					IgArtScreen.i.Hide();
					break;
				}
                yield return null;
			}
		}
		IgCombatUI.i.Dialog.Clear();
	}

	public IEnumerator RandomSkipableDialog(string dialogId) {
		if(skipAllDialogs) {
			yield break;
		}
		yield return SkipableDialog(RandomDialogPhrases(dialogId));
	}

	public IEnumerator RandomSkipableDialogWithArt(string dialogId, string art) {
		if(skipAllDialogs) {
			yield break;
		}
		yield return SkipableDialogWithArt(art, RandomDialogPhrases(dialogId));
	}

	protected Phrase[] RandomDialogPhrases(string dialogId) {
		var d = IgNovell.instance.FindDialog(dialogId);
		// An unknown dialog id yields no phrases.
		if(d == null) {
			return new Phrase[0];
		}
		IgNovell.instance.UpdateTalkersForGame();
		var q = d.MakeRandomDialog();
		var a = new Phrase[q.Length];
		for(int i = 0; i < a.Length; i++) {
			a[i] = new Phrase(q[i].talker, new IgLocalizationTag(q[i].tag));
		}
		return a;
	}

	/// <summary>
	/// True only when the current language, lowercased, appears in the mission's language list. For
	/// example, "EN" becomes "en" and matches an entry "en". The entries themselves are compared
	/// unchanged.
	/// </summary>
	protected bool CheckRandomDialogRegim() {
		if(!IgGame.isInstantiated ||
			IgGame.instance.missionParams == null ||
			IgGame.instance.missionParams.mission == null) {
			return false;
		}
		var langs = IgGame.instance.missionParams.mission.novellLangs;
		if(langs == null || langs.Length == 0) {
			return false;
		}
		var lang = IgLocalization.instance.currentLanguage;
		if(string.IsNullOrEmpty(lang)) {
			return false;
		}
		lang = lang.ToLower();
		return Array.FindIndex(langs, obj => obj == lang) != -1;
	}

	protected static IgDialogUI.WaitPhrase Dialog(string character, [LocalizationTag("DialogPhrase")]IgLocalizationTag msgId) {
		var phrase = new IgLocString(msgId);
		IgGame.instance.AddToMissionLog(character, phrase);
		return IgCombatUI.instance.Dialog.AddPhrase(character, phrase.text);
	}

	/// <summary>
	/// Differs from Dialog only in passing false as the extra AddPhrase argument.
	/// </summary>
	protected static IgDialogUI.WaitPhrase DialogWithContinue(string character, [LocalizationTag("DialogPhrase")]IgLocalizationTag msgId) {
		var phrase = new IgLocString(msgId);
		IgGame.instance.AddToMissionLog(character, phrase);
		return IgCombatUI.instance.Dialog.AddPhrase(character, phrase.text, false);
	}
}

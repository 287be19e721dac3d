/*
 * Two UI components built on a social game service. The first is a button that opens achievements
 * or leaderboards. If the player is not logged in, a click starts a login and plays the icon
 * animation while a coroutine polls the login operation. On success it runs the one-shot aftLogin
 * callback and then opens the chosen screen; on failure it shows an error box. The
 * waitingConnection flag ignores further clicks until the login finishes. The second component is
 * a label that copies the service's player name and rewrites its text only when that name changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IgGameCenterButtonSpawner : IgIUIObjectSpawner
{
	public enum State
	{
		LEADERBOARD, ACHIEVEMENTS
	}

	public State state = State.ACHIEVEMENTS;
	/// <summary>
	/// Lets Start run its setup only once.
	/// </summary>
	private bool wasStarted = false;
	private PackedSprite icon;

	[LocalizationTag]
	public string err_netw_title = IgLocTag.GUI_NOINTERNET_TITLE.tag;
	[LocalizationTag]
	public string err_netw_message = IgLocTag.GUI_NOINTERNET_MESSAGE.tag;
	/// <summary>
	/// Runs once after a successful login started by Click, just before the screen opens, and is
	/// then cleared.
	/// </summary>
	public System.Action aftLogin;
	private IgLocalizationTag err_mess_tag = IgLocTag.GPGS_ERR_MESS_TEXT;
	private IgLocalizationTag err_mess_title = IgLocTag.GPGS_ERR_MESS_TITLE;

	private void Start()
	{
		if (wasStarted)
			return;
		wasStarted = true;
		//---------------
		var icons = gameObject.GetComponentsInChildren<PackedSprite>(true);
		// Takes the first PackedSprite among the children, inactive ones included, or null; every
		// animation call below checks for null.
		icon = icons.Length <= 0 ? null : icons[0];
		//-------------
		if (IgSocialGameServiceHelper.isServiceAvailable == false)
		{
			// With no service available, the button is blocked and hidden, but it stays subscribed
			// to clicks.
			helper.block = true;
			gameObject.SetRenderableRecursively(false);
		}
		//-------------
		if (helper != null)
			helper.Clicked += Click;
	}

	public override void InputFunction(ref POINTER_INFO ptr)
	{
		base.InputFunction(ref ptr);
	}
	//--------------------------
	private void Click()
	{
		// A login is already in progress, so repeated clicks do nothing.
		if (waitingConnection)
			return;
		//-------------------
		var sgm = IgSocialGameServiceHelper.getService;
		if (sgm == null)
			return;
		// When not logged in, the screen is opened by DoneConnecting after the login coroutine
		// succeeds, not here.
		if (sgm.loggedIn == false)
		{
			waitingConnection = true;
			StartConnectingAnimation();
			StartCoroutine(LoginImpl());
			return;
		}
		else
		{
			if (state == State.ACHIEVEMENTS)
			{
				// A false result from the show call is treated like a failed connection and brings
				// up the error banner.
				if (sgm.ShowAchievements() == false)
					FaildConnecting();
			}
			else if (sgm.ShowLeaderBoards() == false)
				FaildConnecting();
		}
	}

	/// <summary>
	/// Set by Click before LoginImpl starts and cleared by LoginImpl once the operation is done;
	/// while it is true, clicks are ignored.
	/// </summary>
	private bool waitingConnection;
	private IEnumerator LoginImpl()
	{
		var opr = IgSocialGameServiceHelper.getService.Login();
		// Polls once per frame until the login operation reports it is done.
		while (!opr.isDone)
			yield return null;
		// If the flag is no longer set when the operation finishes, the result is dropped and
		// nothing is shown.
		if (!waitingConnection)
			yield break;
		waitingConnection = false;
		if (IgSocialGameServiceHelper.getService.loggedIn == true)
		{
			if ((aftLogin != null))
			{
				aftLogin();
				aftLogin = null;
			}
			DoneConnecting();
		}
		else
			FaildConnecting();
		yield break;
	}

	private void StartConnectingAnimation()
	{
		if (icon != null)
			icon.animation.Play();
	}

	private void FaildConnecting()
	{
		ShowErrorBanner();
		if (icon != null)
			StartCoroutine(IgSingletonMonoBehaviour<IgGUIManager>.instance.StopAnimation(icon.animation, 1.0f));
	}

	private void DoneConnecting()
	{
		if (icon != null)
			StartCoroutine(IgSingletonMonoBehaviour<IgGUIManager>.instance.StopAnimation(icon.animation, 1.0f));
		var sgm = IgSocialGameServiceHelper.getService;
		if (sgm == null)
			return;
		if (state == State.ACHIEVEMENTS)
			sgm.ShowAchievements();
		else
			sgm.ShowLeaderBoards();
	}


	private void ShowErrorBanner()
	{
		// The generic service error box appears only when CheckReachability returns true; a false
		// result skips it.
		if (IgWWWInputHelper.CheckReachability(new IgLocalizationTag(err_netw_title), new IgLocalizationTag(err_netw_message)) == false)
			return;
		IgUtils.SystemMessageBoxOK(IgSingletonClassic<IgLocalization>.instance.GetString(err_mess_title),
			IgSingletonClassic<IgLocalization>.instance.GetString(err_mess_tag));
	}

}

public class IgGameCenterPlayerName : MonoBehaviour
{
	private SpriteText txt;
	private bool wasStarted = false;
	/// <summary>
	/// Holds the last name written to the label. It starts as null, so a null player name leaves
	/// the emptied text as it is.
	/// </summary>
	private string lastName = null;

	private void Start()
	{
		if (wasStarted)
			return;
		wasStarted = true;
		//----------------------
		txt = gameObject.GetComponent<SpriteText>();
		// The label stays empty until the service reports a name.
		txt.Text = string.Empty;
	}

	void OnEnable()
	{
		if (!wasStarted)
			Start();
		// Calling Update directly refreshes the label in the same frame it is enabled, instead of
		// on the next frame.
		Update();// hack for setting default text immediately
	}

	private void Update()
	{
		if (!Util.IsActiveSafe(gameObject))
			return;
		//------------------
		if (txt == null || !txt.enabled)
			return;
		var sgm = IgSocialGameServiceHelper.getService;
		if (sgm == null)
			return;
		//-----------------
		var curName = sgm.playerName;
		// Comparing strings here means Text is assigned only when the name actually changes, not
		// every frame.
		if (lastName == curName)
			return;
		lastName = curName;
		txt.Text = lastName;
	}
}

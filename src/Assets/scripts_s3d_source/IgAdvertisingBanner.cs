using UnityEngine;

// The full-screen ad of a placement (IgGameAdvertising): it asks the ad service for an ad and shows it until
// the player closes it. The game has no ad service, so no ad is ever there and Show leaves nothing on the screen.
public class IgAdvertisingBanner : IgSingletonMonoBehaviour<IgAdvertisingBanner>
{
	public UIPanel panel;
	public IgGUIInputHelper closeButton;

	bool wasStarted;

	public bool isShow { get; private set; }

	void Start()
	{
		if (wasStarted)
			return;
		wasStarted = true;
		closeButton.Clicked += Hide;
		panel.DismissImmediate();
	}

	public void Show(string id)
	{
		if (!wasStarted)
			Start();
		if (isShow || !HasAd(id))
			return;
		isShow = true;
		panel.BringIn();
	}

	void Hide()
	{
		if (!isShow)
			return;
		isShow = false;
		panel.Dismiss();
	}

	// Whether the ad service has an ad for the placement: there is none
	static bool HasAd(string id)
	{
		return false;
	}
}

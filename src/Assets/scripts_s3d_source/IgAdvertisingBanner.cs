using UnityEngine;

// The full-screen ad of a placement (IgGameAdvertising). The game has no ad service, so no ad is ever there:
// Show leaves nothing on the screen and isShow stays false.
public class IgAdvertisingBanner : IgSingletonMonoBehaviour<IgAdvertisingBanner>
{
	public bool isShow { get; private set; }

	public void Show(string id)
	{
	}
}

/*
 * Makes a GUI button open its URL, either directly or as a Facebook application link. Before
 * opening, it checks network reachability and shows a localized message box when the device is
 * offline.
 */
using UnityEngine;

public class IgWWWInputHelper : IgGUIInputHelper
{
	public bool useFacebookId;
	public string URL = string.Empty;
	[LocalizationTag]
	public string title = IgLocTag.GUI_NOINTERNET_TITLE.tag;
	[LocalizationTag]
	public string message = IgLocTag.GUI_NOINTERNET_MESSAGE.tag;

	protected override void Start()
	{
		base.Start();
		SetURL(URL);
	}
	
	public void SetURL(string url)
	{
		URL = url;
		// Each call replaces the click handler, and the lambda reads the URL field when it runs,
		// so later SetURL calls take effect.
		Clicked = () =>
		{
			if (CheckReachability(new IgLocalizationTag(title), new IgLocalizationTag(message)))
			{
				if (!useFacebookId)
				{
					IgApp.i.OpenURL(URL);
				}
				else
				{
					IgUtils.FacebookApplicationLink(URL);
				}
			}
		};
	}

	/// <summary>
	/// Returns false only when the device reports no internet reachability, after showing the
	/// localized title and message in an OK box.
	/// </summary>
	public static bool CheckReachability(IgLocalizationTag _title, IgLocalizationTag _message)
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			IgUtils.SystemMessageBoxOK(IgLocalization.i.GetString(_title), IgLocalization.i.GetString(_message));
			return false;
		}
		return true;
	}
}

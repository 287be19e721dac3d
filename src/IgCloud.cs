/*
 * Declares the platform-facing contracts: social posting and login, cloud key-value storage, and
 * game-service login with achievements and leaderboards. It also declares the callback delegates
 * and a progress interface that Login returns for polling.
 */
using UnityEngine;

public delegate bool IgCameraWaitFn();

/// <summary>
/// Polled by callers; progress gives the fraction done and isDone reports completion.
/// </summary>
public interface IgProgress
{
	float progress { get; }
	bool isDone { get; }
}

public delegate void OnSocialPostResult(bool success);

[System.Serializable]
public enum SocialType
{
	TWITTER,
	FACEBOOK,
}

public interface IgSocial
{
	string userName { get; }
	string userId { get; }

	bool loggedIn { get; }

	IgLocalizationTag errorMessage { get;}

	bool isWaiting { get; }

	Texture2D avatar { get; }

	bool post { get; set; }

	/// <summary>
	/// The result is delivered through the callback rather than a return value.
	/// </summary>
	void PostText(bool linkToSite, string userText, string mainText, string link, bool tryLater, OnSocialPostResult callback);

	void PostPicture(bool linkToSite, byte[] picture, string userText, string mainText, bool tryLater, OnSocialPostResult callback);

	void UnLogin();

	bool isEnabled {get;}

	bool isProcessLogin { get; }
}


public interface IgCloud : System.IDisposable
{
	/// <summary>
	/// Gets a value indicating whether this instance is available.
	/// </summary>
	/// <value><c>true</c> if this instance is available; otherwise, <c>false</c>.</value>
	bool isAvailable { get; }

	bool isLoading { get; }

	bool isSaving { get; }

	bool isChanged { get; }

	string userID { get; }

	void Process();

	/// <summary>
	/// Pairs with GetData, which takes the same key and returns an owner string through its out
	/// parameter.
	/// </summary>
	void SaveData(string key, string data, string owner);

	string GetData(string key, out string owner);
}

public interface IgSocialGameService
{
	bool isPresent { get; }
	bool loggedIn { get; }
	bool processLogin { get; }
	
	string playerName { get; }

	/// <summary>
	/// Returns an IgProgress so callers can poll the login rather than block.
	/// </summary>
	IgProgress Login();
	void UnLogin();
	
	bool ShowAchievements();
	bool ShowLeaderBoards();
}

public delegate void IgSocialGameServiceAuthenticationCallback(bool success);

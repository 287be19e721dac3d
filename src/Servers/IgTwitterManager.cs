/*
 * Manages one Twitter account for the game: a PIN-based login, saving the access token and avatar,
 * posting text or image tweets, and a queue for posts to retry. Login fetches a request token and
 * opens the authorization page, either through IgApp or, on Android, in a web activity. The user
 * then passes the PIN shown there to PinClick, which exchanges it with that request token for an
 * access token, saves it through the player profile and fetches the avatar. Start restores a saved
 * login when game options allow saving, and Update passes the retry queue to its Process method
 * each frame while logged in. The waiting flag and the changeTwitterState event tell listeners
 * about progress, login and icon changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Twitter;
using Object = UnityEngine.Object;

public class IgTwitterManager : IgSingletonMonoBehaviourAuto<IgTwitterManager>, IgSocial
{
    public delegate void LoginStateDelegate(ChangeStateReason reason);

    /// <summary>
    /// The consumer key and secret go with every API call here: request token, access token,
    /// posting and icon lookup.
    /// </summary>
    private string CONSUMER_KEY    = @"YOUR_TWITTER_CONSUMER_KEY";
	private string CONSUMER_SECRET = @"YOUR_TWITTER_CONSUMER_SECRET";

    public string userName { get { return twitter_name; } }
    /// <summary>
    /// wasSaveLogin becomes true only when Start restores a complete saved token set or a PIN
    /// exchange succeeds, and UnLogin clears it.
    /// </summary>
    public bool loggedIn { get { return wasSaveLogin; } }
    public IgLocalizationTag errorMessage { get { return IgLocalizationTag.empty; } }
    public bool isWaiting { get { return waiting; } }
    public Texture2D avatar { get { return avatarTexture; } }
    /// <summary>
    /// The profile is saved only when the value actually changes, so assigning the same value again
    /// writes nothing.
    /// </summary>
    public bool post { 
        get { return postEnable; } 
        set {
            if(value != postEnable)
            {
                postEnable = value;
                StoreProfile();
            }
        } 
    }
    public bool isProcessLogin { get { return false; } }
    public bool isEnabled { get { return true; } }
    public event LoginStateDelegate changeTwitterState;

    /// <summary>
    /// twitterPref is null only until Start runs; LoadTwitterUserInfo then assigns an empty
    /// response even when saving is disabled.
    /// </summary>
    public string twitter_name { get { return twitterPref == null ? string.Empty : twitterPref.ScreenName; } }
    public string userId { get { return twitterPref == null ? string.Empty : twitterPref.UserId; } }
    /// <summary>
    /// Used as the tweet text, followed by the current local time, when the caller gives empty
    /// text.
    /// </summary>
    public static readonly string defaultMessage = "QuataNor ";
	private const string prefsTwitterAvatar = "TwitterAvatarStorage";

    public delegate void TwitterCallBackDelegate(bool success);

    private AccessTokenResponse twitterPref;
    private Texture2D avatarTexture;

    private bool wasSaveLogin;
    private bool waiting;
    private bool wasStarted;
    private bool processLogin;
    private bool postEnable;

    public bool WasSaveLogin { get { return wasSaveLogin; } }
    /// <summary>
    /// Request token from Login; PinClick needs its Token to exchange the PIN.
    /// </summary>
    private RequestTokenResponse twitterResponse;
    /// <summary>
    /// Reports login state as a bool, alongside the changeTwitterState event that reports a reason.
    /// </summary>
    public TwitterCallBackDelegate ChangeTwitterState;

    /// <summary>
    /// Failed posts made with tryLater are queued here; UnLogin empties the queue.
    /// </summary>
    private readonly IgSocialMessagesQueue messagesToPost = new IgSocialMessagesQueue();

    public override bool Awake()
    {
        // The object is kept across scene loads only when the base singleton setup succeeds.
        if (!base.Awake()) return false;

        Util.DontDestroyOnLoad(gameObject);
        return true;
    }

    public override void OnDestroy()
    {
        IgUtils.SafeDestroyImmediate(ref avatarTexture);
        base.OnDestroy();
    }

    private void Start()
    {
        // Guards against restoring the saved login more than once.
        if (wasStarted) return;

        wasSaveLogin = LoadTwitterUserInfo();
        wasStarted = true;
    }

    private void SetWaiting(bool mode)
    {
        waiting = mode;
		if(changeTwitterState != null)
		{
			changeTwitterState(ChangeStateReason.CHANGE_WAITING);
		}
    }

    /// <summary>
    /// Returns true only when saving is enabled and all four credential fields read from the
    /// profile are non-empty; in that case it also starts the avatar fetch. postEnable is restored
    /// even when the credentials are incomplete.
    /// </summary>
    private bool LoadTwitterUserInfo()
    {
        IgPlayerProfile.TwitterPref pref = IgSingletonClassic<IgPlayerProfile>.instance.GetTwitterPref();

        twitterPref = new AccessTokenResponse();
        if (!IgSingletonClassic<IgGameOptions>.instance.saveTwitterPrefs) 
			return false;
        
        twitterPref.UserId = pref.user_id;
        twitterPref.ScreenName = pref.user_screen_name;
        twitterPref.Token = pref.user_token;
        twitterPref.TokenSecret = pref.user_token_secret;
        postEnable = pref.post;

        if(!string.IsNullOrEmpty(twitterPref.UserId) &&
           !string.IsNullOrEmpty (twitterPref.ScreenName) &&
           !string.IsNullOrEmpty(twitterPref.Token) &&
           !string.IsNullOrEmpty(twitterPref.TokenSecret))
		{
            GetUserIcon();
			return true;
		}
        return false;
    }

    public void Login(TwitterCallBackDelegate callback)
    { 
        // processLogin blocks a second Login until the request-token callback has run.
        if (processLogin) return;
        processLogin = true;

        SetWaiting(true);
        StartCoroutine(
                Twitter.API.GetRequestToken(
                CONSUMER_KEY,
                CONSUMER_SECRET,
                (bool success, RequestTokenResponse response) => {
                    SetWaiting(false);
                    if (success)
                    {
						twitterResponse = response;
                        string url = Twitter.API.MakeAuthorizationPage(response.Token);
                        if (Application.platform != RuntimePlatform.Android)
                            IgSingletonMonoBehaviourAuto<IgApp>.i.OpenSocialURL(url);
                        else
                            StartCoroutine(AndroidTools.OpenWebActivity(url, string.Empty, null));					
                    }
                    // Success here only means the authorization page was opened; the login
                    // completes later in PinClick.
                    if (callback != null) callback(success);
                    processLogin = false;
                }
                )
            );
    }

    /// <summary>
    /// The empty response is saved over the stored credentials, and the cached avatar entry is
    /// overwritten with an empty string.
    /// </summary>
    public void UnLogin()
    {
        messagesToPost.Clear();
        twitterPref = new AccessTokenResponse();
        SetTwitterUserIcon(null);
        StoreProfile();
        wasSaveLogin = false;
		if(ChangeTwitterState != null)
		{
			ChangeTwitterState(wasSaveLogin);
		}
		if(changeTwitterState != null)
		{
			changeTwitterState(ChangeStateReason.CHANGE_LOGIN);
		}
    }

    /// <summary>
    /// Stores the image as "userId|base64" so the cache belongs to one account; for example, id
    /// "42" and bytes {1,2,3} give "42|AQID". Null bytes or an empty user id store an empty string.
    /// </summary>
    private void SetTwitterUserIcon(byte[] ui)
    {
        if (!IgSingletonClassic<IgGameOptions>.instance.saveTwitterPrefs) return;
        string uiStore = string.Empty;
        if (ui != null && !string.IsNullOrEmpty(twitterPref.UserId))
            uiStore = twitterPref.UserId + "|" + System.Convert.ToBase64String(ui);
        PlayerPrefs.SetString(prefsTwitterAvatar, uiStore);
    }

    /// <summary>
    /// Returns null when saving is disabled, nothing is stored, the entry does not split into
    /// exactly two parts, it belongs to another user id, or the Base64 does not decode.
    /// </summary>
    private byte[] GetTwitterUserIcon()
    {
        if (!IgSingletonClassic<IgGameOptions>.instance.saveTwitterPrefs) return null;
        string uiStore = PlayerPrefs.GetString(prefsTwitterAvatar, string.Empty);
        if(string.IsNullOrEmpty(uiStore)) return null;
        string[] ui = uiStore.Split('|');
        if (ui == null || ui.Length != 2) return null;
        if (ui[0] != twitterPref.UserId) return null;
        byte[] res;
        try
        {
            res = System.Convert.FromBase64String(ui[1]);
        }
        catch
        {
            res = null;
        }
        return res;
    }

    /// <summary>
    /// Writes nothing when saveTwitterPrefs is off; otherwise it saves the current tokens together
    /// with the post setting.
    /// </summary>
    private void StoreProfile()
    {
        if (IgSingletonClassic<IgGameOptions>.instance.saveTwitterPrefs)
        {
            IgSingletonClassic<IgPlayerProfile>.instance.SetTwitterPref(twitterPref.UserId, twitterPref.ScreenName, twitterPref.Token, twitterPref.TokenSecret, post);
            IgSingletonClassic<IgPlayerProfile>.instance.Save(true);
        }
    }

    public void PinClick(TwitterCallBackDelegate callback, string spin)
    {
        if(string.IsNullOrEmpty(spin))
        {
            if (callback != null) callback(false);
            return;
        }
        
		if(twitterResponse == null)
		{
			return;
		}
		
        // Keeps only the ASCII digits, so " 123-456 " becomes "123456".
        string pin = string.Empty;
        char[] chars = spin.ToCharArray();
        char[] digits = new char[10] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
        for(int i = 0; i < chars.Length; ++i)
        {
            if(Array.FindIndex(digits, c => c == chars[i]) != -1)
                pin += chars[i];
        }
        SetWaiting(true);

        StartCoroutine(
            Twitter.API.GetAccessToken(
            CONSUMER_KEY,
            CONSUMER_SECRET,
            twitterResponse.Token,
            pin.ToString(),
            (bool success, AccessTokenResponse response) => {
                SetWaiting(false);
                if (success)
                {
                    // The post setter may save the profile while twitterPref still holds the old
                    // values; the StoreProfile call after the assignment is what saves the new
                    // tokens.
                    post = true;
                    twitterPref = response;
                    StoreProfile();
                    wasSaveLogin = true;
					if(ChangeTwitterState != null)
					{
						ChangeTwitterState(wasSaveLogin);
					}
					if(changeTwitterState != null)
					{
						changeTwitterState(ChangeStateReason.CHANGE_LOGIN);
					}
					
                    GetUserIcon();
                }
				if (callback != null) callback(success);
            }
            )
        );
    }

    public void PostText(bool linkToSite, string userText, string mainText, string link, bool tryLater, OnSocialPostResult callback)
    {
        PostTwitText(callback, tryLater, mainText);
    }

    public void PostPicture(bool linkToSite, byte[] picture, string userText, string mainText, bool tryLater, OnSocialPostResult callback)
    {
        // A null or empty picture falls back to a text-only post.
        if (picture == null || picture.Length == 0)
        {
            PostText(linkToSite, userText, mainText, null, tryLater, callback);
            return;
        }
        PostTwitMedia(callback, tryLater, mainText, picture);
    }

    private void PostTwitText(OnSocialPostResult callback, bool tryLater, string twit)
    {
        // Substitution happens before the request, so a queued retry keeps the same timestamped
        // text.
        if (string.IsNullOrEmpty(twit))
            twit = defaultMessage + DateTime.Now.ToString();
        StartCoroutine(
            Twitter.API.PostTweet(
                twit, 
                CONSUMER_KEY,
                CONSUMER_SECRET,
                twitterPref,
                (bool success) => {

                    if (!success)
                    {
                        if(tryLater)
                        {
                            // The callback still receives false even when the message is queued.
                            messagesToPost.Add(false, null, twit, null, null);
                        }
                    }
                    if (callback != null) callback(success);
                }
                )
            );
    }

    private void PostTwitMedia(OnSocialPostResult callback, bool tryLater, string twit, byte[] pic)
    {
        if (string.IsNullOrEmpty(twit))
            twit = defaultMessage + DateTime.Now.ToString();
        StartCoroutine(
            Twitter.API.PostTweetMedia(
                twit,pic,
                CONSUMER_KEY,
                CONSUMER_SECRET,
                twitterPref,
                (bool success) => {

                    if (!success)
                    {
                        if (tryLater)
                        {
                            // The retry entry keeps the picture bytes for a later media post.
                            messagesToPost.Add(false, null, twit, pic, null);
                        }
                    }
                    if (callback != null) callback(success);
                }
                )
            );
    }

    /// <summary>
    /// Sets waiting; on success LoadUserIcon downloads the URL and clears waiting, and on failure
    /// the cached bytes from PlayerPrefs are used instead.
    /// </summary>
    public void GetUserIcon()
    {
        SetWaiting(true);
        StartCoroutine(
            Twitter.API.GetUserIcon(
                CONSUMER_KEY,
                CONSUMER_SECRET,
                twitterPref,
                (bool success, string iconurl) => {
                    if (success)
                    {
                        StartCoroutine(LoadUserIcon(iconurl));
                    }
                    else
                    {
                        SetWaiting(false);
                        CreateUserIcon(GetTwitterUserIcon());
                    }
                }
                )
            );
    }

    private void CreateUserIcon(byte[] ui)
    {
        if (ui == null || ui.Length == 0)
            return;
        // LoadImage resizes the texture to the decoded image, so the 4x4 size is only a starting
        // size.
        Texture2D tex = new Texture2D(4, 4, TextureFormat.RGB24, false);
        tex.name = "Twitter avatar";
        tex.filterMode = FilterMode.Bilinear;
        // If decoding fails, the previous avatar stays in place and no event fires.
        if (!tex.LoadImage(ui)) return;
        IgUtils.SafeDestroy(ref avatarTexture);
        avatarTexture = tex;
		if(changeTwitterState != null)
		{
			changeTwitterState(ChangeStateReason.CHANGE_ICON);
		}
    }

    private IEnumerator LoadUserIcon(string picurl)
    {
        if (string.IsNullOrEmpty(picurl))
            yield break;

        // After a successful download, the bytes are cached before the texture is built; waiting
        // is cleared whether the download succeeded or not.
        WWW www = new WWW(picurl);
        yield return www;
        if (!string.IsNullOrEmpty(www.error)) 
        {
        }
        else
        {
            SetTwitterUserIcon(www.bytes);
            CreateUserIcon(www.bytes);
        }
        SetWaiting(false);
    }

    private void Update()
    {
        // Queued posts are handed over only while a login exists, since posting needs the stored
        // tokens.
        if(loggedIn)
        {
            messagesToPost.Process(this);
        }
    }
}

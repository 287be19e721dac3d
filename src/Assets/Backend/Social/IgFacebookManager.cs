/*
 * Keeps a Facebook session over the Graph API. At start it restores a saved token. It can log in
 * through an OAuth dialog opened with AndroidTools.OpenWebActivity, or through a device PIN flow.
 * It then confirms the publish permission and fetches the user's name and a 128x128 avatar, and it
 * posts text or pictures to the user's feed. Login and profile coroutines share the lockRequest
 * flag, so each one waits for the request in flight before sending its own. State changes go
 * through OnChangeState, which notifies subscribers. Failed posts can be queued, and Update
 * replays them while logged in.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

/// <summary>
/// Auto-created singleton implementing IgSocial. The message queue calls back into PostText and
/// PostPicture through that interface.
/// </summary>
public class IgFacebookManager : IgSingletonMonoBehaviourAuto<IgFacebookManager>, IgSocial {
    //-----------------------------------------------------------------------------------
    //-----------------------------------------------------------------------------------
    public delegate void LoginStateDelegate(ChangeStateReason reason);

    //-----------------------------------------------------------------------------------
    private class PictureURL {
        public string url;
    }

    //-----------------------------------------------------------------------------------
    public event LoginStateDelegate changeFacebookState {
        // Synchronized accessors lock this instance while a handler is added or removed, so
        // concurrent subscriptions do not overwrite each other's delegate.
        [MethodImpl(MethodImplOptions.Synchronized)]
        add { loginStateChanged += value; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove { loginStateChanged -= value; }
    }

    //---------------------------------------------------------------------------
    public static readonly string picturesLink = "http://game.example/Facebook/pictures/";

    //---------------------------------------------------------------------------
    private static string clientId {
        // Read from app settings on every access. It is part of both the dialog URL and the
        // redirect URI scheme.
        get { return IgAppSettings.GetSettingsString("facebookAppId"); }
    }

    private static string clientSecret {
        get { return IgAppSettings.GetSettingsString("facebookAppSecret"); }
    }

    private static readonly string dialogURL = "https://m.facebook.com/v2.0/dialog/";

    private static readonly string graphURL = "https://graph.facebook.com/v2.0/";

    /// <summary>
    /// Null or empty means there is no session. StoreProfile persists it with the player profile,
    /// and Start restores it when saveFacebookPrefs is on.
    /// </summary>
    private string accessToken;

    public string userName { get; private set; }
    public string userId { get; private set; }

    private bool postEnable;
    private bool wasStarted;
    /// <summary>
    /// Start clears none of these flags and nothing restores them from the profile, so after a
    /// launch they start false. loggedIn stays false until the LoginRequests steps have run again
    /// with a token.
    /// </summary>
    private bool hasScopes;
    private bool hasName;
    /// <summary>
    /// Becomes true as soon as a picture URL was obtained, even if the image was skipped or failed
    /// to load, so a missing picture does not block login.
    /// </summary>
    private bool hasAvatar;

    public bool loggedIn {
        // All four must hold. A restored token alone is not a login until permissions, name and
        // avatar have been fetched.
        get { return !string.IsNullOrEmpty(accessToken) && hasName && hasAvatar && hasScopes; }
    }

    public IgLocalizationTag errorMessage { get; private set; }

    private string tokenCode;
    private string userCode;
    private string verificationURI;

    public string pinCode {
        get { return userCode; }
    }

    /// <summary>
    /// True while a Graph request is in flight. Other coroutines spin with yield return null until
    /// it clears, which keeps login and profile requests strictly one after another on the main
    /// thread.
    /// </summary>
    private bool lockRequest;
    private bool _isWaiting;

    public bool isWaiting {
        // Also reports waiting while a request holds the lock, not only during an explicit login
        // step.
        get { return lockRequest || _isWaiting; }
    }

    public bool isProcessLogin {
        get { return _isWaiting; }
    }

    public bool isEnabled {
        get { return true; }
    }

    private Texture2D avatarTexture;
    public Texture2D avatar { get { return avatarTexture; } }

    public bool post {
        get { return postEnable; }
        set
        {
            // Persists only on a real change, so assigning the same value does not rewrite and
            // save the profile.
            if (value != postEnable) {
                postEnable = value;
                StoreProfile();
            }
        }
    }

    private LoginStateDelegate loginStateChanged;
    private readonly IgSocialMessagesQueue messagesToPost = new IgSocialMessagesQueue();

    //---------------------------------------------------------------------------
    private void SetWaiting(bool w) {
        // Every toggle is broadcast, so the UI can show or hide its busy state.
        _isWaiting = w;
        OnChangeState(ChangeStateReason.CHANGE_WAITING);
    }

    //---------------------------------------------------------------------------
    public override bool Awake() {
        if (!base.Awake()) {
            return false;
        }

        // Keeps the session, coroutines and avatar alive across scene loads.
        Util.DontDestroyOnLoad(gameObject);
        return true;
    }

    //---------------------------------------------------------------------------
    public override void OnDestroy() {
        // The avatar texture is created at runtime, so it must be destroyed explicitly or it
        // leaks.
        IgUtils.SafeDestroyImmediate(ref avatarTexture);
        base.OnDestroy();
    }

    //---------------------------------------------------------------------------
    private void Start() {
        // Guards against a second initialisation running the restore and login requests again.
        if (wasStarted) {
            return;
        }

        // Only the token, name and post flag are restored. The has* flags stay false until the
        // checks below succeed.
        if (IgSingletonClassic<IgGameOptions>.instance.saveFacebookPrefs) {
            IgPlayerProfile.FacebookPref facebookPrefs = IgSingletonClassic<IgPlayerProfile>.instance.GetFacebookPref();
            accessToken = facebookPrefs.accessToken;
            userName = facebookPrefs.userName;
            postEnable = facebookPrefs.post;
        }

        OnChangeState(ChangeStateReason.NOREASON);

        wasStarted = true;

        errorMessage = IgLocalizationTag.empty;
        // Each step returns at once when there is no token, so without a saved session this only
        // clears waiting state.
        StartCoroutine(LoginRequests());
    }

    //---------------------------------------------------------------------------
    private IEnumerator LoginRequests() {
        // The steps run in this order and none of them stops the chain. A failed permission check
        // records an error, but the name and picture requests are still sent.
        yield return StartCoroutine(CheckTokenScopes());
        yield return StartCoroutine(RequestUserName());
        yield return StartCoroutine(RequestUserPicture());
    }

    //---------------------------------------------------------------------------
    private void StoreProfile() {
        if (IgSingletonClassic<IgGameOptions>.instance.saveFacebookPrefs) {
            // Saves the current name, token and post flag together and forces the profile to disk.
            IgSingletonClassic<IgPlayerProfile>.instance.SetFacebookPref(userName, accessToken, post);
            IgSingletonClassic<IgPlayerProfile>.instance.Save(true);
        }
    }

    //---------------------------------------------------------------------------
    public void UnLogin() {
        // Pending posts are dropped so they are not published later under another account.
        messagesToPost.Clear();
        accessToken = null;
        errorMessage = IgLocalizationTag.empty;
        userCode = null;
        userName = string.Empty;
        userId = string.Empty;
        IgUtils.SafeDestroy(ref avatarTexture);
        hasScopes = false;
        hasName = false;
        hasAvatar = false;
        // Writes the cleared token back, so the next launch does not restore the old session.
        StoreProfile();
        OnChangeState(ChangeStateReason.CHANGE_LOGIN);
    }

    //---------------------------------------------------------------------------
    public void StartLogin() {
        StartCoroutine(ProcessLogin());
    }

    //---------------------------------------------------------------------------
    private IEnumerator ProcessLogin() {
        SetWaiting(true);
        errorMessage = IgLocalizationTag.empty;
        userCode = null;

        string redirectURI = "fb" + clientId + "://authorize/";
        string url = dialogURL + "oauth";
        url += "?client_id=" + clientId;
        url += "&scope=publish_actions";
        url += "&redirect_uri=" + redirectURI;
        string resultURL = null;

        AndroidTools.WebActivityResults results = new AndroidTools.WebActivityResults();

        // Waits until the web activity closes. results.lastOpenedURL then holds the last URL it
        // reached, normally the redirect carrying the code.
        yield return StartCoroutine(AndroidTools.OpenWebActivity(url, redirectURI, results));

        resultURL = results.lastOpenedURL;

        int codeOffset = resultURL == null ? -1 : resultURL.IndexOf("code=");

        if (codeOffset > 0) {
            string tokenCode = resultURL.Substring(codeOffset + "code=".Length);

            // Another coroutine may be mid-request, so wait for the lock before sending.
            while (lockRequest) {
                yield return null;
            }

            url = graphURL + "oauth/access_token";
            url += "?client_id=" + clientId;
            url += "&client_secret=" + clientSecret;
            url += "&redirect_uri=" + redirectURI;
            url += "&code=" + tokenCode;

            WWW request = new WWW(url);

            lockRequest = true;
            OnChangeState(ChangeStateReason.CHANGE_WAITING);
            yield return request;
            LogRequestError(request);
            lockRequest = false;

            if (string.IsNullOrEmpty(request.error)) {
                // The response is parsed as form-encoded pairs. For
                // "access_token=XYZ&expires=5183999" the loop picks "XYZ".
                string[] parts = request.text.Split('&');
                string accessTokenId = "access_token=";
                foreach (string part in parts) {
                    if (part.StartsWith(accessTokenId)) {
                        accessToken = part.Substring(accessTokenId.Length);
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(accessToken)) {
                    // Profile data must be loaded before reporting the login, otherwise loggedIn
                    // would still be false.
                    yield return StartCoroutine(LoginRequests());
                    // Turning posting on persists the profile if the flag was off. RequestUserName
                    // has already stored the new token on success.
                    post = true;
                    SetWaiting(false);
                    OnChangeState(ChangeStateReason.CHANGE_LOGIN);
                    yield break;
                }
            }
        }

        // Reached when there is no code, the exchange fails, or no token is in the response. In
        // every case the UI gets an error and a login state change.
        SetWaiting(false);
        SetFacebookManagerMessage(IgLocTag.TWI_ERR_CONNECT);
        OnChangeState(ChangeStateReason.CHANGE_LOGIN);
    }


    //---------------------------------------------------------------------------
    public void EnterPIN() {
        // Only meaningful while a PIN is pending and no session exists.
        if (loggedIn || string.IsNullOrEmpty(userCode)) {
            return;
        }

        StartCoroutine(ProcessEnterPIN());
    }

    //---------------------------------------------------------------------------
    private IEnumerator ProcessEnterPIN() {
        SetWaiting(true);

        // The PIN is copied to the clipboard and cleared before the verification page opens, so it
        // can be pasted there and is not offered twice.
        IgUtils.pasteboardString = userCode;
        userCode = null;
        // Waits while the app reports the URL as still being processed, so the exchange starts
        // only after the user returns.
        if (IgSingletonMonoBehaviourAuto<IgApp>.i.OpenURL(verificationURI)) {
            while (IgSingletonMonoBehaviourAuto<IgApp>.i.IsURLProcessing()) {
                yield return null;
            }
        }

        while (lockRequest) {
            yield return null;
        }

        // Exchanges the stored device code for a token. The response is JSON, unlike the
        // form-encoded reply in ProcessLogin.
        string url = graphURL + "oauth/device?type=device_token";
        url += "&client_id=" + clientId;
        url += "&code=" + tokenCode;

        WWW request = new WWW(url);

        lockRequest = true;
        OnChangeState(ChangeStateReason.CHANGE_WAITING);
        yield return request;
        LogRequestError(request);
        lockRequest = false;

        if (string.IsNullOrEmpty(request.error)) {
            Hashtable jsonRoot = MiniJSON.jsonDecode(request.text) as Hashtable;
            if (jsonRoot != null) {
                accessToken = jsonRoot["access_token"] as string;
                if (!string.IsNullOrEmpty(accessToken)) {
                    yield return StartCoroutine(LoginRequests());
                    // On success only the waiting state changes here. Subscribers still see the
                    // login through the CHANGE_WAITING notifications, and OnChangeState checks
                    // loggedIn on each of them.
                    if (!string.IsNullOrEmpty(accessToken)) {
                        errorMessage = IgLocalizationTag.empty;
                        SetWaiting(false);
                        yield break;
                    }
                }
            }
        }

        SetWaiting(false);
        SetFacebookManagerMessage(IgLocTag.TWI_ERR_CONNECT);
        OnChangeState(ChangeStateReason.CHANGE_LOGIN);
    }

    //---------------------------------------------------------------------------
    private bool GetNameFromRequest(WWW request) {
        // Any parsed JSON object counts as success. A missing name gives an empty userName, and
        // hasName still becomes true.
        if (!string.IsNullOrEmpty(request.error)) {
            return false;
        }

        Hashtable jsonRoot = MiniJSON.jsonDecode(request.text) as Hashtable;
        if (jsonRoot == null) {
            return false;
        }

        userName = DecodeString(jsonRoot["name"] as string);
        userId = jsonRoot["id"] as string;
        hasName = true;
        return true;
    }

    //---------------------------------------------------------------------------
    private string GetPictureURLFromRequest(WWW request) {
        // With redirect=false the API answers with JSON of the form {"data":{"url":...}} instead
        // of the image. Any other shape yields null.
        if (!string.IsNullOrEmpty(request.error)) {
            return null;
        }

        Hashtable jsonRoot = MiniJSON.jsonDecode(request.text) as Hashtable;
        if (jsonRoot == null) {
            return null;
        }

        Hashtable data = jsonRoot["data"] as Hashtable;
        if (data == null) {
            return null;
        }

        return data["url"] as string;
    }

    //-----------------------------------------------------------------------------------
    private IEnumerator CheckTokenScopes() {
        if (string.IsNullOrEmpty(accessToken)) {
            yield break;
        }
        SetWaiting(true);

        // Wait for any request in flight before sending a new one.
        while (lockRequest) {
            yield return null;
        }

        string url = graphURL + "me/permissions?access_token=" + accessToken;

        WWW request = new WWW(url);

        lockRequest = true;
        yield return request;
        LogRequestError(request);
        lockRequest = false;

        // A missing permission only sets the error message. The token is kept, and loggedIn stays
        // false through hasScopes.
        if (!string.IsNullOrEmpty(request.error) || !CheckTokenScopesData(request.text)) {
            SetFacebookManagerMessage(IgLocTag.TWI_ERR_CONNECT);
        }
        SetWaiting(false);
    }

    //-----------------------------------------------------------------------------------
    private bool CheckTokenScopesData(string text) {
        // Expects a data array of permission entries. For
        // [{"permission":"publish_actions","status":"granted"}] it returns true, and entries with
        // any other status are ignored.
        Hashtable jsonRoot = MiniJSON.jsonDecode(text) as Hashtable;
        // Returning early on bad JSON leaves hasScopes at its previous value. A valid list always
        // overwrites it.
        if (jsonRoot == null) {
            return false;
        }

        ArrayList data = jsonRoot["data"] as ArrayList;
        if (data == null) {
            return false;
        }

        bool findPublicActions = false;

        foreach (object el in data) {
            Hashtable scopeData = el as Hashtable;
            if (scopeData == null) { continue; }

            try {
                string status = scopeData["status"] as string;
                if (status != "granted") { continue; }

                string permission = scopeData["permission"] as string;

                if (permission == "publish_actions") {
                    findPublicActions = true;
                }
            } catch (System.Exception) {
            }
        }

        hasScopes = findPublicActions;

        return hasScopes;
    }

    //-----------------------------------------------------------------------------------
    private IEnumerator RequestUserName() {
        if (string.IsNullOrEmpty(accessToken)) {
            yield break;
        }
        SetWaiting(true);

        while (lockRequest) {
            yield return null;
        }

        string url = graphURL + "me?access_token=" + accessToken;

        WWW request = new WWW(url);

        lockRequest = true;
        yield return request;
        LogRequestError(request);
        lockRequest = false;

        // A successful lookup also saves the profile, so the name and token survive a restart.
        if (GetNameFromRequest(request)) {
            StoreProfile();
        } else {
            SetFacebookManagerMessage(IgLocTag.TWI_ERR_CONNECT);
        }
        SetWaiting(false);
    }

    //-----------------------------------------------------------------------------------
    private bool CheckPictureFormat(string pictureURL) {
        int queryOffset = pictureURL.LastIndexOf('?');

        string urlSmall = pictureURL;
        if (queryOffset > 0) {
            urlSmall = pictureURL.Substring(0, queryOffset);
        }

        int fileOffest = urlSmall.LastIndexOf('.');
        if (fileOffest < 0) {
            return false;
        }

        string ext = urlSmall.Substring(fileOffest + 1);
        ext = ext.ToLower();

        return ext == "jpg" || ext == "png";
    }

    //-----------------------------------------------------------------------------------
    private IEnumerator RequestUserPicture() {
        if (string.IsNullOrEmpty(accessToken)) {
            yield break;
        }
        SetWaiting(true);

        while (lockRequest) {
            yield return null;
        }

        // Asks for JSON describing a 128x128 picture rather than the image bytes, so the URL can
        // be checked before downloading.
        string url = graphURL + "me/picture?access_token=" + accessToken;
        url += "&redirect=false";
        url += "&width=" + 128;
        url += "&height=" + 128;

        WWW request = new WWW(url);

        lockRequest = true;
        yield return request;
        LogRequestError(request);
        lockRequest = false;

        string pictureURL = GetPictureURLFromRequest(request);
        if (string.IsNullOrEmpty(pictureURL)) {
            SetFacebookManagerMessage(IgLocTag.TWI_ERR_CONNECT);
            SetWaiting(false);
            yield break;
        }

        // Other formats are skipped without an error, and the previous avatar is kept.
        if (CheckPictureFormat(pictureURL)) {
            request = new WWW(pictureURL);

            lockRequest = true;
            yield return request;
            LogRequestError(request);
            lockRequest = false;

            if (string.IsNullOrEmpty(request.error)) {
                byte[] pictureData = request.bytes;

                // The 4x4 size is only a placeholder, because LoadImage resizes the texture to the
                // decoded image.
                Texture2D tex = new Texture2D(4, 4, TextureFormat.RGB24, false);
                tex.name = "Facebook avatar";
                tex.filterMode = FilterMode.Bilinear;

                // The old texture is destroyed only after the new one decodes, so a bad download
                // keeps the current avatar.
                if (tex.LoadImage(pictureData)) {
                    IgUtils.SafeDestroy(ref avatarTexture);
                    avatarTexture = tex;
                }
            }
        }
        SetWaiting(false);

        // Set whenever a picture URL was obtained, whether or not the image loaded, and reported
        // as an icon change.
        hasAvatar = true;
        OnChangeState(ChangeStateReason.CHANGE_ICON);
    }

    //---------------------------------------------------------------------------
    public void PostText(bool linkToSite, string userText, string mainText, string pictureLink, bool tryLater, OnSocialPostResult callback) {
        // Without a session the callback fires synchronously with false, and nothing is queued
        // even when tryLater is set.
        if (!loggedIn) {
            if (callback != null) {
                callback(false);
            }
            return;
        }

        // An empty description is replaced by the localized link name, so a site link always has
        // text.
        if (string.IsNullOrEmpty(mainText)) {
            mainText = IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.FB_LINK_NAME);
        }
        StartCoroutine(PublishMessage(linkToSite, userText, mainText, pictureLink, tryLater, callback));
    }

    //---------------------------------------------------------------------------
    private IEnumerator PublishMessage(bool linkToSite, string userText, string mainText, string pictureLink, bool tryLater, OnSocialPostResult callback) {
        string url = graphURL + "me/feed";

        WWWForm form = new WWWForm();
        form.AddField("access_token", accessToken);
        form.AddField("message", userText);
        // A site link adds name, caption, description, link and an action button. A pictureLink
        // starting with "http" is sent as an image URL, and anything else is treated as the id of
        // an uploaded photo; PublishPicture passes exactly such an id.
        if (linkToSite) {
            form.AddField("name", IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.FB_LINK_NAME));
            form.AddField("caption", IgSingletonClassic<IgLocalization>.i.GetString(IgLocTag.FB_LINK_CAPTION));
            form.AddField("description", mainText);
            form.AddField("link", ApplicationPageLink());
            form.AddField("actions", "[{\"name\": \"Learn More\", \"link\": \"" + ApplicationPageLink() + "\"}]");

            if (!string.IsNullOrEmpty(pictureLink)) {
                if (pictureLink.StartsWith("http")) {
                    form.AddField("picture", pictureLink);
                } else {
                    form.AddField("object_attachment", pictureLink);
                }
            }
        } else if (!string.IsNullOrEmpty(pictureLink)) {
            form.AddField("link", pictureLink);
        }

        WWW request = new WWW(url, form);
        yield return request;
        LogRequestError(request);

        bool success = string.IsNullOrEmpty(request.error);
        if (!success) {
            // Only the failed message is queued, keeping its link. Queue replays pass tryLater
            // false, so they cannot queue themselves again.
            if (tryLater) {
                messagesToPost.Add(linkToSite, userText, mainText, null, pictureLink);
            }
        }
        if (callback != null) {
            callback(success);
        }
    }

    //---------------------------------------------------------------------------
    public void PostPicture(bool linkToSite, byte[] picture, string userText, string mainText, bool tryLater, OnSocialPostResult callback) {
        if (!loggedIn) {
            if (callback != null) {
                callback(false);
            }
            return;
        }

        // An empty picture falls back to a text post with no link, using the same callback.
        if (picture == null || picture.Length == 0) {
            PostText(linkToSite, userText, mainText, null, tryLater, callback);
            return;
        }
        StartCoroutine(PublishPicture(linkToSite, picture, userText, mainText, tryLater, callback));
    }

    //---------------------------------------------------------------------------
    private IEnumerator PublishPicture(bool linkToSite, byte[] picture, string userText, string mainText, bool tryLater, OnSocialPostResult callback) {
        string url = graphURL + "me/photos?";
        url += "access_token=" + accessToken;

        WWWForm form = new WWWForm();
        form.AddBinaryData("source", picture, "picture.png", "image/png");
        // With userText "Hi", mainText "Score 10" and linkToSite false, the caption is "Hi\nScore
        // 10". With linkToSite true, only mainText is used, because userText goes into the feed
        // post that follows.
        string messageText = mainText;
        if (!linkToSite && !string.IsNullOrEmpty(userText)) {
            if (!string.IsNullOrEmpty(mainText)) {
                messageText = userText + "\n" + mainText;
            } else {
                messageText = userText;
            }
        }
        if (!string.IsNullOrEmpty(messageText)) {
            form.AddField("message", messageText);
        }

        WWW request = new WWW(url, form);
        yield return request;
        LogRequestError(request);

        bool success = string.IsNullOrEmpty(request.error);
        if (!success) {
            if (tryLater) {
                // The queued copy keeps the picture bytes and no link, so a retry goes through
                // PostPicture again.
                messagesToPost.Add(linkToSite, userText, mainText, picture, null);
            }
        }

        // A linked upload becomes a feed post that attaches the new photo id. The callback is
        // passed along, so PublishMessage alone reports the final result.
        if (success && linkToSite) {
            Hashtable jsonRoot = MiniJSON.jsonDecode(request.text) as Hashtable;
            if (jsonRoot != null) {
                string picture_id = jsonRoot["id"] as string;
                if (!string.IsNullOrEmpty(picture_id)) {
                    yield return StartCoroutine(PublishMessage(linkToSite, userText, mainText, picture_id, tryLater, callback));
                    yield break;
                }
            }
        }

        // Reached without a follow-up post, or when the upload reply has no id; the upload result
        // is then reported as is.
        if (callback != null) {
            callback(success);
        }
    }

    //---------------------------------------------------------------------------
    private IEnumerator RequestPictureURL(string id, PictureURL pictureURL) {
        pictureURL.url = null;

        if (string.IsNullOrEmpty(accessToken)) {
            yield break;
        }

        while (lockRequest) {
            yield return null;
        }

        string url = graphURL + id + "/picture?access_token=" + accessToken;
        url += "&type=normal&redirect=false";

        WWW request = new WWW(url);

        lockRequest = true;
        yield return request;
        LogRequestError(request);
        lockRequest = false;

        pictureURL.url = GetPictureURLFromRequest(request);
    }

    //---------------------------------------------------------------------------
    public static string ApplicationPageLink() {
        return "https://www.facebook.com/ExampleGame";
    }

    //---------------------------------------------------------------------------
    private bool ShowPage() {
        // The page opens at most once per profile: the hint is set before opening, and later calls
        // see it and return false.
        IgPlayerProfile.TutorialHint hint = IgPlayerProfile.TutorialHint.FACEBOOK_PAGE;
        if (IgSingletonClassic<IgPlayerProfile>.instance.GetHint(hint)) {
            return false;
        }

        IgSingletonClassic<IgPlayerProfile>.instance.SetHint(hint);
        IgSingletonMonoBehaviourAuto<IgApp>.i.OpenURL(ApplicationPageLink());
        return true;
    }

    //---------------------------------------------------------------------------
    private void OnChangeState(ChangeStateReason reason) {
        if (loginStateChanged != null) {
            loginStateChanged(reason);
        }

        // Runs on every change while logged in. The hint inside ShowPage keeps this to a single
        // opening.
        if (loggedIn) {
            ShowPage();
        }
    }

    //---------------------------------------------------------------------------
    private void Update() {
        // The queue is only driven while a full session exists, so queued posts wait through a
        // logout.
        if (loggedIn) {
            messagesToPost.Process(this);
        }
    }

    //---------------------------------------------------------------------------
    private static string DecodeString(string str) {
        // Turns hex entities back into characters. In "&#x41;" the scan starts after "&#x", stops
        // at ';', and appends 0x41, which is 'A'; the loop step then skips the ';'.
        if (string.IsNullOrEmpty(str)) {
            return string.Empty;
        }

        StringBuilder sb = new StringBuilder(str.Length);

        for (int i = 0; i < str.Length; i++) {
            char c = str[i];
            if (c != '&') {
                sb.Append(c);
                continue;
            }
            if (i + 4 >= str.Length) {
                break;
            }
            if (str[i + 1] == '#' && str[i + 2] == 'x') {
                i += 3;
                int ptr = i;
                while (i < str.Length && str[i] != ';') {
                    i++;
                }
                if (i >= str.Length) {
                    break;
                }
                string codeString = str.Substring(ptr, i - ptr);
                try {
                    int code = System.Convert.ToInt32(codeString, 16);
                    sb.Append((char)code);
                } catch { }
            }
        }

        return sb.ToString();
    }

    //---------------------------------------------------------------------------
    private static bool isHexSymbol(char c) {
        if (c >= '0' && c <= '9') {
            return true;
        }
        if (c >= 'a' && c <= 'f') {
            return true;
        }
        if (c >= 'A' && c <= 'F') {
            return true;
        }
        return false;
    }

    //---------------------------------------------------------------------------
    private static string DecodeString2(string str) {
        if (string.IsNullOrEmpty(str)) {
            return string.Empty;
        }

        StringBuilder sb = new StringBuilder(str.Length);

        for (int i = 0; i < str.Length; i++) {
            char c = str[i];
            if (c != '\\') {
                sb.Append(c);
                continue;
            }
            if (i + 4 >= str.Length) {
                break;
            }
            if (str[i] == '\\' && str[i + 1] == 'u') {
                i += 2;
                int ptr = i;
                while (i < str.Length && isHexSymbol(str[i])) {
                    i++;
                }
                if (i >= str.Length) {
                    break;
                }
                string codeString = str.Substring(ptr, i - ptr);
                i--;
                try {
                    int code = System.Convert.ToInt32(codeString, 16);
                    sb.Append((char)code);
                } catch { }
            }
        }

        return sb.ToString();
    }

    //---------------------------------------------------------------------------
    private static void LogRequestError(WWW request) {
        if (string.IsNullOrEmpty(request.error)) {
            return;
        }

        StringBuilder sb = new StringBuilder();

        if (request.responseHeaders != null) {
            foreach (KeyValuePair<string, string> keyValue in request.responseHeaders) {
                sb.Append(keyValue.Key);
                sb.Append("=");
                sb.Append(keyValue.Value);
                sb.Append("| ");
            }
        }
    }

    //---------------------------------------------------------------------------
    private void SetFacebookManagerMessage([LocalizationTag("OptionsFacebookMessage")] IgLocalizationTag strId) {
        // Only records the tag. Callers decide whether to broadcast a state change afterwards.
        errorMessage = strId;
    }
}

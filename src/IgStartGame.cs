using System;
using System.Text;
using System.Collections;
using UnityEngine;
using UI4;


public class IgStartGame : MonoBehaviour
{
	[ResourcePrefab]
	private static readonly string settingsPrefabPath = "Prefabs/UI/SteamStart";

	private const float resourcesProgressPart = 0.7f;
    public UIPanel dialog;
    public AudioSource sound;
    public GameObject loadingUIPrefab;
    public GameObject loadingUIMobilePrefab;
	public GameObject messageBoxPrefab;
    public GameObject cloudDialogPrefab;
    public GameObject cloudDialogMobilePrefab;
    private bool pressed = false;
    private float initialLoadingProgress = 0.0f;
    private bool needRestoreLoadingUI = false;
    private int startCounter = 4;
    private bool bigPictureMode = false;

    private static IgLocalizationTag errorLicenseTitle = IgLocTag.GUI_NOINTERNET_TITLE;

	private static IgLocalizationTag errorLicenseText = IgLocTag.GUI_ERROR_LICENSE_CHECK;



    private class IgFetchOBBProgress : IgProgress
    {
        public float progress
        {
            get
            {
                return GooglePlayDownloader.fetchOBBProgress;
            }
        }

        public bool isDone
        {
            get
            {
                return GooglePlayDownloader.fetchOBBState == GooglePlayDownloader.FetchOBBState.Success;
            }
        }
    }

    private void Awake()
    {
        IgDebugReport.Init();
		IgSingletonClassic<IgWindows>.i.DisableFrame();
		IgSingletonClassic<IgGameOptions>.i.lockControlFPS.Lock(this);
		if (IgSingletonMonoBehaviourAuto<IgApp>.i.isProcessQuitting)
		{
			return;
		}
        IgApp.SkipDefaultStart();
        CreateRadicalRoutineHelper();
    }

    private void CreateRadicalRoutineHelper()
    {
        var go = new GameObject("Radical Routine Helper");
        go.AddComponent<RadicalRoutineHelper>();
    }

    private void OnDestroy()
    {
		IgSingletonClassic<IgGameOptions>.i.lockControlFPS.Unlock(this);
    }

    private void Start()
    {
        if (IgSingletonMonoBehaviourAuto<IgApp>.i.isProcessQuitting)
        {
            IgUtils.DestroyInstatiationSource(loadingUIPrefab, true);
            IgUtils.DestroyInstatiationSource(loadingUIMobilePrefab, true);
            IgUtils.DestroyInstatiationSource(messageBoxPrefab, true);
            IgUtils.DestroyInstatiationSource(cloudDialogPrefab, true);
            IgUtils.DestroyInstatiationSource(cloudDialogMobilePrefab, true);
            Destroy(dialog.gameObject);
            Destroy(gameObject);
            return;
        }

        IgSingletonClassic<IgGameOptions>.Instantiate();
        IgSingletonClassic<IgLocalization>.Instantiate();
        InstantiateProfile();
        if (IgSingletonMonoBehaviour<EventSystemExtensions>.isInstantiated)
        {
            IgSingletonMonoBehaviour<EventSystemExtensions>.i.LockInput(IgSingletonMonoBehaviour<EventSystemExtensions>.i, string.Empty);
        }
        StartCoroutine(GameStart());
    }

    private void Update()
    {
        if (startCounter == 0)
        {
            return;
        }
        startCounter--;
        if (startCounter > 0)
        {
            return;
        }
    }

    private void CreateLoadingUI()
    {
        if (IgSingletonClassic<IgGameOptions>.i.IsMobileGUIMode)
        {
            IgLoadingUI.Create(loadingUIMobilePrefab);
        }
        else
        {
            IgLoadingUI.Create(loadingUIPrefab);
        }
    }

	private void CreateMessageBox()
	{
		IgMessageBoxDialog.Create(messageBoxPrefab);
	}

    private void CreateRestoreDialog()
    {
        if (IgSingletonClassic<IgGameOptions>.i.IsMobileGUIMode)
        {
            IgCloudRestoreDialog.Create(cloudDialogMobilePrefab);
        }
        else
        {
            IgCloudRestoreDialog.Create(cloudDialogPrefab);
        }
    }

    private static void InstantiateProfile()
    {
        IgSingletonClassic<IgPlayerProfile>.Instantiate();
        if (IgEnergyManager.isAvailable)
        {
            IgSingletonClassic<IgEnergyManager>.Instantiate();
        }
        IgSingletonClassic<IgUpdater>.i.Request();
    }

    private IEnumerator GameStart()
    {
        var licensed = false;
        yield return StartCoroutine(IgGoogleLicenseVerification.CheckLicense(IgAppSettings.GetSettingsString("androidAPIKey"), x => licensed = x));
        if (licensed == false)
        {
            var pressButton = false;
            IgUtils.SystemMessageBoxOK(IgSingletonClassic<IgLocalization>.i.GetString(errorLicenseTitle), IgSingletonClassic<IgLocalization>.i.GetString(errorLicenseText), this,
                delegate () { pressButton = true; }
            );
            while (!pressButton)
                yield return null;

            IgSingletonMonoBehaviourAuto<IgApp>.i.Quit();
            yield break;
        }

        var login = IgSocialGameServiceHelper.LoginOnStart();
        while (!login.isDone)
        {
            yield return null;
        }
        CreateLoadingUI();
		CreateMessageBox();
        IgLoadingUI.i.SwitchArtMode(true, true);

#if UNITY_IPHONE
        // IgStartGame вызывается в самом начале игры,
        // поэтому, _на_ _данный_ _момент_ считаем его началом новой сессии.
        // (Инициализация, предзагрузка ресурсов и сама сессия,
        // собсно, еще должны начаться, но они начинаются после этой инициализации.)
        GFLog.Init();
		GFLog.SendGameEvents();
#endif

        IgStatistics.StartSession();
        IgStatistics.SendInstallEvent();

        IgGameCloud.Init();

        yield return StartCoroutine(LoadingResources());
    }

    private void RestartGame()
    {
        GooglePlayDownloader.RemoveOBB(true);
        StartCoroutine(LoadingResources());
    }

    private IEnumerator LoadingResources()
    {
        IgDLC.InstallDLCs();

        IgApp.i.InitResources();

        if (IgResources.i.useBundles)
        {
            IgLoadingUI.i.SetProgressVisible(true, true);
        }

		var showBundleLoading = false;
		while (!IgResources.i.isObbLoaded)
        {
            var state = GooglePlayDownloader.fetchOBBState;
            if (!showBundleLoading && state != GooglePlayDownloader.FetchOBBState.NoFetch && state != GooglePlayDownloader.FetchOBBState.Success)
            {
                showBundleLoading = true;
                IgLoadingUI.i.ShowBundleLoading(OnBundleLoadingButton);
                IgLoadingUI.i.Setup(new IgFetchOBBProgress(), 0);
            }
            if (showBundleLoading)
            {
                IgLoadingUI.i.SetupBundleLoadingButton(IgLoadingUI.BundleLoadingButtonTag(state));
                IgLoadingUI.i.SetupBundleLoadingState(GooglePlayDownloader.GetStateString());
            }
            yield return null;
        }
        if (showBundleLoading)
        {
            IgLoadingUI.i.DismissBundleLoading();
            while (IgLoadingUI.i.IsBundleLoading())
            {
                yield return null;
            }
        }

        if (IgResources.i.useBundles)
        {
            IgLoadingUI.i.Setup(null, 0);
            IgLoadingUI.i.SetProgressVisible(true, true);
        }

        while (startCounter > 0)
		{
            yield return null;
        }
        StartCoroutine( ProgressResourcesInitialize() );

        while (!IgResources.i.isReady)
            yield return null;

        if (IgResources.i.isError)
        {
            Action restartButton = null;
            if (IgResources.i.useBundles && IgResources.i.isObbError)
			{
				restartButton = RestartGame;
			}
            IgLoadingUI.i.ShowGameDataError(restartButton);
            yield break;
        }

        needRestoreLoadingUI = false;
        if (!IgPlayerProfile.i.wasSuccessLoaded)
            yield return StartCoroutine(ProfileRestoreDialog());

        int tries = IgGame.CheckCanContinueGame() ? IgGame.GetContinueGameTries() : -1;
		if (tries > 0)
        {
            if (!needRestoreLoadingUI)
                IgLoadingUI.i.Dismiss();
            dialog.BringIn();
            IgGUIManager.PlayGUIAudioSource(sound);
        }
        else
        {
            if (needRestoreLoadingUI)
            {
                IgLoadingUI.i.BringIn(null);
                do
                {
                    yield return null;
                }
                while (IgLoadingUI.i.panel.IsTransitioning);
            }
            if (tries == 0)
            {
                string scene;
                string mission;
                IgGame.ContinueGameLoad(initialLoadingProgress, out scene, out mission);
                IgLoadingUI.i.SetTips(null);
            }
            else
            {
                IgMissionLoader.LoadMainMenuImmediately(initialLoadingProgress);
            }
        }
    }

    private void OnBundleLoadingButton()
    {
        switch (GooglePlayDownloader.fetchOBBState)
        {
            case GooglePlayDownloader.FetchOBBState.Processing:
                GooglePlayDownloader.PauseDownload(true);
                break;
            case GooglePlayDownloader.FetchOBBState.Paused:
                GooglePlayDownloader.PauseDownload(false);
                break;
            case GooglePlayDownloader.FetchOBBState.Fail:
                GooglePlayDownloader.RetryFetchOBB();
                IgLoadingUI.i.Setup(new IgFetchOBBProgress(), 0);
                break;
        }
    }

    private IEnumerator ProgressResourcesInitialize()
    {
        var waitTime = Time.realtimeSinceStartup + 2.0f;
        while (Time.realtimeSinceStartup < waitTime)
        {
            if (IgResources.i.isReady)
                yield break;
            if (IgResources.i.isCaching)
                break;
            yield return null;
        }

        var progressSet = false;
        var cachingSet = false;
        while (!IgResources.i.isReady)
        {
            if (!progressSet && IgLoadingUI.isInstantiated && IgLoadingUI.i.isActive && !IgLoadingUI.i.isTransition)
            {
                var progress = IgResources.i.loadingProgress;
                if (progress != null)
                {
                    progressSet = true;
                    IgLoadingUI.i.Setup(new IgProgressRange(progress, 0, resourcesProgressPart), 0);
                    initialLoadingProgress = resourcesProgressPart;
                }
            }

            if (cachingSet != IgResources.i.isCaching)
            {
                cachingSet = IgResources.i.isCaching;
                IgLoadingUI.i.SetCaching(cachingSet);
            }

            yield return null;
        }
        if (cachingSet)
            IgLoadingUI.i.SetCaching(false);
    }

    public void OnMainMenu()
    {
        if (!pressed)
        {
            pressed = true;
            Invoke("MainMenu", 0.5f);
        }
    }

    private void MainMenu()
    {
        dialog.Dismiss();
        IgLoadingUI.i.onBroughtIn += delegate ()
        {
            IgGame.SuccessTryContinueGame();
            IgGame.ClearContinueGame();
            IgMissionLoader.LoadMainMenuImmediately(0);
        };
        IgLoadingUI.i.BringIn(null);
    }

    public void OnContinue()
    {
        if (!pressed)
        {
            pressed = true;
            Invoke("Continue", 0.5f);
        }
    }

    private void Continue()
    {
        dialog.Dismiss();
        IgLoadingUI.i.onBroughtIn += delegate ()
        {
            string scene;
            string mission;
            IgGame.ContinueGameLoad(0, out scene, out mission);
            IgLoadingUI.i.SetTips(null);
        };
        IgLoadingUI.i.BringIn(null);
    }

    IEnumerator ShowUpdateInfo()
    {
        string[] ids = null;

        foreach (var nfo in IgMessageBoxDialog.i.informations)
        {
            var id = nfo.id;
            if (id.StartsWith("UPD_", StringComparison.InvariantCultureIgnoreCase))
            {
                int ver = -1;
                if (IgBuildSettings.ParseBundleVersion(id.Substring("UPD_".Length).Replace('_', '.'), ref ver))
                {
                    if (ver > IgPlayerProfile.i.bundleVersionAtStart && ver <= IgBuildSettings.bundleVersionNumber)
                    {
                        IgUtils.ArrayAppend(ref ids, nfo.id);
                    }
                }
            }
        }

        if (ids != null)
        {
            HideLoadingUI();
            while (IgMessageBoxDialog.instance.IsShow)
            {
                yield return null;
            }

            var cont = false;
            IgMessageBoxDialog.instance.ShowInfoRegim(
                () =>
                {
                    cont = true;
                },
                ids);

            while (!cont)
            {
                yield return null;
            }
        }
    }

    IEnumerator ShowConversionInfo()
    {
        HideLoadingUI();
        while (IgMessageBoxDialog.instance.IsShow)
        {
            yield return null;
        }
        var text = new IgLocString(IgLocTag.GUI_GEMS_CONVERSION, IgPlayerProfile.i.gemsConversion.gems, IgPlayerProfile.i.gemsConversion.money);
        var cont = false;
        IgMessageBoxDialog.instance.Show(
            IgLocalizationTag.space,
            text,
            IgLocTag.GUI_CONTINUE,
            IgLocTag._TECHNICAL_SPACE,
            () =>
            {
                cont = true;
            }, null, true, 1);
        while (!cont)
        {
            yield return null;
        }
    }

    IEnumerator ShowSettings()
    {
        var go = IgResources.i.Instantiate(settingsPrefabPath, Vector3.zero, Quaternion.identity);
        var screen = go.GetComponent<IgSteamStartScreen>();
        screen.Init(bigPictureMode);
        while (!screen.isFinished)
        {
            yield return null;
        }
        var mode = screen.gameMode;

        yield return null;
        yield return new WaitForEndOfFrame();
        IgUtils.SafeDestroy(ref go);

        IgGameMode.SetGameMode(mode);
    }

    private void HideLoadingUI()
    {
        if (!needRestoreLoadingUI)
        {
            IgLoadingUI.i.Dismiss();
            needRestoreLoadingUI = true;
        }
    }

    private IEnumerator ProfileRestoreDialog()
    {
        if (!IgCloudManager.isCloudServicePresent)
        {
            IgGameCloud.ResetProfileData();
            yield break;
        }
        HideLoadingUI();
        CreateRestoreDialog();
        yield return StartCoroutine(IgGameCloud.ProfileRestoreDialog());
    }
}

/*
 * Keeps one persistent application object that starts services, advances a game clock and drives
 * periodic callbacks, scene loading and shutdown. Awake registers serialization, runs startup
 * checks and schedules any pulses already present. Start attaches memory management and the audio
 * listener, and starts resource initialization once per process. Each Update first finishes a
 * completed level load, then, unless the level serializer is deserializing, raises onUpdate,
 * advances gameTimeCounter and fires due pulses. Quitting goes through QuitImpl, which cancels the
 * system quit and runs a coroutine bounded to ten seconds before calling Application.Quit again
 * with allowQuitting already set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Основной yнтерфейс игры
/// верхний уровень иерархии объектов
/// </summary>
public class IgApp : IgSingletonMonoBehaviourAuto<IgApp>
{
	/// <summary>
	/// Name of the last scene loaded non-additively; Awake sets it to the starting scene, and
	/// LoadLevelAsync updates it only for the main scene, never for additive geometry.
	/// </summary>
	private String lastLoadedLevel = String.Empty;
	/// <summary>
	/// Update polls this operation; once it reports isDone, Update clears it and runs onLoadedLevel
	/// a single time.
	/// </summary>
	private AsyncOperation currentLoadingLevel;
	/// <summary>
	/// LoadLevelAsync sets this only for the last scene of a batch and clears it for every other
	/// scene.
	/// </summary>
	private Action onLoadedLevel;

	/// <summary>
	/// One periodic callback: action receives the time elapsed since its last call, and nextTime is
	/// the game-clock time of its next call. staticTarget marks a delegate to a static method,
	/// whose null Target must not be taken as a destroyed owner.
	/// </summary>
	sealed class Pulse
	{
		public Action<float> action;
		public float period;
		public float nextTime;
		public bool staticTarget;
	}
	/// <summary>
	/// Pulses in insertion order; entries whose action was cleared or whose target is gone are
	/// unlinked during the Update scan.
	/// </summary>
	LinkedList<Pulse> pulses = new LinkedList<Pulse>();
	
	public event Action<bool> onFocus;
	public event Action<bool> onPause;
	public event Action onQuit;
	public event Action onUpdate;

	/// <summary>
	/// Sums Time.deltaTime in a double, and only on frames that pass the deserialization check, so
	/// the game clock stands still while a level is being restored.
	/// </summary>
	private double gameTimeCounter;
	
	private GameObject audioListener;
	
	/// <summary>
	/// Static, so only the first IgApp of the process opens the statistics session and initializes
	/// resources; SkipDefaultStart clears it beforehand.
	/// </summary>
	static private bool needDefaultStart = true;

	/// <summary>
	/// Set once ProcessQuit has run; from then on QuitImpl neither cancels a quit nor raises onQuit
	/// again.
	/// </summary>
	private bool allowQuitting;
	/// <summary>
	/// True while DelayedQuit runs, so repeated quit requests do not start a second coroutine.
	/// </summary>
	private bool processQuitting;

	public String loadedLevelName
	{
		get { return lastLoadedLevel; }
	}
	
	public float gameTime
	{
		get { return (float)gameTimeCounter; }
	}
	
	public override bool Awake()
	{
        // All further setup is skipped when the base singleton Awake returns false.
        if (!base.Awake())
            return false;

        Serialization.UnitySerializer.RegisterSerializationAssembly(typeof(IgApp).GetAssembly());
        LevelSerializer.LevelData.saveGameVersion = IgUpdater.GetSaveGameVersion();

		IgDebugReport.Init();

        // A failed executable signature check ends the application before any further
        // initialization.
        if (!IgSign.CheckExecutableSign())
        {
            Application.Quit();
            return false;
        }

		if (!IgAppStatic.StartSteam())
			return false;

        StoreScreenSettings(Screen.width, Screen.height, Screen.fullScreen);
        
		InitProcessURL();

		IgAppStatic.LogEncription();

		lastLoadedLevel = Application.loadedLevelName;

		Application.targetFrameRate = 60;
		// Keeps the device screen from dimming or sleeping while the game runs.
		Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;

		Application.backgroundLoadingPriority = ThreadPriority.High;

		Util.DontDestroyOnLoad(gameObject);

		// Each pulse gets a random first due time in [now, now + period), so pulses with equal
		// periods do not all fire on the same frame. updateTime becomes the smallest of these due
		// times, or float.MaxValue when there are no pulses.
		var _gameTime = gameTime;
		updateTime = float.MaxValue;
		// объявим импульсы асинхронно,
		// чтобы сначала обсчитать их
		foreach (var pulse in pulses)
		{
			pulse.nextTime = _gameTime + UnityEngine.Random.Range(0.0f, pulse.period);

			if (updateTime > pulse.nextTime)
				updateTime = pulse.nextTime;
		}

		IgAppStatic.EncriptionLevelSerializer();

		return true;
	}
	void Start()
	{
        gameObject.AddComponent<IgMemoryManager>();

		// The listener is created at the origin only if SetupListener has not already been called.
		if (audioListener == null)
			SetupListener(Vector3.zero, Quaternion.identity);

		if (needDefaultStart)
		{
            needDefaultStart = false;
            
            IgStatistics.StartSession();
            InitResources();
		}
	}

    public static void SkipDefaultStart()
    {
        needDefaultStart = false;
    }

	public void InitResources()
	{
		StartCoroutine(InitializeResources());
	}

	/// <summary>
	/// Runs bundle initialization and then DLC initialization as nested coroutines, one after the
	/// other; the preload singleton is created only when IgResources reports no error.
	/// </summary>
	IEnumerator InitializeResources()
	{
		yield return StartCoroutine(IgSingletonClassic<IgResources>.i.InitializeBundles());

		yield return StartCoroutine(IgSingletonClassic<IgResources>.i.InitializeDLC(this));

		if (!IgSingletonClassic<IgResources>.i.isError)
		{
			IgSingletonClassic<IgPreload>.Instantiate();
		}
	}

	public void InvokeAction(Action a)
	{
		if (a == null)
			return;

		// вызовем действие в меню на следующем обновлении
		StartCoroutine(InvokeActionImpl(a));
	}

	static IEnumerator InvokeActionImpl(Action a)
	{
		// The null yield waits one frame, so the action runs on a later frame and outside the
		// caller's stack.
		yield return null;

		a();
	}

	void Update()
	{
		// This check comes before the deserialization return, so a finished scene load still gets
		// its callback while a level is being restored.
		if (currentLoadingLevel != null && currentLoadingLevel.isDone)
		{
			currentLoadingLevel = null;
			if (onLoadedLevel != null)
			{
				onLoadedLevel();
				onLoadedLevel = null;
			}
		}

        // While deserializing, onUpdate, the game clock and all pulses are frozen for this frame.
        if(LevelSerializer.IsDeserializing)
            return;

		if (onUpdate != null)
			onUpdate();

		gameTimeCounter += Time.deltaTime;
        
        var gt = gameTime;
		// updateTime holds the earliest nextTime of all live pulses, so on most frames this
		// comparison is the only pulse work. The scan resets it and rebuilds it from the pulses
		// that remain.
		if (gt >= updateTime)
		{
			updateTime = float.MaxValue;
			var current = pulses.First;
			while (current != null)
			{
				// Next is read before a possible Remove, because removing a node detaches it and
				// clears its links.
				var next = current.Next;
				var pulse = current.Value;

				if (pulse.action != null && (pulse.action.Target != null || pulse.staticTarget)) // если локальная функция уже удалилась
				{
					// A pulse is dropped once RemovePulse has cleared its action, or once an
					// instance delegate's Target is null; delegates to static methods are kept
					// through staticTarget.
					if (gt >= pulse.nextTime)
					{
						// The callback gets the period plus its lateness: period 2, nextTime 10
						// and gt 10.5 give dt 2.5. The loop then skips every missed step, so with
						// gt 17 nextTime moves 10, 12, 14, 16, 18 and the callback still fires
						// only once.
						Action(pulse.action, pulse.period + (gt - pulse.nextTime));
						while (gt >= pulse.nextTime)
							pulse.nextTime += pulse.period;
					}

					if (updateTime > pulse.nextTime)
						updateTime = pulse.nextTime;
				}
				else
					pulses.Remove(current);

				current = next;
			}
		}
	}
	
	void LateUpdate()
	{
		ScreenResizeUpdater.UpdateScreenSize();
	}

    static void Action(Action<float> _act, float _dt)
	{
		_act(_dt);
	}

	public void AddPulse(Action<float> action, float period)
	{
		// action must not be null, because its Target is read here to set staticTarget; the first
		// call falls at a random point within one period.
		var pulse = new Pulse { action = action, period = period, nextTime = gameTime + UnityEngine.Random.Range(0.0f, period), staticTarget = action.Target == null };
		pulses.AddLast(pulse);
		// Lowering updateTime lets Update notice a pulse that comes due before every existing one.
		if (updateTime > pulse.nextTime)
			updateTime = pulse.nextTime;
	}

	public void RemovePulse(Action<float> action)
	{
		// Every pulse whose delegate equals action is cleared rather than unlinked, so the list is
		// not changed here while Update may be iterating over it.
		foreach (var pulse in pulses)
			if (pulse.action == action)
				pulse.action = null; // Update уберёт его из списка
	}

    void OnApplicationPause(bool p)
    {
        if (onPause != null)
            onPause(p);

        // The data store is flushed only on pause and only after the onPause listeners, including
        // OnShowURL, have run.
        if (p)
            IgDataStore.Flush();
    }

    void OnApplicationFocus(bool f)
    {
        if (f)
            RestoreFullscreenAfterOpenURL();

        if (onFocus != null)
            onFocus(f);
    }

    /// <summary>
    /// Завершается ли процесс выхода из игры
    /// </summary>
    public bool isProcessQuitting { get { return processQuitting; } }

    /// <summary>
    /// Отлавливаем системный выход из игры
    /// </summary>
    void OnApplicationQuit()
    {
        // A system-initiated quit passes true, which lets QuitImpl cancel it.
        QuitImpl(true);
    }

    public void Quit()
    {
        QuitImpl(false);
    }

    private void QuitImpl(bool onAppQuit)
    {
        // Every camera is disabled first, so nothing more is rendered while shutdown work runs.
        Camera[] cams = Camera.allCameras;
        if (cams != null && cams.Length > 0)
        {
            for (int i = 0; i < cams.Length; i++)
            {
                if (cams[i] == null || cams[i].gameObject == null)
                    continue;

                cams[i].enabled = false;
            }
        }

        if (needDelayedQuit)
        {
            // Until allowQuitting is set, a system quit is cancelled and DelayedQuit starts once.
            // When DelayedQuit later calls ProcessQuit, allowQuitting becomes true, so its own
            // Application.Quit call and any later quit request go through without being cancelled.
            if (!allowQuitting)
            {
                if (onAppQuit)
                    Application.CancelQuit();

                if (!processQuitting)
                {
                    processQuitting = true;
                    StartCoroutine(DelayedQuit());
                }
            }
        }
        else
        {
            if (!allowQuitting)
                IgGameMode.ProcessQuit();

            // For a system quit, callQuit is false because the application is already quitting.
            ProcessQuit(!onAppQuit);
        }
    }

    void ProcessQuit(bool callQuit)
    {
        if (!allowQuitting)
        {
            // onQuit fires only on the first call; allowQuitting then stays true for the rest of
            // the run.
            if (onQuit != null)
                onQuit();
        }

        allowQuitting = true;

        if (callQuit)
        {
            Application.Quit();
        }
    }

    IEnumerator DelayedQuit()
    {
        // Game-mode quit handling runs first, then the bounded wait for pending work, and only
        // then the real quit.
        IgGameMode.ProcessQuit();

        yield return StartCoroutine(DelayedQuitImplementation());

        ProcessQuit(true);
    }

    static bool needDelayedQuit
    {
        get { return true; }
    }

    static IEnumerator DelayedQuitImplementation()
    {
        float endTime = Time.realtimeSinceStartup + 10; // не более 10 секунд
        IgCoroutine unload = new IgCoroutine(IgResources.UnloadOnExit());
        while (Time.realtimeSinceStartup < endTime)
        {
            // Because || short-circuits, the unload coroutine advances one step only on frames
            // where statistics are idle. The wait ends when statistics, unloading and cloud work
            // are all idle, or at the deadline.
            var active = IgStatistics.IsProcessing();
            active = active || unload.Process();

            if (!active && !IgCloudManager.isProcessing)
                break;

            yield return null;
        }
    }

    /// <summary>
    /// Асинхронная загрузка уровня и дополнительной геометрии.
    /// Если название уровня задано, то он загружается первым,
    /// а геометрия догружается к нему.
    /// </summary>
    /// <param name="name">Название уровня</param>
    /// <param name="geometry">Названия дополнительно загружаемых сцен</param>
    /// <param name="onFinish">Вызывается по окончании загрузки</param>
    /// <returns>Возвращает прогресс загрузки уровня</returns>
    public IgProgress LoadLevelAsync(String name, String[] geometry, Action<bool> onFinish)
    {
        // A null name means only additive geometry is loaded into the current scene.
        var fullLoadMode = (name != null);

        // With a null name and no geometry, count is 0, only the asset unload runs, and onFinish
        // is never called.
        int count = geometry == null ? 0 : geometry.Length;
        if (fullLoadMode)
            ++count;

        // Slot 0 always unloads unused assets; the other slots are factories, so no scene load
        // starts here. For name "A" and geometry ["B","C"], count is 3 and the slots are unload, A
        // single, B additive and C additive, with onFinish attached to C.
        var all = new Func<IgProgress>[count+1];
        int ind = 0;
        all[ind++] = () => new IgAsyncOperationProgress(Resources.UnloadUnusedAssets());

        bool wasError = false;

        for (int i = 0; i < count; i++)
        {
            // These locals are declared inside the loop, so each lambda captures its own newLevel,
            // lastID and sceneName.
            bool newLevel = (i == 0 && fullLoadMode);
            bool lastID = (i == count - 1);
            var sceneName = newLevel ? name : geometry[fullLoadMode ? i - 1 : i];

            all[ind++] = () => {
                // wasError is shared by all factories: once one scene fails to start,
                // onFinish(false) has been called and every later factory returns null without
                // loading.
                if (wasError)
                    return null;


                // A new load may start only after the previous one has finished; Update clears
                // currentLoadingLevel when it completes.
                IgUtils.Assert(currentLoadingLevel == null || currentLoadingLevel.isDone);
                var curLoading = !newLevel ?
                    Application.LoadLevelAdditiveAsync(sceneName) :
                    Application.LoadLevelAsync(sceneName);

                if (curLoading == null)
                {
                    wasError = true;

                    if (onFinish != null)
                        onFinish(false);
                        
                    return null;
                }

                currentLoadingLevel = curLoading;

                // Success is reported only for the last scene, and Update calls it once that
                // operation is done.
                if (lastID && onFinish != null)
                    onLoadedLevel = () => { onFinish(true); };
                else
                    onLoadedLevel = null;

                if (newLevel)
                    lastLoadedLevel = sceneName;

                return new IgAsyncOperationProgress(curLoading);
            };
        }

        IgUtils.Assert(ind == all.Length);

        return new IgProgressCombine(all);
    }
    
    public static void Vibrate()
    {
        IgAppStatic.Vibrate();
    }
    
    public void EmergencyQuit()
    {
    }
    
    /// <summary>
    /// Quits once cloud work finishes or the deadline passes, without raising onQuit or waiting for
    /// statistics or resource unloading.
    /// </summary>
    public static IEnumerator EmergencyQuitProcess()
    {
        float endTime = Time.realtimeSinceStartup + 10; // не более 10 секунд
        while (Time.realtimeSinceStartup < endTime)
        {
            if (!IgCloudManager.isProcessing)
                break;

            yield return null;
        }

        Application.Quit();
    }
	
    public void RegisterLogCallback(Application.LogCallback callback)
	{
		// Callbacks accumulate on the private event; HandleLog is registered again on each call
		// and forwards every log message to all of them.
		logCallback += callback;
		Application.RegisterLogCallback(HandleLog);
	}
	
	void HandleLog(string logString, string stackTrace, LogType type)
	{
		if (logCallback != null)
			logCallback(logString, stackTrace, type);
	}
	
	private event Application.LogCallback logCallback;
	
    public void SetupListener(Vector3 position, Quaternion rotation)
	{
		// The listener object is created once, hidden, and parented to this persistent object so
		// it survives scene loads; later calls only move it.
		if (audioListener == null)
		{
			audioListener = new GameObject("Listener");
			audioListener.hideFlags |= HideFlags.HideInHierarchy;
			audioListener.transform.parent = transform;
			audioListener.AddComponent<AudioListener>();
		}
		
		audioListener.transform.position = position;
		audioListener.transform.rotation = rotation;
	}
	
	public static bool isDemoVersion
	{
		get { return false; }
	}
	
	public bool IsURLProcessing()
	{
		return processingURL || processingOverlayURL;
	}
	
	private void InitProcessURL()
	{
		// OnShowURL is hooked to onPause, so the processingURL flag set when a URL is opened is
		// cleared when the application resumes.
		onPause += OnShowURL;
	}
	
    static bool canOpenSocialURLInOverlay
    {
        get
        {
			return true;
        }
    }
    
	public bool OpenSocialURL(String url)
	{
		return OpenURLImpl(url, canOpenSocialURLInOverlay);
	}
	
	public bool OpenURL(String url)
	{
		return OpenURLImpl(url, true);
	}
	
	bool OpenURLImpl(String url, bool canOpenInOverlay)
	{
        // On Android, the result comes from the static openURL method of a Java helper class.
        // Elsewhere, Application.OpenURL is called, processingURL is set and true is returned.
        if (Application.platform == RuntimePlatform.Android)
        {
			using (var jtools = new AndroidJavaClass("ru.dalvivio.Tools"))
				return jtools.CallStatic<bool>("openURL", new object[] { url });
        }
		else
		{
			processingURL = true;
			Application.OpenURL(url);
			return true;
		}
	}

	void OnShowOverlay(bool p)
	{
		if (!p && processingOverlayURL)
		{
			processingOverlayURL = false;
		}
	}
	
	void OnShowURL(bool p)
	{
		if (!p && processingURL)
		{
			processingURL = false;
		}
	}
	
	void RestoreFullscreenAfterOpenURL()
	{
		
	}
	
	public void SetResolution(int width, int height, bool fullscreen)
	{		
		Screen.SetResolution(width, height, fullscreen);

        StoreScreenSettings(width, height, fullscreen);
	}

    void StoreScreenSettings(int width, int height, bool fullscreen)
    {
    }

    void CheckAndRestoreResolution()
    {
    }

	public static bool AppIsAltered()
	{
		// True only where Unity can check genuineness and it reports the build as modified.
		return Application.genuineCheckAvailable && !Application.genuine;
	}

	public static bool canUse
	{
		get { return true; }
    }

    /// <summary>
    /// Earliest due time across all pulses; float.MaxValue means none are scheduled.
    /// </summary>
    float updateTime;

    private bool processingURL;
    private bool processingOverlayURL;
}

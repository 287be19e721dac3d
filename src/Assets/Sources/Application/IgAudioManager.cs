/*
 * Plays one-shot sound effects and a background music loop chosen by TypeSound, loading and
 * unloading music clips on demand. Start, which every Play calls lazily, creates two AudioSources:
 * aSource for music, which ignores the listener volume and follows VolumeLevel, and smallSource
 * for effects, which follows AudioListener.volume set from the sfx option. LoadList builds one
 * Track array per TypeSound value from a JSON resource, filtered by the musicTracks setting.
 * Play(TypeSound, ...) either starts AudioCoroutine or asks it to fade. The coroutine polls about
 * once a second, fades out on a change, unloads the old clip, loads a random new one and plays it
 * until isPlaying is cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class IgAudioManager : IgSingletonMonoBehaviourAuto<IgAudioManager>
{
    /// <summary>
    /// Тип звука (список данных)
    /// </summary>
    public TypeSound SoundType { get; private set; }
    /// <summary>
    /// Тип следующего звука (список данных)
    /// </summary>
    private TypeSound NextSoundType { get; set; }

    /// <summary>
    /// Включен ли общий звуковой цикл
    /// </summary>
    public bool isPlaying { get; private set; }

    private AudioSource aSource;
    private AudioSource smallSource;
        
    private bool wasStarted = false;
    
    /// <summary>
    /// Общий уровень громкости музыки
    /// </summary>
    private float _volumeLevel = 1.0f;
    /// <summary>
    /// Setting this applies the value to the music source at once if it exists; Start calls
    /// setMusicVolume after creating aSource, so the option is applied there.
    /// </summary>
    public float VolumeLevel
    {
        get
        {
            return _volumeLevel;
        }

        private set
        {
            _volumeLevel = value;
            if (aSource != null)
                aSource.volume = _volumeLevel;
        }
    }

    /// <summary>
    /// Maps the option's sfxVolume from [min, max] to [0, 1]: with min 0 and max 10, a value of 5
    /// gives 0.5.
    /// </summary>
    public float SfxLevel
    {
        get
        {
            return (float)(IgSingletonClassic<IgGameOptions>.instance.sfxVolume - IgSingletonClassic<IgGameOptions>.instance.sfxVolumeMin) /
                (float)(IgSingletonClassic<IgGameOptions>.instance.sfxVolumeMax - IgSingletonClassic<IgGameOptions>.instance.sfxVolumeMin);
        }
    }
    
    public void setMusicVolume(int newlev)
    {
        // Same linear mapping as SfxLevel, using the music bounds; the VolumeLevel setter then
        // pushes the result to aSource.
        VolumeLevel = (float)(newlev - IgSingletonClassic<IgGameOptions>.instance.musicVolumeMin) /
        (float)(IgSingletonClassic<IgGameOptions>.instance.musicVolumeMax - IgSingletonClassic<IgGameOptions>.instance.musicVolumeMin);
    }

    public void setSfxVolume(int newlev)
    {
        // The effects level goes to the global AudioListener, which aSource ignores, so it scales
        // smallSource and every other source but not the music.
        AudioListener.volume = (float)(newlev - IgSingletonClassic<IgGameOptions>.instance.sfxVolumeMin) /
            (float)(IgSingletonClassic<IgGameOptions>.instance.sfxVolumeMax - IgSingletonClassic<IgGameOptions>.instance.sfxVolumeMin);
    }
	
	public void Start()
	{
        // Guards against running twice, since the Play overloads call Start directly when invoked
        // before Unity's own Start.
        if (wasStarted)
            return;

        wasStarted = true;
        
        // Reseeds Unity's global random generator from this object's hash code.
        UnityEngine.Random.seed = GetHashCode();
		Util.DontDestroyOnLoad(gameObject);

        aSource = gameObject.AddComponent("AudioSource") as AudioSource;
		aSource.loop = false;
		aSource.playOnAwake = false;
		aSource.priority = 128;
		aSource.pan = 0.0f;
		// Music is excluded from AudioListener.volume, so the sfx setting never changes it.
		aSource.ignoreListenerVolume = true;

        smallSource = gameObject.AddComponent("AudioSource") as AudioSource;
        smallSource.loop = false;
        smallSource.playOnAwake = false;
        smallSource.priority = 128;
        smallSource.pan = 0.0f;
        smallSource.ignoreListenerVolume = false;
        smallSource.volume = 1.0f;

        setMusicVolume(IgSingletonClassic<IgGameOptions>.instance.musicVolume);
        setSfxVolume(IgSingletonClassic<IgGameOptions>.instance.sfxVolume);

		LoadList();

        isPlaying = false;
	}
	
    /// <summary>
    /// One JSON entry: identificator is matched against a TypeSound name, and each file path is
    /// relative to folder.
    /// </summary>
    public class SoundData
    {
		public String identificator;
        public String folder;
        public String[] files;
    }
    
    /// <summary>
    /// Путь к json-данным (от папки Resources)
    /// </summary>
    public static readonly String dataFile = "Data/SoundTypes.json";
    public static readonly String soundsRootPath = "Sounds/";
    
    /// <summary>
    /// When the musicTracks setting equals this tag, every listed file is used.
    /// </summary>
    public static readonly String allMusicTracksTag = "-all-";
	
    class Track
    {
        public String clipName;
        public AudioClip clip;
    }

	private readonly List<Track[]> tracks = new List<Track[]>();

	void LoadList()
	{
		tracks.Clear();
		
		String json = IgUtils.LoadTextResource(dataFile);
		var obj = MiniJSON.jsonDecode(json);

		SoundData[] typesData = IgDatabaseHelper.LoadObjectsArray<SoundData>(obj);

        var musicTracks = IgAppSettings.GetSettingsString("musicTracks");
        var allTracks = (musicTracks == allMusicTracksTag);
        // Without the tag, only files whose "folder/file" path appears in the comma-separated
        // setting are kept; for example, "Menu/track1,Menu/track2" keeps those two files.
        var fileNames = (musicTracks == null || allTracks) ? null : musicTracks.Split(new []{ ',' }, StringSplitOptions.RemoveEmptyEntries);

        // One array is added for each enum value, even an empty one, so tracks[(int)type] lines up
        // with the enum as long as its values run from 0 to count-1.
        int count = Enum.GetValues(typeof(TypeSound)).Length;
		for (int i = 0; i < count; i++)
		{
            var name = ((TypeSound)i).ToString();
            List<Track> trs = new List<Track>();
            foreach (var td in typesData)
            {
                if (td.identificator != name)
                    continue;

                foreach (var f in td.files)
                {
                    var path = td.folder + "/" + f;
                    if (!allTracks && !fileNames.ArrayContains(path))
                        continue;

                    // The stored name has soundsRootPath in front so it can be used as a resource
                    // path.
                    trs.Add(new Track() { clipName = soundsRootPath + path });
                }
                // Only the first JSON entry whose identificator matches is used.
                break;
            }
			
			tracks.Add(trs.ToArray());
		}
	}

	/// <summary>
    /// Проиграть одноразовый звук
	/// </summary>
	/// <param name="clip">Звуковой клип</param>
	public void Play(AudioClip clip)
	{
        if (!wasStarted)
            Start();

        // Uses smallSource's own volume, which Start sets to 1, so only AudioListener.volume
        // scales it.
        Play(clip, smallSource.volume);
	}

    /// <summary>
    /// Проиграть одноразовый звук со своей громкостью
    /// </summary>
    public void Play(AudioClip clip, float vol)
    {
        if (!wasStarted)
            Start();

        // PlayOneShot lets several effects overlap on the one source.
        smallSource.PlayOneShot(clip, vol);
    }

    #region Цикл проигрывания

	/// <summary>
    /// Управление циклом проигрывания звуков одной или множества фоновых звуковых дорожек
	/// </summary>
    public void Play(TypeSound ts, bool withZeroVolume)
    {
        if (!wasStarted)
            Start();

        // Asking for the type already queued while the loop runs does nothing.
        if (isPlaying && ts == NextSoundType)
            return; //Выйти если уже есть дорожка

        // не запускать при нулевой громкости
        if (withZeroVolume && Mathf.Approximately(VolumeLevel, 0))
            return;

        // When withZeroVolume is true and the music volume is about zero, the return above skips
        // this, so NextSoundType stays as it was.
        NextSoundType = ts;

        // A running loop is not restarted; needFading makes AudioCoroutine fade out and switch on
        // its next check. Otherwise the coroutine is stopped and started by name, since
        // StopCoroutine(string) only stops coroutines that were started with a string.
        if (isPlaying)
        {
            needFading = true;
        }
        else
        {
            isPlaying = true;
            StopCoroutine("AudioCoroutine");
            StartCoroutine("AudioCoroutine");
        }
        // Any one-shot effects still sounding on smallSource are cut off.
        smallSource.Stop();
    }
	
	public void StopManager()
	{
        // Only clears the flag; on its next check AudioCoroutine stops aSource and, after
        // nextAudioPlayCheck seconds, unloads the current clip.
        isPlaying = false;
	}
    #endregion

    #region Цикл проигрывания (смена саундтрека)

    /// <summary>
    /// Seconds between coroutine polls, the delay before a loaded track starts, the fade length and
    /// the fade step. A 1-second fade in 0.2-second steps lowers the volume to 80%, 60%, 40%, 20%
    /// and 0 of its old level.
    /// </summary>
    float coroutineTimeCheck = 1.0f;
    float nextAudioPlayCheck = 1.0f;
    float fadeTime = 1.0f;
    float fadeStepTime = 0.2f;

    float fadeNowTime;
    float fadeOldVolume = 1.0f;

	/// <summary>
	/// Грузить музыку при загрузке сцены
	/// </summary>
	/// <param name="aos">Загружаемая операция</param>
	/// <param name="next">Следующий звук</param>
	bool needFading;
	IgProgress loadingOperation;
	int nowTrackNumber = -1;
	TypeSound loadingNextSoundType;
	public void LoadingSceneMusic(IgProgress aos, TypeSound next)
	{
        if (aos == null)
            return;

        // The switch is deferred: AudioCoroutine applies loadingNextSoundType and fades once aos
        // reports isDone. A null aos leaves any earlier pending operation in place.
        loadingNextSoundType = next;
        loadingOperation = aos;
	}

    IEnumerator AudioCoroutine()
    {
        while (true)
        {
            // Закончено условие цикла
            if (!isPlaying)
            {
                // The clip is unloaded only when a valid track index exists, and only after
                // waiting nextAudioPlayCheck seconds following the stop.
                if (aSource.clip != null && nowTrackNumber >= 0 && nowTrackNumber < tracks[(int)SoundType].Length)
                {
                    aSource.Stop();
                    yield return new WaitForSeconds(nextAudioPlayCheck);
                    UnLoadTrack(tracks[(int)SoundType][nowTrackNumber]);
                }
                yield break;
            }

            // When a pending scene load finishes, its queued type takes over, and the fade below
            // switches to it.
            if (loadingOperation != null && loadingOperation.isDone)
            {
                loadingOperation = null;
                NextSoundType = loadingNextSoundType;
                needFading = true;
            }

            // Изменение входящего типа звука на другой
            if (needFading)
            {
                // Запоминаем старую громкость и начинаем плавность затухания
                fadeOldVolume = aSource.volume;
                fadeNowTime = 0;
                // The volume drops linearly each step from the level saved in fadeOldVolume; the
                // loop below restores _volumeLevel before the next track starts.
                while (fadeNowTime < fadeTime)
                {
                    fadeNowTime += fadeStepTime;
                    aSource.volume = fadeOldVolume * (1 - fadeNowTime/fadeTime); // Плавное затухание звука
                    yield return new WaitForSeconds(fadeStepTime);
                }
                needFading = false;
                aSource.Stop();
                yield return new WaitForSeconds(fadeStepTime);
            }

            // A new track is loaded if the type changed, if the type has more than one track, or
            // if no clip is set. A single-track type whose clip is still assigned is simply
            // replayed.
            if (!aSource.isPlaying)
            {
                bool needLoad = false;
                if (SoundType != NextSoundType)
                {
                    needLoad = true;
                }
                else
                {
                    needLoad = tracks[(int)SoundType].Length > 1 || aSource.clip == null;
                }

                if (needLoad)
                {
                    // Выгрузка
                    if (nowTrackNumber >= 0 && nowTrackNumber < tracks[(int)SoundType].Length)
                        UnLoadTrack(tracks[(int)SoundType][nowTrackNumber]);

                    // On a type change the previous index is reset to -1, so an index from the old
                    // list is not passed to RandomExcept for the new one.
                    if (SoundType != NextSoundType)
                        nowTrackNumber = -1;


                    SoundType = NextSoundType;
                    Track[] stracks = tracks[(int)SoundType];
                    // Загрузка
                    nowTrackNumber = IgMath.RandomExcept(0, stracks.Length, nowTrackNumber);
                    // An empty track list or a failed load ends the loop: isPlaying is cleared,
                    // and a later Play call is needed to restart it.
                    if (nowTrackNumber < 0 || nowTrackNumber >= stracks.Length || !LoadTrack(stracks[nowTrackNumber]))
					{
						if (aSource.clip != null)
							aSource.Stop();
                        isPlaying = false;
                        yield break;
					}
                }


                // Проигрывается трек
                aSource.volume = _volumeLevel; //Устанавливаем громкость дорожки
                // The track starts only after nextAudioPlayCheck seconds, at the full music volume
                // even if a fade just ran.
                yield return new WaitForSeconds(nextAudioPlayCheck);
            	aSource.Play();
            }

            // Most polls only reach this wait, so a track ending or a fade request is noticed
            // within about coroutineTimeCheck seconds.
            yield return new WaitForSeconds(coroutineTimeCheck);
        }
    }

    /// <summary>
    /// Clears aSource.clip before Resources.UnloadAsset so the source keeps no reference to the
    /// unloaded clip; tr.clip is nulled so the next LoadTrack loads it again.
    /// </summary>
    void UnLoadTrack(Track tr)
    {
        if (tr == null || tr.clip == null)
            return;

        aSource.Stop();
        aSource.clip = null;
        Resources.UnloadAsset(tr.clip);
        tr.clip = null;
    }

    /// <summary>
    /// Loads through IgResources by clipName. Any result that is not an AudioClip counts as a
    /// failure and leaves aSource.clip unchanged.
    /// </summary>
    bool LoadTrack(Track tr)
    {
        if (tr == null)
            return false;

		var obj = IgSingletonClassic<IgResources>.i.Load(tr.clipName, typeof(AudioClip));
        if (obj != null && obj is AudioClip)
        {
			tr.clip = obj as AudioClip;
            aSource.clip = tr.clip;
            return true;
        }

        return false;
    }
    #endregion
		
    #region SFX

	/// <summary>
	/// Заблокирован ли одиночный и циклический эффект
	/// </summary>
	public bool disabledSfxSounds { get; private set; }

	/// <summary>
	/// Stops every looping, playing source in the scene except the two managed here; non-looping
	/// sources are left to finish. The flag itself stops nothing, and EnableSfxSounds only clears
	/// it without restarting anything.
	/// </summary>
	public void StopSfxSounds()
	{
		disabledSfxSounds = true;
        
        // Any exception during the search or while stopping is swallowed, and disabledSfxSounds
        // stays set.
        try
        {
            var sources = FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
            if (sources == null)
                return;

            foreach (AudioSource current in sources)
            {
                if (!current)
                    continue;

                if (!current.isPlaying)
                    continue;

                if (!current.loop)
                    continue;

                if (current == smallSource)
                    continue;

                if (current == aSource)
                    continue;

                current.Stop();
            }
        }
        catch (Exception)
        {
        }
	}

	public void EnableSfxSounds()
	{
		disabledSfxSounds = false;
	}

    #endregion
}

/*
 * Keeps the player's profile, stats, achievements and saved mission in step with cloud storage
 * through IgCloudManager. Init registers the callbacks with the manager. ReplaceDataInCloud
 * uploads local data re-encrypted under the local key plus the cloud user ID, and GetDataFromCloud
 * reverses that and rewrites the local stores. TryShowSyncCloudDialog, registered with the
 * manager, and the ProfileRestoreDialog coroutine let the player restore, replace or reset, and
 * their paths end in FinishShowSyncCloudDialog.
 */
using System;
using System.Collections;

public static class IgGameCloud
{
    public static event Action onRestoreFromCloud;

    static string cloudKey
    {
        // The same name is both the record key and the only entry in the key list passed to
        // InitCloud.
        get { return "STORED_DATA_PREMIUM"; }
    }
    static int cloudKeyID
    {
        get { return 1; }
    }

    public static void Init()
    {
        Serialization.UnitySerializer.MapMissingType += ReplaceCloudType;

        IgCloudManager.tryToShowCloudDialog = TryShowSyncCloudDialog;
        IgCloudManager.replaceCloudData = ReplaceDataInCloud;

        IgCloudManager.InitCloud(cloudKey, new string[] { cloudKey }, cloudKeyID);
    }

    static void ReplaceCloudType(object sender, Serialization.UnitySerializer.TypeMappingEventArgs e)
    {
        // Dirty hack for old saves
        if (e.TypeName == "IgPrefs+iCloudKeyData, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null")
            e.UseType = typeof(iCloudKeyData);
    }

    [SaveGameSerialize]
    class iCloudKeyData
    {
        public DateTime time;

        public byte[] profile;
        public byte[] stats;
        public byte[] achivements;
        public string savedMission;

        public string flurryId;
    }

    /// <summary>
    /// Fills a fresh record through the manager and returns null when the manager reports nothing
    /// stored; time is then overwritten with the returned timestamp.
    /// </summary>
    static iCloudKeyData GetCloudData(out DateTime timestamp, out string ownerUserID)
    {
        var res = new iCloudKeyData();

        if (!IgCloudManager.GetCloudData(cloudKey, res, out timestamp, out ownerUserID))
            return null;

        res.time = timestamp;

        return res;
    }

    static bool HasDataInCloud()
    {
        DateTime tmp;
        string tmp2;

        return (GetCloudData(out tmp, out tmp2) != null);
    }

    static void ReplaceDataInCloud()
    {
        if (!IgCloudManager.CanReplaceDataInCloud())
            return;

        var idata = new iCloudKeyData();

        var userID = IgCloudManager.cloudUserID;
        var encKey = IgEncrypt.encryptionKey;
        if (IgStringExtensions.IsBlank(encKey))
            return;

        // Cloud data is tied to the user: with local key K and user ID U everything is
        // re-encrypted to K+U, and GetDataFromCloud rebuilds K+U from the stored key and the owner
        // ID that the manager returns.
        var decKey = encKey + userID;

        idata.profile = IgEncrypt.ReEncrypt(IgDataStore.GetString(IgPlayerProfile.PREFS_KEY), encKey, decKey);
        idata.stats = IgEncrypt.ReEncrypt(IgDataStore.GetString(IgStats.PREFS_KEY), encKey, decKey);
        idata.achivements = IgEncrypt.ReEncrypt(IgDataStore.GetString(IgAchievementsManager.PREFS_KEY), encKey, decKey);

        idata.savedMission = IgEncrypt.ReEncryptLevel(IgDataStore.GetString("_SAVE_GAME_"), encKey, decKey);
        // The local key travels with the data: its bytes pass through SimpleCrypt, are encrypted
        // with a key made from a fixed passphrase and are Base64-encoded, and the restore reverses
        // these steps in the opposite order.
        idata.flurryId = Convert.ToBase64String(IgEncrypt.EncryptBytes(IgEncryptSimple.SimpleCrypt(encKey.ToBytesArray()), IgEncrypt.MakeKeyArray("CLOUD_KEY_PASSPHRASE_PLACEHOLDER")));

        idata.time = DateTime.UtcNow;

        IgCloudManager.StoreDataInCloud(idata.time, idata, userID);
    }

    /// <summary>
    /// Загружает данные из облака, если он оттуда был загружен. Возвращает false а так же, если текущий учет заблокирован для сохранений состояния. 
    /// </summary>
    static bool GetDataFromCloud()
    {
        DateTime timestamp;
        string userID;

        var _idata = GetCloudData(out timestamp, out userID);

        // Заканчивать загрузку руками.
        IgCloudManager.SetCloudSyncData(timestamp);
        // The sync is marked finished before any check, so a missing record, blocked saves or a
        // blank key still end the pending sync.
        IgCloudManager.FinishSyncData();

        if (_idata == null)
            return false;

        if (IgDataStore.IsBlockedSave())
            return false;

        if (IgStringExtensions.IsBlank(_idata.flurryId))
            return false;

        string profile, stats, achivements, savedMission;

        // All decoding goes into locals first, so any exception returns false with the local
        // stores unchanged and a corrupt record never half-overwrites them.
        try
        {
            var encKey = IgEncryptSimple.SimpleDecrypt(IgEncrypt.DecryptBytes(Convert.FromBase64String(_idata.flurryId), IgEncrypt.MakeKeyArray("CLOUD_KEY_PASSPHRASE_PLACEHOLDER"))).FromBytesArray();
            var decKey = encKey + userID;

            profile = IgEncrypt.ReEncryptWithPrefix(_idata.profile, decKey);
            stats = IgEncrypt.ReEncryptWithPrefix(_idata.stats, decKey);
            achivements = IgEncrypt.ReEncryptWithPrefix(_idata.achivements, decKey);

            // The saved mission is re-encrypted from the cloud key back to the current local key,
            // while the other three calls take only the cloud key.
            savedMission = IgEncrypt.ReEncryptLevel(_idata.savedMission, decKey, IgEncrypt.encryptionKey);
        }
        catch (Exception)
        {
            return false;
        }

        // The continue-game state is cleared before the four stores are written and re-checked
        // after, and the store is flushed before the profile reloads and listeners are told.
        IgGame.ClearContinueGame();

        IgDataStore.SetString(IgPlayerProfile.PREFS_KEY, profile);
        IgDataStore.SetString(IgStats.PREFS_KEY, stats);
        IgDataStore.SetString(IgAchievementsManager.PREFS_KEY, achivements);

        IgDataStore.SetString("_SAVE_GAME_", savedMission);

        IgGame.SuccessTryContinueGame();

        IgDataStore.Flush();
        IgPlayerProfile.instance.Load(true);
        IgAchievementsManager.i.Save();

        if (onRestoreFromCloud != null)
            onRestoreFromCloud();

        IgCloudManager.FinishSyncData();
        return true;
    }

    /// <summary>
    /// Начинает выполнять диалог, если для этого создались условия.
    /// </summary>
    static bool TryShowSyncCloudDialog()
    {
        if (!IgCloudRestoreDialog.isAvailable)
            return false;

        if (IgUtils.waitSystemMessage)
            return false;

        if (UIManager.instance.blockInput)
            return false;

        if (UIManager.instance.IsAnyPointerActive())
            return false;

        if (IgDataStore.IsBlockedSave())
            return false;

        IgLocalizationTag tag = IgLocTag.GUI_SYNC_ICLOUD;

        bool needResume = false;

        // During a mission the dialog is offered only in unpaused combat; the game is paused here,
        // needResume makes the deny, error, replace and no-data paths resume it, and the abort
        // wording replaces the plain sync text.
        if (IgGame.isInstantiated)
        {
            if (!IgCombatUI.isInstantiated)
                return false;

            if (!IgCombat.isInstantiated)
                return false;

            if (!IgGame.isInstantiated)
                return false;

            if (IgGame.i.gameState != IgGameState.COMBAT)
                return false;

            if (IgCombatUI.i.isPaused)
                return false;

            IgCombatUI.i.PauseGame();
            needResume = true;

            tag = IgLocTag.GUI_SYNC_ICLOUD_ABORT;
        }
        else if (IgMainMenu_Logic.isInstantiated)
        {
            if (!IgMainMenu_Logic.i.canShowCloudDialog)
                return false;
        }
        else 
            return false;

        // There are three outcomes, each returning true: a deny message when the cloud copy cannot
        // be replaced, a restore-or-replace choice when the manager reports newer cloud data, and
        // otherwise an immediate resume.
        if (!IgCloudManager.CanReplaceDataInCloud())
        {
            IgCloudRestoreDialog.i.ShowDeny(() =>
            {
                if (needResume && IgCombatUI.isInstantiated)
                    IgCombatUI.i.ResumeGame();

                IgCloudManager.FinishShowSyncCloudDialog();
            });
        }
        else
            if (IgCloudManager.DataInCloudIsNewestKey() != null)
            {
                // A flag left by a failed earlier load takes precedence over the other-user
                // wording and is cleared once it is read; after choosing Continue in
                // ProfileRestoreDialog, the next restore prompt uses GUI_CLOUD_ERROR_LAST.
                if (IgCloudManager.WasErrorProfileLoad())
                    tag = IgLocTag.GUI_CLOUD_ERROR_LAST;
                else
                    if (IgCloudManager.DataInOtherUserCloud())
                        tag = IgLocTag.GUI_CLOUD_OTHER_USER;

                IgCloudManager.SetErrorProfileLoad(false);

                IgCloudRestoreDialog.i.Show(tag, IgLocTag.GUI_RESTORE_FROM_CLOUD, delegate
                {
                    // A successful restore reloads into the saved game if it can continue, and
                    // otherwise into the main menu, so combat is not resumed on this path.
                    if (GetDataFromCloud())
                    {
                        if (IgGame.CheckCanContinueGame())
                            IgGame.ContinueGameLoadWithUI();
                        else
                            IgMissionLoader.LoadMainMenu(null, IgGameState.AWAKE);

                        IgCloudManager.FinishShowSyncCloudDialog();
                    }
                    else
                        IgCloudRestoreDialog.i.ShowError(delegate
                        {
                            if (needResume && IgCombatUI.isInstantiated)
                                IgCombatUI.i.ResumeGame();

                            IgCloudManager.FinishShowSyncCloudDialog();
                        });
                }, IgLocTag.GUI_CLOUD_REPLACE, delegate
                {
                    ReplaceDataInCloud();
                    IgCloudManager.FinishSyncData();

                    if (needResume && IgCombatUI.isInstantiated)
                        IgCombatUI.i.ResumeGame();

                    IgCloudManager.FinishShowSyncCloudDialog();
                }, IgLocalizationTag.empty, null);
            }
            else
            {
                if (needResume && IgCombatUI.isInstantiated)
                    IgCombatUI.i.ResumeGame();

                IgApp.i.InvokeAction(IgCloudManager.FinishShowSyncCloudDialog);
            }

        return true;
    }

    /// <summary>
    /// Coroutine for a failed profile load: while cloud data is still loading it shows a wait
    /// message; then it offers restore, clear or exit when cloud data exists, and otherwise
    /// continue with a fresh profile or exit.
    /// </summary>
    public static IEnumerator ProfileRestoreDialog()
    {
        if (IgCloudManager.isLoadingCloudData)
        {
            while (!IgCloudRestoreDialog.isAvailable)
                yield return null;

            IgCloudRestoreDialog.i.ShowWaitMessage();

            while (IgCloudManager.isLoadingCloudData)
                yield return null;

            IgCloudRestoreDialog.i.Hide();
        }

        while (!IgCloudRestoreDialog.isAvailable)
            yield return null;

        if (IgCloudManager.isCloudEnabled && HasDataInCloud())
        {
            IgCloudRestoreDialog.i.Show(IgLocTag.GUI_CLOUD_ERROR_RESTORE, IgLocTag.GUI_RESTORE_FROM_CLOUD, OnRestoreFromCloud,
                                        IgLocTag.GUI_CLOUD_CLEAR, ResetProfileData, IgLocTag.GUI_CLOUD_EXIT, OnExitGame);
        }
        else
        {
            IgCloudRestoreDialog.i.Show(IgLocTag.GUI_CLOUD_ERROR_CONTINUE, IgLocTag.GUI_CONTINUE, delegate
            {
                // Continue records the load error so that the next sync prompt uses the error
                // wording, then resets the profile.
                IgCloudManager.SetErrorProfileLoad(true);
                ResetProfileData();
            }, IgLocalizationTag.empty, null, IgLocTag.GUI_CLOUD_EXIT, OnExitGame);
        }

        while (!IgCloudRestoreDialog.isAvailable)
            yield return null;

        while (IgApp.i.isProcessQuitting)
            yield return null;
    }

    static void OnRestoreFromCloud()
    {
        IgCloudManager.FinishShowSyncCloudDialog();

        if (!GetDataFromCloud())
            IgCloudRestoreDialog.i.ShowError(ResetProfileData);
    }
    /// <summary>
    /// Wipes stats and achievements, marks the profile loaded and saves it, then pushes the reset
    /// data to the cloud, so the cloud copy is replaced when the manager allows it.
    /// </summary>
    public static void ResetProfileData()
    {
        IgStats.i.Reset();
        IgAchievementsManager.i.DebugResetAll();

        IgPlayerProfile.instance.SetSuccessLoaded();
        IgPlayerProfile.instance.SaveAll();

        ReplaceDataInCloud();
        IgCloudManager.FinishShowSyncCloudDialog();
    }

    static void OnExitGame()
    {
        IgApp.i.Quit();
    }
}

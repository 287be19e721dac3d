/*
 * Loads a signed JSON list of mission DLC entries from Resources in the static constructor and
 * keeps them in a static array that the other methods query by name or by game mode. The load runs
 * only when enabledDLCScenes is true, and that getter returns false, so the array stays empty
 * unless that changes. CheckDLCInstalled runs two passes over the entries. The first pass has each
 * entry set isInstalled from its game mode, bundle presence and Steam check. The second sets
 * isActive only for entries whose transitive dependencies are all installed. CheckLogicDLC
 * separately validates an encrypted license file against an id, the bundle version and an RSA
 * signature.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class IgDLC
{
    public class MissionsDLC
    {
        /// <summary>
        /// All matches any running mode; Steam and Tactics tie an entry to the matching
        /// IgGameMode.Mode, both in CheckInstalled and in GetMissionsDLC.
        /// </summary>
        public enum GameMode
        {
            All,
            Steam,
            Tactics
        }

        public bool isInstalled
        {
            get;
            private set;
        }

        public bool isActive
        {
            get;
            private set;
        }

        /// <summary>
        /// Passed to the bundle lookup in CheckInstalled; a null or empty missions array counts as
        /// no scenes.
        /// </summary>
        public bool isScenes
        {
            get
            {
                return missions != null && missions.Length > 0;
            }
        }

        /// <summary>
        /// Runs as a chain of gates: game mode, then bundle presence, then the Steam check when
        /// enabledDLCScenes is on. Each failed gate returns with isInstalled false. For example, an
        /// entry tagged Tactics while the game runs in Steam mode fails the first gate and never
        /// touches resources.
        /// </summary>
        public void CheckInstalled()
        {
            switch (gameMode)
            {
                case GameMode.Steam:
                    isInstalled = IgGameMode.gameMode == IgGameMode.Mode.Steam;
                    break;
                case GameMode.Tactics:
                    isInstalled = IgGameMode.gameMode == IgGameMode.Mode.Tactics;
                    break;
                default:
                    isInstalled = true;
                    break;
            }
            if (!isInstalled)
            {
                return;
            }
            // fake skips the bundle lookup entirely, so such an entry passes this gate even with
            // no bundle present.
            isInstalled = fake || IgResources.CheckDLCBundleExist(name, isScenes);
            if (!isInstalled)
            {
                return;
            }
            if (!enabledDLCScenes)
            {
                return;
            }
            isInstalled = CheckSteamDLC(id, false);
        }

        public void SetActive(bool v)
        {
            isActive = v;
        }

        /// <summary>
        /// Key used by FindDLCByName and by other entries' dependencies lists; also passed to the
        /// bundle lookup.
        /// </summary>
        public string name;

        public uint id;

        /// <summary>
        /// Names of other entries that must also be installed for this one to become active;
        /// resolved transitively by CheckDLCDependencies.
        /// </summary>
        public string[] dependencies;

        public string[] missions;

        public bool fake;

        [DefaultValueDatabaseLoad]
        public GameMode gameMode;
    }

    private class AppID
    {
        public string name;

        public uint id;
    }

    public static readonly string dataFile = "Data/MissionsDLC.json";

    public static readonly string[] defines = new string[]
    {
        "ENABLE_DLC_SCENES"
    };

    /// <summary>
    /// Starts as an empty array rather than null, so the loops and lookups below work when the
    /// constructor skips loading.
    /// </summary>
    private static MissionsDLC[] missionsDLC = new MissionsDLC[0];

    /// <summary>
    /// Returns early and leaves the array empty when the flag is off, the asset is absent or the
    /// signature check fails. The finally block unloads the asset on every path past the null
    /// check, including exceptions.
    /// </summary>
    static IgDLC()
    {
        if (!enabledDLCScenes)
        {
            return;
        }
        TextAsset textAsset = Resources.Load(dataFile) as TextAsset;
        if (textAsset == null)
        {
            return;
        }
        try
        {
            // The signature is verified over the raw bytes before any parsing, so unverified data
            // never reaches missionsDLC or appID.
            if (!IgSign.VerifyDataSign(textAsset.bytes, "dlc"))
            {
                return;
            }
            Hashtable hashtable = MiniJSON.jsonDecode(textAsset.text) as Hashtable;
            if (hashtable != null)
            {
                missionsDLC = IgDatabaseHelper.LoadObjectsArray<MissionsDLC>(hashtable["MissionsDLC"]);
                AppID[] appIDs = IgDatabaseHelper.LoadObjectsArray<AppID>(hashtable["AppID"]);
                // appID becomes the id of the AppID record named "AppID", or 0 when the list or
                // record is missing.
                appID = GetAppID(appIDs, "AppID");
            }
        }
        finally
        {
            Resources.UnloadAsset(textAsset);
        }
    }

    /// <summary>
    /// Returns false, so the static constructor, GetInstalledDLCList and InstallDLCs all exit
    /// early, and CheckInstalled stops before its Steam step.
    /// </summary>
    public static bool enabledDLCScenes
    {
        get
        {
            return false;
        }
    }

    public static uint appID
    {
        get;
        private set;
    }

    /// <summary>
    /// The dependency pass must follow the install pass because CheckDLCDependencies reads
    /// isInstalled on other entries, which must already be updated.
    /// </summary>
    public static void CheckDLCInstalled()
    {
        foreach (MissionsDLC dlc in missionsDLC)
        {
            dlc.CheckInstalled();
        }
        foreach (MissionsDLC missionsDLC2 in missionsDLC)
        {
            missionsDLC2.SetActive(missionsDLC2.isInstalled && CheckDLCDependencies(missionsDLC2));
        }
    }

    /// <summary>
    /// The expression is true for every _appID, and checkSubscribed is not read.
    /// </summary>
    public static bool CheckSteamDLC(uint _appID, bool checkSubscribed)
    {
        return _appID != 0u ||  true;
    }

    /// <summary>
    /// Collects the names of installed entries in array order, appending one at a time; returns an
    /// empty array when the flag is off.
    /// </summary>
    public static string[] GetInstalledDLCList()
    {
        string[] array = new string[0];
        if (!enabledDLCScenes)
        {
            return array;
        }
        MissionsDLC[] missionsDLC = GetMissionsDLC();
        foreach (MissionsDLC missionsDLC2 in missionsDLC)
        {
            if (!missionsDLC2.isInstalled)
            {
                continue;
            }
            IgUtils.ArrayAppend<string>(ref array, new string[]
            {
                missionsDLC2.name
            });
        }
        return array;
    }

    public static void InstallDLCs()
    {
        if (!enabledDLCScenes)
        {
            return;
        }
        MissionsDLC[] missionsDLC = GetMissionsDLC();
        foreach (MissionsDLC missionsDLC2 in missionsDLC)
        {
            if (CheckSteamDLC(missionsDLC2.id, false))
            {
                continue;
            }
        }
    }

    /// <summary>
    /// Reads the file and decrypts it with a key built from id plus a fixed suffix. It then
    /// requires the id and version fields to match before verifying the RSA signature. Any
    /// exception, such as a missing file or bad ciphertext, is caught and returns false.
    /// </summary>
    public static bool CheckLogicDLC(string id, string path)
    {
        try
        {
            string text = File.ReadAllText(path);
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            text = IgEncrypt.DecryptString(text, id + "_buble");
            Hashtable hashtable = MiniJSON.jsonDecode(text) as Hashtable;
            if (hashtable == null)
            {
                return false;
            }
            if (hashtable["id"] as string != id)
            {
                return false;
            }
            if (hashtable["version"] as string != IgBuildSettings.bundleVersion)
            {
                return false;
            }
            string text2 = hashtable["uuid"] as string;
            // The signed text is the plain concatenation id + uuid + version; for example id "a",
            // uuid "u" and version "1.0" give "au1.0". A null uuid contributes nothing.
            string s = id + text2 + IgBuildSettings.bundleVersion;
            return IgCryptography.VerifyDataSign(Encoding.UTF8.GetBytes(s), hashtable["sign"] as string, IgSign.rsaPublicKey);
        }
        catch
        {
            return false;
        }
    }

    public static MissionsDLC[] GetMissionsDLC()
    {
        return missionsDLC;
    }

    /// <summary>
    /// Only Steam and Tactics map to a filter; any other running mode returns an empty array.
    /// Entries tagged All are included under either mode.
    /// </summary>
    public static MissionsDLC[] GetMissionsDLC(IgGameMode.Mode gameMode)
    {
        MissionsDLC.GameMode gameMode2 = MissionsDLC.GameMode.All;
        switch (gameMode)
        {
            case IgGameMode.Mode.Steam:
                gameMode2 = MissionsDLC.GameMode.Steam;
                break;
            case IgGameMode.Mode.Tactics:
                gameMode2 = MissionsDLC.GameMode.Tactics;
                break;
            default:
                return new MissionsDLC[0];
        }
        List<MissionsDLC> list = new List<MissionsDLC>();
        MissionsDLC[] array = missionsDLC;
        foreach (MissionsDLC dlc in array)
        {
            if (gameMode2 == MissionsDLC.GameMode.All || gameMode2 == dlc.gameMode || dlc.gameMode == MissionsDLC.GameMode.All)
            {
                list.Add(dlc);
            }
        }
        return list.ToArray();
    }

    /// <summary>
    /// Linear search returning the first match, so with duplicate names the earlier entry wins;
    /// null when none matches.
    /// </summary>
    public static MissionsDLC FindDLCByName(string _n)
    {
        MissionsDLC[] array = missionsDLC;
        foreach (MissionsDLC dlc in array)
        {
            if (dlc.name == _n)
            {
                return dlc;
            }
        }
        return null;
    }

    public static bool IsDLCActive(string _n)
    {
        MissionsDLC missionsDLC = FindDLCByName(_n);
        if (missionsDLC == null)
        {
            return false;
        }
        return missionsDLC.isActive;
    }

    /// <summary>
    /// An entry with no dependencies passes. Otherwise the full transitive set is gathered first,
    /// and an unknown name anywhere in the chain fails the check. Every entry in the set must be
    /// installed.
    /// </summary>
    private static bool CheckDLCDependencies(MissionsDLC dlc)
    {
        if (dlc.dependencies == null || dlc.dependencies.Length == 0)
        {
            return true;
        }
        HashSet<MissionsDLC> hashSet = new HashSet<MissionsDLC>();
        if (!AddDLCDependencies(dlc, hashSet))
        {
            return false;
        }
        foreach (MissionsDLC missionsDLC in hashSet)
        {
            if (!missionsDLC.isInstalled)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Depth-first walk where the set doubles as the visited list, so cycles end. For A→B→A: B is
    /// added, then A, then A's dependency B is already present and skipped. An unknown dependency
    /// name aborts with false.
    /// </summary>
    private static bool AddDLCDependencies(MissionsDLC dlc, HashSet<MissionsDLC> deps)
    {
        if (dlc.dependencies == null)
        {
            return true;
        }
        string[] dependencies = dlc.dependencies;
        foreach (string text in dependencies)
        {
            MissionsDLC missionsDLC = FindDLCByName(text);
            if (missionsDLC == null)
            {
                return false;
            }
            if (deps.Contains(missionsDLC))
            {
                continue;
            }
            deps.Add(missionsDLC);
            if (!AddDLCDependencies(missionsDLC, deps))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns 0 for a null list or no name match.
    /// </summary>
    private static uint GetAppID(AppID[] appIDs, string _name)
    {
        if (appIDs == null)
        {
            return 0u;
        }
        AppID appID = Array.Find(appIDs, (AppID x) => x.name == _name);
        if (appID == null)
        {
            return 0u;
        }
        return appID.id;
    }
}

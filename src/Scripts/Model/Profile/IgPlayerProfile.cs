/*
 * Keeps the persistent player profile as a singleton: one serialized Data object holding
 * currencies, shop items, units, loot, missions, packs, challenges, hints, teams and social
 * settings, plus methods that read and change it. In tutorial mode, unit, shop, loot and currency
 * writes go to a separate SwitchableData, while the money and gems getters add the main and
 * tutorial amounts. Most mutators end in Modified, which bumps a modification tag and re-stamps an
 * MD5 anticheat hash over main money, gems, a timestamp and shop items; listeners get onModify
 * from the periodic Pulse. Save writes only after a load attempt succeeded and only when the tag
 * moved (unless forced), and every load runs validation and migration steps in OnGameUpdate.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using UnityEngine;
using QuataNor.Multiplayer;

/// <summary>
/// Implements IgModTagged through ModTag and saved, which compare the runtime modification tag with
/// the tag recorded at the last save or load.
/// </summary>
public class IgPlayerProfile : IgSingletonClassic<IgPlayerProfile>, IgModTagged {
    #region Inner classes

    /// <summary>
    /// Per-unit state stored in SwitchableData.unitInfos and created lazily by GetUnitInfo; desc
    /// holds the stat id and equipped items, upgrades the level data, isbuy and isnew the ownership
    /// flags.
    /// </summary>
    [SaveGameSerialize]
    public class UnitInfo {
        public IgUnitDesc desc;
        public IgUnitUpgrades upgrades;
        public bool isbuy;
        public bool isnew;
        [DoNotSerialize]
        public DateTimeOffset deadTill;

		#region LORROTEC.Core

        [DoNotSerialize]
        public string id {
			// Derived from desc, so every UnitInfo needs a non-null desc or reading id throws a
			// NullReferenceException; lookups such as HasUnitInfo and GetUnitInfo compare against
			// this value.
			get { return desc.statId; }
		}

        #endregion
	}

    /// <summary>
    /// One record per mission id, appended by UpdateMissionState the first time a mission is
    /// played, bought or won; later calls only raise or set values, so victory, wasbuy and
    /// difficulty never go back down.
    /// </summary>
    [SaveGameSerialize]
    public class MissionStatus {
        public string id;
        public bool victory;
        public bool wasbuy;
        public IgMissionDifficulty difficulty;
        /// <summary>
        /// Integer values of every difficulty the mission was won on, added without duplicates;
        /// IsMissionDifficultyVictoried searches it, while difficulty holds only the highest.
        /// </summary>
        public int[] diffs;
        /// <summary>
        /// Overwritten on each victory and read back by GetMissionResults&lt;T&gt; with an "as"
        /// cast, so asking for the wrong type yields null rather than an exception.
        /// </summary>
        public object results;
        /// <summary>
        /// Restart counters indexed 0, 1, 2 for EASY, NORMAL, HARD; allocated with three entries on
        /// the first restart.
        /// </summary>
        public int[] restarts;
        public GrindStatus[] grinds;
        /// <summary>
        /// Highest round reported for this mission, kept with IgMath.UpdateMax so a lower later
        /// value never replaces it.
        /// </summary>
        public int maxRound;
        /// <summary>
        /// Flags indexed by the MissionHint value, grown on demand by SetMissionHint.
        /// </summary>
        public bool[] hints = new bool[0];
        /// <summary>
        /// Gem threshold already granted; CanGetMissionGem compares a new threshold against it and
        /// GetMissionGem overwrites it.
        /// </summary>
        public int gotGems;
    }

    /// <summary>
    /// Use counter for one grind zone id at one difficulty inside a mission; SetGrindZoneUsed
    /// starts it at 1 and increments it afterwards.
    /// </summary>
    [SaveGameSerialize]
    public class GrindStatus {
        public string id;
        public IgMissionDifficulty diff;
        public int count;
    }

    /// <summary>
    /// A results payload that can be stored in MissionStatus.results and read back with
    /// GetMissionResults&lt;MissionResultsSoma1&gt;.
    /// </summary>
    [SaveGameSerialize]
    public class MissionResultsSoma1 {
        public int lostUnits;
    }

    /// <summary>
    /// Progress flags for one mission pack; SetMissionPackProgress only ever ORs them on, so once a
    /// pack is bought, unlocked or marked it stays so.
    /// </summary>
    [SaveGameSerialize]
    public class PackStatus {
        public IgDatabase.MissionPack.Ident id;
        public bool wasbuy;
        public bool wasunlock;
        /// <summary>
        /// Set from the toold argument of SetMissionPackProgress and returned by IsMissionPackOld.
        /// </summary>
        public bool wasnew;
    }

    /// <summary>
    /// Stored sign-in data and sharing preference for the Twitter integration; GetTwitterPref
    /// creates an empty one on demand.
    /// </summary>
    [SaveGameSerialize]
    public class TwitterPref {
        public string user_id;
        public string user_screen_name;
        public string user_token;
        public string user_token_secret;
        public bool post;
        /// <summary>
        /// Cleared in OnGameUpdate after every load and left unset by SetTwitterPref, so it does
        /// not carry over between sessions.
        /// </summary>
        public byte[] userIcon;
    }

    /// <summary>
    /// Stored sign-in data and sharing preference for the Facebook integration, created empty on
    /// first access by GetFacebookPref.
    /// </summary>
    [SaveGameSerialize]
    public class FacebookPref {
        public string userName;
        public string accessToken;
        public bool post;
    }



    /// <summary>
    /// A challenge id with the time it was assigned or completed; shared starts as an empty flag
    /// array.
    /// </summary>
    [SaveGameSerialize]
    public class Challenge {
        public string id;
        public DateTimeOffset timestamp;
        public bool[] shared = new bool[0];
    }

    /// <summary>
    /// Owned quantity of one shop item; ChangeShopItemCount removes an entry once its count reaches
    /// zero and never appends one with a zero or negative count.
    /// </summary>
    [SaveGameSerialize]
    class ShopItem {
        public string id;
        public int count;
    }

    /// <summary>
    /// Per-item "seen" and "new" flags for the shop, kept separately for items and ammunition;
    /// AddViewShopItem overwrites the constructor defaults when it creates a state.
    /// </summary>
    [SaveGameSerialize]
    public class ShopState {
        public string id;
        public bool view;
        public bool newView;
        public bool newEquip;
        public ShopState() {
            view = false;
            newView = newEquip = true;
        }
    }

    /// <summary>
    /// One pending reward piece; AddSpecialRewardPart appends it and ClearEmptySpecialRewardParts
    /// drops entries whose count fell to zero or below.
    /// </summary>
    [SaveGameSerialize]
    public class SpecialRewardPart
    {
        public string tag;
        public string type;
        public int count;
    }

    /// <summary>
    /// Root object written by IgDataStore and UnitySerializer; private members marked Serialize are
    /// persisted too, while DoNotSerialize members such as the modification tags exist only at
    /// runtime.
    /// </summary>
    [SaveGameSerialize]
	public class Data {

		/// <summary>
		/// UpdateAnticheatHash stamps dataVersion with this value, and CheckCheat without force
		/// inspects balances only when the stored dataVersion is lower.
		/// </summary>
		[DoNotSerialize]
        const int currentDataVersion = 201408150; // Version of data. Just increment it's to reset incorrect values in profile.

        /// <summary>
        /// Bundle version of the build that last saved this data; updated through SetBundleVersion
        /// on every Save and SaveBinary.
        /// </summary>
        [Serialize]
        int bundleVersion;
        /// <summary>
        /// The bundle version stored before the latest change, or 0 if none has been recorded yet.
        /// </summary>
        [Serialize]
        int prevBundleVersion;
        /// <summary>
        /// MD5 digest from CalculateAnticheatHash; AnticheatHashCheck compares a fresh digest
        /// against it.
        /// </summary>
        [Serialize]
        byte[] hashCode;


        public int challengePoints = 0;
        /// <summary>
        /// Stat ids of the active team, sized MAX_TEAM_SIZE; empty slots hold null or an empty
        /// string.
        /// </summary>
        public string[] team = new string[IgPlayerProfile.MAX_TEAM_SIZE];
		/// <summary>
		/// Null means the current challenges were never set up; InitCurrentChallenges allocates
		/// CURRENT_CHALLENGES_NUM slots.
		/// </summary>
		public Challenge[] currentChallenges = null;
        public Challenge[] completeChallenges = new Challenge[0];
        public MissionStatus[] missions = new MissionStatus[0];
        public PackStatus[] packsProgress = new PackStatus[0];
        public TwitterPref twitterPref = null;
        public FacebookPref facebookPref = null;
        public DateTimeOffset dateLastAdvice = new DateTime(2014, 1, 1);
		public DateTimeOffset dateLastChallengesRelol = new DateTime(2014, 1, 1);
        public string lastMission = null;
		[Serialize]
		public int showPropositionCount = 0;
		public int sharingProgressPoints = 0;
        public int energyCount = -1;
        public DateTimeOffset energyLastDate = new DateTime(2014, 1, 1);
        public int energySeconds = 10;
        public List<IgDatabase.BankItem> coinsList = new List<IgDatabase.BankItem>();
        public List<IgDatabase.BankItem> gemsList = new List<IgDatabase.BankItem>();
        /// <summary>
        /// Purchase ids kept until RemovePurchase takes them out; isPurchase reports whether any
        /// are left.
        /// </summary>
        public List<string> idPurchase = new List<string>();
		[DoNotSerialize]
		public IgModTag mTag, mSaveTag;
        /// <summary>
        /// True only for a Data built by the constructor; the profile constructor runs first-time
        /// setup and clears it, so a loaded profile saved with false skips that setup.
        /// </summary>
        public bool firstTime = true;

		[Serialize]
		DateTime timeStamp = DateTime.MinValue;
		[Serialize]
		public SwitchableData main;
		[Serialize]
		public SwitchableData tutorial;

		[Serialize]
		public int lastPropositionMessage = -1;
		/// <summary>
		/// Overwritten with currentDataVersion by each UpdateAnticheatHash, which decides whether
		/// CheckCheat(false) inspects the values.
		/// </summary>
		[Serialize]
		int dataVersion = 187903140;
		[Serialize]
		string versionType = string.Empty;
		[Serialize]
		int IgLogisticsPanelCount = -1;
        [Serialize]
        DateTimeOffset IgLogisticsPanelDate = new DateTime(2014, 1, 1);
		[Serialize]
		DateTimeOffset dateLastCupon = new DateTime(2014, 1, 1);
		[Serialize]
		int IgLogisticsPanelSecond = 0;
		[Serialize]
		public bool inventoryIsOpen = true;

        /// <summary>
        /// Tutorial hint flags and counters indexed by the integer value of TutorialHint and
        /// TutorialHintValue; both arrays grow on demand, and missing indices read as false or 0.
        /// </summary>
        public bool[] hints = new bool[0];
        public int[] hintsValues = new int[0];
        /// <summary>
        /// Bit set of paid advice ids, read and written through IgUtils.GetBitSet and SetBitSet.
        /// </summary>
        public uint[] advicesPaid = new uint[0];

        public QuataNor.Multiplayer.IgTeamData[] teamsStored;

        /// <summary>
        /// Only main is created here; tutorial stays null until CreateTutorial, so sdata depends on
        /// SwitchToTutorial having run before tutorial mode is used.
        /// </summary>
        public Data() {
			main = new SwitchableData();
        }

        public int GetBundleVersion() {
            return bundleVersion;
        }

        /// <summary>
        /// Returns false when v is already stored; otherwise moves a non-zero current value into
        /// prevBundleVersion. Example: stored 0, set 120 gives 120 with previous 0; then set 130
        /// gives 130 with previous 120.
        /// </summary>
        public bool SetBundleVersion(int v) {
            if (bundleVersion == v) {
                return false;
            }
            if (bundleVersion != 0) {
                prevBundleVersion = bundleVersion;
            }
            bundleVersion = v;
            return true;
        }

        /// <summary>
        /// If the stored version differs from the running build, the profile has not been saved by
        /// this build yet and the stored version is the one updated from; otherwise
        /// prevBundleVersion is. A v of 0 or less matches any recorded version. Example: build 130,
        /// stored 130, previous 120: v=120 true, v=110 false, v=0 true; previous 0 gives false.
        /// </summary>
        public bool CheckOldBundleVersion(int v) {
            if (bundleVersion != IgBuildSettings.bundleVersionNumber) {
                if (v <= 0) {
                    return true;
                }
                return v == bundleVersion;
            }
            if (prevBundleVersion == 0) {
                return false;
            }
            if (v <= 0) {
                return true;
            }
            return v == prevBundleVersion;
        }

        /// <summary>
        /// True while no version change has ever been recorded, meaning every save so far came from
        /// one build.
        /// </summary>
        public bool CheckInstallWithoutUpdateVersion() {
            return prevBundleVersion == 0;
        }

        /// <summary>
        /// Replaces any existing tutorial state with a fresh, empty SwitchableData.
        /// </summary>
        public void CreateTutorial() {
			tutorial = new SwitchableData();
		}

        public void DropTutorial() {
			tutorial = null;
		}

		/// <summary>
		/// Order matters: the checker first verifies the hash of the current state, then the
		/// timestamp changes, and Dispose re-stamps the hash so that it includes the new timestamp.
		/// </summary>
		public void OnModify(IgPlayerProfile profile) {
            ++mTag;
            using (new AnticheatHashChecker(profile)) {
                timeStamp = DateTime.UtcNow;
            }
		}
		
		/// <summary>
		/// Hashes main money, gems and timestamp ticks as BitConverter bytes, then each shop item's
		/// UTF-8 id and count in array order, so reordering items also changes the digest; tutorial
		/// values are not included.
		/// </summary>
		byte[] CalculateAnticheatHash() {
			var md5 = new MD5CryptoServiceProvider();
			var stream = new MemoryStream();
			
			IgUtils.WriteBytesToStream(BitConverter.GetBytes(main.GetMoney()), stream);
			IgUtils.WriteBytesToStream(BitConverter.GetBytes(main.GetGems()), stream);
			IgUtils.WriteBytesToStream(BitConverter.GetBytes(timeStamp.Ticks), stream);
			main.AddItemsToStream(stream);
			
			return md5.ComputeHash(stream.ToArray());
		}
		
		/// <summary>
		/// Also raises dataVersion to currentDataVersion, so after any re-stamp CheckCheat(false)
		/// returns false until the constant is increased again.
		/// </summary>
		public void UpdateAnticheatHash() {
			dataVersion = currentDataVersion;
			hashCode = CalculateAnticheatHash();
		}
		
		public bool AnticheatHashCheck() {
			return IgUtils.ArrayCompare(CalculateAnticheatHash(), hashCode, false);
		}
		
		/// <summary>
		/// Unless forced, returns false for data already stamped with the current version.
		/// Otherwise flags main gems above 500000000 or any main shop item count above 500000.
		/// </summary>
		public bool CheckCheat(bool force) {
			if(!force && dataVersion >= currentDataVersion) return false;

			if(main.GetGems() > 500000000)
				return true;

            if (main.CheckItemsCheat())
                return true;

			return false;
		}

        #region Inner classes

        /// <summary>
        /// The state swapped out in tutorial mode; money, gems and shopItems are private so that
        /// writes go through setters that wrap the anticheat checker.
        /// </summary>
        [SaveGameSerialize]
        public class SwitchableData {
            [Serialize]
            int money;
            [Serialize]
            int gems;
            /// <summary>
            /// Ids of special rewards received; null and an empty array both mean none, and
            /// SetSpecialReward replaces either with a one-element array.
            /// </summary>
            public string[] specialRewards = null;

            public UnitInfo[] unitInfos = new UnitInfo[0];
            /// <summary>
            /// Fixed LOOT_CAP slots by default; an empty slot holds null, and SetLoot can grow the
            /// array beyond the cap.
            /// </summary>
            public string[] loot = new string[LOOT_CAP];
            [Serialize]
            ShopItem[] shopItems = new ShopItem[0];
            public string[] ammunition = new string[0];
            public ShopState[] itemsStates = new ShopState[0];
            public ShopState[] ammosStates = new ShopState[0];
            public SpecialRewardPart[] specialRewardParts = new SpecialRewardPart[0];

            public SwitchableData() {
            }

            public int GetMoney() {
                return money;
            }

            public int GetGems() {
                return gems;
            }

            /// <summary>
            /// Asserts the value is already rounded by IgGameMode.MoneyRoundUp; the checker
            /// re-stamps the hash from main data even when this instance is the tutorial one.
            /// </summary>
            public void SetMoney(int v, IgPlayerProfile profile) {
                using (new AnticheatHashChecker(profile)) {
                    IgUtils.Assert(v == IgGameMode.MoneyRoundUp(v));
                    money = v;
                }
            }

            public void SetGems(int v, IgPlayerProfile profile) {
                using (new AnticheatHashChecker(profile)) {
                    gems = v;
                }
            }

            /// <summary>
            /// Returns -1 when the array is null or no entry matches; null entries are skipped.
            /// </summary>
            int FindShopItemIndex(string id) {
                if (shopItems == null) {
                    return -1;
                }
                return Array.FindIndex(shopItems, obj => obj != null && obj.id == id);
            }

            public int GetShopItemCount(string id) {
                int index = FindShopItemIndex(id);
                return index >= 0 ? shopItems[index].count : 0;
            }

            public List<string> GetListShopItems() {
                List<string> list = new List<string>();
                if (shopItems != null) {
                    foreach (var item in shopItems) {
                        if (item != null && item.count > 0) {
                            list.Add(item.id);
                        }
                    }
                }
                return list;
            }

            /// <summary>
            /// count is a signed delta and zero succeeds without change. For an existing entry a
            /// result below zero is refused and leaves it untouched, and a result of zero removes
            /// it. Example: holding 2, delta -2 removes the entry, delta -3 returns false. A
            /// missing entry accepts only positive deltas. Callers must call Modified themselves.
            /// </summary>
            public bool ChangeShopItemCount(string id, int count, IgPlayerProfile profile) {
                if (count == 0) {
                    return true;
                }

                int index = FindShopItemIndex(id);
                if (index >= 0) {
                    ShopItem item = shopItems[index];
                    if (item.count + count < 0) {
                        return false;
                    }
                    using (new AnticheatHashChecker(profile)) {
                        item.count += count;
                        if (item.count == 0) {
                            IgUtils.ArrayRemoveAt(ref shopItems, index);
                        }
                    }
                    return true;
                } else {
                    if (count < 0) {
                        return false;
                    }
                    var item = new ShopItem();
                    item.id = id;
                    item.count = count;
                    using (new AnticheatHashChecker(profile)) {
                        IgUtils.ArrayAppend(ref shopItems, item);
                    }
                    return true;
                }
            }

            /// <summary>
            /// Drops null entries and entries whose database item is missing or not available to
            /// the given profile; returns IgUtils.ArrayRemoveIf's result.
            /// </summary>
            public bool RemoveUnavailableItems(IgPlayerProfile profile) {
                if (shopItems == null) {
                    return false;
                }
                using (new AnticheatHashChecker(profile)) {
                    return IgUtils.ArrayRemoveIf(ref shopItems,
                        i => {
                            if (i == null) {
                                return true;
                            }
                            var si = IgDatabase.instance.FindShopItemById(i.id);
                            if (si == null || !si.IsAvailable(profile)) {
                                return true;
                            } else {
                                return false;
                            }
                        });
                }
            }

            /// <summary>
            /// Writes the UTF-8 id and then the count bytes of each non-null item;
            /// CalculateAnticheatHash depends on this exact layout.
            /// </summary>
            public void AddItemsToStream(MemoryStream stream) {
                if (shopItems == null) {
                    return;
                }
                foreach (var item in shopItems) {
                    if (item != null) {
                        IgUtils.WriteBytesToStream(Encoding.UTF8.GetBytes(item.id), stream);
                        IgUtils.WriteBytesToStream(BitConverter.GetBytes(item.count), stream);
                    }
                }
            }

            /// <summary>
            /// An owned quantity above 500000 of any single item counts as cheating for CheckCheat.
            /// </summary>
            public bool CheckItemsCheat() {
                if (shopItems == null) {
                    return false;
                }
                foreach (var item in shopItems) {
                    if (item != null && item.count > 500000) {
                        return true;
                    }
                }
                return false;
            }

            public void ClearItems(IgPlayerProfile profile) {
                using (new AnticheatHashChecker(profile)) {
                    shopItems = new ShopItem[0];
                }
            }
        }

        /// <summary>
        /// Scope guard for writes to hashed values: the constructor verifies the current hash and
        /// reports a fatal cheat on mismatch, and Dispose re-stamps the hash so the write inside
        /// the scope becomes the new baseline.
        /// </summary>
        class AnticheatHashChecker : IDisposable {
            IgPlayerProfile profile;

            public AnticheatHashChecker(IgPlayerProfile profile) {
                this.profile = profile;

                if (!profile.data.AnticheatHashCheck()) {
                    profile.ReportCheat(true);
                }
            }

            public void Dispose() {
                profile.data.UpdateAnticheatHash();
            }
        }

        #endregion
	}

    public class GemsConversion {
        public int gems;
        public int money;
    }

    /// <summary>
    /// Indices into MissionStatus.hints for per-mission flags at each difficulty.
    /// </summary>
    public enum MissionHint {
        PERFECT_EASY = 0,
        PERFECT_NORMAL = 1,
        PERFECT_HARD = 2,
        FIRST_EASY = 3,
        FIRST_NORMAL = 4,
        FIRST_HARD = 5,
        TUTORIAL_VIDEO_EASY = 6,
        TUTORIAL_VIDEO_NORMAL = 7,
        TUTORIAL_VIDEO_HARD = 8,
    }

    /// <summary>
    /// Values are indices into Data.hints; gaps between values are allowed, and SkipAllHints also
    /// sets the unused indices inside the range.
    /// </summary>
    public enum TutorialHint {
        OPTIONS_SLIDER_GEN = 0,
        OPTIONS_SLIDER_IND = 1,
        MISSIONS_ABOUT = 2,
        MISSIONS_SELECT_COMP = 6,
        MISSIONS_SELECT_NEXT = 7,
        MONEYSHOP_SLIDER = 8,
        ACHIEVEMENTCENTER_ABOUT = 9,
        ACHIEVEMENTCENTER_SLIDER = 10,
        TEAM_CAROUSEL = 11,
        TEAM_ARC_SECONDARY = 13,
        TEAM_ARC_PRIMARY = 14,
        SHOP_LOOT_CHANGED_YELLOW = 21,
        TEAM_CAROUSEL_FIXED = 22,
        RAR_ITEM = 23,
        UNIT_INFO_UPGRADE_CHRACTERISTICS = 32,
        UNIT_INFO_UPGRADE_LEVEL = 33,
        UNIT_INFO_EQUIPMENT_INFO = 36,
        UNIT_INFO_SHOP = 37,
        UNIT_INFO_INVENTORY = 38,
        UNIT_INFO_CHESTS = 39,
        UNIT_INFO_SIGN = 43,
        UNIT_INFO_WORKSHOP = 44,
        MISSIONS_ELDEDEX_PACK = 50,
        ITEMS_PANEL = 60,
        TASK_PANEL = 61,
        LOST_CHEST = 62,
        FACEBOOK_PAGE = 63,
        BONUS_LOOT = 64,
        BONUS_DESTROY = 65,
        BONUS_LOOT_AP = 66,
        BONUS_LOOT_HP = 67,
        BONUS_LOOT_DMG = 68,
        BONUS_LOOT_CD = 69,
        BONUS_LOOT_RF = 70,
        MONEY_LOWCOINS = 71,
        MONEY_LOWCOINS_SHOW = 72,
        MONEY_LOWGEMS = 73,
        MONEY_LOWGEMS_SHOW = 74,
        COUNTER_PANEL = 75,
        KAMIKADZE = 76,
        SPAWN_COUNTER_PANEL = 77,
        SPAWN_INDICATOR = 78,
        CHALLENGE_PAUSEINFO = 80,
        UNBLOCKED_SKILL_INFO = 81,
        BLOCK_FIRST_ADVICE = 89,
        MEXP5_ALARM_SCENE = 93,
        KNDRW8_BOSS_SCENE = 94,
        SOMAG4_PRISONERS_SCENE = 95,
        SOMAG4_RUNAWAY_SCENE = 96,
        OPEN_CHEST_WITH_PHOENIX = 97,
        OPEN_CHEST_AFTER_DEFEAT = 98,
        CHEATER_REPORTED = 99,
        SKIP_LIKEIT_DIALOG = 100,
        SKIP_PROPOSITION_FB = 101,
        SKIP_PROPOSITION_VK = 102,
        SKIP_PROPOSITION_GPLUS = 103,
        SKIP_PROPOSITION_THUMBLR = 104,
        SKIP_PROPOSITION_TWITTER = 105,
        SKIP_PROPOSITION_YOUTUBE = 106,
        SHOWN_TUTORIAL_COMICS = 108,
        SHOWN_GUIDE_INFO_HERO = 109,
        SHOWN_GUIDE_INFO_ENEMY = 110,
        SHOWN_GUIDE_HUD = 111,
        SHOWN_GUIDE_LUSTRE_HERO = 112,
        SHOWN_GUIDE_LUSTRE_ENEMY = 113,
        AVAILABLE_SHOP_BUTTON = 114,
    }

    /// <summary>
    /// Indices into Data.hintsValues for stored hint counters.
    /// </summary>
    public enum TutorialHintValue {
        MONEY_LOWCOINS_CHECK = 0,
        MONEY_LOWGEMS_CHECK = 1,
        SKIP_AI_COUNT = 2,
    }

	#endregion



    public delegate void ChangeShopMoney();

    /// <summary>
    /// Number of loot slots AddLoot fills, and the count at which IsFullLoot reports full.
    /// </summary>
    public static readonly int LOOT_CAP = 3;
    public static readonly int MAX_TEAM_SIZE = 3;
    public static readonly int CURRENT_CHALLENGES_NUM = 3;
    /// <summary>
    /// A single AddMoney or AddGems call above these amounts triggers ReportCheat(true) before the
    /// balance is changed.
    /// </summary>
    static readonly int maxAddMoney = 3000000;
    static readonly int maxAddGems = 100;
    /// <summary>
    /// Storage key used by IgDataStore for the serialized profile; Load finds no profile if it
    /// changes.
    /// </summary>
    public static readonly string PREFS_KEY = "PROFILE MOBILE 2.0 PREMIUM";

    Data data;
    bool isTutorialMode;
    /// <summary>
    /// Set by Modified, loads and mode switches, and consumed by Pulse, so many changes within one
    /// pulse interval raise onModify only once.
    /// </summary>
    bool callOnModify;
    /// <summary>
    /// Gates Save: it stays false after a failed load, so a broken profile is not overwritten.
    /// </summary>
    bool successLoaded;
    /// <summary>
    /// Called by the bank-list AddMoney: changeMoneyGood after lists were replaced and saved,
    /// changeMoneyBad when the input was unusable.
    /// </summary>
    public ChangeShopMoney changeMoneyGood;
    public ChangeShopMoney changeMoneyBad;

    /// <summary>
    /// Builds the systems, wires statistics entries and profile changes into achievement updates,
    /// then tries to load the stored profile; on success the loaded data replaces the fresh one.
    /// </summary>
    public IgPlayerProfile() {
        data = new Data();
        stats = new IgStats();
        achievements = new IgAchievementsManager();
        stats.onAddEntry += achievements.Update;
        onModify += () => achievements.Update(0u);

        if (Load(false)) {
            // Remembers the stored version before any Save stamps the running build into it, or -1
            // when no profile was loaded.
            bundleVersionAtStart = data.GetBundleVersion();
        } else {
            bundleVersionAtStart = -1;
        }

        // Runs for a new profile or when loading failed and the fresh Data remained. The hash is
        // stamped first because the fresh Data has no hash and the checkers inside InitInventory
        // would otherwise report a mismatch.
        if (data.firstTime) {
            data.UpdateAnticheatHash();
            data.firstTime = false;
            InitInventory();
            InitTeams();
            Modified();
        }

        // Registers Pulse at a one-second interval and saves everything when the app loses focus
        // or is paused.
        if (IgApp.canUse) {
            IgSingletonMonoBehaviourAuto<IgApp>.i.AddPulse(Pulse, 1f);
            IgSingletonMonoBehaviourAuto<IgApp>.i.onFocus += f => {
                if (!f) {
                    SaveAll();
                }
            };
            IgSingletonMonoBehaviourAuto<IgApp>.i.onPause += p => {
                if (p) {
                    SaveAll();
                }
            };
        }

        // Passes each dispatched game event to IgGameEventDispatcher.Dispatch together with this
        // profile.
        IgGameEventDispatcher.AddHandler(e => IgGameEventDispatcher.Dispatch(this, e));
    }


    #region events

    public event Action onModify;
    /// <summary>
    /// Receives the signed change and the currency: positive for additions, negative for spending.
    /// </summary>
    public event Action<int/*delta*/, IgCurrency> onChangeMoney;
    /// <summary>
    /// Static event raised by OnSaveData.
    /// </summary>
    public static event Action onSave;
    #endregion events

    #region properties

    /// <summary>
    /// Target for unit, shop, loot and currency writes; it is the tutorial data in tutorial mode,
    /// which SwitchToTutorial creates before switching.
    /// </summary>
    Data.SwitchableData sdata { get { return !isTutorialMode ? data.main : data.tutorial; } }

    /// <summary>
    /// Reference to Statistic system.
    /// </summary>
    public IgStats stats { get; private set; }
    /// <summary>
    /// Reference to Achievements system.
    /// </summary>
    public IgAchievementsManager achievements { get; private set; }
    /// <summary>
    /// Indicates attempt to load profile.
	/// </summary>
    public bool wasSuccessLoaded { get { return successLoaded; } }

	/// <summary>
	/// Lets Save run even when Load did not set the flag.
	/// </summary>
	public void SetSuccessLoaded() {
		successLoaded = true;
	}
	#endregion

	#region TUT_HINTS
    /// <summary>
    /// Indices outside the stored array read as not set.
    /// </summary>
    public bool GetHint(TutorialHint h) {
		var ih = (int)h;
        return ih >= 0 && ih < data.hints.Length && data.hints[ih];
    }

	public int GetHintValue(TutorialHintValue t) {
		var ih = (int)t;
		return ih >= 0 && ih < data.hintsValues.Length ? data.hintsValues[ih] : 0;
	}

    public void SetHint(TutorialHint h) {
        SetHint(h, true);
    }

    /// <summary>
    /// Negative values are ignored; the array grows to fit the index, and Modified runs only when
    /// the stored flag actually changes. Example: 10 flags stored, setting BLOCK_FIRST_ADVICE (89)
    /// grows the array to 90.
    /// </summary>
    public void SetHint(TutorialHint h, bool v) {
        var ih = (int)h;
        if (ih < 0) {
            return;
        }
        IgUtils.ArrayGrow(ref data.hints, ih + 1);
        if (data.hints[ih] == v) {
            return;
        }
        data.hints[ih] = v;
        Modified();
    }

    /// <summary>
    /// One-shot check: returns true and marks the hint the first time, then false on every later
    /// call.
    /// </summary>
    public bool CheckHint(TutorialHint hint) {
        if (GetHint(hint)) {
            return false;
        } else {
            SetHint(hint);

            return true;
        }
    }

	/// <summary>
	/// Same growth and no-change rules as SetHint, applied to the counters array.
	/// </summary>
	public void SetHintValue(TutorialHintValue t, int v) {
		var ih = (int)t;
		if(ih < 0)
			return;
		IgUtils.ArrayGrow(ref data.hintsValues, ih + 1);
		if(data.hintsValues[ih] == v)
			return;
		data.hintsValues[ih] = v;
		Modified();
	}

	/// <summary>
	/// Read-add-write on the counter; a missing index starts from 0.
	/// </summary>
	public void AddHintValue(TutorialHintValue t, int v) {
		SetHintValue(t, v + GetHintValue(t));
	}

	public void ResetAllHints() {
		data.hints = new bool[0];
		data.hintsValues= new int[0];
		Modified();
	}

	/// <summary>
	/// Marks every index up to the largest TutorialHint value below BLOCK_FIRST_ADVICE, which is
	/// 81, leaving BLOCK_FIRST_ADVICE itself unset, and then sets the comics hint.
	/// </summary>
	public void SkipAllTutorialHints() {
		SkipAllHints((int)TutorialHint.BLOCK_FIRST_ADVICE);
		SetHint(TutorialHint.SHOWN_TUTORIAL_COMICS, true);
	}

	/// <summary>
	/// Finds the largest enum value below toHint and sets every index from 0 to it, gaps included;
	/// Modified runs only if any flag was off. If no value is below toHint, maxid becomes 1 and
	/// index 0 is still set.
	/// </summary>
	public void SkipAllHints(int toHint) {
		Array values = Enum.GetValues( typeof(TutorialHint) );
		int maxid = 0;
		foreach(int val in values) {
			if(val >= toHint)
				continue;
			if(val > maxid)
				maxid = val;
		}
		++maxid;
		IgUtils.ArrayGrow(ref data.hints, maxid);
		bool modf = false;
		for(int i=0; i<maxid; ++i) {
			if(data.hints[i])
				continue;
			modf = true;
			data.hints[i] = true;
		}
		if(modf)
			Modified();
	}
	#region mission hints

	/// <summary>
	/// False when there is no mission record, no hint array or the index is outside it.
	/// </summary>
	public bool GetMissionHint(string id, MissionHint h) {
		if(data.missions == null)
			return false;

		int index = Array.FindIndex(data.missions, obj => obj.id == id);
        if (index == -1) {
            return false;
        }

        MissionStatus mission = data.missions[index];
		if(mission.hints == null)
			return false;

        int ih = (int)h;
        return ih >= 0 && ih < mission.hints.Length && mission.hints[ih];
    }

    public void SetMissionHint(string id, MissionHint h) {
		SetMissionHint(id, h, true);
	}

	/// <summary>
	/// A missing record is created through SetMissionPlayed and looked up again; unlike SetHint,
	/// Modified runs even when the value was already set.
	/// </summary>
	public void SetMissionHint(string id, MissionHint h, bool v) {
		if(data.missions == null)
			return;

		int index = Array.FindIndex(data.missions, obj => obj.id == id);		
        if (index == -1) {
			IgPlayerProfile.instance.SetMissionPlayed(id);

			index = Array.FindIndex(data.missions, obj => obj.id == id);
			if(index == -1)
				return;
        }
        MissionStatus mission = data.missions[index];
		
        int ih = (int)h;
		if(ih < 0)
			return;
		IgUtils.ArrayGrow(ref mission.hints, ih + 1);
		mission.hints[ih] = v;
		Modified();
	}
    #endregion
    #endregion
	
	public GemsConversion gemsConversion { get; private set; }

    public int bundleVersion { get { return data.GetBundleVersion(); } }
	
	/// <summary>
	/// See Data.CheckOldBundleVersion; pass 0 or less to ask whether any earlier version was
	/// recorded.
	/// </summary>
	public bool WasUpdateFromVersion(int v) {
		return data.CheckOldBundleVersion(v);
	}

	public bool WasInstalWithoutUpdate() {
		return data.CheckInstallWithoutUpdateVersion();
	}

    /// <summary>
    /// Set once in the constructor from the loaded data and unaffected by later saves.
    /// </summary>
    public int bundleVersionAtStart { get; private set; }

	public int lastPropositionMessage {
		get { return data.lastPropositionMessage; }
		set {
			if(data.lastPropositionMessage == value)
				return;

			data.lastPropositionMessage = value;
			Modified();
		}
	}

	public int showPropositionCount {
		get { return data.showPropositionCount; }
		set {
			if(data.showPropositionCount == value)
				return;

			data.showPropositionCount = value;
			Modified();
		}
	}

	/// <summary>
	/// Unlike the neighbouring setters, this one does not call Modified, so the change is written
	/// only when a later modification or a forced save triggers Save.
	/// </summary>
	public bool inventoryIsOpen {
		get { return data.inventoryIsOpen; }
		set {	data.inventoryIsOpen = value; }
	}

	#region Shop methods

    public bool AdviceIsPaid(int id) {
        return IgUtils.GetBitSet(data.advicesPaid, id);
    }

    /// <summary>
    /// Sets the bit without calling Modified.
    /// </summary>
    public void PayForAdvice(int id) {
        IgUtils.SetBitSet(ref data.advicesPaid, id);
    }

	public int GetShopItemCount(string id) {
		return sdata.GetShopItemCount(id);
	}

    /// <summary>
    /// Walks every shop item known to the database and stops at the first one owned.
    /// </summary>
    public bool HasShopItems() {
        var ids = IgDatabase.instance.AllShopItems;
        for (int i = 0; i < ids.Count; ++i) {
            if (GetShopItemCount(ids[i].id) > 0) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Owned count minus the count equipped in unit slots. Example: 3 medikits owned and 2 equipped
    /// gives 1; in non-slot mode nothing counts as equipped.
    /// </summary>
    public int GetAvailableShopItemCount(string id) {
        return GetShopItemCount(id) - GetShopItemCountFromUnits(id);
    }

	/// <summary>
	/// Passes a negated count, so a missing item or too small a stack returns false without any
	/// change.
	/// </summary>
	public bool SpentShopItem(string id, int count = 1) {
		if(!sdata.ChangeShopItemCount(id, -count, this))
			return false;
		Modified();
		return true;
	}

	/// <summary>
	/// Clears an equipment slot without changing owned counts; invalid units, empty item arrays and
	/// out-of-range slots are ignored.
	/// </summary>
	public void SpentShopItemFromUnit(string statId, int slot) {
        UnitInfo ui = GetUnitInfo(statId);
		if (ui == null || ui.desc == null || ui.desc.items == null  || ui.desc.items.Length == 0 || slot < 0 || slot >= ui.desc.items.Length)
			return;
		ui.desc.items[slot] = null;
		Modified();
	}

	public void AddShopItem(string id) {
		AddShopItem(id, 1);
	}

	public void AddShopItem(string id, int count) {
		AddShopItem(sdata, id, count);
	}

    /// <summary>
    /// Unknown ids are ignored. The count change is applied, and the item's view state is recorded
    /// as new only if the database marks it both buyable and new.
    /// </summary>
    void AddShopItem(Data.SwitchableData _sdata, string id, int count) {
		Data.SwitchableData _data = _sdata;

		IgDatabase.ShopItem si = IgDatabase.instance.FindShopItemById(id);
        if (si == null)
            return;
		_data.ChangeShopItemCount(id, count, this);
		AddViewShopItem(id, si.buy && si.isnew, true, false);
		Modified();
	}

	/// <summary>
	/// Bounds the slot by desc.ItemsCount and resizes the items array before writing; ownership is
	/// not checked, and the item's new flags are cleared.
	/// </summary>
	public void SetShopItemToUnit(string statId, string shopItemId, int slot) {
        UnitInfo ui = GetUnitInfo(statId);
		if (ui == null || slot < 0 || slot >= ui.desc.ItemsCount)
			return;
		ui.desc.ResizeItems();
        ui.desc.items[slot] = shopItemId;
		SeeEquipShopItem(shopItemId, false);
		SeeViewShopItem(shopItemId, false);
		Modified();
	}
	
	/// <summary>
	/// Returns the unit's live items array after resizing, so writes to it change the profile
	/// without calling Modified.
	/// </summary>
	public string[] GetShopItemsFromUnit(string statId) {
        UnitInfo ui = GetUnitInfo(statId);
        if (ui != null) {
            ui.desc.ResizeItems();
			return ui.desc.items;
        } else {
			return null;
        }
	}

    /// <summary>
    /// Zero outside item-slot mode. Units whose items do not contain the id are skipped, and slots
    /// beyond ItemsCount are not counted even if the array is longer.
    /// </summary>
    public int GetShopItemCountFromUnits(string shopItemId) {
        if (!itemSlotsMode) {
            return 0;
        }
        int result = 0;
        Data.SwitchableData _data = sdata;
        if(_data.unitInfos == null || _data.unitInfos.Length == 0)
            return 0;
        for(int unit = 0; unit < _data.unitInfos.Length; ++unit) {
            if(_data.unitInfos[unit].desc.items == null || _data.unitInfos[unit].desc.items.Length == 0)
                continue;
            int index = Array.FindIndex<string>(_data.unitInfos[unit].desc.items, obj => obj == shopItemId);
            if(index == -1)
                continue;
            int count = Mathf.Min(_data.unitInfos[unit].desc.items.Length, _data.unitInfos[unit].desc.ItemsCount);
            for (int i = 0; i < count; i++) {
                if (_data.unitInfos[unit].desc.items[i] == shopItemId) {
                    ++result;
                }
            }
        }

        return result;
    }

	public List<string> GetListShopItems() {
		return sdata.GetListShopItems();
	}
	
	/// <summary>
	/// Shop states are looked up in the ammunition or item list by the ammo flag; a missing state
	/// reads as not viewed.
	/// </summary>
	public bool IsViewShopItem(string id, bool ammo) {
		ShopState shopState = Array.Find(ammo ? sdata.ammosStates : sdata.itemsStates, obj => obj.id == id);
		if(shopState == null)
			return false;
		return shopState.view;
	}
	
	public bool IsNewViewShopItem(string id, bool ammo) {
		ShopState shopState = Array.Find(ammo ? sdata.ammosStates : sdata.itemsStates, obj => obj.id == id);
		if(shopState == null)
			return false;
		return shopState.newView;
	}
	
	/// <summary>
	/// True when any item in the chosen list still carries the new-view flag.
	/// </summary>
	public bool NewViewShopItemsExist(bool ammo) {
		return Array.Find(ammo ? sdata.ammosStates : sdata.itemsStates, obj => obj.newView) != null;
	}
	
	/// <summary>
	/// A new state starts viewed, with the flags given. An existing one is marked viewed and its
	/// flags are ANDed, so a flag once cleared stays cleared.
	/// </summary>
	public void AddViewShopItem(string id, bool newView, bool newEquip, bool ammo) {
		ShopState shopState = Array.Find(ammo ? sdata.ammosStates : sdata.itemsStates, obj => obj.id == id);
		if(shopState == null) {
			shopState = new ShopState();
			shopState.id = id;
            shopState.view = true;
			shopState.newView = newView;
			shopState.newEquip = newEquip;
			if(ammo) {
				IgUtils.ArrayAppend<ShopState>(ref sdata.ammosStates, shopState);
			} else {
				IgUtils.ArrayAppend<ShopState>(ref sdata.itemsStates, shopState);
			}	
		} else {
            shopState.view = true;
			shopState.newView &= newView;
			shopState.newEquip &= newEquip;
		}
		Modified();
	}
	
	/// <summary>
	/// Clears only the new-view flag; ids without a state are ignored.
	/// </summary>
	public void SeeViewShopItem(string id, bool ammo) {
		ShopState shopState = Array.Find(ammo ? sdata.ammosStates : sdata.itemsStates, obj => obj.id == id);
		if(shopState == null)
			return;
		shopState.newView = false;
		Modified();
	}
	
	public void SeeEquipShopItem(string id, bool ammo) {
		ShopState shopState = Array.Find(ammo ? sdata.ammosStates : sdata.itemsStates, obj => obj.id == id);
		if(shopState == null)
			return;
		shopState.newEquip = false;
		Modified();
	}

	/// <summary>
	/// Highest upgrade level among bought units not blocked by mission progress; 0 when none
	/// qualify.
	/// </summary>
	public int MaxAvailableUnitLevel() {
		int maxLevel = 0;		
		if(sdata.unitInfos != null) {
			foreach(UnitInfo ui in sdata.unitInfos) {
				if(!ui.isbuy)
					continue;
				if(IsUnitBlockedByMissions(ui.id))
					continue;
				IgMath.UpdateMax(ref maxLevel, ui.upgrades.level);
			}
		}		
		return maxLevel;
	}

	/// <summary>
	/// Items must be buyable, available and no higher than the best unit level. By C# precedence
	/// the last test reads "not new, or (in a pack and that pack available)". Available ammunition
	/// gets a view state, and free ammunition is bought right away.
	/// </summary>
	public void UpdateShopListForMissionProgress(bool ammo) {
        if (!ammo) {
			int unitlvl = MaxAvailableUnitLevel();

			List<IgDatabase.ShopItem> sitems = IgDatabase.instance.AllShopItems;
			
			for(int i=0; i<sitems.Count; ++i) {
                var si = sitems[i];
                if (!si.buy)
                    continue;
                if (!si.IsAvailable())
                    continue;
                if (si.item_level > unitlvl)
                    continue;
				
				if(!si.isnew || si.pack != IgDatabase.MissionPack.Ident.NONE && IgPlayerProfile.instance.IsMissionPackAvailable(si.pack))
					AddViewShopItem(si.id, si.isnew && si.buy, true, false);
			}
		} else {
			var ammunitions = IgDatabase.instance.ammunitions;
			if(ammunitions == null || ammunitions.Length == 0)
				return;
			for(int i=0; i<ammunitions.Length; ++i) {
				if(ammunitions[i].IsAvailable()) {
					AddViewShopItem(ammunitions[i].id, ammunitions[i].isnew && ammunitions[i].price > 0, ammunitions[i].isnew, true);
					if(ammunitions[i].price == 0)
						IgPlayerProfile.instance.BuyAmmunition(ammunitions[i].id);
				}					
			}
		}
		
		Modified();
	}

	public bool AmmunitionWasBuyed(string id) {
		if(sdata.ammunition == null || sdata.ammunition.Length == 0)
			return false;
		return sdata.ammunition.Contains<string>(id);
	}

	public string[] AmmunitionData {
		get { return sdata.ammunition; }
	}

	/// <summary>
	/// Appends the id only if absent; Modified runs either way.
	/// </summary>
	public void BuyAmmunition(string id) {	
		IgUtils.ArrayAppendUnique<string>(ref sdata.ammunition, id);
		Modified();
	}

	#region INTERVALS
	public void AdviceSetTimeLastNow() {
		data.dateLastAdvice = DateTimeOffset.Now;
		Modified();
	}

    public DateTimeOffset AdviceLastTimeCheck() {
		return data.dateLastAdvice;
    }

	public bool AdviceCanGiveMoney() {
		return IgUtils.CompareDateTimeOffset(data.dateLastAdvice, DateTimeOffset.Now) < 0;
	}
	#endregion

	#region Bank
	/// <summary>
	/// Both lists must be non-null and at least one non-empty. The stored lists are then replaced,
	/// the profile is saved with force and changeMoneyGood runs; otherwise changeMoneyBad runs.
	/// Missing or empty input also logs a stack trace.
	/// </summary>
	public void AddMoney(List<IgDatabase.BankItem> coinsListSK, List<IgDatabase.BankItem> gemsListSK) {
		
		if (coinsListSK == null || coinsListSK.Count == 0)
        {
			Util.LogStackTrace();
		}
		
		if (gemsListSK == null || gemsListSK.Count == 0)
        {
			Util.LogStackTrace();
		}

		// moneychange
		if ( (coinsListSK != null && gemsListSK != null) && (coinsListSK.Count > 0 || gemsListSK.Count > 0) ) {
			data.coinsList.Clear();
			data.gemsList.Clear();
			for ( int i = 0; i < coinsListSK.Count; ++i )
				data.coinsList.Add(coinsListSK[i]);
			for ( int i = 0; i < gemsListSK.Count; ++i )
				data.gemsList.Add(gemsListSK[i]);

			IgSingletonClassic<IgPlayerProfile>.instance.Save(true);

			if(changeMoneyGood != null)
				changeMoneyGood();							
		}
		else if(changeMoneyBad != null)
			changeMoneyBad();		
    }

	public List<IgDatabase.BankItem> GetCoins() {
		return data.coinsList;
	}

	public List<IgDatabase.BankItem> GetGems() {
		return data.gemsList;
	}
    #endregion Bank
    #endregion

    #region PURCHASE

    /// <summary>
    /// True while any purchase id is stored.
    /// </summary>
    public bool isPurchase() {
        if (data.idPurchase == null || data.idPurchase.Count == 0)
            return false;
        return true;
    }

    /// <summary>
    /// These change the list without calling Modified.
    /// </summary>
    public void RemovePurchase(string idPurchase) {
		data.idPurchase.Remove(idPurchase);
	}

    public void AddPurchase(string idPurchase){
		data.idPurchase.Add(idPurchase);	
	}
	#endregion

	#region Twitter
	/// <summary>
	/// Creates an empty preference on first access without calling Modified.
	/// </summary>
	public TwitterPref GetTwitterPref() {
        if (data.twitterPref == null) {
			data.twitterPref = new TwitterPref();
        }
		return data.twitterPref;
	}
	
	/// <summary>
	/// Replaces the whole preference, which leaves userIcon unset.
	/// </summary>
	public void SetTwitterPref(string uid, string usn, string ut, string uit, bool post) {
		data.twitterPref = new TwitterPref {
			user_id = uid,
			user_screen_name = usn,
			user_token = ut,
			user_token_secret = uit,
			post = post
		};
	}
	#endregion

	#region Facebook
	public FacebookPref GetFacebookPref() {
        if (data.facebookPref == null) {
			data.facebookPref = new FacebookPref();
        }
		return data.facebookPref;
	}
	
	public void SetFacebookPref(string userName, string accessToken, bool post) {
		data.facebookPref = new FacebookPref {
			userName = userName,
			accessToken = accessToken,
			post = post
		};
	}
	#endregion
	
	#region sharing
	public int SharingProgressPoints { get { return data.sharingProgressPoints; } }
	
	/// <summary>
	/// Returns the new total after adding pt.
	/// </summary>
	public int AddSharingPoints(int pt) {
		data.sharingProgressPoints += pt;
		Modified();
		return data.sharingProgressPoints;
	}
	#endregion

    #region team
    /// <summary>
    /// The getter returns the live array; writing its elements bypasses Modified, so replace the
    /// whole array to record a change.
    /// </summary>
    public string[] team {
        get { return data.team; }
        set {
            data.team = value;
			Modified();
        }
    }

	/// <summary>
	/// Empty when the array is null, has no entries or holds only null or empty ids.
	/// </summary>
	public bool IsTeamEmpty() {
		if(team == null || team.Length == 0)
			return true;

		for(int i = 0; i < team.Length; ++i)
			if(!string.IsNullOrEmpty(team[i]))
				return false;
		
		return true;
	}

    /// <summary>
    /// Returns MAX_TEAM_SIZE slots with cloned descriptions; ids without unit info leave null.
    /// GetUnitInfo may create unit records as a side effect.
    /// </summary>
    public IgUnitDesc[] MakeTeamDesc(string[] teamStats) {
        IgUnitDesc[] desc = new IgUnitDesc[MAX_TEAM_SIZE];
        if (teamStats == null || teamStats.Length == 0) {
            return desc;
        }
        for (int i = 0; i < teamStats.Length; ++i) {
            UnitInfo ui = GetUnitInfo(teamStats[i]);
            if (ui == null ) {
                continue;
            }
            desc[i] = ui.desc.Clone();
        }
        return desc;
    }
    #endregion

	#region IgTeamData
	/// <summary>
	/// Returns deep copies made with IgTeamData.MakeCloneTeam, so changes to them are stored only
	/// through SaveTeamData.
	/// </summary>
	public IgTeamData[] teamsStored { 
		get {
			if(data.teamsStored == null)
				return null;
            var src = data.teamsStored;
            var clone = new  IgTeamData[src.Length];
            for (int i = 0; i < src.Length; ++i) {
                if (src[i] != null) {
                    clone[i] = IgTeamData.MakeCloneTeam(src[i]);
                }
            }
            return clone;
		}
	}

	/// <summary>
	/// Replaces the stored team with the same uuid; unknown uuids and an empty list are ignored.
	/// </summary>
	public void SaveTeamData(IgTeamData d) {
		if(data == null)
			return;
		IgTeamData[] teams = data.teamsStored;
		if(teams == null || teams.Length == 0)
			return;
		int find = Array.FindIndex<IgTeamData>( teams, x => x.uuid == d.uuid );
		if(find == -1)
			return;
        teams[find] = d;
		data.teamsStored = teams;
		Modified();
	}

	/// <summary>
	/// Moves the team with the given uuid to the front and keeps the order of the rest. Example:
	/// [A, B, C] with C gives [C, A, B].
	/// </summary>
	public void RangeTeamData(string firstUuid) {
		if(data == null)
			return;		
		IgTeamData[] teams = data.teamsStored;
		if(teams == null || teams.Length == 0)
			return;
		int find = Array.FindIndex<IgTeamData>( teams, x => x.uuid == firstUuid );
		if(find == -1)
			return;
		var frst = teams[find];
		IgUtils.ArrayRemoveAt<IgTeamData>(ref teams, find);
		IgUtils.ArrayPushFront<IgTeamData>(ref teams, frst);
		data.teamsStored = teams;
		Modified();
	}
	#endregion	

	#region UNIT DESC & MONEY
	/// <summary>
	/// In tutorial mode the main and tutorial balances are added together.
	/// </summary>
	public int money {
		get { return data.main.GetMoney() + (isTutorialMode ? data.tutorial.GetMoney() : 0); }
	}

	public int gems {
		get { return data.main.GetGems() + (isTutorialMode ? data.tutorial.GetGems() : 0); }
	}

	public int GetCurrency(IgCurrency curr) { return curr == IgCurrency.Gems ? gems : money; }

	public UnitInfo[] units {
        get { return sdata.unitInfos; }
	}

	public string lastMission {
		get { return data.lastMission; }
		set {
			data.lastMission = value;
			Modified();
		}
	}
	#endregion

	#region IgModTagged interface
	/// <summary>
	/// True when no modification has happened since the last save or load.
	/// </summary>
	public bool saved {
		get { return data.mSaveTag == data.mTag; }
	}
	
	public IgModTag ModTag() {
		return data.mTag;
	}
	#endregion

	#region loot
	/// <summary>
	/// Returns null for a null array or an index outside it.
	/// </summary>
	public string loot(int idx)
	{
		Data.SwitchableData _data = sdata;
		if(_data.loot == null || idx < 0 || idx >= _data.loot.Length)
			return null;
		return _data.loot[idx];
	}

	public int GetLootCount() {
		int _n = 0;
        Data.SwitchableData _data = sdata;
        if (_data.loot != null) {
            for (int i = 0; i < _data.loot.Length; ++i) {
                if (!string.IsNullOrEmpty(_data.loot[i])) {
                    ++_n;
                }
            }
        }

		return _n;
	}
	
	public bool IsFullLoot
	{
		get { return GetLootCount() >= LOOT_CAP; }
	}

    /// <summary>
    /// Fills the first empty slot among the first LOOT_CAP and returns its index, or -1 when all
    /// are taken.
    /// </summary>
    public int AddLoot(string id) {
        Data.SwitchableData _data = sdata;

        for (int i = 0; i < LOOT_CAP; ++i)
        {
            if (_data.loot == null || _data.loot.Length <= i || string.IsNullOrEmpty(_data.loot[i]))
            {
                SetLoot(i, id);
                return i;
            }
        }

        return -1;
    }

	/// <summary>
	/// Negative indices throw; the array grows as needed, an empty id is stored as null, and the
	/// loot-changed hint is set.
	/// </summary>
	public void SetLoot(int idx, string id) {
        if (idx < 0) {
            throw new IndexOutOfRangeException("idx=" + idx);
        }
        Data.SwitchableData _data = sdata;
		if(_data.loot == null)
			_data.loot = new string[0];
		if(idx >= _data.loot.Length)
			Array.Resize<string>(ref _data.loot, idx + 1);
		_data.loot[idx] = !string.IsNullOrEmpty(id) ? id : null;
		Modified();

		SetHint(TutorialHint.SHOP_LOOT_CHANGED_YELLOW, true);
	}

    /// <summary>
    /// Only indices inside the current array are cleared.
    /// </summary>
    public void RemoveLoot(int idx) {
		Data.SwitchableData _data = sdata;
        if (idx < _data.loot.Length) {
            _data.loot[idx] = null;
			Modified();
        }
	}

	#endregion loot

	#region money & energy
	public void AddMoney(int m) {
		AddMoney(m, sdata);
	}

	public void AddMoneyMain(int m) {
        AddMoney(m, data.main);
    }

	/// <summary>
	/// Negative amounts throw and zero does nothing. The sum must already pass the MoneyRoundUp
	/// assert in SetMoney. A Money event with the positive amount is fired, and onChangeMoney is
	/// raised.
	/// </summary>
	void AddMoney(int m, Data.SwitchableData _sdata) {
        if (m < 0) {
            throw new ArgumentException("money=" + m);
        }

		if(m != 0) {
            if (m > maxAddMoney) {
                ReportCheat(true);
            }
            _sdata.SetMoney(_sdata.GetMoney() + m, this);
			Modified();
            var evt = new IgGameEvent.Money();
            evt.amount = m;
			IgGameEventDispatcher.Fire(evt);
            if (onChangeMoney != null) {
                onChangeMoney(m, IgCurrency.Money);
            }
		}
	}

	/// <summary>
	/// Checks m against the combined balance from money, then subtracts from the active data only;
	/// the event and callback carry the negative amount.
	/// </summary>
	public void SpentMoney(int m, IgReasonForSpending reason) {
        if (m > money || m < 0) {
            throw new ArgumentException("money");
        }

		if(m != 0) {
			sdata.SetMoney( sdata.GetMoney() - m, this);
			Modified();
            var evt = new IgGameEvent.Money();
            evt.amount = -m;
            evt.reason = reason;
			IgGameEventDispatcher.Fire(evt);
            if (onChangeMoney != null) {
                onChangeMoney(-m, IgCurrency.Money);
            }
		}
	}

	public void AddGems(int m) {
		AddGems(m, sdata);
	}

	public void AddGemsMain(int m) {
		AddGems(m, data.main);
	}

	/// <summary>
	/// Same checks as AddMoney with the gems limit; here the event is fired before Modified.
	/// </summary>
	void AddGems(int m, Data.SwitchableData _sdata) {
        if (m < 0) {
            throw new ArgumentException("gems=" + m);
        }

		if(m != 0) {
            if (m > maxAddGems) {
                ReportCheat(true);
            }
            _sdata.SetGems(_sdata.GetGems() + m, this);
            var evt = new IgGameEvent.Gems();
            evt.amount = m;
			IgGameEventDispatcher.Fire(evt);
			Modified();
            if (onChangeMoney != null) {
                onChangeMoney(m, IgCurrency.Gems);
            }
		}
	}

	/// <summary>
	/// Checks m against the combined gems balance, subtracts from the active data and reports the
	/// negative amount.
	/// </summary>
	public void SpentGems(int m, IgReasonForSpending reason) {
        if (m > gems || m < 0) {
            throw new ArgumentException("gems");
        }

		if(m != 0) {
			sdata.SetGems( sdata.GetGems() - m, this);
            var evt = new IgGameEvent.Gems();
            evt.amount = -m;
            evt.reason = reason;
			IgGameEventDispatcher.Fire(evt);
            Modified();
            if (onChangeMoney != null) {
                onChangeMoney(-m, IgCurrency.Gems);
            }
		}
	}
	#endregion

	#region units
    /// <summary>
    /// Unlike GetUnitInfo, this never creates a record.
    /// </summary>
    public bool HasUnitInfo(string id) {
        return Array.FindIndex(sdata.unitInfos, e => e.id == id) != -1;
    }

    /// <summary>
    /// Returns null for empty or non-ally ids. A missing record is created and appended, bought if
    /// the stat is free and new if it belongs to a pack, without calling Modified. An unknown stat
    /// id throws.
    /// </summary>
    public UnitInfo GetUnitInfo(string id) {
        if (string.IsNullOrEmpty(id) || !IgDatabase.IsUnitAlly(id)) {
            return null;
        }
        Data.SwitchableData _data = sdata;
        int index = Array.FindIndex(_data.unitInfos, e => e.id == id);
        if (index == -1) {
            var stat = IgDatabase.instance.GetStatById(id);
            if (stat == null) {
                throw new ArgumentException();
            }
            var info = new UnitInfo();
            info.desc = CreateUnitDesc(stat);
            info.upgrades = IgUnitUpgrades.Create();
            info.isbuy = stat.price == 0;
            info.isnew = stat.pack != IgDatabase.MissionPack.Ident.NONE;
            IgUtils.ArrayAppend(ref _data.unitInfos, info);
            return info;
        }
        UnitInfo ui = _data.unitInfos[index];
        if (IsDlcCharacter(id)) {
            ui.isbuy = true;
        }
        return ui;
    }

    public static IgUnitDesc CreateUnitDesc(string id) {
        return CreateUnitDesc(IgDatabase.instance.GetStatById(id));
    }

    /// <summary>
    /// Throws for a null stat; the ammunition list is copied from the stat's resources through
    /// IgUtils.ArrayClone.
    /// </summary>
    public static IgUnitDesc CreateUnitDesc(IgDatabase.Stat stat) {
        if (stat == null) {
            throw new ArgumentException();
        }
        var desc = new IgUnitDesc();
        desc.statId = stat.id;
        desc.ammunitions = IgUtils.ArrayClone(stat.resources.ammunition);
        return desc;
    }

    public bool UnitWasBuy(string statId) {
        UnitInfo ui = GetUnitInfo(statId);
        if (ui == null) {
            return false;
        }
        return ui.isbuy;
    }

    /// <summary>
    /// Returns true if the unit is or becomes bought, and Modified runs only on a real change.
    /// </summary>
    public bool BuyUnit(string statId) {
        UnitInfo ui = GetUnitInfo(statId);
        if (ui == null) {
            return false;
        }
        if (ui.isbuy) {
            return true;
        }
        ui.isbuy = true;
        Modified();
        return true;
    }

    public bool UnitIsNew(string statId) {
        UnitInfo ui = GetUnitInfo(statId);
        if (ui == null) {
            return false;
        }
        return ui.isnew;
    }

    public void ToOldUnit(string statId) {
        UnitInfo ui = GetUnitInfo(statId);
        if (ui == null) {
            return;
        }
        ui.isnew = false;
        Modified();
    }

    /// <summary>
    /// 0 means unlocked. A "?N" condition needs N progress missions completed: N minus completed
    /// minus 1, at least 0. Example: "?5" with 2 completed gives 2; an unparsable number gives -1.
    /// For a named mission, counts incomplete progress missions before it in pack order, or -1 if
    /// it is not found.
    /// </summary>
    public int NumberMissionsToUnblockUnit(string id) {
        if (UnitWasBuy(id)) {
            return 0;
        }
        var stat = IgDatabase.instance.GetStatById(id);
        if (stat == null) {
            return 0;
        }
        if (string.IsNullOrEmpty(stat.unblock_mission)) {
            return 0;
        }
        if (stat.unblock_mission.StartsWith("?")) {
            int required;
            if (!int.TryParse(stat.unblock_mission.Substring(1), out required)) {
                return -1;
            }
            required = required - GetNumberCompletedMissions() - 1;
            return Mathf.Max(0, required);
        }
        if (IsMissionAvailable(stat.unblock_mission)) {
            return 0;
        }
        int left = 0;
        foreach (var pack in IgDatabase.instance.GetMissionPacks()) {
            foreach (var m in pack.missions_single) {
                if (stat.unblock_mission == m.ident) {
                    return left;
                }
                if (m.pack_progress == 0) {
                    continue;
                }
                if (!IsMissionComplete(m.ident)) {
                    ++left;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Missions with pack_progress 0 are left out of the count.
    /// </summary>
    public int GetNumberCompletedMissions() {
        int count = 0;
        foreach (var pack in IgDatabase.instance.GetMissionPacks()) {
            foreach (var m in pack.missions_single) {
                if (m.pack_progress == 0) {
                    continue;
                }
                if (IsMissionComplete(m.ident)) {
                    ++count;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Any nonzero result, including -1, counts as blocked.
    /// </summary>
    public bool IsUnitBlockedByMissions(string id) {
        return NumberMissionsToUnblockUnit(id) != 0;
    }

    /// <summary>
    /// Skipped in Steam mode; buys every unlocked, not yet bought ally whose stat is not locked.
    /// </summary>
    public void UpdateUnitBuyForMissionProgress() {
        if (IgGameMode.gameMode == IgGameMode.Mode.Steam) {
            return;
        }
        var allStats = IgDatabase.instance.Stats();
        if (allStats == null || allStats.Length == 0) {
            return;
        }
        foreach (var stat in allStats) {
            if (stat == null || stat.locked) {
                continue;
            }
            if (!IgDatabase.IsUnitAlly(stat.id)) {
                continue;
            }
            var ui = IgPlayerProfile.instance.GetUnitInfo(stat.id);
            if (ui == null || ui.isbuy) {
                continue;
            }
            if (IsUnitBlockedByMissions(ui.id)) {
                continue;
            }
            IgPlayerProfile.instance.BuyUnit(ui.id);
        }
    }

    void AddShopItemToUnit(string unitId, string shopItemId, int slot) {
        AddShopItem(shopItemId, 1);
        SetShopItemToUnit(unitId, shopItemId, slot);
    }

    /// <summary>
    /// Sets the rounded starting coins. In item-slot mode each starter unit gets one item added to
    /// stock and equipped in slot 0.
    /// </summary>
    void InitInventory() {
        var vars = IgDatabase.instance.GetGeneralVariables();
        sdata.SetMoney(IgGameMode.MoneyRoundUp(vars.start_coins_count), this);
        if (itemSlotsMode) {
            string medikit = "i_medikit_1";
            AddShopItemToUnit("CHA_Assault_1", medikit, 0);
            AddShopItemToUnit("CHA_Machinegun_1", medikit, 0);
            AddShopItemToUnit("CHA_Sniper_1", medikit, 0);
            AddShopItemToUnit("CHA_Scout_1", medikit, 0);
            AddShopItemToUnit("CHA_Grenade_1", "i_smallmine", 0);
        }
    }

    /// <summary>
    /// Pads the stored teams to three, fills empty slots with default teams that get fresh uuids,
    /// and renames and recolours only the slots created here; it does not call Modified.
    /// </summary>
    void InitTeams() {
        int teamsCount = 3;
        IgTeamData[] teams = data.teamsStored;
        if (teams == null) {
            teams = new IgTeamData[teamsCount];
        } else if (teams.Length < teamsCount) {
            Array.Resize(ref teams, teamsCount);
        }
        int[] created = new int[0];
        for (int i = 0; i < teamsCount; ++i) {
            if (teams[i] == null) {
                teams[i] = IgTeamData.MakeDefaultTeam(IgDatabase.MissionPack.Ident.ELDEDEX);
                teams[i].uuid = LORROTEC.Core.IgUID.instance.CreateUID("team_uuid");
                IgUtils.ArrayAppend(ref created, i);
            }
        }
        IgTeamData.UpdateNamesAndColors(teams, created);
        data.teamsStored = teams;
    }

    /// <summary>
    /// An empty id counts as already received.
    /// </summary>
    public bool HasSpecialReward(string id) {
        if (string.IsNullOrEmpty(id)) {
            return true;
        }
        if (sdata.specialRewards == null || sdata.specialRewards.Length == 0) {
            return false;
        }
        return Array.FindIndex(sdata.specialRewards, obj => obj == id) != -1;
    }

    public void SetSpecialReward(string id) {
        if (string.IsNullOrEmpty(id)) {
            return;
        }
        if (sdata.specialRewards == null || sdata.specialRewards.Length == 0) {
            sdata.specialRewards = new[] { id };
        } else {
            IgUtils.ArrayAppendUnique(ref sdata.specialRewards, id);
        }
        Modified();
    }

    public SpecialRewardPart[] GetSpecialRewardParts() {
        return sdata.specialRewardParts;
    }

    /// <summary>
    /// Counts of zero or less are ignored; parts with the same tag and type are appended, not
    /// merged.
    /// </summary>
    public void AddSpecialRewardPart(string _tag, string _type, int _count) {
        if (_count <= 0) {
            return;
        }
        var part = new SpecialRewardPart();
        part.tag = _tag;
        part.type = _type;
        part.count = _count;
        IgUtils.ArrayAppend(ref sdata.specialRewardParts, part);
        Modified();
    }

    public void ClearEmptySpecialRewardParts() {
        if (IgUtils.ArrayRemoveIf(ref sdata.specialRewardParts, x => x == null || x.count <= 0)) {
            Modified();
        }
    }
	#endregion

	#region challenges
	// Challenge Points
    public int challengePoints {
		get { return data.challengePoints; }
	}
	
	/// <summary>
	/// Negative points throw; zero changes nothing.
	/// </summary>
	public void AddChallengePoints(int pts) {
        if (pts < 0) {
            throw new ArgumentException("pts");
        }

		if(pts != 0) {
			data.challengePoints += pts;
			Modified();
		}
	}
	
	// Currents
    public Challenge[] currentChallenges {
        // A null array yields a new empty array, so writes to that result are not stored.
        get { return data.currentChallenges == null ? new Challenge[0] : data.currentChallenges; }
	}

    public Challenge[] completeChallenges {
        get { return data.completeChallenges; }
    }

    public bool isCurrentChallengesInited {
        get { return data.currentChallenges != null; }
    }

    /// <summary>
    /// Reports the fixed slot count once initialised, whether or not the slots hold challenges.
    /// </summary>
    public int currentChallengesCount {
        get { return data.currentChallenges == null ? 0 : CURRENT_CHALLENGES_NUM; }
    }

    public void InitCurrentChallenges() {
		data.currentChallenges = new Challenge[CURRENT_CHALLENGES_NUM];
		Modified();
	}

    /// <summary>
    /// Null before initialisation; the index is not bounds-checked.
    /// </summary>
    public Challenge GetCurrentChallenge(int idx) {
        return data.currentChallenges == null ? null : data.currentChallenges[idx];
    }

	public Challenge GetCurrentChallenge(string id) {
		return data.currentChallenges == null ? null : Array.Find(data.currentChallenges, x => x != null && x.id == id);
	}

	/// <summary>
	/// Needs InitCurrentChallenges to have run; an empty id clears the slot.
	/// </summary>
	public void SetCurrentChallenge(int idx, string id) {
		if(!string.IsNullOrEmpty(id)) {
			data.currentChallenges[idx] = new Challenge() { id = id, timestamp = DateTimeOffset.Now };
		} else {
			data.currentChallenges[idx] = null;
		}
		Modified();
	}

    /// <summary>
    /// Nulls challenges that func flags or that are already complete, then resizes the array to
    /// CURRENT_CHALLENGES_NUM and stores it back.
    /// </summary>
    public void CleanupCurrentChallenges(Func<string, bool> func) {
        bool modf = true;
        var list = data.currentChallenges;
        if (IgUtils.ArrayReplaceIf(list, x => x != null && (func(x.id) || GetCompleteChallenge(x.id) != null), null)) {
            modf = true;
        }
        if (list.Length != CURRENT_CHALLENGES_NUM) {
            Array.Resize(ref list, CURRENT_CHALLENGES_NUM);
            modf = true;
        }
        if (modf) {
            data.currentChallenges = list;
            Modified();
        }
    }
	
	// Completes
    public int completeChallengesCount {
		get { return data.completeChallenges.Length; }
	}

    public Challenge GetCompleteChallenge(int idx) {
        return data.completeChallenges[idx];
    }

    public Challenge GetCompleteChallenge(string id) {
        return Array.Find(data.completeChallenges, x => x.id == id);
    }

	/// <summary>
	/// The timestamp comes from DateTime.Now, converted implicitly to DateTimeOffset.
	/// </summary>
	public void AddCompleteChallenge(string id) {
		IgUtils.ArrayAppendUnique(ref data.completeChallenges, new Challenge() { id = id, timestamp = DateTime.Now });
		Modified();
	}

	// Intervals
	public DateTimeOffset ChallengesLastRelolTime() {
		return data.dateLastChallengesRelol;
	}
	
	/// <summary>
	/// Stores the time without calling Modified.
	/// </summary>
	public void SetChallengesLastRelolTime(DateTimeOffset _lt) {
		data.dateLastChallengesRelol = _lt;
	}
    #endregion challenges

	#region missions
    /// <summary>
    /// True until any mission record exists.
    /// </summary>
    public bool MiniTutorialsBlocked() {
		return data.missions.Length == 0;
	}

	public bool IsMissionPlayed(string mission) {
		return data.missions.Any(m => m.id == mission);
	}

	public bool IsMissionComplete(string mission) {
		return data.missions.Any(m => m.id == mission && m.victory);
	}

	public int MaxMissionRound(string mission) {
		int max = 0;
		foreach(var m in data.missions)
			if(m.id == mission)
				IgMath.UpdateMax(ref max, m.maxRound);
		return max;
	}

	/// <summary>
	/// Uses the first record with the id; with no record, no gem can be granted.
	/// </summary>
	public bool CanGetMissionGem(string mission, int n) {
		foreach(var m in data.missions)
			if(m.id == mission)
				return m.gotGems < n;
		return false;
	}

	/// <summary>
	/// Overwrites the granted threshold with n instead of adding to it.
	/// </summary>
	public void GetMissionGem(string mission, int n)
	{
		foreach(var m in data.missions)
			if(m.id == mission)
			{
				m.gotGems = n;
				Modified();
				break;
			}
	}

	/// <summary>
	/// A missing or empty tutorial pack counts as complete.
	/// </summary>
	public bool IsFirstTutorialComplete() {
        var pack = IgDatabase.instance.GetMissionPackByIdentificator(IgDatabase.MissionPack.Ident.TUTOR);
		if(pack == null || pack.missions_single == null || pack.missions_single.Length == 0)
			return true;
		return IsMissionComplete(pack.missions_single[0].ident);
	}

	// MISSIONS

	#region MISSION INTERFACE IMPLEMENTATION
	public bool IsMissionAvailable(string mission) { return IsMissionAvailable(mission, true); }

	/// <summary>
	/// Needs the pack available. Side missions (pack_progress 0) may need buying and then need
	/// their pack's general completion. Progress missions are open when already complete, first in
	/// their chain, or after the previous mission was completed.
	/// </summary>
	public bool IsMissionAvailable(string mission, bool checkBuy) {
		IgDatabase.Mission missionData = IgDatabase.instance.GetMissionByIdentificator(mission);
		if (missionData == null || missionData.pack == null)
			return false;
		if (!IsMissionPackAvailable(missionData.pack.ident))
			return false;
		if (missionData.pack_progress == 0) {
			if (checkBuy && missionData.price_buy > 0 && !IsMissionBuyed(mission))
				return false;
			return IsMissionPackGeneralCompleted(missionData.pack.ident);
		}
		if (IsMissionComplete(missionData.ident))
			return true;
		if (missionData.prev == null || IsMissionComplete(missionData.prev.ident))
			return true;
		return false;
	}

	/// <summary>
	/// Skirmish missions need no installed characters; otherwise every listed team member must be
	/// installed.
	/// </summary>
	public bool IsMissionTeamAvailable(string mission) {
		var m = IgDatabase.instance.GetMissionByIdentificator(mission);
		if(m == null)
			return false;

		if(m.skirmish)
			return true;

		foreach(var us in m.teamList) {
			if(string.IsNullOrEmpty(us)) continue;

			if(!IsCharacterInstalled(us)) {
				return false;
			}
		}
		
		return true;
	}

	/// <summary>
	/// The NONE pack is always available; any other needs installed missions and a record that is
	/// both bought and unlocked.
	/// </summary>
	public bool IsMissionPackAvailable(IgDatabase.MissionPack.Ident id) {
		if (id == IgDatabase.MissionPack.Ident.NONE)
			return true;
        if (!IsMissionPackInstalled(id))
            return false;
        var status = Array.Find<PackStatus>(data.packsProgress, obj => obj.id == id);
		if(status == null)
			return false;
		return status.wasbuy && status.wasunlock;
	}

	// return false esli nichego ne izmenilos'
	public bool SetMissionPackProgress(IgDatabase.MissionPack.Ident id, bool buy, bool unlock, bool toold) {
		if (id == IgDatabase.MissionPack.Ident.NONE)
			return false;
		bool isModif = false;
		var ps = Array.Find<PackStatus>(data.packsProgress, obj => obj.id == id);
		if(ps == null) {
			ps = new PackStatus();
			ps.id = id;
			ps.wasunlock = unlock;
			ps.wasbuy = buy;
			ps.wasnew = toold;
			IgUtils.ArrayAppend(ref data.packsProgress, ps);
			isModif = true;
		} else {
			isModif =
				!ps.wasunlock && unlock ||
				!ps.wasbuy && buy ||
				!ps.wasnew && toold;
			ps.wasunlock |= unlock;
			ps.wasbuy |= buy;
			ps.wasnew |= toold;
		}
		return isModif;
	}

	public bool IsMissionPackWasBuy(IgDatabase.MissionPack.Ident id) {
        var status = Array.Find<PackStatus>(data.packsProgress, obj => obj.id == id);
		if(status == null)
			return false;
		return status.wasbuy;
	}

	public bool IsMissionPackWasUnlocked(IgDatabase.MissionPack.Ident id) {
        var status = Array.Find<PackStatus>(data.packsProgress, obj => obj.id == id);
		if(status == null)
			return false;
		return status.wasunlock;
	}

	public bool IsMissionPackOld(IgDatabase.MissionPack.Ident id) {
        var status = Array.Find<PackStatus>(data.packsProgress, obj => obj.id == id);
		if(status == null)
			return false;
		return status.wasnew;
	}

	/// <summary>
	/// True when any mission record matches a single mission of the pack.
	/// </summary>
	public bool IsMissionPackWasPlayed(IgDatabase.MissionPack.Ident id) {
        var pack = IgDatabase.instance.GetMissionPackByIdentificator(id);
        if (pack == null || pack.missions_single == null || pack.missions_single.Length == 0) {
            return false;
        }
		return data.missions.Any(arg => Array.Find(pack.missions_single, obj => arg.id == obj.ident) != null);
	}

	/// <summary>
	/// Walks enum values 1 to count-1, skipping value 0. Each pack with missions is marked bought,
	/// unlocked when its condition pack is generally complete, and marked played when any of its
	/// missions was played.
	/// </summary>
	public void UpdatePackProgress() {
        var count = Enum.GetNames(typeof(IgDatabase.MissionPack.Ident)).Length;
        for (int i = 1; i < count; ++i) {
            var id = (IgDatabase.MissionPack.Ident)i;
			var pack = IgSingletonClassic<IgDatabase>.instance.GetMissionPackByIdentificator(id);
			if(pack == null)
				continue;
			if(pack.missions_single == null || pack.missions_single.Length == 0)
				continue;
			bool b = true;
			SetMissionPackProgress(id, b, IsMissionPackGeneralCompleted(pack.condition), IsMissionPackWasPlayed(id));
		}
		Modified();
	}

	/// <summary>
	/// Sums pack_progress of completed missions and compares the sum with entirety. Example:
	/// entirety 10 and completed missions worth 4, 3 and 3 gives true; a missing pack counts as
	/// complete.
	/// </summary>
	public bool IsMissionPackGeneralCompleted(IgDatabase.MissionPack.Ident id) {
		var pack = IgDatabase.instance.GetMissionPackByIdentificator(id);
		if(pack == null)
			return true;

		int count = GetMissionPackCondition(id);
		if(count == -1)
			return true;

		return count >= pack.entirety;
	}

	public int GetMissionPackCondition(IgDatabase.MissionPack.Ident id) {
		var mpack = IgDatabase.instance.GetMissionPackByIdentificator(id);
        if (mpack == null || mpack.missions_single== null) {
            return -1;
        }
		int count = 0;
        for (int i = 0; i < mpack.missions_single.Length; i++) {
            var m = mpack.missions_single[i];
            if (IsMissionComplete(m.ident)) {
				count += m.pack_progress;
            }
        }
		return count;
	}

	public int GetMissionPackEntirety(IgDatabase.MissionPack.Ident id) {
		var pack = IgDatabase.instance.GetMissionPackByIdentificator(id);
		return pack == null ? -1 : pack.entirety;
	}

	/// <summary>
	/// Best difficulty won, or IgMissionDifficultyLim.min if the mission was never won.
	/// </summary>
	public IgMissionDifficulty GetMissionDifficulty(string mission) {
		var s = Array.Find(data.missions, x => x.id == mission && x.victory);
		return s == null ? IgMissionDifficultyLim.min : s.difficulty;
	}

	public T GetMissionResults<T>(string mission) where T: class {
		var s = Array.Find(data.missions, x => x.id == mission && x.victory);
		return s == null ? null : s.results as T;
	}

	bool CheckWinDifficulty(string mission, IgMissionDifficulty diff) {
		foreach(var m in data.missions)
			if(m.id == mission)
			{
				if(m.victory && m.difficulty >= diff)
					return true;
			}
		return false;
	}

	/// <summary>
	/// With lockDifficulty, each level needs a win at the level below or higher. Otherwise Steam
	/// mode opens all levels, the lowest is always open, and the rest need any win.
	/// </summary>
	public bool IsDifficultyAvailable(IgDatabase.Mission mission, IgMissionDifficulty diff) {
		if(mission.lockDifficulty)
		{
			switch(diff)
			{
			case IgMissionDifficulty.EASY:
				return true;
			case IgMissionDifficulty.NORMAL:
				return CheckWinDifficulty(mission.ident, IgMissionDifficulty.EASY);
			case IgMissionDifficulty.HARD:
				return CheckWinDifficulty(mission.ident, IgMissionDifficulty.NORMAL);
			}
			return false;
		}
		if(IgGameMode.gameMode == IgGameMode.Mode.Steam)
			return true;
		if((int)diff <= 0)
			return true;
		foreach(var m in data.missions)
			if(m.id == mission.ident)
				if(m.victory)
					return true;
		return false;
	}

	/// <summary>
	/// Maps EASY, NORMAL and HARD to indices 0 to 2 of restarts; other values or a missing array
	/// give 0.
	/// </summary>
	public int GetMissionRestarts(string id, IgMissionDifficulty d) {
		var s = Array.Find(data.missions, x => x.id == id);
		if(s == null || s.restarts == null || s.restarts.Length == 0)
			return 0;
		int n = -1;
		switch(d) {
		case IgMissionDifficulty.EASY:
			n = 0; break;
		case IgMissionDifficulty.NORMAL:
			n = 1; break;
		case IgMissionDifficulty.HARD:
			n = 2; break;
		}
		if(s.restarts.Length <= n || n < 0)
			return 0;
		return s.restarts[n];
	}

	public void SetGrindZoneUsed(string _mid, IgMissionDifficulty _diff, string _id) {
        SetMissionPlayed(_mid); // необходимо, чтобы появилась запись о миссии в data.missions
		// The record exists after SetMissionPlayed, so status is not null here; the counter is
		// keyed by zone id and difficulty together.
		var status = Array.Find(data.missions, x => x.id == _mid);
		GrindStatus grind = null;
		int find = -1;
        if (status.grinds == null || status.grinds.Length == 0 || (find = Array.FindIndex(status.grinds, obj => obj.id == _id && obj.diff == _diff)) == -1) {
			grind = new GrindStatus();
			grind.diff = _diff;
			grind.id = _id;
			grind.count = 1;
            if (status.grinds == null || status.grinds.Length == 0) {
                status.grinds = new[] { grind };
            } else {
			    IgUtils.ArrayAppend<GrindStatus>(ref status.grinds, grind);
            }
		} else {
			grind = status.grinds[find];
			++grind.count;
		}
		Modified();
	}

	public int GetGrindZoneUsed(string _mid, IgMissionDifficulty _diff, string _id) {
		var status = Array.Find(data.missions, x => x.id == _mid);
        if (status == null || status.grinds == null) {
			return 0;
        }
        var grind = Array.Find(status.grinds, obj => obj.id == _id && obj.diff == _diff);
		return grind == null ? 0 : grind.count;
	}

	public void SetMissionPlayed(string mission) {
		UpdateMissionState(mission, false, IgMissionDifficultyLim.min, false, null, 0, false);
	}
	
	public void SetMissionCompleted(string mission, IgMissionDifficulty d) {
		UpdateMissionState(mission, true, d, false, null, 0, false);
	}

	public void SetMissionBuyed(string mission) {
		UpdateMissionState(mission, false, IgMissionDifficultyLim.min, false, null, 0, true);
	}

	public bool IsMissionBuyed(string mission) {
		return data.missions.Any(m => m.id == mission && m.wasbuy);
	}

	/// <summary>
	/// A restart passes round 0, so restarted runs never raise maxRound.
	/// </summary>
	public void OnGameEvent(IgGameEvent.MissionEnd evnt) {
		if(evnt.mission != null)
			UpdateMissionState(evnt.mission.ident, evnt.victory, evnt.difficulty, evnt.restart, evnt.missionResults, evnt.restart ? 0 : evnt.skirmishRounds, false);
	}

	/// <summary>
	/// Creates the record if needed and raises maxRound. Buying is sticky. A win sets victory,
	/// raises difficulty, records the difficulty, overwrites results and updates pack progress; a
	/// non-win call never clears victory. A restart bumps the counter for its difficulty.
	/// </summary>
	void UpdateMissionState(string id, bool victory, IgMissionDifficulty difficulty, bool restart, object results, int round, bool buy) {
		if (string.IsNullOrEmpty(id))
			return;

		var status = Array.Find(data.missions, x => x.id == id);
		if (status == null) {
            IgUtils.ArrayAppend<MissionStatus>(ref data.missions, status = new MissionStatus() {
				id = id, victory = false, difficulty = IgMissionDifficultyLim.min, maxRound = round 
			});
		}
        IgMath.UpdateMax(ref status.maxRound, round);

		if(buy)
			status.wasbuy = true;
        if (victory) {
			status.victory = victory;
			if(difficulty > status.difficulty)
				status.difficulty = difficulty;
			IgUtils.ArrayAppendUnique(ref status.diffs, (int)difficulty);
			status.results = results;
			UpdatePackProgress();
        }
        if (restart) {
			int diff = -1;
            switch (difficulty) {
                case IgMissionDifficulty.EASY:
					diff = 0;
					break;
                case IgMissionDifficulty.NORMAL:
                    diff = 1;
					break;
                case IgMissionDifficulty.HARD:
                    diff = 2;
					break;
			}
			if(diff != -1) {
				if(status.restarts == null)
					status.restarts = new int[3];
				++status.restarts[diff];
            }      
        }
        Modified();
	}

	/// <summary>
	/// True when the difficulty's integer value is in the recorded list of won difficulties.
	/// </summary>
	public bool IsMissionDifficultyVictoried(string id, IgMissionDifficulty diff) {
		var m = Array.Find(data.missions, x => x.id == id);
		if(m == null || m.diffs == null || m.diffs.Length == 0)
			return false;
		int d = (int)diff;
		if(Array.FindIndex<int>(m.diffs, obj => obj == d) != -1)
			return true;
		return false;
	}

    #endregion
    #endregion

	#region utils
	/// <summary>
	/// Marks the basic mission and team hints and clears the new flag on every available character.
	/// </summary>
	public void SkipOnlyTutorialHints() {
		SetHint(TutorialHint.MISSIONS_ABOUT, true);
		SetHint(TutorialHint.MISSIONS_SELECT_COMP, true);
		SetHint(TutorialHint.MISSIONS_SELECT_NEXT, true);
		SetHint(TutorialHint.TEAM_CAROUSEL, true);
		SetHint(TutorialHint.TEAM_CAROUSEL_FIXED, true);
        
		var ss = IgDatabase.instance.Stats();
		if(ss == null || ss.Length == 0)
			return;

		for(int i = 0; i < ss.Length ; ++i) {
			if(!IsCharacterAvailable(ss[i].id)) continue;

			var ui = GetUnitInfo(ss[i].id);
			if(ui == null) continue;
			ToOldUnit(ui.id);
		}
	}

	/// <summary>
	/// Saves the profile only if modified, then always saves stats and achievements.
	/// </summary>
	public void SaveAll()
	{
		Save();
		stats.Save();
		achievements.Save();
	}

	public void Save() {
		Save(false);
	}

    /// <summary>
    /// Stamps the running bundle version and returns null on any serialization exception; the save
    /// tag is not updated.
    /// </summary>
    public byte[] SaveBinary() {
        try {
            data.SetBundleVersion(IgBuildSettings.bundleVersionNumber);
            byte[] bytes = Serialization.UnitySerializer.SerializeForDeserializeInto(data);
            return bytes;
        } catch (Exception) {
            return null;
        }
    }

    /// <summary>
    /// Deserializes into a fresh Data and keeps the current data when the hash check fails or an
    /// exception occurs. On success the saved state is marked, team uuids are reserved and the load
    /// steps run.
    /// </summary>
    public bool LoadBinary(byte[] bytes, out bool anticheatError) {
        anticheatError = false;
        try {
            Data newdata = new Data();
            Serialization.UnitySerializer.DeserializeInto(bytes, newdata);
            if (!newdata.AnticheatHashCheck()) {
                anticheatError = true;
                return false;
            }
		    data = newdata;
		    data.mSaveTag = data.mTag;
		    callOnModify = true;
            LoadTeamUUIDs();
		    OnGameUpdate();
            return true;
        } catch (Exception) {
            return false;
        }
    }

    /// <summary>
    /// Does nothing before a successful load attempt, or when nothing changed unless forced; stamps
    /// the bundle version before writing.
    /// </summary>
    public void Save(bool force) {
		if(!wasSuccessLoaded)
			return;
		if(data.mSaveTag == data.mTag && !force)
			return;

        data.SetBundleVersion(IgBuildSettings.bundleVersionNumber);
		data.mSaveTag = data.mTag;
		IgDataStore.SaveData(PREFS_KEY, data);
	}
	
	/// <summary>
	/// With no stored string, loading counts as successful so that a new profile can be saved; a
	/// failed LoadImpl leaves the current data and the flag untouched.
	/// </summary>
	public bool Load(bool mergeAchevements) {
		string sdata = IgDataStore.GetString(PREFS_KEY, null);
		if(string.IsNullOrEmpty(sdata)) {
			successLoaded = true;
			return false;
		}
		
		if(!LoadImpl(mergeAchevements))
			return false;
		callOnModify = true;
		OnGameUpdate();
		return true;
	}
	
	/// <summary>
	/// The profile, stats and achievements must all load before data is replaced; a failure at any
	/// step keeps the current data.
	/// </summary>
	bool LoadImpl(bool mergeAchevements) {
		var newdata = new Data();
		if(!IgDataStore.LoadData(PREFS_KEY, newdata))
			return false;

		if(!stats.Load())
			return false;
		
		if(!achievements.Load(mergeAchevements))
			return false;

		successLoaded = true;
		isTutorialMode = false;
		data = newdata;
		data.mSaveTag = data.mTag;

        LoadTeamUUIDs();

		return true;
	}

    /// <summary>
    /// Resets the "team_uuid" reservations and reserves each stored team's uuid, skipping null
    /// teams and empty uuids.
    /// </summary>
    void LoadTeamUUIDs() {
        if (data == null || data.teamsStored == null || data.teamsStored.Length == 0) {
            return;
        }
        LORROTEC.Core.IgUID.instance.ClearUIDs("team_uuid");
        var teams = data.teamsStored;
        foreach (var t in teams) {
            if (t == null || t.uuid == string.Empty)
                continue;
            LORROTEC.Core.IgUID.instance.ReserveUID("team_uuid", t.uuid);
        }
    }

	/// <summary>
	/// Clamps main units' upgrade levels to the current database stats, and outside levels-upgrade
	/// mode recalculates levels from caps.
	/// </summary>
	public void OnGameDataUpdate() {
        if (data.main.unitInfos != null) {
			foreach (var ui in data.main.unitInfos) {
                if (ui.upgrades == null) {
                    continue;
                }
				var stat = IgDatabase.instance.GetStatById(ui.id);
                if (stat == null) {
                    continue;
                }
				IgUnitUpgradeHelper helper = new IgUnitUpgradeHelper(stat, ui.upgrades);
				helper.ClipUpgrageLevels();
                if (!IgUnitUpgradeHelper.levelsUpgradeMode) {
                    helper.CalculateLevelByCaps();
                }
            }
        }
    }

    /// <summary>
    /// Runs after every load. The hash check comes before steps that call Modified or SetMoney,
    /// since their checkers report a fatal cheat on a hash mismatch.
    /// </summary>
    void OnGameUpdate() {
        if (GetHint(TutorialHint.CHEATER_REPORTED)) {
            PlayerPrefs.SetString(statisticsReportedKey, "1");
        }

        CheckCheat();

		// Convert challenge ids.
        ConvertOldChallenges(data.currentChallenges);
        ConvertOldChallenges(data.completeChallenges);

        RoundMoney();
        OnGameDataUpdate();

        if (NeedBuyOpenedMissions()) {
            BuyOpenedMissions();
        }

        // These options no longer needed, don't keep photos in memory
        if (data.twitterPref != null) {
            data.twitterPref.userIcon = null;
        }

		// update items/delete prev.version
		if(IgDatabaseUpdater.OnUpdateDatabase(this, data))
			Modified();

        InitTeams();
    }

    /// <summary>
    /// Money that fails MoneyRoundUp is rounded once and rewritten through the checker.
    /// </summary>
    void RoundMoney() {
        int currMoney = data.main.GetMoney();
        int newMoney = IgGameMode.MoneyRoundUp(currMoney);
        if (currMoney != newMoney) {
            sdata.SetMoney(newMoney, this);
            Modified();
        }
    }

    /// <summary>
    /// Reads the version stored in the loaded data, which the running build has not yet stamped.
    /// </summary>
    bool NeedBuyOpenedMissions() {
        return bundleVersion <= 100;
    }

    /// <summary>
    /// Checks availability with checkBuy off and records a purchase for every played mission that
    /// passes.
    /// </summary>
    void BuyOpenedMissions() {
        if (data.missions == null) {
            return;
        }
        foreach (var m in data.missions) {
            if (IsMissionAvailable(m.id, false)) {
                SetMissionBuyed(m.id);
            }
        }
    }

    static void ConvertOldChallenges(Challenge[] list) {
        if(list == null) return;
        foreach(var c in list) {
            if(c == null) continue;
            c.id = IgChallengesManager.ConvertOldChallengeId(c.id);
        }
    }

	/// <summary>
	/// On mismatch the hash is re-stamped first, then a non-fatal report is sent; balances are
	/// wiped only if the forced value check also fails.
	/// </summary>
	void CheckCheat() {
		if(data.AnticheatHashCheck())
			return;
		data.UpdateAnticheatHash(); // to avoid recursion error
		ReportCheat(false);
		if(!data.CheckCheat(true))
			return;
		ClearAfterCheat();
	}

	/// <summary>
	/// Only main data is reset: gems, money and all shop items.
	/// </summary>
	void ClearAfterCheat() {
		data.main.SetGems(0, this);
		data.main.SetMoney(0, this);
		data.main.ClearItems(this);
	}
    #endregion

	#region tutorial data
	
	/// <summary>
	/// Sets callOnModify without Modified, so listeners refresh while the save tag stays unchanged.
	/// </summary>
	public void SwitchToMain() {
		isTutorialMode = false;
		data.DropTutorial();
		callOnModify = true;
	}
	
	/// <summary>
	/// The mode is switched first so that the shop list updates write their view states into the
	/// fresh tutorial data.
	/// </summary>
	public void SwitchToTutorial() {
		isTutorialMode = true;
		data.CreateTutorial();
		UpdateShopListForMissionProgress(false);
		UpdateShopListForMissionProgress(true);
		callOnModify = true;
	}
	
	public bool IsTutorialProfile() {
		return isTutorialMode;
	}

	#endregion

	#region internal

	/// <summary>
	/// Raises onModify at most once per pulse after any number of changes.
	/// </summary>
	void Pulse(float dt) {
		if(!callOnModify)
			return;
        if (onModify != null) {
            onModify();
        }
        callOnModify = false;
	}

	/// <summary>
	/// Order matters: the data-level step checks and re-stamps the hash before listeners are
	/// flagged.
	/// </summary>
	public void Modified() {
		data.OnModify(this);
		callOnModify = true;
	}
	#endregion

    /// <summary>
    /// True when any challenge-enabled mission is available.
    /// </summary>
    public bool IsChallengesAvailable() {
        for (int i = 0; i < IgDatabase.instance.GetMissionsCount(); ++i) {
            var m = IgDatabase.instance.GetMissionByIndex(i);
            if (m.challengesEnabled && IsMissionAvailable(m.ident)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when any skirmish mission is available.
    /// </summary>
    public bool IsSkirmishAvailable() {
        for (int i = 0; i < IgDatabase.instance.GetMissionsCount(); ++i) {
            var m = IgDatabase.instance.GetMissionByIndex(i);
            if (m.skirmish && IsMissionAvailable(m.ident)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Needs the character installed and its stat's pack available.
    /// </summary>
    public bool IsCharacterAvailable(string statId) {
        if (!IsCharacterInstalled(statId)) {
            return false;
        }
        var stat = IgDatabase.instance.GetStatById(statId);
        if (!IsMissionPackAvailable(stat.pack)) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// A pack counts as installed when the database has it with at least one single mission.
    /// </summary>
    public bool IsMissionPackInstalled(IgDatabase.MissionPack.Ident id) {
        var mpack = IgDatabase.instance.GetMissionPackByIdentificator(id);
        if (mpack == null) {
            return false;
        }
        if (mpack.missions_single == null || mpack.missions_single.Length == 0) {
            return false;
        }
		return true;
	}

    public bool IsMissionPackInstalledAndBought(IgDatabase.MissionPack.Ident id) {
        return IsMissionPackInstalled(id) && IsMissionPackWasBuy(id);
    }

    /// <summary>
    /// Unknown stat ids count as installed; only locked stats are not.
    /// </summary>
    public bool IsCharacterInstalled(string statId) {
        var stat = IgDatabase.instance.GetStatById(statId);
        if (stat == null) {
            return true;
        }
        if (stat.locked) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Always false, so GetUnitInfo never forces a purchase through this check.
    /// </summary>
    public bool IsDlcCharacter(string statId) {
        return false;
    }

    /// <summary>
    /// Only the Somali pack depends on content, through the SOMA mission pack being installed.
    /// </summary>
    public bool IsAmmunitionPackInstalled(IgDatabase.AmmunitionPack ammPack) {
		switch(ammPack)
		{
		case IgDatabase.AmmunitionPack.City:
			return true;
		case IgDatabase.AmmunitionPack.Desert:
			return true;
		case IgDatabase.AmmunitionPack.ExtraWeapon:
			return true;
		case IgDatabase.AmmunitionPack.Somali:
            return IsMissionPackInstalled(IgDatabase.MissionPack.Ident.SOMA);
		}
        // Unknown packs are treated as installed.
        return true;
	}

	/// <summary>
	/// Marks every tutorial mission won on EASY; each win triggers UpdatePackProgress through
	/// UpdateMissionState.
	/// </summary>
	public void SkipTutorial(IgDatabase.Mission mision)
	{
		var stutor = IgDatabase.instance.GetMissionPackByIdentificator(IgDatabase.MissionPack.Ident.TUTOR);
		if(stutor != null && stutor.missions_single != null)
			for(int i = 0; i < stutor.missions_single.Length; ++i)
			{
				SetMissionCompleted(stutor.missions_single[i].ident, IgMissionDifficulty.EASY);
			}
		SkipOnlyTutorialHints();

		IgStatistics.SkipTutorial(mision);
	}
	
	/// <summary>
	/// Returns parameters for the first ELDEDEX single mission, or null when that pack has none.
	/// </summary>
	public IgMissionParameters SkipTutorialNextMission()
	{
		var stutor = IgDatabase.instance.GetMissionPackByIdentificator(IgDatabase.MissionPack.Ident.ELDEDEX);
		if(stutor != null && stutor.missions_single != null && stutor.missions_single.Length > 0)
		{
			IgMissionParameters p = new IgMissionParameters();
			p.mission = stutor.missions_single[0];
			return p;
		}
		return null;
	}

    public bool IsChestButtonAvailable()
    {
        return GetHint(TutorialHint.UNIT_INFO_CHESTS);
    }

	/// <summary>
	/// Tactics mode always shows the shop; elsewhere the "tutor_a" win or the shop hint unlocks it.
	/// </summary>
	public bool IsShopButtonAvailable()
	{
        switch (IgGameMode.gameMode) {
        case IgGameMode.Mode.Tactics:
            return true;
        }
		if(IsMissionComplete("tutor_a"))
			return true;
        if(GetHint(TutorialHint.AVAILABLE_SHOP_BUTTON))
            return true;
		return false;
	}

	/// <summary>
	/// Debug helpers that change profile data directly and mark it modified.
	/// </summary>
	public void DebugRemoveCompleteChallenge(string id) {
        if (data.completeChallenges != null) {
            IgUtils.ArrayRemoveIf<Challenge>(ref data.completeChallenges, x => x.id == id);
			Modified();
		}
	}

	public void DebugResetUnitInfo() {
        sdata.unitInfos = new UnitInfo[0];
		Modified();
	}

	public void DebugResetTeam() {
		data.team = new string[MAX_TEAM_SIZE];
		data.teamsStored = new IgTeamData[0];
		Modified();
	}

	public void DebugResetTutorialHints() {
		ResetAllHints();
	}

	#region Statistics & Cheating

    /// <summary>
    /// PlayerPrefs key flagging a reported cheat, stored outside the profile data and set by
    /// ReportCheat or by OnGameUpdate when the cheater hint is present.
    /// </summary>
    const string statisticsReportedKey = "statisticsReported";

    public static bool WasCheatReported() {
        return !string.IsNullOrEmpty(PlayerPrefs.GetString(statisticsReportedKey));
    }

    /// <summary>
    /// The first report sets and saves the flag and sends a statistic; a fatal one also blocks data
    /// saves and passes CheaterFatality as the report callback. Once the flag is set, only fatal
    /// reports do anything, by calling CheaterFatality directly.
    /// </summary>
    public void ReportCheat(bool fatality) {
        if (!WasCheatReported()) {
            PlayerPrefs.SetString(statisticsReportedKey, "1");
            IgUtils.PlayerPrefsSave();
            if (fatality) {
                IgDataStore.BlockSave();
                IgStatistics.ReportCheat(CheaterFatality);
            } else {
                IgStatistics.ReportCheat(null);
            }
        } else if(fatality) {
			CheaterFatality();
		}
    }

    static void CheaterFatality() {
		while(true) {
		}
    }
    #endregion
	/// <summary>
	/// True only in Steam mode; it switches on slot equipment counting and the starter items.
	/// </summary>
	public static bool itemSlotsMode { 
		get {
			switch(IgGameMode.gameMode) {
			case IgGameMode.Mode.Steam: return true;
			case IgGameMode.Mode.Tactics: return false;
			}
			return false;
		}
	}

    public static void OnSaveData() {
        if (onSave != null) {
            onSave();
        }
    }
}

/*
 * Tracks play sessions and reports gameplay, purchase and marketing events to an analytics
 * service, to IgStatsRecorder and to AppsFlyer. StartSession and EndSession bracket a session: the
 * duration grows on a five-second pulse, and SaveSessionDuration stores it with the session UUID
 * in PlayerPrefs. A session that never reached EndSession is then reported by the next
 * StartSession. The event methods drop their events while no session is started. Marketing events
 * that must be sent once are recorded in a comma-separated key list in IgDataStore, but only after
 * the send callback reports success.
 */
#pragma warning disable 612
using UnityEngine;
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;

internal static class IgStatistics
{
	const string buildPlatform = "Google";

	/// <summary>
	/// Guard shared by StartSession, EndSession and every event method that checks
	/// CheckSessionStarted.
	/// </summary>
	static bool sessionStarted = false;
	/// <summary>
	/// Seconds of the current session, raised by Pulse5 and reset to 0 when a session starts or
	/// ends.
	/// </summary>
	static float sessionDuration = 0;
	public static string sessionUUID = string.Empty;

	/// <summary>
	/// PlayerPrefs keys, assigned in the static constructor. SaveSessionDuration writes them and
	/// SendSessionEnd deletes them.
	/// </summary>
	static readonly string SESSION_DURATION;
	static readonly string SESSION_UUID;

	/// <summary>
	/// Cached application signature; null until CreateAppSign runs through the appSign getter.
	/// </summary>
	static string appSignString;

	/// <summary>
	/// Runs before the first use of the class. LogHandler is registered only when IgApp.canUse is
	/// true.
	/// </summary>
	static IgStatistics()
	{
		SESSION_DURATION = "SESSION_DURATION";
		SESSION_UUID = "SESSION_UUID";

		if (IgApp.canUse)
		{
			IgSingletonMonoBehaviourAuto<IgApp>.i.RegisterLogCallback(LogHandler);
		}
	}

	public static string googleProfileId { 
		get { 
			return "UA-XXXXXXXX-X"; 
		} 
	}
	public static string googleAID {
		get {
			return null;
		}
	}

	public static string applicationName { get { return "Quatanor"; } }

	#region Console log interception
	/// <summary>
	/// Matches the shape of the log callback passed to RegisterLogCallback: message, stack trace
	/// and log type.
	/// </summary>
	public static void LogHandler(string logString, string stackTrace, LogType type)
	{
	}
	#endregion
	#region session
	/// <summary>
	/// Encodes the text as UTF-8 bytes, then as Base64, so "ab" gives "YWI=".
	/// </summary>
	public static string ToBase64(string text)
	{
		byte[] bytes = Encoding.UTF8.GetBytes (text);
		string name = Convert.ToBase64String (bytes);
		
		return name;
	}
	
	/// <summary>
	/// Calling it again while a session runs returns at once. sessionStarted is set before
	/// SendSessionEnd runs, so its Event call passes the session gate.
	/// </summary>
	public static void StartSession()
	{
		if (sessionStarted)
			return;
		
		sessionStarted = true;
		
		sessionDuration = PlayerPrefs.GetFloat (SESSION_DURATION);
		sessionUUID = PlayerPrefs.GetString (SESSION_UUID, string.Empty);
		if (sessionDuration>0 && !string.IsNullOrEmpty (sessionUUID))
		{
			// previously terminated session
			SendSessionEnd ();
		}
		sessionDuration = 0;
		sessionUUID = IgUtils.MakeUUID ();
		
		// Pulse5 adds the dt it receives to sessionDuration. This line registers it with 5 as its
		// interval.
		IgSingletonMonoBehaviourAuto<IgApp>.i.AddPulse (Pulse5, 5);
		IgSingletonClassic<IgGoogleAnalytics>.i.StartSession();

		// Flat key/value pairs, keys at even indexes, which IgGoogleAnalytics.MakeLabel turns into
		// the event label.
		string[] args = new string[] { "date", IgStats.i.common.startDate, 
			"player", IgSingletonClassic<IgGoogleAnalytics>.i.playerId,
			"time", System.DateTime.UtcNow.ToString("yyyy-MM-dd_HH-mm-ss"), 
			"uuid", sessionUUID, 
			"openedPacks", OpenedPacksList(),
			"buyedSkirmishes", BuyedSkirmishesList(), 
			"wasCheat", (IgPlayerProfile.WasCheatReported() ? "1" : "0"), 
			"isAltered", (IgApp.AppIsAltered() ? "1" : "0"),
		};
		IgSingletonClassic<IgGoogleAnalytics>.i.Event("Stats",
			"start_session", 
			IgGoogleAnalytics.MakeLabel(args));
	}

	/// <summary>
	/// Builds a comma-separated list of pack idents, such as "3,5". A pack is listed only if it has
	/// single missions and the profile reports it available. The result is empty when packs is null
	/// or none match.
	/// </summary>
	static string OpenedPacksList()
	{
		string list = string.Empty;

		IgDatabase.MissionPack[] packs = IgSingletonClassic<IgDatabase>.i.GetMissionPacks();
		if (packs==null)
			return list;

		foreach (var pack in packs)	
		{
			if (pack == null || pack.missions_single == null || pack.missions_single.Length==0)
				continue;
							
			if (!IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackAvailable(pack.ident))
				continue;
			
			if (!string.IsNullOrEmpty(list))
				list += ",";
			
			list += pack.ident.ToString();
		}
		
		return list;
	}

	/// <summary>
	/// Lists missions that are skirmishes, have a positive buy price, have a pack_progress of 0 or
	/// less, and are marked bought in the profile, as in "12,40".
	/// </summary>
	static string BuyedSkirmishesList()
	{
		string list = string.Empty;

		for (int i=0; i<IgSingletonClassic<IgDatabase>.i.GetMissionsCount(); i++)
		{
			IgDatabase.Mission mission = IgSingletonClassic<IgDatabase>.i.GetMissionByIndex(i);
			if (mission.pack_progress <= 0 && mission.price_buy>0 && mission.skirmish &&
				IgSingletonClassic<IgPlayerProfile>.i.IsMissionBuyed(mission.ident))
			{
				if (!string.IsNullOrEmpty(list))
					list += ",";
				list+= mission.ident.ToString();
			}
		}
		
		return list;
	}
	
	/// <summary>
	/// The pulse is removed first so the duration stops growing before SendSessionEnd reports it.
	/// sessionStarted is cleared last so the "Session End" Event still passes the gate.
	/// </summary>
	public static void EndSession()
	{
		if (!sessionStarted)
			return;
		
		IgSingletonMonoBehaviourAuto<IgApp>.i.RemovePulse (Pulse5);
		
		SendSessionEnd ();
		
		sessionDuration = 0;
		sessionUUID = string.Empty;
		
		if (IgSingletonClassic<IgGoogleAnalytics>.isInstantiated)
			IgSingletonClassic<IgGoogleAnalytics>.i.EndSession();
			
		sessionStarted = false;
	}

	/// <summary>
	/// "F0" rounds to whole seconds with the invariant culture, so 127.6 is sent as "128". The
	/// stored keys are then deleted and saved, so the next StartSession does not report this
	/// session again.
	/// </summary>
	static void SendSessionEnd()
	{
		Event ("Session End", new string[]{"time", sessionDuration.ToString ("F0", CultureInfo.InvariantCulture)});
	
		// The analytics session is started before the direct Event call, as it is before every
		// direct send in this class.
		IgSingletonClassic<IgGoogleAnalytics>.i.StartSession();

		string[] args = new string[] { "date", IgStats.i.common.startDate, 
			"player", IgSingletonClassic<IgGoogleAnalytics>.i.playerId,
			"time", sessionDuration.ToString ("F0", CultureInfo.InvariantCulture),
			"uuid", sessionUUID, 
		};
		IgSingletonClassic<IgGoogleAnalytics>.i.Event("Stats",
			"finish_session", 
			IgGoogleAnalytics.MakeLabel(args));
	
		PlayerPrefs.DeleteKey (SESSION_DURATION);
		PlayerPrefs.DeleteKey (SESSION_UUID);
		IgUtils.PlayerPrefsSave ();
	}

	static void Pulse5(float dt)
	{
		sessionDuration+=dt;
	}

	/// <summary>
	/// Stores the running duration and UUID so the next launch can report this session if
	/// EndSession never runs. StartSession acts only when the duration is above 0 and the UUID is
	/// non-empty. This method does not call IgUtils.PlayerPrefsSave.
	/// </summary>
	public static void SaveSessionDuration()
	{
		PlayerPrefs.SetFloat (SESSION_DURATION, sessionDuration);
		PlayerPrefs.SetString (SESSION_UUID, sessionUUID);
	}

	/// <summary>
	/// False when no analytics instance exists, so the instance is never created just to ask.
	/// </summary>
	public static bool IsProcessing()
	{
		return IgSingletonClassic<IgGoogleAnalytics>.isInstantiated
				&& IgSingletonClassic<IgGoogleAnalytics>.i.IsProcessing();
	}
	#endregion

	#region events
	static bool CheckSessionStarted()
	{
		return sessionStarted;
	}

	/// <summary>
	/// This method and the ones that follow return immediately while no session is started.
	/// </summary>
	public static void Event(string token, params string[] prms)
	{
		if (!CheckSessionStarted())
			return;

	}

	public static void EventA(string token, string[] prms)
	{
		if (!CheckSessionStarted())
			return;

	}

	public static void EventBgn(string token)
	{
		if (!CheckSessionStarted())
			return;

	}
	
	public static void EventEnd(string token)
	{
		if (!CheckSessionStarted())
			return;
	
	}

	static void SendEvent(string token, string[] prms)
	{
		if (!CheckSessionStarted())
			return;

	}

	/// <summary>
	/// NORMAL maps to "medium". Any value not listed maps to "default".
	/// </summary>
	static string MakeDifficultyString(IgMissionDifficulty difficulty)
	{
		switch (difficulty)
		{
		case IgMissionDifficulty.CASUAL:
			return "casual";
		case IgMissionDifficulty.EASY:
			return "easy";
		case IgMissionDifficulty.NORMAL:
			return "medium";
		case IgMissionDifficulty.HARD:
			return "hard";
		default:
			return "default";
		}
	}

	/// <summary>
	/// Surrender and Restart produce the same "_surrender" event suffix.
	/// </summary>
	public enum MissionEvent
	{
		Start,
		Win,
		Lost,
		Surrender,
		Restart,
	}

	public static void MissionStartEnd(IgDatabase.Mission mission, IgMissionDifficulty difficulty, MissionEvent ev)
	{
	}

	/// <summary>
	/// Builds the event name as mission.statistics_id plus a suffix chosen from the mission history
	/// in IgStats. Missions without a statistics_id are skipped. The history checks describe the
	/// current event only if that event is not yet recorded in IgStats.
	/// </summary>
	static void MissionStartEndImpl(IgDatabase.Mission mission, IgMissionDifficulty difficulty, MissionEvent ev, bool in_stats_recorder)
	{
		if (!CheckSessionStarted())
			return;
	
		if (mission==null)
			return;

		if (string.IsNullOrEmpty(mission.statistics_id))
		{
			return;
		}

		uint missionId = IgStats.i.GetId(mission.ident);
		// True when any recorded play of this mission, at any difficulty, was a victory.
		bool firstMissionVictory = IgStats.i.common.missions.Any(e => e.mission == missionId && e.victory);
		string team = string.Empty;
		if (IgSingletonMonoBehaviour<IgGame>.isInstantiated)
		{
			team = MakeTeamString(IgSingletonMonoBehaviour<IgGame>.i.missionParams);
		}

		string eventId = string.Empty;
		// For Start, a mission with no recorded start gives "_started_A", one started but never
		// won gives "_started_B", and one already won gives "_started_C". The other events give A
		// when there is no earlier win and B or C when there is one.
		switch (ev)
		{
		case MissionEvent.Start:
			if (!IgStats.i.common.missionsStarted.Any(e => e.mission == missionId))
			{
				eventId = "_started_A";
			}
			else if (!firstMissionVictory)
			{
				eventId = "_started_B";
			}
			else
			{
				eventId = "_started_C";
			}
			break;
		case MissionEvent.Win:
			if (!firstMissionVictory)
			{
				eventId = "_win_A";
			}
			else
			{
				eventId = "_win_C";
			}
			break;
		case MissionEvent.Lost:
			if (!firstMissionVictory)
			{
				eventId = "_lost_A";
			}
			else
			{
				eventId = "_lost_B";
			}
			break;
		case MissionEvent.Surrender:
		case MissionEvent.Restart:
			if (!firstMissionVictory)
			{
				eventId = "_surrender_A";
			}
			else
			{
				eventId = "_surrender_B";
			}
			break;
		default:
			return;
		}

		// The recorder variant omits the player id. The analytics variant adds it and sends under
		// category "Stats".
		if (in_stats_recorder)
		{
			string[] prms = new string[] {
				"date", IgStats.i.common.startDate,
				"difficulty", MakeDifficultyString(difficulty),
				"team", team,
			};
			IgStatsRecorder.EventA(mission.statistics_id + eventId, prms);
		}
		else
		{
			string[] prms = new string[] {
				"date", IgStats.i.common.startDate,
				"difficulty", MakeDifficultyString(difficulty),
				"team", team,
				"player", IgSingletonClassic<IgGoogleAnalytics>.i.playerId,
			};

			if (IgSingletonClassic<IgGoogleAnalytics>.isInstantiated)
				IgSingletonClassic<IgGoogleAnalytics>.i.Event("Stats", mission.statistics_id + eventId, IgGoogleAnalytics.MakeLabel(prms));
		}

		// Extra events fire only the first time the mission is started or won at this exact
		// difficulty. They carry the seconds elapsed since the first recorded start.
		string extra_event = null;
		switch (ev)
		{
		case MissionEvent.Start:
			if (!IgStats.i.common.missionsStarted.Any(e => e.mission == missionId && e.difficulty == (int)difficulty))
			{
				extra_event = "mission_first_start_time";
			}
			break;
		case MissionEvent.Win:
			if (!IgStats.i.common.missions.Any(e => e.mission == missionId && e.difficulty == (int)difficulty && e.victory))
			{
				extra_event = "mission_first_win_time";
			}
			break;
		}
		if (extra_event!=null)
		{
			string[] prms = new string[] {
				"mission", mission.statistics_id,
				"difficulty", MakeDifficultyString(difficulty),
				"time", TimePeriodFromStart().ToString(),
			};
			if (in_stats_recorder)
				IgStatsRecorder.EventA(extra_event, prms);
			else if (IgSingletonClassic<IgGoogleAnalytics>.isInstantiated)
				IgSingletonClassic<IgGoogleAnalytics>.i.Event("Stats", extra_event, IgGoogleAnalytics.MakeLabel(prms));
		}
	}

	/// <summary>
	/// startTime is read as UTC ticks. The elapsed seconds are rounded, so 90.4 s gives 90, and a
	/// start time in the future gives 0.
	/// </summary>
	static int TimePeriodFromStart()
	{
		int time = Mathf.RoundToInt((float)(DateTime.UtcNow - new DateTime(IgStats.i.common.startTime, DateTimeKind.Utc)).TotalSeconds);
		if (time <= 0)
			time = 0;
		return time;
	}

	/// <summary>
	/// Walks packs and their single missions in database order and keeps the last completed mission
	/// that has a statistics_id. "Highest" therefore depends on database order. Returns null when
	/// no such mission exists.
	/// </summary>
	static string HighestLevelWon()
	{
		string result = null;
		foreach (var pack in IgSingletonClassic<IgDatabase>.i.GetMissionPacks())
		{
			foreach (var mission in pack.missions_single)
			{
				if (IgSingletonClassic<IgPlayerProfile>.i.IsMissionComplete(mission.ident))
				{
					if (!string.IsNullOrEmpty(mission.statistics_id))
						result = mission.statistics_id;
				}
			}
		}
		return result;
	}
	
	/// <summary>
	/// The generic "Chest Open" event is sent first. The per-loot event needs a won level and a
	/// loot entry with a statistics_id. With money 150 and level "m3", Concatenation is "150 m3".
	/// </summary>
	public static void ChestOpen(IgGameEvent.ChestOpen chest)
	{
		Event("Chest Open", new string[]{"chest", chest.id});

		string levelWon = HighestLevelWon();
		if (levelWon==null)
			return;

		IgDatabase.Loot loot = IgSingletonClassic<IgDatabase>.i.GetLootByIndex(chest.lootId);
		if (loot==null)
		{
			return;
		}
		if (string.IsNullOrEmpty(loot.statistics_id))
		{
			return;
		}

		string[] args = new string[] { 
			"Money", chest.money.ToString(),
			"Item", (!string.IsNullOrEmpty(chest.item)) ? ("1_" + chest.item) : "0",
			"Mission", levelWon,
			"Concatenation", (chest.money.ToString() + " " + levelWon),
		};
		SendEvent(loot.statistics_id + " chest opened", args);
	}

	/// <summary>
	/// Only Money and Gems are recognised. Any other currency returns false with both outputs null,
	/// and every caller then stops.
	/// </summary>
	static bool MakePriceIds(IgCurrencyConverter.Price price, out string suffix, out string currency)
	{
		if (price.curr == IgCurrency.Money)
		{
			currency = "Money";
			suffix = " Money spent";
			return true;
		}
		else if (price.curr == IgCurrency.Gems)
		{ 
			currency = "Ruby";
			suffix = " ruby spendings";
			return true;
		}

		currency = null;
		suffix = null;
		return false;
	}
	
	public enum Purchase
	{
		Item,
		Ammunition,
		Character,
		Pack,
	}

	/// <summary>
	/// Item and Character purchases also send a generic event. After that, a positive count is
	/// required. The level comes from the running game's mission, or from HighestLevelWon when no
	/// game runs. For example, level "m3" paid in gems as Ammunition gives the event "m3 ruby
	/// spendings_A", with Item "3_id" when count is 3.
	/// </summary>
	public static void ItemPurchase(string id, int count, IgCurrencyConverter.Price price, Purchase type)
	{
		switch (type)
		{
		case Purchase.Item:
		{
			// mission_uuid is added only when the game UUID is non-empty.
			var uuid = IgGame.GameUUID();
			if (string.IsNullOrEmpty(uuid))
			{
				Event("Item Purchase", new string[]{"item", id, "count", count.ToString()});
			}
			else
			{
				Event("Item Purchase", new string[]{"item", id, "count", count.ToString(), "mission_uuid", IgGame.GameUUID()});
			}
			break;
		}
		case Purchase.Character:
			Event("Unit Purchase", new string[]{"unit", id});
			break;
		}

		if (count <= 0)
			return;

		string levelWon = null;
		if (IgSingletonMonoBehaviour<IgGame>.isInstantiated 
			&& IgSingletonMonoBehaviour<IgGame>.i.missionParams!=null
			&& IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission != null)
		{
			levelWon = IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission.statistics_id;
		}
		else
		{
			levelWon = HighestLevelWon();
		}

		if (levelWon == null)
			return;

		string suffix, currency;
		if (!MakePriceIds(price, out suffix, out currency))
			return;

		string[] args = new string[] 
		{
			currency, price.price.ToString(), 
			"Item", (count == 1) ? id : (count.ToString () + "_" + id),
		};
		
		switch (type)
		{
		case Purchase.Item:
			break;
		case Purchase.Ammunition:
			suffix += "_A";
			break;
		case Purchase.Character:
			suffix += "_C";
			break;
		case Purchase.Pack:
			suffix += "_D";
			break;
		default:
			return;
		}

		SendEvent(levelWon + suffix, args);
	}

	/// <summary>
	/// Upgrades use suffix "_B", so a money upgrade after level "m3" gives the event "m3 Money
	/// spent_B".
	/// </summary>
	public static void UpgradeUnit(string unit, string id, int level, int cap, IgCurrencyConverter.Price price)
	{
		string levelWon = HighestLevelWon();
		if (levelWon == null)
			return;

		string suffix, currency;
		if (!MakePriceIds(price, out suffix, out currency))
			return;
		
		suffix += "_B";
		string[] args = new string[] 
		{
			currency, price.price.ToString(), 
			"unit", unit,
			"id", id,
			"level", level.ToString (),
			"cap", cap.ToString (),
		};
		SendEvent(levelWon + suffix, args);
	}

	/// <summary>
	/// The mission ident is sent as an empty string when the running game has no mission.
	/// </summary>
	public static void ItemUse(string id)
	{
		string mission = IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission==null ? string.Empty : IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission.ident;
		Event("Item Use", new string[]{"item", id, "mission", mission, "mission_uuid", IgGame.GameUUID()});
	}

	/// <summary>
	/// Always sends ten slots named "Item 1" to "Item 10". Missing slots are "0" and items past the
	/// tenth are dropped, so two used items fill slots 1 and 2 and leave 3 to 10 as "0".
	/// </summary>
	public static void MissionUsedItems(IgDatabase.Mission mission)
	{
		if (mission==null)
			return;
			
		if (string.IsNullOrEmpty(mission.statistics_id))
		{
			return;
		}

		IgStats.ItemUsedEntry[] items = IgStats.i.mission.itemsUsed;
		if (items!=null && items.Length>0)
		{
			string[] args = new string[20];
			for (int i=0; i<10; i++)
			{
				args[i*2] = string.Format ("Item {0}", i+1);
				args[i*2+1] = (i>=items.Length) ? "0" : IgStats.i.GetIdString(items[i].id);
			}
			
			SendEvent(mission.statistics_id + " Item used", args);
		}
	}

	/// <summary>
	/// Only a special reward produces an event here ("Coins win"). Other mission ends return
	/// without sending.
	/// </summary>
	public static void MissionEnd(IgDatabase.Mission mission, IgMissionDifficulty difficulty, int lootMoney, bool specialReward)
	{
		if (mission==null)
			return;
			
		if (string.IsNullOrEmpty(mission.statistics_id))
		{
			return;
		}

		if (specialReward)
		{
			string[] args = new string[] { "date", IgStats.i.common.startDate, "mission", mission.statistics_id, "difficulty", MakeDifficultyString(difficulty)};
			SendEvent("Coins win", args);
		}
	}
	
	public static void PlayTutorial(bool first)
	{
		if (!CheckSessionStarted())
			return;

	}

	/// <summary>
	/// "start" is "NO" when the mission has a statistics_id and "YES" otherwise. A null mission
	/// gives an empty mission value.
	/// </summary>
	public static void SkipTutorial(IgDatabase.Mission mission)
	{
		string statId = null;
		if (mission!=null)
			statId = mission.statistics_id;
		string[] args = new string[] { "date", IgStats.i.common.startDate, "start", (!string.IsNullOrEmpty(statId)) ? "NO" : "YES", "mission", (statId!=null) ? statId : string.Empty };
		SendEvent("T_Miss", args);
	}

	/// <summary>
	/// The reward event is sent only for a positive price in a known currency, named for example
	/// "Ruby by challenge".
	/// </summary>
	public static void ChallengeComplete(string id, IgCurrencyConverter.Price price)
	{
		Event("Challenge Complete", new string[]{"challenge", id, "mission_uuid", IgGame.GameUUID()});

		if (price.price<=0)
			return;

		string suffix, currency;
		if (!MakePriceIds(price, out suffix, out currency))
			return;
		
		string[] args = new string[] 
		{ 
			"date", IgStats.i.common.startDate, 
			currency, price.price.ToString(),
		};
		SendEvent(currency + " by challenge", args);
	}
	#endregion

	/// <summary>
	/// Item is the count and name joined by "_", so 2 of "x" gives "2_x". Nothing is sent until
	/// some level has been won.
	/// </summary>
	public static void ItemPurchaseByRecipe(string item, int count)
	{
		string levelWon = HighestLevelWon();
		if (levelWon==null)
			return;
		
		// single item statistics
		string[] args = new string[] { "Item", count.ToString()+"_"+item, "Mission", levelWon };
		SendEvent("Recipe item", args);
	}

	#region energy
	/// <summary>
	/// "time" uses DateTime.ToString() with the current culture. The mission value is empty when
	/// there is no mission or no statistics_id.
	/// </summary>
	public static void EnergyEvent(bool buy, IgDatabase.Mission mission)
	{
		string levelWon = string.Empty;
		if (mission != null)
		{
			if (!string.IsNullOrEmpty(mission.statistics_id))
				levelWon = mission.statistics_id;
		}
		
		string[] args = new string[] { "time", DateTime.UtcNow.ToString(), "mission", levelWon};
		
		string eventName = (buy == false) ? "Null energy" : "Buy energy";
		SendEvent(eventName, args);
	}
	#endregion

	#region marketing

	/// <summary>
	/// Always returns three slots. It fills them with up to three non-empty statIds in team order
	/// and sorts only the filled prefix, so empty slots stay at the end. Team statIds "z","a" give
	/// ["a","z",""].
	/// </summary>
	public static string[] MakeTeamArray(IgMissionParameters missionParams)
	{
		string[] playerTeam = new string[] { string.Empty, string.Empty, string.Empty };
		if (missionParams==null || missionParams.team == null)
			return playerTeam;
			
		int playerTeamCount = 0;
		for (int i = 0; i < missionParams.team.Length; i++)
		{
			if (playerTeamCount>=playerTeam.Length)
			{
				break;
			}

			IgUnitDesc card = missionParams.team[i];
			if (card!=null && !string.IsNullOrEmpty(card.statId))
			{
				playerTeam[playerTeamCount++] = card.statId;
			}
		}
		Array.Sort(playerTeam, 0, playerTeamCount);

		return playerTeam;
	}

	/// <summary>
	/// Joins the non-empty slots with commas, so ["a","z",""] gives "a,z".
	/// </summary>
	public static string MakeTeamString(IgMissionParameters missionParams)
	{
		string[] playerTeam = MakeTeamArray(missionParams);
		string playerTeamString = string.Empty;
		foreach (string tt in playerTeam)
		{
			if (string.IsNullOrEmpty(tt))
				continue;
			if (playerTeamString.Length>0)
				playerTeamString+= ",";
			playerTeamString+= tt;
		}

		return playerTeamString;
	}

	#region Redirect URL

	const string redirectUUIDKey = "REDIRECT_UUID";
	/// <summary>
	/// Loads the stored value only while the cached field is empty. The result may be a "notget-"
	/// placeholder.
	/// </summary>
	public static string GetRedirectUUID()
	{
		if (string.IsNullOrEmpty(redirectUUID))
		{
			redirectUUID = IgDataStore.GetString(redirectUUIDKey, string.Empty);
		}
		return redirectUUID;
	}
	/// <summary>
	/// Marks a locally made UUID that has not yet been replaced by a server UUID.
	/// RequestRedirectUUID retries while this prefix is stored.
	/// </summary>
	const string notGetRedirectUUIDPrefix = "notget-";
	/// <summary>
	/// True only for a real UUID, meaning non-empty and not a "notget-" placeholder.
	/// </summary>
	static bool HaveRedirectUUID()
	{
		string str = GetRedirectUUID();
		return !string.IsNullOrEmpty(str) && !str.StartsWith(notGetRedirectUUIDPrefix);
	}
	static string redirectUUID = null;

	#region marketing statistics

	/// <summary>
	/// Store key for the comma-separated list of marketing keys already sent.
	/// </summary>
	const string marketingStatisticsKey = "MARKETING_STATISTICS_KEY";

	public static void ResetMarketingKeys()
	{
		IgDataStore.SetString(redirectUUIDKey, string.Empty);
		IgDataStore.SetString(marketingStatisticsKey, string.Empty);
	}

	/// <summary>
	/// Coroutine that stops at once when a real UUID is stored. Otherwise it keeps or creates a
	/// "notget-" placeholder, which it stores without a request when offline or in the demo
	/// version. If no "uuid=" result arrives, the placeholder is stored again so a later run
	/// retries.
	/// </summary>
	public static IEnumerator RequestRedirectUUID()
	{
		redirectUUID = IgDataStore.GetString(redirectUUIDKey, null);

		if (!string.IsNullOrEmpty(redirectUUID))
		{
			if (redirectUUID.StartsWith(notGetRedirectUUIDPrefix) == false)
				yield break;
		}
		else
		{
			redirectUUID = notGetRedirectUUIDPrefix + IgUtils.MakeUUID();
		}

		if (Application.internetReachability == NetworkReachability.NotReachable ||
			IgApp.isDemoVersion)
		{
			IgDataStore.SetString(redirectUUIDKey, redirectUUID);
			yield break;
		}

		string redirectURI = IgAppSettings.GetSettingsString("redirectId") + "://process/";
		string url = getRedirectUUIDURL + "?redirect=" + redirectURI;

		string resultURL = null;
		resultURL = IgUtils.lastOpenURL;
		// A URL already opened with "uuid=" in it is used directly, and no new URL is opened.
		if (resultURL!=null && resultURL.IndexOf("uuid=")<0)
			resultURL = null;
		if (resultURL == null && IgSingletonMonoBehaviourAuto<IgApp>.i.OpenURL(url))
		{
			while (IgSingletonMonoBehaviourAuto<IgApp>.i.IsURLProcessing())
				yield return null;
			resultURL = IgUtils.lastOpenURL;
		}
		// Takes everything after "uuid=", so a result ending in "uuid=abc" yields "abc". An offset
		// of 0 is not accepted.
		int codeOffset = (resultURL==null) ? -1 : resultURL.IndexOf("uuid=");
		if (codeOffset>0)
		{
			redirectUUID = resultURL.Substring(codeOffset + 5);
		}
		// An empty or "undefined" answer is stored as "unknown-" plus a fresh UUID. Such a value
		// has no "notget-" prefix, so it is not requested again.
		if (string.IsNullOrEmpty(redirectUUID) || redirectUUID == "undefined")
		{
			redirectUUID = "unknown-" + IgUtils.MakeUUID();
		}

		IgDataStore.SetString(redirectUUIDKey, redirectUUID);
	}

	const string getRedirectUUIDURL = "http://t1.stats-host.example/RedirectUUID/getuuid.html";

	/// <summary>
	/// Matches whole comma-separated entries exactly. A null or empty key is never found.
	/// </summary>
	public static bool CheckMarketingStatisticsKey(string key)
	{
		if (string.IsNullOrEmpty(key))
			return false;

		string store = IgDataStore.GetString(marketingStatisticsKey, string.Empty);
		if (store == null)
			store = string.Empty;

		string[] keys = store.Split(new char[]{','});
		foreach (var k in keys)
		{
			if (k == key)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Appends with a leading comma, so an empty store becomes ",install". The empty first entry
	/// never matches because empty keys are rejected.
	/// </summary>
	public static void SetMarketingStatisticsKey(string key)
	{
		if (string.IsNullOrEmpty(key))
			return;

		string store = IgDataStore.GetString(marketingStatisticsKey, string.Empty);
		if (store == null)
			store = string.Empty;

		string[] keys = store.Split(new char[]{','});
		foreach (var k in keys)
		{
			if (k == key)
				return;
		}

		store = store + "," + key;
		IgDataStore.SetString(marketingStatisticsKey, store);
	}
	#endregion


	#region Appsflyer

	/// <summary>
	/// Initialises only once. It returns false without setting the flag when the settings have no
	/// dev key, so a later call tries again.
	/// </summary>
	static bool InitializeAppsFlyer()
	{
		if (appsFlyerInitialized)
			return true;
		
		string appsFlyerDevKey = IgAppSettings.GetSettingsString("appsFlyerDevKey");
		if (string.IsNullOrEmpty(appsFlyerDevKey))
			return false;
		
		appsFlyerInitialized = true;

		AppsFlyer.setAppsFlyerKey(appsFlyerDevKey);
		AppsFlyer.setAppID("APPLE APP ID");
		AppsFlyer.setCustomerUserID(IgSingletonClassic<IgGoogleAnalytics>.i.playerId);
		AppsFlyer.trackAppLaunch();

		return true;
	}

	static bool appsFlyerInitialized = false;
	#endregion
	
	/// <summary>
	/// The conversion report and AppsFlyer setup run on every call. The redirect "install" event is
	/// sent until a send succeeds and records its key.
	/// </summary>
	public static void SendInstallEvent()
	{
		IgConversionReport.Report("install");

		InitializeAppsFlyer();
		
		if (HaveRedirectUUID())
		{
			string key = "install";
			if (CheckMarketingStatisticsKey(key))
				return;

			IgSingletonClassic<IgGoogleAnalytics>.i.StartSession();
			IgSingletonClassic<IgGoogleAnalytics>.i.Event("install", "none", GetRedirectUUID (), 0, (sent) => 
			{
				if (sent)
					SetMarketingStatisticsKey(key);
			} );
		}

		ReportMarketingKeyEvent("install_app", "install_app", null, null);
	}


	/// <summary>
	/// Each DLC gets its own key, "install_dlc:" plus the name, so each is reported once.
	/// </summary>
	static void ReportInstallDLCEvent(string dlc)
	{
		ReportMarketingKeyEvent("install_dlc", "install_dlc:" + dlc, "dlc", dlc);
	}

	/// <summary>
	/// Skips keys already recorded and records the key only when the callback reports a successful
	/// send. A null key, as passed by SendBuyEvent, is never recorded, so that event is sent on
	/// every call.
	/// </summary>
	static void ReportMarketingKeyEvent(string token, string key, string par, string parValue)
	{
		if (CheckMarketingStatisticsKey(key))
			return;

		IgSingletonClassic<IgGoogleAnalytics>.i.StartSession();
		string[] args = new string[] { "player", IgSingletonClassic<IgGoogleAnalytics>.i.playerId};
		if (par != null)
		{
			// The optional parameter is appended as one more key/value pair after "player".
			IgUtils.ArrayAppend(ref args, par);
			IgUtils.ArrayAppend(ref args, parValue);
		}
		IgSingletonClassic<IgGoogleAnalytics>.i.Event("Stats",
		    token,
		    IgGoogleAnalytics.MakeLabel(args),
			0,
			(sent) => 
			{
				if (sent)
					SetMarketingStatisticsKey(key);
			}
			);
	}

	/// <summary>
	/// Tracks every purchase in AppsFlyer and "buy_inapp". With a real redirect UUID, the first
	/// purchase is sent as "buy_first" and later ones as "buy_next".
	/// </summary>
	public static void SendBuyEvent(string item)
	{
		IgConversionReport.Report(item);

		if (InitializeAppsFlyer())
		{		
			AppsFlyer.trackEvent(item, "1");
		}

		ReportMarketingKeyEvent("buy_inapp", null, "item", item);
		
		if (!HaveRedirectUUID())
			return;

		string key = "buy_first";
		// The key is recorded only after a successful send, so purchases made before that succeeds
		// are all reported as "buy_first".
		bool first = !CheckMarketingStatisticsKey(key);

		IgSingletonClassic<IgGoogleAnalytics>.i.StartSession();
		if (first)
		{
			IgSingletonClassic<IgGoogleAnalytics>.i.Event("buy_first", item, GetRedirectUUID(), 0, (sent) => 
			{
				if (sent)
					SetMarketingStatisticsKey(key);
			});
		}
		else
		{
			IgSingletonClassic<IgGoogleAnalytics>.i.Event("buy_next", item, GetRedirectUUID(), 0);
		}
	}
	#endregion
	#endregion

	#region IAP sums

	/// <summary>
	/// Joins revision, save version, platform ("Google pro"), build info and Unity version with
	/// ":". The result is cut to 255 characters.
	/// </summary>
	public static void CreateAppSign()
	{
		string platform = buildPlatform;

		platform += " pro";

		appSignString = 
			IgUpdater.GetAppRevision().ToString() + ":" +
			IgUpdater.GetSaveGameVersion() + ":" +
			platform + ":" +
			IgBuildSettings.buildString + " " + IgBuildSettings.buildVersionInfo + " unity: " + Application.unityVersion;

		const int maxlength = 255;
		if (appSignString.Length > maxlength)
			appSignString = appSignString.Substring(0, maxlength);
	}

	/// <summary>
	/// Built on first access and cached. Calling CreateAppSign rebuilds it.
	/// </summary>
	public static string appSign
	{
		get{ 
			if (appSignString == null)
				CreateAppSign();
			return appSignString;
		}
	}
	#endregion 

	public static void ReportCheat(System.Action afterSentAction)
	{
		if (!CheckSessionStarted())
			return;
	}

}

/*
 * Defines the game's achievement rules as classes nested in IgAchievements. Each concrete rule
 * carries an Achievement attribute with a number, and several use -1. Each rule's constructor sets
 * score, condition, mask and icon. Every rule reports progress through Points(), which it computes
 * on each call from the statistics singleton IgStats.i (its common, mission and turn sections),
 * from the player profile and from the mission database. Optional isAvailable and GetServerID
 * overrides gate a rule by game mode, installed characters, bought packs or shop items. Abstract
 * bases fix the counting for families of rules, so subclasses supply only ids. Private static
 * helpers at the end count pack and mission victories by difficulty and provide the pack sizes and
 * boss missions that several constructors and Points methods read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A scope of classes to avoid name collisions.
/// </summary>
public class IgAchievements
{
	/// <summary>
	/// Gives 1 once the first single mission of the tutorial pack has any winning record in the
	/// common mission stats, otherwise 0, which matches its condition of 1.
	/// </summary>
	[Achievement(0)]
	public class NEWBIE : IgAchievement
	{
		public NEWBIE()
		{
			score = 0;
			condition = 1;
			mask = 1;
			icon = Icon.Mission;
		}

		public override int Points()
		{
			// A missing pack, a null mission array or an empty one each return 0 here, so the
			// missions_single[0] read below never runs on them.
			var pack = IgSingletonClassic<IgDatabase>.i.GetMissionPackByIdentificator(IgDatabase.MissionPack.Ident.TUTOR);

			if (pack == null || pack.missions_single == null || pack.missions_single.Length == 0)
			{
				return 0;
			}

			var mission = pack.missions_single[0];

			if (mission==null)
				return 0;

			// Mission records hold numeric ids, so the mission's string ident is turned into its
			// id through GetId before matching.
			var tutorId = IgStats.i.GetId (mission.ident);
			return IgStats.i.common.missions.Any (e=>e.mission==tutorId && e.victory) ? 1 : 0;
		}
	}
			
	/// <summary>
	/// Counts how many of the first tutorial missions were won, each counted once.
	/// </summary>
	[Achievement(1)]
	public class SECCESSFUL_RESCUE : IgAchievement
	{
		public SECCESSFUL_RESCUE()
		{
			score = 0;
			// condition is read from the tutorial pack's entiretyOriginal when the object is
			// built, or 100 if the database has no tutorial pack at that moment.
			condition = MissionsNumberTutorial;
			mask = 1;
			icon = Icon.Mission;
		}

		public override int Points()
		{
			var count = 0;
			var pack = IgSingletonClassic<IgDatabase>.i.GetMissionPackByIdentificator(IgDatabase.MissionPack.Ident.TUTOR);

			if (pack == null || pack.missions_single == null || pack.missions_single.Length == 0)
			{
				return 0;
			}
			
			// The loop stops at condition or at the array length, whichever comes first. For
			// example, a fallback condition of 100 with 4 missions checks only indexes 0 to 3.
			// Each mission adds at most 1, however often it was won.
			for (var i=0;i<condition && i<pack.missions_single.Length;++i)
			{
				var mission = pack.missions_single[i];
				
				// Null slots are skipped and add nothing to the count.
				if (mission==null)
					continue;

				// Every checked tutorial mission is expected to have a positive pack_progress. The
				// assert does not change what is counted.
				IgUtils.Assert(mission.pack_progress > 0);

				var id = IgStats.i.GetId(mission.ident);
				if (IgStats.i.common.missions.Any(e=>e.mission==id && e.victory)) {
					++count;
				}
			}
			
			return count;
		}
	}

	[Achievement(2)]
	public class ETERNAL_STUDENT : IgAchievement
	{
		public ETERNAL_STUDENT()
		{
			score = 0;
			condition = 3;
			mask = 1;
			icon = Icon.Mission;
		}

		/// <summary>
		/// Unlike NEWBIE, this sums entry.count over every winning record of the first tutorial
		/// mission, so repeated wins add up. For example, records with counts 1 and 2 give 3, equal
		/// to the condition.
		/// </summary>
		public override int Points()
		{
			var count = 0;
			var pack = IgSingletonClassic<IgDatabase>.i.GetMissionPackByIdentificator(IgDatabase.MissionPack.Ident.TUTOR);

			if (pack == null || pack.missions_single == null || pack.missions_single.Length == 0)
			{
				return 0;
			}

			var mission = pack.missions_single[0];
			
			if (mission!=null)
			{
				var id = IgStats.i.GetId (mission.ident);			
				foreach (var entry in IgStats.i.common.missions)
				{
					if (entry.mission==id && entry.victory)
					{
						count += entry.count;
					}
				}
			}

			return count;
		}
	}

	[Achievement(3)]
	public class ONLY_THE_BEGINNING : IgAchievement
	{
		public ONLY_THE_BEGINNING()
		{
			score = 0;
			condition = 1;
			mask = 1;
			icon = Icon.Mission;
		}

		public override int Points()
		{
			// Looks for any winning record whose mission, turned back into its string ident, the
			// database does not class as a tutorial mission.
			return IgStats.i.common.missions.Any (e=>!IgSingletonClassic<IgDatabase>.i.IsTutorialMission(IgStats.i.GetIdString(e.mission)) && e.victory) ? 1 : 0;
		}
	}

	[Achievement(4)]
	public class REACH_TO_THE_STARS : IgAchievement
	{
		public REACH_TO_THE_STARS()
		{
			score = 0;
			// condition is the KNDR pack's mission total at construction time, or 100 when the
			// pack is absent.
			condition = MissionsNumberKor;
			mask = 1;
			icon = Icon.Mission;
		}

		public override int Points()
		{
			// current = true, so only wins at exactly EASY difficulty count. Each distinct main
			// mission of the KNDR pack adds 1.
			return PackMissionsCompleteCount(IgDatabase.MissionPack.Ident.KNDR, IgMissionDifficulty.EASY, true);
		}
	}

	[Achievement(5)]
	public class FALLING_STAR : IgAchievement
	{
		public FALLING_STAR()
		{
			score = 4;
			condition = MissionsNumberKor;
			mask = 1;
			icon = Icon.Mission;
		}

		public override int Points()
		{
			// Same counting as REACH_TO_THE_STARS, but at exactly NORMAL difficulty.
			return PackMissionsCompleteCount(IgDatabase.MissionPack.Ident.KNDR, IgMissionDifficulty.NORMAL, true);
		}
	}

	[Achievement(6)]
	public class CRUSHED_DREAMS : IgAchievement
	{
		public CRUSHED_DREAMS()
		{
			score = 6;
			condition = MissionsNumberKor;
			mask = 1;
			icon = Icon.Mission;
		}

		public override int Points()
		{
			// Same counting at exactly HARD difficulty.
			return PackMissionsCompleteCount(IgDatabase.MissionPack.Ident.KNDR, IgMissionDifficulty.HARD, true);
		}
	}

	[Achievement(7)]
	public class SOUTH_KOREAN_AGENT : IgAchievement
	{
		public SOUTH_KOREAN_AGENT()
		{
			score = 0;
			// PackCompleteCount credits each main mission with at most 3 wins, so its result tops
			// out at three times the pack size, the value given here.
			condition = MissionsNumberKor * 3;
			mask = 1;
			icon = Icon.Mission;
		}

		public override int Points()
		{
			// Wins at EASY or any higher difficulty value count, up to 3 per KNDR main mission.
			return PackCompleteCount(IgDatabase.MissionPack.Ident.KNDR, IgMissionDifficulty.EASY, 3);
		}
	}

	[Achievement(8)]
	public class SCIENCE_HATER : IgAchievement
	{
		public SCIENCE_HATER()
		{
			score = 0;
			condition = 3;
			mask = 1;
			icon = Icon.Mission;
		}

		public override int Points()
		{
			// Sums wins of the KNDR boss mission at exactly EASY. If the pack or its bossMission
			// is missing, MissionCompleteCount receives null and returns 0.
			return MissionCompleteCount(MissionBossKor, IgMissionDifficulty.EASY, true);
		}
	}

	[Achievement(9)]
	public class BANE_EVIL_GENIUS : IgAchievement
	{
		public BANE_EVIL_GENIUS()
		{
			score = 4;
			condition = 3;
			mask = 1;
			icon = Icon.Mission;
		}

		public override int Points()
		{
			// Same boss mission, counting wins at exactly NORMAL.
			return MissionCompleteCount(MissionBossKor, IgMissionDifficulty.NORMAL, true);
		}
	}

	[Achievement(10)]
	public class NIGHTMARE_DR_FU_CHONG : IgAchievement
	{
		public NIGHTMARE_DR_FU_CHONG()
		{
			score = 6;
			condition = 3;
			mask = 1;
			icon = Icon.Mission;
		}

		public override int Points()
		{
			// Same boss mission, counting wins at exactly HARD.
			return MissionCompleteCount(MissionBossKor, IgMissionDifficulty.HARD, true);
		}
	}
							
	[Achievement(14)]
	public class CRIME_FIGHTER : IgAchievement
	{
		public CRIME_FIGHTER()
		{
			score = 0;
			condition = MissionsNumberEldedex;
			mask = 1;
			icon = Icon.Mission;
		}

		public override int Points()
		{
			// Counts distinct main missions of the ELDEDEX pack won at exactly EASY; condition is
			// that pack's size.
			return PackMissionsCompleteCount(IgDatabase.MissionPack.Ident.ELDEDEX, IgMissionDifficulty.EASY, true);
		}
	}

	[Achievement(15)]
	public class ENEMY_OF_DRUG_MAFIA : IgAchievement
	{
		public ENEMY_OF_DRUG_MAFIA()
		{
			score = 0;
			condition = MissionsNumberEldedex;
			mask = 1;
			icon = Icon.Mission;
		}

		public override int Points()
		{
			// ELDEDEX main missions won at exactly NORMAL difficulty.
			return PackMissionsCompleteCount(IgDatabase.MissionPack.Ident.ELDEDEX, IgMissionDifficulty.NORMAL, true);
		}
	}

	[Achievement(16)]
	public class EL_ZORRO : IgAchievement
	{
		public EL_ZORRO()
		{
			score = 4;
			condition = MissionsNumberEldedex;
			mask = 1;
			icon = Icon.Mission;
		}

		public override int Points()
		{
			// ELDEDEX main missions won at exactly HARD difficulty.
			return PackMissionsCompleteCount(IgDatabase.MissionPack.Ident.ELDEDEX, IgMissionDifficulty.HARD, true);
		}
	}
	
	[Achievement(17)]
	public class AGENT_DEA : IgAchievement
	{
		public AGENT_DEA()
		{
			score = 0;
			condition = MissionsNumberEldedex * 3;
			mask = 1;
			icon = Icon.Mission;
		}

		public override int Points()
		{
			// Up to 3 wins per ELDEDEX main mission at EASY or above, so the sum can reach three
			// times the pack size set as condition.
			return PackCompleteCount(IgDatabase.MissionPack.Ident.ELDEDEX, IgMissionDifficulty.EASY, 3);
		}
	}

	[Achievement(18)]
	public class BANE_DRUG_LORDS : IgAchievement
	{
		public BANE_DRUG_LORDS()
		{
			score = 0;
			condition = 3;
			mask = 1;
			icon = Icon.Mission;
		}

		public override int Points()
		{
			// Wins of the ELDEDEX boss mission at exactly EASY. This gives 0 when the pack or its
			// boss mission is missing.
			return MissionCompleteCount(MissionBossEldedex, IgMissionDifficulty.EASY, true);
		}
	}

	[Achievement(19)]
	public class KING_OF_PETROL_STATION : IgAchievement
	{
		public KING_OF_PETROL_STATION()
		{
			score = 4;
			condition = 3;
			mask = 1;
			icon = Icon.Mission;
		}

		public override int Points()
		{
			// ELDEDEX boss mission wins at exactly NORMAL.
			return MissionCompleteCount(MissionBossEldedex, IgMissionDifficulty.NORMAL, true);
		}
	}

	[Achievement(20)]
	public class DESTROYER_OF_EVIL_CLOWNS : IgAchievement
	{
		public DESTROYER_OF_EVIL_CLOWNS()
		{
			score = 6;
			condition = 3;
			mask = 1;
			icon = Icon.Mission;
		}

		public override int Points()
		{
			// ELDEDEX boss mission wins at exactly HARD.
			return MissionCompleteCount(MissionBossEldedex, IgMissionDifficulty.HARD, true);
		}
	}
	
	[Achievement(21)]
	public class BOSS_QUARTER : IgAchievement
	{
		private const string missionId = "eldedex3"; // mission ident
		
		public BOSS_QUARTER()
		{
			score = 6;
			condition = 3;
			mask = 1;
			icon = Icon.Mission;
		}
		
		/// <summary>
		/// current = false, so wins at EASY or any higher difficulty value are summed, and each
		/// record's full count is added.
		/// </summary>
		public override int Points()
		{
			return MissionCompleteCount(missionId, IgMissionDifficulty.EASY, false);
		}

		/// <summary>
		/// Available only while the database can find the mission named by missionId.
		/// </summary>
		public override bool isAvailable()
		{
			return IgSingletonClassic<IgDatabase>.i.GetMissionByIdentificator (missionId) != null;
		}
	}
	
	[Achievement(25)]
	public class ROT : IgAchievement
	{
		public ROT()
		{
			score = 0;
			condition = 5;
			mask = 1;
			icon = Icon.Mission;
		}

		public override int Points()
		{
			// Progress is the current defeatSeries value from the common stats as it stands, not a
			// sum over mission records.
			return IgStats.i.common.defeatSeries;
		}
	}

	[Achievement(26)]
	public class WALK_WITH_THE_CONSEQUENCES : IgAchievement
	{
		public WALK_WITH_THE_CONSEQUENCES()
		{
			score = 0;
			condition = 8;
			mask = 1;
			icon = Icon.Mission;
		}

		public override int Points()
		{
			// Counts distinct main missions won without survivors at exactly EASY. The next two
			// classes differ only in difficulty and score.
			return MissionWithNoSurvivorsCount(IgMissionDifficulty.EASY, true);
		}
	}

	[Achievement(27)]
	public class LIQUIDATORS : IgAchievement
	{
		public LIQUIDATORS()
		{
			score = 4;
			condition = 8;
			mask = 1;
			icon = Icon.Mission;
		}

		public override int Points()
		{
			// Distinct main missions won without survivors at exactly NORMAL.
			return MissionWithNoSurvivorsCount(IgMissionDifficulty.NORMAL, true);
		}
	}

	[Achievement(28)]
	public class LIKE_A_STORM : IgAchievement
	{
		public LIKE_A_STORM()
		{
			score = 6;
			condition = 8;
			mask = 1;
			icon = Icon.Mission;
		}

		public override int Points()
		{
			// Distinct main missions won without survivors at exactly HARD.
			return MissionWithNoSurvivorsCount(IgMissionDifficulty.HARD, true);
		}
	}
			
	[Achievement(29)]
	public class OF_ALL_TRADES : IgAchievement
	{
		public OF_ALL_TRADES()
		{
			score = 5;
			condition = 30;
			icon = Icon.Challenge;
		}

		/// <summary>
		/// Reads the profile's completed-challenge counter directly. The next two classes and
		/// COMPLETE_100_CHALLENGES read the same counter and differ only in condition and score.
		/// </summary>
		public override int Points()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.completeChallengesCount;
		}
	}
	
	[Achievement(30)]
	public class ALL_ROUND_CRAFTSMAN : IgAchievement
	{
		public ALL_ROUND_CRAFTSMAN()
		{
			score = 7;
			condition = 60;
			icon = Icon.Challenge;
		}

		public override int Points()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.completeChallengesCount;
		}
	}
	
	[Achievement(31)]
	public class NOTHING_IMPOSSIBLE : IgAchievement
	{
		public NOTHING_IMPOSSIBLE()
		{
			score = 9;
			condition = 90;
			icon = Icon.Challenge;
		}

		public override int Points()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.completeChallengesCount;
		}
	}
	
	[Achievement(32)]
	public class STEEPER_THAN_NAVY_SEALS : IgAchievement
	{
		public STEEPER_THAN_NAVY_SEALS()
		{
			score = 0;
			condition = 1;
			icon = Icon.Ally;
		}

		public override int Points()
		{
			// Both the body and the weapon piece must have been bought; either one alone gives 0.
			return IgSingletonClassic<IgPlayerProfile>.i.AmmunitionWasBuyed("body_cha_assault_1_2")
				&& IgSingletonClassic<IgPlayerProfile>.instance.AmmunitionWasBuyed("weapon_cha_assault_1_2") ? 1 : 0;
		}
	}

	[Achievement(33)]
	public class STEEPER_THAN_FOREIGN_LEGION : IgAchievement
	{
		public STEEPER_THAN_FOREIGN_LEGION()
		{
			score = 0;
			condition = 1;
			icon = Icon.Ally;
		}

		public override int Points()
		{
			// Needs both the grenade body and the grenade weapon item bought.
			return IgSingletonClassic<IgPlayerProfile>.i.AmmunitionWasBuyed("body_cha_grenade_1_2")
				&& IgSingletonClassic<IgPlayerProfile>.i.AmmunitionWasBuyed("weapon_cha_grenade_1_2") ? 1: 0;
		}
	}

	[Achievement(34)]
	public class STEEPER_THAN_KUTEI : IgAchievement
	{
		public STEEPER_THAN_KUTEI()
		{
			score = 0;
			condition = 1;
			icon = Icon.Ally;
		}

		public override int Points()
		{
			// Needs both the machinegun body and the machinegun weapon item bought.
			return IgSingletonClassic<IgPlayerProfile>.i.AmmunitionWasBuyed("body_cha_machinegun_1_2")
				&& IgSingletonClassic<IgPlayerProfile>.i.AmmunitionWasBuyed("weapon_cha_machinegun_1_2") ? 1: 0;
		}
	}

	[Achievement(35)]
	public class STEEPER_THAN_MI6 : IgAchievement
	{
		public STEEPER_THAN_MI6()
		{
			score = 0;
			condition = 1;
			icon = Icon.Ally;
		}

		public override int Points()
		{
			// Needs both the scout body and the scout weapon item bought.
			return IgSingletonClassic<IgPlayerProfile>.i.AmmunitionWasBuyed("body_cha_scout_1_2")
				&& IgSingletonClassic<IgPlayerProfile>.i.AmmunitionWasBuyed("weapon_cha_scout_1_2") ? 1: 0;
		}
	}

	[Achievement(36)]
	public class THE_COOLEST_RASTAFARI : IgAchievement
	{
		public THE_COOLEST_RASTAFARI()
		{
			score = 0;
			condition = 1;
			icon = Icon.Ally;
		}

		public override int Points()
		{
			// Needs both the sniper body and the sniper weapon item bought.
			return IgSingletonClassic<IgPlayerProfile>.i.AmmunitionWasBuyed("body_cha_sniper_1_2")
				&& IgSingletonClassic<IgPlayerProfile>.i.AmmunitionWasBuyed("weapon_cha_sniper_1_2") ? 1 : 0;
		}
	}

	[Achievement(37)]
	public class STEEPER_THAN_CSIS : IgAchievement
	{
		public STEEPER_THAN_CSIS()
		{
			score = 0;
			condition = 1;
			icon = Icon.Ally;
		}

		public override int Points()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.AmmunitionWasBuyed ("body_cha_scout_2_2")
			&& IgSingletonClassic<IgPlayerProfile>.i.AmmunitionWasBuyed ("weapon_cha_scout_2_2") ? 1 : 0;
		}
		
		/// <summary>
		/// Available only when the profile has CHA_Scout_2 installed.
		/// </summary>
		public override bool isAvailable() {
			return IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled ("CHA_Scout_2");
		}
	}

	[Achievement(38)]
	public class STEEPER_THAN_SWAT : IgAchievement
	{
		public STEEPER_THAN_SWAT()
		{
			score = 0;
			condition = 1;
			icon = Icon.Ally;
		}

		public override int Points()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.AmmunitionWasBuyed ("body_cha_machinegun_2_2")
			&& IgSingletonClassic<IgPlayerProfile>.i.AmmunitionWasBuyed ("weapon_cha_machinegun_2_2") ? 1 : 0;
		}
		
		/// <summary>
		/// Available only when the profile has CHA_Machinegun_2 installed.
		/// </summary>
		public override bool isAvailable() {
			return IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled ("CHA_Machinegun_2");
		}
	}

	[Achievement(39)]
	public class RAMBO : IgAchievement
	{
		public RAMBO()
		{
			score = 0;
			condition = 1;
			mask = 1;
			icon = Icon.Mission;
		}
		
		public override int Points()
		{
			// Needs a winning record with team == 1 outside the tutorial. The tutorial test maps
			// the numeric mission id back to its string ident first.
			return IgStats.i.common.missions.Any(e=>e.victory && e.team==1 && !IgSingletonClassic<IgDatabase>.i.IsTutorialMission(IgStats.i.GetIdString (e.mission))) ? 1 : 0;
		}
	}

	[Achievement(40)]
	public class TERMINATOR_SKIRMISH : IgAchievement
	{
		public TERMINATOR_SKIRMISH()
		{
			score = 4;
			condition = 1;
			mask = 1;
			icon = Icon.Mission;
		}
		
		public override int Points()
		{
			// Any win with team == 1 in mode 1, 2 or 3 gives 1.
			return IgStats.i.common.missions.Any(e=>e.victory && e.team==1 && (e.mode == 1 || e.mode == 2 || e.mode == 3)) ? 1 : 0;
		}
		
		/// <summary>
		/// Outside Steam mode the rule is always available. In Steam mode it is available only when
		/// the database reports skirmish content.
		/// </summary>
		public override bool isAvailable() {
			if (IgGameMode.gameMode != IgGameMode.Mode.Steam)
				return true;
			return IgSingletonClassic<IgDatabase>.i.IsSkirmishPresent();
		}
		
		/// <summary>
		/// The server id ACH_TERMINATOR is shared with TERMINATOR_BOSS. This class reports it
		/// outside Steam mode and TERMINATOR_BOSS reports it in Steam mode, so in each mode only
		/// one of the two uses it while the other falls back to id.
		/// </summary>
		public override string GetServerID() {
			if (IgGameMode.gameMode != IgGameMode.Mode.Steam)
				return "ACH_TERMINATOR";
			return id;
		}
	}

	[Achievement(41)]
	public class TERMINATOR_BOSS : IgAchievement
	{
		public TERMINATOR_BOSS()
		{
			score = 4;
			condition = 1;
			mask = 1;
			icon = Icon.Mission;
		}
		
		public override int Points()
		{
			// A win with team == 1 on a record flagged boss gives 1.
			return IgStats.i.common.missions.Any(e=>e.victory && e.team==1 && e.boss) ? 1 : 0;
		}
		
		/// <summary>
		/// Available only in Steam mode, the same mode in which it reports ACH_TERMINATOR.
		/// </summary>
		public override bool isAvailable() {
			return IgGameMode.gameMode == IgGameMode.Mode.Steam;
		}
		
		public override string GetServerID() {
			if (IgGameMode.gameMode == IgGameMode.Mode.Steam)
				return "ACH_TERMINATOR";
			return id;
		}
	}

	[Achievement(42)]
	public class TEAM : IgAchievement
	{
		public TEAM()
		{
			score = 0;
			condition = 5;
			icon = Icon.Mission;
		}

		private static readonly string[] units = //ids which are used in this achievement (obsolete ids are not included)
			new string[] { 
				"CHA_Sniper_1",
				"CHA_Scout_1",
				"CHA_Assault_1",
				"CHA_Grenade_1",
				"CHA_Machinegun_1"
			};

		/// <summary>
		/// Filled on the first Points call with the numeric ids of the listed units, resolved
		/// through stats.AddId, and kept for the life of the object.
		/// </summary>
		uint[] _units;
				
		public override int Points()
		{
			IgStats stats = IgStats.i;
			if (_units == null) {
				_units = units.Select (x => stats.AddId (x)).ToArray ();
			}
						
			// Counts team records whose id is one of the five listed units and whose missions
			// value is above 0. With one record per unit the result runs from 0 to 5.
			return IgStats.i.common.team.Count(x=>_units.Contains(x.id) && x.missions > 0);
		}
	}

	[Achievement(49)]
	public class SPECIAL_FORCES : IgAchievement
	{
		public SPECIAL_FORCES()
		{
			score = 4;
			// condition adds the ELDEDEX and KNDR pack sizes, and each falls back to 100 when its
			// pack is missing.
			condition = MissionsNumberEldedex + MissionsNumberKor;
			mask = 1;
			icon = Icon.Mission;
		}

		public override int Points()
		{
			// current = false counts missions won at EASY or any higher difficulty value. The two
			// packs are counted separately and added together.
			return PackMissionsCompleteCount(IgDatabase.MissionPack.Ident.ELDEDEX, IgMissionDifficulty.EASY, false) + 
				PackMissionsCompleteCount(IgDatabase.MissionPack.Ident.KNDR, IgMissionDifficulty.EASY, false);
		}
	}

	[Achievement(51)]
	public class KAMIKAZE : IgAchievement
	{
		public KAMIKAZE()
		{
			score = 0;
			condition = 100;
			mask = 4;
		}
		
		public override int Points()
		{
			// Total armor lost from the common stats. LOST_150_ARMOR reads the same counter with a
			// higher condition.
			return IgStats.i.common.armorLost;
		}
	}

	[Achievement(52)]
	public class MARTYRS : IgAchievement
	{
		public MARTYRS()
		{
			score = 0;
			condition = 1000;
			mask = 4;
		}
		
		public override int Points()
		{
			// Total hp lost from the common stats.
			return IgStats.i.common.hpLost;	
		}
	}

	[Achievement(53)]
	public class LOSS_OF_INNOCENCE : IgAchievement
	{
		public LOSS_OF_INNOCENCE()
		{
			score = 0;
			condition = 1;
			mask = 2;
		}
		
		public override int Points()
		{
			// Gives 1 once any death record has a Team1 victim whose string id the database
			// classes as an ally.
			return IgStats.i.common.deaths.Any(x=>x.victimSide == IgUnit.Side.Team1 && IgDatabase.IsUnitAlly(IgStats.i.GetIdString(x.victim))) ? 1 : 0;
		}
	}

	[Achievement(54)]
	public class TEAM_OF_SUICIDE : IgAchievement
	{
		public TEAM_OF_SUICIDE()
		{
			score = 0;
			condition = 50;
			mask = 2;
		}

		/// <summary>
		/// Same filter as LOSS_OF_INNOCENCE, but the death counts are summed. For example, records
		/// of 3 and 2 give 5.
		/// </summary>
		public override int Points()
		{
			int count = 0;

			foreach (var x in IgStats.i.common.deaths)
			{
				if (x.victimSide == IgUnit.Side.Team1 && IgDatabase.IsUnitAlly(IgStats.i.GetIdString(x.victim)))
				{
					count += x.count;
				}
			}

			return count;
		}
	}

	[Achievement(55)]
	public class HARSH_WORKOUT : FirstUnitLevel
	{
		/// <summary>
		/// Only the unit id changes among the FirstUnitLevel subclasses. Score, condition, icon,
		/// Points and isAvailable all come from the base.
		/// </summary>
		protected override string statId
		{
			get { return "CHA_Assault_1"; }
		}
	}
	
	[Achievement(56)]
	public class CIGARS_AND_WINE : FirstUnitLevel
	{
		protected override string statId
		{
			get { return "CHA_Grenade_1"; }
		}
	}
	
	[Achievement(57)]
	public class LENGTHY_MEDITATION : FirstUnitLevel
	{
		protected override string statId
		{
			get { return "CHA_Machinegun_1"; }
		}
	}
	
	[Achievement(58)]
	public class JOGGING : FirstUnitLevel
	{
		protected override string statId
		{
			get { return "CHA_Scout_1"; }
		}
	}
	
	[Achievement(59)]
	public class QUITE_SOFT_DRUGS : FirstUnitLevel
	{
		protected override string statId
		{
			get { return "CHA_Sniper_1"; }
		}
	}

	[Achievement(60)]
	public class FURTHER_TRAINING: FirstUnitLevel
	{
		protected override string statId
		{
			get { return "CHA_Scout_2"; }
		}
	}

	[Achievement(61)]
	public class LOTS_OF_METAL : FirstUnitLevel
	{
		protected override string statId
		{
			get { return "CHA_Machinegun_2"; }
		}
	}


	[Achievement(62)]
	public class FIRST_BLOOD : IgAchievement
	{
		public FIRST_BLOOD()
		{
			score = 0;
			condition = 1;
			mask = 2;
			icon = Icon.Enemy;
		}
		
		public override int Points()
		{
			// Any death on Team2 counts, whoever or whatever the killer was.
			return IgStats.i.common.deaths.Any(x=>x.victimSide == IgUnit.Side.Team2) ? 1 : 0;
		}
	}
	
	[Achievement(63)]
	public class BUTCHER : IgAchievement
	{
		public BUTCHER()
		{
			score = 4;
			condition = 200;
			mask = 2;
			icon = Icon.Enemy;
		}
		
		/// <summary>
		/// Sums the count of every Team2 death record. ANGEL_OF_DEATH and KILL_500_ENEMIES inherit
		/// this Points and change only condition and score.
		/// </summary>
		public override int Points()
		{
			int count = 0;
			
			foreach (var x in IgStats.i.common.deaths)
			{
				if (x.victimSide == IgUnit.Side.Team2)
				{
					count += x.count;
				}
			}
			
			return count;
		}
	}

	[Achievement(64)]
	public class ANGEL_OF_DEATH : BUTCHER
	{
		/// <summary>
		/// The base constructor runs first, then this one overwrites score and condition with its
		/// own values.
		/// </summary>
		public ANGEL_OF_DEATH()
		{
			score = 7;
			condition = 300;
			mask = 2;
			icon = Icon.Enemy;
		}
	}

	/// <summary>
	/// Base for rules that sum Team1 uses of any skill or item in a list the subclass supplies. The
	/// string list is turned into numeric ids once per instance.
	/// </summary>
	public abstract class IgSkillUsingAchievement : IgAchievement
	{
		protected abstract string[] skills { get; }

		/// <summary>
		/// Null until the first Points call; after that it holds the resolved ids in the same order
		/// as skills.
		/// </summary>
		uint[] _skills;

		public override int Points()
		{
			var stats = IgStats.i;
			if (_skills == null)
			{
				_skills = skills.Select(x=>stats.AddId(x)).ToArray();
			}

			var count = 0;

			foreach (var x in stats.common.skills)
			{
				// Records from other sides are ignored even when the skill matches.
				if (x.side == IgUnit.Side.Team1 && _skills.Contains(x.skill))
				{
					count += x.count;
				}
			}

			return count;
		}

		/// <summary>
		/// Available when at least one listed item is available in the shop. An empty list gives
		/// false.
		/// </summary>
		public override bool isAvailable()
		{
			foreach (var item in skills)
			{
				if (IgSingletonClassic<IgDatabase>.i.IsShopItemAvailable(item))
					return true;
			}
			return false;
		}
	}

	[Achievement(65)]
	public class ADHESIVE_PLASTER : IgSkillUsingAchievement
	{
		public ADHESIVE_PLASTER()
		{
			score = 0;
			condition = 1;
			mask = 8;
			icon = Icon.Item;
		}

		/// <summary>
		/// BASICS_OF_FIRST_AID and FILD_SURGERY inherit this getter, so all three count the same
		/// medikit uses with different conditions.
		/// </summary>
		protected override string[] skills { get { return medikits; } }
		private static readonly string[] medikits = { "i_medikit_1", "i_medikit_2", "i_medikit_3", "i_medikit_r" };
	}

	[Achievement(66)]
	public class BASICS_OF_FIRST_AID : ADHESIVE_PLASTER
	{
		/// <summary>
		/// Its constructor runs after ADHESIVE_PLASTER's, so condition 15 replaces the base value
		/// of 1.
		/// </summary>
		public BASICS_OF_FIRST_AID()
		{
			score = 0;
			condition = 15;
			mask = 8;
			icon = Icon.Item;
		}
	}
	
	[Achievement(67)]
	public class FILD_SURGERY : ADHESIVE_PLASTER
	{
		public FILD_SURGERY()
		{
			score = 5;
			condition = 30;
			mask = 8;
			icon = Icon.Item;
		}
	}

	[Achievement(68)]
	public class SCOTCH_TAPE : IgSkillUsingAchievement
	{
		public SCOTCH_TAPE()
		{
			score = 0;
			condition = 1;
			mask = 8;
			icon = Icon.Item;
		}

		/// <summary>
		/// BASICS_OF_REPAIR and REPAIRS_UNDER_FIRE inherit this armor-kit list.
		/// </summary>
		protected override string[] skills { get { return armorkits; } }
		private static readonly string[] armorkits = { "i_armorshard", "i_armorshard_2" };
	}
	
	[Achievement(69)]
	public class BASICS_OF_REPAIR : SCOTCH_TAPE
	{
		public BASICS_OF_REPAIR()
		{
			score = 0;
			condition = 15;
			mask = 8;
			icon = Icon.Item;
		}
	}
	
	[Achievement(70)]
	public class REPAIRS_UNDER_FIRE : SCOTCH_TAPE
	{
		public REPAIRS_UNDER_FIRE()
		{
			score = 5;
			condition = 30;
			mask = 8;
			icon = Icon.Item;
		}
	}

	[Achievement(71)]
	public class FIRST_TIME : IgSkillUsingAchievement
	{
		public FIRST_TIME()
		{
			score = 0;
			condition = 1;
			mask = 8;
			icon = Icon.Item;
		}
		
		/// <summary>
		/// THUMBSUCKER and INFINITE_ENERGY inherit this single-item list.
		/// </summary>
		protected override string[] skills { get { return adrenaline; } }
		private static readonly string[] adrenaline = { "i_adrenaline" };
	}
	
	[Achievement(72)]
	public class THUMBSUCKER : FIRST_TIME
	{
		public THUMBSUCKER()
		{
			score = 0;
			condition = 15;
			mask = 8;
			icon = Icon.Item;
		}
	}
	
	[Achievement(73)]
	public class INFINITE_ENERGY : FIRST_TIME
	{
		public INFINITE_ENERGY()
		{
			score = 5;
			condition = 30;
			mask = 8;
			icon = Icon.Item;
		}
	}

	[Achievement(75)]
	public class GRAND_TOUR : IgAchievement
	{
		public GRAND_TOUR()
		{
			score = 0;
			condition = 500;
			mask = 32;
		}
		
		public override int Points()
		{
			// Progress is the steps counter in the common stats. PATH_UP_TO_THE_MOON reuses it
			// with condition 1000.
			return IgStats.i.common.steps;
		}
	}

	[Achievement(76)]
	public class PATH_UP_TO_THE_MOON : GRAND_TOUR
	{
		public PATH_UP_TO_THE_MOON()
		{
			score = 4;
			condition = 1000;
			mask = 32;
		}
	}
	
	[Achievement(77)]
	public class SHOPPING : IgAchievement
	{
		public SHOPPING()
		{
			score = 0;
			condition = 10;
			mask = 64;
			icon = Icon.Item;
		}
		
		/// <summary>
		/// Adds the counts of all bought-item records, whatever the item. SPARE_MONEY, SPENDTHRIFT
		/// and BUY_150_ITEMS change only score and condition.
		/// </summary>
		public override int Points()
		{
			int count = 0;
			
			foreach (var x in IgStats.i.common.boughtItems)
			{
				count += x.count;
			}
			
			return count;
		}
	}

	[Achievement(78)]
	public class SPARE_MONEY : SHOPPING
	{
		public SPARE_MONEY()
		{
			score = 0;
			condition = 30;
			mask = 64;
		}
	}
	
	[Achievement(79)]
	public class SPENDTHRIFT : SHOPPING
	{
		public SPENDTHRIFT()
		{
			score = 5;
			condition = 90;
			mask = 64;
		}
	}

	/// <summary>
	/// Base for rules counting purchases of listed items from the common boughtItems records.
	/// Subclasses set score, condition and mask, and keep the Item icon set here.
	/// </summary>
	public abstract class IgItemsBoughtAchievement : IgAchievement
	{
		protected IgItemsBoughtAchievement()
		{
			icon = Icon.Item;
		}
		
		protected abstract string[] items { get; }
		
		/// <summary>
		/// Null until the first Points call, then holds the numeric ids of items.
		/// </summary>
		uint[] _items;
		
		public override int Points()
		{
			var stats = IgStats.i;
			if (_items == null)
			{
				_items = items.Select(x=>stats.AddId(x)).ToArray();
			}
			
			int count = 0;
			
			foreach (var x in IgStats.i.common.boughtItems)
			{
				// Each bought-item record whose item is in the list adds its full count. For
				// example, two records of 10 and 5 medikits give 15.
				if (_items.Contains(x.item))
				{
					count += x.count;
				}
			}
			
			return count;
		}
		
		/// <summary>
		/// Available when any listed item is available in the shop.
		/// </summary>
		public override bool isAvailable()
		{
			foreach (var item in items)
			{
				if (IgSingletonClassic<IgDatabase>.i.IsShopItemAvailable(item))
					return true;
			}
			return false;
		}
	}

	[Achievement(80)]
	public class HOSPITAL_SUPPLIER : IgItemsBoughtAchievement
	{
		public HOSPITAL_SUPPLIER()
		{
			score = 0;
			condition = 25;
			mask = 64;
		}
		
		protected override string[] items { get { return medikits; } }
		private static readonly string[] medikits = { "i_medikit_1", "i_medikit_2", "i_medikit_3", "i_medikit_r" };
	}
	
	[Achievement(81)]
	public class CHIEF_WORKSHOP : IgItemsBoughtAchievement
	{
		public CHIEF_WORKSHOP()
		{
			score = 0;
			condition = 25;
			mask = 64;
		}
		
		protected override string[] items { get { return armorkits; } }
		private static readonly string[] armorkits = { "i_armorshard", "i_armorshard_2" };
	}
	
	[Achievement(82)]
	public class ENERGIZER : IgItemsBoughtAchievement
	{
		public ENERGIZER()
		{
			score = 0;
			condition = 25;
			mask = 64;
		}
		
		protected override string[] items { get { return adrenaline; } }
		private static readonly string[] adrenaline = { "i_adrenaline" };
	}

	/// <summary>
	/// Base for rules measuring the listed items the profile holds now, read item by item through
	/// GetShopItemCount, rather than purchase or use records.
	/// </summary>
	public abstract class IgAccumulateItemsAchievement : IgAchievement
	{
		protected IgAccumulateItemsAchievement()
		{
			icon = Icon.Item;
		}
		
		protected abstract string[] items { get; }
		
		/// <summary>
		/// Adds the profile's current count of each listed item. No ids are cached because
		/// GetShopItemCount takes the string ids directly.
		/// </summary>
		public override int Points()
		{
			int count = 0;
			
			foreach (var item in items)
			{
				count += IgSingletonClassic<IgPlayerProfile>.i.GetShopItemCount(item);
			}
			
			return count;
		}

		public override bool isAvailable()
		{
			foreach (var item in items)
			{
				if (IgSingletonClassic<IgDatabase>.i.IsShopItemAvailable(item))
					return true;
			}
			return false;
		}
	}

	[Achievement(83)]
	public class HOSPITAL_AT_HOME : IgAccumulateItemsAchievement
	{
		public HOSPITAL_AT_HOME()
		{
			score = 0;
			condition = 10;
		}
		
		protected override string[] items { get { return medikits; } }
		private static readonly string[] medikits = { "i_medikit_1", "i_medikit_2", "i_medikit_3", "i_medikit_r" };
	}
	
	[Achievement(84)]
	public class REPAIR_GARAGE : IgAccumulateItemsAchievement
	{
		public REPAIR_GARAGE()
		{
			score = 0;
			condition = 10;
		}
		
		protected override string[] items { get { return armorkits; } }
		private static readonly string[] armorkits = { "i_armorshard", "i_armorshard_2" };
	}
	
	[Achievement(85)]
	public class READY_TO_PARTY : IgAccumulateItemsAchievement
	{
		public READY_TO_PARTY()
		{
			score = 0;
			condition = 10;
		}
		
		protected override string[] items { get { return adrenaline; } }
		private static readonly string[] adrenaline = { "i_adrenaline" };
	}

	[Achievement(86)]
	public class READY_BY_END_OF_THE_WORLD : IgAchievement
	{
		public READY_BY_END_OF_THE_WORLD()
		{
			score = 0;
			condition = 30;
			icon = Icon.Item;
		}
		
		public override int Points()
		{
			int medikitsCount = 0;
			
			foreach (var item in medikits)
			{
				medikitsCount += IgSingletonClassic<IgPlayerProfile>.i.GetShopItemCount(item);
			}
			
			int armorkitsCount = 0;

			foreach (var item in armorkits)
			{
				armorkitsCount += IgSingletonClassic<IgPlayerProfile>.i.GetShopItemCount(item);
			}

			int adrenalineCount = 0;

			foreach (var item in adrenaline)
			{
				adrenalineCount += IgSingletonClassic<IgPlayerProfile>.i.GetShopItemCount(item);
			}

			// Each category adds at most 10, so the total cannot pass 30, the condition. For
			// example, 15 medikits, 4 armor kits and 10 adrenaline give 10 + 4 + 10 = 24.
			return Mathf.Min(medikitsCount, 10) + Mathf.Min(armorkitsCount, 10) + Mathf.Min(adrenalineCount, 10);
		}
		
		static readonly string[] medikits = { "i_medikit_1", "i_medikit_2", "i_medikit_3", "i_medikit_r" };
		static readonly string[] armorkits = { "i_armorshard", "i_armorshard_2" };
		static readonly string[] adrenaline = { "i_adrenaline" };
	}

	[Achievement(90)]
	public class MERRY_CHRISTMAS : IgAchievement
	{
		public MERRY_CHRISTMAS()
		{
			score = 0;
			condition = 1;
			icon = Icon.Item;
		}
		
		public override int Points()
		{
			// Progress is chestsOpened from the common stats. The three subclasses below raise the
			// condition to 50, 100 and 150.
			return IgStats.i.common.chestsOpened;
		}
	}

	[Achievement(91)]
	public class PLODDER : MERRY_CHRISTMAS
	{
		public PLODDER()
		{
			score = 0;
			condition = 50;
		}
	}
	
	[Achievement(92)]
	public class IN_SEARCH_OF_MIRACLE : MERRY_CHRISTMAS
	{
		public IN_SEARCH_OF_MIRACLE()
		{
			score = 5;
			condition = 100;
		}
	}
	
	[Achievement(93)]
	public class MANIACAL : MERRY_CHRISTMAS
	{
		public MANIACAL()
		{
			score = 7;
			condition = 150;
		}
	}

	[Achievement(102)]
	public class POCKET_MANEY : IgAchievement
	{
		public POCKET_MANEY()
		{
			score = 4;
			condition = 100000;
		}
		
		public override int Points()
		{
			// Reads the profile's money at the time of the call, not money earned. HONEST_INCOME
			// reads moneyEarned instead.
			return IgSingletonClassic<IgPlayerProfile>.i.money ;
		}
	}

	[Achievement(103)]
	public class SCROOGE : POCKET_MANEY
	{
		public SCROOGE()
		{
			score = 5;
			condition = 500000;
		}
	}

	[Achievement(107)]
	public class FAN : IgAchievement
	{
		public FAN()
		{
			score = 5;
			condition = 240;
		}

		public override int Points()
		{
			// Progress is the turns counter in the common stats. FOLLOWER uses it with condition
			// 480.
			return IgStats.i.common.turns;
		}
	}

	[Achievement(108)]
	public class FOLLOWER : FAN
	{
		public FOLLOWER()
		{
			score = 9;
			condition = 480;
		}
	}

	/// <summary>
	/// Base for rules that sum Team2 deaths whose killer id equals the numeric id of unitId.
	/// </summary>
	public abstract class IgUnitKillsAchievement : IgAchievement
	{
		// normally one of unit ids
		protected abstract string unitId { get; }

		/// <summary>
		/// 0 means the id is not yet resolved, so the first Points call looks it up.
		/// </summary>
		uint _unitId;

		protected IgUnitKillsAchievement ()
		{
			icon = Icon.Enemy;
		}

		public override int Points()
		{
			if (_unitId == 0) {
				_unitId = IgStats.i.AddId (unitId);
			}

			int count = 0;
			
			// Only Team2 victims count; other deaths caused by the same unit are left out.
			foreach (var x in IgStats.i.common.deaths)
			{
				if (x.victimSide == IgUnit.Side.Team2 && x.killer == _unitId)
				{
					count += x.count;
				}
			}
			
			return count;
		}
	}

	/// <summary>
	/// Sums every recorded use of one skill in the common stats with no side filter, unlike
	/// IgSkillUsingAchievement, which keeps only Team1 records.
	/// </summary>
	public abstract class IgSkillUseAchievement : IgAchievement
	{
		protected abstract string skillId { get; }

		/// <summary>
		/// 0 means the skill id is not yet resolved.
		/// </summary>
		uint _skillId;

		public override int Points()
		{
			if (_skillId == 0) {
				_skillId = IgStats.i.AddId (skillId);
			}

			int count = 0;

			foreach (var x in IgStats.i.common.skills)
			{
				if (x.skill == _skillId)
				{
					count += x.count;
				}
			}

			return count;
		}
	}

	/// <summary>
	/// Same summing as IgSkillUseAchievement, but over the mission section of the stats instead of
	/// common. Availability follows the shop state of skillId.
	/// </summary>
	public abstract class IgSkillUseInMissionAchievement : IgAchievement
	{
		protected abstract string skillId { get; }

		uint _skillId;

		public override int Points()
		{
			if (_skillId == 0) {
				_skillId = IgStats.i.AddId (skillId);
			}

			int count = 0;

			// Only records in IgStats.i.mission are read, so uses kept only in the common section
			// do not count here.
			foreach (var x in IgStats.i.mission.skills)
			{
				if (x.skill == _skillId)
				{
					count += x.count;
				}
			}

			return count;
		}

		public override bool isAvailable()
		{
			return IgSingletonClassic<IgDatabase>.i.IsShopItemAvailable(skillId);
		}
	}

	/// <summary>
	/// flag is static in this non-generic base, so it is shared by every subclass and every
	/// instance. One Complete call makes Points return 1 for all of them.
	/// </summary>
	public abstract class IgEventAchievement : IgAchievement
	{
		static bool flag;

		public IgEventAchievement()
		{
			// Subclasses such as CURIOUS set only score and keep condition 1 from here.
			condition = 1;
		}

		/// <summary>
		/// The flag is set before IgAchievementsManager is asked to Update(0), so that update
		/// already sees Points as 1.
		/// </summary>
		public static void Complete()
		{
			flag = true;
			IgAchievementsManager.i.Update(0);
		}

		public override int Points()
		{
			return flag ? 1 : 0;
		}
	}

	[Achievement(109)]
	public class UNIVERSAL_SOLDIER : IgUnitKillsAchievement
	{
		public UNIVERSAL_SOLDIER()
		{
			score = 0;
			condition = 50;
			mask = 2;
		}

		/// <summary>
		/// UNIVERSAL_SOLDIER and PERFECT_STORMTROOPER count the same kills by CHA_Assault_1, with
		/// conditions 50 and 100.
		/// </summary>
		protected override string unitId
		{
			get { return "CHA_Assault_1"; }
		}
	}

	[Achievement(110)]
	public class PERFECT_STORMTROOPER : IgUnitKillsAchievement
	{
		public PERFECT_STORMTROOPER()
		{
			score = 5;
			condition = 100;
			mask = 2;
		}

		protected override string unitId
		{
			get { return "CHA_Assault_1"; }
		}
	}

	[Achievement(111)]
	public class MACHETE : IgSkillUseAchievement
	{
		public MACHETE()
		{
			score = 4;
			condition = 50;
			mask = 8;
			icon = Icon.Enemy;
		}

		/// <summary>
		/// Counts s_knife uses from any side. SANDMAN counts the same skill with condition 100.
		/// </summary>
		protected override string skillId {
			get { return "s_knife"; }
		}
	}

	[Achievement(112)]
	public class SANDMAN : IgSkillUseAchievement
	{
		public SANDMAN()
		{
			score = 8;
			condition = 100;
			mask = 8;
			icon = Icon.Enemy;
		}
		
		protected override string skillId {
			get { return "s_knife"; }
		}
	}

	[Achievement(113)]
	public class ARMORSMITH : IgSkillUseAchievement
	{
		public ARMORSMITH()
		{
			score = 0;
			condition = 50;
			mask = 8;
			icon = Icon.Ally;
		}
		
		/// <summary>
		/// Counts s_guardian uses. CUSTODIAN repeats this with condition 100.
		/// </summary>
		protected override string skillId {
			get { return "s_guardian"; }
		}
	}

	[Achievement(114)]
	public class CUSTODIAN : IgSkillUseAchievement
	{
		public CUSTODIAN()
		{
			score = 4;
			condition = 100;
			mask = 8;
			icon = Icon.Ally;
		}
		
		protected override string skillId {
			get { return "s_guardian"; }
		}
	}

	[Achievement(115)]
	public class GRENADE_POWER : IgUnitKillsAchievement
	{
		public GRENADE_POWER()
		{
			score = 0;
			condition = 50;
			mask = 2;
		}

		/// <summary>
		/// Kills of Team2 units by CHA_Grenade_1. LORD_OF_BOMBS uses the same unit with condition
		/// 100.
		/// </summary>
		protected override string unitId {
			get { return "CHA_Grenade_1"; }
		}
	}

	[Achievement(116)]
	public class LORD_OF_BOMBS : IgUnitKillsAchievement
	{
		public LORD_OF_BOMBS()
		{
			score = 5;
			condition = 100;
			mask = 2;
		}

		protected override string unitId {
			get { return "CHA_Grenade_1"; }
		}
	}

	[Achievement(117)]
	public class BOOM : IgSkillUseAchievement
	{
		public BOOM()
		{
			score = 4;
			condition = 50;
			mask = 8;
			icon = Icon.Enemy;
		}
		
		/// <summary>
		/// Counts s_grenade uses. HOLY_GRENADE repeats this with condition 100.
		/// </summary>
		protected override string skillId {
			get { return "s_grenade"; }
		}
	}
	
	[Achievement(118)]
	public class HOLY_GRENADE : IgSkillUseAchievement
	{
		public HOLY_GRENADE()
		{
			score = 8;
			condition = 100;
			mask = 8;
			icon = Icon.Enemy;
		}
		
		protected override string skillId {
			get { return "s_grenade"; }
		}
	}

	[Achievement(119)]
	public class MINER : IgSkillUseAchievement
	{
		public MINER()
		{
			score = 0;
			condition = 50;
			mask = 8;
			icon = Icon.Enemy;
		}
		
		/// <summary>
		/// Counts s_landmine uses. MASTER_BLASTER repeats this with condition 100.
		/// </summary>
		protected override string skillId {
			get { return "s_landmine"; }
		}
	}

	[Achievement(120)]
	public class MASTER_BLASTER : IgSkillUseAchievement
	{
		public MASTER_BLASTER()
		{
			score = 4;
			condition = 100;
			mask = 8;
			icon = Icon.Enemy;
		}
		
		protected override string skillId {
			get { return "s_landmine"; }
		}
	}
	[Achievement(121)]
	public class MACHINEGUNNER_FROM_GOD : IgUnitKillsAchievement
	{
		public MACHINEGUNNER_FROM_GOD()
		{
			score = 0;
			condition = 50;
			mask = 2;
		}

		/// <summary>
		/// Kills by CHA_Machinegun_1. DRAGON repeats this with condition 100.
		/// </summary>
		protected override string unitId {
			get { return "CHA_Machinegun_1"; }
		}
	}

	[Achievement(122)]
	public class DRAGON : IgUnitKillsAchievement
	{
		public DRAGON()
		{
			score = 5;
			condition = 100;
			mask = 2;
		}
		
		protected override string unitId {
			get { return "CHA_Machinegun_1"; }
		}
	}

	[Achievement(123)]
	public class BLOODY_MESS : IgSkillUseAchievement
	{
		public BLOODY_MESS()
		{
			score = 4;
			condition = 50;
			mask = 8;
			icon = Icon.Enemy;
		}
		
		/// <summary>
		/// Counts s_bulletstorm uses. STEEL_WIND repeats this with condition 100.
		/// </summary>
		protected override string skillId {
			get { return "s_bulletstorm"; }
		}
	}

	[Achievement(124)]
	public class STEEL_WIND : IgSkillUseAchievement
	{
		public STEEL_WIND()
		{
			score = 8;
			condition = 100;
			mask = 8;
			icon = Icon.Enemy;
		}

		protected override string skillId {
			get { return "s_bulletstorm"; }
		}
	}

	[Achievement(125)]
	public class TURRET : IgSkillUseAchievement
	{
		public TURRET()
		{
			score = 0;
			condition = 50;
			mask = 8;
			icon = Icon.Ally;
		}
		
		/// <summary>
		/// Counts s_siege uses. COLOSSUS repeats this with condition 100.
		/// </summary>
		protected override string skillId {
			get { return "s_siege"; }
		}
	}

	[Achievement(126)]
	public class COLOSSUS : IgSkillUseAchievement
	{
		public COLOSSUS()
		{
			score = 4;
			condition = 100;
			mask = 8;
			icon = Icon.Ally;
		}
		
		protected override string skillId {
			get { return "s_siege"; }
		}
	}

	[Achievement(127)]
	public class QUICK_AND_CLEAN : IgUnitKillsAchievement
	{
		public QUICK_AND_CLEAN()
		{
			score = 0;
			condition = 50;
			mask = 2;
		}

		/// <summary>
		/// Kills by CHA_Scout_1. WILD_PANTHER repeats this with condition 100.
		/// </summary>
		protected override string unitId {
			get { return "CHA_Scout_1"; }
		}
	}

	[Achievement(128)]
	public class WILD_PANTHER : IgUnitKillsAchievement
	{
		public WILD_PANTHER()
		{
			score = 5;
			condition = 100;
			mask = 2;
		}

		protected override string unitId {
			get { return "CHA_Scout_1"; }
		}
	}

	[Achievement(129)]
	public class CHEMIST : IgSkillUseAchievement
	{
		public CHEMIST()
		{
			score = 4;
			condition = 50;
			mask = 8;
			icon = Icon.Enemy;
		}

		/// <summary>
		/// Counts s_acid uses. MISTRESS_OF_ACID repeats this with condition 100.
		/// </summary>
		protected override string skillId {
			get { return "s_acid"; }
		}
	}

	[Achievement(130)]
	public class MISTRESS_OF_ACID : IgSkillUseAchievement
	{
		public MISTRESS_OF_ACID()
		{
			score = 8;
			condition = 100;
			mask = 8;
			icon = Icon.Enemy;
		}

		protected override string skillId {
			get { return "s_acid"; }
		}
	}

	[Achievement(131)]
	public class SALVIFIC_VEIL : IgSkillUseAchievement
	{
		public SALVIFIC_VEIL()
		{
			score = 0;
			condition = 50;
			mask = 8;
			icon = Icon.Ally;
		}
		
		/// <summary>
		/// Counts s_smoke uses. NINJA repeats this with condition 100.
		/// </summary>
		protected override string skillId {
			get { return "s_smoke"; }
		}
	}

	[Achievement(132)]
	public class NINJA : IgSkillUseAchievement
	{
		public NINJA()
		{
			score = 4;
			condition = 100;
			mask = 8;
			icon = Icon.Ally;
		}
		
		protected override string skillId {
			get { return "s_smoke"; }
		}
	}

	[Achievement(133)]
	public class EAGLE_EYE : IgUnitKillsAchievement
	{
		public EAGLE_EYE()
		{
			score = 0;
			condition = 50;
			mask = 2;
		}

		/// <summary>
		/// Kills by CHA_Sniper_1. DEATHBRINGER repeats this with condition 100.
		/// </summary>
		protected override string unitId {
			get { return "CHA_Sniper_1"; }
		}
	}

	[Achievement(134)]
	public class DEATHBRINGER : IgUnitKillsAchievement
	{
		public DEATHBRINGER()
		{
			score = 5;
			condition = 100;
			mask = 2;
		}

		protected override string unitId {
			get { return "CHA_Sniper_1"; }
		}
	}

	[Achievement(135)]
	public class PERSONAL_SPACE : IgSkillUseAchievement
	{
		public PERSONAL_SPACE()
		{
			score = 4;
			condition = 50;
			mask = 8;
			icon = Icon.Enemy;
		}
		
		/// <summary>
		/// Counts s_blind uses. JUGGLER repeats this with condition 100.
		/// </summary>
		protected override string skillId {
			get { return "s_blind"; }
		}
	}

	[Achievement(136)]
	public class JUGGLER : IgSkillUseAchievement
	{
		public JUGGLER()
		{
			score = 8;
			condition = 100;
			mask = 8;
			icon = Icon.Enemy;
		}
		
		protected override string skillId {
			get { return "s_blind"; }
		}
	}

	[Achievement(137)]
	public class SPRINTER : IgSkillUseAchievement
	{
		public SPRINTER()
		{
			score = 0;
			condition = 50;
			mask = 8;
			icon = Icon.Ally;
		}
		
		/// <summary>
		/// Counts s_sprint uses. LIGHTNING repeats this with condition 100.
		/// </summary>
		protected override string skillId {
			get { return "s_sprint"; }
		}
	}

	[Achievement(138)]
	public class LIGHTNING : IgSkillUseAchievement
	{
		public LIGHTNING()
		{
			score = 4;
			condition = 100;
			mask = 8;
			icon = Icon.Ally;
		}
		
		protected override string skillId {
			get { return "s_sprint"; }
		}
	}

	[Achievement(139)]
	public class SWEET_DEATH : IgUnitKillsAchievement
	{
		public SWEET_DEATH()
		{
			score = 0;
			condition = 50;
			mask = 2;
		}
		
		protected override string unitId {
			get { return "CHA_Scout_2"; }
		}

		/// <summary>
		/// Kills by CHA_Scout_2 count only while that character is installed in the profile.
		/// </summary>
		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled ("CHA_Scout_2");
		}
	}

	[Achievement(140)]
	public class ARMED_AND_FABULOUS : IgUnitKillsAchievement
	{
		public ARMED_AND_FABULOUS()
		{
			score = 5;
			condition = 100;
			mask = 2;
		}
		
		protected override string unitId {
			get { return "CHA_Scout_2"; }
		}

		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled ("CHA_Scout_2");
		}
	}

	[Achievement(141)]
	public class RESISTENCE_IS_USELESS : IgSkillUseAchievement
	{
		public RESISTENCE_IS_USELESS()
		{
			score = 4;
			condition = 50;
			mask = 8;
			icon = Icon.Enemy;
		}
		
		protected override string skillId {
			get { return "s_charm"; }
		}
		
		/// <summary>
		/// Availability depends on CHA_Scout_2 being installed, not on the shop state of s_charm.
		/// </summary>
		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled ("CHA_Scout_2");
		}
	}

	[Achievement(142)]
	public class SUCCUBUS : IgSkillUseAchievement
	{
		public SUCCUBUS()
		{
			score = 8;
			condition = 100;
			mask = 8;
			icon = Icon.Enemy;
		}
		
		protected override string skillId {
			get { return "s_charm"; }
		}

		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled ("CHA_Scout_2");
		}
	}

	[Achievement(143)]
	public class STOP : IgSkillUseAchievement
	{
		public STOP()
		{
			score = 0;
			condition = 50;
			mask = 8;
			icon = Icon.Enemy;
		}

		protected override string skillId {
			get { return "s_stunmass"; }
		}
		
		/// <summary>
		/// s_stunmass rules are also tied to CHA_Scout_2 being installed.
		/// </summary>
		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled ("CHA_Scout_2");
		}
	}

	[Achievement(144)]
	public class DESIRE_LADY : IgSkillUseAchievement
	{
		public DESIRE_LADY()
		{
			score = 4;
			condition = 100;
			mask = 8;
			icon = Icon.Enemy;
		}
		
		protected override string skillId {
			get { return "s_stunmass"; }
		}

		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled ("CHA_Scout_2");
		}
	}

	[Achievement(145)]
	public class FISTS_OF_STEEL : IgUnitKillsAchievement
	{
		public FISTS_OF_STEEL()
		{
			score = 0;
			condition = 50;
			mask = 2;
		}
		
		protected override string unitId {
			get { return "CHA_Machinegun_2"; }
		}
		
		/// <summary>
		/// Kills by CHA_Machinegun_2. This rule and TOR are available only when that character is
		/// installed.
		/// </summary>
		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled ("CHA_Machinegun_2");
		}
	}
	
	[Achievement(146)]
	public class TOR : IgUnitKillsAchievement
	{
		public TOR()
		{
			score = 5;
			condition = 100;
			mask = 2;
		}
		
		protected override string unitId {
			get { return "CHA_Machinegun_2"; }
		}
		
		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled ("CHA_Machinegun_2");
		}
	}

	[Achievement(147)]
	public class GOOD_FIGHT_REFRESHES : IgSkillUseAchievement
	{
		public GOOD_FIGHT_REFRESHES()
		{
			score = 4;
			condition = 50;
			mask = 8;
			icon = Icon.Enemy;
		}
		
		protected override string skillId {
			get { return "s_robbery"; }
		}

		/// <summary>
		/// s_robbery and s_workup rules are also gated on CHA_Machinegun_2 being installed.
		/// </summary>
		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled ("CHA_Machinegun_2");
		}
	}
	
	[Achievement(148)]
	public class HEIR_OF_DRACULA : IgSkillUseAchievement
	{
		public HEIR_OF_DRACULA()
		{
			score = 8;
			condition = 100;
			mask = 8;
			icon = Icon.Enemy;
		}
		
		protected override string skillId {
			get { return "s_robbery"; }
		}

		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled ("CHA_Machinegun_2");
		}
	}
	
	[Achievement(149)]
	public class IN_ARMOR_AND_WOUNDS : IgSkillUseAchievement
	{
		public IN_ARMOR_AND_WOUNDS()
		{
			score = 0;
			condition = 50;
			mask = 8;
			icon = Icon.Ally;
		}
		
		protected override string skillId {
			get { return "s_workup"; }
		}

		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled ("CHA_Machinegun_2");
		}
	}
	
	[Achievement(150)]
	public class BLOODY_ARMOR : IgSkillUseAchievement
	{
		public BLOODY_ARMOR()
		{
			score = 4;
			condition = 100;
			mask = 8;
			icon = Icon.Ally;
		}
		
		protected override string skillId {
			get { return "s_workup"; }
		}

		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled ("CHA_Machinegun_2");
		}
	}
	
	[Achievement(151)]
	public class CURIOUS : IgEventAchievement
	{
		/// <summary>
		/// Has no counting of its own. Points comes from the shared IgEventAchievement flag, and
		/// condition 1 from that base's constructor.
		/// </summary>
		public CURIOUS()
		{
			score = 0;
		}
	}
	
	[Achievement(152)]
	public class THREE_IN_ONE : IgAchievement
	{
		public THREE_IN_ONE()
		{
			score = 0;
			condition = 3;
			mask = 2;
			icon = Icon.Enemy;
		}

		/// <summary>
		/// The two skill ids are turned into numeric ids once per instance and cached in _skills.
		/// </summary>
		private static readonly string[] skills = { "p_smallexplosion", "p_explosion" };
		uint[] _skills;

		public override int Points()
		{
			var stats = IgStats.i;
			if (_skills == null)
			{
				_skills = skills.Select(x=>stats.AddId(x)).ToArray();
			}

			int count = 0;

			// Reads the turn section of the stats, so only deaths recorded there count. With
			// condition 3, the Team2 deaths by the two explosion skills in those records must add
			// up to 3.
			foreach (var x in IgStats.i.turn.deaths)
			{
				if (x.victimSide == IgUnit.Side.Team2 && _skills.Contains(x.skill))
				{
					count += x.count;
				}
			}
			
			return count;
		}
	}

	[Achievement(153)]
	public class SILENT_MURDER : IgAchievement
	{
		public SILENT_MURDER()
		{
			score = 0;
			condition = 1;
			mask = 2;
			icon = Icon.Enemy;
		}
		
		public override int Points()
		{
			// bosses and knifes are deferred LINQ queries, not arrays, so each Contains call below
			// runs the filters over the database lists again.
			var bosses = IgSingletonClassic<IgDatabase>.i.Stats().Where (x => x.clas == IgUnit.Class.Boss).Select (x => IgStats.i.GetId (x.id));
			var knifes = IgSingletonClassic<IgDatabase>.i.Skills ().Where (x => x.weapon == IgSkill.Weapon.Knife).Select (x => IgStats.i.GetId (x.id));
			// Needs one Team2 death whose victim is a Boss-class stat and whose skill belongs to a
			// knife weapon.
			return IgStats.i.common.deaths.Any (x => x.victimSide == IgUnit.Side.Team2 && bosses.Contains(x.victim) && knifes.Contains(x.skill)) ? 1 : 0;
		}
		
		/// <summary>
		/// Available only in Steam mode.
		/// </summary>
		public override bool isAvailable()
		{
			return IgGameMode.gameMode == IgGameMode.Mode.Steam;
		}
	}
	
	[Achievement(154)]
	public class BLIND_SNIPER : IgAchievement
	{
		public BLIND_SNIPER()
		{
			score = 0;
			condition = 1;
			mask = 2;
			icon = Icon.Enemy;
		}
		
		public override int Points()
		{
			var snipers = IgSingletonClassic<IgDatabase>.i.Stats().Where (x => x.clas == IgUnit.Class.Sniper).Select (x => IgStats.i.GetId (x.id));
			// The death record must have close set, and its killer must be a Sniper-class stat.
			return IgStats.i.common.deaths.Any (x => x.victimSide == IgUnit.Side.Team2 && x.close && snipers.Contains(x.killer)) ? 1 : 0;
		}
	}
	
	[Achievement(155)]
	public class URCHIN : IgAchievement
	{
		/// <summary>
		/// Numeric ids of every Scout-class stat, built on the first Points call. The tally array
		/// below uses the same order.
		/// </summary>
		uint[] _scouts;
		
		public URCHIN()
		{
			score = 4;
			condition = 5;
			mask = 2;
			icon = Icon.Enemy;
		}
		
		public override int Points()
		{
			if (_scouts == null)
			{
				_scouts = IgSingletonClassic<IgDatabase>.i.Stats().Where (x => x.clas == IgUnit.Class.Scout).Select (x => IgStats.i.GetId (x.id)).ToArray();
			}

			int max = 0;
			// Tallies are rebuilt on each call, so the result depends only on the current turn
			// records.
			var array = new int[_scouts.Length];

			foreach (var x in IgStats.i.turn.deaths)
			{
				if (x.victimSide == IgUnit.Side.Team2)
				{
					// Array.IndexOf gives -1 for killers that are not scouts, which leaves them
					// out.
					var idx = Array.IndexOf(_scouts, x.killer);
					if (idx!=-1)
					{
						array[idx] += x.count;
						// max tracks the best single scout, not the sum of all scouts. For
						// example, scout A with records of 2 and 2 and scout B with 3 gives 4, not
						// 7.
						IgMath.UpdateMax(ref max, array[idx]);
					}
				}
			}
			
			return max;
		}
	}
	
	[Achievement(156)]
	public class DIMINUTOR : IgAchievement
	{
		/// <summary>
		/// Numeric ids of every Machinegun-class stat, built once on the first Points call.
		/// </summary>
		uint[] _mgunners;
		
		public DIMINUTOR()
		{
			score = 4;
			condition = 4;
			mask = 4;
			icon = Icon.Enemy;
		}
		
		public override int Points()
		{
			if (_mgunners == null)
			{
				_mgunners = IgSingletonClassic<IgDatabase>.i.Stats().Where (x => x.clas == IgUnit.Class.Machinegun).Select (x => IgStats.i.GetId (x.id)).ToArray();
			}
			
			int max = 0;
			var array = new int[_mgunners.Length];
			
			foreach (var x in IgStats.i.turn.damage)
			{
				// Only damage records with positive armor damage dealt by Team1 count.
				if (x.armor > 0 && x.attackerSide == IgUnit.Side.Team1)
				{
					var idx = Array.IndexOf(_mgunners, x.attacker);
					if (idx!=-1)
					{
						// Armor damage is tallied per machinegunner stat and the highest tally is
						// returned. For example, 3 and 2 armor from one machinegunner give 5.
						array[idx] += x.armor;
						IgMath.UpdateMax(ref max, array[idx]);
					}
				}
			}
			
			return max;
		}
	}
	
	[Achievement(157)]
	public class THE_STAR : IgAchievement
	{
		public THE_STAR()
		{
			score = 0;
			condition = 5;
			mask = 16;
		}
		
		public override int Points()
		{
			// Number of spotted records in the turn section, counted with LINQ Count.
			return IgStats.i.turn.spotted.Count();
		}
	}

	/// <summary>
	/// Base for rules met when a given boss dies at the hands of its own side, judged from the
	/// mission section of the stats.
	/// </summary>
	public abstract class IgKillBossByHisTeam : IgAchievement
	{
		public IgKillBossByHisTeam()
		{
			condition = 1;
			mask = 2;
			icon = Icon.Enemy;
		}
		
		/// <summary>
		/// 0 means the boss id is not resolved yet; the first Points call fills it from bossName.
		/// </summary>
		uint bossUnitId;
		
		protected abstract string bossName { get; }
		
		public override int Points()
		{
			if (bossUnitId == 0)
			{
				bossUnitId = IgStats.i.AddId(bossName);
			}
			// A death counts only when the victim is the boss and killerSide equals victimSide.
			return IgStats.i.mission.deaths.Any(x=>x.victim == bossUnitId && x.killerSide == x.victimSide) ? 1 : 0;
		}
	}

	[Achievement(158)]
	public class KILL_DESPERADO_BY_HIS_TEAM : IgKillBossByHisTeam
	{
		public KILL_DESPERADO_BY_HIS_TEAM()
		{
			score = 8;
		}
		
		protected override string bossName
		{
			get {return "ELDEDEX_BOSS_Machinegun";}
		}

		/// <summary>
		/// Available only in Steam mode; KILL_MORO_BY_HIS_TEAM below uses the same gate.
		/// </summary>
		public override bool isAvailable()
		{
			return IgGameMode.gameMode == IgGameMode.Mode.Steam;
		}
	}

	[Achievement(159)]
	public class KILL_MORO_BY_HIS_TEAM : IgKillBossByHisTeam
	{
		public KILL_MORO_BY_HIS_TEAM()
		{
			score = 8;
		}
		
		protected override string bossName
		{
			get {return "KOR_BOSS_Grenade";}
		}
		
		public override bool isAvailable()
		{
			return IgGameMode.gameMode == IgGameMode.Mode.Steam;
		}
	}

	[Achievement(160)]
	public class NEW_THING : IgAchievement
	{
		public NEW_THING()
		{
			score = 0;
			condition = 1;
			icon = Icon.Ally;
		}
		
		/// <summary>
		/// Returns 1 as soon as any ammunition id in the profile's AmmunitionData maps to a BODY
		/// item with a nonzero price. Null or empty data gives 0.
		/// </summary>
		public override int Points()
		{
			var oldAmmo = IgSingletonClassic<IgPlayerProfile>.instance.AmmunitionData;

			if (oldAmmo == null || oldAmmo.Length == 0)
			{
				return 0;
			}

			for (int i = 0; i < oldAmmo.Length; i++)
			{
				var ammo = IgSingletonClassic<IgDatabase>.instance.FindAmmunitionById(oldAmmo[i]);
				
				// Unknown ids, free items and non-body types are skipped, and the search moves on
				// to the next entry.
				if (ammo == null || ammo.price == 0 || ammo.type != IgDatabase.Ammunition.AmmunitionType.BODY)
					continue;

				return 1;
			}

			return 0;
		}
	}

	[Achievement(161)]
	public class BORCHT : IgSkillUseInMissionAchievement
	{
		public BORCHT()
		{
			score = 0;
			condition = 3;
			mask = 8;
			icon = Icon.Item;
		}
		
		/// <summary>
		/// Counts i_borcht uses in the mission section. Availability comes from the shop state of
		/// this id through the base.
		/// </summary>
		protected override string skillId {
			get { return "i_borcht"; }
		}		
	}


	[Achievement(162)]
	public class SOMA_COMPLETE_EASY : IgAchievement
	{
		public SOMA_COMPLETE_EASY()
		{
			score = 0;
			condition = MissionsNumberSoma;
			mask = 1;
			icon = Icon.Mission;
		}
		
		public override int Points()
		{
			return PackMissionsCompleteCount(IgDatabase.MissionPack.Ident.SOMA, IgMissionDifficulty.EASY, true);
		}

		/// <summary>
		/// Every SOMA rule is hidden unless the profile reports the SOMA pack as installed and
		/// bought.
		/// </summary>
		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackInstalledAndBought(IgDatabase.MissionPack.Ident.SOMA);
		}
	}
	
	[Achievement(163)]
	public class SOMA_COMPLETE_NORMAL : IgAchievement
	{
		public SOMA_COMPLETE_NORMAL()
		{
			score = 4;
			condition = MissionsNumberSoma;
			mask = 1;
			icon = Icon.Mission;
		}
		
		public override int Points()
		{
			return PackMissionsCompleteCount(IgDatabase.MissionPack.Ident.SOMA, IgMissionDifficulty.NORMAL, true);
		}

		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackInstalledAndBought(IgDatabase.MissionPack.Ident.SOMA);
		}
	}
	
	[Achievement(164)]
	public class SOMA_COMPLETE_HARD : IgAchievement
	{
		public SOMA_COMPLETE_HARD()
		{
			score = 6;
			condition = MissionsNumberSoma;
			mask = 1;
			icon = Icon.Mission;
		}
		
		public override int Points()
		{
			return PackMissionsCompleteCount(IgDatabase.MissionPack.Ident.SOMA, IgMissionDifficulty.HARD, true);
		}

		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackInstalledAndBought(IgDatabase.MissionPack.Ident.SOMA);
		}
	}

	[Achievement(165)]
	public class SOMA_COMPLETE_TRIPLE : IgAchievement
	{
		public SOMA_COMPLETE_TRIPLE()
		{
			score = 0;
			// PackCompleteCount caps each SOMA main mission at 3 wins at EASY or above, so the sum
			// can reach the pack size times 3.
			condition = MissionsNumberSoma * 3;
			mask = 1;
			icon = Icon.Mission;
		}
		
		public override int Points()
		{
			return PackCompleteCount(IgDatabase.MissionPack.Ident.SOMA, IgMissionDifficulty.EASY, 3);
		}

		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackInstalledAndBought(IgDatabase.MissionPack.Ident.SOMA);
		}
	}
	
	[Achievement(166)]
	public class SOMA_MISSION5_TRIPLE_EASY : IgAchievement
	{
		public SOMA_MISSION5_TRIPLE_EASY()
		{
			score = 0;
			condition = 3;
			mask = 1;
			icon = Icon.Mission;
		}
		
		public override int Points()
		{
			// Sums every win of soma5 at exactly EASY difficulty. Here condition 3 is a number of
			// wins, not of distinct missions.
			return MissionCompleteCount("soma5", IgMissionDifficulty.EASY, true);
		}
		
		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackInstalledAndBought(IgDatabase.MissionPack.Ident.SOMA);
		}
	}
	
	[Achievement(167)]
	public class SOMA_MISSION5_TRIPLE_NORMAL : IgAchievement
	{
		public SOMA_MISSION5_TRIPLE_NORMAL()
		{
			score = 4;
			condition = 3;
			mask = 1;
			icon = Icon.Mission;
		}
		
		public override int Points()
		{
			return MissionCompleteCount("soma5", IgMissionDifficulty.NORMAL, true);
		}
		
		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackInstalledAndBought(IgDatabase.MissionPack.Ident.SOMA);
		}
	}
	
	[Achievement(168)]
	public class SOMA_MISSION5_TRIPLE_HARD : IgAchievement
	{
		public SOMA_MISSION5_TRIPLE_HARD()
		{
			score = 6;
			condition = 3;
			mask = 1;
			icon = Icon.Mission;
		}
		
		public override int Points()
		{
			return MissionCompleteCount("soma5", IgMissionDifficulty.HARD, true);
		}
		
		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackInstalledAndBought(IgDatabase.MissionPack.Ident.SOMA);
		}
	}
	
	[Achievement(169)]
	public class COMPLETE_100_CHALLENGES : IgAchievement
	{
		public COMPLETE_100_CHALLENGES()
		{
			score = 10;
			condition = 99;
			icon = Icon.Challenge;
		}
		
		public override int Points()
		{
			// Reads the same completed-challenge counter as OF_ALL_TRADES.
			return IgSingletonClassic<IgPlayerProfile>.i.completeChallengesCount;
		}
	}

	[Achievement(170)]
	public class LOST_150_ARMOR : IgAchievement
	{
		public LOST_150_ARMOR()
		{
			score = 0;
			condition = 150;
			mask = 4;
		}
		
		public override int Points()
		{
			return IgStats.i.common.armorLost;
		}
	}
	
	[Achievement(171)]
	public class KILL_500_ENEMIES : BUTCHER
	{
		public KILL_500_ENEMIES()
		{
			score = 9;
			condition = 500;
			mask = 2;
			icon = Icon.Enemy;
		}
	}
	
	[Achievement(172)]
	public class BUY_150_ITEMS : SHOPPING
	{
		public BUY_150_ITEMS()
		{
			score = 7;
			condition = 150;
			mask = 64;
		}
	}
	
	[Achievement(173)]
	public class MONEY_1000000 : POCKET_MANEY
	{
		public MONEY_1000000()
		{
			score = 7;
			condition = 1000000;
		}
	}

	[Achievement(174)]
	public class LOST_50_CHESTS : IgAchievement
	{
		public LOST_50_CHESTS()
		{
			score = 0;
			condition = 50;
			icon = Icon.Item;
		}
		
		public override int Points()
		{
			// The total comes from IgStats.GetAllLostChestCount.
			return IgStats.i.GetAllLostChestCount();
		}
	}
	
	[Achievement(175)]
	public class COMPLETE_10_MISSIONS_NO_SURVIVORS_EASY : IgAchievement
	{
		public COMPLETE_10_MISSIONS_NO_SURVIVORS_EASY()
		{
			score = 0;
			condition = 10;
			mask = 1;
			icon = Icon.Mission;
		}
		
		public override int Points()
		{
			// Same counting as WALK_WITH_THE_CONSEQUENCES, with condition 10.
			return MissionWithNoSurvivorsCount(IgMissionDifficulty.EASY, true);
		}
	}

	[Achievement(176)]
	public class COMPLETE_10_MISSIONS_NO_SURVIVORS_NORMAL : IgAchievement
	{
		public COMPLETE_10_MISSIONS_NO_SURVIVORS_NORMAL()
		{
			score = 4;
			condition = 10;
			mask = 1;
			icon = Icon.Mission;
		}
		
		public override int Points()
		{
			return MissionWithNoSurvivorsCount(IgMissionDifficulty.NORMAL, true);
		}
	}
	
	[Achievement(177)]
	public class COMPLETE_10_MISSIONS_NO_SURVIVORS_HARD : IgAchievement
	{
		public COMPLETE_10_MISSIONS_NO_SURVIVORS_HARD()
		{
			score = 6;
			condition = 10;
			mask = 1;
			icon = Icon.Mission;
		}
		
		public override int Points()
		{
			return MissionWithNoSurvivorsCount(IgMissionDifficulty.HARD, true);
		}
	}
	
	[Achievement(178)]
	public class KATYA_KILL_50 : IgUnitKillsAchievement
	{
		public KATYA_KILL_50()
		{
			score = 0;
			condition = 50;
			mask = 2;
		}
		
		/// <summary>
		/// Kills by CHA_Sniper_2, available only while that character is installed.
		/// </summary>
		protected override string unitId {
			get { return "CHA_Sniper_2"; }
		}
		
		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.instance.IsCharacterInstalled("CHA_Sniper_2");
		}
	}
	
	[Achievement(179)]
	public class KATYA_KILL_100 : IgUnitKillsAchievement
	{
		public KATYA_KILL_100()
		{
			score = 5;
			condition = 100;
			mask = 2;
		}
		
		protected override string unitId {
			get { return "CHA_Sniper_2"; }
		}
		
		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.instance.IsCharacterInstalled("CHA_Sniper_2");
		}
	}

	[Achievement(180)]
	public class KATYA_SPECIAL_ATTACK_50 : IgSkillUseAchievement
	{
		public KATYA_SPECIAL_ATTACK_50()
		{
			score = 4;
			condition = 50;
			mask = 8;
			icon = Icon.Enemy;
		}
		
		/// <summary>
		/// Counts s_gunlayer uses, gated on CHA_Sniper_2 being installed.
		/// </summary>
		protected override string skillId {
			get { return "s_gunlayer"; }
		}
		
		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.instance.IsCharacterInstalled("CHA_Sniper_2");
		}
	}
	
	[Achievement(181)]
	public class KATYA_SPECIAL_ATTACK_100 : IgSkillUseAchievement
	{
		public KATYA_SPECIAL_ATTACK_100()
		{
			score = 8;
			condition = 100;
			mask = 8;
			icon = Icon.Enemy;
		}
		
		protected override string skillId {
			get { return "s_gunlayer"; }
		}
		
		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.instance.IsCharacterInstalled("CHA_Sniper_2");
		}
	}

	[Achievement(182)]
	public class KATYA_SPECIAL_SKILL_50 : IgSkillUseAchievement
	{
		public KATYA_SPECIAL_SKILL_50()
		{
			score = 0;
			condition = 50;
			mask = 8;
			icon = Icon.Enemy;
		}
		
		/// <summary>
		/// Counts s_accuracy uses, gated the same way.
		/// </summary>
		protected override string skillId {
			get { return "s_accuracy"; }
		}
		
		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.instance.IsCharacterInstalled("CHA_Sniper_2");
		}
	}
	
	[Achievement(183)]
	public class KATYA_SPECIAL_SKILL_100 : IgSkillUseAchievement
	{
		public KATYA_SPECIAL_SKILL_100()
		{
			score = 8;
			condition = 100;
			mask = 8;
			icon = Icon.Enemy;
		}
		
		protected override string skillId {
			get { return "s_accuracy"; }
		}
		
		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.instance.IsCharacterInstalled("CHA_Sniper_2");
		}
	}

	[Achievement(184)]
	public class KATYA_FULL_AMMUNITION : IgAchievement
	{
		public KATYA_FULL_AMMUNITION()
		{
			score = 0;
			condition = 1;
			icon = Icon.Ally;
		}
		
		public override int Points()
		{
			// Needs both the sniper_2 body and the sniper_2 weapon item bought.
			return IgSingletonClassic<IgPlayerProfile>.i.AmmunitionWasBuyed("body_cha_sniper_2_2")
				&& IgSingletonClassic<IgPlayerProfile>.i.AmmunitionWasBuyed("weapon_cha_sniper_2_2") ? 1 : 0;
		}
		
		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.instance.IsCharacterInstalled("CHA_Sniper_2");
		}
	}

	[Achievement(185)]
	public class KATYA_UNLOCK_FIRST_CAP : FirstUnitLevel
	{
		/// <summary>
		/// FirstUnitLevel's isAvailable already requires CHA_Sniper_2 to be installed, because it
		/// checks statId.
		/// </summary>
		protected override string statId
		{
			get { return "CHA_Sniper_2"; }
		}
	}

	[Achievement(186)]
	public class USE_PANACEA_1 : IgSkillUsingAchievement
	{
		public USE_PANACEA_1()
		{
			score = 0;
			condition = 1;
			mask = 8;
			icon = Icon.Item;
		}
		
		/// <summary>
		/// USE_PANACEA_15 and USE_PANACEA_30 inherit this list.
		/// </summary>
		protected override string[] skills { get { return panacea; } }
		private static readonly string[] panacea = { "i_medkit_e" };
	}
	
	[Achievement(187)]
	public class USE_PANACEA_15 : USE_PANACEA_1
	{
		public USE_PANACEA_15()
		{
			score = 0;
			condition = 15;
			mask = 8;
			icon = Icon.Item;
		}
	}
	
	[Achievement(188)]
	public class USE_PANACEA_30 : USE_PANACEA_1
	{
		public USE_PANACEA_30()
		{
			score = 5;
			condition = 30;
			mask = 8;
			icon = Icon.Item;
		}
	}

	[Achievement(189)]
	public class BUY_PANACEA_25 : IgItemsBoughtAchievement
	{
		public BUY_PANACEA_25()
		{
			score = 0;
			condition = 25;
			mask = 64;
		}
		
		protected override string[] items { get { return panacea; } }
		private static readonly string[] panacea = { "i_medkit_e" };
	}
	
	[Achievement(190)]
	public class ACCUMULATE_PANACEA_10 : IgAccumulateItemsAchievement
	{
		public ACCUMULATE_PANACEA_10()
		{
			score = 0;
			condition = 10;
		}
		
		protected override string[] items { get { return panacea; } }
		private static readonly string[] panacea = { "i_medkit_e" };
	}

	[Achievement(191)]
	public class USE_STEELSUIT_1 : IgSkillUsingAchievement
	{
		public USE_STEELSUIT_1()
		{
			score = 0;
			condition = 1;
			mask = 8;
			icon = Icon.Item;
		}
		
		/// <summary>
		/// USE_STEELSUIT_15 and USE_STEELSUIT_30 inherit this list.
		/// </summary>
		protected override string[] skills { get { return steelsuit; } }
		private static readonly string[] steelsuit = { "i_steelsuit" };
	}
	
	[Achievement(192)]
	public class USE_STEELSUIT_15 : USE_STEELSUIT_1
	{
		public USE_STEELSUIT_15()
		{
			score = 0;
			condition = 15;
			mask = 8;
			icon = Icon.Item;
		}
	}
	
	[Achievement(193)]
	public class USE_STEELSUIT_30 : USE_STEELSUIT_1
	{
		public USE_STEELSUIT_30()
		{
			score = 5;
			condition = 30;
			mask = 8;
			icon = Icon.Item;
		}
	}

	[Achievement(194)]
	public class BUY_STEELSUIT_25 : IgItemsBoughtAchievement
	{
		public BUY_STEELSUIT_25()
		{
			score = 0;
			condition = 25;
			mask = 64;
		}
		
		protected override string[] items { get { return steelsuit; } }
		private static readonly string[] steelsuit = { "i_steelsuit" };
	}
	
	[Achievement(195)]
	public class ACCUMULATE_STEELSUIT_10 : IgAccumulateItemsAchievement
	{
		public ACCUMULATE_STEELSUIT_10()
		{
			score = 0;
			condition = 10;
		}
		
		protected override string[] items { get { return steelsuit; } }
		private static readonly string[] steelsuit = { "i_steelsuit" };
	}

	[Achievement(196)]
	public class SOMA1_COMPLETE_PERFECT : IgAchievement
	{
		public SOMA1_COMPLETE_PERFECT()
		{
			score = 0;
			condition = 1;
			mask = 1;
			icon = Icon.Mission;
		}
		
		public override int Points()
		{
			// Uses the four-argument MissionCompleteCount with perfect = true, so only perfect
			// wins at exactly HARD count. Any positive sum becomes 1.
			return MissionCompleteCount("soma1", IgMissionDifficulty.HARD, true, true)>0 ? 1 : 0;
		}
		
		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackInstalledAndBought(IgDatabase.MissionPack.Ident.SOMA);
		}
	}

	[Achievement(197)]
	public class SOMA3_COMPLETE_PERFECT : IgAchievement
	{
		public SOMA3_COMPLETE_PERFECT()
		{
			score = 0;
			condition = 1;
			mask = 1;
			icon = Icon.Mission;
		}
		
		public override int Points()
		{
			// Same test as SOMA1_COMPLETE_PERFECT, applied to soma3.
			return MissionCompleteCount("soma3", IgMissionDifficulty.HARD, true, true)>0 ? 1 : 0;
		}
		
		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackInstalledAndBought(IgDatabase.MissionPack.Ident.SOMA);
		}
	}

	[Achievement(198)]
	public class KILL_BY_CONTAINER : IgAchievement
	{
		public KILL_BY_CONTAINER()
		{
			score = 0;
			condition = 1;
			mask = 2;
			icon = Icon.Enemy;
		}
		
		public override int Points()
		{
			// The id is resolved on every call rather than cached in a field.
			var container_kill = IgStats.i.AddId("killed_by_container");
			return IgStats.i.common.deaths.Any (x => x.victimSide == IgUnit.Side.Team2 && x.skill == container_kill) ? 1 : 0;
		}
		
		public override bool isAvailable()
		{
			return IgSingletonClassic<IgPlayerProfile>.i.IsMissionPackInstalledAndBought(IgDatabase.MissionPack.Ident.SOMA);
		}
	}
	
	[Achievement(199)]
	public class TRIPLE_ITEM_RETURNFIRE : IgAchievement
	{
		public TRIPLE_ITEM_RETURNFIRE()
		{
			score = 0;
			condition = 3;
			icon = Icon.Item;
		}
		
		public override int Points()
		{
			// An empty series returns 0 before the index search is made.
			if (IgStats.i.mission.returnFireByItemSeries.Length == 0)
				return 0;

			// The comparer returns y.count - x.count, the reverse of ascending order by count. A
			// minimum search under it therefore selects the entry with the largest count.
			var idx = IgUtils.ArrayMinIndex(IgStats.i.mission.returnFireByItemSeries, (x, y) => -(x.count-y.count));
			if (idx == -1)
				return 0;

			return IgStats.i.mission.returnFireByItemSeries [idx].count;
		}

		public override bool isAvailable()
		{
			return IgSingletonClassic<IgDatabase>.i.IsShopItemAvailable("i_paperback");
		}
	}

	// skirmish achievements

	[Achievement(200)]
	public class WOMEN_RESCUE : IgAchievement
	{
		public WOMEN_RESCUE()
		{
			score = 4;
			condition = 1;
			mask = 1;
			icon = Icon.Ally;
		}
		
		/// <summary>
		/// Null until the first Points call, then holds the ids of rescueHostageMissions.
		/// </summary>
		uint[] missionsListIds;
		
		public override int Points()
		{
			var stats = IgStats.i;
			if (missionsListIds == null)
			{
				missionsListIds = rescueHostageMissions.Select (x => stats.AddId (x)).ToArray ();
			}

			// Needs a win with team == 2 and womenTeam set on one of the three hostage missions.
			return IgStats.i.common.missions.Any(e=>e.victory && e.team==2 && e.womenTeam && missionsListIds.Contains (e.mission)) ? 1 : 0;
		}
		
		/// <summary>
		/// Shares the skirmish DLC gate used by MissionsListCompleteCount.
		/// </summary>
		public override bool isAvailable() {
			return CheckSkirmishDLCAvailable ();
		}
	}
	/// <summary>
	/// Shared by WOMEN_RESCUE and THE_TOTAL_RESCUE; it sits in the outer class so both nested
	/// classes can read it.
	/// </summary>
	private static readonly string[] rescueHostageMissions =  { "eldedex_skirmish_1_4", "kndr_skirmish_2_5", "soma_skirmish_1_5" };
	
	[Achievement(201)]
	public class THE_TOTAL_RESCUE : MissionsListCompleteCount
	{
		public THE_TOTAL_RESCUE()
		{
			// Each MissionsListCompleteCount subclass supplies only its missions and icon. Score
			// 4, mask 1 and a condition equal to the list length come from the base.
			icon = Icon.Mission;
		}
		
		protected override string[] missionsList{
			get {return rescueHostageMissions;}
		}
	}
	
	[Achievement(202)]
	public class ABSOLUTE_ESCAPE : MissionsListCompleteCount
	{
		public ABSOLUTE_ESCAPE()
		{
			icon = Icon.Unsorted;
		}
		
		protected override string[] missionsList{
			// A new array is built on each get, but the base reads it only in its constructor and
			// on the first Points call.
			get {return new string[] {"eldedex_skirmish_1_2", "kndr_skirmish_2_2", "soma_skirmish_1_2"};}
		}
	}

	[Achievement(203)]
	public class INCREDIBLE_SURVIVAL : MissionsListCompleteCount
	{
		public INCREDIBLE_SURVIVAL()
		{
			icon = Icon.Enemy;
		}
		
		protected override string[] missionsList{
			get {return new string[] {"eldedex_skirmish_1", "kndr_skirmish_2", "soma_skirmish_1"};}
		}
	}
	
	[Achievement(204)]
	public class WAAAGH : MissionsListCompleteCount
	{
		public WAAAGH()
		{
			icon = Icon.Challenge;
		}
		
		protected override string[] missionsList{
			get {return new string[] {"eldedex_skirmish_1_1", "kndr_skirmish_2_1", "soma_skirmish_1_1", "eldedex_skirmish_1_3", "kndr_skirmish_2_3", "soma_skirmish_1_3"};}
		}
	}
	
	[Achievement(205)]
	public class BREAKING : MissionsListCompleteCount
	{
		public BREAKING()
		{
			icon = Icon.Item;
		}
		
		protected override string[] missionsList{
			// Two missions, so the base sets condition 2 for this rule.
			get {return new string[] {"kndr_skirmish_2_4", "soma_skirmish_1_4"};}
		}
	}

	[Achievement(-1)]
	public class KILLING_SCORE : IgAchievement
	{
		/// <summary>
		/// condition is set to int.MaxValue and commitOnPointsChange to true, the same pair used by
		/// every Achievement(-1) rule from here on.
		/// </summary>
		public KILLING_SCORE()
		{
			score = 0;
			condition = int.MaxValue;
			mask = 2;
			commitOnPointsChange = true;
		}

		Dictionary<uint, int> unitsScore;
	
		public override int Points()
		{
			// Returns 0 until the IgDatabase singleton exists. The score table is not built then,
			// so a later call can still build it.
			if (!IgSingletonClassic<IgDatabase>.isInstantiated)
				return 0;

			var stats = IgStats.i;
			if (unitsScore == null)
			{
				unitsScore = new Dictionary<uint, int>();
				foreach(IgDatabase.Stat unit in IgSingletonClassic<IgDatabase>.i.Stats())
				{
					// Dictionary.Add throws on a repeated key, so every stat must map to a
					// distinct numeric id.
					unitsScore.Add(stats.AddId(unit.id), unit.score);
				}
			}
		
			int points = 0;
			foreach (var x in IgStats.i.common.deaths) {
				if (x.victimSide != IgUnit.Side.Team2)
					continue;
				int unitScore;
				// Victims without a score entry add nothing. A listed victim adds its score times
				// the death count; for example, score 10 and count 3 give 30.
				if (unitsScore.TryGetValue(x.victim, out unitScore))
					points += unitScore*x.count;
			}
		
			return points;
		}
	}

	[Achievement(-1)]
	public class DEAD_BOSSES : IgAchievement
	{
		/// <summary>
		/// Numeric ids of Boss-class stats, built once after the database exists. A HashSet makes
		/// repeated ids harmless.
		/// </summary>
		HashSet<uint> bosses;
		
		public DEAD_BOSSES()
		{
			score = 0;
			condition = int.MaxValue;
			mask = 2;
			commitOnPointsChange = true;
		}
		
		public override int Points()
		{
			if (!IgSingletonClassic<IgDatabase>.isInstantiated)
				return 0;

			if (bosses == null)
			{
				bosses = new HashSet<uint>();
				foreach(IgDatabase.Stat unit in IgSingletonClassic<IgDatabase>.i.Stats())
				{
					if (unit.clas == IgUnit.Class.Boss) {
						bosses.Add (IgStats.i.AddId (unit.id));
					}
				}
			}

			int points = 0;
			foreach (var x in IgStats.i.common.deaths) {
				if (x.victimSide != IgUnit.Side.Team2)
					continue;
				// Each Team2 death of a boss adds its full count.
				if (bosses.Contains(x.victim))
					points += x.count;
			}

			return points;
		}
	}

	[Achievement(-1)]
	public class HONEST_INCOME : IgAchievement
	{
		public HONEST_INCOME()
		{
			score = 0;
			condition = int.MaxValue;
			mask = 256;
			commitOnPointsChange = true;
		}
		
		public override int Points()
		{
			// Reads moneyEarned from the common stats rather than the profile's current money.
			return IgStats.i.common.moneyEarned;
		}
	}
	
	[Achievement(-1)]
	public class KILL_BY_ASSAULT_1 : IgUnitKillsAchievement
	{
		public KILL_BY_ASSAULT_1()
		{
			score = 0;
			condition = int.MaxValue;
			mask = 2;
			commitOnPointsChange = true;
		}
		/// <summary>
		/// Sums kills by CHA_Assault_1 the same way UNIVERSAL_SOLDIER does, but with the open-ended
		/// condition. The other KILL_BY rules differ only in the unit.
		/// </summary>
		protected override string unitId {
			get { return "CHA_Assault_1"; }
		}
	}
	
	[Achievement(-1)]
	public class KILL_BY_GRENADE_1 : IgUnitKillsAchievement
	{
		public KILL_BY_GRENADE_1()
		{
			score = 0;
			condition = int.MaxValue;
			mask = 2;
			commitOnPointsChange = true;
		}
		protected override string unitId {
			get { return "CHA_Grenade_1"; }
		}
	}

	[Achievement(-1)]
	public class KILL_BY_MACHINEGUN_1 : IgUnitKillsAchievement
	{
		public KILL_BY_MACHINEGUN_1()
		{
			score = 0;
			condition = int.MaxValue;
			mask = 2;
			commitOnPointsChange = true;
		}
		protected override string unitId {
			get { return "CHA_Machinegun_1"; }
		}
	}

	[Achievement(-1)]
	public class KILL_BY_MACHINEGUN_2 : IgUnitKillsAchievement
	{
		public KILL_BY_MACHINEGUN_2()
		{
			score = 0;
			condition = int.MaxValue;
			mask = 2;
			commitOnPointsChange = true;
		}
		protected override string unitId {
			get { return "CHA_Machinegun_2"; }
		}
	}

	[Achievement(-1)]
	public class KILL_BY_SCOUT_1 : IgUnitKillsAchievement
	{
		public KILL_BY_SCOUT_1()
		{
			score = 0;
			condition = int.MaxValue;
			mask = 2;
			commitOnPointsChange = true;
		}
		protected override string unitId {
			get { return "CHA_Scout_1"; }
		}
	}
	
	[Achievement(-1)]
	public class KILL_BY_SCOUT_2 : IgUnitKillsAchievement
	{
		public KILL_BY_SCOUT_2()
		{
			score = 0;
			condition = int.MaxValue;
			mask = 2;
			commitOnPointsChange = true;
		}
		protected override string unitId {
			get { return "CHA_Scout_2"; }
		}
	}

	[Achievement(-1)]
	public class KILL_BY_SNIPER_1 : IgUnitKillsAchievement
	{
		public KILL_BY_SNIPER_1()
		{
			score = 0;
			condition = int.MaxValue;
			mask = 2;
			commitOnPointsChange = true;
		}
		protected override string unitId {
			get { return "CHA_Sniper_1"; }
		}
	}
	
	[Achievement(-1)]
	public class KILL_BY_SNIPER_2 : IgUnitKillsAchievement
	{
		public KILL_BY_SNIPER_2()
		{
			score = 0;
			condition = int.MaxValue;
			mask = 2;
			commitOnPointsChange = true;
		}
		protected override string unitId {
			get { return "CHA_Sniper_2"; }
		}
	}

	public abstract class SkirmishMaxRounds : IgAchievement
	{
		public SkirmishMaxRounds()
		{
			score = 0;
			condition = int.MaxValue;
			mask = 1;
			commitOnPointsChange = true;
		}

		/// <summary>
		/// Returns the largest skirmishRounds among records that were not surrendered, whose
		/// victory flag equals victory and whose mode equals mode, or 0 when none match. For
		/// example, wins of 4 and 7 rounds in SkirmishRound mode give 7.
		/// </summary>
		protected static int MaxPoints(bool victory, IgStats.MissionMode mode)
		{
			int points = 0;
			foreach (var x in IgStats.i.common.missions) {
				if (x.surrender)
					continue;
				if (x.victory != victory)
					continue;
				if (x.mode != (int)mode)
					continue;
				IgMath.UpdateMax(ref points, x.skirmishRounds);
			}
			return points;
		}
	}

	[Achievement(-1)]
	public class SKIRMISH_10_ROUNDS : SkirmishMaxRounds
	{
		/// <summary>
		/// The empty body relies on the SkirmishMaxRounds constructor for score, condition, mask
		/// and commitOnPointsChange.
		/// </summary>
		public SKIRMISH_10_ROUNDS()
		{
		}
		
		public override int Points()
		{
			return MaxPoints (true, IgStats.MissionMode.SkirmishRound);
		}
	}

	[Achievement(-1)]
	public class SKIRMISH_ENDLESS_BATTLE : SkirmishMaxRounds
	{
		/// <summary>
		/// Assigns the same values the base constructor already set.
		/// </summary>
		public SKIRMISH_ENDLESS_BATTLE()
		{
			score = 0;
			condition = int.MaxValue;
			mask = 1;
			commitOnPointsChange = true;
		}

		public override int Points()
		{
			// Looks at lost games (victory false) in SkirmishEndless mode.
			return MaxPoints (false, IgStats.MissionMode.SkirmishEndless);
		}
	}

	public abstract class MissionsListCompleteCount : IgAchievement
	{
		public MissionsListCompleteCount()
		{
			score = 4;
			// missionsList is read here, in the base constructor, before any subclass constructor
			// body runs, so overrides return fixed arrays that need no instance state.
			condition = missionsList.Length;
			mask = 1;
		}

		protected abstract string[] missionsList { get; }
		uint[] missionsListIds;
		
		public override int Points()
		{
			var stats = IgStats.i;
			if (missionsListIds == null)
			{
				missionsListIds = missionsList.Select(x => stats.AddId(x)).ToArray ();
			}

			int count = 0;
			
			// found marks which listed missions were already counted, so repeated wins of one
			// mission add 1. For example, two wins of the first listed mission and one of the
			// third give 2.
			bool[] found = new bool[missionsListIds.Length];
			
			foreach (var x in IgStats.i.common.missions)
			{
				if (x.victory && missionsListIds.Contains (x.mission))
				{
					var idx = IgUtils.ArrayGetIndexOf(missionsListIds, x.mission);
					// The idx >= 0 test guards the found array even though Contains was checked
					// just before.
					if (idx>=0 && !found[idx])
					{
						++count;
						found[idx] = true;
					}
				}
			}
			
			return count;
		}
		
		public override bool isAvailable() {
			return CheckSkirmishDLCAvailable ();
		}
	}

	public abstract class FirstUnitLevel : IgAchievement
	{
		public FirstUnitLevel()
		{
			score = 4;
			condition = 1;
			icon = Icon.Ally;
		}
		
		protected abstract string statId { get; }
		
		public override int Points()
		{
			// Gives 1 once the profile's unit info for statId shows an upgrade level above 0; a
			// level of 0 or below gives 0.
			return IgSingletonClassic<IgPlayerProfile>.i.GetUnitInfo (statId).upgrades.level <= 0 ? 0 : 1;
		}
		
		public override bool isAvailable()
		{
			// Hidden unless the character named by statId is installed in the profile.
			return IgSingletonClassic<IgPlayerProfile>.i.IsCharacterInstalled (statId);
		}
	}

	// logic

	private static bool CheckSkirmishDLCAvailable() {
		// Tactics mode always allows skirmish rules and other non-Steam modes never do. Steam mode
		// requires the skirmish_dlc DLC to be active.
		if (IgGameMode.gameMode == IgGameMode.Mode.Tactics)
			return true;
		if (IgGameMode.gameMode != IgGameMode.Mode.Steam)
			return false;
		return IgDLC.IsDLCActive ("skirmish_dlc");
	}

	/// <summary>
	/// Each pack-size property calls GetPackMissionsNumber on every read, so a constructor gets the
	/// database state at the moment it runs.
	/// </summary>
	private static int MissionsNumberTutorial
	{
		get {
			return GetPackMissionsNumber (IgDatabase.MissionPack.Ident.TUTOR);
		}
	}
	
	private static int MissionsNumberEldedex
	{
		get {
			return GetPackMissionsNumber (IgDatabase.MissionPack.Ident.ELDEDEX);
		}
	}

	private static int MissionsNumberKor
	{
		get {
			return GetPackMissionsNumber (IgDatabase.MissionPack.Ident.KNDR);
		}
	}
	
	private static int MissionsNumberSoma
	{
		get {
			return GetPackMissionsNumber (IgDatabase.MissionPack.Ident.SOMA);
		}
	}
	
	/// <summary>
	/// Uses the pack's entiretyOriginal, or 100 when the database has no such pack.
	/// </summary>
	static int GetPackMissionsNumber(IgDatabase.MissionPack.Ident ident)
	{
		var pack = IgSingletonClassic<IgDatabase>.i.GetMissionPackByIdentificator (ident);
		return pack == null ? 100 : pack.entiretyOriginal;
	}

	/// <summary>
	/// Returns null when the pack is missing. Callers pass this to MissionCompleteCount, which
	/// returns 0 for a null or empty id.
	/// </summary>
	static string GetPackBossMission (IgDatabase.MissionPack.Ident ident)
	{
		var pack = IgSingletonClassic<IgDatabase>.i.GetMissionPackByIdentificator (ident);
		return pack == null ? null : pack.bossMission;
	}
	
	private static string MissionBossEldedex
	{
		get {
			return GetPackBossMission(IgDatabase.MissionPack.Ident.ELDEDEX);
		}
	}

	private static string MissionBossKor
	{
		get {
			return GetPackBossMission(IgDatabase.MissionPack.Ident.KNDR);
		}
	}
	   
	/// <summary>
	/// Three-argument form: perfect is false, so the perfect flag on records is not checked.
	/// </summary>
	static int MissionCompleteCount(string id, IgMissionDifficulty dif, bool current)
	{
		return MissionCompleteCount (id, dif, current, false);
	}

	/// <summary>
	/// Sums count over winning records of the mission id. With current, difficulty must equal dif;
	/// otherwise it must be at least dif.
	/// </summary>
	static int MissionCompleteCount(string id, IgMissionDifficulty dif, bool current, bool perfect)
	{
		if (string.IsNullOrEmpty(id))
		{
			return 0;
		}
		
		uint mid = IgStats.i.GetId(id);
		int count = 0;
		foreach (var entry in IgStats.i.common.missions)
		{
			if (entry.victory && entry.mission == mid)
			{
				if (perfect && !entry.perfect)
					continue;
				// && binds tighter than ||, so the test reads (current and equal) or (not current
				// and at least).
				if (current && entry.difficulty == (int)dif || !current && (entry.difficulty >= (int)dif))
				{
					count += entry.count;
				}
			}
		}
		
		return count;
	}
	
	/// <summary>
	/// Counts distinct main missions won without survivors at the given difficulty, leaving out
	/// records whose pack value is 1. ids holds missions already counted, so repeat wins add
	/// nothing.
	/// </summary>
	static int MissionWithNoSurvivorsCount(IgMissionDifficulty dif, bool current)
	{
		int count = 0;
		var ids = new uint[0];

		foreach (var entry in IgStats.i.common.missions)
		{
			if (!entry.survivours && entry.victory && entry.pack!=1 && Array.IndexOf(ids, entry.mission)==-1 && (current && entry.difficulty == (int)dif || !current && (entry.difficulty >= (int)dif)))
			{
				if (CheckIsMainMission(entry.mission))
				{
					++count;
					IgUtils.ArrayAppend(ref ids, entry.mission);
				}
			}
		}
		
		return count;
	}

	/// <summary>
	/// A mission is main when the database finds it by its string ident and its pack_progress is
	/// positive. Unknown missions are not main.
	/// </summary>
	static bool CheckIsMainMission(uint id) {
		var mi = IgSingletonClassic<IgDatabase>.i.GetMissionByIdentificator (IgStats.i.GetIdString (id));
		return mi != null && mi.pack_progress > 0;
	}

	/// <summary>
	/// Pairs a pack mission's numeric id with the wins credited to it so far in PackCompleteCount.
	/// </summary>
	struct MissionCount
	{
		public uint id;
		public int count;
	}
	
	/// <summary>
	/// Counts distinct main missions of one pack won at the given difficulty, exactly with current
	/// and at least otherwise. Wins from other packs, repeats and non-main missions are skipped,
	/// and a missing pack gives 0.
	/// </summary>
	static int PackMissionsCompleteCount(IgDatabase.MissionPack.Ident pack, IgMissionDifficulty dif, bool current)
	{
		int count=0;

		var mipack = IgSingletonClassic<IgDatabase>.i.GetMissionPackByIdentificator (pack);
		if (mipack != null)
		{
			// Sized to the pack's mission list. It holds the ids already counted, and count never
			// goes past its length.
			var previousCompletedMissions = new uint[mipack.missions_single.Length];

			foreach (IgStats.MissionEntry entry in IgStats.i.common.missions)
			{
				// A mission already stored is skipped, so three wins of one mission add 1.
				if (entry.victory && entry.pack == (int)mipack.ident && Array.IndexOf(previousCompletedMissions, entry.mission)==-1) {
					if (count < previousCompletedMissions.Length && (current && entry.difficulty == (int)dif || !current && (entry.difficulty >= (int)dif)))
					{
						if (CheckIsMainMission(entry.mission)) {
							previousCompletedMissions[count++] = entry.mission;
						}
					}
				}
			}
		}
		
		return count;
	}
	
	/// <summary>
	/// Credits each main mission of the pack with up to max wins at dif or any higher difficulty
	/// value and returns the sum. For example, with max 3 and records of 2 and 4 wins on one
	/// mission, the first adds 2 and the second min(1, 4) = 1, for a total of 3.
	/// </summary>
	static int PackCompleteCount(IgDatabase.MissionPack.Ident pack, IgMissionDifficulty dif, int max)
	{
		int count=0;
		
		var mipack = IgSingletonClassic<IgDatabase>.i.GetMissionPackByIdentificator (pack);
		if (mipack != null)
		{
			var missions = new MissionCount [mipack.missions_single.Length];
			for (int i = 0; i < mipack.missions_single.Length; ++i)
			{
				var museMission = mipack.missions_single[i];
				// Missions without a positive pack_progress get id 0. The entry.mission != 0 test
				// below keeps records from matching those slots.
				missions[i].id = museMission.pack_progress > 0 ? IgStats.i.GetId(museMission.ident) : 0;
				missions[i].count = 0;
			}
			
			
			foreach (IgStats.MissionEntry entry in IgStats.i.common.missions)
			{
				if (entry.victory && entry.difficulty >= (int)dif && entry.pack == (int)mipack.ident && entry.mission!=0)
				{
					// FindIndex returns the first slot with that id, or -1 when the mission is not
					// in the pack.
					var index = Array.FindIndex(missions, x => x.id == entry.mission);
					if (index!=-1 && missions[index].count<max)
					{
						var dif2 = max-missions[index].count;
						var c = Mathf.Min(dif2, entry.count);
						missions[index].count += c;
						count += c;
					}
				}
			}
		}
		
		return count;
	}

	/// <summary>
	/// String names that the constructors above assign to icon.
	/// </summary>
	static class Icon
	{
		public const string Ally = "Ally";
		public const string Challenge = "Challenge";
		public const string Enemy = "Enemy";
		public const string Item = "Item";
		public const string Mission = "Mission";
		public const string Unsorted = "Unsorted";
	}
}

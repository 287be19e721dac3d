/*
 * Multiplayer progression maths built on the database's experience threshold table from
 * UpgradeHSLevels. CalculateCurrentLevel counts the thresholds reached, and ExpToProgress, the
 * kill scores and the max_exp cap all derive from that count or that table. PossibleUnitsForRace
 * lists the unit ids a race may field. CalculateMissionResults copies the teams and grants each
 * surviving unit experience for kills made by it or its clones.
 */
using System;
using System.Linq;
using UnityEngine;
using LORROTEC.Core;
using System.Collections.Generic;

namespace QuataNor.Multiplayer {
    public static class IgMultiplayerHelper {
        /// <summary>
        /// Inclusive rank bounds; PossibleUnitsForRace drops any stat whose rank falls outside
        /// them, whatever max_rank asks for.
        /// </summary>
        public const int rank_min = 1;
        public const int rank_max = 3;


        /// <summary>
        /// The experience cap is the last threshold in the table, or 0 when the table is missing or
        /// empty.
        /// </summary>
        public static int max_exp {
            get {
                int[] levels = IgSingletonClassic<IgDatabase>.i.UpgradeHSLevels();
                if (levels == null || levels.Length == 0)
                    return 0;
                return levels[levels.Length - 1];
            }
        }

        /// <summary>
        /// Fractional level: the whole level plus the share of the way to the next threshold. With
        /// thresholds {100, 300, 600}, exp 50 gives 0.5, exp 200 gives 1 + 100/200 = 1.5, and exp
        /// 700 gives 3, the level count.
        /// </summary>
        public static float ExpToProgress(int exp) {
            if (exp <= 0)
                return 0f;
            int[] levels = IgSingletonClassic<IgDatabase>.i.UpgradeHSLevels();
            int currentLevel = CalculateCurrentLevel(exp, levels);
            if (currentLevel == 0)
                return (float)exp / (float)levels[0];
            else if (currentLevel >= levels.Length)
                return (float)levels.Length;
            else
                return currentLevel + ((float)exp - (float)levels[currentLevel - 1]) / ((float)levels[currentLevel] - (float)levels[currentLevel - 1]);
        }

        /// <summary>
        /// Class Everyman disables the class filter.
        /// </summary>
        public static string[] PossibleUnitsForRace(IgDatabase.MissionPack.Ident race, int max_rank = 1) {
            return PossibleUnitsForRace(race, IgUnit.Class.Everyman, max_rank);
        }
        
        public static string[] PossibleUnitsForRace(IgDatabase.MissionPack.Ident race, IgUnit.Class clas, int max_rank = 1) {
            IgDatabase.Stat[] stats = IgSingletonClassic<IgDatabase>.i.Stats();
            List<IgDatabase.Stat> pStats = new List<IgDatabase.Stat>();
            // NONE and TUTOR are looked up as ELDEDEX.
            if (race == IgDatabase.MissionPack.Ident.NONE || race == IgDatabase.MissionPack.Ident.TUTOR)
                race = IgDatabase.MissionPack.Ident.ELDEDEX;
            foreach (IgDatabase.Stat s in stats) {
                if (s == null)
                    continue;
                    
                if (s.race != race)
                    continue;
            
                if (s.rank > max_rank)
                    continue;
                    
				if (s.rank > rank_max || s.rank < rank_min)
					continue;
			
				if (clas != IgUnit.Class.Everyman)
                    if (clas != s.clas) {
                        continue;
					}
                        
                pStats.Add(s);
            }
            // Weakest first: ascending rank, then ascending health within a rank, so a rank-1 unit
            // with 50 health precedes a rank-1 unit with 80, and both precede any rank-2 unit.
            pStats.Sort((x, y) => x.rank == y.rank ? (x.health - y.health) : (x.rank - y.rank));
            return pStats.Select(x => x.id).ToArray();
        }

        /// <summary>
        /// Counts thresholds until the first one above exp. With {100, 300, 600}, exp 99 gives 0,
        /// exp 300 gives 2 and exp 900 gives 3. Negative exp gives -1, and a missing table gives 0.
        /// </summary>
        public static int CalculateCurrentLevel(int exp, int[] levels = null) {
            if (exp < 0)
                return -1;
            if (levels == null)
                levels = IgSingletonClassic<IgDatabase>.i.UpgradeHSLevels();
            if (levels == null || levels.Length == 0)
                return 0;
            int newLevel = 0;
            for (int i = 0; i < levels.Length; ++i) {
                if (levels[i] > exp)
                    break;
                newLevel++;
            }
            return Mathf.Min(newLevel, levels.Length);
        }

        public static int CalculateKillScore(string statId, int exp) {
            IgDatabase.Stat stat = IgSingletonClassic<IgDatabase>.i.GetStatById(statId);
            if (stat == null)
                return 0;
            return CalculateKillScore(stat.score, exp);
        }

        /// <summary>
        /// Each level reached raises the score by 10%, rounding up at every step. Base 10 at level
        /// 2 goes 10, 11, then ceil(12.1) = 13. Level 0 or -1 leaves the base unchanged.
        /// </summary>
        public static int CalculateKillScore(int baseScore, int exp) {
            int currentLevel = CalculateCurrentLevel(exp);
            int result = baseScore;
            for (int i = 0; i < currentLevel; ++i) {
                result = Mathf.CeilToInt(1.1f * result);
            }
            return result;
        }

        /// <summary>
        /// Works on MakeCloneTeam copies, so the input teams keep their values. A desc is matched
        /// to a live IgUnit by uuid, and descs with no match keep their exp and flag.
        /// </summary>
        public static IgTeamData[] CalculateMissionResults(IgTeamData[] _teams, IgStats.DeathCommonEntry[] deaths, IgStats.CloneUnitEntry[] clones) {
            if (_teams == null || _teams.Length == 0)
                return null;
            IgTeamData[] teams = new IgTeamData[_teams.Length];

            IgUnit[] units = IgUnit.units;
            for (int i = 0; i < teams.Length; ++i) {
                teams[i] = IgTeamData.MakeCloneTeam(_teams[i]);
                if (teams[i] == null || teams[i].team == null)
                    continue;
                if (units == null || units.Length == 0)
                    continue;

                for (int j = 0; j < teams[i].team.Length; ++j) {
                    if (teams[i].team[j] == null)
                        continue;
                    IgUnit u = Array.Find<IgUnit>(units, x => x != null && x.uuid == teams[i].team[j].uuid);
                    if (u == null)
                        continue;
                    // The unit plus every clone entry naming it as donor; kills by any of them
                    // count toward this desc.
                    IgUnit[] fullTeam = new IgUnit[] { u };
                    bool allDied = u.dead;
                    if (clones != null && clones.Length > 0) {
                        foreach (IgStats.CloneUnitEntry o in clones) {
                            IgStats.CloneUnitEntry c = o;
                            if (c.uuid_donor != u.uuid)
                                continue;
                            IgUnit r = Array.Find<IgUnit>(units, x => x != null && x.uuid == c.uuid_clone);
                            if (r != null) {
                                IgUtils.ArrayAppend<IgUnit>(ref fullTeam, r);
                                allDied = allDied && r.dead;
                            }
                        }
                    }

                    // A unit counts as wiped only if it and every clone found are dead. It is then
                    // flagged and its exp reset to 0, and IgTeamData.OnSave drops such descs.
                    if (allDied) {
                        teams[i].team[j].allClonesDied = true;
                        teams[i].team[j].exp = 0;
                    } else {
                        teams[i].team[j].allClonesDied = false;
                        // At or above the cap no kills are added; the value is only clamped.
                        if (teams[i].team[j].exp >= max_exp) {
                            teams[i].team[j].exp = Mathf.Min(teams[i].team[j].exp, max_exp);
                        } else {
                            foreach (var o in deaths) {
                                IgStats.DeathCommonEntry d = o;
                                if (string.IsNullOrEmpty(d.uuid_killer))
                                    continue;
                                if (Array.FindIndex<IgUnit>(fullTeam, x => x.uuid == d.uuid_killer) == -1)
                                    continue;
                                IgUnit k = Array.Find<IgUnit>(units, x => x != null && x.uuid == d.uuid_victim);
                                if (k == null)
                                    continue;
                                // Adds count times the victim's kill score at the victim's own
                                // exp, capped after each add. For example, exp 250 with cap 600
                                // and two single kills worth 13 ends at 276.
                                teams[i].team[j].exp = Mathf.Min(max_exp, teams[i].team[j].exp + d.count * CalculateKillScore(k.statId, k.exp));
                            }
                        }
                    }
                }
            }

            return teams;
        }
    }
}

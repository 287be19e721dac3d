/*
 * Serializable multiplayer team: a fixed array of unit descs plus a name, a colour and a team
 * uuid. Instances come only from the static factories, which build empty, default, player, mission
 * or copied teams. Queries read the descs to sum experience, find a common race, check emptiness
 * and apply rank-based hire limits. OnSave removes descs flagged allClonesDied.
 */
using System;
using UnityEngine;
using LORROTEC.Core;

namespace QuataNor.Multiplayer {
    [Serializable, SaveGameSerialize]
    public class IgTeamData {
        [DoNotSerialize]
        public static readonly int TEAM_SIZE = 8;

        [Serialize]
        public IgUnitDesc[] team = new IgUnitDesc[TEAM_SIZE];
        [Serialize]
        public Color color = Color.white;
        [Serialize]
        public string name = "DORDAVIO";

        [Serialize]
        public string uuid = string.Empty;
        [DoNotSerialize]
        public const string uuid_default = "";
        [DoNotSerialize]
        public const string uuid_key = "team_uuid";

        /// <summary>
        /// Private, so teams are built only through the static factories.
        /// </summary>
        private IgTeamData() { }

        public static readonly string[] defaultNames = new string[] { "Konata", "Kagami", "Tsukasa", "Miyuki" };

        /// <summary>
        /// Nulls the slots of wiped units in place, leaving holes rather than shifting later units
        /// down.
        /// </summary>
        public void OnSave() {
            if (team == null || team.Length == 0)
                return;
            for (int i = 0; i < team.Length; i++) {
                if (team[i] == null || string.IsNullOrEmpty(team[i].statId))
                    continue;
                if (team[i].allClonesDied)
                    team[i] = null;
            }
        }

        /// <summary>
        /// Returns the one race shared by every desc with a known stat. Two ELDEDEX units give
        /// ELDEDEX, while mixed races, or no resolvable units at all, give NONE.
        /// </summary>
        public IgDatabase.MissionPack.Ident CalculateRace() {
            IgDatabase.MissionPack.Ident race = IgDatabase.MissionPack.Ident.NONE;
            if (team == null || team.Length == 0)
                return race;
            for (int i = 0; i < team.Length; i++) {
                if (team[i] == null || string.IsNullOrEmpty(team[i].statId))
                    continue;
                IgDatabase.Stat stat = IgSingletonClassic<IgDatabase>.i.GetStatById(team[i].statId);
                if (stat == null)
                    continue;
                if (stat.race == race)
                    continue;
                else if (race != IgDatabase.MissionPack.Ident.NONE)
                    return IgDatabase.MissionPack.Ident.NONE;
                else
                    race = stat.race;
            }
            return race;
        }

        public int experience {
            get {
                if (team == null)
                    return 0;
                int exp = 0;
                foreach (IgUnitDesc desc in team) {
                    if (desc == null)
                        continue;
                    exp += desc.exp;
                }
                return exp;
            }
        }

        /// <summary>
        /// Counts units whose rank is at least the given rank and refuses once that count reaches
        /// lim. With rank 2 and lim 2, ranks {1, 2, 3} give false and ranks {1, 2} give true.
        /// Unknown stats are not counted, and a lim of 0 or less always refuses.
        /// </summary>
        public bool CanHireNewUnit(int rank, int lim) {
            if (lim <= 0)
                return false;

            if (team == null || team.Length == 0)
                return true;
            int num = 0;
            foreach (IgUnitDesc desc in team) {
                if (desc == null)
                    continue;
                IgDatabase.Stat stat = IgSingletonClassic<IgDatabase>.i.GetStatById(desc.statId);
                if (stat == null || stat.rank < rank)
                    continue;
                ++num;
                if (num >= lim)
                    return false;
            }

            return true;
        }

        public bool IsEmpty() {
            if (team == null || team.Length == 0)
                return true;
            foreach (IgUnitDesc desc in team) {
                if (desc != null && !string.IsNullOrEmpty(desc.statId))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Like IsEmpty, but units flagged allClonesDied also count as absent.
        /// </summary>
        public bool IsEmptyOrDead() {
            if (team == null || team.Length == 0)
                return true;
            foreach (IgUnitDesc desc in team) {
                if (desc != null && !string.IsNullOrEmpty(desc.statId) && !desc.allClonesDied)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// A null or empty name draws a random default name, with Player used when RandomItem
        /// returns -1. Each call creates a fresh uuid under uuid_key.
        /// </summary>
        public static IgTeamData MakeEmptyTeam(string _name) {
            IgTeamData d = new IgTeamData();

            if (string.IsNullOrEmpty(_name)) {
                int i = IgMath.RandomItem<string>(defaultNames);
                if (i != -1)
                    d.name = defaultNames[i];
                else
                    d.name = "Player";
            } else
                d.name = _name;

            d.uuid = IgSingletonClassic<IgUID>.i.CreateUID(uuid_key);

            return d;
        }

        /// <summary>
        /// Only the slots listed in indexes are renamed and recoloured. Slot 0 may take any default
        /// name. Later slots avoid the names lower slots hold at that moment and fall back to
        /// Player once none are left.
        /// </summary>
        public static void UpdateNamesAndColors(IgTeamData[] datas, int[] indexes) {
            if (datas == null || datas.Length == 0)
                return;
            if (indexes == null || indexes.Length == 0)
                return;
            for (int i = 0; i < datas.Length; ++i) {
                if (Array.FindIndex<int>(indexes, x => x == i) == -1)
                    continue;
                if (i == 0) {
                    int d = IgMath.RandomItem<string>(defaultNames);
                    if (d != -1)
                        datas[0].name = defaultNames[d];
                    else
                        datas[0].name = "Player";
                } else {
                    string[] names = IgUtils.ArrayClone<string>(defaultNames);
                    IgUtils.ArrayRemoveIf<string>(ref names, (x) => {
                        for (int id = i - 1; id >= 0; --id)
                            if (datas[id].name == x)
                                return true;
                        return false;
                    });

                    if (names == null || names.Length == 0)
                        datas[i].name = "Player";
                    else {
                        int d = IgMath.RandomItem<string>(names);
                        if (d != -1)
                            datas[i].name = names[d];
                        else
                            datas[i].name = "Player";
                    }
                }
                if (string.IsNullOrEmpty(datas[i].name))
                    continue;
                int h = datas[i].name.GetHashCode() * datas[i].name.Length;
                // With h = 1193046, red is h / 65536 = 18, green is h % 256 = 86 and blue is h /
                // 256 % 256 = 52. The byte casts keep only the low 8 bits.
                datas[i].color = new Color32((byte)(h / 65536), (byte)(h % 256), (byte)(h / 256 % 256), (byte)255);
            }
        }

        /// <summary>
        /// Fills slots in order with rank-1 units of the race, weakest first, giving each zero exp
        /// and no unit uuid; surplus slots stay null.
        /// </summary>
        public static IgTeamData MakeDefaultTeam(IgDatabase.MissionPack.Ident race) {
            string[] stats = IgMultiplayerHelper.PossibleUnitsForRace(race, 1);

            IgTeamData emptyTeam = MakeEmptyTeam(string.Empty);
            for (int i = 0; i < emptyTeam.team.Length && i < stats.Length; ++i) {
                emptyTeam.team[i] = IgPlayerProfile.CreateUnitDesc(stats[i]);
                emptyTeam.team[i].exp = 0;
                emptyTeam.team[i].uuid = string.Empty;
            }
            return emptyTeam;
        }

        public static IgTeamData MakePlayerTeam(IgUnitDesc[] descs) {
            // The name is cleared right after creation, though the team keeps its fresh uuid.
            // Slots keep their positions, empty descs leave null, and descs beyond the slot count
            // are ignored.
            IgTeamData emptyTeam = MakeEmptyTeam(IgTeam.default_player_name);
            emptyTeam.name = string.Empty;
            if (descs == null || descs.Length == 0)
                return emptyTeam;

            for (int i = 0; i < descs.Length && i < emptyTeam.team.Length; ++i) {
                if (descs[i] == null || string.IsNullOrEmpty(descs[i].statId))
                    continue;
                emptyTeam.team[i] = descs[i].Clone();
            }

            return emptyTeam;
        }

        public static IgTeamData MakeOnePlayerTeam(IgMissionParameters pars, IgTeam _t) {
            if (pars.team == null || pars.team.Length == 0)
                return null;
            IgTeamData d = new IgTeamData();
            d.name = _t.name;
            d.color = _t.color;
            d.uuid = string.Empty;
            // Packs non-empty descs into consecutive slots, with the inner loop skipping empty
            // ones. For example, [A, null, B] becomes [A, B, null, ...]. Copying stops when the
            // source runs out or every slot is filled.
            for (int i = 0, c = 0; i < pars.team.Length && c < d.team.Length; ++i, ++c) {
                for (; i < pars.team.Length && (pars.team[i] == null || string.IsNullOrEmpty(pars.team[i].statId)); ++i) ;

                if (i >= pars.team.Length || pars.team[i] == null || string.IsNullOrEmpty(pars.team[i].statId))
                    break;
                
                d.team[c] = pars.team[i].Clone();

            }
            return d;
        }

        /// <summary>
        /// Copies the team with cloned descs into an array as long as the source's. A source with a
        /// null array yields the default empty slot array, and null input yields null.
        /// </summary>
        public static IgTeamData MakeCloneTeam(IgTeamData o) {
            if (o == null)
                return null;
            IgTeamData t = new IgTeamData();
            t.name = o.name;
            t.color = o.color;
            t.uuid = o.uuid;
            if (o.team == null)
                return t;
            t.team = new IgUnitDesc[o.team.Length];
            for (int i = 0; i < t.team.Length; ++i) {
                if (o.team[i] != null)
                    t.team[i] = o.team[i].Clone();
            }
            return t;
        }
    }
}

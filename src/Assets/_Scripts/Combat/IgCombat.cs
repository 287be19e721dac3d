/*
 * Sets up the combat singleton and spawns units at mission start. Awake hooks game events and
 * option changes and creates empty state arrays. OnStart seeds the random generator and resets
 * turn state. It spawns player units from team descriptions onto player spawn points, and enemies
 * chosen by difficulty and class limits from enemy points, after which the auto points are
 * destroyed. Later spawns go through the SpawnUnit helpers, which register the unit with the AI,
 * fire a Spawn event and bury any corpse in the cell.
 */
using QuataNor;
using QuataNor.Multiplayer;
using LORROTEC.FendeTia.AI.Units;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Saveable fields must be public and SaveGameSerializable
// Public SaveGameSerializable fields are seralized by default. Use [DoNotSerialize] to prevent it.
// Non-public fields don't serialize by default. Use [Serialize] to enable it.
[SaveGameSerialize]
public partial class IgCombat : IgSingletonMonoBehaviour<IgCombat>
{
    /// <summary>
    /// Removes AP spending, cooldowns, range limits and return fire for the turn team's
    /// player-controlled units; see IsDemoMode.
    /// </summary>
    [NonSerialized]
    [Serialize]
    public bool demoMode = false;

    [NonSerialized, DoNotSerialize]
    public bool debugUI = false;

    [NonSerialized, DoNotSerialize]
    public bool permanentFastAI = false;

    [DoNotSerialize]
    public IgLocker disableTurboMode = new IgLocker();

    // Will result in less precise AP calculation, proven to be way faster
    [DoNotSerialize]
    public static bool pathBuildIgnoreStepCost = false;

    public int GetLevelSeed()
    {
        return levelSeed;
    }

    /// <summary>
    /// True only during an AI-controlled turn with fast AI on, from options or permanently, and no
    /// lock on disableTurboMode.
    /// </summary>
    public bool turboMode
    {
        get
        {
            if (turnTeam.isAiControlled && (IgSingletonClassic<IgGameOptions>.i.fastAI || permanentFastAI) && !disableTurboMode)
                return true;

            return false;
        }
    }

    public override bool Awake()
    {
        if (!base.Awake())
            return false;

        // Check for StoreInformation.
        if (IgSingletonMonoBehaviour<IgGame>.isInstantiated &&
            GetComponent<StoreInformation>() == (StoreInformation)null)
        {
        }

        // Setup collections.
        IgGameEventDispatcher.AddHandler(OnDispatchGameEvent);

        IgSingletonClassic<IgGameOptions>.i.OnChangeOptions += UpdateShadedObjects;

        // Arrays start empty rather than null; loops over them, such as those over dropObjects,
        // rely on that.
        skillEffects = new SkillEffect[0];
        skillEffectsPerUnit = new Dictionary<IgUnit, List<SkillEffect>>();
        dropObjects = new DropObject[0];
        skillCooldowns = new SkillCooldown[0];
        return true;
    }


    void OnDispatchGameEvent(IgGameEventDispatcher.GameEvent e)
    {
        IgGameEventDispatcher.Dispatch(this, e);
    }

    /// <summary>
    /// Asserts and stops when called while a save is loading, since state then comes from
    /// deserialization. The seed also drives the random spawn choices below.
    /// </summary>
    public void OnStart(string _missionId, int seed)
    {
        if (LevelSerializer.IsDeserializing)
        {
            IgUtils.Assert(false);
            return;
        }

        UnityEngine.Random.seed = seed;
        levelSeed = seed;

        turn = 0;
        turnTeamId = 0;
        teamStates = IgUtils.ArrayConstruct<TeamState>(IgSingletonMonoBehaviour<IgGame>.i.teamsList.Length);

        var profile = IgSingletonClassic<IgPlayerProfile>.i;
        var missionDifficulty = profile.GetMissionDifficulty(_missionId);
        // A negative difficulty becomes index -1, which keeps random variants off at every level.
        IgMissionDifficultyIndex randomIdx = missionDifficulty < 0 ? new IgMissionDifficultyIndex(-1) : (IgMissionDifficultyIndex)missionDifficulty;
        SpawnUnits(randomIdx);
        ClearFastAIPermanents();
    }

    /// <summary>
    /// Destroys enemies spawned for a harder difficulty than the given one, then clears the record,
    /// so later calls remove nothing more. Every unit then gets the difficulty.
    /// </summary>
    public void SetDifficulty(IgMissionDifficulty difficulty)
    {
        foreach (var e in spawnedEnemies)
        {
            if (e.difficulty > difficulty)
            {
                e.enemy.RemoveFromGame();
                Util.DestroyImmediateSafe(e.enemy.gameObject);
            }
        }
        spawnedEnemies.Clear();
        foreach (var unit in IgUnit.units)
            unit.SetDifficulty(difficulty);
    }

    void SpawnUnits(IgMissionDifficultyIndex _randomLevel)
    {
        if (LevelSerializer.IsDeserializing)
        {
            IgUtils.Assert(false);
            return;
        }

        var playerParameters = new List<IgSpawn.SpawnParameters>();
        var enemyParameters = new List<IgSpawn.SpawnParameters>();
        foreach (var s in IgSpawn.GetAllInstances())
        {
            if (!s.auto)
                continue;

            if (s.player)
            {
                var p = s.GetSpawnParameters();
                if (String.IsNullOrEmpty(p._team))
                    p._team = IgTeam.default_player_name;
                playerParameters.Add(p);
            }
            else
                enemyParameters.Add(s.GetSpawnParameters());
        }

        int[] limits = IgSingletonMonoBehaviour<IgGame>.i.enemyLimits;
        // A limit of 0 becomes -1, meaning no limit, so that 0 can later mean the class is used
        // up.
        for (int i = 0; i < limits.Length; i++)
            if (limits[i] == 0)
                limits[i] = -1;

        SpawnPlayers(playerParameters);
        var selectedSpawns = SelectSpawnEnemies(enemyParameters, _randomLevel, limits, true);
        SpawnEnemies(selectedSpawns, true, true);

        // Destroy spawn objects
        foreach (var s in IgSpawn.GetAllInstances())
            if (s.auto)
                Util.DestroyImmediateSafe(s.gameObject);
    }
    /// <summary>
    /// Goes through the spawns from the hardest difficulty to the easiest. Spawns at or below the
    /// random level pick their type at random among the base type and the variants whose class
    /// still has room; bosses and harder spawns keep their base type and ignore limits, though they
    /// still count. Example: a class limit of 2 and three random spawns of that class: the first
    /// two may take it, and the third picks another class's variant or is skipped.
    /// </summary>
    public static List<IgSpawn.SpawnParameters> SelectSpawnEnemies(List<IgSpawn.SpawnParameters> _spawns, 
        IgMissionDifficultyIndex _randomLevel, 
        int[] _limits,
        bool spawnAllDiff)
    {
        var spawns = new List<IgSpawn.SpawnParameters>();
        var diffSpawns = new List<IgSpawn.SpawnParameters>[(int)IgMissionDifficultyIndex.Count];
        for (int idx = 0; idx < diffSpawns.Length; idx++)
            diffSpawns[idx] = new List<IgSpawn.SpawnParameters>();

        foreach (var s in _spawns)
        {
            diffSpawns[(int)(IgMissionDifficultyIndex)s._difficulty].Add(s);
        }

        int difficultyLevel = diffSpawns.Length - 1;
        // Prevent a spawn of heavy enemy in an easy mission.
        if (!spawnAllDiff &&
            IgSingletonMonoBehaviour<IgGame>.isInstantiated &&
            IgSingletonMonoBehaviour<IgGame>.instance.missionParams != null)
        {
            // Minimum difficulty forces EASY for both the cap and the random level.
            if (IgSingletonMonoBehaviour<IgGame>.instance.missionParams.difficulty == IgMissionDifficultyLim.min)
            {
                difficultyLevel = (int)(IgMissionDifficultyIndex)IgMissionDifficulty.EASY;
                _randomLevel = new IgMissionDifficultyIndex(difficultyLevel);
            }
            else
            {
                if (difficultyLevel > (int)(IgMissionDifficultyIndex)IgSingletonMonoBehaviour<IgGame>.instance.missionParams.difficulty)
                    difficultyLevel = (int)(IgMissionDifficultyIndex)IgSingletonMonoBehaviour<IgGame>.instance.missionParams.difficulty;
                if ((int)_randomLevel > difficultyLevel)
                    _randomLevel = new IgMissionDifficultyIndex(difficultyLevel);
            }
        }
        for (int idxDiff = difficultyLevel; idxDiff >= 0; idxDiff--)
        {
            foreach (var diffSpawn in diffSpawns[idxDiff])
            {
                string statId = null;
                bool randomSpawn = idxDiff <= (int)_randomLevel &&
                                   IgSingletonClassic<IgDatabase>.i.GetUnitClass(diffSpawn._statId) != IgUnit.Class.Boss;
                if (randomSpawn)
                {
                    var candidates = new string[1 + diffSpawn._statIdVariants.Length];
                    int n = 0;

                    IgUnit.Class clas = IgSingletonClassic<IgDatabase>.i.GetUnitClass(diffSpawn._statId);
                    if (clas >= (IgUnit.Class)_limits.Length  // if class is not affected by unit limits
                        || _limits[(int)clas] != 0  // if unit limits for class is not exceeded
                        || diffSpawn._ignoreSpawnLimit)  // if spawn with function ignoring of units limit for class
                        candidates[n++] = diffSpawn._statId;

                    foreach (var variant in diffSpawn._statIdVariants)
                    {
                        clas = IgSingletonClassic<IgDatabase>.i.GetUnitClass(variant);
                        if (clas >= (IgUnit.Class)_limits.Length ||
                            _limits[(int)clas] != 0 ||
                            diffSpawn._ignoreSpawnLimit)
                            candidates[n++] = variant;
                    }

                    if (n > 0)
                        statId = candidates[UnityEngine.Random.Range(0, n)];

                }
                else
                {
                    statId = diffSpawn._statId;
                }
                if (statId != null)
                {
                    var stat = IgSingletonClassic<IgDatabase>.i.GetStatById(statId);
                    if (stat != null)
                    {
                        // The spawn record is changed in place to the chosen type.
                        diffSpawn._statId = stat.id;
                        spawns.Add(diffSpawn);

                        // Count spawned units.
                        if ((int)stat.clas < _limits.Length
                            && _limits[(int)stat.clas] > 0
                            && !diffSpawn._ignoreSpawnLimit)
                            _limits[(int)stat.clas]--;
                    }
                }
            }
        }
        return spawns;
    }

    public IgUnit SpawnEnemy(IgSpawn.SpawnParameters spawn, bool onStartMission)
    {
        return SpawnUnit(spawn, GetTeam(spawn), onStartMission);
    }

    /// <summary>
    /// Units spawned mid-mission are also registered with the AI, announced, and bury any corpse in
    /// their cell.
    /// </summary>
    public IgUnit SpawnUnit(IgSpawn.SpawnParameters spawn, IgTeam team, bool onStartMission)
    {
        IgUnitDesc desc = new IgUnitDesc();
        desc.statId = spawn._statId;
        IgUnit unit = SpawnUnit(desc, spawn, team);
        unit.OnStart();

        if (onStartMission)
            return unit;

        IgSingletonMonoBehaviour<IgAi>.i.RegisterUnit(unit);

        var spawnEvent = new IgGameEvent.Spawn();
        spawnEvent.unit = unit;
        IgGameEventDispatcher.Fire(spawnEvent);

        IgSingletonMonoBehaviour<IgGame>.i.BuryDeadBodyInCell(unit.coord, null);

        return unit;
    }

    public IgUnit SpawnUnitCopy(IgUnit donor, IgSpawn.SpawnParameters spawn, IgTeam team, bool onStartMission)
    {
        IgUnit unit = SpawnUnit(donor.CloneDesc(), spawn, team);
        unit.OnStart();

        if (onStartMission)
            return unit;

        IgSingletonMonoBehaviour<IgAi>.i.RegisterUnit(unit);

        var spawnEvent = new IgGameEvent.Spawn();
        spawnEvent.unit = unit;
        IgGameEventDispatcher.Fire(spawnEvent);

        IgSingletonMonoBehaviour<IgGame>.i.BuryDeadBodyInCell(unit.coord, null);

        return unit;
    }

    /// <summary>
    /// With spawnAllDiff, spawnedEnemies is reset and filled for SetDifficulty. Mid-mission spawns
    /// refresh the movement graph.
    /// </summary>
    public IgUnit[] SpawnEnemies(List<IgSpawn.SpawnParameters> _spawns, bool spawnAllDiff, bool onStartMission)
    {
        var enemies = new List<IgUnit>();
        if (spawnAllDiff)
        {
            spawnedEnemies.Clear();
        }
        foreach (var spawn in _spawns)
        {
            IgUnit un = SpawnEnemy(spawn, onStartMission);
            if (un != null)
            {
                enemies.Add(un);
                if (spawnAllDiff)
                {
                    spawnedEnemies.Add(new SpawnedEnemy() {
                        enemy = un, 
                        difficulty = spawn._difficulty
                    });
                }
            }
        }

        if (!onStartMission)
        {
            IgSingletonMonoBehaviour<IgGame>.i.UpdateMovementGraph();
        }
        return enemies.ToArray();
    }

    /// <summary>
    /// Matches each team's unit descriptions to spawn points named for that team, in shuffled
    /// order, one point per unit; units with no point left are not spawned. In multiplayer, teams
    /// come from the mission and are matched to game teams by uuid, claiming a team whose uuid is
    /// empty when none matches. Single player uses the player team.
    /// </summary>
    void SpawnPlayers(List<IgSpawn.SpawnParameters> _spawns)
    {
        IgTeamData[] teams = null;
        var teamsList = IgSingletonMonoBehaviour<IgGame>.i.teamsList;
        if (teamsList == null || teamsList.Length == 0)
            return;

        if (IgSingletonMonoBehaviour<IgGame>.isInstantiated &&  IgSingletonMonoBehaviour<IgGame>.i.IsMultiPlayer)
        {
            teams = IgSingletonMonoBehaviour<IgGame>.i.missionParams.teams;
        }
        else
        {
            IgTeam playerTeam = IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam();
            teams = IgSingletonMonoBehaviour<IgGame>.i.missionParams.OnePlayerTeam(playerTeam);
        }

        IgSpawn.SpawnParameters[] spawns = _spawns.ToArray();
        if (spawns == null || spawns.Length == 0 || teams == null || teams.Length == 0)
            return;

        IgUtils.ArrayShuffle(spawns);
        foreach (var team in teams)
        {
            IgUnitDesc[] unitDescs = team.team;
            if (unitDescs == null || unitDescs.Length == 0)
                continue;

            IgTeam igTeam = (!IgSingletonMonoBehaviour<IgGame>.isInstantiated || !IgSingletonMonoBehaviour<IgGame>.i.IsMultiPlayer) ? IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam() : null;
            if (igTeam == null)
            {
                int foundTeamIndex = Array.FindIndex(teamsList, (x) =>
                {
                    return x.uuid == team.uuid;
                });
                if (foundTeamIndex == -1)
                {
                    foundTeamIndex = Array.FindIndex(teamsList, (x) =>
                    {
                        return x.uuid == string.Empty;
                    });

                    if (foundTeamIndex == -1)
                    {
                        continue;
                    }

                    teamsList[foundTeamIndex].uuid = team.uuid;
                    igTeam = teamsList[foundTeamIndex];
                }
                else
                {
                    igTeam = teamsList[foundTeamIndex];
                }
            }
            int spawnIndex = 0;
            foreach (var desc in unitDescs)
            {
                if (desc == null || string.IsNullOrEmpty(desc.statId))
                    continue;

                // Spawn points are used up: each used point is set to null and skipped afterwards.
                while (spawnIndex < spawns.Length && (spawns[spawnIndex] == null || spawns[spawnIndex]._team != igTeam.name))
                    spawnIndex++;

                if (spawnIndex >= spawns.Length)
                    break;

                if (spawns[spawnIndex] == null || spawns[spawnIndex]._team != igTeam.name)
                {
                    break;
                }

                var unit = SpawnUnit(desc, spawns[spawnIndex], igTeam);
                if (unit != null)
                {
                    unit.OnStart();
                    if (IgSingletonMonoBehaviour<IgGame>.isInstantiated && IgSingletonMonoBehaviour<IgGame>.i.IsMultiPlayer)
                        desc.uuid = unit.uuid;
                }

                spawns[spawnIndex] = null;
                spawnIndex++;
            }
        }
    }
    /// <summary>
    /// Builds one player spawn point per valid unit description on the given cells, facing angle,
    /// and spawns them through SpawnPlayers. Units beyond the number of cells are left out.
    /// </summary>
    public void SpawnAllies(IgCoord[] teamZone, float angle)
    {
        if (teamZone == null || teamZone.Length == 0)
            return;

        var spawnParameters = new List<IgSpawn.SpawnParameters>();
        var desc = IgSingletonMonoBehaviour<IgGame>.i.missionParams.team;
        IgTeam team = IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam();
        int k = 0;
        for (int i = 0; i < desc.Length; i++)
        {
            if (i >= teamZone.Length || k >= teamZone.Length)
                break;

            if (desc[i] == null || string.IsNullOrEmpty(desc[i].statId))
                continue;

            var p = new IgSpawn.SpawnParameters();
            p._name = "CHA_Ally";
            p._position = IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenterWithHeight(teamZone[k]);
            p._angle = angle;
            p._team = team.name;
            spawnParameters.Add(p);
            k++;
        }
        SpawnPlayers(spawnParameters);
    }

    /// <summary>
    /// A negative mission difficulty counts as 0.
    /// </summary>
    public static bool CheckSpawnUnit(IgSpawn spawn)
    {
        var missionDifficulty = (IgMissionDifficulty)Mathf.Max(
            (int)IgSingletonMonoBehaviour<IgGame>.i.missionParams.difficulty,
            0
            );
        return spawn.difficulty <= missionDifficulty;
    }

    public IgUnit SpawnUnit(IgSpawn spawn)
    {
        return SpawnUnit(spawn, true, false);
    }

    public IgUnit SpawnUnitWithAmmunition(IgSpawn spawn)
    {
        return SpawnUnit(spawn, true, true);
    }

    /// <summary>
    /// Player spawns reuse the profile's saved description of that unit type when there is one,
    /// optionally with the spawn's ammunition; enemies get a fresh description. The spawn's unit
    /// zone and skill zones move to the unit before OnStart. Zone objects under the spawn point are
    /// moved under the unit, so destroying the point keeps them. Returns null for an unknown type.
    /// </summary>
    public IgUnit SpawnUnit(IgSpawn spawn, bool destroySpawnPoint, bool replaceAmmunition)
    {
        var stat = IgSingletonClassic<IgDatabase>.i.GetStatById(spawn.statId);
        if (stat != null)
        {
            IgUnitDesc desc;
            if (spawn.player)
            {
                if (IgSingletonClassic<IgPlayerProfile>.i.HasUnitInfo(stat.id))
                    desc = IgSingletonClassic<IgPlayerProfile>.i.GetUnitInfo(stat.id).desc.Clone();
                else
                    desc = new IgUnitDesc() { statId = stat.id };

                if (replaceAmmunition && spawn.ammunitions != null)
                    desc.ammunitions = spawn.ammunitions;
            }
            else
                desc = new IgUnitDesc() { statId = stat.id };

            var p = spawn.GetSpawnParameters();

            var unit = SpawnUnit(desc, p, GetTeam(p));
            unit.unitZone = spawn.unitZone;
            if (spawn.skillZones != null)
            {
                foreach (var skillZone in spawn.skillZones)
                {
                    unit.SetSkillCustomZone(skillZone.skillId, skillZone.zone);
                    if (skillZone.zone.transform.parent == spawn.transform)
                        skillZone.zone.transform.parent = unit.transform;
                }
            }

            unit.OnStart();
            IgSingletonMonoBehaviour<IgAi>.i.RegisterUnit(unit);

            if (destroySpawnPoint)
                Util.DestroyImmediateSafe(spawn.gameObject);

            {
                var evt = new IgGameEvent.Spawn();
                evt.unit = unit;
                IgGameEventDispatcher.Fire(evt);

                IgSingletonMonoBehaviour<IgGame>.i.BuryDeadBodyInCell(unit.coord, null);

                IgSingletonMonoBehaviour<IgGame>.i.UpdateMovementGraph();
            }

            return unit;
        }
        return null;
    }

    /// <summary>
    /// Player spawns always go to the player team. Enemy spawns use their named team, or the AI
    /// team when the name matches none.
    /// </summary>
    static IgTeam GetTeam(IgSpawn.SpawnParameters spawn)
    {
        IgTeam team = IgSingletonMonoBehaviour<IgGame>.i.GetTeamByName(spawn._team);
        if (spawn._player || team == null)
            team = !spawn._player ? IgSingletonMonoBehaviour<IgGame>.i.GetAITeam()
                : IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam();

        return team;
    }

    /// <summary>
    /// Instantiates the unit template and copies the spawn settings onto the unit. A null
    /// description gives null.
    /// </summary>
    IgUnit SpawnUnit(IgUnitDesc desc, IgSpawn.SpawnParameters spawn, IgTeam team)
    {
        if (desc != null)
        {
            GameObject instance = IgUtils.InstantiatePrefab("Prefabs/CHA_Template", null, null, true);
            IgUnit un = instance.GetComponent<IgUnit>();
            un.dropChest = spawn._dropChest;
            un.forceDropMoney = spawn.forceDropMoney;
            un.canIgnoreDropObjects = spawn._canIgnoreDropObjects;
            un.Init(desc, team, spawn._position, spawn._angle);
            un.behaviourType = spawn._behaviourType;
            un.dummyMode = spawn._dummyMode;
            un.perceptionState = spawn._perceptionState;
            un.squad = spawn._squad;
            un.personalRoute = spawn._personalRoute;
            un.destinationPoints = spawn._destinationPoints;
            instance.name = spawn._name;
            un.PriorityAttackClass = spawn._priorityAttackClass;
            un.actionPriority = spawn._actionPriority;
            return un;
        }
        return null;
    }

    /// <summary>
    /// A built path as movement node indices, starting at the unit's node. stepsAvailable and
    /// stepsToDropObject bound how far FollowPath goes. The tag changes on every Clear.
    /// </summary>
    [SaveGameSerialize]
    public class PathDetails : IgModTagged
    {
        public PathDetails()
        {
            Clear();
        }

        public IgUnit unit;
        public int[] path;
        public int stepsAvailable;
        public int stepsToDropObject;

        public int startNode { get { return path == null || path.Length <= 0 ? -1 : path[0]; } }
        public int goalNode { get { return path == null || path.Length <= 0 ? -1 : path[path.Length - 1]; } }
        /// <summary>
        /// The node where movement stops for lack of AP, path[stepsAvailable]: 5 nodes with 2 steps
        /// gives path[2]. It is -1 when the whole path is affordable.
        /// </summary>
        public int stopNode { get { return path == null || path.Length <= 0 || path.Length <= stepsAvailable ||stepsAvailable < 0 ? -1 : path[stepsAvailable]; } }

        IgModTag mTag;
        public int blockCount = 0;
        public int firstBlock = -1;
        public int priority = -1;

        public IgModTag ModTag()
        {
            return mTag;
        }

        public void Clear()
        {
            unit = null; 
            path = null; 
            stepsAvailable = 0;
            mTag++;
        }


        /// <summary>
        /// Copies every field except the tag; the new object gets its own tag from Clear.
        /// </summary>
        public IgCombat.PathDetails Copy()
        {
            IgCombat.PathDetails clone = new IgCombat.PathDetails();
            clone.unit = unit;
            clone.path = IgUtils.ArrayClone(path);
            clone.stepsAvailable = stepsAvailable;
            clone.stepsToDropObject = stepsToDropObject;
            clone.blockCount = blockCount;
            clone.firstBlock = firstBlock;
            clone.priority = priority;
            return clone;
        }

        public bool IsValid()
        {
            return unit != null && path != null && path.Length > 0;
        }
    }
}

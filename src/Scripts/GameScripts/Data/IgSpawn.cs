/*
 * Marks a scene position where a unit is created and holds that unit's setup: team, stat id,
 * difficulty, AI behaviour, patrol data and drop rules. Every enabled component is kept in a
 * static set, so callers can enumerate all spawn points through GetAllInstances, including in the
 * editor because of ExecuteInEditMode. GetSpawnParameters copies the current settings and the
 * transform's pose into a SpawnParameters value. The relocateCell delegate turns the spawn's world
 * position into a grid cell, and by default IgMissionScript.FindSpawnPoint picks the final cell.
 */
using LORROTEC.FendeTia.Ai.Units;
using LORROTEC.FendeTia.Ai.Units.Behaviours;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Spawn a Unit.
///
/// Spawn Point of each game creation.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(StoreInformation))]
[SaveGameSerialize]
public class IgSpawn : MonoBehaviour
{
    /// <summary>
    /// Plain snapshot of spawn settings that can be stored and copied apart from the scene
    /// component; the fields mirror IgSpawn's, with a leading underscore.
    /// </summary>
    [System.Serializable, SaveGameSerialize]
    public class SpawnParameters
    {
        [Serialize]
        public bool _player;
        [Serialize]
        public string _team;
        [Serialize]
        public bool _auto;
        [Serialize]
        public string _statId;
        /// <summary>
        /// Starts as an empty array, but GetSpawnParameters overwrites it with the component's
        /// statIdVariants, which has no initializer and can be null.
        /// </summary>
        [Serialize]
        public string[] _statIdVariants = new string[0];
        [Serialize]
        public IgMissionDifficulty _difficulty;
        [Serialize]
        public bool _dropChest = true;
        [Serialize]
        public bool _canIgnoreDropObjects;
        [Serialize]
        public BehaviourType _behaviourType;
        [Serialize]
        public bool _dummyMode;
        [Serialize]
        public PerceptionState _perceptionState;
        [Serialize]
        public string _squad; // パトロール中の部隊
        [Serialize]
        public IgPatrolRoute _personalRoute; // パトロールルート
        [Serialize]
        public IgDestinationPoints _destinationPoints; // 目的地
        [Serialize]
        public IgUnit.Class _priorityAttackClass = IgUnit.Class.Scout;
        [Serialize]
        public int _actionPriority = -1;
        [Serialize]
        public float _angle; // 角度
        [Serialize]
        public Vector3 _position; // 座標
        [Serialize]
        public string _name; // spawn名
        [Serialize] // プレイヤーや敵の味方判定を無視してスポーン
        public bool _ignoreSpawnLimit;
        /// <summary>
        /// System.NonSerialized keeps Unity's own serializer from storing these runtime links, and
        /// HideInInspector keeps them out of the inspector.
        /// </summary>
        [System.NonSerialized] // 親スポーンポイント
        [HideInInspector, Serialize]
        public IgAutoSpawn parentAutoSpawn;
        [System.NonSerialized, Serialize] // 親スポーンポイント
        [HideInInspector]
        public IgAutoSpawn.AutoSpawnParameters parentAutoSpawnParameters;
        [System.NonSerialized] // auto spawnの子
        [HideInInspector, Serialize]
        public IgSpawn parentSpawn;
        [System.NonSerialized] // セルの再配置拒否
        [HideInInspector, Serialize]
        public bool blockRelocate;
        [System.NonSerialized] // スポーンデータから強制的にお金をドロップ率をdifficultyに従い設定する
        [HideInInspector, Serialize]
        public bool forceDropMoney;

        public SpawnParameters()
        {
        }

        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        /// <param name="cop"></param>
        public SpawnParameters(SpawnParameters cop)
        {
            this._player = cop._player;
            this._team = cop._team;
            this._auto = cop._auto;
            this._statId = cop._statId;
            this._statIdVariants = cop._statIdVariants;
            this._difficulty = cop._difficulty;
            this._dropChest = cop._dropChest;
            this._canIgnoreDropObjects = cop._canIgnoreDropObjects;
            this._behaviourType = cop._behaviourType;
            this._dummyMode = cop._dummyMode;
            this._perceptionState = cop._perceptionState;
            this._squad = cop._squad;
            this._personalRoute = cop._personalRoute;
            this._destinationPoints = cop._destinationPoints;
            this._angle = cop._angle;
            this._position = cop._position;
            this._name = cop._name;
            this._ignoreSpawnLimit = cop._ignoreSpawnLimit;
            this.parentAutoSpawn = cop.parentAutoSpawn;
            this.parentAutoSpawnParameters = cop.parentAutoSpawnParameters;
            this._priorityAttackClass = cop._priorityAttackClass;
            this._actionPriority = cop._actionPriority;
            this.forceDropMoney = cop.forceDropMoney;
        }
    }

    [Serialize]
    public bool multiPlayer;
    [Serialize]
    public bool player = true;
    [Serialize]
    public string team;
    [Serialize]
    public bool ignoreSpawnLimit;
    [Serialize]
    public bool auto = true;
    [Serialize]
    public string statId = "*";
    [Serialize]
    public string[] ammunitions;
    [Serialize]
    public string[] statIdVariants;
    [Serialize]
    public IgMissionDifficulty difficulty = IgMissionDifficultyLim.min;
    [Serialize]
    public bool dropChest = true;
    [Serialize]
    public bool canIgnoreDropObjects;
    [Serialize]
    public BehaviourType behaviourType;
    [Serialize]
    public bool dummyMode;
    [Serialize]
    public PerceptionState perceptionState;
    [Serialize]
    public string squad; // パトロール中の部隊
    [Serialize]
    public IgPatrolRoute personalRoute; // パトロールルート
    [Serialize]
    public IgDestinationPoints destinationPoints; // 目的地
    [Serialize]
    public IgUnit.SkillZone[] skillZones;
    [Serialize]
    public IgZone unitZone;
    [Serialize]
    public IgUnit.Class priorityAttackClass = IgUnit.Class.Scout;
    [Serialize]
    public int actionPriority = -1;
    [Serialize]
    public bool alignToGrid = true;

    /// <summary>
    /// Per-instance hook that picks the spawn cell; its arguments are the spawn, a predicate for
    /// blocked cells and the blockRelocate flag. It defaults to RelocateCellDefault and can be
    /// replaced on one spawn without affecting others.
    /// </summary>
    [DoNotSerialize]
    public System.Func<IgSpawn, System.Func<IgCoord, bool>, bool, IgCoord> relocateCell = RelocateCellDefault;

    /// <summary>
    /// Static, so it holds the spawn points of every loaded scene; a HashSet ignores a repeated add
    /// of the same component.
    /// </summary>
    [DoNotSerialize]
    static readonly HashSet<IgSpawn> instances = new HashSet<IgSpawn>();

    /// <summary>
    /// 初期化用パラメータを記憶する
    /// </summary>
    /// <returns></returns>
    public SpawnParameters GetSpawnParameters()
    {
        var param = new SpawnParameters();
        param._player = this.player;
        param._team = this.team;
        param._auto = this.auto;
        param._statId = this.statId;
        param._statIdVariants = this.statIdVariants;
        // CASUAL is never stored: a spawn set to CASUAL records IgMissionDifficultyLim.min
        // instead, and every other difficulty passes through unchanged.
        param._difficulty = this.difficulty == IgMissionDifficulty.CASUAL ? IgMissionDifficultyLim.min : this.difficulty;
        param._dropChest = this.dropChest;
        param._canIgnoreDropObjects = this.canIgnoreDropObjects;
        param._behaviourType = this.behaviourType;
        param._dummyMode = this.dummyMode;
        param._perceptionState = this.perceptionState;
        param._squad = this.squad;
        param._personalRoute = this.personalRoute;
        param._destinationPoints = this.destinationPoints;
        // Angle and position are read from the transform at call time, so the snapshot keeps the
        // pose the object has at that moment.
        param._angle = this.angle;
        param._position = this.position;
        param._name = gameObject.name;
        param._ignoreSpawnLimit = this.ignoreSpawnLimit;
        // A fresh snapshot has no auto-spawn parent; those links are left null here.
        param.parentAutoSpawn = null;
        param.parentAutoSpawnParameters = null;
        param._priorityAttackClass = this.priorityAttackClass;
        param._actionPriority = this.actionPriority;
        return param;
    }

    /// <summary>
    /// Yaw of the transform in degrees, as Unity's eulerAngles reports it in the range 0 to 360.
    /// </summary>
    public float angle
    {
        get
        {
            return transform.eulerAngles.y;
        }
    }

    public Vector3 position
    {
        get
        {
            return transform.position;
        }
    }

    /// <summary>
    /// Registration follows the enabled state, so a disabled or destroyed spawn drops out of
    /// GetAllInstances.
    /// </summary>
    void OnEnable()
    {
        instances.Add(this);
    }

    void OnDisable()
    {
        instances.Remove(this);
    }

    public static IgSpawn[] GetAllInstances()
    {
        // Returns a copy, so callers can loop over it while spawns enable or disable without
        // changing the collection being iterated.
        return instances.ToArray();
    }

    /// <summary>
    /// Converts the spawn's world position to a grid cell id and lets the mission script choose the
    /// actual cell, passing on the blocked-cell predicate and the blockRelocate flag.
    /// </summary>
    static IgCoord RelocateCellDefault(IgSpawn spawn, System.Func<IgCoord, bool> isBlocked, bool blockRelocate)
    {
        // A null spawn yields IgCoord.invalid and the grid is never queried.
        if (spawn == null)
        {
            return IgCoord.invalid;
        }

        // Uses the shared IgGrid instance through IgSingletonMonoBehaviour, so that grid must be
        // available whenever a spawn is relocated.
        var coord = IgSingletonMonoBehaviour<IgGrid>.i.RemapToCellId(spawn.position);
        var definedCoord = IgMissionScript.FindSpawnPoint(new IgCoord(coord), isBlocked, blockRelocate);

        return definedCoord;
    }
}

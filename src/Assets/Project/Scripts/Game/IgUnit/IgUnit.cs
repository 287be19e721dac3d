/*
 * Represents one combat unit as a Unity component. It keeps the unit's own state (health, action
 * points, armor, team, cell, death and burial progress) and derives stats from its params and from
 * the skill effect changes applied to it. Each instance registers itself in the static units or
 * nongameUnits arrays, which the static Find helpers scan linearly. Moving, facing, aiming,
 * attacking and burying are queued as tasks in taskQueue, which Update advances every frame before
 * refreshing the cell, gunlayer effect, aim and light probe. New units are set up through Init and
 * OnStart; loaded units are finished when UpdateUnitsOnDeserialized calls OnGameDeserialized,
 * which also compares an MD5 hash of health, AP and armor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using QuataNor;
using QuataNor.Multiplayer;
using LORROTEC.Core;
using LORROTEC.FendeTia.Ai.Units;
using LORROTEC.FendeTia.Ai.Units.Behaviours;

[SaveGameSerialize]
public class IgUnit : MonoBehaviour, IgModTagged
{
	/// <summary>
	/// Resource paths for hit and shield effects; GetResourcesForPreload lists them together with
	/// the hitPrefabs and dropPrefabs tables.
	/// </summary>
	const string resourceFXShieldSingle = "Prefabs/FX/OBJ_BigShield_single";
	const string resourceFXShieldMultiple = "Prefabs/FX/OBJ_BigShield_multiple";
	const string resourceFXBloodPlane = "Prefabs/FX/FX_Blood_Plane";
	const string resourceFXDummyHit = "Prefabs/FX/Hit/FX_ENM_Dummy_Hit";
	const string resourceFXConsoleHit = "Prefabs/FX/Hit/FX_Console_Hit";
	const string resourceFXFlameTurretHit = "Prefabs/FX/Hit/FX_KOR_FlameTurret_Hit";
	
	/// <summary>
	/// Live health, AP, armor, team and stat deltas; the properties below read and write through
	/// it, and its health, AP and armor feed the anticheat hash.
	/// </summary>
	[NonSerialized]
	[Serialize]
	private IgUnitState state;

	/// <summary>
	/// One entry per applied skill effect that changes armor, damage, use cost or cooldown, plus at
	/// most one entry with a null effect that holds armor from AddAdditionalArmor. It stays null
	/// until the first entry is appended.
	/// </summary>
	[Serialize]
	private SkillEffectChanges[] skillEffectChanges;

	/// <summary>
	/// Per-unit queue of face, move, wait, attack and bury tasks; Update advances it each frame and
	/// the idle checks read it.
	/// </summary>
	[DoNotSerialize]
	public IgTaskQueue taskQueue = new IgTaskQueue();
 
	[NonSerialized]
	[Serialize]
	public IgCombat.DropObject checkedDropObject;

	[Serialize]
	public int actionPriority = -1;

	[NonSerialized]
	[HideInInspector]
	[Serialize]
	public int selectedCell = -1;

	/// <summary>
	/// Stats built by UpdateParams from the database stat, upgrades, difficulty and level; Update
	/// does nothing while it is null.
	/// </summary>
	[Serialize]
	public IgUnitParams parms;

	[Serialize]
	public bool isTemporaryAI = false;

	/// <summary>
	/// Runtime switch that isStationary ORs with the stat's own stationary flag.
	/// </summary>
	[Serialize]
	private bool stationaryMode;

	[NonSerialized]
	[HideInInspector]
	[Serialize]
	public IgUnit selectedEnemy;

	/// <summary>
	/// Animates the displayed AP after ChangeActionPoints; Update drops it when the animation ends,
	/// so visualActionPoints falls back to the real ap.
	/// </summary>
	[DoNotSerialize]
	IgUnit.SmoothValueChange visualActionPointsChange;

	/// <summary>
	/// When non-zero, replaces maxHealth outright and healthChange is ignored.
	/// </summary>
	[Serialize]
	public int overrideHealth = 0;

	/// <summary>
	/// When non-zero, replaces the stat's move speed.
	/// </summary>
	[Serialize]
	public int overrideMoveSpeed = 0;

	/// <summary>
	/// Last cell reported by SendUnitInCellEvent; Update fires a new event whenever coord differs
	/// from it.
	/// </summary>
	[Serialize]
	IgCoord prevCoord = IgCoord.invalid;

	/// <summary>
	/// SetDifficulty clears this briefly while the casual skill is applied.
	/// </summary>
	[Serialize]
	public bool showFlyouts = true;
	
	[NonSerialized]
	[HideInInspector]
	[Serialize]
	public bool showInCommand = true;

	/// <summary>
	/// Persistent description: stat id, uuid, experience, ammunition slots and item slots.
	/// </summary>
	[Serialize]
	[SerializeField]
	IgUnitDesc desc = new IgUnitDesc();

	/// <summary>
	/// Turns left before a dead unit counts as completelyDead; values of 0 or below mean no
	/// countdown. OnDie sets it from the mission's per-difficulty value.
	/// </summary>
	[Serialize]
	int _deathCountdown = -1;

	[DoNotSerialize]
	public bool drawContour = true;

	/// <summary>
	/// Modification tag returned by ModTag; it is incremented whenever tracked state changes, so
	/// code holding an earlier tag can tell.
	/// </summary>
	[Serialize]
	IgModTag mTag;

	[DoNotSerialize]
	public IgUnitResources resources;

	[DoNotSerialize]
	public IgUnitAnimator animator;

	[DoNotSerialize]
	public GameObject body;

	/// <summary>
	/// Custom target zones keyed by skill id or slot name; InitComponents appends the zones found
	/// on the body model.
	/// </summary>
	[Serialize]
	public SkillZone[] skillZones;

	/// <summary>
	/// Cells the unit covers when it spans more than one; when null, OccupyCell checks coord alone.
	/// </summary>
	[Serialize]
	public IgZone unitZone;

	/// <summary>
	/// Holds the animator state read from a save until OnGameDeserialized applies it with
	/// ForceState, because the animator is only created afterwards by InitializeUnit.
	/// </summary>
	[DoNotSerialize]
	IgUnitAnimator.State _animatorState;

	[DoNotSerialize]
	IgUnitAnimator.AimSide _animatorSide;

	[DoNotSerialize]
	public bool followPathCanceled = false;

	[DoNotSerialize]
	public bool isOutlined = false;

	[DoNotSerialize]
	public bool checkPositionChanged = true;

	/// <summary>
	/// Displayed health, which can trail the real health; the visualHealth setter keeps it within
	/// [0, maxHealth].
	/// </summary>
	[DoNotSerialize]
	int visualHealthValue = 0;

	[Serialize]
	public IgLoot loot;

	[Serialize]
	public BehaviourType behaviourType;

	[Serialize]
	public bool dummyMode = false;

	[Serialize]
	public string squad;

	[Serialize]
	public Class PriorityAttackClass = Class.Scout;

	[Serialize]
	public DieReason dieReason = DieReason.Unknown;

	[DoNotSerialize]
	private PerceptionState perceptionStateValue;

	[Serialize]
	public IgPatrolRoute personalRoute = null;

	[Serialize]
	public IgDestinationPoints destinationPoints = null;

	/// <summary>
	/// Saved placement of the blood spot, so a loaded game recreates the same one; null until the
	/// spot is first created.
	/// </summary>
	[Serialize]
	IgUnitBloodSpotState? bloodSpotState;

	[DoNotSerialize]
	GameObject bloodSpot;

	/// <summary>
	/// Set when the death animation starts for units that need a blood spot; the spot object itself
	/// is made after the animation or on load.
	/// </summary>
	[Serialize]
	bool bloodSpotCreated = false;

	/// <summary>
	/// True once burial has begun (isBuried); isBuryFinished records when the bury task completed.
	/// </summary>
	[Serialize]
	bool deadBodyFaded = false;

	/// <summary>
	/// Visuals of continuous skill effects, kept so OnGameDeserialized can add them again to the
	/// new resources.
	/// </summary>
	[Serialize]
	SkillFX[] skillFX;

	[NonSerialized]
	[Serialize]
	public bool forceDropMoney = false;

	[Serialize]
	public bool dropChest = true;

	[Serialize]
	public bool canIgnoreDropObjects;

	/// <summary>
	/// MD5 of health, AP and armor as last stored by UpdateAnticheatHash; compared with a fresh
	/// hash on load and by AnticheatUnitHashChecker.
	/// </summary>
	[Serialize]
	byte[] hashCode;

	[DoNotSerialize]
	IgShadowMap.Probe lightProbe;

	/// <summary>
	/// Active fade of the body; Update drops it once Process reports the fade finished.
	/// </summary>
	[DoNotSerialize]
	IgFading fading;

	[DoNotSerialize]
	bool hiddenStateUI = false;

	[Serialize]
	bool isBuryFinished = false;

	/// <summary>
	/// 0 when the body cannot be resurrected; otherwise its rank among the dead in its cell, where
	/// 1 is the most recent death and the only rank canResurrectNow accepts.
	/// </summary>
	[Serialize]
	int resurrectPriority = 0;

	[Serialize]
	public bool activeAIMode = false;

	[Serialize]
	public bool resurrectByPhoenix = false;

	[NonSerialized]
	[Serialize]
	public bool nonPlayerCharacter = false;

	/// <summary>
	/// Units currently in the game. Awake, RemoveFromGame and OnGameDeserialized grow and shrink it
	/// by copying the array.
	/// </summary>
	[DoNotSerialize]
	public static IgUnit[] units = new IgUnit[0];

	[DoNotSerialize]
	public static IgUnit[] nongameUnits = new IgUnit[0];

	/// <summary>
	/// Units woken during loading, waiting for UpdateUnitsOnDeserialized.
	/// </summary>
	[DoNotSerialize]
	public static IgUnit[] deserializedUnits = new IgUnit[0];

	/// <summary>
	/// IsHidden searches this array; units in it are left out of FindPlayableUnits.
	/// </summary>
	[DoNotSerialize]
	public static IgUnit[] hidedUnits = new IgUnit[0];
	
	/// <summary>
	/// While locked, Update skips UpdateAim for every unit.
	/// </summary>
	[DoNotSerialize]
	public static IgLocker pauseAimUpdate = new IgLocker();

	/// <summary>
	/// Raised by any unit's perceptionState setter when the value changes; CheckOneOfUnitsChange
	/// reads and clears it.
	/// </summary>
	[DoNotSerialize]
	static bool oneOfUnitsChange = false;

	/// <summary>
	/// When set, Update takes the unit's cell from this callback instead of only checking the grid
	/// position.
	/// </summary>
	[DoNotSerialize]
	public System.ActionR<IgCoord> CheckPosition = null;

	/// <summary>
	/// True from OnDie until PlayDead finishes.
	/// </summary>
	[DoNotSerialize]
	bool processDeathMode = false;

	/// <summary>
	/// Cache for GetUpgrades; UpdateParams overwrites it with its argument.
	/// </summary>
	[DoNotSerialize]
	private IgUnitUpgrades storedUpgrades = null;

	/// <summary>
	/// Set in OnDestroy so that position stops touching the transform.
	/// </summary>
	[DoNotSerialize]
	private bool destroyed = false;

	/// <summary>
	/// Hit indexes this by DamageType, so it needs one entry per DamageType value, in enum order.
	/// </summary>
	static readonly string[] hitPrefabs =
	{
		"Prefabs/FX/Hit/CHA_Blood_Splash_02_FX",
		"Prefabs/FX/Hit/CHA_Blood_Splash_01_FX",
		"Prefabs/FX/Hit/CHA_Blood_Splash_01_FX",
		"Prefabs/FX/Hit/CHA_Blood_Splash_01_FX",
	};

	/// <summary>
	/// Hit picks one of these at random for each blood hit.
	/// </summary>
	static readonly string[] dropPrefabs = 
	{
		"Prefabs/FX/Hit/FX_Blood_Drops_1",
		"Prefabs/FX/Hit/FX_Blood_Drops_2",
		"Prefabs/FX/Hit/FX_Blood_Drops_3",
		"Prefabs/FX/Hit/FX_Blood_Drops_4",
	};

	/// <summary>
	/// Bones tried, in this order, for centering the blood spot in CreateBloodSpotState.
	/// </summary>
	static readonly string[] bloodSpotBones = {
		"bip_spine_1",
		"bip_neck",
		"bip_spine_0"
	};

	public string statId
	{
		get
		{
			return desc.statId;
		}
	}

	/// <summary>
	/// Stricter than IsIdling: any queued task or a death animation still playing counts as busy,
	/// and a unit without an animator is never idle.
	/// </summary>
	[DoNotSerialize]
	public bool isIdle
	{
		get
		{
			if (animator == null)
				return false;

			if (taskQueue.IsEmpty == false)
			{
				if (IgGame.traceIsIdle)
					IgMain.D("!isIdle cause: task queue is not empty");
				return false;
			}

			if (animator.IsPlayingDead())
			{
				if (IgGame.traceIsIdle)
					IgMain.D("!isIdle cause: playing dead");
				return false;
			}

			return true;
		}
	}

    public static void RemoveCheckedDropObjects(IgTeam team)
    {
		IgUnit[] units = FindUnits(team);
		foreach (IgUnit u in units)
		{
			u.checkedDropObject = null;
		}
    }

	/// <summary>
	/// Current team, which ChangeTeam can switch; originalTeam keeps the team given to SetupTeam.
	/// </summary>
	public IgTeam team
	{
		get
		{
			return state.currentTeam;
		}
	}

	public IgTeam originalTeam
	{
		get
		{
			return state.originalTeam;
		}
	}

	/// <summary>
	/// Requires a living enemy by current team relation; a target that died or changed sides stops
	/// being valid.
	/// </summary>
	public bool selectedEnemyIsValid
	{
		get
		{
			return
				selectedEnemy != null &&
				selectedEnemy.alive &&
				selectedEnemy.team.RelationTo(team) == IgTeam.Relation.Enemy;
		}
	}

	public bool isStationary
	{
		get
		{
			return parms.raw.stationary || stationaryMode;
		}
	}

	public void SetStationary(bool _enable)
	{
		stationaryMode = _enable;
	}

	/// <summary>
	/// Real health from state, and alive means health &gt; 0. Displayed bars use visualHealth,
	/// which callers sync explicitly.
	/// </summary>
	[DoNotSerialize]
	public int health
	{
		get
		{
			return state.GetHealth();
		}

		private set
		{
			state.SetHealth(value, this);
		}
	}
	
	[DoNotSerialize]
	public int visualHealth
	{
		get
		{
			return visualHealthValue;
		}

		set
		{
			// Example: with maxHealth 40, setting 55 stores 40 and setting -3 stores 0.
			int val = Mathf.Clamp(value, 0, maxHealth);
			visualHealthValue = val;
		}
	}

	[DoNotSerialize]
	public float visualHealthRatio
	{
		get
		{
			return (float)visualHealth / (float)maxHealth;
		}
	}

	[DoNotSerialize]
	public int ap
	{
		get
		{
			return state.GetAP();
		}
	}

    /// <summary>
    /// Sets AP at once and discards any running display animation, so visualActionPoints shows the
    /// new value immediately.
    /// </summary>
    public void SetupActionPoints(int v)
	{
		visualActionPointsChange = null;
		state.SetAP(v, this);
	}

    public void ChangeActionPoints(int v)
    {
        ChangeActionPoints(v, 1.0f, 0.0f, null);
    }

    /// <summary>
    /// The real AP changes at once, but the displayed value animates from the current
    /// visualActionPoints to v over period seconds after delay, and onDelay runs when the delay has
    /// passed.
    /// </summary>
    public void ChangeActionPoints(int v, float period, float delay, Action onDelay)
    {
        visualActionPointsChange = new SmoothValueChange(visualActionPoints, v, period, delay, onDelay);
        state.SetAP(v, this);
    }

	[DoNotSerialize]
	public int visualActionPoints
	{
		get
		{
			// While an animation runs, the shown value is clamped to [0, maxAp]; otherwise it is
			// the real ap.
			return (visualActionPointsChange != null) ? Mathf.Clamp(visualActionPointsChange.GetValue(), 0, maxAp) : ap;
		}
	}

	[DoNotSerialize]
	public int actualArmor
	{
		get
		{
			// A unit targeted by a gunlayer effect counts as having no armor, while stateArmor
			// keeps its stored value, so the armor shows again once that effect is gone.
			return IsGunlayerTarget() ? 0 : stateArmor;
		}
	}

	public int stateArmor
	{
		get
		{
			return state.GetArmor();
		}

		set
		{
			state.SetArmor(value, this);
		}
	}

	/// <summary>
	/// While a gunlayer targets the unit, AddAdditionalArmor and AddSkillEffectChanges add no
	/// armor.
	/// </summary>
	public bool isArmorFixed
	{
		get
		{
			return IsGunlayerTarget();
		}
	}

	/// <summary>
	/// Bonus added to maxHealth. This setter and the similar ones below bump mTag only when the
	/// value actually changes.
	/// </summary>
	[DoNotSerialize]
	public int healthChange
	{
		get
		{
			return state.healthChange;
		}

		set
		{
			if (state.healthChange != value)
				mTag++;

			state.healthChange = value;
		}
	}

	[DoNotSerialize]
	public int apChange
	{
		get
		{
			return state.apChange;
		}

		set
		{
			if (state.apChange != value)
				mTag++;

			state.apChange = value;
		}
	}

	[DoNotSerialize]
	public int apChangeCurrent
	{
		get
		{
			return state.apChangeCurrent;
		}

		set
		{
			if (state.apChangeCurrent != value)
				mTag++;

			state.apChangeCurrent = value;
		}
	}

	/// <summary>
	/// Never negative: maxAp 20 with apChangeCurrent -25 gives 0, not -5.
	/// </summary>
	[DoNotSerialize]
	public int fullAp
	{
		get
		{
			return Mathf.Max(maxAp + apChangeCurrent, 0);
		}
	}
	
	[DoNotSerialize]
	public int moveCostChange
	{
		get
		{
			return state.moveCostChange;
		}
	
		set
		{
			if (state.moveCostChange != value)
				mTag++;
	
			state.moveCostChange = value;
		}
	}
	
	[DoNotSerialize]
	public int rangeChanged
	{
		get
		{
			return state.rangeChanged;
		}
	
		set
		{
			if (state.rangeChanged != value)
				mTag++;
	
			state.rangeChanged = value;
		}
	}

	/// <summary>
	/// Whole steps affordable with the current AP, e.g. ap 23 and moveCost 5 give 4. moveCost is at
	/// least 5, so the division is never by zero.
	/// </summary>
	[DoNotSerialize]
	public int availableSteps
	{
		get
		{
			return ap / moveCost;
		}
	}

	/// <summary>
	/// Steps left after reserving the primary skill's cost: ap 20, cost 8 and moveCost 5 give 12 /
	/// 5 = 2. When the cost exceeds ap, the result is 0.
	/// </summary>
	[DoNotSerialize]
	public int availableStepsForAttack
	{
		get
		{
			return Mathf.Max(0, (ap - parms.primary.actualUseCost)) / moveCost;
		}
	}

	[DoNotSerialize]
	public int maxAvailableStepsForAttack
	{
		get
		{
			return MaxAvailableStepsForAttack(maxAp);
		}
	}

	/// <summary>
	/// Same calculation for a given AP budget instead of the current ap.
	/// </summary>
	public int MaxAvailableStepsForAttack(int _maxap)
	{
		return Mathf.Max(0, _maxap - parms.primary.actualUseCost) / moveCost;
	}

	/// <summary>
	/// The primary skill, unless it is a suicide attack and a mortal skill exists; then the mortal
	/// skill, or null if the primary is blocked. With no primary the result is null.
	/// </summary>
	public IgSkill realAttackSkill
	{
		get
		{
			if (parms.primary == null) return null;
			if (parms.mortal == null) return parms.primary;
			if (!parms.primary.isSuicide) return parms.primary;
			if (parms.primary.isBlocked) return null;
			return parms.mortal;
		}
	}
	
	/// <summary>
	/// Because moveCost is at least 5, this holds exactly when ap &gt;= moveCost.
	/// </summary>
	public bool canMove
	{
		get
		{
			return (ap > 0) && !(ap < moveCost);
		}
	}

	/// <summary>
	/// Round trip for saves: saving reads the live animator, loading writes into _animatorState for
	/// OnGameDeserialized. Reading the property needs the animator to exist.
	/// </summary>
	[Serialize]
	public IgUnitAnimator.State animatorState
	{
		get
		{
			return animator.state;
		}

		set
		{
			_animatorState = value;
		}
	}

	[Serialize]
	public IgUnitAnimator.AimSide animatorSide
	{
		get
		{
			return animator.aimSide;
		}

		set
		{
			_animatorSide = value;
		}
	}
	
	/// <summary>
	/// After OnDestroy it logs a stack trace and returns Vector3.zero instead of reading the
	/// transform.
	/// </summary>
	[DoNotSerialize]
	public Vector3 position
	{
		get
		{
			if (destroyed)
			{
				Util.LogStackTrace();
				return Vector3.zero;
			}
			return transform.position;
		}
	}

	/// <summary>
	/// Lets the save system store and restore the world position; coord is saved separately.
	/// </summary>
	[Serialize]
	Vector3 serializePosition
	{
		get
		{
			return transform.position;
		}
		set
		{
			transform.position = value;
		}
	}

	/// <summary>
	/// Yaw in degrees; the setter keeps the other Euler angles as they are.
	/// </summary>
	[Serialize]
	public float angle
	{
		get
		{
			return transform.eulerAngles.y;
		}

		set
		{
			Vector3 ea = transform.eulerAngles;
			ea.y = value;
			transform.eulerAngles = ea;
		}
	}

	/// <summary>
	/// Grid cell of the unit, set by SetupPosition, SetupPositionCoord, OnNodeEnter, and by Update
	/// when CheckPosition is set.
	/// </summary>
	[Serialize]
	public IgCoord coord
	{
		get;
		private set;
	}

	/// <summary>
	/// World point the unit is aiming at, or null; UpdateAim aims again only when the target has
	/// moved away from this point.
	/// </summary>
	[DoNotSerialize]
	public Vector3? aimTarget
	{
		get;
		private set;
	}

	public bool IsHidden()
	{
		return hidedUnits != null &&
			hidedUnits.Length > 0 &&
			Array.FindIndex(hidedUnits, obj => obj == this) != -1;
	}

	/// <summary>
	/// Builds a new filtered array on each access.
	/// </summary>
	public static IgUnit[] aliveUnits
	{
		get
		{
			return Array.FindAll(units, u => u.alive);
		}
	}

	[DoNotSerialize]
	public float visibilityRange
	{
		get
		{
			if (parms != null)
				return parms.visibilityRange;
			return 1.0f;
		}
	}

	[DoNotSerialize]
	public float audibilityRange
	{
		get
		{
			return visibilityRange;
		}
	}

	/// <summary>
	/// True only when combat exists with turbo mode on, the unit is not a maxi-boss, and its body
	/// renderer is missing or not visible to any camera.
	/// </summary>
	public bool turboMode
	{
		get
		{
			return
				IgSingletonMonoBehaviour<IgCombat>.isInstantiated &&
				IgSingletonMonoBehaviour<IgCombat>.i.turboMode &&
				!isMaxiBoss &&
				!(resources.bodyRenderer != null && resources.bodyRenderer.isVisible);
		}
	}

	/// <summary>
	/// In multiplayer, for units without an original team, and for player-team units, any
	/// assignment forces ReadyToFight; other units take the given value. Each real change raises
	/// the shared oneOfUnitsChange flag.
	/// </summary>
	[Serialize]
	public PerceptionState perceptionState
	{
		get
		{
			return this.perceptionStateValue;
		}

		set
		{
			if (
				(IgSingletonMonoBehaviour<IgGame>.isInstantiated && IgSingletonMonoBehaviour<IgGame>.i.IsMultiPlayer) ||
				(this.originalTeam == null) || (this.originalTeam.isPlayerTeam))
			{
				if (this.perceptionStateValue != PerceptionState.ReadyToFight)
				{
					this.perceptionStateValue = PerceptionState.ReadyToFight;
					oneOfUnitsChange = true;
				}
				return;
			}

			if (this.perceptionStateValue != value)
			{
				this.perceptionStateValue = value;
				oneOfUnitsChange = true;
			}
		}
	}

	[DoNotSerialize]
	public int deathCountdown
	{
		get
		{
			return _deathCountdown;
		}

		set
		{
			if (_deathCountdown != value)
				mTag++;

			_deathCountdown = value;
		}
	}

	/// <summary>
	/// Reads as an empty string when there is no desc; a set with no desc is ignored.
	/// </summary>
	[DoNotSerialize]
	public string uuid
	{
		get
		{
			if (desc == null)
				return string.Empty;

			return desc.uuid;
		}

		set
		{
			if (desc == null)
				return;

			desc.uuid = value;
		}
	}

	[DoNotSerialize]
	public int exp
	{
		get
		{
			if (desc == null)
				return 0;

			return desc.exp;
		}
	}

	/// <summary>
	/// False after ShowStateUI(false) or once the displayed health reaches 0.
	/// </summary>
	public bool showStateUI
	{
		get { return hiddenStateUI == false && visualAlive; }
	}

	/// <summary>
	/// Only showing is pushed to the combat UI here; hiding just clears the flag that showStateUI
	/// reads.
	/// </summary>
	public void ShowStateUI(bool v)
	{
		hiddenStateUI = !v;
		if (showStateUI && IgSingletonMonoBehaviour<IgCombatUI>.isInstantiated)
			IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitUI(this, true);
	}

	public float moveSpeed
	{
		get
		{
			return overrideMoveSpeed == 0 ? parms.raw.move_speed : overrideMoveSpeed;
		}
	}

	/// <summary>
	/// Example: stat maximum 30 with healthChange 5 gives 35; overrideHealth 50 gives 50
	/// regardless.
	/// </summary>
	public int maxHealth
	{
		get
		{
			return overrideHealth == 0 ? (parms.maxHealth + healthChange) : overrideHealth;
		}
	}

	public int maxAp
	{
		get
		{
			return parms.maxAp + apChange;
		}
	}

	public int maxArmor
	{
		get
		{
			return parms.maxArmor;
		}
	}

	/// <summary>
	/// A step costs at least 5 AP: a base of 4 with a change of -2 still costs 5.
	/// </summary>
	public int moveCost
	{
		get
		{
			return Mathf.Max(5, parms.maxMoveCost + moveCostChange);
		}
	}

	public float apMod
	{
		get
		{
			return parms.raw.ap_mod;
		}
	}

	/// <summary>
	/// Armor without the bonuses tracked in skillEffectChanges.
	/// </summary>
	public int baseArmor
	{
		get
		{
			return stateArmor - GetAdditinalArmor();
		}
	}

	public bool alive
	{
		get
		{
			return health > 0;
		}
	}

	public bool dead
	{
		get
		{
			return !alive;
		}
	}

	/// <summary>
	/// Dead, with the death countdown run out or never set; such a unit can no longer be
	/// resurrected.
	/// </summary>
	public bool completelyDead
	{
		get
		{
			return !alive && deathCountdown <= 0;
		}
	}

	/// <summary>
	/// Dead and either still ranked for resurrection with a running countdown, or flagged for
	/// Phoenix resurrection.
	/// </summary>
	public bool canResurrectByPhoenix
	{
		get
		{
			return !alive && ((deathCountdown > 0 && resurrectPriority != 0) || resurrectByPhoenix);
		}
	}

	public bool visualAlive
	{
		get
		{
			return visualHealth > 0;
		}
	}

	/// <summary>
	/// Case-sensitive substring test on the stat id. isMiniBoss is a boss by id whose class is not
	/// Boss; isMaxiBoss goes by class alone.
	/// </summary>
	public bool isBoss
	{
		get
		{
			return statId.Contains("_BOSS_");
		}
	}

	public bool isMiniBoss
	{
		get
		{
			return isBoss && parms.clas != Class.Boss;
		}
	}

	public bool isMaxiBoss
	{
		get
		{
			return parms.clas == Class.Boss;
		}
	}

	public bool isBuried
	{
		get
		{
			return deadBodyFaded;
		}
	}
	
	/// <summary>
	/// A body needs burial until it has faded, unless its stat forbids burial.
	/// </summary>
	public bool isBuryNeed
	{
		get
		{
            return !deadBodyFaded && !parms.raw.no_bury;
		}
	}

	/// <summary>
	/// Dead, countdown still running, and holding a resurrect rank; canResurrectNow also needs rank
	/// 1, the most recent death in the cell.
	/// </summary>
	public bool canResurrect
	{
		get
		{
			return dead && !completelyDead && resurrectPriority != 0;
		}
	}

	public bool canResurrectNow
	{
		get
		{
			return dead && !completelyDead && (resurrectPriority == 1);
		}
	}

	/// <summary>
	/// Resurrectable bodies and stats flagged no_blood_spot get no blood spot.
	/// </summary>
	public bool needBloodSpot
	{
		get
		{
			return !parms.raw.no_blood_spot && !canResurrect;
		}
	}

	/// <summary>
	/// Each change also bumps mTag through Modified.
	/// </summary>
	public bool processDeath
	{
		get
		{
			return processDeathMode;
		}
		private set
		{
			processDeathMode = value;
            Modified();
		}
	}

	public IgModTag ModTag()
	{
		return mTag;
	}

	public void Modified()
	{
		mTag++;
	}

	/// <summary>
	/// Each Find helper scans the units array and returns a new array or the first match, so units
	/// outside the game never appear.
	/// </summary>
	public static IgUnit[] FindUnitsAITeam()
	{
		return Array.FindAll(units, u => u.team.isAITeam);
	}

	public static IgUnit[] FindUnits(IgTeam team)
	{
		return Array.FindAll(units, u => u.team == team);
	}

	public static IgUnit[] FindAliveUnitsAITeam()
	{
		return Array.FindAll(units, u => u.team.isAITeam && u.alive);
	}

	public static IgUnit[] FindAliveUnitsPlayerTeam()
	{
		return Array.FindAll(units, u => u.team.isPlayerTeam && u.alive);
	}

	public static IgUnit[] FindAliveUnits(IgTeam team)
	{
		return Array.FindAll(units, u => u.team == team && u.alive);
	}

	/// <summary>
	/// With original set, units match on originalTeam; otherwise they match on the current team.
	/// Passing showInCommand true also drops units whose showInCommand is false.
	/// </summary>
	public static IgUnit[] FindAliveUnits(IgTeam team, bool original, bool showInCommand = false)
	{
		return Array.FindAll(units, u =>
			(original && u.originalTeam == team || !original && u.team == team) && u.alive &&
			((u.showInCommand) || !showInCommand));
	}

	public static IgUnit FindAliveTeamUnit(IgTeam team)
	{
		return Array.Find(units, u => u.alive && u.team == team);
	}

	public static IgUnit[] FindDeadUnits(IgTeam team)
	{
		return Array.FindAll(units, u => u.team == team && u.dead);
	}

	public static IgUnit[] FindPlayableUnits(IgTeam team)
	{
		return Array.FindAll(units, u => u.team == team && u.alive && u.UnitInGame && !u.IsHidden());
	}

	public static IgUnit[] FindPlayableUnits()
	{
		return Array.FindAll(units, u => u.alive && u.UnitInGame && !u.IsHidden());
	}

	/// <summary>
	/// First unit whose stat id matches ignoring case, or null.
	/// </summary>
	public static IgUnit FindById(string statId)
	{
		return Array.Find(units, u => String.Compare(u.statId, statId, StringComparison.InvariantCultureIgnoreCase) == 0);
	}

	public static IgUnit FindAliveByCoord(IgCoord coord)
	{
		return Array.Find(units, u => u.coord == coord && u.alive);
	}

	public static IgUnit[] FindSameTeamUnits(IgUnit unit)
	{
		return Array.FindAll(units, u => u.alive && u != unit && u.team == unit.team);
	}

	public static IgUnit[] FindEnemies(IgUnit unit)
	{
		return Array.FindAll(units, u => u.alive && u != unit && u.team.RelationTo(unit.team) == IgTeam.Relation.Enemy);
	}

	/// <summary>
	/// Null for an empty array. On equal distances the earliest unit wins, because only a strictly
	/// shorter distance replaces the result.
	/// </summary>
	public static IgUnit FindClosestUnit(IgUnit[] _units, IgUnit unit)
	{
		if (_units.Length < 1)
			return null;

		float distance = Vector3.Distance(unit.position, _units[0].position);
		IgUnit result = _units[0];

		for (int i = 0; i < _units.Length; i++)
		{
			float newdistance = Vector3.Distance(unit.position, _units[i].position);
			if (newdistance < distance) {
				distance = newdistance;
				result = _units[i];
			}
		}

		return result;
	}

	/// <summary>
	/// Whether the unit belongs in units; copied from unitInGame in Awake, cleared by
	/// RemoveFromGame, and stored in saves.
	/// </summary>
	[Serialize]
	public bool UnitInGame
	{
		get;
		private set;
	}

	/// <summary>
	/// Registers the unit in units or nongameUnits according to unitInGame. During loading it is
	/// queued for OnGameDeserialized, where the hash is checked; otherwise its current stats are
	/// hashed right away.
	/// </summary>
	void Awake()
	{
		UnitInGame = unitInGame;

		mTag = new IgModTag(this);

		if (UnitInGame)
		{
			IgUtils.ArrayAppend(ref units, this);
		}
		else
		{
			IgUtils.ArrayAppend(ref nongameUnits, this);
		}

		if (LevelSerializer.IsDeserializing)
			IgUtils.ArrayAppend(ref deserializedUnits, this);
		else
			UpdateAnticheatHash();
	}

	/// <summary>
	/// Cached. Player-team units take upgrades from their profile entry for the stat id; any other
	/// unit, or a player unit without a profile entry, gets IgUnitUpgrades.zero.
	/// </summary>
	public IgUnitUpgrades GetUpgrades()
	{
		if (storedUpgrades != null)
			return storedUpgrades;

		if (originalTeam.isPlayerTeam)
		{
			IgPlayerProfile.UnitInfo info = IgPlayerProfile.instance.GetUnitInfo(statId);
			if (info != null)
			{
				storedUpgrades = info.upgrades;
				return storedUpgrades;
			}
		}

		storedUpgrades = IgUnitUpgrades.zero;
		return IgUnitUpgrades.zero;
	}

	public void UpdateParams()
	{
		UpdateParams(null);
	}

	/// <summary>
	/// Rebuilds params only when the stat id now resolves to a different database stat, then always
	/// reapplies ammunition, difficulty and upgrades. Passing upgrades pins them; passing null lets
	/// GetUpgrades look them up. The level stays -1 unless the desc levels by experience.
	/// </summary>
	public void UpdateParams(IgUnitUpgrades setUpgrades)
	{
		storedUpgrades = setUpgrades;
        IgDatabase.Stat stat = IgSingletonClassic<IgDatabase>.instance.GetAnyStat(statId);
		IgUnitUpgrades upgrades = GetUpgrades();
		
		if (parms == null || parms.raw != stat)
		{
			parms = IgUnitParams.Create(statId, this);
			parms.UpdateItems(this);
		}
		parms.UpdateAmmunition(this, desc.ammunitions);

		// Falls back to EASY when there is no game or no mission params.
		IgMissionDifficulty diff = (IgSingletonMonoBehaviour<IgGame>.isInstantiated && IgSingletonMonoBehaviour<IgGame>.i.missionParams != null) ? 
			IgSingletonMonoBehaviour<IgGame>.i.missionParams.difficulty : 
			IgMissionDifficulty.EASY;
		SetDifficulty(diff);
		
		int heroLevel = -1;
		if (desc.NeedUpgradeByExp)
		{
			heroLevel = IgMultiplayerHelper.CalculateCurrentLevel(desc.exp);
		}
		IgUnitParams.UpdateParams(parms, upgrades, heroLevel);
	}

	/// <summary>
	/// Applies each ammunition item's effect to this unit; does nothing without combat.
	/// </summary>
	public void ApplyAmmunition()
	{
		if (parms != null && parms.ammunition != null && IgSingletonMonoBehaviour<IgCombat>.isInstantiated)
			foreach (var item in parms.ammunition)
				IgSingletonMonoBehaviour<IgCombat>.i.UseSkillAffect(item, new IgUnit[] { this }, false, null);
	}

	/// <summary>
	/// Removes each ammunition item's effect from this unit; combat is asserted to exist.
	/// </summary>
	public void RemoveAmmunition()
	{
        IgUtils.Assert(IgSingletonMonoBehaviour<IgCombat>.isInstantiated);

		if (parms != null && parms.ammunition != null && IgSingletonMonoBehaviour<IgCombat>.isInstantiated)
			foreach (var item in parms.ammunition)
				IgSingletonMonoBehaviour<IgCombat>.i.RemoveSkillEffectFromUnit(this, item);
	}

	/// <summary>
	/// At CASUAL or lower, AI units other than maxi-bosses get the p_casual skill. The
	/// CheckSkillEffect test stops repeated calls from stacking it, and flyouts are muted while it
	/// is applied.
	/// </summary>
	public void SetDifficulty(IgMissionDifficulty difficulty)
	{
		if (parms != null)
			parms.OnSetDifficulty(difficulty);

		if (difficulty <= IgMissionDifficulty.CASUAL && team.isAITeam && !isMaxiBoss)
		{
			IgSkill skill = IgSkill.CreateSkill(IgSingletonClassic<IgDatabase>.i.FindSkill("p_casual"), IgSkill.Type.Other, null, this);
			if (skill != null && !IgSingletonMonoBehaviour<IgCombat>.i.CheckSkillEffect(this, skill.raw))
			{
				skill.ammunitionEffect = true;
				showFlyouts = false;
				IgUnitParams.UpdateSkill(skill, null);
				IgSingletonMonoBehaviour<IgCombat>.i.UseSkill(skill, this);
				showFlyouts = true;
			}
		}
	}

	/// <summary>
	/// Only valid on a fresh unit: a unit that already has params throws. The team goes through
	/// SetupTeam, which asserts that no team was set before.
	/// </summary>
	public void Init(IgUnitDesc _desc, IgTeam _team, Vector3 _pos, float _angle)
	{
		if (parms != null)
			throw new Exception("Unexpected call of IgUnit.Init()");

		desc = _desc;

		// NOTE: иначе юнит с координатами 0,0,0 не инициализируется, если уровень сейвят
		if (IgSingletonMonoBehaviour<IgGame>.isInstantiated)
			SetupPositionAligned(_pos);

		angle = _angle;
		SetupTeam(_team);
	}

	public void SetStatId(string statId)
	{
		desc.statId = statId;
	}

	/// <summary>
	/// Writes the id into the slot for the ammunition type and marks the item as seen in both shop
	/// views of the profile.
	/// </summary>
	public void SetDescAmmunition(string id, IgDatabase.Ammunition.AmmunitionType at)
	{
		IgUtils.ArraySetAt(ref desc.ammunitions, id, (int)at);
		IgSingletonClassic<IgPlayerProfile>.instance.SeeEquipShopItem(id, true);
		IgSingletonClassic<IgPlayerProfile>.instance.SeeViewShopItem(id, true);
	}

	public string[] GetDescAmmunitions()
	{
		return desc.ammunitions;
	}

	public void SetDescAmmunitions(string[] ammunitions)
	{
		desc.ammunitions = ammunitions;
	}

	/// <summary>
	/// Null when the slot array is missing or too short for the type.
	/// </summary>
	public string GetDescAmmunition(IgDatabase.Ammunition.AmmunitionType at)
	{
		if (desc.ammunitions == null || desc.ammunitions.Length <= (int)at)
			return null;

		return desc.ammunitions[(int)at];
	}

	// The unit's own stat when a special ability (a bonus ammunition) is meant for the unit's stat type.
	public IgDatabase.Stat GetStatInformationByASpecialAbility(string statType)
	{
		if (parms == null || parms.raw == null || string.IsNullOrEmpty(statType) || parms.raw.id != statType)
			return null;

		return parms.raw;
	}

	public void SetDefaultAmmunition()
	{
		desc.ammunitions = IgUtils.ArrayClone(IgSingletonClassic<IgDatabase>.instance.GetDefaultAmmunition(desc.statId));
	}

	/// <summary>
	/// Falls back to the database defaults when the profile has no entry for the stat.
	/// </summary>
	public void SetProfileAmmunition()
	{
		IgPlayerProfile.UnitInfo unitInfo = IgSingletonClassic<IgPlayerProfile>.instance.GetUnitInfo(statId);
		if (unitInfo == null)
		{
			SetDefaultAmmunition();
			return;
		}
		desc.ammunitions = IgUtils.ArrayClone(unitInfo.desc.ammunitions);
	}

	/// <summary>
	/// Does nothing without a profile entry. Slots holding ammunition the player has not bought are
	/// saved as the default for that slot, or as null past the end of the defaults.
	/// </summary>
	public void SaveAmmunitionToProfile()
	{
		IgPlayerProfile.UnitInfo unitInfo = IgSingletonClassic<IgPlayerProfile>.instance.GetUnitInfo(statId);
		if (unitInfo == null)
			return;

		string[] ammunitions = IgUtils.ArrayClone(desc.ammunitions);
		if (ammunitions != null)
		{
			string[] def = IgSingletonClassic<IgDatabase>.instance.GetDefaultAmmunition(desc.statId);
			for (int i = 0; i < ammunitions.Length; i++)
				if (!IgPlayerProfile.i.AmmunitionWasBuyed(ammunitions[i]))
					ammunitions[i] = (def == null || i >= def.Length) ? null : def[i];
		}
		unitInfo.desc.ammunitions = ammunitions;
		unitInfo.desc.ResizeItems();
		IgSingletonClassic<IgPlayerProfile>.instance.Modified();
	}

	/// <summary>
	/// True when any equipped ammunition that exists in the database has not been bought; unknown
	/// ids are skipped. False without a profile entry.
	/// </summary>
	public bool CheckAmmunition()
	{
		IgPlayerProfile.UnitInfo unitInfo = IgSingletonClassic<IgPlayerProfile>.instance.GetUnitInfo(statId);
		if (unitInfo == null)
			return false;

		for (int i = 0; i < desc.ammunitions.Length; i++)
		{
			if (IgSingletonClassic<IgDatabase>.instance.FindAmmunitionById(desc.ammunitions[i]) == null)
				continue;

			if (!IgSingletonClassic<IgPlayerProfile>.instance.AmmunitionWasBuyed(desc.ammunitions[i]))
				return true;
		}

		return false;
	}

	public int CalculateItemSlotsCount()
	{
		return desc != null ? desc.ItemsCount : 0;
	}

    /// <summary>
    /// Resizes the slots first, so the returned copy always has the full slot count.
    /// </summary>
    public string[] GetUnitItems()
    {
        desc.ResizeItems();
        return desc.items.Clone() as string[];
    }

	public bool IsAmmunitionEquipped(string id)
	{
		if (desc == null || desc.ammunitions == null || desc.ammunitions.Length == 0)
			return false;

		return desc.ammunitions.Contains(id);
	}

	public bool CompareDesc(IgUnitDesc _desc)
	{
		return desc.Equals(_desc);
	}

	public void SetDesc(IgUnitDesc _desc)
	{
		desc = _desc;
	}

	public IgUnitDesc CloneDesc()
	{
		return desc.Clone();
	}

	/// <summary>
	/// Full setup for a newly placed unit. Params must exist before OnDefaultStart fills health, AP
	/// and armor from them, and InitializeUnit creates the body, animator and UI before the
	/// ammunition effects are applied.
	/// </summary>
	public void OnStart()
	{
		uuid = IgUID.i.CreateUID(IgUID.igunit);

		if (IgUtils.IsArrayNone(desc.ammunitions))
			SetDefaultAmmunition();

		desc.ResizeItems();
		UpdateParams();
		SetupPosition(position);

		OnDefaultStart();
		InitializeUnit();

		ApplyAmmunition();
	}

	/// <summary>
	/// Fills health, displayed health, AP (without animation) and armor to their maxima.
	/// </summary>
	public void OnDefaultStart()
	{
		health = maxHealth;
		visualHealthValue = health;
		SetupActionPoints(fullAp);
		stateArmor = maxArmor;
	}

	/// <summary>
	/// Unit UI is only created for units in the game and only when the combat UI exists.
	/// </summary>
	void InitializeUnit()
	{
		InitComponents(false);
		if (UnitInGame && IgSingletonMonoBehaviour<IgCombatUI>.isInstantiated)
		{
			IgSingletonMonoBehaviour<IgCombatUI>.instance.CreateUnitUI(this);
			IgSingletonMonoBehaviour<IgCombatUI>.instance.CreateUnitEffectSignsUI(this);
		}
	}

	/// <summary>
	/// Finishes a loaded unit: reserves its uuid so new units do not reuse it, checks the anticheat
	/// hash, fixes its registry entry, restores raw stats, body, animator state, skill visuals,
	/// burial state and blood spot.
	/// </summary>
	public void OnGameDeserialized()
	{
		if (!string.IsNullOrEmpty(uuid))
			IgUID.i.ReserveUID(IgUID.igunit, uuid);

        // A mismatch reports a cheat and marks the load as failed.
        if (!AnticheatUnitHashCheck())
        {
			IgPlayerProfile.i.ReportCheat(true);
			LevelSerializer.successDeserializing = false;
        }

		// Сейв со старой версии
		if (!UnitInGame && unitInGame)
		{
			// Awake put the unit in units from unitInGame, but the restored UnitInGame says it is
			// out of the game, so it is moved.
			IgUtils.ArrayRemove(ref units, this);
			IgUtils.ArrayAppendUnique(ref nongameUnits, this);
			UnitInGame = false;
		}
		else
		{
			// In every other case the unit is taken out of nongameUnits.
			IgUtils.ArrayRemove(ref nongameUnits, this);
		}

		// The displayed health snaps to the loaded health.
		visualHealthValue = health;
		parms.raw = IgSingletonClassic<IgDatabase>.instance.GetAnyStat(statId);	// note: raw parameters are not serialized
		InitializeUnit();

		// _animatorState and _animatorSide were filled through the animatorState and animatorSide
		// setters during loading.
		animator.ForceState(_animatorState, _animatorSide);

		if (skillFX != null)
			foreach (var item in skillFX)
				resources.OnSkillEffectAdd(item.skill, item.name);

		// A dead body that can no longer be resurrected, while a resurrectable unit lies in its
		// cell, is marked buried.
		if (dead && !isBuried && isBuryNeed && (!canResurrect) && IgSingletonMonoBehaviour<IgGame>.i.FindResurrectUnitInCell(coord))
			deadBodyFaded = true;

		// Buried bodies are hidden and marked finished, so Update does not queue another bury
		// task.
		if (deadBodyFaded)
		{
			IgUtils.SetRenderableRecursively(resources.bodyResources, false);
			isBuryFinished = true;
		}

		if (dead)
		{
			resources.EnableShadowImmediately(false);
			resources.EnableCollider(false);
		}

		// Restores the spot without replaying its animation.
		if (bloodSpotState != null || bloodSpotCreated)
			CreateBloodSpot(true);
	}

	/// <summary>
	/// Called once loading is over; clearing the list lets a later load start empty.
	/// </summary>
	public static void UpdateUnitsOnDeserialized()
	{
		foreach (IgUnit u in deserializedUnits)
			u.OnGameDeserialized();

		deserializedUnits = new IgUnit[0];
	}

	/// <summary>
	/// Units outside the game set themselves up here; in-game units are not started by this method.
	/// </summary>
	void Start()
	{
		if (!UnitInGame && !LevelSerializer.IsDeserializing)
			OnStart();
	}
	
	public void LevelUpEffect()
	{
		IgParticleUtils.PlayParticleEffect(
			this,
			"Prefabs/FX/LevelUpEffects/FX_Unit_Level_Up",
			"LevelUpEffect",
			transform.position + Vector3.up,
			Vector3.up);
	}

	/// <summary>
	/// Replaces the body: destroys the old resources, creates a new body, rebinds the animator
	/// event (unsubscribing from the old animator so the handler is not attached twice), merges the
	/// model's skill zones and restores the previous layer on every child. The light probe is
	/// recreated last.
	/// </summary>
	public void InitComponents(bool forceCreateShadow)
	{
		int oldLayer = -1;

		if (body != null)
			oldLayer = body.layer;

		IgUnitResources.Destroy(resources, gameObject);
		resources = null;

		body = IgUnitResources.Create(this, gameObject, forceCreateShadow);
		
		if (body)
		{
			resources = body.GetComponent<IgUnitResources>();

			if (animator != null)
				animator.OnChangeState -= OnChangeAnimatorState;

			animator = body.GetComponent<IgUnitAnimator>();
			animator.OnChangeState += OnChangeAnimatorState;

			var zonesInModel = body.GetComponent<IgZonesInModel>();
			if (zonesInModel != null)
				IgUtils.ArrayAppendUnique(ref skillZones, zonesInModel.skillZones);
		}

		// Limits what the save system stores on this object to the IgUnit component.
		StoreInformation storeInformation = GetComponent<StoreInformation>();
		if (storeInformation != null)
		{
			storeInformation.StoreAllComponents = false;
			storeInformation.AddComponent(typeof(IgUnit));
		}

		if (oldLayer != -1)
		{
			IgUtils.ForeachRecursively(gameObject, (GameObject o) => {
				o.layer = oldLayer;
			});
		}

		CreateLightProbe();
	}

	void OnDestroy()
	{
		destroyed = true;
		RemoveFromGame();
		IgUtils.ArrayRemove(ref nongameUnits, this);
	}

	/// <summary>
	/// Releases all unit UIDs so the next game can issue them again.
	/// </summary>
	public static void OnGameDestroy()
	{
		IgUID.i.ClearUIDs(IgUID.igunit);
	}

	/// <summary>
	/// Detaches the unit from AI, UI, combat effects and coroutines, then moves it from units to
	/// nongameUnits and out of hidedUnits; the GameObject itself stays alive.
	/// </summary>
	public void RemoveFromGame()
	{
		checkedDropObject = null;

		if (IgSingletonMonoBehaviour<IgAi>.isInstantiated)
		{
			IgSingletonMonoBehaviour<IgAi>.instance.RemoveUnit(this);
		}
		taskQueue.Clear();

		if (IgSingletonMonoBehaviour<IgCombatUI>.isInstantiated)
		{
			IgSingletonMonoBehaviour<IgCombatUI>.instance.DestroyUnitUI(this);
			IgSingletonMonoBehaviour<IgCombatUI>.instance.DestroyUnitEffectSignsUI(this);
		}
		UnitInGame = false;
		if (IgSingletonMonoBehaviour<IgCombat>.isInstantiated)
			IgSingletonMonoBehaviour<IgCombat>.instance.RemoveSkillEffectsFromUnit(this);

		StopAllCoroutines();

		IgUtils.ArrayRemove(ref units, this);
		IgUtils.ArrayAppendUnique(ref nongameUnits, this);

		IgUtils.ArrayRemove(ref hidedUnits, this);

		if (IgSingletonMonoBehaviour<IgCameraOutline>.isInstantiated)
			IgSingletonMonoBehaviour<IgCameraOutline>.i.ForseUpdate();
	}

	/// <summary>
	/// Reports the move from prevCoord to coord, then records coord so the same move is not
	/// reported twice.
	/// </summary>
	private void SendUnitInCellEvent()
	{
		IgGameEvent.UnitInCell e = new IgGameEvent.UnitInCell();
		e.unit = this;
		e.newCell = coord;
		e.prevCell = prevCoord;
		IgGameEventDispatcher.Fire(e);
		prevCoord = coord;
	}

	/// <summary>
	/// Per-frame loop; nothing runs before params exist, without a grid, or while loading.
	/// </summary>
	void Update()
	{
		if (parms == null)
			return;

		if (!IgSingletonMonoBehaviour<IgGrid>.isInstantiated)
			return;

		if (LevelSerializer.IsDeserializing)
			return;
		
		// A true return from the queue update is treated as a change and bumps mTag.
		if (taskQueue.Update(Time.deltaTime))
			mTag++;

		if (visualActionPointsChange != null)
			if (!visualActionPointsChange.Update(Time.deltaTime))
				visualActionPointsChange = null;

		IgCoord newCoord;

		// Without CheckPosition, the cell computed from the world position is only used to log
		// jumps of more than one cell; coord itself is kept by OnNodeEnter and the Setup methods.
		if (CheckPosition == null)
		{
			newCoord = new IgCoord(IgSingletonMonoBehaviour<IgGrid>.instance.RemapToCellId(position));
			
			if ((newCoord != coord) && checkPositionChanged && (newCoord.ManhattanDistance(coord) > 1))
				IgMain.E(string.Format("Unit {0} moves outside the movement graph! {1} => {2}", this, coord, newCoord));
		}
		else
		{
			newCoord = CheckPosition();
			coord = newCoord;
		}

		if (prevCoord != coord)
			SendUnitInCellEvent();

        UpdateGunlayerSkill();

		// Living units with no queued tasks keep aiming only during combat and while
		// pauseAimUpdate is not locked.
		if ((taskQueue.IsEmpty) && (alive) && (!pauseAimUpdate) && (IgSingletonMonoBehaviour<IgGame>.isInstantiated) && (IgSingletonMonoBehaviour<IgGame>.i.gameState == IgGameState.COMBAT))
			UpdateAim();

		// Resumes burial for bodies marked buried whose bury task never finished, such as after
		// loading.
		if (dead && isBuried && !isBuryFinished &&
			taskQueue.FindByType<IgAiTaskBury>() == null)
		{
			taskQueue.AddTask(new IgAiTaskBury(this, null));
		}

        UpdateLightProbe();

		if (fading != null)
			if (!fading.Process())
				fading = null;
	}

    /// <summary>
    /// Darkens the body by the shadow map sample: a probe value v sets _LightFactor to 1 - v, but
    /// only when the probe reports the point as visible.
    /// </summary>
    public void UpdateLightProbe()
    {
        if (lightProbe != null && body != null)
        {
            bool visible;
            float val = lightProbe.get(position, out visible);
            if (visible)
                body.SetMaterialFactorResursively("_LightFactor", 1.0f - val);
        }
    }

	/// <summary>
	/// Switching from the aim pose to running turns off the aim effect on resources.
	/// </summary>
	void OnChangeAnimatorState(IgUnitAnimator.State prevstate)
	{
		if (animator == null || resources == null)
			return;

		if (animator.state == IgUnitAnimator.State.Run && prevstate == IgUnitAnimator.State.IdleAim)
			resources.OnAim(false);
	}

	/// <summary>
	/// Frees the previous probe before creating a new one on the game's shadow map.
	/// </summary>
	private void CreateLightProbe()
	{
		if (IgSingletonMonoBehaviour<IgGame>.isInstantiated)
		{
			if (lightProbe != null)
				lightProbe.Free();

			lightProbe = new IgShadowMap.Probe(IgSingletonMonoBehaviour<IgGame>.i.shadowmap);
		}
	}

	/// <summary>
	/// Reuses the running fade object instead of creating a second one.
	/// </summary>
	public void Fade(float val, float duration)
	{
		if (fading == null)
			fading = new IgFading(body);

		fading.Fade(val, duration);
	}

    /// <summary>
    /// Runs for a unit that owns a gunlayer effect. The effect is removed once its target is gone,
    /// no longer visibly alive, no longer an enemy, out of the parent skill's range, or out of
    /// sight.
    /// </summary>
    private void UpdateGunlayerSkill()
    {
        IgCombat.SkillEffect skillEffect = FindGunlayerEffectSkill();
        if (skillEffect == null)
            return;

        IgSkill gunlayerSkill = skillEffect.skill.parent;
        IgUnit target = IgSingletonMonoBehaviour<IgCombat>.i.FindGunlayerTarget(this);

        bool remove = false;
        if (target == null)
            remove = true;
        else if (!target.visualAlive || target.team.RelationTo(team) != IgTeam.Relation.Enemy)
            remove = true;
        else if (!IgSingletonMonoBehaviour<IgCombat>.i.CheckSkillRange(gunlayerSkill, coord, target.coord))
            remove = true;
        else
        {
            IgGraph.NodeLockDelegate nld = IgSingletonMonoBehaviour<IgGame>.i.visibility.GetNodeLockDelegate();
            // The visibility graph's node lock check is swapped for the duration of the using
            // block, so smoke is ignored when the skill allows it; otherwise the original delegate
            // kept in nld still decides.
            using (var rnld = new IgGraph.ReplaceNodeLockDelegate(IgSingletonMonoBehaviour<IgGame>.i.visibility, (id) => (gunlayerSkill.targetIgnoreSmoke) ? false : nld(id)))
                if (!gunlayerSkill.ignoreVisibility && !IgCombat.CheckVisibility(this, target.coord))
                    remove = true;
        }

        if (remove)
            IgSingletonMonoBehaviour<IgCombat>.i.RemoveSkillEffectFromUnit(skillEffect, this);
    }

    /// <summary>
    /// The active ally aims at the selected enemy if CheckAllyAim allows; that enemy aims back when
    /// return fire and AI visibility allow; a gunlayer always takes its gunlayer target, even a
    /// null one. Aiming needs an unblocked primary, or an unblocked secondary A without dont_aim.
    /// </summary>
    private void UpdateAim()
    {
        IgUnit target = null;
		
		if (this == IgSingletonMonoBehaviour<IgCombat>.i.activeAlly)
		{
			IgUnit t = IgSingletonMonoBehaviour<IgCombat>.i.targetEnemy;
						
			if (IgSingletonMonoBehaviour<IgGame>.i.CheckAllyAim(this, t))
			{
				target = t;
			}
		}
		
		if (this == IgSingletonMonoBehaviour<IgCombat>.i.targetEnemy && IgSingletonMonoBehaviour<IgCombat>.i.activeAlly != null)
		{
			IgUnit t = IgSingletonMonoBehaviour<IgCombat>.i.activeAlly;
			if (IgSingletonMonoBehaviour<IgCombat>.i.CheckReturnFire(this, t) && IgSingletonMonoBehaviour<IgCombat>.i.CheckAiVisibility(this, t))
				target = t;
		}

        if (IsGunlayer())
            target = IgSingletonMonoBehaviour<IgCombat>.i.FindGunlayerTarget(this);

		bool shouldAim = false;

		if (target != null)
		{
            if ((parms.primary != null && !parms.primary.isBlocked) || (parms.secondaryA != null && !parms.secondaryA.isBlocked && !parms.secondaryA.raw.dont_aim))
				shouldAim = true;
		}

		if (shouldAim)
		{
			// Aims again only when the target has moved, so repeated frames do not queue new aim
			// tasks.
			if (aimTarget == null || aimTarget.Value != target.position)
				Aim(target.position, parms.primary);
		}
		else
		{
			if (aimTarget != null)
				StopAiming();
		}
    }

	public void FaceTarget(Vector3 target)
	{
		taskQueue.AddTask(new IgAiTaskFaceTo(this, IgMath.DirectionToYaw(target - position), false));
	}

	/// <summary>
	/// Needs at least two path nodes. The optimized path is queued as a turn toward its second node
	/// followed by the follow-path task, and followPathCanceled is reset for the new path.
	/// </summary>
	public bool FollowPath(int[] path, bool dontSpendAP, bool dontInterrupt, bool skipDropObjects)
	{
		if (path == null || path.Length < 2) 
		{
			IgMain.E("Can't follow path");
			return false;
		}

		Vector3[] nodePositions;
		int[] nodeIds;
		IgSingletonMonoBehaviour<IgGame>.instance.graph.OptimizeMovePath(path, out nodePositions, out nodeIds);
		taskQueue.AddTask(new IgAiTaskFaceTo(this, IgMath.DirectionToYaw(nodePositions[1] - position), true));
		taskQueue.AddTask(new IgAiTaskFollowPath(this, nodePositions, nodeIds, 0.8f, dontSpendAP, dontInterrupt, skipDropObjects));
		followPathCanceled = false;
		return true;
	}

	/// <summary>
	/// Logs an error and returns when the cell has no graph node; otherwise the unit turns toward
	/// and walks to the cell center at ground height.
	/// </summary>
	public void MoveToPoint(IgCoord point)
	{
        if (IgSingletonMonoBehaviour<IgGame>.instance.graph.FindNodeIndexAt(point) < 0)
        {
            IgMain.E("Unit.MoveToPoint: can't move on this cell");
            return;
        }

        Vector3 dest = IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenterWithHeight(point);

        taskQueue.AddTask(new IgAiTaskFaceTo(this, IgMath.DirectionToYaw(dest - position), true));
        taskQueue.AddTask(new IgAiTaskMove(this, dest));
	}

    /// <summary>
    /// Snaps the destination to the graph node found at it.
    /// </summary>
    public void MoveToPoint(Vector3 dest)
    {
        int nodeIndex = IgSingletonMonoBehaviour<IgGame>.instance.graph.FindNodeIndexAt(dest);
        if (nodeIndex < 0)
        {
            IgMain.E(string.Format("Unit.MoveToPoint at ({0:F2},{1:F2},{2:F2}) - no node at point", dest.x, dest.y, dest.z));
            return;
        }

        Vector3 nodePosition = IgSingletonMonoBehaviour<IgGame>.instance.graph.GetNodePosition(nodeIndex);
        taskQueue.AddTask(new IgAiTaskFaceTo(this, IgMath.DirectionToYaw(nodePosition - position), true));
        taskQueue.AddTask(new IgAiTaskMove(this, nodePosition));
    }

    /// <summary>
    /// Same as MoveToPoint, but queues a special move that also takes r.
    /// </summary>
    public void MoveToPointSpecial(Vector3 dest, float r)
    {
        int nodeIndex = IgSingletonMonoBehaviour<IgGame>.instance.graph.FindNodeIndexAt(dest);
        if (nodeIndex < 0)
        {
            IgMain.E(string.Format("Unit.MoveToPointSpecial at ({0:F2},{1:F2},{2:F2}) - no node at point", dest.x, dest.y, dest.z));
            return;
        }

        Vector3 nodePosition = IgSingletonMonoBehaviour<IgGame>.instance.graph.GetNodePosition(nodeIndex);
        taskQueue.AddTask(new IgAiTaskFaceTo(this, IgMath.DirectionToYaw(nodePosition - position), true));
        taskQueue.AddTask(new IgAiTaskSpecialMove(this, nodePosition, r));
    }

    /// <summary>
    /// Only interruptible follow tasks are stopped. A running one is interrupted and the tasks
    /// after it dropped; one not yet started is dropped with everything after it and the animator
    /// returns to idle. The combat path display is cleared in both cases.
    /// </summary>
    public void InterruptFollowPath()
	{
		IgAiTaskFollowPath task = taskQueue.FindByType<IgAiTaskFollowPath>();
		if (task != null && task.CanInterrupt())
		{
			if (task.state == IgTask.State.Executing)
			{
				task.Interrupt();
				taskQueue.DropAfter(task);
			}
			else
			{
				taskQueue.DropFrom(task);
				animator.SwitchToIdle();
			}

			followPathCanceled = true;
			IgSingletonMonoBehaviour<IgCombat>.i.ClearPath();
		}
	}

	/// <summary>
	/// Like InterruptFollowPath but without the CanInterrupt test and without clearing the combat
	/// path.
	/// </summary>
	public void InterruptMoveSpecial()
	{
		IgAiTaskSpecialMove task = taskQueue.FindByType<IgAiTaskSpecialMove>();
		if (task != null)
		{
			if (task.state == IgTask.State.Executing)
			{
				task.Interrupt();
				taskQueue.DropAfter(task);
			}
			else
			{
				taskQueue.DropFrom(task);
				animator.SwitchToIdle();
			}
		}
	}

	/// <summary>
	/// Queues one damage task. With an attack animation and a skill that allows rotation, the owner
	/// first aims at the target unit (unless it targets itself) or at the first valid target cell.
	/// The combat queue is used when asked for, or when there is no owner, if combat exists;
	/// otherwise the owner's queue.
	/// </summary>
	public static IgTaskQueue Attack(IgUnit attackOwner, IgUnit targetUnit, IgCoord[] targetCells, IgSkill skill, bool playAttack, bool thisIsReturnFire, bool applyEffects, int wave, bool mustChangeAP, bool useCombatQueue, bool executeImmediately)
	{
		if (playAttack && !skill.raw.dont_rotate && attackOwner != null)
		{
			if (targetUnit)
			{
                if (targetUnit != attackOwner)
                    attackOwner.Aim(targetUnit, skill);
			}
			else if (targetCells != null && targetCells.Length > 0 && targetCells[0].isValid)
			{
				attackOwner.Aim(targetCells[0], skill);
			}
		}

		IgTaskQueue taskQueue = null;
		if ((useCombatQueue || attackOwner == null) && IgSingletonMonoBehaviour<IgCombat>.isInstantiated && IgSingletonMonoBehaviour<IgCombat>.instance.taskQueue != null)
		{
			taskQueue = IgSingletonMonoBehaviour<IgCombat>.instance.taskQueue;
		}
		else
		{
			taskQueue = attackOwner.taskQueue;
		}

		if (taskQueue == null)
			return null;

		// Gunlayer skills with zero target damage play no attack animation.
		if (skill.isGunlayer && skill.actualTargetDamage == 0)
			playAttack = false;

		taskQueue.AddTask(new IgAiTaskDoDamage(attackOwner, targetUnit, targetCells, skill, playAttack, thisIsReturnFire, applyEffects, wave, mustChangeAP, executeImmediately));		
		return taskQueue;
	}

	public static IgTaskQueue Attack(IgUnit attackOwner, IgUnit targetUnit, IgCoord[] targetCells, IgSkill skill, bool playAttack, bool thisIsReturnFire, bool applyEffects, int wave, bool mustChangeAP, bool useCombatQueue = false)
	{
		return Attack(attackOwner, targetUnit, targetCells, skill, playAttack, thisIsReturnFire, applyEffects, wave, mustChangeAP, useCombatQueue, false);
	}


	/// <summary>
	/// Stationary units only turn their aim pose: the y of the cross product of facing and target
	/// direction is a signed value whose sign gives the side, and the full aim delay is queued as a
	/// wait. Mobile units rotate to face the target and wait 0.2 s less than the aim delay. AimImpl
	/// fires 0.2 s early; a 0.5 s delay calls it after 0.3 s.
	/// </summary>
	public void Aim(Vector3 target, IgSkill skill)
	{
		float delay = 0.0f;

		if (isStationary)
		{
			if (skill != null && skill.raw.dont_aim)
				return;

			float angle = Vector3.Cross(transform.forward, (target - position).normalized).y;
			bool blend = skill != null ? skill.raw.blend_direction : false;
			float aimDelay = animator.Aim(angle, blend);
			taskQueue.AddTask(new IgAiTaskWait(this, aimDelay));
			delay = aimDelay;
		}
		else
		{
			RotateToTarget(target);

			// The turn has already been queued, even for skills that do not aim.
			if (skill != null && skill.raw.dont_aim)
				return;

			delay = animator.Aim(0.0f, false);
			taskQueue.AddTask(new IgAiTaskWait(this, Mathf.Max(delay - 0.2f, 0.0f)));
		}

		aimTarget = target;

		delay = Mathf.Max(delay - 0.2f, 0.0f);
		Invoke("AimImpl", delay);
	}

	/// <summary>
	/// Does nothing for stationary units, and retargets a queued turn instead of stacking a second
	/// one.
	/// </summary>
	void RotateToTarget(Vector3 target)
	{
		if (isStationary)
			return;

		float tgtYaw = IgMath.DirectionToYaw(target - position);
		IgAiTaskFaceTo turn = taskQueue.FindByType<IgAiTaskFaceTo>();
		if (turn == null)
			taskQueue.AddTask(new IgAiTaskFaceTo(this, tgtYaw, false));
		else
			turn.Init(tgtYaw);
	}

	/// <summary>
	/// Runs later through Invoke, so the unit may have been destroyed or changed state by then: it
	/// returns for destroyed objects and objects tagged DEST, stops aiming if the animator has left
	/// IdleAim, and does nothing for dead units.
	/// </summary>
	void AimImpl()
	{
		if (this == null || gameObject == null || gameObject.tag == "DEST") 
			return;
		if (resources == null || resources.bodyResources == null || resources.bodyResources.tag == "DEST")
			return;
		if (animator == null || animator.state != IgUnitAnimator.State.IdleAim) 
		{
			StopAiming();
			return;
		}
		if (dead)
			return;
		resources.OnAim(true);
	}

	/// <summary>
	/// Cancels a pending AimImpl and clears aimTarget; StopAimingNow differs only in calling the
	/// animator's immediate stop.
	/// </summary>
	public void StopAiming()
	{
		CancelInvoke("AimImpl");

		if (animator)
			animator.StopAiming();

		if (resources)
			resources.OnAim(false);

		aimTarget = null;
	}

	public void StopAimingNow()
	{
		CancelInvoke("AimImpl");

		if (animator)
			animator.StopAimingNow();

		if (resources)
			resources.OnAim(false);

		aimTarget = null;
	}

	public void Aim(IgCoord cell, IgSkill skill)
	{
		Aim(IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenter(cell), skill);
	}

	public void Aim(IgUnit target, IgSkill skill)
	{
		Aim(target.position, skill);
	}
	
	/// <summary>
	/// Looser than isIdle: only queued movement, damage and bury tasks count as busy, so a queue
	/// holding only turns or waits is idle.
	/// </summary>
	public bool IsIdling()
	{
		if (taskQueue.Count == 0) {
			return true;
		}
		if (taskQueue.FindByType<IgAiTaskFollowPath>() != null) {
			if (IgGame.traceIsIdle)
				IgMain.D("!isIdle cause: found follow path");
			return false;
		}
		if (taskQueue.FindByType<IgAiTaskSpecialMove>() != null) {
			if (IgGame.traceIsIdle)
				IgMain.D("!isIdle cause: found special move");
			return false;
		}
		if (taskQueue.FindByType<IgAiTaskMove>() != null) {
			if (IgGame.traceIsIdle)
				IgMain.D("!isIdle cause: found move");
			return false;
		}
		if (taskQueue.FindByType<IgAiTaskDoDamage>() != null) {
			if (IgGame.traceIsIdle)
				IgMain.D("!isIdle cause: found do damage");
			return false;
		}
		if (taskQueue.FindByType<IgAiTaskBury>() != null) {
			if (IgGame.traceIsIdle)
				IgMain.D("!isIdle cause: found bury");
			return false;
		}
		return true;
	}
    
	public bool IsBusy()
	{
		return taskQueue.Count != 0;
	}

	public static List<string> GetResourcesForPreload()
	{
		List<string> list = new List<string>();

		list.Add(resourceFXShieldSingle);
		list.Add(resourceFXShieldMultiple);
		list.Add(resourceFXBloodPlane);
		list.Add(resourceFXDummyHit);
		list.Add(resourceFXConsoleHit);
		list.Add(resourceFXFlameTurretHit);

		foreach (string s in hitPrefabs)
			list.Add(s);

		foreach (string s in dropPrefabs)
			list.Add(s);
		
		return list;
	}

	/// <summary>
	/// Places the hit effect at chest height (1.3 ± 0.15 above the unit), in the damage direction
	/// turned by up to 30 degrees either way. When the spine bone is found, the effect is pushed
	/// out from it.
	/// </summary>
	public void Hit(Vector3 damageDir, DamageType damageType)
	{
		if (!visualAlive)
			return;

		Vector3 effpos;
		effpos = position + Vector3.up * (1.3f + UnityEngine.Random.Range(-0.15f, 0.15f));
		Vector3 effdir = IgMath.YawToDirection(IgMath.DirectionToYaw(damageDir) + UnityEngine.Random.Range(-30.0f, 30.0f));
		
		Transform bone = IgUtils.FindTransform("bip_spine_1", transform);
		if (bone)
		{
			// f is 0 for a direction at right angles to the bone's forward and 1 along it; the
			// Lerp turns this into an offset from 0.5 down to 0.2.
			float f = Mathf.Abs(Vector3.Dot(bone.forward, effdir));
			float delta = Mathf.Lerp(0.5f, 0.2f, f);
			
			effpos.x = bone.position.x;
			effpos.z = bone.position.z;
			
			effpos += delta * effdir;
		}
		else
		{
			effpos += 0.2f * effdir;
		}
		
		// Blood drops land at the same x and z on the unit's ground level.
		Vector3 drops = effpos;
		drops.y = position.y;

        // Stat ids containing Console, the dummy and the flame turret get their own hit effect and
        // no blood drops.
        if (statId.Contains("Console"))
        {
			IgUtils.PlayGeometricEffect(this, resourceFXConsoleHit, "Hit_" + damageType.ToString(), effpos, effdir, 0.2f);
        }
        else
        {
            switch (statId)
            {
                case "ENM_Dummy":
					IgUtils.PlayGeometricEffect(this, resourceFXDummyHit, "Hit_" + damageType.ToString(), effpos, effdir, 0.2f);
					break;
                case "KOR_FlameTurret":
					IgUtils.PlayGeometricEffect(this, resourceFXFlameTurretHit, "Hit_" + damageType.ToString(), effpos, effdir, 0.2f);
					break;
                default:
                    // Bullet hits use the geometric effect, other damage types a particle effect
                    // from the same table.
                    if (damageType == DamageType.Bullet)
						IgUtils.PlayGeometricEffect(this, hitPrefabs[(int) damageType], "Hit_" + damageType.ToString(), effpos, effdir, 0.2f);
                    else
						IgParticleUtils.PlayParticleEffect(this, hitPrefabs[(int)damageType], "Hit_" + damageType.ToString(), effpos, effdir);
			        IgParticleUtils.PlayParticleEffect(this, dropPrefabs[UnityEngine.Random.Range(0, dropPrefabs.Length)], "Drops_" + damageType.ToString(), drops, effdir, position);
                    break;
            }
        }
    }

	/// <summary>
	/// Spawns the single or multiple shield effect at the armor anchor and destroys it once its
	/// particles and animations end.
	/// </summary>
	public void HitArmor(Vector3 damageDir, bool multiple)
	{
		Vector3 pos = GetAnchorPosition(IgUnitResources.Anchor.Armor);

		string prefab = multiple ? resourceFXShieldMultiple : resourceFXShieldSingle;
		GameObject shield = IgUtils.InstantiatePrefab(prefab, "HitArmor", gameObject);
		if (shield)
		{
			shield.transform.position = pos;
			StartCoroutine(IgParticleUtils.DestroyWhenParticlesAndAnimationsEnds(shield));
		}
	}

	/// <summary>
	/// Sets real and displayed health for a living unit. If the clamped value is 0, the unit dies
	/// with an unknown reason and its mortal skill is used. Dead units are left untouched.
	/// </summary>
	public void SetupHealth(int amount)
	{
		if (dead) 
			return;
		
		health = Mathf.Clamp(amount, 0, maxHealth);
		visualHealth = health;

		if (dead)
			OnDie(null, DieReason.Unknown);
		
		if (dead && parms.mortal != null)
			IgSingletonMonoBehaviour<IgCombat>.instance.UseSkill(parms.mortal, this);
	}

	/// <summary>
	/// Zeroes health and dies with the given reason; fast skips waiting for idle in PlayDead. The
	/// mortal skill is used after OnDie.
	/// </summary>
	public void Kill(DieReason reason, bool fast = false)
	{
		if (dead) 
			return;
		
		int hp = 0;
		health = hp;
		visualHealth = hp;

		if (dead)
			OnDie(null, reason, fast);
		
		if (parms.mortal != null)
			IgSingletonMonoBehaviour<IgCombat>.instance.UseSkill(parms.mortal, this);
	}

	/// <summary>
	/// Unlike SetupHealth, this leaves visualHealth as is and does not trigger death at 0.
	/// </summary>
	public void SetHealth(int amount)
	{
		if (dead) 
			return;

		health = Mathf.Clamp(amount, 0, maxHealth);
	}

    /// <summary>
    /// Lowers health after maxHealth shrinks; health at or below the maximum is left alone.
    /// </summary>
    public void ClampHealth()
    {
		if (dead) 
			return;

        if (health <= maxHealth)
			return;

		health = maxHealth;
		visualHealth = maxHealth;
    }

	/// <summary>
	/// Sets the death countdown for the mission difficulty and stops aiming, pending tasks and
	/// movement. For player units: consoles lose the countdown, fatality skills remove the body,
	/// multiplayer clears the countdown, a positive countdown makes the unit resurrectable, and
	/// otherwise the body is removed. Non-player units keep the countdown and are not removed here.
	/// Then the game is told and PlayDead starts.
	/// </summary>
	public void OnDie(IgSkill skill, DieReason reason, bool fast = false)
	{
        this.checkedDropObject = null;

        // Empty mission id when there is no game, no mission params, or no mission.
        string missionIdent = !IgSingletonMonoBehaviour<IgGame>.isInstantiated
                || IgSingletonMonoBehaviour<IgGame>.i.missionParams == null
                || IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission == null ? string.Empty : IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission.ident;
        var missionVariables = IgSingletonClassic<IgDatabase>.i.GetMissionVariables(missionIdent);
        switch (IgSingletonMonoBehaviour<IgGame>.i.missionParams.difficulty)
        {
        case IgMissionDifficulty.CASUAL:   deathCountdown = missionVariables.death_coundtown_casual; break;
        case IgMissionDifficulty.EASY:   deathCountdown = missionVariables.death_coundtown_easy; break;
        case IgMissionDifficulty.NORMAL:   deathCountdown = missionVariables.death_coundtown_normal; break;
        case IgMissionDifficulty.HARD:   deathCountdown = missionVariables.death_coundtown_hard; break;
        default: IgUtils.Assert(false); break;
        }

		CancelInvoke("AimImpl");
		
		// Only tasks that have not started are dropped, so a running action can finish.
		taskQueue.ClearNonStarted();
		if (resources)
			resources.OnAim(false);

		InterruptFollowPath();
		InterruptMoveSpecial();

        bool remove = false;
        if (originalTeam.isPlayerTeam)
        {
			if (parms.raw.clas == Class.Console)
			{
                deathCountdown = -1;
			}
			
            if (skill != null && skill.raw.fatality)
			{
                remove = true;
			}
            else if (IgSingletonMonoBehaviour<IgGame>.isInstantiated && IgSingletonMonoBehaviour<IgGame>.i.IsMultiPlayer)
			{
                deathCountdown = -1;
			}
            else if (deathCountdown > 0)
			{
                // Ranks this body first among the resurrectable bodies in its cell.
                ChangeResurrectPriority(true);
			}
            else
			{
                remove = true;
			}
        }
        dieReason = reason;

		IgSingletonMonoBehaviour<IgGame>.instance.OnUnitDie(this, skill, reason);

		processDeath = true;
        StartCoroutine(PlayDead(fast, remove));
	}

	/// <summary>
	/// Drops this unit's resurrect rank (shifting others in the cell), clears tasks, countdown and
	/// the Phoenix flag, sets health and AP, clears the secondary B cooldown (and secondary A when
	/// asked), rebuilds the movement graph, restores body, shadow, collider and idle state, removes
	/// the blood spot, announces its cell again, handles drop objects there, and blinks the body.
	/// </summary>
	public void Resurrect(int hp, int ap, bool removeAllSkillCooldown)
	{
        ChangeResurrectPriority(false);
        taskQueue.Clear();
		deathCountdown = -1;
		resurrectByPhoenix = false;
		health = hp;
		dieReason = DieReason.Unknown;
		visualHealth = health;
		SetupActionPoints(ap);
		IgSingletonMonoBehaviour<IgCombat>.i.RemoveSkillCooldown(parms.secondaryB);
        if (removeAllSkillCooldown)
            IgSingletonMonoBehaviour<IgCombat>.i.RemoveSkillCooldown(parms.secondaryA);
        IgSingletonMonoBehaviour<IgGame>.i.UpdateMovementGraph();

		resources.bodyResources.transform.localPosition = Vector3.zero;
		IgUtils.SetRenderableRecursively(resources.bodyResources, true);
		animator.ForceState(IgUnitAnimator.State.Idle, IgUnitAnimator.AimSide.None);

		resources.EnableShadow(true);
		resources.EnableCollider(true);
		
		bloodSpotCreated = false;
		bloodSpotState = null;
		if (bloodSpot)
			Destroy(bloodSpot);
		
		// prevCoord is set first, so the event reports the same cell as both previous and new.
		prevCoord = coord;
		SendUnitInCellEvent();

        IgSingletonMonoBehaviour<IgCombat>.i.ProcessDropObjectsContact(this, coord, true);
        IgSingletonMonoBehaviour<IgCombat>.i.ClearSelectedCells();

        ShowStateUI(true);
        IgSingletonMonoBehaviour<IgCombatUI>.i.UpdateDeadBodyFX();

        StartCoroutine(ResurrectUnfade());
    }

	/// <summary>
	/// Five blinks between fade values 0.3 and 1.0, 0.4 s each, 2 s in total.
	/// </summary>
	IEnumerator ResurrectUnfade()
	{
		for (int i = 0; i < 5; i++)
		{
			Fade(0.3f, 0.1f);
			yield return new WaitForSeconds(0.2f);
			Fade(1.0f, 0.1f);
			yield return new WaitForSeconds(0.2f);
		}
	}

    /// <summary>
    /// Keeps the ranks of dead bodies in one cell ordered by recency. On death every other ranked
    /// body there moves one rank back and this unit takes rank 1; on resurrection they move forward
    /// and this unit drops to 0. Example: A dies (A=1), B dies in the same cell (A=2, B=1), B is
    /// resurrected (A=1, B=0).
    /// </summary>
    void ChangeResurrectPriority(bool die)
    {
        foreach (IgUnit unit in units)
        {
            if (unit.alive)
                continue;
            if (unit.resurrectPriority == 0)
                continue;
            if (unit.coord != coord)
                continue;

            if (!die)
                unit.resurrectPriority--;
            else
                unit.resurrectPriority++;
        }
        resurrectPriority = (!die) ? 0 : 1;

        IgSingletonMonoBehaviour<IgCombat>.i.UpdateFading(new IgCoord[] { coord });
    }

    public void SetResurrectPriority(int r)
    {
        resurrectPriority = r;
    }

    /// <summary>
    /// Only player-team units play the long death, unless their stat sets no_long_death.
    /// </summary>
    public bool needLongDeath
    {
        get
        {
            return originalTeam.isPlayerTeam && parms != null && !parms.raw.no_long_death;
        }
    }

	/// <summary>
	/// Waits for the unit to go idle unless fast, plays the death animation, drops loot at once for
	/// non-buriable units that are not maxi-bosses, waits for the animation to end, then creates
	/// the blood spot, turns off shadow and collider, and buries the body if OnDie asked for it or
	/// if it cannot be resurrected while a resurrectable unit shares its cell.
	/// </summary>
	IEnumerator PlayDead(bool fast, bool bury)
	{
		while (!fast && !isIdle)
			yield return null;

		animator.PlayDead(needLongDeath, fast);

		if (needBloodSpot)
			bloodSpotCreated = true;

		if (parms.raw.no_bury && !isMaxiBoss)
			PickupLoot(null);

		while (animator.IsPlayingDead())
			yield return null;

		// Skipped when a saved state shows the spot was already made.
		if (bloodSpotCreated && bloodSpotState == null)
			CreateBloodSpot(false);

		resources.EnableShadow(false);
		resources.EnableCollider(false);

		if (bury || (!canResurrect &&
				IgSingletonMonoBehaviour<IgGame>.i.FindResurrectUnitInCell(coord) != null))
			BuryDeadBody(null);

		IgSingletonMonoBehaviour<IgCombatUI>.i.UpdateDeadBodyFX();

		processDeath = false;
	}

	/// <summary>
	/// Picks a random child variant of the blood plane prefab, centers it under a spine or neck
	/// bone at the unit's ground height, adds a random yaw, and stores the position in the unit's
	/// local space. Null if the prefab cannot be loaded as a GameObject.
	/// </summary>
	IgUnitBloodSpotState? CreateBloodSpotState()
	{
		UnityEngine.Object prefab = IgSingletonClassic<IgResources>.i.Load(resourceFXBloodPlane);
		if (prefab == null)
			return null;

		GameObject go = prefab as GameObject;
		if (go == null)
			return null;
		
		IgUnitBloodSpotState state;

		int childCount = Util.ChildCount(go.transform);
		state.variant = UnityEngine.Random.Range(0, childCount);
		state.position = go.transform.position;
		state.angles = go.transform.eulerAngles;

		Transform bone = null;
		// Integer Random.Range excludes the upper bound, so only the first two bones can be picked
		// at random; if that bone is missing, the loop tries every bone in order.
		int extra_bone = UnityEngine.Random.Range(0, bloodSpotBones.Length - 1);
		bone = IgUtils.FindTransform(bloodSpotBones[extra_bone], transform);

		for (int i = 0; i < bloodSpotBones.Length && bone == null; i++)
		{
			bone = IgUtils.FindTransform(bloodSpotBones[i], transform);
		}

		// The prefab's own position acts as an offset from the chosen point.
		if (bone)
			state.position += new Vector3(bone.position.x, transform.position.y, bone.position.z);
		else
			state.position += transform.position;

		state.angles += new Vector3(0, UnityEngine.Random.Range(0.0f, 360.0f), 0);
		state.position = gameObject.transform.InverseTransformPoint(state.position);

		return state;
	}

	public void CreateBloodSpot()
	{
		CreateBloodSpot(false);
	}

	/// <summary>
	/// Does nothing if the spot exists. Uses the saved state when present, so a loaded game shows
	/// the same variant and placement; only the chosen child stays active, and with noAnimaition
	/// its animation is set to its end.
	/// </summary>
	public void CreateBloodSpot(bool noAnimaition)
	{
		if (bloodSpot)
			return;

		bloodSpot = IgUtils.InstantiatePrefab(resourceFXBloodPlane, "bloodSpot");
		
		if (bloodSpot == null)
			return;
		
		if (bloodSpotState == null)
			bloodSpotState = CreateBloodSpotState();

		if (bloodSpotState == null)
			return;

		bloodSpot.transform.position = bloodSpotState.Value.position;
		bloodSpot.transform.eulerAngles = bloodSpotState.Value.angles;
		Radical.SetParentRadical(bloodSpot, gameObject);
		
		int childcount = Util.ChildCount(bloodSpot.transform);
		for (int i = 0; i < childcount; ++i)
		{
			GameObject go = bloodSpot.transform.GetChild(i).gameObject;
			if (i != bloodSpotState.Value.variant)
				Util.SetActiveRecursivelySafe(go, false);
			else if (noAnimaition && go.animation)
				IgUtils.SetEndOfAnimation(go);
		}
	}

	public bool BuryDeadBody()
	{
		return BuryDeadBody(null);
	}

	public bool BuryDeadBody(IgUnit gravedigger)
	{
		return BuryDeadBody(gravedigger, false, false);
	}

    /// <summary>
    /// Returns false for bodies already buried. A body that needs burial and is not resurrectable
    /// (or forceForResurrectable is set) is marked buried, loses its rank and countdown, optionally
    /// announces the burial when it still had a countdown, and gets a bury task. In every other
    /// case only the loot is picked up.
    /// </summary>
    public bool BuryDeadBody(IgUnit gravedigger, bool forceForResurrectable, bool sendMessage)
	{
		if (isBuried)
			return false;

		if (isBuryNeed)
		{
			if (!canResurrect || forceForResurrectable)
			{
				deadBodyFaded = true;
				resurrectPriority = 0;

                // Read before the next step clears the countdown.
                bool sendPhoenixMessage = sendMessage && _deathCountdown > 0;

				_deathCountdown = -1;

                // NOTE: FireGameEvent can destroy current unit
                if (sendPhoenixMessage)
                {
					IgGameEvent.Bury e = new IgGameEvent.Bury();
					e.unit = this;
					IgGameEventDispatcher.Fire(e);
                }

				taskQueue.AddTask(new IgAiTaskBury(this, gravedigger));
				IgSingletonMonoBehaviour<IgCombatUI>.i.UpdateDeadBodyFX();
				return true;
			}
		}
		
		PickupLoot(gravedigger);
		
		return false;
	}
	
	/// <summary>
	/// Called when burial completes; stops Update from queuing another bury task.
	/// </summary>
	public void BuryFinished()
	{
		isBuryFinished = true;
        IgSingletonMonoBehaviour<IgCombat>.i.UpdateFading(new IgCoord[] { coord });
	}

	/// <summary>
	/// Returns 0, 1 or 2 for the primary, secondary A and secondary B instances; other skills map
	/// by their type, and null gives -1.
	/// </summary>
	public int GetSkillResourceIndex(IgSkill skill)
	{
		if (skill == parms.primary)
			return 0;
		if (skill == parms.secondaryA)
			return 1;
		if (skill == parms.secondaryB)
			return 2;

        if (skill != null)
			return GetSkillResourceIndex(skill.type);

		return -1;
	}

	/// <summary>
	/// Types without a slot, or whose slot is empty, fall back to 0.
	/// </summary>
	int GetSkillResourceIndex(IgSkill.Type st)
	{
		if (parms.primary != null && st == IgSkill.Type.Primary)
			return 0;
		if (parms.secondaryA != null && st == IgSkill.Type.SecondaryA)
			return 1;
		if (parms.secondaryB != null && st == IgSkill.Type.SecondaryB)
			return 2;
	
		return 0;
	}

	/// <summary>
	/// Falls back to the unit's own position when the body has no such anchor; GetAnchorTransform
	/// returns null instead.
	/// </summary>
	public Vector3 GetAnchorPosition(IgUnitResources.Anchor anchor)
	{
		GameObject go = resources.GetAnchor(anchor);
		if (go != null)
			return go.transform.position;
		else
			return transform.position;
	}

	public Transform GetAnchorTransform(IgUnitResources.Anchor anchor)
	{
		GameObject go = resources.GetAnchor(anchor);
		if (go != null)
			return go.transform;
		else
			return null;
	}

	/// <summary>
	/// A zero-size box at the unit's position when the body has no collider.
	/// </summary>
	public Bounds LogicBounds()
	{
		if (body.collider != null)
			return body.collider.bounds;
		else
			return new Bounds(position, Vector3.zero);
	}
	
	/// <summary>
	/// Marks the skill slot active on resources by its type value; OnSkillUseFinish resets it to 0.
	/// </summary>
	public void OnSkillUseStart(IgSkill skill, float duration)
	{	
		resources.SetActiveSkill((int)skill.type);
	}
	
	/// <summary>
	/// Ending a primary use finishes effects marked to end after the primary; a range upgrade skill
	/// finishes effects marked finishByRanger. Matches are copied to arrays before they are
	/// finished.
	/// </summary>
	public void OnSkillUseFinish(IgSkill skill)
	{
		resources.SetActiveSkill(0);
		
		if (skill.type == IgSkill.Type.Primary)
		{
			var skillEffects = IgSingletonMonoBehaviour<IgCombat>.i.GetSkillEffects(this);
			var effects = skillEffects.Where(e => e.skill.finishAfterPrimary).ToArray();
			foreach (var e in effects)
			{
				IgSingletonMonoBehaviour<IgCombat>.i.FinishSkillEffect(e);
			}
		}
		
		if (skill.raw.range_upgrade)
		{
			var skillEffects = IgSingletonMonoBehaviour<IgCombat>.i.GetSkillEffects(this);
			var effects = skillEffects.Where(e => e.skill.finishByRanger).ToArray();
			
			foreach (var e in effects)
			{
				IgSingletonMonoBehaviour<IgCombat>.i.FinishSkillEffect(e);
			}
		}
	}

	/// <summary>
	/// Slot names used as zone keys; other skill types use their id.
	/// </summary>
	private string GetSkillCustomZoneName(IgSkill sk)
	{
		switch (sk.type)
		{
			case IgSkill.Type.Primary:		return "primary";
			case IgSkill.Type.SecondaryA:	return "secondarya";
			case IgSkill.Type.SecondaryB:	return "secondaryb";
			case IgSkill.Type.Mortal:		return "mortal";
			default:						return sk.id;
		}
	}

    /// <summary>
    /// Looks up by skill id first, then by slot name; the skill must belong to this unit.
    /// </summary>
    public IgZone GetSkillCustomZone(IgSkill sk)
    {
        IgUtils.Assert(sk.owner == this);
		
		IgZone zone = GetSkillCustomZone(sk.id);
		if (zone == null)
			zone = GetSkillCustomZone(GetSkillCustomZoneName(sk));
		
		return zone;
    }
	
	/// <summary>
	/// Matches ignoring case; null when there are no zones or no match.
	/// </summary>
	public IgZone GetSkillCustomZone(string skillId)
	{
		if (skillZones == null || skillZones.Length == 0)
			return null;
		
		SkillZone result = Array.Find(skillZones, (x) => x.skillId.Equals(skillId, StringComparison.InvariantCultureIgnoreCase));
		return result == null ? null : result.zone;
	}

	public void SetSkillCustomZone(IgSkill sk, IgZone zone)
	{
        IgUtils.Assert(sk.owner == this);
		
		SetSkillCustomZone(GetSkillCustomZoneName(sk), zone);
	}
	
    /// <summary>
    /// Updates an existing entry in place, even to null; a new entry is added only for a non-null
    /// zone.
    /// </summary>
    public void SetSkillCustomZone(string skillId, IgZone zone)
    {
		SkillZone result = Array.Find(skillZones, (x) => x.skillId.Equals(skillId, StringComparison.InvariantCultureIgnoreCase));
		if (result != null)
		{
			result.zone = zone;
		}
		else if (zone != null)
		{
			IgUtils.ArrayAppend(ref skillZones, new SkillZone { skillId = skillId, zone = zone });
		}
	}
	
	/// <summary>
	/// A top-level gunlayer effect (one without a parent) that lists this unit among its targets.
	/// FindGunlayerEffectSkill looks instead for the child effect owned by the gunner.
	/// </summary>
	private bool IsGunlayerTarget(IgCombat.SkillEffect skillEffect)
	{
		return skillEffect != null &&
			   skillEffect.skill != null &&
			   skillEffect.skill.isGunlayer &&
			   skillEffect.skill.parent == null &&
			   IgUtils.ArrayContains(skillEffect.targets, this);
	}
	
	public bool IsGunlayerTarget()
	{
		if (skillEffectChanges == null)
			return false;
		return skillEffectChanges.Any(e => IsGunlayerTarget(e.skillEffect));
	}

	public bool IsGunlayer()
	{
        return FindGunlayerEffectSkill() != null;
	}

	/// <summary>
	/// The effect of this unit's own gunlayer child skill, or null if it has none.
	/// </summary>
	public IgCombat.SkillEffect FindGunlayerEffectSkill()
	{
		if (skillEffectChanges == null)
			return null;

		var changes = skillEffectChanges.FirstOrDefault(e => e.skillEffect != null && e.skillEffect.skill != null && e.skillEffect.skill.isGunlayer && e.skillEffect.skill.parent != null && e.skillEffect.skill.owner == this);
		if (changes == null)
			return null;

		return changes.skillEffect;
	}

	/// <summary>
	/// Negative pierce adds armor, capped so stateArmor does not pass 9: pierce -3 at armor 7 adds
	/// 2. Gunlayer targets and ammunition effects get no armor here. Unless the effect is
	/// ammunition, an armor change event is sent, and for a gunlayer target it reports minus the
	/// whole armor, since actualArmor becomes 0.
	/// </summary>
	public void AddSkillEffectChanges(IgCombat.SkillEffect skillEffect)
	{
		SkillEffectChanges c = new SkillEffectChanges();
		c.skillEffect = skillEffect;
		c.armorAdd = 0;

		if (skillEffect.skill.pierce < 0 && !isArmorFixed && !skillEffect.skill.ammunitionEffect)
		{
			c.armorAdd = Mathf.Min(-skillEffect.skill.pierce, 9 - stateArmor);
			stateArmor += c.armorAdd;
		}

		int armorDelta = c.armorAdd;

		if (IsGunlayerTarget(skillEffect))
			armorDelta = -stateArmor;

		if (armorDelta != 0 && !skillEffect.skill.IsAmmunitionEffect())
			IgSingletonMonoBehaviour<IgCombat>.i.SendChangeUnitPointsEvent(this, armorDelta, IgUnit.ChangePoints.Armor);

		// The entry is stored only when it adds armor, is a gunlayer effect, or changes damage,
		// use cost or cooldown; other effects leave no entry.
		if (c.armorAdd != 0 ||
			c.skillEffect.skill.isGunlayer ||
			c.skillEffect.skill.targetDamageChange != IgExpression.zero ||
			c.skillEffect.skill.splashDamageChange != IgExpression.zero ||
			c.skillEffect.skill.raw.use_cost_change != IgExpression.zero ||
			c.skillEffect.skill.raw.cooldown_change != IgExpression.zero)
		{
			IgUtils.ArrayAppend(ref skillEffectChanges, c);
			mTag++;
		}

		CheckArmor();
	}

	/// <summary>
	/// Takes back the armor that entry added; effects that were never stored are ignored.
	/// </summary>
	public void RemoveSkillEffectChanges(IgCombat.SkillEffect skillEffect)
	{
		if (skillEffectChanges == null)
			return;

		int index = Array.FindIndex(skillEffectChanges, i => i.skillEffect == skillEffect);

		if (index < 0)
			return;

		SkillEffectChanges change = skillEffectChanges[index];
		IgUtils.ArrayRemoveAt(ref skillEffectChanges, index);
		mTag++;

		stateArmor -= change.armorAdd;
		CheckArmor();
	}

	/// <summary>
	/// Adds armor not tied to an effect into the single null-effect entry, creating it on first
	/// use, capped at 9: at armor 8 a request for 3 adds 1. Returns the amount added, or 0 while a
	/// gunlayer fixes the armor.
	/// </summary>
	public int AddAdditionalArmor(int amount)
	{
		if (isArmorFixed)
			return 0;

		int add = Mathf.Min(amount, 9 - stateArmor);
		if (add == 0)
			return 0;

		int index = skillEffectChanges == null ? -1 : Array.FindIndex(skillEffectChanges, i => i.skillEffect == null);
		if (index < 0)
			index = IgUtils.ArrayAppend(ref skillEffectChanges, new SkillEffectChanges { skillEffect = null, armorAdd = 0 });
		skillEffectChanges[index].armorAdd += add;
		stateArmor += add;

		CheckArmor();
		return add;
	}

	/// <summary>
	/// Takes up to amount from the entries, soonest-expiring effects first and the null-effect
	/// entry last, and returns how much was taken. Example: entries holding 2 (expiring first) and
	/// 3 with amount 4 give up 2 and 2. Sorting a copy of the array leaves the stored order as it
	/// was.
	/// </summary>
	public int RemoveAdditinalArmor(int amount)
	{
		if (amount <= 0)
			return 0;

		if (skillEffectChanges == null)
			return 0;

		int result = 0;

		SkillEffectChanges[] cs = (SkillEffectChanges[])skillEffectChanges.Clone();
		
		Array.Sort(cs, new SkillEffectChangesComparer());

		for (int i = 0; i < cs.Length; i++)
		{
			int removed = cs[i].armorAdd;

			if (removed == 0)
				continue;

			int toRemove = Mathf.Min(removed, amount - result);
			cs[i].armorAdd -= toRemove;
			result += toRemove;

			if (result == amount)
				break;
		}

		return result;
	}

	public int GetAdditinalArmor()
	{
		if (skillEffectChanges == null)
			return 0;

		return skillEffectChanges.Select(e => e.armorAdd).Sum();
	}

	/// <summary>
	/// Only logs warnings; nothing is corrected.
	/// </summary>
	public void CheckArmor()
	{
		if (stateArmor > 9)
			IgMain.W("State armor is more than 9");

		int additionalArmor = GetAdditinalArmor();

		if (additionalArmor < 0)
			IgMain.W("Additional armor is negative");

		if (baseArmor > maxArmor)
			IgMain.W("Base armor is more than max armor");
	}

	/// <summary>
	/// Evaluates the expressions in order. Each sees the named variable as the original value plus
	/// the changes so far (other variables read 0) and adds its rounded result. Example: val 10 and
	/// two expressions each giving half the variable: the first sees 10 and adds 5, the second sees
	/// 15 and adds 8 (7.5 rounds to even), so the result is 23.
	/// </summary>
	public static int CalculateExpressionChangeByEffects(int val, string name, IEnumerable<IgExpression> expressions)
	{
		if (expressions == null)
			return val;

		int change = 0;

		foreach (IgExpression expression in expressions)
		{
			float VariablesDelegate(string variableName)
			{
			    // Only the variable name is lowercased, so name must be passed in lowercase.
			    return variableName.ToLower() == name ? val + change : 0;
			}

			change += Mathf.RoundToInt(expression.Evaluate(VariablesDelegate));
		}

		return val + change;
	}

	public static int CalculateExpressionChangeByEffects(int val, string name, IgExpression expression)
	{
		return CalculateExpressionChangeByEffects(val, name, new IgExpression[] { expression });
	}

	/// <summary>
	/// True when effects other than ammunition raise the primary target damage above its base
	/// value.
	/// </summary>
	public bool CheckAdditionalTargetDamageWithoutAmmo()
	{
		if (parms.primary == null)
			return false;

		return ChangeTargetDamageByEffects(parms.primary.target_damage, IgSkill.Type.Primary, false) > parms.primary.target_damage;
	}

	public bool CheckAdditionalSplashDamageWithoutAmmo()
	{
		if (parms.primary == null)
			return false;

		return ChangeSplashDamageByEffects(parms.primary.splash_damage, IgSkill.Type.Primary, false) > parms.primary.splash_damage;
	}

	public int ChangeTargetDamageByEffects(int val, IgSkill.Type t, bool withAmm = true)
	{
		return ChangeDamageByEffects(val, false, t, withAmm);
	}

	public int ChangeSplashDamageByEffects(int val, IgSkill.Type t, bool withAmm = true)
	{
		return ChangeDamageByEffects(val, true, t, withAmm);
	}

	/// <summary>
	/// Picks the target or splash variable name and each effect's matching change expression; with
	/// no matching effects val is returned as is.
	/// </summary>
	public int ChangeDamageByEffects(int val, bool splash, IgSkill.Type t, bool withAmm = true)
	{
		IgCombat.SkillEffect[] effs = GetChangeDamageEffects(splash, t, withAmm);
		if (effs == null || effs.Length == 0)
			return val;
        string name = splash ? "splash_damage" : "target_damage";
        return CalculateExpressionChangeByEffects(val, name, effs.Select(e => e.skill.GetDamageChangeExpression(!splash)));
	}

	/// <summary>
	/// Other, mortal and bonus skills get none. Secondary A and B count only ammunition for their
	/// own slot, and only with withAmm. Primary, and any unlisted type, counts effects not from
	/// ammunition plus weapon ammunition when withAmm. Null-effect armor entries are skipped.
	/// </summary>
	public IgCombat.SkillEffect[] GetChangeDamageEffects(bool splash, IgSkill.Type t, bool withAmm)
	{
		if (skillEffectChanges == null)
			return null;

		switch (t)
		{
			case IgSkill.Type.Other:
			case IgSkill.Type.Mortal:
			case IgSkill.Type.Bonus:
				return null;

			case IgSkill.Type.SecondaryA:
			{
				if (!withAmm)
					return null;

				var changes = skillEffectChanges.Where(e => e.skillEffect != null && e.skillEffect.skill.ammoSkill == IgDatabase.Ammunition.AmmunitionType.WEAPON_SA && e.skillEffect.skill.HasDamageChangeExpression(!splash));
				return changes.Select(e => e.skillEffect).ToArray();
			}

			case IgSkill.Type.SecondaryB:
			{
				if (!withAmm)
					return null;

				var changes = skillEffectChanges.Where(e => e.skillEffect != null && e.skillEffect.skill.ammoSkill == IgDatabase.Ammunition.AmmunitionType.WEAPON_SB && e.skillEffect.skill.HasDamageChangeExpression(!splash));
				return changes.Select(e => e.skillEffect).ToArray();
			}

			default:
			case IgSkill.Type.Primary:
			{
				var changes = skillEffectChanges.Where(e => e.skillEffect != null && (e.skillEffect.skill.ammoSkill == null || (withAmm && e.skillEffect.skill.ammoSkill == IgDatabase.Ammunition.AmmunitionType.WEAPON)) && e.skillEffect.skill.HasDamageChangeExpression(!splash));
				return changes.Select(e => e.skillEffect).ToArray();
			}
		}
	}

	/// <summary>
	/// Only the primary skill's cost is changed; entries without an effect, or with a zero
	/// expression, are left out.
	/// </summary>
	public int ChangeUseCostByEffects(int val, IgSkill.Type type)
	{
		if (skillEffectChanges == null)
			return val;

		if (type != IgSkill.Type.Primary)
			return val;

		return CalculateExpressionChangeByEffects(val,  "use_cost", skillEffectChanges.Select(e => e.skillEffect == null ? IgExpression.zero : e.skillEffect.skill.raw.use_cost_change).Where(e => e != IgExpression.zero));
	}

	/// <summary>
	/// Same as the use cost change but for cooldowns of any skill type.
	/// </summary>
	public int ChangeCooldownByEffects(int val)
	{
		if (skillEffectChanges == null)
			return val;

		return CalculateExpressionChangeByEffects(val, "cooldown", skillEffectChanges.Select(e => e.skillEffect == null ? IgExpression.zero : e.skillEffect.skill.raw.cooldown_change).Where(e => e != IgExpression.zero));
	}

	/// <summary>
	/// Consumes the shared flag: true once after any perception change, then false until the next
	/// one.
	/// </summary>
	public static bool CheckOneOfUnitsChange()
	{
		if (!oneOfUnitsChange)
			return false;
		
		oneOfUnitsChange = false;
		
		return true;
	}

	/// <summary>
	/// Indexes at or past the slot count are ignored; the params items are rebuilt after the
	/// change.
	/// </summary>
	public void SetItem(string _name, int index)
	{
        int count = desc.ItemsCount;

        if (index >= count)
            return;

        desc.ResizeItems();
        desc.items[index] = _name;

		parms.UpdateItems(this);
	}

	public void RemoveAllItems()
	{
		desc.items = new string[0];
		parms.items = new IgSkill[0];
	}

	[SaveGameSerialize]
	public struct SkillFX
	{
		public IgSkill skill;
		public string name;
	}

	/// <summary>
	/// Only continuous effects are recorded, so only they come back after loading.
	/// </summary>
	public void AddSkillFX(IgSkill skill, string fx)
	{
		resources.OnSkillEffectAdd(skill, fx);

		if (skill.isContinuous)
			IgUtils.ArrayAppend(ref skillFX, new SkillFX() { skill = skill, name = fx });
	}

	/// <summary>
	/// Removes the first record for the skill and its visual; skills without a record are ignored.
	/// </summary>
	public void RemoveSkillFX(IgSkill skill)
	{
		if (skillFX == null)
			return;

		int i = Array.FindIndex(skillFX, fx => fx.skill == skill);
		if (i < 0)
			return;

		IgUtils.ArrayRemoveAt(ref skillFX, i);
		resources.OnSkillEffectRemove(skill);
	}

	/// <summary>
	/// Objects of recorded effects that resources still finds; missing ones are skipped.
	/// </summary>
	public List<GameObject> GetSkillFX()
	{
		List<GameObject> result = new List<GameObject>();
		
		if (skillFX == null)
			return result;

		foreach (var sfx in skillFX)
		{
			GameObject go = resources.FindSkillFXObject(sfx.skill);
			if (go != null)
				result.Add(go);
		}
		
		return result;
	}

	/// <summary>
	/// False for an invalid cell or the unit's own cell. True if any skill or item can be used on a
	/// cell, or combat reports an attackable object there.
	/// </summary>
	public bool CanAttackTargetCellSkill(IgCoord cellCoord)
	{
		if (!cellCoord.isValid)
			return false;
		
		if (cellCoord == coord)
			return false;

		foreach (var skill in parms.skills)
			if (skill != null && skill.useOnCell)
				return true;
		
		foreach (var item in parms.items)
			if (item != null && item.useOnCell)
				return true;

        if (IgSingletonMonoBehaviour<IgCombat>.i.CanAttackObjectInCell(cellCoord))
            return true;

		return false;
	}

	public bool isDeny(IgSkill skill)
	{
		return isImmune(skill) || isOtherSkillsDeny(skill);
	}

	public bool isImmune(IgSkill skill)
	{
		return IgUtils.ArrayContainsIf(parms.raw.immuneSkills, obj => obj.skill == skill.raw);
	}

	public bool isImmune(string skill)
	{
		return IgUtils.ArrayContainsIf(parms.raw.immuneSkills, obj => obj.skill.id == skill);
	}

	/// <summary>
	/// Denied when any effect already on the unit is set in the database as unable to coexist with
	/// the skill.
	/// </summary>
	public bool isOtherSkillsDeny(IgSkill skill)
	{
		foreach (IgCombat.SkillEffect sk in IgSingletonMonoBehaviour<IgCombat>.instance.GetSkillEffects(this))
			if (IgSingletonClassic<IgDatabase>.i.CheckSkillsCoexistence(skill.name, sk.skill.name) == IgDatabase.SkillsCoexistenceMode.Deny)
				return true;
		return false;
	}

    /// <summary>
    /// True when the unit can take a step or can afford any skill that is not in cooldown.
    /// </summary>
    public bool CanAct()
    {
        if (ap >= moveCost)
            return true;
        foreach ( IgSkill sk in parms.skills )
        {
            if (sk == null)
                continue;
            if (IgSingletonMonoBehaviour<IgCombat>.i.IsSkillInCooldown(sk))
                continue;
            if (ap >= sk.actualUseCost)
                return true;
        }
        return false;
    }

	public bool OccupyCell(IgCoord cell)
	{
		return unitZone == null ? coord == cell : unitZone.Check(cell);
	}

	/// <summary>
	/// Object name, then class and uuid when they are known.
	/// </summary>
	public override string ToString()
	{
		StringBuilder sb = new StringBuilder(name, 64);

		if (parms != null && parms.raw != null)
			sb.Append(" (").Append(parms.raw.clas.ToString()).Append(")");

		if (!string.IsNullOrEmpty(uuid))
			sb.Append(" [").Append(uuid).Append("]");

		return sb.ToString();
	}

    /// <summary>
    /// coord is only refreshed when a grid exists.
    /// </summary>
    public void SetupPosition(Vector3 pos)
    {
        transform.position = pos;
        if (IgSingletonMonoBehaviour<IgGrid>.isInstantiated)
            coord = new IgCoord(IgSingletonMonoBehaviour<IgGrid>.instance.RemapToCellId(pos));
    }

	/// <summary>
	/// Snaps to the graph node at the point if there is one; otherwise the point is used as is.
	/// </summary>
	public void SetupPositionAligned(Vector3 pos)
	{
        int gnodeIndex = IgSingletonMonoBehaviour<IgGame>.i.graph.FindNodeIndexAt(pos);
		SetupPosition(gnodeIndex >= 0 ? IgSingletonMonoBehaviour<IgGame>.i.graph.GetNodePosition(gnodeIndex) : pos);
	}

	/// <summary>
	/// Also rebuilds the movement graph, which needs the game instance.
	/// </summary>
	public void SetupPositionCoord(IgCoord pos)
	{
		coord = pos;
		if (IgSingletonMonoBehaviour<IgGrid>.isInstantiated)
			transform.position = IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenterWithHeight(pos);
		IgSingletonMonoBehaviour<IgGame>.i.UpdateMovementGraph();
	}
	
	/// <summary>
	/// Moves only the transform; coord is left to OnNodeEnter or Update.
	/// </summary>
	public void MoveUnit(Vector3 pos)
	{
		transform.position = pos;
	}

	/// <summary>
	/// Returns whether the cell actually changed.
	/// </summary>
	public bool OnNodeEnter(IgCoord pos)
	{
		if (pos != coord)
		{
			coord = pos;
			return true;
		}
		else
			return false;
	}

	/// <summary>
	/// Reports the first extra return-fire effect and whether it comes from an item;
	/// SpendAdditionalReturnFire finishes that same first effect.
	/// </summary>
	public bool CheckAdditionalReturnFire(out bool byItem)
	{
		byItem = false;

		foreach (IgCombat.SkillEffect skillEffect in IgSingletonMonoBehaviour<IgCombat>.i.GetSkillEffects(this))
		{
			if (skillEffect.skill.isAdditionalReturnFire)
			{
				byItem = skillEffect.skill.raw.item;
				return true;
			}
		}

		return false;
	}

	public void SpendAdditionalReturnFire()
	{
		foreach (IgCombat.SkillEffect skillEffect in IgSingletonMonoBehaviour<IgCombat>.i.GetSkillEffects(this))
		{
			if (skillEffect.skill.isAdditionalReturnFire)
			{
				IgSingletonMonoBehaviour<IgCombat>.i.FinishSkillEffect(skillEffect);
				return;
			}
		}
	}

	/// <summary>
	/// Fires the pickup event, then drops the loot at the loot anchor or the cell center; clearing
	/// loot makes later calls do nothing.
	/// </summary>
	public void PickupLoot(IgUnit gravedigger)
	{
		if (loot != null)
		{
			IgGameEventDispatcher.Fire(new IgGameEvent.PickupLoot(loot, this, gravedigger));
			GameObject lootPoint = resources.GetAnchor(IgUnitResources.Anchor.Loot);
			Vector3 pos = lootPoint != null ? lootPoint.transform.position : IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenterWithHeight(coord);
			loot.Pickup(pos, gravedigger);
			loot = null;
		}
	}

	/// <summary>
	/// armorAdd is the armor this entry added to stateArmor and takes back when the entry is
	/// removed.
	/// </summary>
	[SaveGameSerialize]
	class SkillEffectChanges
	{
		public int armorAdd;
		public IgCombat.SkillEffect skillEffect;
	}

	/// <summary>
	/// An integer that moves linearly from start to end over period seconds after a delay; onDelay
	/// runs once when the delay has passed. Example: 10 to 4 over 1 s with no delay gives 10 +
	/// floor(-1.5) = 8 after 0.25 s, 7 after 0.5 s, and 4 from 1 s on.
	/// </summary>
	class SmoothValueChange
	{
		int value;
		int startValue;
		int endValue;
		float period;
		float elapsed;
		float delay;
		Action onDelay;

		public SmoothValueChange(int s, int e, float t, float d, Action ond)
		{
			onDelay = ond;
			delay = d;
			elapsed = 0.0f;
			period = t;
			value = startValue = s;
			endValue = e;
		}

		public int GetValue()
		{
			return value;
		}

		/// <summary>
		/// Returns false once the end value is reached, which tells Update to drop the animation.
		/// </summary>
		public bool Update(float time)
		{
			elapsed += time;
			if (elapsed < delay)
				return true;

			if (onDelay != null)
			{
				onDelay();
				onDelay = null;
			}

			float passed = elapsed - delay;
			if (passed >= period)
			{
				value = endValue;
				return false;
			}

			value = startValue + Mathf.FloorToInt((endValue - startValue) * passed / period);
			return true;
		}
	}

	[Serializable]
	[SaveGameSerialize]
	public class SkillZone
	{
		public string skillId;
		public IgZone zone;
	}

	/// <summary>
	/// Orders by the effect's validUntilTick, earliest first; entries without an effect count as
	/// int.MaxValue and sort last.
	/// </summary>
	class SkillEffectChangesComparer : IComparer<SkillEffectChanges>
	{
		public int Compare(SkillEffectChanges a, SkillEffectChanges b)
		{
			int aTick = (a.skillEffect != null) ? a.skillEffect.validUntilTick : int.MaxValue;
			int bTick = (b.skillEffect != null) ? b.skillEffect.validUntilTick : int.MaxValue;

			if (aTick < bTick)
				return -1;

			if (aTick > bTick)
				return 1;

			return 0;
		}
	}

	/// <summary>
	/// Localization keys are built from the upper-cased stat id with a fixed prefix.
	/// </summary>
	public static IgLocalizationTag GetNameTag(string statId)
	{
		return new IgLocalizationTag("NAME_" + statId.ToUpper());
	}
	
	public static IgLocalizationTag GetDescriptionTag(string statId)
	{
		return new IgLocalizationTag("DESC_" + statId.ToUpper());
	}
	
	public static IgLocalizationTag GetDamageNameTag(string statId)
	{
		return new IgLocalizationTag("NAME_DAMAGE_" + statId.ToUpper());
	}
	
	public static IgLocalizationTag GetDamageDescTag(string statId)
	{
		return new IgLocalizationTag("DESC_DAMAGE_" + statId.ToUpper());
	}

    /// <summary>
    /// Blocks the skill slots that the mission state disables; a null state unblocks all three.
    /// </summary>
    public void SetMissionCharacterState(IgDatabase.Mission.CharacterState s)
    {
        if (parms.primary != null)
            parms.primary.isBlocked = (s != null) ? !s.Primary : false;
        if (parms.secondaryA != null)
            parms.secondaryA.isBlocked = (s != null) ? !s.SecondaryA : false;
        if (parms.secondaryB != null)
            parms.secondaryB.isBlocked = (s != null) ? !s.SecondaryB : false;
    }

    /// <summary>
    /// Only custom zones limit the target cell; with no zone defined any cell passes.
    /// </summary>
    public bool CheckSkillZone(IgSkill skill, IgCoord c)
    {
        if (skill.zone == IgSkill.Zone.Custom || skill.zone == IgSkill.Zone.Custom_Single)
        {
            IgZone customZone = GetSkillCustomZone(skill);
            if (customZone != null && !customZone.Check(c))
            {
                return false;
            }
        }
        return true;
    }

	/// <summary>
	/// Builds a unit outside the game: it hashes its stats, takes itself out of units, initializes
	/// at the origin with an ally or non-ally team by stat id, builds params (allies with zero
	/// upgrades, others through GetUpgrades) and fills its stats.
	/// </summary>
	public static IgUnit CreateTempUnit(string statId, IgUnitDesc _desc = null)
	{
		GameObject tempUnitObject = new GameObject("TempUnit");
		IgUnit tempUnit = tempUnitObject.AddComponent<IgUnit>();
		tempUnit.UpdateAnticheatHash();
		tempUnit.RemoveFromGame();

		IgUnitDesc desc = new IgUnitDesc();

		if (_desc == null)
		{
			desc.statId = statId;
			desc.ammunitions = IgUtils.ArrayClone(IgSingletonClassic<IgDatabase>.instance.GetDefaultAmmunition(statId));
		}
		else
		{
			desc = _desc;
		}

		tempUnit.Init(
			desc,
			new IgTeam(IgDatabase.IsUnitAlly(statId)),
			Vector3.zero,
			0.0f);
		tempUnit.UpdateParams(IgDatabase.IsUnitAlly(statId) ? IgUnitUpgrades.zero : null);
		tempUnit.OnDefaultStart();

		return tempUnit;
	}

	/// <summary>
	/// Read in Awake; false keeps the unit out of units from the start.
	/// </summary>
	public bool unitInGame = true;

	/// <summary>
	/// Anchors the tooltip at the balloon point, and shows none once the unit is completely dead.
	/// </summary>
	public IgTooltip.AnchorType TooltipAnchor(out Vector3 pt)
	{
		pt = GetAnchorPosition(IgUnitResources.Anchor.Balloon);
		return completelyDead ? IgTooltip.AnchorType.NONE : IgTooltip.AnchorType.WORLD;
	}

	/// <summary>
	/// Checks the hash on creation and reports a cheat on mismatch; Dispose stores a fresh hash, so
	/// wrapping a stat change in a using block keeps the stored hash in step.
	/// </summary>
	public class AnticheatUnitHashChecker : IDisposable
	{
        private IgUnit unit;

		public AnticheatUnitHashChecker(IgUnit unit)
		{
            this.unit = unit;
            if (!unit.AnticheatUnitHashCheck())
                IgPlayerProfile.i.ReportCheat(true);
		}

		public void Dispose()
		{
            unit.UpdateAnticheatHash();
		}
	}

	bool AnticheatUnitHashCheck()
	{
        return IgUtils.ArrayCompare(CalculateAnticheatHash(), hashCode, false);
	}

	/// <summary>
	/// MD5 over the byte forms of health, AP and armor, in that order; a change to any of them
	/// without UpdateAnticheatHash makes the next comparison fail.
	/// </summary>
	byte[] CalculateAnticheatHash()
    {
        MD5CryptoServiceProvider MD5 = new MD5CryptoServiceProvider();
        MemoryStream memoryStream = new MemoryStream();
        IgUtils.WriteBytesToStream(BitConverter.GetBytes(state.GetHealth()), memoryStream);
        IgUtils.WriteBytesToStream(BitConverter.GetBytes(state.GetAP()), memoryStream);
        IgUtils.WriteBytesToStream(BitConverter.GetBytes(state.GetArmor()), memoryStream);
        return MD5.ComputeHash(memoryStream.ToArray());
    }

	void UpdateAnticheatHash()
    {
        hashCode = CalculateAnticheatHash();
	}

	/// <summary>
	/// Item levels only matter in levels upgrade mode, where they must not exceed the unit's level.
	/// </summary>
	public bool CheckItemLevel(int itemLevel)
	{
		if (!IgUnitUpgradeHelper.levelsUpgradeMode)
			return true;
		return itemLevel <= parms.level;
	}

    /// <summary>
    /// Sets both original and current team once; asserts that neither was set before.
    /// </summary>
    public void SetupTeam(IgTeam t)
    {
        IgUtils.Assert(state.originalTeam == null && state.currentTeam == null && t != null);
        state.originalTeam = t;
        state.currentTeam = t;
    }

    /// <summary>
    /// Switches only the current team, so originalTeam and the checks based on it stay the same.
    /// </summary>
    public void ChangeTeam(IgTeam t)
    {
        IgUtils.Assert(state.originalTeam != null && state.currentTeam != null && t != null);
        if (t == state.currentTeam)
            return;
        state.currentTeam = t;
        mTag++;
    }

    public bool canPlayerControl
    {
        get
        {
            return !isTemporaryAI;
        }
    }

    public enum ChangePoints
    {
		Action,
		Health,
		ActionMajor,
		HealthMajor,
		Armor,
		Update,
		Cooldown,
		Damage,
		ReturnFire,
    }

	public delegate void ChangePointsEvent(IgUnit unit, int amount, IgUnit.ChangePoints type);

	public enum Class
	{
		Assault,
		Grenade,
		Machinegun,
		Scout,
		Sniper,
		Boss,
		Suicide,
		Medico,
		Everyman,
		Hostage,
		Console,
	}

	public enum DamageType
	{
		Bullet,
		Buckshot,
		Slash,
		Explosion,
	}

	public enum DieReason
	{
		Unknown,
		Attack,
		ReturnFire,
		Tank,
		Skip,
		PanzerRun,
		Container,
		Phoenix,
		Door,
	}

	/// <summary>
	/// Position in the unit's local space, Euler angles, and the chosen child variant of the blood
	/// plane.
	/// </summary>
	[SaveGameSerialize]
	struct IgUnitBloodSpotState
	{
		public Vector3 position;
		public Vector3 angles;
		public int variant;
	}

	public enum Side
	{
		Team1,
		Team2,
	}
}

/*
 * IgSkill turns a database skill record (raw) into a runtime skill tied to an owner unit, a parent
 * skill, a slot type and an upgrade level. CreateSkill builds a tree from the record: on_attack
 * and on_kill child skills, plus a DropObject whose onActivate skill is linked back to the
 * creating skill. CalculateParameters evaluates the record's expressions into numeric fields.
 * Variables in those expressions are resolved through ExpressionSkillDelegate (parent values,
 * owner stats) and ExpressionConstantDelegate (duration sentinels, game mode). It then applies
 * secondary upgrades, the hero level adjustment and the ammunition lookup. The numeric fields are
 * not serialized, so instances built during a load are queued by the constructor and recalculated
 * by UpdateSkillsOnDeserialized.
 */
using UnityEngine;
using System.Collections.Generic;
using QuataNor.Multiplayer;
using System.Linq;
using System;

[SaveGameSerialize]
public class IgSkill
{
	/// Skill "continues effect" for multiple moves and once per move
	/// Skill "affects until move ends" once per move, until team moves
	/// Skill "finishes after next primary one time" until any primary
	/// Skill "finishes after ranger's move" until next ranger
	[DoNotSerialize]
	const int DurationInfinite = -1;
	/// <summary>
	/// These negative sentinels are stored directly in duration. isContinuous, finishAfterPrimary
	/// and finishByRanger test for them, and expressions reach them through the names infinite,
	/// primary and ranger in ExpressionConstantDelegate.
	/// </summary>
	[DoNotSerialize]
	const int DurationPrimary = -2;
	[DoNotSerialize]
	const int DurationRanger = -3;

	/// <summary>
	/// Shared across all loads: the constructor fills it while deserializing and
	/// UpdateSkillsOnDeserialized drains it, so that call must follow every load or entries pile
	/// up.
	/// </summary>
	[DoNotSerialize]
	public static readonly List<IgSkill> deserializedSkills = new List<IgSkill>();

	public IgSkill()
	{
		// Only instances built by the serializer are queued; skills made through CreateSkill
		// outside a load are not.
		if (LevelSerializer.IsDeserializing)
			deserializedSkills.Add(this);
	}

	/// Skill types:
	/// Primary - skill for primary action (used in skill panel)
	/// SecondaryA - first skill for bonus action
	/// SecondaryB - second skill for bonus action
	/// Other - other skills
	/// Mortal - skill for dead unit panicking 
	/// Bonus - skill for activate soldier specialty
	/// World - skill made without owner
	public enum Type
	{
		Primary,
		SecondaryA,
		SecondaryB,
		Other,
		Mortal,
		Bonus,
		World
	}

	/// Skill zones:
	/// Area - zone in diameter
	/// Line - line from skill owner
	/// Cross - target point in cross
	/// Square - target point in square
	/// Custom - cells selected in the cell editor
	public enum Zone
	{
		Single,
		Line,
		Cross,
		Square,
		Area,
		Custom,
		Custom_Single
	}

	/// Weapon affects skill view and make some restrictions:
	/// Gun and other can be used only after firing (if not owner has shell equipment) and does not work in smoke.
	/// Knife can't be used in smoke.
	/// Grenade can be used only before firing, does not restrict like gun, but can be used with owner idling.
	public enum Weapon
	{
		Gun,
		Knife,
		Grenade,
		Other
	}

	/// Here Logic is a magic code enum in case particular skill could be 
	/// simplified with forceful programming by code, instead of using 
	/// expression based explanation.
	///
	/// For skills with logic codes, expression based evaluation would produce 
	/// zero damage (if there's any).
	///
	/// In most cases development of such skill logic should have ended up in doubling code to 
	/// calculate or write additional expression values.
	public enum Logic
	{
		None,
		AdditionalReturnFire,
		TeamChange,
		Panic,
		Gunlayer,
		NotUseOnSmoke,
		IgnoreVisibility,
		ArmorRegen,
		Resurrect,
		MoroRockets,
		Phoenix
	}

	public enum ReplaceLogic
	{
		None,
		Replace
	}

	/// <summary>
	/// Number of secondary upgrade entries applied by CalculateParameters, capped at the count of
	/// entries that exist.
	/// </summary>
	[Serialize]
	public int upgradeLevel;
	[Serialize]
	public bool ammunitionEffect;
	[Serialize]
	public Type type { get; private set;}
	[Serialize]
	public IgSkill parent { get; private set;}
	[Serialize]
	public IgUnit owner { get; private set;}
	
	[Serialize] 
	public bool isBlocked;
	
	/// <summary>
	/// baserange, use_cost and cooldown are rebuilt from raw by CalculateParameters rather than
	/// saved, so they read zero until it runs.
	/// </summary>
	[DoNotSerialize]
	int baserange;
	[DoNotSerialize]
	int use_cost;
	[DoNotSerialize]
	int cooldown;
	public int range
	{
		get
		{
			// Example: baserange 3, range_upgrade set, owner.rangeChanged 2 gives 5; with no owner
			// the result stays 3.
			return baserange + (raw.range_upgrade && owner != null ? owner.rangeChanged : 0);
		}
	}
	[DoNotSerialize]
	public int duration { get; private set;}
	[DoNotSerialize]
	public int target_damage { get; private set;}
	[DoNotSerialize]
	public int splash_damage { get; private set;}
	[DoNotSerialize]
	public int pierce { get; private set;}
	[DoNotSerialize]
	public int health_change { get; private set;}

	/// <summary>
	/// Both damage-change expressions start as IgExpression.zero, which is what
	/// HasDamageChangeExpression compares against.
	/// </summary>
	[DoNotSerialize]
	IgExpression target_damage_change = IgExpression.zero, 
		splash_damage_change = IgExpression.zero,
		ap_change_current = IgExpression.zero,
		ap_change_max = IgExpression.zero;
	public IgExpression targetDamageChange { get { return target_damage_change; } }
	public IgExpression splashDamageChange { get { return splash_damage_change; } }
	public bool SkillCanChangeAp (bool max) {
		// The max flag picks which expression is tested; true when that expression is not a base
		// expression.
		return max? ap_change_max.IsBaseExpression() == false : ap_change_current.IsBaseExpression() == false;
	}
	public bool SkillCanChangeAp() {
		return SkillCanChangeAp(true) || SkillCanChangeAp(false);
	}
	public int ApChangeMax(IgUnit target) {
		return EvaluateApChange(this, target, ap_change_max, "ap_change_max");
	}
	public int ApChangeCurrent(IgUnit target) { 
		return EvaluateApChange(this, target, ap_change_current, "ap_change_current");
	}

	/// <summary>
	/// Resolves AP-related variable names against the target and the skill owner. A missing target
	/// or owner yields IgDatabase.ap_mod_static for the apmod names and 0 for the rest. Any other
	/// name goes to the skill delegate, or to the constants delegate when there is no skill. The
	/// result is rounded to the nearest int.
	/// </summary>
	public static int EvaluateApChange(IgSkill skill, IgUnit target, IgExpression expr, string resultName)
	{
		float result = expr.Evaluate(
			delegate(string variableName)
			{
				float res = 0;

				switch(variableName.ToLower())
				{
				case "target_apmod": res = target != null? target.apMod : IgDatabase.ap_mod_static; break;
				case "owner_apmod" : res = skill != null && skill.owner != null? skill.owner.apMod : IgDatabase.ap_mod_static; break;
				case "target_ap": res = target != null? target.ap : 0; break;
				case "target_maxap": res = target != null? target.parms.maxAp : 0; break;
				case "owner_ap": res = skill != null && skill.owner != null? skill.owner.ap : 0; break;
				case "owner_maxap": res = skill != null && skill.owner != null? skill.owner.parms.maxAp : 0; break;
				default:
						// This path throws if the name equals resultName and the skill has no
						// parent.
						if (skill != null) {
							res = ExpressionSkillDelegate(variableName, skill, resultName); 
							break;
						}
						else
							res =  ExpressionConstantDelegate(variableName, resultName);
						break;
				}

				return res;
			}
		);

		return Mathf.RoundToInt(result);
	}

	[DoNotSerialize]
	public bool ignore_armor { get; private set;}
	
	[DoNotSerialize]
	public int moveChange { get; private set;}
	
	[Serialize]
	public IgSkill[] onAttack { get; private set;}
	[Serialize]
	public IgSkill[] onKill { get; private set;}
	[Serialize]
	public DropObject dropObject { get; private set;}
	
	/// <summary>
	/// Every getter below reads raw, so they all require a record; only CalculateParameters guards
	/// against raw being null.
	/// </summary>
	[Serialize]
	public IgDatabase.Skill raw { get; private set;}
	/// <summary>
	/// Percentage chance used by CheckProbability; defaults to 100 and is overwritten from a
	/// SkillReference.
	/// </summary>
	[Serialize]
	byte probability = 100;

	public string id { get { return raw.id; } }
	public string name { get { return raw.id; } }

    /// <summary>
    /// True if either the Cell or the Area bit is present in the target mask.
    /// </summary>
    public bool useOnCell { get { return (raw.target & (int)IgDatabase.Skill.Target.Cell) != 0 || (raw.target & (int)IgDatabase.Skill.Target.Area) != 0; } }
	/// <summary>
	/// Requires the target mask to be exactly Self, with no other bits set, and excludes resurrect
	/// skills.
	/// </summary>
	public bool useOnSelf { get { return raw.target == (int)IgDatabase.Skill.Target.Self && !isResurrect; } }
	/// <summary>
	/// Only root skills with no parent can return fire, even if a child's mask has the Back bit.
	/// </summary>
	public bool canReturnFire { get { return parent == null && (raw.target & (int)IgDatabase.Skill.Target.Back) != 0; } }
	public bool isSuicide { get { return useOnSelf && type == Type.Primary; } }
	public Zone zone { get { return raw.zone; } }
	public Weapon weapon { get { return raw.weapon; } }
	public float targetRadius { get { return raw.target_radius; } }
	public bool multipleDamage { get { return raw.multiple_damage; } }
	public bool splashDamageFromTarget { get { return raw.splash_damage_from_target; } }
	public float damageDelay { get { return raw.damage_delay; } }
	public float damageDuration { get { return raw.damage_duration; } }
	public bool destroyParent { get { return raw.destroy_parent; } }
	public string onAttackEffect { get { return raw.on_attack_effect; } }

	/// <summary>
	/// Converts the unit's relation to the owner, or to the world, into a Target bit and tests it
	/// against raw.target.
	/// </summary>
	public bool IsTargetUnit (IgUnit u) {

		if ((u == null))
			return false;

		int r = GetTargetUnitRelation(u);
		return (((int)raw.target & r) != 0);
	}

	public bool IsAffectUnit(IgUnit u)
	{
		if (u == null)
			return false;

		// Resurrect skills ignore affectUnits: they match units whose originalTeam equals the
		// owner's current team, and match nothing without an owner.
		if (isResurrect)
			return owner != null && owner.team == u.originalTeam;

		int r = GetAffectUnitRelation(u);
		return ((raw.affectUnits & r) != 0);
	}

	public bool IsAffectSelf()
	{
		int r = (int)IgDatabase.Skill.AffectUnits.Owner;
		return (raw.affectUnits & r) != 0;
	}

	// used to check $affect_units
	private int GetAffectUnitRelation(IgUnit u)
	{
		// The owner itself maps to the Owner bit, so IsAffectUnit(owner) depends only on whether
		// affectUnits includes Owner.
		if (owner != null)
		{
			if (u == owner)
				return (int)IgDatabase.Skill.AffectUnits.Owner;

			IgTeam.Relation r = owner.team.RelationTo(u.team);
			return (int)RelationToAffect(r);
		} else
		{
			// Ownerless skills with check_side off report all three side bits, so any unit matches
			// if affectUnits contains any of them.
			if (!raw.check_side)
				return (int)IgDatabase.Skill.AffectUnits.Enemy | (int)IgDatabase.Skill.AffectUnits.Ally | (int)IgDatabase.Skill.AffectUnits.Neutral;

			IgTeam.Relation r = u.team.RelationToWorld();
			return (int)RelationToAffect(r);
		}
	}
	
	/// <summary>
	/// Any relation outside the three listed cases falls back to Neutral.
	/// </summary>
	private static IgDatabase.Skill.AffectUnits RelationToAffect(IgTeam.Relation _relation)
	{
		switch(_relation)
		{
		case IgTeam.Relation.Ally: return IgDatabase.Skill.AffectUnits.Ally;
		case IgTeam.Relation.Enemy: return IgDatabase.Skill.AffectUnits.Enemy;
		case IgTeam.Relation.Neutral: return IgDatabase.Skill.AffectUnits.Neutral;
		}
		
		return IgDatabase.Skill.AffectUnits.Neutral;
	}

	// used to check $target
	private int GetTargetUnitRelation(IgUnit u)
	{
		// Same mapping as GetAffectUnitRelation but into Target bits, with the owner reported as
		// Self.
		if (owner != null)
		{
			if (u == owner)
				return (int)IgDatabase.Skill.Target.Self;
			
			IgTeam.Relation r = owner.team.RelationTo(u.team);
			return (int)RelationToTarget(r);
		} else
		{
			if (!raw.check_side)
				return (int)IgDatabase.Skill.Target.Enemy | (int)IgDatabase.Skill.Target.Ally | (int)IgDatabase.Skill.Target.Neutral;
			
			IgTeam.Relation r = u.team.RelationToWorld();
			return (int)RelationToTarget(r);
		}
	}
	
	private static IgDatabase.Skill.Target RelationToTarget(IgTeam.Relation _relation)
	{
		switch (_relation)
		{
		case IgTeam.Relation.Ally: return IgDatabase.Skill.Target.Ally;
		case IgTeam.Relation.Enemy: return IgDatabase.Skill.Target.Enemy;
		case IgTeam.Relation.Neutral: return IgDatabase.Skill.Target.Neutral;
		}
		
		return IgDatabase.Skill.Target.Neutral;
	}
	
	public bool hasSideEffects	{ get { return onAttack != null || onKill != null || dropObject != null; } }
	/// <summary>
	/// Duration 0 means once only. Positive values and the three sentinels are continuous. Any
	/// other negative value counts as neither.
	/// </summary>
	public bool isOnceOnly		{ get { return duration == 0; } }
	public bool isContinuous	{ get { return duration > 0 || duration == DurationInfinite || duration == DurationPrimary || duration == DurationRanger; } }
	public bool finishAfterPrimary { get { return duration == DurationPrimary; } }
	
	/// <summary>
	/// Examples: ranger gives 1, infinite or primary gives 0, and 3 gives 3.
	/// </summary>
	public int limitedDuration	{ get { return finishByRanger? 1 : (duration <= 0 ? 0 : duration); } }
	public bool finishByRanger	{ get { return duration == DurationRanger; } }

	/// <summary>
	/// Sentinels are left untouched, so an upgrade cannot turn -1 into 0. Duration 0 is still
	/// increased, so 0 plus 1 makes a once-only skill continuous for one move.
	/// </summary>
	private void AddDuration (int val) {
		if (duration >= 0) {
			duration += val;
		}
	}
	
	public bool isAdditionalReturnFire	{ get { return raw.logic == Logic.AdditionalReturnFire; } }
	public bool isTeamChange			{ get { return raw.logic == Logic.TeamChange; } }
	public bool isPanic					{ get { return raw.logic == Logic.Panic; } }
	public bool isGunlayer				{ get { return raw.logic == Logic.Gunlayer; } }
	public bool isNotUseOnSmoke			{ get { return raw.logic == Logic.NotUseOnSmoke; } }
	public bool isArmorRegen			{ get { return raw.logic == Logic.ArmorRegen; } }
	public bool isResurrect				{ get { return raw.logic == Logic.Resurrect; } }
	public bool isPhoenix { get { return raw.logic == Logic.Phoenix; } }
	
	/// <summary>
	/// With an owner, the owner's active effects adjust the base damage for this skill type;
	/// without one the evaluated value is used as is.
	/// </summary>
	public int actualTargetDamage	{ get { return owner == null? target_damage : owner.ChangeTargetDamageByEffects(target_damage, type, true); } }
	public int actualSplashDamage	{ get { return owner == null? splash_damage : owner.ChangeSplashDamageByEffects(splash_damage, type, true); } }
	public int actualUseCost
	{
		get
		{
			if (owner == null)
				return 0;
			
			if (isResurrect)
				return owner.maxAp; // спецфикс 15.04.2014 $Резурект больше всего $AP и не требует $применения1
			
			// Owner effects may lower the cost, but never below 0.
			return Mathf.Max(owner.ChangeUseCostByEffects (use_cost, type), 0);
		}
	}
	
	public bool hasCooldown 		{ get { return cooldown > 0; } }
	public int actualCooldown
	{
		get
		{
			// Returns 0 when there is no base cooldown or no owner; otherwise the owner's effects
			// adjust the cooldown, and the result is clamped at 0.
			if (cooldown <= 0) return 0;
			if (owner == null) return 0;

			int c = owner.ChangeCooldownByEffects(cooldown);
			return c <= 0? 0 : c;
		}
	}
	
	/// <summary>
	/// MoroRockets counts as ignoring visibility as well, and is also exempt from needDropPlace
	/// below.
	/// </summary>
	public bool ignoreVisibility { get { return raw.logic == Logic.IgnoreVisibility || raw.logic == Logic.MoroRockets; } }
	
	public bool needDropPlace { get { return dropObject != null && !dropObject.noPlace && raw.logic != Logic.MoroRockets; } }

	public bool splashIgnoreSmoke	{ get { return raw.splash_ignore_smoke; } }
	public bool targetIgnoreSmoke	{ get { return raw.target_ignore_smoke; } }
	
	public int rangeChange			{ get { return raw.range_change; } }

	public bool noLongDeath			{ get { return raw.no_long_death; } }
	
	/// <summary>
	/// Recalculates this skill, then recurses through onAttack, onKill and the drop object's
	/// onActivate skill. Because CalculateParameters runs first, onAttack skills added by upgrades
	/// are included.
	/// </summary>
	public void CalculateParametersFull ()
	{
		CalculateParameters ();
		if (onAttack != null) {
			foreach (IgSkill sk in onAttack) {
				sk.CalculateParametersFull();
			}
		}
		if (onKill != null) {
			foreach (IgSkill sk in onKill) {
				sk.CalculateParametersFull();
			}
		}
		if (dropObject != null && dropObject.onActivate != null) {
			dropObject.onActivate.CalculateParametersFull();
		}
	}
	
	/// <summary>
	/// Steps run in a fixed order: base expressions from raw, then secondary upgrades, then the
	/// hero level damage adjustment, then the ammunition lookup. Each call resets the numeric
	/// fields from raw before reapplying upgrades.
	/// </summary>
	public void CalculateParameters() {
		if (raw == null)
			return;

		baserange = EvaluateSkillExpression (this, raw.range, "range");
		target_damage = EvaluateSkillExpression (this, raw.target_damage, "target_damage");
		splash_damage = EvaluateSkillExpression (this, raw.splash_damage, "splash_damage");
		moveChange = EvaluateSkillExpression (this, raw.move_change, "move_change");
		health_change = EvaluateSkillExpression (this, raw.health_change, "health_change");
		pierce = EvaluateSkillExpression (this, raw.pierce, "pierce");
		// May evaluate to one of the negative sentinels when the expression uses infinite, primary
		// or ranger.
		duration = EvaluateSkillExpression (this, raw.duration, "duration");
		cooldown = EvaluateSkillExpression (this, raw.cooldown, "cooldown");
		use_cost = EvaluateSkillExpression (this, raw.use_cost, "use_cost");
		ignore_armor = raw.ignore_armor;
		ap_change_max = raw.ap_change_max;
		ap_change_current = raw.ap_change_current;

		target_damage_change = raw.target_damage_change;
		splash_damage_change = raw.splash_damage_change;


		IgDatabase.SecondaryUpgrade su = IgDatabase.i.GetSecondaryUpgrade(id);


		if (su != null) {
			// Example: upgradeLevel 3 with only 2 upgrade entries applies the first 2 entries,
			// each adding its deltas on top of the previous ones.
			int count = Mathf.Min(upgradeLevel, su.skillupgrades.Count);
			for (int i = 0; i < count; ++i) {
				IgDatabase.SecondaryUpgrade.Content suc = su.skillupgrades[i];

				use_cost += suc.use_cost;
				cooldown += suc.cooldown;
				AddDuration (suc.duration);
				target_damage += suc.target_damage;
				splash_damage += suc.splash_damage;
				pierce += suc.pierce;
				ap_change_max = ap_change_max.Add(suc.ap_change_max);
				ap_change_current = ap_change_current.Add(suc.ap_change_current);
				ignore_armor = ignore_armor || suc.ignore_armor;
				target_damage_change = target_damage_change.Add(suc.target_damage_change);
				splash_damage_change = splash_damage_change.Add(suc.splash_damage_change);
				// onAttack is serialized and survives repeated calls, so ids already present are
				// skipped to avoid appending the same added skill again on each recalculation.
				if (suc.on_attack_add != null && suc.on_attack_add.Length > 0) {
					for (int j = 0; j < suc.on_attack_add.Length; ++j) {
						var skillId = suc.on_attack_add [j];

						if (onAttack != null && Array.FindIndex(onAttack, obj => obj != null && obj.id == skillId) != -1)
							continue;

						// The added skill is always Type.Other with this skill as parent and
						// shares the owner; its parameters are computed when
						// CalculateParametersFull walks onAttack.
						IgSkill newSkill = IgSkill.CreateSkill(IgDatabase.i.FindSkill(skillId), IgSkill.Type.Other, this, owner, false);

							if (newSkill !=null) {
								var attacks = onAttack;
								IgUtils.ArrayAppend(ref attacks, newSkill);
								onAttack = attacks;
							}
					}
				}
			}
		}

		/// Update expressions that depends on Hero upgrade level

		if (type == IgSkill.Type.Primary && owner!= null) {
			// Only primary skills of an owner whose clone description upgrades by experience are
			// adjusted. The level config's damage expression replaces the raw one by adding the
			// difference. Example: raw evaluates to 10 and the config to 14, so target_damage
			// rises by 4 on top of the upgrades.
			var cloneDesc = owner.CloneDesc ();
			if (cloneDesc.NeedUpgradeByExp) {
				int currentLevel = IgMultiplayerHelper.CalculateCurrentLevel (cloneDesc.exp, null);
				var cfg = IgDatabase.i.FindHSUpgrade (currentLevel);
				if (cfg != null) {
					int actual = EvaluateSkillExpression (this, cfg.target_damage, "target_damage");
					int former = EvaluateSkillExpression (this, raw.target_damage, "target_damage");
					target_damage += actual - former;
				}
			}
		}

		// The early return leaves ammoSkill unchanged when the ammunition list is missing or
		// empty.
		var ammunitions = IgDatabase.instance.ammunitions;
		if (ammunitions == null || ammunitions.Length == 0)
			return;

		// Takes the first ammunition whose skill list contains this id; when none matches,
		// ammoSkill keeps its previous value rather than being reset.
		var index = Array.FindIndex(ammunitions, obj => obj.skill != null ? Array.FindIndex(obj.skill, arg => arg.id == id) != -1 : false);
		if (index != -1)
			ammoSkill = ammunitions[index].type;
	}

	/// <summary>
	/// Evaluates with skill-aware variable lookup and rounds the float result to the nearest int.
	/// </summary>
	public static int EvaluateSkillExpression(IgSkill skill, IgExpression expr, string resultName)
	{
		float result = expr.Evaluate(
			delegate(string variableName)
			{
				return ExpressionSkillDelegate(variableName, skill, resultName);
			});

		return Mathf.RoundToInt(result);
	}

	public static float ExpressionSkillDelegate(string variableName, IgSkill skill, string resultName)
	{
		// A variable named like the value being computed can only mean the parent's value, so a
		// root skill referring to it throws.
		if (skill.parent == null && variableName == resultName)
			throw new ArgumentException("Can't evaluate \""+resultName+"\" in skill \""+skill.id+"\" because there's no parent skill");

		switch (variableName.ToLower())
		{
		// Parent variables evaluate the parent's raw expression, not its upgraded fields, and
		// recurse up the chain with the same resultName. Example: a child with target_damage
		// "target_damage * 0.5" under a parent whose raw value is 20 gets 10.
		case "range":				return skill.parent == null ? 0 : EvaluateSkillExpression (skill.parent, skill.parent.raw.range, resultName);
		case "target_damage":		return skill.parent == null ? 0 : EvaluateSkillExpression (skill.parent, skill.parent.raw.target_damage, resultName);
		// Evaluates this skill's own raw damage with constants only, so owner and parent names
		// inside it read as 0.
		case "target_damage_raw":	return skill.raw.target_damage.Evaluate ((string vn) => ExpressionConstantDelegate(vn, resultName));
		case "splash_damage":		return skill.parent == null ? 0 : EvaluateSkillExpression (skill.parent, skill.parent.raw.splash_damage, resultName);
		case "move_change":			return skill.parent == null ? 0 : EvaluateSkillExpression (skill.parent, skill.parent.raw.move_change, resultName);
		case "health_change":		return skill.parent == null ? 0 : EvaluateSkillExpression (skill.parent, skill.parent.raw.health_change, resultName);
		case "target_damage_change":return skill.parent == null ? 0 : EvaluateSkillExpression (skill.parent, skill.parent.raw.target_damage_change, resultName);
		case "splash_damage_change":return skill.parent == null ? 0 : EvaluateSkillExpression (skill.parent, skill.parent.raw.splash_damage_change, resultName);
		case "use_cost_change":		return skill.parent == null ? 0 : EvaluateSkillExpression (skill.parent, skill.parent.raw.use_cost_change, resultName);
		case "cooldown_change":		return skill.parent == null ? 0 : EvaluateSkillExpression (skill.parent, skill.parent.raw.cooldown_change, resultName);
		case "pierce":				return skill.parent == null ? 0 : EvaluateSkillExpression (skill.parent, skill.parent.raw.pierce, resultName);
		case "duration":			return skill.parent == null ? 0 : EvaluateSkillExpression (skill.parent, skill.parent.raw.duration, resultName);
		case "cooldown":			return skill.parent == null ? 0 : EvaluateSkillExpression (skill.parent, skill.parent.raw.cooldown, resultName);
		case "use_cost":			return skill.parent == null ? 0 : EvaluateSkillExpression (skill.parent, skill.parent.raw.use_cost, resultName);
		// Owner stat names read the maximum values from parms, not the current ones, and give 0
		// without an owner.
		case "health":              return skill.owner == null ? 0 : skill.owner.parms.maxHealth;
		case "armor":               return skill.owner == null ? 0 : skill.owner.parms.maxArmor;
		case "move_cost":           return skill.owner == null ? 0 : skill.owner.parms.maxMoveCost;
		case "ap":                  return skill.owner == null ? 0 : skill.owner.parms.maxAp;
		default:					break;
		}

		// Unrecognised names fall through to the constant table.
		return ExpressionConstantDelegate(variableName, resultName);
	}

	/// <summary>
	/// Supplies the sentinel durations and the steam flag (1 unless the game mode is Tactics),
	/// returns 0 for any other name, and throws on self-reference.
	/// </summary>
	public static float ExpressionConstantDelegate(string variableName, string resultName)
	{
		if (variableName == resultName)
			throw new ArgumentException("Can't evaluate \""+resultName);
		
		switch (variableName.ToLower())
		{
		case "infinite":return DurationInfinite;
		case "primary":	return DurationPrimary;
		case "ranger":	return DurationRanger;
		case "steam":	return (IgGameMode.gameMode != IgGameMode.Mode.Tactics)? 1 : 0;
		}

		return 0;
	}

	/// <summary>
	/// Same as the raw overload, but also copies the reference's probability onto the new skill.
	/// </summary>
	public static IgSkill CreateSkill(IgDatabase.SkillReference reference, Type type, IgSkill parent, IgUnit owner, bool changeTypes = false) {
		var skill = CreateSkill (reference.skill, type, parent, owner, changeTypes);

		if (skill != null)
			skill.probability = reference.probability;

		return skill;
	}

	public static IgSkill CreateSkill(IgDatabase.Skill raw, Type type)
	{
		return CreateSkill(raw, type, null, null);
	}

	/// <summary>
	/// Builds the skill tree without evaluating anything. Each child gets the new skill as parent
	/// and the same owner, and its type is Type.Other unless changeTypes passes this type down. A
	/// null record returns null, so child arrays can hold null entries.
	/// </summary>
	public static IgSkill CreateSkill(IgDatabase.Skill raw, Type type, IgSkill parent, IgUnit owner, bool changeTypes = false)
	{
		if (raw == null)
			return null;

		IgSkill skill = new IgSkill();
		skill.raw = raw;

		skill.type = type;
		skill.parent = parent;
		skill.owner = owner;

		if (raw.on_attack != null) {
			skill.onAttack = new IgSkill[raw.on_attack.Length];
			for (int i = 0; i < raw.on_attack.Length; i++)
				skill.onAttack[i] = CreateSkill (raw.on_attack[i], changeTypes ? type : Type.Other, skill, owner, changeTypes);
		}
		if (raw.on_kill != null) {
			skill.onKill = new IgSkill[raw.on_kill.Length];
			for (int i = 0; i < raw.on_kill.Length; i++)
				skill.onKill[i] = CreateSkill (raw.on_kill[i], changeTypes ? type : Type.Other, skill, owner, changeTypes);
		}
		
		if (raw.drop_object != null)
			skill.dropObject = CreateDropObject (raw.drop_object, skill, owner, changeTypes);
		
		return skill;
	}

	/// <summary>
	/// The onActivate skill's parent is the dropping skill, not the DropObject. activateOnEnter is
	/// set only when there is an onActivate skill.
	/// </summary>
	static DropObject CreateDropObject (IgDatabase.DropObject raw, IgSkill parent, IgUnit owner, bool changeTypes = false)
	{
		DropObject dropObject = new DropObject ();
		dropObject.raw = raw;
		dropObject.parent = parent;
		
		if (raw.on_activate != null) {
			dropObject.onActivate = CreateSkill (raw.on_activate, changeTypes && parent != null ? parent.type : Type.Other, parent, owner, changeTypes);
			dropObject.activateOnEnter = raw.activate_on_enter;
		}
		
		return dropObject;
	}

	/// <summary>
	/// Each queued skill is recalculated, with its parent chain handled first. The calculated set
	/// only stops a parent from being redone when reached through a child; queued entries
	/// themselves are always recalculated.
	/// </summary>
	public static void UpdateSkillsOnDeserialized()
	{
		HashSet<IgSkill> calculated = new HashSet<IgSkill>();
		
		foreach (var v in deserializedSkills) {
			v.OnGameDeserialized(calculated);
		}
		
		deserializedSkills.Clear();
	}
	
	private void OnGameDeserialized(HashSet<IgSkill> calculated)
	{
		if (parent != null && !calculated.Contains(parent))
		{
			parent.OnGameDeserialized(calculated);
		}
		
		CalculateParameters();
		
		calculated.Add(this);
	}

	/// <summary>
	/// True if this skill or any ancestor has ammunitionEffect set.
	/// </summary>
	public bool IsAmmunitionEffect()
	{
		if (ammunitionEffect)
			return true;

		if (parent == null)
			return false;

		return parent.IsAmmunitionEffect();
	}

	[Serialize]
	IgZone customZone;

	/// <summary>
	/// An owner's zone always takes precedence; the stored customZone is returned only for
	/// ownerless World skills.
	/// </summary>
	public IgZone GetCustomZone()
	{
		if (owner != null)
			return owner.GetSkillCustomZone(this);
		
		if (type == Type.World)
			return customZone;
		
		return null;
	}

	public void SetCustomZone(IgZone z)
	{
		customZone = z;
	}

	[Serialize]
	public IgDatabase.Ammunition.AmmunitionType? ammoSkill;

	/// <summary>
	/// Any owner makes this false. With recursive set, an ownerless non-World skill inherits the
	/// answer from its parent chain.
	/// </summary>
	public bool IsWorldSkill(bool recursive)
	{
		if (owner != null)
			return false;
		
		if (type == Type.World)
			return true;
		
		if (!recursive || parent == null)
			return false;
		
		return parent.IsWorldSkill(recursive);
	}

	public bool HasDamageChangeExpression (bool targetDamage)
	{
		// True when the selected expression is not equal to IgExpression.zero, the initial value
		// of both change fields.
		return GetDamageChangeExpression (targetDamage) != IgExpression.zero;
	}
	
	public IgExpression GetDamageChangeExpression(bool targetDamage)
	{
		return targetDamage ? targetDamageChange : splashDamageChange;
	}

	/// <summary>
	/// Random.Range with int bounds yields 0 to 99. Example: probability 30 passes on 0 to 29,
	/// which is 30 of the 100 outcomes.
	/// </summary>
	public bool CheckProbability ()
	{
		if (probability >= 100)
			return true;

		if (probability <= 0)
			return false;
		
		int chance = UnityEngine.Random.Range (0, 100);

		return chance < (int)probability;
	}

	/// <summary>
	/// Runtime wrapper for a dropped object: holds its parent skill and activation skill, and reads
	/// every flag straight from the database record.
	/// </summary>
	[SaveGameSerialize]
	public class DropObject
	{
		public IgSkill parent;
		public IgSkill onActivate;
		public bool activateOnEnter;
		
		public IgDatabase.DropObject raw;
		
		public string id { get { return raw.id; } }
		
		public bool noShoot { get { return raw.no_shoot; } }
		public bool blockAIVisibility { get { return raw.no_ai_visibility; } } 
		public bool noPass { get { return raw.no_pass; } }
		public bool noFencePass { get { return raw.no_fence_pass; } }
		public bool noPlace { get { return raw.no_place; } }
		public bool notHideCorpse { get { return raw.not_hide_corpse; } }
		public bool isTarget { get { return raw.is_target; } }
		/// <summary>
		/// True when the Never bit appears in the record's affected_by_skills mask.
		/// </summary>
		public bool neverAffected { get { return (raw.affected_by_skills & (int)IgDatabase.Skill.AffectObjects.Never) != 0; } }
		
		public Zone zone { get { return raw.zone; } }
		public string[] prefabs { get { return raw.prefabs; } }
	}
}

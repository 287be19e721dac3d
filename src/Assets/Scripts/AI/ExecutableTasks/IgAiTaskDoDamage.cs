/*
 * Runs one skill use against a target unit and target cells as a timed task. OnStart works out
 * damage for the primary target and every splash unit, commits final health to the units at once
 * and starts the attack animation. Each tick after startTime, ApplyDamage fires the one-time
 * object, armor and health events on its first call, then interpolates each target's visible
 * health toward its end value until endTime. Grenade skills are event-driven: startTime is pushed
 * out by eventTimeout until EventFire resets it, and the unit is asked to throw each tick until
 * EventStarted is called. OnFinish replays ApplyDamage at endTime so the visuals reach their final
 * values, then notifies combat and shows the target tooltip.
 */
using System;
using UnityEngine;

public class IgAiTaskDoDamage : IgAiTask
{
	/// <summary>
	/// Per-unit record of the health and armor change from CalcDamage, the clamped start and end
	/// health, and the direction used for hit effects.
	/// </summary>
	private struct DamageData
	{
		public IgUnit target;

		public int healthChange;

		public int armorChange;

		public int startHealth;

		public int endHealth;

		public Vector3 hitDir;

		/// <summary>
		/// Clamps the result into [0, maxHealth] and rewrites healthChange to the change that is
		/// actually possible. For example, health 10, max 30 and change -15 give end 0 and change
		/// -10, while change +25 gives end 30 and change +20.
		/// </summary>
		public void UpdateHealthChange()
		{
			this.startHealth = this.target.health;
			this.endHealth = Mathf.Clamp(this.startHealth + this.healthChange, 0, this.target.maxHealth);
			this.healthChange = this.endHealth - this.startHealth;
		}
	}

	public IgUnit targetUnit;

	public IgCoord[] targetCells;

	public IgSkill skill;

	/// <summary>
	/// Set only for grenade skills; it switches timing from fixed delays to EventFire and the throw
	/// request.
	/// </summary>
	private bool eventBased;

	/// <summary>
	/// While set, the task cannot finish, but ApplyDamage keeps running each tick.
	/// </summary>
	private bool waitForExternalEvent;

	private float damageDuration;

	private bool playAttack;

	private bool thisIsReturnFire;

	/// <summary>
	/// Index into targetCells used by targetCell; AdvanceTargetCell moves it forward.
	/// </summary>
	private int targetCellIdx;

	private float startTime;

	private float endTime;

	private float endAnimationTime;

	/// <summary>
	/// True from OnStart until the first ApplyDamage call, so the object, armor and health events
	/// fire once.
	/// </summary>
	private bool firstHit;

	private bool eventStarted;

	private bool applyEffects;

	private bool mustChangeAP;

	/// <summary>
	/// Armor effects play only on the first PlayHitAnimations call after InitDamageData.
	/// </summary>
	private bool needPlayArmorFX;

	private bool executeImmediately;

	/// <summary>
	/// Deduplicated cell indices into the game visibility array, used for highlighting and for
	/// object effects.
	/// </summary>
	private int[] affectedCells;

	/// <summary>
	/// Hit wave; 0 is the initial hit, and AffectObjects receives wave + 1.
	/// </summary>
	private int wave;

	/// <summary>
	/// Seconds an event-based hit waits for EventFire before applying damage anyway.
	/// </summary>
	private static float eventTimeout = 15f;

	private IgAiTaskDoDamage.DamageData[] damageData;

	public IgCoord targetCell
	{
		get
		{
			return (targetCellIdx >= this.targetCells.Length) ? IgCoord.invalid : this.targetCells[this.targetCellIdx];
		}
	}

	/// <summary>
	/// The assert requires at least one target cell, since targetCell and hit directions read from
	/// targetCells.
	/// </summary>
	public IgAiTaskDoDamage(IgUnit unit, IgUnit targetUnit, IgCoord[] targetCells, IgSkill skill, bool playAttack, bool thisIsReturnFire, bool applyEffects, int wave, bool mustChangeAP, bool executeImmediately) : base(unit)
	{
		IgUtils.Assert(targetCells != null && targetCells.Length > 0);
		this.targetUnit = targetUnit;
		this.targetCells = targetCells;
		this.targetCellIdx = 0;
		this.skill = skill;
		this.playAttack = playAttack;
		this.thisIsReturnFire = thisIsReturnFire;
		this.applyEffects = applyEffects;
		this.wave = wave;
		this.mustChangeAP = mustChangeAP;
		this.executeImmediately = executeImmediately;
	}

	/// <summary>
	/// Rebuilds all per-target data. The primary target is added first as non-splash, then splash
	/// units from every target cell are merged without duplicates, then splash cells are merged the
	/// same way.
	/// </summary>
	private void InitDamageData()
	{
		this.damageData = new IgAiTaskDoDamage.DamageData[0];
		this.needPlayArmorFX = true;
		if (this.targetUnit)
		{
			this.AddDamageData(this.targetUnit, false);
		}
		IgUnit[] array = new IgUnit[0];
		foreach (IgCoord target in this.targetCells)
		{
			foreach (IgUnit item in IgSingletonMonoBehaviour<IgCombat>.instance.FindSplashDamageUnits(this.skill, this.targetUnit, target))
			{
				IgUtils.ArrayAppendUnique(ref array, item);
			}
		}
		foreach (IgUnit target2 in array)
		{
			this.AddDamageData(target2, true);
		}
		this.affectedCells = new int[0];
		foreach (IgCoord target3 in this.targetCells)
		{
			foreach (int item2 in IgSingletonMonoBehaviour<IgGame>.i.combat.FindSplashDamageCells(this.skill, target3))
			{
				IgUtils.ArrayAppendUnique(ref this.affectedCells, item2);
			}
		}
	}

	/// <summary>
	/// Hit direction: for splash from the target, it points from the current target cell centre out
	/// to the unit. Otherwise it points from the attacker to that cell, or it is zero with no
	/// attacker. The direction depends on targetCellIdx at call time.
	/// </summary>
	private void AddDamageData(IgUnit target, bool splash)
	{
		IgAiTaskDoDamage.DamageData item = default(IgAiTaskDoDamage.DamageData);
		item.target = target;
		IgSingletonMonoBehaviour<IgCombat>.instance.CalcDamage(this.skill, target, splash, out item.healthChange, out item.armorChange);
		if (item.target != this.targetUnit && this.skill.splashDamageFromTarget)
		{
			Vector3 a = item.target.position - IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenter(this.targetCell);
			item.hitDir = a.normalized;
		}
		else if (this.unit != null)
		{
			item.hitDir = (IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenter(this.targetCell) - this.unit.position).normalized;
		}
		else
		{
			item.hitDir = Vector3.zero;
		}
		IgUtils.ArrayAppend(ref this.damageData, item);
	}

	/// <summary>
	/// A hit animation plays for any unit that changed or is not immune. Armor effects play only
	/// for armor loss, and only on the first call.
	/// </summary>
	public void PlayHitAnimations()
	{
		foreach (IgAiTaskDoDamage.DamageData damageData in this.damageData)
		{
			if (damageData.healthChange != 0 || damageData.armorChange != 0 || !damageData.target.isImmune(this.skill))
			{
				damageData.target.animator.PlayHit(this.skill.multipleDamage);
			}
			if (damageData.armorChange < 0 && this.needPlayArmorFX)
			{
				damageData.target.HitArmor(damageData.hitDir, this.skill.multipleDamage);
			}
		}
		this.needPlayArmorFX = false;
	}

	/// <summary>
	/// Blood plays only for units that lose health and are still visually alive.
	/// </summary>
	public void PlayBloodEffects(IgUnit.DamageType damageType)
	{
		foreach (IgAiTaskDoDamage.DamageData damageData in this.damageData)
		{
			if (damageData.healthChange < 0 && damageData.target.visualAlive)
			{
				damageData.target.Hit(damageData.hitDir, damageType);
			}
		}
	}

	/// <summary>
	/// Order matters here: timing, AP, damage data, skill effects, the health clamp, the animation,
	/// then committing health.
	/// </summary>
	public override void OnStart()
	{
		switch (this.skill.weapon)
		{
		case IgSkill.Weapon.Grenade:
			this.damageDuration = 0.5f;
			this.eventBased = true;
			break;
		default:
			// For example, damageDelay 0.3 and damageDuration 0.5 give 0.8, so startTime is
			// now+0.3 and endTime is now+0.8. With executeImmediately, endTime is now, so
			// startTime >= endTime and health snaps to its end value.
			this.damageDuration = ((!this.executeImmediately) ? (this.skill.damageDelay + this.skill.damageDuration) : 0f);
			this.eventBased = false;
			break;
		}
		if (!this.eventBased)
		{
			this.startTime = IgSingletonMonoBehaviourAuto<IgApp>.i.gameTime + this.skill.damageDelay;
			this.endTime = IgSingletonMonoBehaviourAuto<IgApp>.i.gameTime + this.damageDuration;
		}
		else
		{
			// If EventFire never arrives, the damage applies at now+15 with start and end equal,
			// so health snaps.
			this.startTime = IgSingletonMonoBehaviourAuto<IgApp>.i.gameTime + IgAiTaskDoDamage.eventTimeout;
			this.endTime = this.startTime;
			this.eventStarted = false;
		}
		if (this.mustChangeAP && this.skill.owner != null)
		{
			// AP drops by the skill's actual use cost. The flag is whether the skill is
			// non-primary, and duration and delay pace the AP change.
			IgSingletonMonoBehaviour<IgCombat>.i.ChangeAp(this.skill.owner, -this.skill.actualUseCost, this.skill.type != IgSkill.Type.Primary, this.damageDuration, this.skill.damageDelay);
		}
		this.InitDamageData();
		if (this.applyEffects)
		{
			// Only targets the skill can affect receive its effects; resurrect skills also play
			// their effects here.
			IgUnit[] array = new IgUnit[this.damageData.Length];
			for (int i = 0; i < this.damageData.Length; i++)
			{
				array[i] = this.damageData[i].target;
			}
			IgUtils.ArrayRemoveIf(ref array, (IgUnit u) => !this.skill.IsAffectUnit(u));
			IgSingletonMonoBehaviour<IgCombat>.i.UseSkillAffect(this.skill, array, this.thisIsReturnFire, this.targetCells, false);
			if (this.skill.isResurrect)
			{
				this.PlaySkillEffects();
			}
		}
		if (this.damageData != null)
		{
			// This runs after UseSkillAffect, so the clamp reads each target's health as it is at
			// this point.
			for (int j = 0; j < this.damageData.Length; j++)
			{
				this.damageData[j].UpdateHealthChange();
			}
		}
		// num is the attack animation length, which gates both the throw request and finishing.
		float num = 0f;
		if (this.playAttack && this.unit != null)
		{
			if (this.skill.useOnSelf)
			{
				this.unit.StopAiming();
			}
			num = this.unit.animator.Attack(this.skill.type, this.skill.id);
		}
		this.endAnimationTime = IgSingletonMonoBehaviourAuto<IgApp>.i.gameTime + num;
		this.firstHit = true;
		if (this.unit != null)
		{
			this.unit.OnSkillUseStart(this.skill, this.damageDuration);
		}
		// Logical health is committed now; the visible health catches up in ApplyDamage.
		IgAiTaskDoDamage.DamageData[] array2 = this.damageData;
		foreach (IgAiTaskDoDamage.DamageData damageData in array2)
		{
			damageData.target.SetHealth(damageData.endHealth);
		}
	}

	public void EventStarted()
	{
		this.eventStarted = true;
	}

	/// <summary>
	/// Restarts the damage window from now plus the delay, capped at the old startTime plus
	/// eventTimeout. For example, OnStart at 0 gives startTime 15; EventFire at 2 with delay 0.2
	/// and duration 0.5 gives 2.2 to min(2.7, 30) = 2.7.
	/// </summary>
	public void EventFire()
	{
		float b = this.startTime;
		this.startTime = IgSingletonMonoBehaviourAuto<IgApp>.i.gameTime + this.skill.damageDelay;
		this.endTime = Mathf.Min(this.startTime + this.skill.damageDuration, b + IgAiTaskDoDamage.eventTimeout);
	}

	public override void OnExecute(float dt)
	{
		base.OnExecute(dt);
		float gameTime = IgSingletonMonoBehaviourAuto<IgApp>.i.gameTime;
		// Until EventStarted is called, the throw is requested every tick once the attack
		// animation has ended.
		if (this.eventBased && !this.eventStarted && gameTime >= this.endAnimationTime && this.unit != null)
		{
			this.unit.resources.ThrowObject(this);
		}
		if (gameTime >= this.startTime)
		{
			this.ApplyDamage(gameTime);
			if (gameTime >= this.endTime && gameTime >= this.endAnimationTime && !this.waitForExternalEvent)
			{
				base.ChangeState(IgTask.State.Finished);
			}
		}
	}

	private void ApplyDamage(float time)
	{
		if (this.firstHit)
		{
			this.ShowAffectedCells();
			IgCoord[] array = null;
			// Object-affecting skills hit every splash cell, plus the target cells on wave 0.
			if (this.skill.raw.affect_objects != 0)
			{
				array = new IgCoord[this.affectedCells.Length];
				for (int i = 0; i < this.affectedCells.Length; i++)
				{
					array[i] = IgSingletonMonoBehaviour<IgGame>.i.visibility[this.affectedCells[i]].coord;
				}
				if (this.wave == 0)
				{
					IgCoord[] array2 = this.targetCells;
					foreach (IgCoord value in array2)
					{
						IgUtils.ArrayAppendUnique(ref array, value);
					}
				}
			}
			// Primary skills on wave 0 also hit attackable objects standing in the target cells.
			if (this.wave == 0 && this.skill.type == IgSkill.Type.Primary)
			{
				IgCoord[] array3 = this.targetCells;
				foreach (IgCoord igCoord in array3)
				{
					if (IgSingletonMonoBehaviour<IgCombat>.i.CanAttackObjectInCell(igCoord))
					{
						IgUtils.ArrayAppendUnique(ref array, igCoord);
					}
				}
			}
			if (array != null && array.Length > 0)
			{
				IgSingletonMonoBehaviour<IgCombat>.i.AffectObjects(this.unit, array, this.wave + 1, false, this.skill);
			}
			IgAiTaskDoDamage.DamageData[] array4 = this.damageData;
			foreach (IgAiTaskDoDamage.DamageData damageData in array4)
			{
				if (damageData.armorChange != 0)
				{
					IgSingletonMonoBehaviour<IgCombat>.instance.ChangeArmor(damageData.target, damageData.armorChange, this.skill, this.thisIsReturnFire);
				}
				IgSingletonMonoBehaviour<IgCombat>.i.ChangeHealthEvents(damageData.target, damageData.healthChange, this.skill, this.thisIsReturnFire);
			}
			if (this.skill.raw.explosion_effects)
			{
				this.PlayHitAnimations();
				this.PlayBloodEffects(IgUnit.DamageType.Explosion);
				this.PlaySkillEffects();
			}
		}
		// Visible health is interpolated across the window. For example, start 20, end 8 and
		// window 1 to 2 give 14 at time 1.5. Units with no change, or already visually dead, are
		// skipped.
		foreach (IgAiTaskDoDamage.DamageData damageData2 in this.damageData)
		{
			if (damageData2.healthChange == 0 || !damageData2.target.visualAlive)
			{
				continue;
			}
			int val;
			if (this.startTime >= this.endTime)
			{
				val = damageData2.endHealth;
			}
			else
			{
				val = Mathf.RoundToInt(IgMath.LinearClamp(time, this.startTime, this.endTime, damageData2.startHealth, damageData2.endHealth));
			}
			this.SetTargetVisualHealth(damageData2.target, val, this.thisIsReturnFire);
		}
		this.firstHit = false;
	}

	private void ShowAffectedCells()
	{
		IgSingletonMonoBehaviour<IgSceneUI>.instance.ShowAffectedBySkill(this.affectedCells, IgSingletonMonoBehaviour<IgGame>.instance.visibility, false);
	}

	/// <summary>
	/// Forcing time to endTime puts every visual at its final value; if ApplyDamage never ran, the
	/// first-hit events fire here.
	/// </summary>
	public override void OnFinish()
	{
		this.ApplyDamage(this.endTime);
		// Only top-level skills, those with no parent skill, report a finished attack.
		if (this.skill.parent == null && this.unit != null)
		{
			IgSingletonMonoBehaviour<IgCombat>.instance.OnAttackFinished(this.unit, this.targetUnit);
		}
		if (this.unit != null)
		{
			this.unit.OnSkillUseFinish(this.skill);
		}
		// The tooltip uses the same filter as PlayHitAnimations; Array.Resize trims the unused
		// slots.
		IgUnit[] array = new IgUnit[this.damageData.Length];
		int num = 0;
		IgAiTaskDoDamage.DamageData[] array2 = this.damageData;
		foreach (IgAiTaskDoDamage.DamageData damageData in array2)
		{
			if (damageData.healthChange != 0 || damageData.armorChange != 0 || !damageData.target.isImmune(this.skill))
			{
				array[num++] = damageData.target;
			}
		}
		Array.Resize(ref array, num);
		IgSingletonMonoBehaviour<IgCombatUI>.i.ShowTargetTooltip(this.skill, array, this.targetCells);
	}

	/// <summary>
	/// Acts only on units that are still visually alive. If the new value kills the unit, it dies
	/// with an attack or return-fire reason, each onKill skill rolls its probability, and the
	/// unit's mortal skill is used.
	/// </summary>
	private void SetTargetVisualHealth(IgUnit target, int val, bool thisIsReturnFire)
	{
		if (!target.visualAlive)
		{
			return;
		}
		target.visualHealth = val;
		if (!target.visualAlive)
		{
			target.OnDie(this.skill, (!thisIsReturnFire) ? IgUnit.DieReason.Attack : IgUnit.DieReason.ReturnFire, false);
			if (this.skill.onKill != null)
			{
				IgSkill[] onKill = this.skill.onKill;
				foreach (IgSkill igSkill in onKill)
				{
					if (igSkill.CheckProbability())
					{
						IgSingletonMonoBehaviour<IgCombat>.instance.UseSkill(igSkill, target, false);
					}
				}
			}
			if (target.parms.mortal != null)
			{
				IgSingletonMonoBehaviour<IgCombat>.instance.UseSkill(target.parms.mortal, target, false);
			}
		}
	}

	/// <summary>
	/// Uses the same splash gathering as InitDamageData but returns the units without storing
	/// damage data.
	/// </summary>
	public IgUnit[] GetSplashDamageUnits()
	{
		IgUnit[] array = new IgUnit[0];
		foreach (IgCoord target in this.targetCells)
		{
			foreach (IgUnit item in IgSingletonMonoBehaviour<IgCombat>.instance.FindSplashDamageUnits(this.skill, this.targetUnit, target))
			{
				IgUtils.ArrayAppendUnique(ref array, item);
			}
		}
		return array;
	}

	public void PlaySkillEffects()
	{
		IgUnitResources.PlaySkillEffectsImpl("self", this.unit, this);
		IgUnitResources.PlaySkillEffectsImpl("target", this.unit, this);
		IgUnitResources.PlaySkillEffectsImpl("splash", this.unit, this);
	}

	/// <summary>
	/// Clamps to the last cell; with three cells, repeated calls leave the index at 2.
	/// </summary>
	public void AdvanceTargetCell()
	{
		this.targetCellIdx = Mathf.Min(this.targetCellIdx + 1, this.targetCells.Length - 1);
	}

	/// <summary>
	/// Pairs with OnExternalEvent, which releases the wait and lets the task finish.
	/// </summary>
	public void WaitForExternalEvent()
	{
		this.waitForExternalEvent = true;
	}

	public void OnExternalEvent()
	{
		this.waitForExternalEvent = false;
	}
}

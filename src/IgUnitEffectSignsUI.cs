/*
 * Shows effect icons fanned in an arc above a unit. A coroutine started in Start runs
 * UpdateEffects every 0.2 s, which reads combat state and sets each icon's target scale (1 wanted,
 * 0 not) and target angle. UpdateEffectsPosition moves this object to the unit's interceptors
 * anchor in UI space. It then eases each icon's current angle and scale toward those targets in
 * Time.deltaTime steps. The two methods share activeEffects and each entry's changing flag, and
 * Show sets whether icons with a positive scale are rendered.
 */
using System;
using System.Collections;
using UnityEngine;

public class IgUnitEffectSignsUI : MonoBehaviour {
	public GameObject effectArmor;
	public GameObject effectHealth;
	public GameObject effectBuff;
	public GameObject effectMultiBuff;
	public GameObject effectTarget;
	public GameObject effectReturnFire;
	public GameObject effectReadyToFight;
	public GameObject effectDebuff;

	private WeakReference unitRef;

	public IgUnit unit
	{
		// Held weakly: setting null clears it, and the getter returns null once the unit has been
		// collected.
		set { unitRef = value == null ? null : new WeakReference(value); }
	    get { return unitRef != null ? (IgUnit)unitRef.Target : null; }
	}

	private bool showMode;

	private enum Effect {
		Armor, Health, Buff, MultiBuff, Target, ReturnFire, ReadyToFight, Debuff
	}
	
	/// <summary>
	/// Current angle and scale animate toward the required ones; visible mirrors the sprite's
	/// active state, and changing marks entries that still need stepping.
	/// </summary>
	private class VisibleEffect {
		public GameObject sprite;
		public float currentAngle, requiredAngle;
		public float currentScale, requiredScale;
		public bool visible;
		public bool changing;

		public VisibleEffect(GameObject sprite)
		{
			currentAngle = requiredAngle = 0.0f;
			currentScale = requiredScale = 0.0f;
			this.sprite = sprite;
		}
	}
	
	/// <summary>
	/// One entry per Effect value, indexed by its int value and filled in Start.
	/// </summary>
	private readonly VisibleEffect[] visibleEffects = new VisibleEffect[Enum.GetValues(typeof(Effect)).Length];
	/// <summary>
	/// Entries with a nonzero required or current scale, so icons that are shrinking away still
	/// animate.
	/// </summary>
	private readonly System.Collections.Generic.List<VisibleEffect> activeEffects = new System.Collections.Generic.List<VisibleEffect>();
	public float angleStep = 20.0f;
	public float angleSpeed = 30.0f;
	public float scaleSpeed = 1.0f;
	public float offsetDistance = 50.0f;
	public float zStep = 0.1f;
	
	public void Show(bool show)
	{
		showMode = show;
		foreach (var info in activeEffects) {
			// Forces the next position update to re-check each listed icon's visibility against
			// showMode.
			info.changing = true;
		}
	}

	void Start()
	{
		visibleEffects[(int)Effect.Armor] = new VisibleEffect(effectArmor);
		visibleEffects[(int)Effect.Health] = new VisibleEffect(effectHealth);
		visibleEffects[(int)Effect.Buff] = new VisibleEffect(effectBuff);
		visibleEffects[(int)Effect.MultiBuff] = new VisibleEffect(effectMultiBuff);
		visibleEffects[(int)Effect.Target] = new VisibleEffect(effectTarget);
		visibleEffects[(int)Effect.ReturnFire] = new VisibleEffect(effectReturnFire);
		visibleEffects[(int)Effect.ReadyToFight] = new VisibleEffect(effectReadyToFight);
		visibleEffects[(int)Effect.Debuff] = new VisibleEffect(effectDebuff);

		foreach (var info in visibleEffects) {
			info.visible = false;
			// Every effect GameObject field must be assigned, since each sprite is dereferenced
			// here.
			info.sprite.gameObject.SetActiveRecursivelySafe(false);
		}

		// Stopping first keeps a single update loop running if Start runs again.
		StopAllCoroutines();
		StartCoroutine(UpdateEffectsCoroutine());
	}

	IEnumerator UpdateEffectsCoroutine()
	{
		while (true) {
			UpdateEffects();
			yield return new WaitForSeconds(0.2f);
		}
	}

	void UpdateEffects()
	{
		if (LevelSerializer.IsDeserializing)
			return;

		// Reset every target; only effects chosen below get scale 1, and the rest shrink toward 0.
		foreach (var info in visibleEffects)
			info.requiredScale = 0.0f;

		if (unit != null && unit.alive) {
			// Turn-team, non-boss unit: a buff skill with negative actualTargetDamage shows
			// Health, and other buff skills are counted.
			if (IgCombat.i.IsTurnTeam(unit)) {
				if (!unit.isBoss) {
					int BuffNum = 0;
					foreach (var effect in IgCombat.i.GetSkillEffects(unit)) {
						if (!effect.skill.raw.buff)
							continue;
						if (effect.skill.actualTargetDamage < 0) {
							visibleEffects[(int) Effect.Health].requiredScale = 1.0f;
						} else {
							++BuffNum;
						}
					}
					if (unit.GetAdditinalArmor() > 0) {
						visibleEffects[(int)Effect.Armor].requiredScale = 1.0f;
					}
					// One buff shows Buff and several show MultiBuff, but each grows only once the
					// other's currentScale is 0, so one replaces the other after it has shrunk
					// away.
					if (BuffNum == 1) {
						if (visibleEffects[(int)Effect.MultiBuff].currentScale == 0.0f) {
							visibleEffects[(int)Effect.Buff].requiredScale = 1.0f;
						}
					} else if (BuffNum > 1) {
						if (visibleEffects[(int)Effect.Buff].currentScale == 0.0f) {
							visibleEffects[(int)Effect.MultiBuff].requiredScale = 1.0f;
						}
					}
				}
			} else {
				// Opposing unit that the active ally can target: ReturnFire if it is the chosen
				// target and CheckReturnFire holds, otherwise Target.
				if (IgCombat.i.activeAlly != null && IgCombatUI.i.IsPossibleTarget(unit)) {
					if (IgCombat.i.targetEnemy == unit && IgCombat.i.CheckReturnFire(unit, IgCombat.i.activeAlly)) {
						visibleEffects[(int)Effect.ReturnFire].requiredScale = 1.0f;
					} else {
						visibleEffects[(int)Effect.Target].requiredScale = 1.0f;
					}
				}
				if (unit.perceptionState == LORROTEC.FendeTia.Ai.Units.PerceptionState.ReadyToFight && 
				    !unit.nonPlayerCharacter && unit.team.isAITeam && 
				    unit.parms != null && unit.parms.raw != null && !unit.parms.raw.no_perception) {
					visibleEffects[(int)Effect.ReadyToFight].requiredScale = 1.0f;
				}
				foreach (var effect in IgCombat.i.GetSkillEffects(unit)) {
					if (effect.skill.ammunitionEffect)
						continue;
					// Any skill effect other than an ammunition effect that lowers current or max
					// AP shows Debuff.
					if (effect.skill.ApChangeCurrent(unit) < 0 || effect.skill.ApChangeMax(unit) < 0) {
						visibleEffects[(int)Effect.Debuff].requiredScale = 1.0f;
					}
				}
			}
		}

		activeEffects.Clear();
		int active = 0;

		// active counts the icons wanted now, while the list also keeps icons that still have a
		// positive current scale.
		foreach (var info in visibleEffects) {
			if (info.requiredScale > 0.0f)
				++active;
			if (info.requiredScale > 0.0f || info.currentScale > 0.0f) {
				info.changing |= info.requiredScale != info.currentScale;
				activeEffects.Add(info);
			}
		}

		if (active > 0) {
			int j = 0;
			foreach (var info in visibleEffects) {
				if (info.requiredScale > 0.0f) {
					// Wanted icons are spread symmetrically around 0 in enum order; e.g. 3 icons
					// with angleStep 20 get -20, 0 and 20 degrees.
					info.requiredAngle = ((float) (j - (active - 1)*0.5f))*angleStep;
					info.changing |= info.requiredAngle != info.currentAngle;
					++j;
				}
			}
		}
	}
	
	/// <summary>
	/// Does nothing when no icons are listed, or when the camera, the unit or its interceptors
	/// anchor is missing, or during deserialization.
	/// </summary>
	public void UpdateEffectsPosition()
	{
		if (activeEffects.Count == 0)
			return;
		if (IgCamera.getCamera == null)
			return;
		if (LevelSerializer.IsDeserializing)
			return;
		if (unit == null)
			return;
		var interceptorsAnchor = unit.resources.GetAnchor(IgUnitResources.Anchor.Interceptors);
		if (interceptorsAnchor == null)
			return;

		var viewPos = IgCamera.getCamera.WorldToViewportPoint(
			unit.GetAnchorPosition(IgUnitResources.Anchor.Interceptors));
		// The anchor's world position goes to viewport and then to UI space, keeping this object's
		// current z.
		var uiPos = IgCombatUI.i.ViewportToUISpace(viewPos, this.transform.localPosition.z);
		this.transform.localPosition = uiPos;

		float dt = Time.deltaTime;
		// Per-frame steps; e.g. angleSpeed 30 at dt 0.02 moves 0.6 degrees.
		float angleDelta = dt * angleSpeed;
		float scaleDelta = dt * scaleSpeed;

		int j = 0;

		// In-place compaction: each entry is copied to write index j, and j steps back when an
		// icon's scale reaches 0, so RemoveRange below drops finished icons.
		for (int i = 0; i < activeEffects.Count; ++i) {
			var info = activeEffects[i];
			activeEffects[j++] = info;

			if (!info.changing)
				continue;

			info.changing = false;

			// Snap when within one step; otherwise move one step toward the target and stay
			// changing.
			if (Mathf.Abs(info.requiredAngle - info.currentAngle) <= angleDelta) {
				info.currentAngle = info.requiredAngle;
			} else {
				info.currentAngle += angleDelta * Mathf.Sign(info.requiredAngle - info.currentAngle);
				info.changing = true;
			}

			if (Mathf.Abs(info.requiredScale - info.currentScale) <= scaleDelta) {
				info.currentScale = info.requiredScale;
				if (info.currentScale == 0.0f)
					--j;
			} else {
				info.currentScale += scaleDelta * Mathf.Sign(info.requiredScale - info.currentScale);
				info.changing = true;
			}
			
			// The icon sits on a circle of radius offsetDistance*currentScale, measured clockwise
			// from up, so it slides out as it grows; the list index staggers z.
			info.sprite.transform.localPosition = new Vector3(
				offsetDistance * info.currentScale * Mathf.Sin(info.currentAngle * Mathf.Deg2Rad),
				offsetDistance * info.currentScale * Mathf.Cos(info.currentAngle * Mathf.Deg2Rad),
				i * zStep);
			info.sprite.transform.localEulerAngles = new Vector3(0, 0, -info.currentAngle);
			info.sprite.transform.localScale = new Vector3(info.currentScale, info.currentScale, info.currentScale);

			// SetActive is called only when visibility actually flips.
			bool vis = info.currentScale > 0.0f && showMode;
			if (vis != info.visible) {
				info.visible = vis;
				info.sprite.gameObject.SetActiveRecursivelySafe(vis);
			}
		}

		if (j < activeEffects.Count) {
			activeEffects.RemoveRange(j, activeEffects.Count - j);
		}
	}
}

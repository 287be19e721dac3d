/*
 * Each frame this MonoBehaviour rebuilds the two combat HUD action panels, but only when something
 * it watches has changed. The left panel shows the active ally: its portrait button, health arc,
 * health and armor values, a rotated row of teammate buttons, and the skills and items it uses on
 * itself. The right panel shows the target cell, which may hold an enemy, a resurrectable body or
 * nothing, plus the attack, skill and resurrect buttons aimed at it. Change detection compares mod
 * tags, cached visual health and action points, a mask of tutorial flags, the busy state and the
 * target cell, and UpdateRequired resets all of these to force a full rebuild. leftSkills and
 * rightSkills record which skill sits in each visible button, so the API getters can map a button
 * index back to its skill.
 */
using System.Collections.Generic;
using UnityEngine;

public class IgUnitActionsUI : MonoBehaviour
{
	/// <summary>
	/// Filled from index 0 upward, with leftSkills.Count as the next free slot, so it must hold at
	/// least as many buttons as self-targeted skills plus items; slots left over are hidden.
	/// </summary>
	public IgUnitActionButton[] leftSkillButtons;
	public IgUnitActionButton[] rightSkillButtons;
	/// <summary>
	/// Holds the other team members in rotation order, starting after the active ally; slots left
	/// over are hidden.
	/// </summary>
	public IgUnitActionButton[] teamButtons;
	public IgUnitActionButton allyButton;
	public IgUnitActionButton enemyButton;

	public UIPanelBase leftPanel;
	public UIPanelBase rightPanel;
	public IgHUDPanel leftPanelBack;
	public IgHUDPanel rightPanelBack;

	public SpriteText allyHpValue;
	public IgArcBar allyHp;
	public SpriteText enemyHpValue;
	public IgArcBar enemyHp;
	public SpriteText allyArmorValue;
	public SpriteText enemyArmorValue;
	public SpriteBase unitSelectorBack;

	/// <summary>
	/// Minimum absolute horizontal shift a swipe needs before it switches units; smaller shifts
	/// return false so the gesture is not consumed.
	/// </summary>
	public float swipeThreshold = 10.0f;
	/// <summary>
	/// LateUpdate sets this to true after the first rebuild that has an ally, so only the first
	/// bring-in can be animated.
	/// </summary>
	public bool showPanelsImmediate = true;

	/// <summary>
	/// Kept in the same order as the visible left buttons; cleared and refilled on every left
	/// rebuild.
	/// </summary>
	private readonly List<IgSkill> leftSkills = new List<IgSkill>();
	private readonly List<IgSkill> rightSkills = new List<IgSkill>();
	/// <summary>
	/// Checked when the empty-cell target button is tapped; a true result stops the camera from
	/// moving to the cell.
	/// </summary>
	private System.Func<bool> showTaskByEnemyUnit;

	/// <summary>
	/// Each Update(unit) call reports whether the unit's tag changed; UpdateRequired resets both
	/// tags to IgModTag.zero.
	/// </summary>
	private IgModTag allyTag;
	private IgModTag enemyTag;
	/// <summary>
	/// -1 means nothing is cached yet; UpdateRequired puts these back to -1.
	/// </summary>
	private int allyVisualHealth = -1;
	private int enemyVisualHealth = -1;
	private int allyVisualActionPoints = -1;
	private int enemyVisualActionPoints = -1;

	private bool leftPanelVisible = false;
	private bool rightPanelVisible = false;

	private bool show = true;

	private bool needUpdate = false;
	/// <summary>
	/// Tutorial flag mask from the previous frame; any difference from the current mask triggers a
	/// rebuild.
	/// </summary>
	private int blocked = 0;
	private bool wasBusy = false;
	/// <summary>
	/// Target cell from the previous frame; IgCoord.invalid after UpdateRequired, so the next
	/// comparison counts as a change.
	/// </summary>
	IgCoord lastCell = IgCoord.invalid;

	/// <summary>
	/// Hiding is applied in LateUpdate, which dismisses both panels and keeps requesting an update,
	/// so the first visible frame rebuilds everything.
	/// </summary>
	public void Show(bool show)
	{
		this.show = show;
	}

	private void Start()
	{
		// The subscription to option changes is removed again in OnDestroy on the same singleton.
		IgSingletonClassic<IgGameOptions>.i.OnChangeOptions += UpdateRequired;
	}

	private void OnDestroy()
	{
		IgSingletonClassic<IgGameOptions>.i.OnChangeOptions -= UpdateRequired;
	}

	/// <summary>
	/// Checks run in this order: pending attackers block actions; a missing ally does not; an ally
	/// the player cannot control or that is not idling blocks; a dead ally blocks unless the defeat
	/// box is up. Button callbacks call this again at tap time, because the state can change after
	/// the buttons were built.
	/// </summary>
	public static bool IsActionsBlocked()
	{
		if (IgSingletonMonoBehaviour<IgGame>.i.HasAttackers())
			return true;

		var ally = IgSingletonMonoBehaviour<IgCombat>.i.activeAlly;
		if (ally == null)
			return false;
		if (!ally.canPlayerControl)
			return true;
		if (!ally.IsIdling())
			return true;
		if (!ally.alive && !IgSingletonMonoBehaviour<IgCombatUI>.i.IsShownDefeatBox())
			return true;
		return false;
	}

	/// <summary>
	/// Bit i is set when flags[i] is true. For example, {true, false, true} gives 0b101 = 5. The
	/// flag order must stay the same between frames for mask comparisons to mean anything, and the
	/// int limits it to 32 flags.
	/// </summary>
	static int MakeBlockedMask(params bool[] flags)
	{
		IgUtils.Assert(flags.Length <= 32);
		int mask = 0;
		int bit = 1;
		foreach (var flag in flags) {
			if (flag)
				mask |= bit;
			bit <<= 1;
		}
		return mask;
	}

	void LateUpdate()
	{
		// Nothing is drawn or cached while a saved level is being restored.
		if (LevelSerializer.IsDeserializing)
			return;

		var game = IgSingletonMonoBehaviour<IgGame>.i;
		if (!game || game.gameState < IgGame.GameState.Gameplay)
			return;

		// While hidden, UpdateRequired runs every frame, so a full rebuild is pending whenever the
		// UI is shown again.
		if (!show) {
			if (leftPanelVisible) {
				leftPanel.DismissImmediate();
				leftPanelVisible = false;
			}
			if (rightPanelVisible) {
				rightPanel.DismissImmediate();
				rightPanelVisible = false;
			}

			UpdateRequired();

			return;
		}

		// The order of these 19 flags defines the bit layout stored in blocked.
		int shouldBlocked = MakeBlockedMask(new[] {
			IgTutorialHacks.blockUnitAttack,
			IgTutorialHacks.blockInactiveUnitAttack,
			IgTutorialHacks.blockUnitSkillA,
			IgTutorialHacks.blockUnitSkillB,
			IgTutorialHacks.blockUnitItem,
			IgTutorialHacks.blockAllyUnitsSwipeButton,
			IgTutorialHacks.blockAllyUnitTapButton,
			IgTutorialHacks.blockAllyUnitDoubleTapButton,
			IgTutorialHacks.blockEnemyUnitTapButton,
			IgTutorialHacks.blockEnemyUnitDoubleTapButton,
			IgTutorialHacks.blockAllySelect,
			IgTutorialHacks.blockEnemySelect,
			IgTutorialHacks.hideButtonUnitAttack,
			IgTutorialHacks.hideButtonUnitSkillA,
			IgTutorialHacks.hideButtonUnitSkillB,
			IgTutorialHacks.hideButtonUnitItems,
			IgTutorialHacks.hideButtonActiveUnit,
			IgTutorialHacks.hideButtonTeamUnits,
			IgTutorialHacks.hideButtonTargetUnit});

		IgUnit ally = game.combat.activeAlly;
		// The health and action point caches are refreshed in separate calls after this line, not
		// inside the ||, so they update every frame even when an earlier operand is already true.
		bool update = allyTag.Update(ally) || (shouldBlocked != blocked) || needUpdate;
		if (UpdateVisualHealth(ally, ref allyVisualHealth))
			update = true;
		if (UpdateVisualActionPoints(ally, ref allyVisualActionPoints))
			update = true;

		bool busy = IsActionsBlocked();

		// The new mask is stored only after the comparison above has used the old one.
		blocked = shouldBlocked;

		if (busy != wasBusy) {
			update = true;
			wasBusy = busy;
		}

		var targetCell = game.combat.targetCell;
		var enemy = game.combat.targetEnemy;

		// A cell change also rebuilds the left panel, because resurrect items there target the
		// selected cell.
		bool cellChanged = lastCell != targetCell;

		if (update || cellChanged) {
			bool lefts = false;
			leftSkills.Clear();
			if (ally != null) {
				if (!leftPanelVisible) {
					if (showPanelsImmediate)
						leftPanel.BringInImmediate();
					else
						leftPanel.BringIn();
					leftPanelVisible = true;
				}
				bool enableAllyUnit = false;
				if (!IgTutorialHacks.hideButtonActiveUnit && ally != null) {
					enableAllyUnit = true;
					// Tapping moves the camera to the ally, double tapping opens its info, and
					// swiping cycles units; each action goes through the tutorial block flags
					// first.
					SetupUnitButton(allyButton, ally, true, false, u => {
						if (!IgTutorialHacks.blockAllyUnitTapButton)
							IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraTask[] { new IgCameraLookAt(u) });
						else
							IgTutorialHacks.TryBlocked();
					}, u => {
						if (!IgTutorialHacks.blockAllyUnitDoubleTapButton)
							IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitInfo(u);
						else
							IgTutorialHacks.TryBlocked();
					}, SwipeUnitsMain);
					lefts = true;
				} else {
					enableAllyUnit = false;
					allyButton.Show(false);
				}

				bool isUnitAliveMode = IsUnitAliveMode(ally);
				allyHp.SetRenderableRecursively(enableAllyUnit);
				allyHp.value = ally.visualHealthRatio;
				allyHp.color = IgSingletonMonoBehaviour<IgCombatUI>.i.HealthColor(ally.visualHealthRatio);
				allyHp.Update();
				allyHpValue.SetRenderableRecursively(enableAllyUnit && isUnitAliveMode);
				allyHpValue.Text = "" + ally.visualHealth;
				allyArmorValue.SetRenderableRecursively(enableAllyUnit && isUnitAliveMode && ally.actualArmor > 0);
				allyArmorValue.Text = "" + ally.actualArmor;

				int i = 0;
				// Rotation example: for team [A,B,C,D] with the active ally C at index 2, iStart
				// starts at 1 and the buttons show D, A, B. If the ally is not in the team, iStart
				// is 0 and the list starts at team[0], including every member.
				if (game.combat.turnTeam.isPlayerTeam && !IgTutorialHacks.hideButtonTeamUnits) {
					var team = IgCombatUI.GetUnitsForActionsUI();
					if (team != null && team.Length > 0) {
						int activeIndex = System.Array.FindIndex(team, x => x == ally);
						int iStart = 1;
						if (activeIndex < 0) {
							activeIndex = 0;
							iStart = 0;
						}
						for (; iStart < team.Length && i < teamButtons.Length; ++iStart) {
							var unit = team[((activeIndex + iStart) % team.Length)];
							SetupUnitButton(teamButtons[i++], unit, true, true, u => {
								if (!IgTutorialHacks.blockAllySelect || IgTutorialHacks.selectableUnit == u) {
									IgSingletonMonoBehaviour<IgGame>.i.SelectAlly(u, true);
								} else {
									IgTutorialHacks.TryBlocked();
								}
							}, u => {
								if (!IgTutorialHacks.blockAllyUnitDoubleTapButton) {
									if (!IgTutorialHacks.blockAllySelect || IgTutorialHacks.selectableUnit == u) {
										IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitInfo(u);
									} else {
										IgTutorialHacks.TryBlocked();
									}
								} else {
									IgTutorialHacks.TryBlocked();
								}
							}, SwipeUnitsMini);
						}
					}
				}
				// The selector backdrop is shown only when at least one team button was filled.
				unitSelectorBack.SetRenderableRecursively(i != 0);
				for (; i < teamButtons.Length; ++i)
					teamButtons[i].Show(false);

				// Secondary B goes on the left only when it is an item or used on self; the right
				// panel takes the opposite case, so the skill appears on exactly one side.
				if (!IgTutorialHacks.hideButtonUnitSkillB) {
					var skillSecondaryB = ally.parms.secondaryB;
					if (skillSecondaryB != null && (skillSecondaryB.raw.item || skillSecondaryB.useOnSelf)) {
						if (SetupSkillButton(new SSP { skill = skillSecondaryB, target = ally, cell = ally.coord, buttonName = "Attack B" },
							leftSkillButtons[leftSkills.Count], busy || IgTutorialHacks.blockUnitSkillB))
							leftSkills.Add(skillSecondaryB);
					}
				}

				// A resurrect item is aimed at the current target and cell rather than at its
				// owner.
				if (!IgTutorialHacks.hideButtonUnitItems && IgPlayerProfile.itemSlotsMode && !ally.nonPlayerCharacter) {
					for (int j = 0; j < ally.parms.items.Length; ++j) {
						var ssp = new SSP() { item = j, owner = ally, skill = ally.parms.items[j], target = ally, cell = ally.coord, buttonName = "Use Item " + (j + 1) };
						if (ssp.skill != null && ssp.skill.isResurrect) {
							ssp.target = enemy;
							ssp.cell = targetCell;
						}
						if (SetupSkillButton(ssp, leftSkillButtons[leftSkills.Count], busy || IgTutorialHacks.blockUnitItem))
							leftSkills.Add(ally.parms.items[j]);
					}
				}

				if (leftSkills.Count > 0)
					lefts = true;
				// The panel background mesh is sized to the number of skill buttons actually
				// filled.
				leftPanelBack.UpdateMesh(leftSkills.Count);
				for (int j = leftSkills.Count; j < leftSkillButtons.Length; ++j)
					leftSkillButtons[j].Show(false);
			}
			// The left panel is dismissed when there is no ally, or when neither the ally button
			// nor any skill button was filled.
			if (ally == null || !lefts) {
				if (leftPanelVisible) {
					leftPanel.DismissImmediate();
					leftPanelVisible = false;
				}
			}
		}

		// Like the ally caches, the enemy caches are refreshed every frame; with no enemy they
		// stay untouched and report no change.
		bool enemyChanged = enemyTag.Update(enemy) || cellChanged;
		if (UpdateVisualHealth(enemy, ref enemyVisualHealth))
			enemyChanged = true;
		if (UpdateVisualActionPoints(enemy, ref enemyVisualActionPoints))
			enemyChanged = true;

		if (update || enemyChanged) {
			bool rights = false;
			rightSkills.Clear();
			if (ally != null) {
				if (!rightPanelVisible) {
					if (showPanelsImmediate)
						rightPanel.BringInImmediate();
					else
						rightPanel.BringIn();
					rightPanelVisible = true;
				}

				// A resurrectable body is looked up only when no living unit occupies the cell.
				var deadUnit = IgSingletonMonoBehaviour<IgGame>.i.FindUnitInCell(targetCell) == null ? IgSingletonMonoBehaviour<IgGame>.i.FindResurrectUnitInCell(targetCell) : null;

				// Health and armor stats are shown only for a living enemy target; body,
				// empty-cell and hidden cases turn them off below.
				bool enemyMiniStatsVisible = true;
				if (IgTutorialHacks.hideButtonTargetUnit) {
					enemyMiniStatsVisible = false;
					enemyButton.Show(false);
				} else if (enemy != null) {
					enemyMiniStatsVisible = true;
					SetupUnitButton(enemyButton, enemy, false, false, u => {
						if (!IgTutorialHacks.blockEnemyUnitTapButton)
							IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraTask[] { new IgCameraLookAt(u) });
						else
							IgTutorialHacks.TryBlocked();
					},
					u => {
						if (!IgTutorialHacks.blockEnemyUnitDoubleTapButton)
							IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitInfo(u);
						else
							IgTutorialHacks.TryBlocked();
					}, null);
					rights = true;
				} else if (deadUnit != null) {
					enemyMiniStatsVisible = false;
					SetupDeadUnitButton(enemyButton, targetCell, c => {
						if (c.isValid && !IgTutorialHacks.blockEnemyUnitTapButton)
							IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraTask[] { new IgCameraLookAt(IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenter(c)) });
						else
							IgTutorialHacks.TryBlocked();
					});
					rights = true;
				} else {
					enemyMiniStatsVisible = false;
					// Tap handling order: a tutorial block wins, then the task hook may consume
					// the tap, then a valid cell moves the camera, and an invalid cell counts as a
					// blocked try.
					SetupNoUnitButton(enemyButton, targetCell, c => {
						if (IgTutorialHacks.blockEnemyUnitTapButton)
							IgTutorialHacks.TryBlocked();
						else if (showTaskByEnemyUnit != null && showTaskByEnemyUnit())
							return;
						else if (c.isValid)
							IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraTask[] { new IgCameraLookAt(IgSingletonMonoBehaviour<IgGrid>.i.CalcCellCenter(c)) });
						else
							IgTutorialHacks.TryBlocked();
					});
					rights = true;
				}

				// When a body lies in the cell, the attack and skill buttons are left out and only
				// resurrect can appear.
				if (deadUnit == null && !IgTutorialHacks.hideButtonUnitAttack) {
					if (SetupSkillButton(new SSP { skill = ally.parms.primary, target = enemy, cell = targetCell, buttonName = "Attack" },
						rightSkillButtons[rightSkills.Count], busy || IgTutorialHacks.IsUnitAttackBlocked(enemy)))
						rightSkills.Add(ally.parms.primary);
				}
				if (deadUnit == null && !IgTutorialHacks.hideButtonUnitSkillA) {
					if (SetupSkillButton(new SSP { skill = ally.parms.secondaryA, target = enemy, cell = targetCell, buttonName = "Attack A" },
						rightSkillButtons[rightSkills.Count], busy || IgTutorialHacks.blockUnitSkillA))
						rightSkills.Add(ally.parms.secondaryA);
				}
				if (deadUnit == null && !IgTutorialHacks.hideButtonUnitSkillB) {
					var skillSecondaryB = ally.parms.secondaryB;
					if (skillSecondaryB != null) {
						if (!skillSecondaryB.raw.item && !skillSecondaryB.useOnSelf) {
							if (SetupSkillButton(new SSP { skill = skillSecondaryB, target = enemy, cell = targetCell, buttonName = "Attack B" },
								rightSkillButtons[rightSkills.Count], busy || IgTutorialHacks.blockUnitSkillB))
								rightSkills.Add(skillSecondaryB);
						}
					}
				}
				if (!IgTutorialHacks.hideButtonUnitResurrect && ally.parms.resurrect != null && deadUnit != null) {
					if (SetupSkillButton(new SSP { skill = ally.parms.resurrect, cell = targetCell, buttonName = "Resurrect" },
						rightSkillButtons[rightSkills.Count], busy))
						rightSkills.Add(ally.parms.resurrect);
				}

				if (rightSkills.Count > 0)
					rights = true;
				rightPanelBack.UpdateMesh(rightSkills.Count);
				for (int j = rightSkills.Count; j < rightSkillButtons.Length; ++j)
					rightSkillButtons[j].Show(false);

				// Uses Unity's overloaded bool conversion on the enemy object together with the
				// stats-visibility flag.
				if (enemy && enemyMiniStatsVisible) {
					Util.SetActiveSafe(enemyHp.gameObject, true, true);
					enemyHp.value = enemy.visualHealthRatio;
					enemyHp.color = IgSingletonMonoBehaviour<IgCombatUI>.i.HealthColor(enemy.visualHealthRatio);
					enemyHp.Update();
					enemyHpValue.SetRenderableRecursively(true);
					enemyHpValue.Text = "" + enemy.visualHealth;
					enemyArmorValue.SetRenderableRecursively((enemy.actualArmor > 0));
					enemyArmorValue.Text = "" + enemy.actualArmor;
				} else {
					Util.SetActiveSafe(enemyHp.gameObject, false, true);
					enemyHpValue.SetRenderableRecursively(false);
					enemyArmorValue.SetRenderableRecursively(false);
				}
			}
			if (ally == null || !rights) {
				if (rightPanelVisible) {
					rightPanel.DismissImmediate();
					rightPanelVisible = false;
				}
			}
		}

		// After any rebuild with an ally, later panel appearances skip the bring-in animation.
		if (update || enemyChanged) {
			if (ally != null) {
				showPanelsImmediate = true;
			}
		}

		lastCell = targetCell;
		// Cleared after both panels have been handled, so a single UpdateRequired call forces both
		// rebuilds exactly once.
		needUpdate = false;
	}

	/// <summary>
	/// A unit still playing its death counts as alive, so its buttons and stats stay shown until
	/// that finishes.
	/// </summary>
	static bool IsUnitAliveMode(IgUnit _unit)
	{
		return _unit != null && (_unit.visualAlive || _unit.processDeath);
	}

	/// <summary>
	/// The icon name is statId plus a size suffix. Action points are hidden for bosses that are not
	/// mini-bosses and for units flagged hide_ap, and negative values are clamped to 0. The
	/// countdown appears only for a unit that is neither alive nor completely dead.
	/// </summary>
	private void SetupUnitButton(IgUnitActionButton btn, IgUnit _unit, bool allyUnit, bool small, System.Action<IgUnit> _tapAction, System.Action<IgUnit> _doubleTapAction, System.Func<Vector3, bool> _swipeAction)
	{
		btn.Show(true);
		string iconName = _unit.statId + (small ? "_ROUND SM" : "_ROUND");
		var color = IgSingletonMonoBehaviour<IgIconsManager>.instance.FindColor(_unit.parms.clas.ToString());
		bool isUnitAliveMode = IsUnitAliveMode(_unit);
		bool showAP = isUnitAliveMode;
		if (_unit.isBoss && !_unit.isMiniBoss)
			showAP = false;
		if (_unit.parms.raw.hide_ap)
			showAP = false;
		btn.SetupIcon(IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon(iconName, false));
		btn.SetupIconColor(color);
		btn.SetupIconRatio(isUnitAliveMode ? 1 : 0);
		btn.SetupAP(showAP, Mathf.Max(0, _unit.visualActionPoints), !_unit.CanAct());
		btn.ShowCooldown(isUnitAliveMode || _unit.completelyDead ? 0 : _unit.deathCountdown);
		btn.SetupType(_unit.isBoss ? "Boss" : string.Empty);
		btn.SetupActionsDouble(() => _tapAction(_unit), () => _doubleTapAction(_unit), _swipeAction, null);
	}

	/// <summary>
	/// The empty-cell icon comes from the current mission pack's ident, or from the tutorial pack
	/// when no mission or pack is set.
	/// </summary>
	private void SetupNoUnitButton(IgUnitActionButton btn, IgCoord _cell, System.Action<IgCoord> _tapAction)
	{
		string iconName = string.Empty;
		if (IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission != null && IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission.pack != null)
			iconName = "EMPTY_" + IgSingletonMonoBehaviour<IgGame>.i.missionParams.mission.pack.ident + "_ROUND";
		else
			iconName = "EMPTY_" + IgDatabase.MissionPack.Ident.TUTOR + "_ROUND";

		btn.Show(true);
		btn.SetupIcon(IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon(iconName, false));
		btn.SetupIconColor(IgSingletonMonoBehaviour<IgIconsManager>.i.EmptyColor);
		btn.SetupIconRatio(1);
		btn.SetupAP(false, 0, false);
		btn.ShowCooldown(0);
		btn.SetupActionsDouble(() => _tapAction(_cell), () => { }, null, null);
		btn.SetupType(string.Empty);
	}

	private void SetupDeadUnitButton(IgUnitActionButton btn, IgCoord _cell, System.Action<IgCoord> _tapAction)
	{
		string iconName = "DEAD_BODY_ROUND";
		btn.Show(true);
		btn.SetupIcon(IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon(iconName, false));
		btn.SetupIconColor(IgSingletonMonoBehaviour<IgIconsManager>.i.FindColor("DeadBody"));
		btn.SetupIconRatio(1);
		btn.SetupAP(false, 0, false);
		btn.ShowCooldown(0);
		btn.SetupActionsDouble(() => _tapAction(_cell), () => { }, null, null);
		btn.SetupType(string.Empty);
	}

	/// <summary>
	/// Arguments for one skill button; item is the index into the owner's item list, and -1 marks a
	/// non-item skill.
	/// </summary>
	class SSP
	{
		public IgUnit owner;
		public IgSkill skill;
		public IgUnit target;
		public IgCoord cell;
		public string buttonName;
		public int item = -1;
	}

	/// <summary>
	/// Returns false without touching the button when the skill, its owner or the owner's alive
	/// mode is missing. The caller then does not record the skill, so the next skill reuses the
	/// same button slot.
	/// </summary>
	private bool SetupSkillButton(SSP ssp, IgUnitActionButton btn, bool blocked)
	{
		if (ssp.skill != null && ssp.skill.owner != null && IsUnitAliveMode(ssp.skill.owner)) {
			var combat = IgSingletonMonoBehaviour<IgGame>.instance.combat;

			btn.Show(true);
			string icon;
			if (ssp.skill.type == IgSkill.Type.Primary) {
				bool bonusDamage = ssp.skill.owner.CheckAdditionalTargetDamageWithoutAmmo() || ssp.skill.owner.CheckAdditionalSplashDamageWithoutAmmo();
				bool returnFireInfo = false;
				bool returnFire = ssp.skill.owner.CheckAdditionalReturnFire(out returnFireInfo);
				// Example: bonus damage without return fire gives 2 + 0 = 2, which selects
				// "bonus_dmg_attack".
				int index = (bonusDamage ? 2 : 0) + (returnFire ? 1 : 0);
				switch (index) {
				case 3: icon = "bonus_return_fire_dmg_attack"; break;
				case 2: icon = "bonus_dmg_attack"; break;
				case 1: icon = "bonus_return_fire_attack"; break;
				default: case 0: icon = "attack"; break;
				}
			} else {
				icon = ssp.skill.id;
			}

			string back;
			if (ssp.item != -1)
				back = "back_on_item";
			else if (ssp.skill.useOnSelf || ssp.skill.isResurrect)
				back = "back_on_self";
			else
				back = "back_on_enemy";

			// A self-used skill gets "back_on_self" as its first background and "back_on_enemy" as
			// its second.
			string back2 = back;
			if (ssp.skill.useOnSelf)
				back2 = "back_on_enemy";

			btn.SetupIcon(IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon(icon, false),
				IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon(back, false),
				IgSingletonMonoBehaviour<IgIconsManager>.instance.GetIcon(back2, false));

			bool isTired = false;
			int ap = ssp.skill.actualUseCost;
			bool showAP = ap > 0;
			int cooldown = 0;
			// A Blocked result shows AP as -1 and marks the button tired. A Cooldown result shows
			// the turns left and hides AP. NotEnoughAP is checked separately and can combine with
			// either.
			var skillData = IgSingletonMonoBehaviour<IgCombat>.i.CanUseSkill(ssp.skill, ssp.target, ssp.cell);
			IgLocString notAvailable = IgCombatUI.CantUseSkillTooltip(skillData, ssp.skill);
			if ((skillData & IgCombat.CantUseSkill.Blocked) != 0) {
				showAP = true;
				ap = -1;
				isTired = true;
			} else if ((skillData & IgCombat.CantUseSkill.Cooldown) != 0) {
				cooldown = combat.CooldownTurnsLeft(ssp.skill);
				showAP = false;
			}

			if ((skillData & IgCombat.CantUseSkill.NotEnoughAP) != 0) {
				isTired = true;
			}

			if (blocked)
				isTired = true;

			// Press-and-hold shows or hides the skill info popup, but only when guide info is
			// allowed and the popup exists.
			System.Action<bool> tapAndHold = show => {
				if (!IgGuideDialog.IsSkillInfoAvailable())
					return;
				if (!IgSingletonMonoBehaviour<IgUnitInfoLong>.isInstantiated)
					return;
				if (show)
					IgSingletonMonoBehaviour<IgUnitInfoLong>.instance.StandartShow(btn.gameObject.transform.position, ssp.skill, false, false);
				else
					IgSingletonMonoBehaviour<IgUnitInfoLong>.instance.StandartHide();
			};
			btn.ShowCooldown(cooldown);
			btn.SetupAP(showAP, ap, isTired);
			// Blocked buttons ignore taps, unavailable ones show a tooltip balloon over the owner,
			// and the listed boss skill ids call their own IgBossStuff handlers. Items and other
			// skills re-check IsActionsBlocked when tapped.
			if (blocked) {
				btn.SetupIconRatio(0);
				btn.SetupActionsLong(() => { }, tapAndHold, null, null);
			} else if (notAvailable != null) {
				btn.SetupIconRatio(0);
				btn.SetupActionsLong(() => {
					IgSingletonMonoBehaviour<IgCombatUI>.i.ShowUnitBalloon(ssp.skill.owner, notAvailable);
				}, tapAndHold, null, null);
			} else {
				btn.SetupIconRatio(1);
				string name = ssp.buttonName;
				if (ssp.skill.id == "w_eldedex_boss_machinegun_1") {
					btn.SetupActionsLong(() => IgBossStuff.DesperadoPrimaryTest(ssp.skill.owner), tapAndHold, null, null);
				} else if (ssp.skill.id == "w_eldedex_boss_machinegun_2") {
					btn.SetupActionsLong(() => IgBossStuff.DesperadoSecondaryATest(ssp.skill.owner), tapAndHold, null, null);
				} else if (ssp.skill.id == "w_eldedex_boss_machinegun_3") {
					btn.SetupActionsLong(() => IgBossStuff.DesperadoSecondaryB(ssp.skill.owner), tapAndHold, null, null);
				} else if (ssp.skill.id == "w_sam_boss_assault_3") {
					btn.SetupActionsLong(() => IgBossStuff.AdenAngerHealth(ssp.skill.owner), tapAndHold, null, null);
				} else if (ssp.item != -1) {
					btn.SetupActionsLong(() => {
						if (!IsActionsBlocked())
							combat.TryUseItem(ssp.owner, ssp.item);
					}, tapAndHold, null, name);
				} else {
					btn.SetupActionsLong(() => {
						if (!IsActionsBlocked())
							combat.TryUseSkill(ssp.skill, ssp.target, ssp.cell);
					}, tapAndHold, null, name);
				}
			}

			return true;
		}
		return false;
	}

	bool SwipeUnitsMain(Vector3 shift)
	{
		if (!IgTutorialHacks.blockAllyUnitsSwipeButton)
			return SwipeUnits(shift, true);
		IgTutorialHacks.TryBlocked();
		return false;
	}

	bool SwipeUnitsMini(Vector3 shift)
	{
		if (!IgTutorialHacks.blockAllyUnitsSwipeButton)
			return SwipeUnits(shift, false);
		IgTutorialHacks.TryBlocked();
		return false;
	}

	/// <summary>
	/// Example: with threshold 10, shift.x = -15 on the main button passes true; on a mini button
	/// it passes false, reversing the direction.
	/// </summary>
	bool SwipeUnits(Vector3 shift, bool main)
	{
		if (Mathf.Abs(shift.x) < swipeThreshold)
			return false;
		IgCombatUI.SwipeUnits(shift.x < 0 == main);
		return true;
	}

	/// <summary>
	/// Resets every change cache and sets needUpdate, so the next LateUpdate rebuilds both panels.
	/// </summary>
	public void UpdateRequired()
	{
		allyTag = IgModTag.zero;
		enemyTag = IgModTag.zero;
		lastCell = IgCoord.invalid;
		allyVisualHealth = -1;
		enemyVisualHealth = -1;
		allyVisualActionPoints = -1;
		enemyVisualActionPoints = -1;
		needUpdate = true;
	}

	/// <summary>
	/// Returns true and stores the new value only when the unit exists and its visual health
	/// differs from the cache; a null unit leaves the cache untouched.
	/// </summary>
	bool UpdateVisualHealth(IgUnit unit, ref int prevVisualHealth)
	{
		if (unit == null)
			return false;
		if (prevVisualHealth == unit.visualHealth)
			return false;
		prevVisualHealth = unit.visualHealth;
		return true;
	}

	bool UpdateVisualActionPoints(IgUnit unit, ref int prevVisualActionPoints)
	{
		if (unit == null)
			return false;
		if (prevVisualActionPoints == unit.visualActionPoints)
			return false;
		prevVisualActionPoints = unit.visualActionPoints;
		return true;
	}

	#region API
	/// <summary>
	/// Returns null for an index outside the skills currently shown on the left.
	/// </summary>
	public IgSkill GetLeftButtonSkill(int id)
	{
		if (id < 0 || id >= leftSkills.Count)
			return null;
		return leftSkills[id];
	}

	public IgSkill GetRightButtonSkill(int id)
	{
		if (id < 0 || id >= rightSkills.Count)
			return null;
		return rightSkills[id];
	}

	/// <summary>
	/// Stores a wrapper that always calls onTap with true; passing null removes the hook.
	/// </summary>
	public void SetTaskByEnemyUnit(System.Func<bool, bool> onTap)
	{
		if (onTap == null)
			showTaskByEnemyUnit = null;
		else
			showTaskByEnemyUnit = () => onTap(true);
	}
	#endregion
}

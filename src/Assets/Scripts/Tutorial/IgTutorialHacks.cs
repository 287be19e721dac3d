/*
 * Holds the tutorial's input and interface blocks as global static flags that any code can read
 * and set. SetAll uses reflection to switch on every public static bool field that lacks
 * IndividualSet, and ResetAll switches off every public static bool field. The six flags exposed
 * as properties keep their values in private fields, which that reflection never reaches. They
 * change only through their setters, and each setter raises OnChangeBlock. Both SetAll and
 * ResetAll also clear the selectable cell, unit and cell list.
 */
using System;
	using System.Reflection;

/// <summary>
///  Атрибут для блокировок, что бы не ставить все блоки
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class IndividualSet:Attribute
{
}

/// <summary>
/// Блоки ввода для туториала
/// </summary>
[SaveGameSerialize]
	public class IgTutorialHacks
	{
		// ввод игрока
		public static bool blockInput;
		
		// съемка камеры
		public static bool blockCameraMove;
		public static bool blockCameraZoom;

		// выделение юнитов
		public static bool blockAllySelect;
		public static bool blockEnemySelect;
		
		// ходьба/атака юнитов
		public static bool blockUnitMove;
		public static bool blockCellSelect;
		public static bool blockUnitAttack;
		public static bool blockUnitSkillA;
		public static bool blockUnitSkillB;
		public static bool blockUnitItem;
		/// <summary>
		/// Because of IndividualSet, SetAll leaves this flag alone, so it turns on only when set
		/// directly; IsUnitAttackBlocked reads it.
		/// </summary>
		[IndividualSet]
		public static bool blockInactiveUnitAttack;
		[IndividualSet]
		public static bool blockSpendActionPoints;
		
		// кнопки экрана
		public static bool blockNextTurn;

	    // свайп и обводка таскалки юнитов
        public static bool blockAllyUnitsSwipeButton;

		public static bool blockAllyUnitTapButton;
	    public static bool blockAllyUnitDoubleTapButton;
        public static bool blockEnemyUnitTapButton;
        public static bool blockEnemyUnitDoubleTapButton;

		public static bool blockInterruptFollow;
		
		public static bool blockReturnFire;
		
		public static bool blockLoot;
		
		public static bool blockAutoSelectAlly;

        public static bool blockMoveByButtons;

		// прятать кнопки
		[IndividualSet]
		public static bool hideButtonUnitAttack;
		[IndividualSet]
		public static bool hideButtonUnitSkillA;
		[IndividualSet]
		public static bool hideButtonUnitSkillB;
		[IndividualSet]
		public static bool hideButtonUnitResurrect;
		[IndividualSet]
		public static bool hideButtonUnitItems;
		[IndividualSet]
		public static bool hideButtonActiveUnit;
		[IndividualSet]
		public static bool hideButtonTeamUnits;
		[IndividualSet]
		public static bool hideButtonTargetUnit;
		
		// опции, не отображающиеся/недоступные на атаку
		[IndividualSet]
		public static bool ignoreOptionsCellsInfo;
		[IndividualSet]
		public static bool blockMissionSave;
	    [IndividualSet]
		public static bool blockHideTaskPanel;
		[IndividualSet]
		public static bool blockToolTips;
		[IndividualSet]
		public static bool blockShop;
		[IndividualSet]
		public static bool blockHints;
		[IndividualSet]
		public static bool blockBury;
        [IndividualSet]
		public static bool blockMoveCameraByButtons;
        [IndividualSet]
        public static bool blockBonusLoot;
	    
		// выделение объектов
		public static IgCoord? selectableCell;
		public static IgUnit selectableUnit;
		public static IgCoord[] buttonSelectableCells; // затычка для опции "не показывать кнопку атаки"

		// для того, чтобы блокировать алерт на клик по закрытому слоту. Обратный флаг, потому что при savegame->deserialize получим true все флаги и этот тоже
		public static bool blockInactiveSlotMessage;

		/// <summary>
		/// Only the six property setters raise this delegate, so writing a plain field directly or
		/// by reflection notifies no one.
		/// </summary>
		private static Action OnChanged;
		
		[DoNotSerialize]
		public static event Action OnChangeBlock
		{
			add { OnChanged += value; }
			remove { OnChanged -= value; }
		}

		[DoNotSerialize]
		public static event Action OnTryBlocked;
		/// <summary>
		/// Raises OnTryBlocked for its subscribers and does nothing when there are none, thanks to
		/// the null check.
		/// </summary>
		public static void TryBlocked()
		{
			if (OnTryBlocked != null)
				OnTryBlocked();
		}
		
		/// <summary>
		/// Write-only, and it gives ally and enemy selection the same value.
		/// </summary>
		public static bool blockUnitSelect {
			set { blockAllySelect = blockEnemySelect = value; }
		}
		
		/// <summary>
		/// Kept private so SetAll's and ResetAll's reflection over public fields skips it; the
		/// setter is the only way it changes.
		/// </summary>
		private static bool blockCellsInfoValue;
		public static bool blockCellsInfo
		{
			get { return blockCellsInfoValue; }
			set
			{
				// OnChanged fires on every assignment, even when the value is unchanged.
				blockCellsInfoValue = value;
				if (OnChanged != null)
					OnChanged();
			}
		}

		private static bool blockCloseAttackInfoValue;
		public static bool blockCloseAttackInfo
		{
			get { return blockCloseAttackInfoValue; }
			set
			{
				blockCloseAttackInfoValue = value;
				if (OnChanged != null)
					OnChanged();
			}
		}

		private static bool blockEnemySelectorValue;
		public static bool blockEnemySelector
		{
			get { return blockEnemySelectorValue; }
			set
			{
				blockEnemySelectorValue = value;
				if (OnChanged != null)
					OnChanged();
			}
		}

		private static bool blockAllyPathInfoValue;
		public static bool blockAllyPathInfo
		{
			get { return blockAllyPathInfoValue; }
			set
			{
				blockAllyPathInfoValue = value;
				if (OnChanged != null)
					OnChanged();
			}
		}
		
		private static bool blockAttackRangeValue;
		public static bool blockAttackRange
		{
			get { return blockAttackRangeValue; }
			set
			{
				blockAttackRangeValue = value;
				if (OnChanged != null)
					OnChanged();
			}
		}
		
		private static bool blockUnitInfoValue;
		public static bool blockUnitInfo
		{
			get { return blockUnitInfoValue; }
			set
			{
				blockUnitInfoValue = value;
				if (OnChanged != null)
					OnChanged();
			}
		}

		public static void SetAll()
		{
			var icls = typeof(IgTutorialHacks);
			foreach (var field in icls.GetFields(BindingFlags.Static | BindingFlags.Public))
			{
				// For example, blockInput becomes true while hideButtonUnitAttack keeps its value,
				// because it carries IndividualSet; fields of other types are skipped.
				if (field.FieldType == typeof(bool) && !Attribute.IsDefined(field, typeof(IndividualSet)))
					field.SetValue(null, true);
			}

			selectableCell = null;
			selectableUnit = null;
			buttonSelectableCells = null;
		}
		
		/// <summary>
		/// Sets seven hide flags, and hideButtonUnitResurrect is not among them.
		/// </summary>
		public static void HideAllButtons()
		{
			hideButtonUnitAttack = true;
			hideButtonUnitSkillA = true;
			hideButtonUnitSkillB = true;
			hideButtonUnitItems = true;
			hideButtonActiveUnit = true;
			hideButtonTeamUnits = true;
			hideButtonTargetUnit = true;
		}
		
		/// <summary>
		/// Each of the five setters raises OnChanged on its own, so subscribers run five times per
		/// call; blockUnitInfo is left unchanged.
		/// </summary>
		public static void BlockAllCellsInfo(bool in_block)
        {
			blockCellsInfo = in_block;
			blockCloseAttackInfo = in_block;
			blockEnemySelector = in_block;
			blockAllyPathInfo = in_block;
			blockAttackRange = in_block;
		}

		public static void ResetAll()
		{
			var icls = typeof(IgTutorialHacks);
			foreach (var field in icls.GetFields(BindingFlags.Static | BindingFlags.Public))
			{
				// Unlike SetAll, this also clears the fields that carry IndividualSet.
				if (field.FieldType == typeof(bool))
					field.SetValue(null, false);
			}

			// The property-backed flags are cleared through their setters here, because the
			// reflection loop above never reaches them; this also notifies OnChangeBlock
			// subscribers.
			BlockAllCellsInfo(false);
			blockUnitInfo = false;

			selectableCell = null;
			selectableUnit = null;
			buttonSelectableCells = null;
		}

		/// <summary>
		/// Clears only the four flags that gate walking, so every other block stays in force.
		/// </summary>
		public static void AllowWalk()
	    {
	        blockInput = false;
	        blockCellSelect = false;
	        blockUnitMove = false;
            blockMoveByButtons = false;
	    }

		/// <summary>
		/// If blockUnitAttack is on, attack is blocked. If it is off and blockInactiveUnitAttack is
		/// off, attack is allowed. When only blockInactiveUnitAttack is on, attack is blocked for a
		/// null target or one whose activeAIMode is false.
		/// </summary>
		public static bool IsUnitAttackBlocked(IgUnit target)
		{
			if (blockUnitAttack)
				return true;
			if (!blockInactiveUnitAttack)
				return false;
			if (target == null || !target.activeAIMode)
				return true;
			return false;
		}
		
		/// <summary>
		/// Gives false for a null skill and otherwise returns the skill's own isBlocked, without
		/// reading any static flag of this class.
		/// </summary>
		public static bool IsSkillBlocked(IgSkill skill)
		{
			if (skill == null)
				return false;
			if (skill.isBlocked)
				return true;
			return false;
		}
	}

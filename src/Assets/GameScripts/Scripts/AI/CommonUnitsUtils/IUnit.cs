using System;
using UnityEngine;

using LORROTEC.FendeTia.Ai.Units;
using LORROTEC.FendeTia.Ai.Units.Behaviours;

/// <summary>
/// NOREASON is the first member and so the default value.
/// </summary>
public enum ChangeStateReason
{
	NOREASON,
	CHANGE_LOGIN,
	CHANGE_ICON,
	CHANGE_WAITING,
}

namespace LORROTEC.FendeTia.AI.Units 
{

	/// <summary>
	/// Interface for units
	/// </summary>
	[SaveGameSerializeInterface]
	public interface IUnit {
		/// <summary>
		/// Gets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		int Id { get; }
		
		/// <summary>
		/// Gets coordinates
		/// </summary>
		Vector3 Position { get; }
		/// <summary>
		/// Gets the cell.
		/// </summary>
		/// <value>The grid coordinate.</value>
		IgCoord Coord { get; }
		/// <summary>
		/// Gets the angle.
		/// </summary>
		/// <value>The angle.</value>
		float Angle { get; }

		/// <summary>
		/// Gets the ap.
		/// </summary>
		/// <value>The ap.</value>
		int Ap { get; }

		/// <summary>
		/// Gets the max ap.
		/// </summary>
		/// <value>The max ap.</value>
		int MaxAp { get; }

		/// <summary>
		/// Gets the hp.
		/// </summary>
		/// <value>The hp.</value>
		int Hp { get; }
		/// <summary>
		/// Gets the max hp.
		/// </summary>
		/// <value>The max hp.</value>
		int MaxHp { get; }

		/// <summary>
		/// Gets the armor.
		/// </summary>
		/// <value>The armor.</value>
		int Armor { get; }
		/// <summary>
		/// Gets the max armor.
		/// </summary>
		/// <value>The max armor.</value>
		int MaxArmor { get; }
		/// <summary>
		/// Gets a value indicating whether this instance is dead.
		/// </summary>
		/// <value><c>true</c> if this instance is dead; otherwise, <c>false</c>.</value>
		bool IsDead { get; }

		/// <summary>
		/// Gets the ig unit.
		/// </summary>
		/// <value>The ig unit.</value>
		IgUnit IgUnit { get; }
		/// <summary>
		/// Gets the team.
		/// </summary>
		/// <value>The team.</value>
		IgTeam Team { get; }
		
		/// <summary>
		/// Gets the name of the primary attack.
		/// </summary>
		/// <value>The name of the primary attack.</value>
		string PrimaryAttackName { get; }
		
		/// <summary>
		/// Gets the class of this unit
		/// </summary>
		IgUnit.Class UnitClass { get; }
		/// <summary>
		/// Gets the action priority.
		/// </summary>
		/// <value>The action priority.</value>
		int ActionPriority { get; }
		
		/// <summary>
		/// Gets the stat identifier.
		/// </summary>
		/// <value>The stat identifier.</value>
		string StatId { get; }
		
		/// <summary>
		/// Gets the move cost.
		/// </summary>
		/// <value>The move cost.</value>
		int MoveCost { get; }
		
		/// <summary>
		/// Gets the movement distance available.
		/// </summary>
		/// <value>The movement distance available.</value>
		int MovementDistanceAvailable { get; }

		/// <summary>
		/// Gets the max movement distance.
		/// </summary>
		/// <value>The max movement distance.</value>
		int MaxMovementDistance { get; }

		/// <summary>
		/// Gets the primary attack cost.
		/// </summary>
		/// <value>The primary attack cost.</value>
		int PrimaryAttackCost { get; }
		/// <summary>
		/// Gets the secondary A skill cost.
		/// </summary>
		int SecondaryACost { get; }
		/// <summary>
		/// Gets the secondary B skill cost.
		/// </summary>
		int SecondaryBCost { get; }

		/// <summary>
		/// Gets the primary attack range.
		/// </summary>
		/// <value>The primary attack range.</value>
		int PrimaryAttackRange { get; }
		/// <summary>
		/// Gets the turn attack range.
		/// </summary>
		int TurnAttackRange { get; }

		/// <summary>
		/// Gets the visibility range.
		/// </summary>
		/// <value>The visibility range.</value>
		float VisibilityRange { get; }
		/// <summary>
		/// Gets the audability range.
		/// </summary>
		/// <value>The audability range.</value>
		float AudibilityRange { get; }

		/// <summary>
		/// Gets the type of the behaviour.
		/// </summary>
		/// <value>The type of the behaviour.</value>
		BehaviourType BehaviourType { get; }

		/// <summary>
		/// Gets a value indicating whether there is no ai in this unit.
		/// </summary>
		/// <value><c>true</c> if dummy mode; otherwise, <c>false</c>.</value>
		bool DummyMode { get; }

		/// <summary>
		/// Gets or sets the attack unit.
		/// </summary>
		/// <value>The attack unit.</value>
		IgUnit AttackUnit { get; set; }

		/// <summary>
		/// Gets the priority attack class.
		/// </summary>
		/// <value>The priority attack class.</value>
		IgUnit.Class PriorityAttackClass { get; }

		/// <summary>
		/// Gets the squad.
		/// </summary>
		/// <value>The name of the squad.</value>
		string Squad { get; }

		/// <summary>
		/// Gets or sets the state of the perception.
		/// </summary>
		/// <value>The state of the perception.</value>
		PerceptionState PerceptionState { get; set; }


		/// <summary>
		/// Gets or sets the route.
		/// </summary>
		/// <value>The route.</value>
		IgPatrolRoute Route { get; set; }

		/// <summary>
		/// Gets or sets the destination points.
		/// </summary>
		/// <value>The destination points.</value>
		IgDestinationPoints DestinationPoints { get; set; }

		/// <summary>
		/// Determines whether this instance is burning.
		/// </summary>
		/// <returns><c>true</c> if this instance is burning; otherwise, <c>false</c>.</returns>
		bool IsBurning();

		/// <summary>
		/// Determines whether this instance is in panic.
		/// </summary>
		/// <returns><c>true</c> if this instance is in panic; otherwise, <c>false</c>.</returns>
		bool IsInPanic();

		/// <summary>
		/// Determines whether this instance is in smoke.
		/// </summary>
		/// <returns><c>true</c> if this instance is in smoke; otherwise, <c>false</c>.</returns>
		bool IsInSmoke();
		
		/// <summary>
		/// A smoke check separate from IsInSmoke; callers pick the one they need.
		/// </summary>
		bool IsInNonAISmoke();

		/// <summary>
		/// Determines whether smoke is disregarded for this unit.
		/// </summary>
		bool IgnoreSmoke();

		/// <summary>
		/// Activates this unit.
		/// </summary>
		void Activate();


		/// <summary>
		/// Determines whether this unit is busy.
		/// </summary>
		bool IsBusy();



		/// <summary>
		/// Tries to follow the given path and returns whether the attempt was made.
		/// </summary>
		bool TryToFollowPath(IgCombat.PathDetails pathDetails);



		/// <summary>
		/// Interrupts the follow path.
		/// </summary>
		void InterruptFollowPath();
		/// <summary>
		/// Called when [new enemy spotted].
		/// </summary>
		/// <param name="u">The u.</param>
		void OnNewEnemySpotted (IUnit u);

		/// <summary>
		/// Looks at the specified position.
		/// </summary>
		/// <param name="pos">Position.</param>
		void LookAt (Vector3 pos);

		/// <summary>
		/// Checks the no obstacles between this unit and otherUnit.
		/// </summary>
		/// <returns><c>true</c>, if no obstacles, <c>false</c> otherwise.</returns>
		/// <param name="otherUnit">Other unit.</param>
		bool CheckNoObstacles (IUnit otherUnit);
		/// <summary>
		/// Obstacle check separate from CheckNoObstacles, paired the same way as IsInNonAISmoke.
		/// </summary>
		bool CheckNoAIObstacles (IUnit otherUnit);

		/// <summary>
		/// Checks if the otherUnit is in visibility range from this unit.
		/// </summary>
		/// <returns><c>true</c>, if in visibility range, <c>false</c> otherwise.</returns>
		/// <param name="otherUnit">Other unit.</param>
		bool CheckInVisibilityRange (IUnit otherUnit);
		
		/// <summary>
		/// Checks the in audibility range.
		/// </summary>
		/// <returns><c>true</c>, if in audibility range, <c>false</c> otherwise.</returns>
		/// <param name="otherUnit">Other unit.</param>
		bool CheckInAudibilityRange (IUnit otherUnit);
		/// <summary>
		/// Checks if the otherUnit is in attack range from this unit.
		/// </summary>
		/// <returns><c>true</c>, if in attack range, <c>false</c> otherwise.</returns>
		/// <param name="otherUnit">Other unit.</param>
		bool CheckInAttackRange (IUnit otherUnit);
		
		/// <summary>
		/// Determines whether this can attack now to target.
		/// </summary>
		/// <returns><c>true</c> if this instance can attack now the specified target; otherwise, <c>false</c>.</returns>
		/// <param name="target">Target.</param>
		bool CanAttackNow(IUnit target);

		/// <summary>
		/// Determines whether this can attack from here the specified target.
		/// </summary>
		/// <returns><c>true</c> if this instance can attack from here the specified target; otherwise, <c>false</c>.</returns>
		/// <param name="target">Target.</param>
		bool CanAttackFromHere(IUnit target);

		/// <summary>
		/// Try to attack a unit with a skill of a type
		/// </summary>
		/// <returns><c>true</c>, if attack was tryed, <c>false</c> otherwise.</returns>
		/// <param name="target">Target.</param>
		/// <param name="skillType">Skill type.</param>
		bool TryAttack (IUnit target, IgSkill.Type skillType);
		/// <summary>
		/// Try to attack a unit with a skill of a type
		/// </summary>
		/// <returns><c>true</c>, if attack was tryed, <c>false</c> otherwise.</returns>
		/// <param name="pos">Position.</param>
		/// <param name="skillType">Skill type.</param>
		bool TryAttack (IgCoord pos, IgSkill.Type skillType);
		/// <summary>
		/// Try to attack a unit with a skill of a type
		/// </summary>
		/// <returns><c>true</c>, if attack was tryed, <c>false</c> otherwise.</returns>
		/// <param name="positions">Array of possible positions to attack.</param>
		/// <param name="skillType">Skill type.</param>
		bool TryAttack (IgCoord[] positions, IgSkill.Type skillType);
		/// <summary>
		/// Try to use a skill on a unit
		/// </summary>
		/// <returns><c>true</c>, if the use of the skill was tryed, <c>false</c> otherwise.</returns>
		/// <param name="skill">Skill.</param>
		bool TryUseSkill (IgSkill skill, bool setupCamera);

		/// <summary>
		/// Gets the zone for a custom skill.
		/// </summary>
		/// <returns>The skill custom zone.</returns>
		/// <param name="skillId">Skill identifier.</param>
		IgZone GetSkillCustomZone (string skillId);

		/// <summary>
		/// Sets the zone for a custom skill.
		/// </summary>
		/// <param name="skillId">Skill identifier.</param>
		/// <param name="zone">Zone.</param>
		void SetSkillCustomZone (string skillId, IgZone zone);

		/// <summary>
		/// Draws the ui gizmos.
		/// </summary>
		void DrawGizmos();

		/// <summary>
		/// Determines whether this instance is in same squad the specified unit.
		/// </summary>
		/// <returns><c>true</c> if this instance in same squad the specified unit; otherwise, <c>false</c>.</returns>
		/// <param name="unit">Unit.</param>
		bool InSameSquad(IUnit unit);
	}
}

using System.Collections.Generic;
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Services;
using LORROTEC.FendeTia.Ai.Units;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai
{
	/// <summary>
	/// Keeps the attacks made since each AI team last looked at them,
	/// so that the perceptions of its units learn who was hit and by whom.
	/// </summary>
	public class AttackRegistry : IAttackRegistry, IInitializableService
	{
		private IUnitCollection _units;

		// attacks not yet taken into account, by the AI team that will look at them
		private readonly Dictionary<IgTeam, List<AttackInfo>> _pending = new Dictionary<IgTeam, List<AttackInfo>>();

		public void Init(IServiceLocator locator)
		{
			_units = locator.FindService<IUnitCollection>();
		}

		/// <summary> IgCombat.SkillUsedEvent: the skill reached the unit </summary>
		public void SkillUsedHandler(IgSkill skill, IgUnit target)
		{
			if (skill == null || skill.owner == null || target == null)
				return;

			// Hits on units that are not enemies are not recorded.
			if (skill.owner.team.RelationTo(target.team) != IgTeam.Relation.Enemy)
				return;

			IUnit attacker = _units.GetUnitByIgUnit(skill.owner);
			IUnit victim = _units.GetUnitByIgUnit(target);
			if (attacker == null || victim == null)
				return;

			var attack = new AttackInfo(attacker, victim, skill.raw.suspiciousForAI);
			// Only teams that already have a list get the attack. A list appears on a team's first
			// GetAttacksByTargetTeam or Clear call. All lists share the same AttackInfo.
			foreach (var attacks in _pending.Values)
			{
				attacks.Add(attack);
			}
		}

		public IEnumerable<AttackInfo> GetAttacksByTargetTeam(IgTeam aiTeam, IgTeam targetTeam)
		{
			// FindAll returns a new list, so a later Clear leaves it as it was.
			return GetPending(aiTeam).FindAll(a => a.Target.Team == targetTeam);
		}

		public void Clear(IgTeam team)
		{
			GetPending(team).Clear();
		}

		/// <summary> Forgets the attacks whose units have left the game </summary>
		public void Refresh()
		{
			foreach (var attacks in _pending.Values)
			{
				// An attack is dropped when either of its units has lost its IgUnit.
				attacks.RemoveAll(a => a.Attacker.IgUnit == null || a.Target.IgUnit == null);
			}
		}

		public void DrawGizmos()
		{
			Gizmos.color = Color.red;
			foreach (var attacks in _pending.Values)
			{
				foreach (var attack in attacks)
				{
					Gizmos.DrawLine(attack.Attacker.Position, attack.Target.Position);
				}
			}
		}

		private List<AttackInfo> GetPending(IgTeam team)
		{
			List<AttackInfo> attacks;
			if (!_pending.TryGetValue(team, out attacks))
			{
				attacks = new List<AttackInfo>();
				_pending.Add(team, attacks);
			}
			return attacks;
		}
	}
}

using System.Linq;
using LORROTEC.FendeTia.AI;
using LORROTEC.FendeTia.AI.Units;
using LORROTEC.FendeTia.Ai.Services;
using LORROTEC.FendeTia.Ai.Squad;
using LORROTEC.FendeTia.Ai.Units;

namespace LORROTEC.FendeTia.Ai
{
	/// <summary>
	/// What the rest of the game asks of the AI of one team.
	/// </summary>
	[SaveGameSerialize]
	public class AiApi : IAiApi, ITeamService
	{
		[DoNotSerialize]
		private IUnitCollection _units;

		[DoNotSerialize]
		private IUnitAiCollection _unitAis;

		[DoNotSerialize]
		private ISquadCollection _squads;

		public AiApi()
		{
		}

		/// <summary>
		/// The fields are not saved, so every Init, including the one after loading, looks the
		/// services up again.
		/// </summary>
		public void Init(IServiceLocator locator, IgTeam team, bool afterDeserialize)
		{
			_units = locator.FindService<IUnitCollection>();
			_unitAis = locator.FindTeamService<IUnitAiCollection>(team);
			_squads = locator.FindTeamService<ISquadCollection>(team);
		}

		public void AddUnitToAiTeam(IgUnit unit)
		{
			// The unit AI must exist before AddUnitToSquad, which finds it through
			// GetUnitAIByIgUnit.
			_unitAis.AddUnit(_units.GetUnitByIgUnit(unit));
			AddUnitToSquad(unit);
		}

		public void RemoveUnitFromAiTeam(IgUnit unit)
		{
			// Leaves the squad first: once the unit AI is removed, RemoveUnitFromSquad can no
			// longer find it.
			RemoveUnitFromSquad(unit);
			_unitAis.RemoveUnit(_units.GetUnitByIgUnit(unit));
		}

		public bool UnitInAiTeam(IgUnit unit)
		{
			return GetUnitAIByIgUnit(unit) != null;
		}

		/// <summary> Puts the unit into the squad it is assigned to (IgUnit.squad) </summary>
		public void AddUnitToSquad(IgUnit unit)
		{
			IUnitAi unitAi = GetUnitAIByIgUnit(unit);
			if (unitAi == null || string.IsNullOrEmpty(unitAi.Unit.Squad))
				return;

			ISquad squad = _squads.GetOrCreateSquad(unitAi.Unit.Squad);
			// Already in that squad. Otherwise the unit leaves its old squad before joining.
			if (unitAi.Squad == squad)
				return;

			RemoveUnitFromSquad(unit);
			squad.AddUnit(unitAi);
			_squads.NeedUpdate();
		}

		public void RemoveUnitFromSquad(IgUnit unit)
		{
			IUnitAi unitAi = GetUnitAIByIgUnit(unit);
			if (unitAi == null || unitAi.Squad == null)
				return;

			unitAi.Squad.RemoveUnit(unitAi);
			_squads.NeedUpdate();
		}

		public void AssignRouteToSquad(string squad, IgPatrolRoute route)
		{
			_squads.GetOrCreateSquad(squad).SetRoute(route);
			_squads.NeedUpdate();
		}

		public IUnitAi GetUnitAIByIgUnit(IgUnit unit)
		{
			IUnit u = _units.GetUnitByIgUnit(unit);
			return u == null ? null : _unitAis.GetUnitAi(u);
		}

		/// <summary> The units of this team that know where the target is </summary>
		public IgUnit[] GetEnemiesThatSeeUnit(IgUnit target)
		{
			IUnit t = _units.GetUnitByIgUnit(target);
			if (t == null)
				return null;

			// Stays null when no unit knows the target, so callers get null rather than an empty
			// array.
			IgUnit[] result = null;
			foreach (IUnitAi unitAi in _unitAis.Agents)
			{
				if (unitAi.Unit.IsDead || unitAi.Perception == null)
					continue;
				if (unitAi.Unit.Team.RelationTo(target.team) != IgTeam.Relation.Enemy)
					continue;
				if (unitAi.Perception.GetKnownTargets().Contains(t))
					IgUtils.ArrayAppend(ref result, unitAi.Unit.IgUnit);
			}
			return result;
		}
	}
}

/*
 * Has a unit bury dead bodies lying on given cells. Execute checks every known unit for dead ones
 * on each valid target cell and records the bodies whose burial starts. Update then succeeds once
 * every recorded body is idling, or reports UnitKilled if the burying unit dies.
 */
using System;
using LORROTEC.FendeTia.AI.Units;

namespace LORROTEC.FendeTia.Ai
{
	[SaveGameSerialize]
	public class BuryDeadsAction : IAiAction
	{
		[Serialize]
		IgCoord[] Targets = null;

		[Serialize]
		public IgUnit[] deadUnits = null;

		public BuryDeadsAction()
		{
		}

		public BuryDeadsAction(IUnit unit, IgCoord[] targets)
		{
			Unit = unit;
			Targets = targets;
			State = AiActionState.NotStarted;
		}

		#region IAiAction Members

		public bool IsAvaliableAction
		{
			get { return true; }
		}

		[Serialize]
		public IUnit Unit { get; private set; }

		public bool Grouped
		{
			set { }
		}

		[Serialize]
		public AiActionState State { get; private set; }

		public bool Finished
		{
			get { return State != AiActionState.NotStarted && State != AiActionState.InProgress; }
		}

		public void Execute()
		{
			foreach (IgCoord t in Targets)
			{
				if (!t.isValid)
					continue;

				foreach (IgUnit u in IgUnit.units)
				{
					if (u.coord != t)
						continue;
					if (u.alive)
						continue;
					// Only bodies whose BuryDeadBody call returns true are tracked, so if none
					// start, the next Update succeeds immediately.
					if (u.BuryDeadBody(Unit.IgUnit))
					{
						IgUtils.ArrayAppend(ref deadUnits, u);
					}
				}
			}
			State = AiActionState.InProgress;
		}

		public void Update()
		{
			if (State == AiActionState.InProgress)
			{
				if (Unit.IsDead)
				{
					State = AiActionState.UnitKilled;
					return;
				}
				if (deadUnits != null)
				{
					foreach (IgUnit u in deadUnits)
					{
						// A single body that is still busy keeps the whole action in progress for
						// this frame.
						if (!u.IsIdling())
							return;
					}
				}
				State = AiActionState.SuccessfullyCompleted;
			}
		}

		public void Interrupt()
		{
			throw new NotSupportedException();
		}

		public void DrawGizmos()
		{
		}

		#endregion
	}
}

/*
 * Drives a special move of a unit toward an endpoint within a radius. Execute asks the game to
 * track the unit and then starts the move. Update waits while the unit is busy and ends the action
 * once the unit's task queue no longer holds a special-move task.
 */
using LORROTEC.FendeTia.AI.Units;
using UnityEngine;


namespace LORROTEC.FendeTia.Ai.Actions
{
	[SaveGameSerialize]
	public class SpecialMoveAction : IAiAction
	{
		[Serialize]
		private Vector3 endpoint;
		[Serialize]
		private float radius;

		public SpecialMoveAction()
		{
		}

		public SpecialMoveAction(IUnit _unit, float _radius, Vector3 _endpoint)
		{
			endpoint = _endpoint;
			Unit = _unit;
			radius = _radius;
		}

		[Serialize]
		public AiActionState State { get; protected set; }

		public bool Finished
		{
			get { return State != AiActionState.NotStarted && State != AiActionState.InProgress; }
		}

		[Serialize]
		public IUnit Unit { get; private set; }

		public bool Grouped
		{
			set { }
		}

		public bool IsAvaliableAction
		{
			get { return true; }
		}

		public void Execute()
		{
			State = AiActionState.InProgress;
			IgSingletonMonoBehaviour<IgGame>.instance.TrackUnitWhileSpecialMove(Unit.IgUnit);
			Unit.IgUnit.MoveToPointSpecial(endpoint, radius);
		}

		public void Update()
		{
			if (State != AiActionState.InProgress)
				return;
			if (Unit.IsDead)
			{
				State = AiActionState.UnitKilled;
				return;
			}
			if (Unit.IsBusy())
				return;
			// When AP runs out, the action ends either way: as Interrupted if the move task is
			// already gone, otherwise as NoMoreAp.
			if (Unit.Ap < Unit.MoveCost)
			{
				State = AiActionState.NoMoreAp;
			}
			if (ActionCompleteOrInrerrupted())
			{
				if (State == AiActionState.InProgress)
				{
					State = AiActionState.SuccessfullyCompleted;
				}
				else
				{
					State = AiActionState.Interrupted;
				}
				return;
			}
		}
		/// <summary>
		/// The special move counts as over as soon as no IgAiTaskSpecialMove is left in the unit's
		/// task queue, whether it arrived or was cut short.
		/// </summary>
		public bool ActionCompleteOrInrerrupted()
		{
			return Unit.IgUnit.taskQueue.FindByType<IgAiTaskSpecialMove>() == null;
		}

		public void Interrupt()
		{
			// Only a move that is in progress is stopped on the unit.
			if (State == AiActionState.InProgress)
			{
				Unit.IgUnit.InterruptMoveSpecial();
			}
		}

		public void DrawGizmos()
		{
		}
	}
}

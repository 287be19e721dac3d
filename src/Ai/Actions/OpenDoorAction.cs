/*
 * Opens a door for a unit. Execute unlocks, opens and relocks the door in one call and marks the
 * action in progress. Update then reports success once the door reports itself open. Update sets
 * no other outcome, so the action stays in progress until the door is open, and Interrupt does
 * nothing.
 */
using LORROTEC.FendeTia.AI.Units;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai.Actions
{
	[SaveGameSerialize]
	public class OpenDoorAction : IAiAction
	{
		[Serialize]
		private IgDoor door;

		public OpenDoorAction()
		{}

		public OpenDoorAction(IUnit _unit, IgDoor _door)
		{
			Unit = _unit;
			door = _door;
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
			door.Unlock();
			door.Open();
			door.Lock();
			State = AiActionState.InProgress;
		}

		public void Update()
		{
			if (State == AiActionState.InProgress)
			{
				if (door.isOpen)
				{
					State = AiActionState.SuccessfullyCompleted;
				}
			}
		}

		public void Interrupt()
		{}

		public void DrawGizmos()
		{}
	}
}

/*
 * Runs several actions together as one. The constructor marks each member as grouped, Execute
 * starts all of them at once, and the group succeeds once every member has finished.
 */
using LORROTEC.FendeTia.AI.Units;

namespace LORROTEC.FendeTia.Ai.Actions
{
	[SaveGameSerialize]
	public class GroupAction : IAiAction
	{
		[Serialize]
		private IAiAction[] actions;

		public GroupAction()
		{
		}

		public GroupAction(IAiAction[] grp)
		{
			actions = grp;
			foreach (IAiAction act in actions)
			{
				act.Grouped = true;
			}

			State = AiActionState.NotStarted;
		}

		#region IAiAction Members

		public bool IsAvaliableAction
		{
			get
			{
				// A null or empty list counts as unavailable, and so does one whose entries are
				// all null. One available member is enough to make the group available.
				if (actions == null || actions.Length == 0)
				{ return false; }

				for (int i = 0; i < actions.Length; ++i)
				{
					if (actions[i] == null)
						continue;
					if (actions[i].IsAvaliableAction)
					{
						return true;
					}
				}
				return false;
			}
		}

		[Serialize]
		public AiActionState State { get; private set; }

		public bool Finished
		{
			get { return State != AiActionState.NotStarted && State != AiActionState.InProgress; }
		}

		public IUnit Unit
		{
			get { return null; }
		}

		public bool Grouped
		{
			set
			{
				foreach (IAiAction act in actions)
				{
					act.Grouped = value;
				}
			}
		}

		public void Execute()
		{
			State = AiActionState.InProgress;
			foreach (IAiAction act in actions)
			{
				act.Execute();
			}
		}

		public void Update()
		{
			if (State != AiActionState.InProgress)
				return;
			// Members are updated in order, and the loop stops at the first unfinished one, so
			// later members get no Update that frame. With members A and B, B is only updated once
			// A has finished. Any finished state counts toward the group's success.
			foreach (IAiAction act in actions)
			{
				act.Update();
				if (!act.Finished)
					return;
			}
			State = AiActionState.SuccessfullyCompleted;
		}

		public void Interrupt()
		{
			foreach (IAiAction act in actions)
			{
				act.Interrupt();
			}
		}

		public void DrawGizmos()
		{
			foreach (IAiAction act in actions)
			{
				act.DrawGizmos();
			}
		}

		#endregion
	}
}

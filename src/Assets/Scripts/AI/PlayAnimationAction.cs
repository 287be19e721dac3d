/*
 * Plays a named special idle animation on a unit and waits for it to end. Execute ends the action
 * at once as Interrupted when PlaySpecialIdle returns zero or less. Otherwise, Update first counts
 * down the delay and then reports UnitKilled, or success once the animation is no longer playing.
 */
using LORROTEC.FendeTia.AI.Units;
using UnityEngine;

namespace LORROTEC.FendeTia.Ai
{
	[SaveGameSerialize]
	public class PlayAnimationAction : IAiAction
	{
		[Serialize]
		float delay;
		[Serialize]
		string animname;

		public PlayAnimationAction()
		{
			Grouped = false;
		}

		public PlayAnimationAction(IUnit unit, string _animname, float _delay)
		{
			Grouped = false;
			Unit = unit;
			animname = _animname;
			delay = _delay;
		}

		#region IAiAction Members

		public bool IsAvaliableAction
		{
			get { return true; }
		}

		[Serialize]
		public IUnit Unit { get; private set; }

		[Serialize]
		public bool Grouped { private get; set; }

		[Serialize]
		public AiActionState State { get; private set; }

		public bool Finished
		{
			get { return State != AiActionState.NotStarted && State != AiActionState.InProgress; }
		}

		public void Execute()
		{
			if (Unit.IgUnit.animator.PlaySpecialIdle(animname) > 0)
			{
				State = AiActionState.InProgress;
			}
			else
			{
				State = AiActionState.Interrupted;
			}
		}

		public void Update()
		{
			if (State != AiActionState.InProgress)
				return;
			// While the delay is running, neither death nor the end of the animation is checked.
			if (delay > 0)
			{
				delay -= Time.deltaTime;
				return;
			}
			if (Unit.IsDead)
			{
				State = AiActionState.UnitKilled;
				return;
			}
			if (!Unit.IgUnit.animator.animation.IsPlaying(animname))
			{
				State = AiActionState.SuccessfullyCompleted;
			}
		}

		/// <summary>
		/// Stops every animation on the unit, not only this one, and sets Interrupted itself.
		/// </summary>
		public void Interrupt()
		{
			Unit.IgUnit.animator.StopAllAnimations();
			State = AiActionState.Interrupted;
		}

		public void DrawGizmos()
		{
		}

		#endregion
	}
}

/*
 * An AI action that finishes successfully once the camera has the unit in focus or is idle, or
 * when there is no camera at all. If waiting takes more than five seconds of frame time, the
 * action ends as Interrupted. Execute resets the clock, and Update has to be called every frame
 * after that.
 */
using LORROTEC.FendeTia.AI.Units;
using UnityEngine;


namespace LORROTEC.FendeTia.Ai.Actions
{
	[SaveGameSerialize]
	public class CameraOnUnitAction : IAiAction
	{
		private const float maxProcessTime = 5f;
		[Serialize]
		private float processTime;

		public CameraOnUnitAction()
		{
		}

		public CameraOnUnitAction(IUnit unit)
		{
			Unit = unit;
			State = AiActionState.NotStarted;
		}

		#region IAiAction Members

		public bool IsAvaliableAction
		{
			get { return true; }
		}

		[Serialize]
		public AiActionState State { get; private set; }

		public bool Finished
		{
			get { return State != AiActionState.NotStarted && State != AiActionState.InProgress; }
		}

		[Serialize]
		public IUnit Unit { get; private set; }

		public bool Grouped
		{
			set {}
		}

		public void Execute()
		{
			State = AiActionState.InProgress;
			processTime = 0;
		}

		public void Update()
		{
			if (State != AiActionState.InProgress)
				return;
			if (!IgSingletonMonoBehaviour<IgCamera>.isInstantiated
				|| IgCameraUtils.IsUnitInFocus(IgSingletonMonoBehaviour<IgCamera>.i, Unit.IgUnit)
				|| IgSingletonMonoBehaviour<IgCamera>.i.IsIdle())
			{
				State = AiActionState.SuccessfullyCompleted;
			}
			// Time is added even on the frame that set success, so a success reached after five
			// seconds is replaced by Interrupted.
			processTime += Time.deltaTime;
			if (processTime > maxProcessTime)
			{
				State = AiActionState.Interrupted;
			}
		}

		public void Interrupt()
		{
		}

		public void DrawGizmos()
		{
		}

		#endregion
	}
}

/*
 * Defines three mission scripts. KNDR_Mission_W1 opens with a cutscene that activates a waypoint
 * and points the camera at its zone, then starts combat. On each trigger event it checks whether
 * every living player-team unit stands inside that zone, and if so plays a closing cutscene with a
 * white fade and camera moves, then wins. KNDR_Mission_W10 and KNDR_Mission_W4 keep their base
 * missions' flow, add spawn setup and replace the dialog steps.
 */
using UnityEngine;
using System.Collections;


[SaveGameCoroutineSerialize]
public class KNDR_Mission_W1 : IgSpecialMissioncript
{
	[DoNotSerialize]
	public IgWaypoint wayPoint;

	[DoNotSerialize]
	public GameObject finalCameraLookAt;

	public override IEnumerator OnMissionStart ()
	{
		using (new IgMissionScript.Cutscene(true))
		{
			yield return RandomSkipableDialog("kndr_w1_dialog1");
			// The waypoint is activated before the camera turns to its zone, so it is already
			// shown during the look.
			wayPoint.Activate();
			ShowTask (IgLocTag.TASK_KNDR_MISSION_W1_01, "ShowWaypoint");
			yield return ShowWaypoint ();
		}
		// Combat starts only after the using block has closed the cutscene.
		StartCombat ();
	}

	IEnumerator ShowWaypoint()
	{
		yield return IgMissionScript.LookAtTarget (wayPoint.zone.NearestToCenterCell (), true, null);
	}

	public void OnGameEvent(IgGameEvent.Trigger e)
	{
		IgZone zone = wayPoint.zone;
		IgUnit[] units = IgUnit.FindAliveUnitsPlayerTeam();
		for (int i = 0; i < units.Length; ++i)
		{
			// One unit outside the zone ends the check. With no living units the loop is skipped
			// and Final still runs.
			if (!zone.Check(units[i].coord))
				return;
		}

		Exec(Final());
	}

	IEnumerator Final()
	{
		using(new IgMissionScript.Cutscene(true))
		{
			yield return RandomSkipableDialog("kndr_w1_dialog2");

			yield return IgGame.Instance.fadeOut(1.5f, Color.white);

			// The waypoint is hidden while the screen is faded out, so its removal is not seen.
			IgUtils.SetActiveRecursively(wayPoint.gameObject, false);

			finalCameraLookAt.transform.position = IgLevel.Instance.cells.CalcCenter();

			IgCameraThread cameraThread = new IgCameraThread();
			// The camera goes to eagle point 3, then after 1.5 seconds to point 0, looking at the
			// level centre both times.
			cameraThread.Do(IgCameraThread.State.Act_NextTurn, IgCameraThread.Params.Mission(EaglePoints.Instance.eaglePoints[3], finalCameraLookAt, 50));
			cameraThread.Do(1.5f, IgCameraThread.State.Act_NextTurn, IgCameraThread.Params.Mission(EaglePoints.Instance.eaglePoints[0], finalCameraLookAt, 50));
			cameraThread.Play();

			yield return IgGame.Instance.fadeIn(1.5f);

			yield return RandomSkipableDialog("kndr_w1_dialog3");
		}
		
		// Win is called only after the cutscene scope has closed.
		Win();
	}
}




[SaveGameCoroutineSerialize]
public class KNDR_Mission_W10 : KNDR_Mission_4
{
	[Serialize]
	public IgSpecialMissioncript.SpecialSpawn[]	spawns;
	
	public override IEnumerator OnMissionInit ()
	{
		yield return base.OnMissionInit ();
		// The base setup runs fully before this mission's spawns are set up.
		yield return OnMissionInitImpl (spawns);
	}

	protected override IEnumerator Dialog1 ()
	{
		yield return RandomSkipableDialog ("kndr_w10_dialog1");
	}

	protected override IEnumerator Dialog2 ()
	{
		yield return RandomSkipableDialog ("kndr_w10_dialog2");
	}
}



[SaveGameCoroutineSerialize]
public class KNDR_Mission_W4 : KNDR_Mission_2
{
	[Serialize]
	public IgSpecialMissioncript.SpecialSpawn[]	spawns;
	[Serialize]
	bool wasMovingTankDialog;

	public override IEnumerator OnMissionInit ()
	{
		yield return base.OnMissionInit ();
		yield return OnMissionInitImpl (spawns);
	}

	protected override IEnumerator Dialog1 ()
	{
		yield return RandomSkipableDialog ("kndr_w4_dialog1");
	}
	
	protected override IEnumerator Dialog2 ()
	{
		// An empty step skips the base mission's dialog at this point.
		yield break;
	}

	/// <summary>
	/// The dialog keys are not in step order. For example, Dialog3 plays dialog4 and Dialog5 plays
	/// dialog2.
	/// </summary>
	protected override IEnumerator Dialog3 ()
	{
		yield return RandomSkipableDialog ("kndr_w4_dialog4");
	}
	
	protected override IEnumerator Dialog4 ()
	{
		yield break;
	}

	protected override IEnumerator Dialog5 ()
	{
		yield return RandomSkipableDialog ("kndr_w4_dialog2");
	}
	
	protected override IEnumerator Dialog6 ()
	{
		yield break;
	}

	protected override IEnumerator Dialog7 ()
	{
		yield return RandomSkipableDialog ("kndr_w4_dialog5");
	}

	protected override IEnumerator Dialog8 ()
	{
		yield break;
	}

	protected override IEnumerator Dialog9 ()
	{
		yield break;
	}

	protected override IEnumerator Dialog10 ()
	{
		if (!wasMovingTankDialog)
		{
			yield return RandomSkipableDialog("kndr_w4_dialog3");
			// The flag is set only once the dialog returns, so later Dialog10 calls play nothing.
			wasMovingTankDialog = true;
		}
	}
}

using System.Collections;

public partial class ELDEDEX_Mini_Tutorial_11
{
	// A unit of the team has reached the final waypoint: the door opens on Bucket and Sunny and the tutorial is won
	IEnumerator Final(IgUnit unit)
	{
		// The waypoint is turned off before the cutscene runs.
		waypoint.Deactivate();
		using (new IgMissionScript.Cutscene(true))
		{
			yield return IgMissionScript.WaitUnitIdle(unit);
			yield return IgMissionScript.Camera(new IgCameraLookAt(finalDoor, 1f) & new IgCameraZoom(0.5f, 1f));
			yield return IgMissionScript.OpenDoor(finalDoor);
			// Spawned only after OpenDoor has finished, so they appear behind the open door.
			IgMissionScript.SpawnTeamUnit(spawnBucket);
			IgMissionScript.SpawnTeamUnit(spawnSunny);
		}
		yield return MiniTutorialVictoryFinal("eldedex_mini_tutorial_11_dialog2", pointCenter);
	}
}

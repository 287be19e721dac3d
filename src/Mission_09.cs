/// <summary>
/// Runs a hotseat battle that ends when a team is wiped out. At start the camera visits the centre
/// of each team's living units, and then combat starts. Each death checks whether the victim's
/// original team has any living unit left. The first time a team has none, Final ends combat with
/// victory if any team still stands, or defeat otherwise. The ending runs only once because
/// process_final is set, and it is saved.
/// </summary>
public class IgHotseatMission : IgMissionScript {
	[Serialize] private bool process_final;
	
	[DoNotSerialize, UnityEngine.SerializeField] private bool lookUnits = true;
	
	public override System.Collections.IEnumerator OnMissionStart() {
		IgSingletonMonoBehaviour<IgCombatUI>.i.HideCounterPanel(this);
		IgSingletonMonoBehaviour<IgCombatUI>.i.HideTaskPanel(this);

		if (lookUnits) {
			using (new Cutscene(true)) {
				foreach (var t in IgSingletonMonoBehaviour<IgGame>.i.teamsList) {
					var units = IgUnit.FindAliveUnits(t);
					// Teams with no living units are skipped, which also avoids dividing by zero
					// below.
					if (units == null || units.Length == 0) continue;
					var center = UnityEngine.Vector3.zero;
					foreach (var u in units) center += u.position;
					// Centre is the average position; for example, units at x 0 and x 4 give x 2.
					center /= units.Length;
					yield return LookAtTarget(center, false);
				}
			}
		}
		
		StartCombat();
	}

	protected override void OnDeserialized() {
		IgSingletonMonoBehaviour<IgCombatUI>.i.HideTaskPanel(this);
		base.OnDeserialized();
	}

	public override void OnGameEvent(IgGameEvent.Death e) {
		// Uses originalTeam, so units that switched sides still count for the team they started
		// in.
		if (!process_final && IsDefeatedTeam(e.victim.originalTeam)) {
			process_final = true;
			Exec(Final());
		}
	}

	public override void DefaultMissionEnd(IgGameState state) {
		base.DefaultMissionEnd(state);
	}
		
	/// <summary>
	/// A null team is never defeated, and an empty or null unit list means defeat. Otherwise the
	/// team is defeated only when no non-null living unit has it as its original team.
	/// </summary>
	public static bool IsDefeatedTeam(IgTeam team) {
		if (team == null) return false;
		var units = IgUnit.units;
		if (units == null || units.Length == 0) return true;
		foreach (var u in units) {
			if (u == null || u.dead || u.originalTeam == null) continue;
			if (u.originalTeam == team) return false;
		}
		return true;
	}
	
	private System.Collections.IEnumerator Final() {
		using (new Cutscene(true)) {
			yield return WaitForIdle();
			
			var teams = IgSingletonMonoBehaviour<IgGame>.i.teamsList;
			var vict = false;
			// Victory if at least one team is not defeated.
			foreach (var t in teams) if (!IsDefeatedTeam(t)) {
				vict = true;
				break;
			}
			
			yield return StopCombat(vict ? IgGameState.VICTORY : IgGameState.DEFEAT);
			
			if (!successStopCombat) yield break;
	
			yield return WaitForIdle();
			
			// Dead bodies are buried between idle waits, before the task completes.
			IgSingletonMonoBehaviour<IgGame>.i.BuryAllDeadBodies(true);

			yield return WaitForIdle();
			
			foreach (var u in alivePlayerUnits) u.StopAiming();

			TaskComplete();
			
			yield return WaitForIdle();
		}
		
		StopMission();
	}
}

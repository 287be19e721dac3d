/*
 * Base class for a skirmish map with world hazards. Initialize places barrels, bear traps and one
 * mine set per minefield, and creates one falling-container state per container entry. Subclasses
 * pass switch events to the two Check methods, which match the switch by reference, hide it,
 * deactivate its trigger and run a cutscene. A falling container disables a spawn chosen by its
 * index, and a minefield switch toggles its mines. The camera state is saved and restored around
 * each scene, and PrepareSpawns is left for subclasses.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[SaveGameCoroutineSerialize]
public class IgSOMASkirMission01Base : IgMissionScript {
	[DoNotSerialize, SerializeField] protected string spawnListAsset;
	[DoNotSerialize, SerializeField] private IgZone traps;
	[DoNotSerialize, SerializeField] private IgZone[] barrels = new IgZone[0]; 
	[DoNotSerialize, SerializeField] private IgFallingContainerInfo[] containers = new IgFallingContainerInfo[0];
	/// <summary>
	/// Saved state for each container, kept at the same index as containers.
	/// </summary>
	[Serialize] private IgFallingContainer[] containersData = new IgFallingContainer[0];
	[DoNotSerialize, SerializeField] private IgZone[] mineFields = new IgZone[0];
	[DoNotSerialize, SerializeField] private IgSwitch[] mineFieldsSwitches = new IgSwitch[0];
	/// <summary>
	/// Entry i holds the mines of mineFields[i], or null where that zone is null.
	/// </summary>
	[Serialize] private List<IgCombat.DropObject[]> mineFieldsObjects;
	
	[Serialize] protected IgSpawnList spawnList = new IgSpawnList();
	[SerializeField] protected IgSpawnList.SpawnPlace[] spawnPlaces = new IgSpawnList.SpawnPlace[0];
	
	
	protected void Initialize(bool activateMines) {
		if (barrels != null) {
			// One barrel skill is created and calculated once, then shared by every barrel zone.
			var barrel = IgSkill.CreateSkill(IgSingletonClassic<IgDatabase>.i.FindSkill("soma_barrels"), IgSkill.Type.World);
			barrel.CalculateParametersFull();
			foreach (var b in barrels) {
				IgCombat.i.AddDropObject(barrel, null, b.cells, b.transform.position, b.transform.eulerAngles.y);
			}
		}
		if (traps != null) {
			CreateDropObjects(traps.cells, "i_beartrap_all", true);
		}
		mineFieldsObjects = new List<IgCombat.DropObject[]>();
		for (int i = 0; i < mineFields.Length; i++)
			mineFieldsObjects.Add(mineFields[i] != null ? CreateDropObjects(mineFields[i].cells, "kndr_mine", activateMines) : null);
		
		containersData = new IgFallingContainer[containers.Length];
		for (int i = 0; i < containers.Length; i++)
			containersData[i] = new IgFallingContainer();
		
		IgSpawnList.CheckSpawnPlaces(spawnPlaces);
		IgSingletonMonoBehaviour<IgCombatUI>.i.ShowCounterPanelSkirmish(this);
	}
	
	protected void CheckContainerSwitch(IgGameEvent.Switch e) {
		for (int i = 0; i < containers.Length; i++) {
			var switchInList = containers[i].containerSwitch;
			// Matched by reference; the loop does not stop at the first match.
			if (e.swtch == switchInList) {
				switchInList.Hide();
				switchInList.trigger.Deactivate();
				Exec(FallingContainerScene(switchInList, i));
			}
		}
	}
	
	protected void CheckMineFieldSwitch(IgGameEvent.Switch e, bool activate) {
		for (int i = 0; i < mineFieldsSwitches.Length; i++) {
			var switchInList = mineFieldsSwitches[i];
			if (e.swtch == switchInList) {
				switchInList.Hide();
				switchInList.trigger.Deactivate();
				// Uses the mine set and zone position at the same index as the matched switch.
				Exec(ActivateObjectsScene(switchInList, mineFieldsObjects[i], mineFields[i].transform.position, activate));
			}
		}
	}
	
	private static IEnumerator ActivateObjectsScene(IgSwitch _switch, IgCombat.DropObject[] objects, Vector3 lookAtPoint, bool activate) {
		using (new Cutscene(true)) {
			if (_switch != null) yield return OperateSwitch(_switch);
			var state = IgSingletonMonoBehaviour<IgCamera>.i.state;
			yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraLookAt(lookAtPoint, 1f) & new IgCameraZoom(0f, 1f));
			// Each mine gets the same activate flag.
			if (objects != null) foreach (var i in objects) i.Activate(activate);
			yield return Wait(1f);
			yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraChangeState(state));
		}
	}
	
	protected void MissionStartInitialize() {
		ShowChallengesPanel();
		for (int i = 0; i < containers.Length; i++) {
			// Relies on containersData having been filled by Initialize.
			containersData[i].CreateShadowZone(containers[i]);
			if (containers[i].containerSwitch != null) containers[i].containerSwitch.trigger.UpdateConsole();
		}
		foreach (var mfs in mineFieldsSwitches) {
			mfs.trigger.UpdateConsole();
		}
	}
	
	protected IEnumerator FallingContainerScene(IgSwitch _switch, int id) {
		using (new Cutscene(true)) {
			if (_switch != null) yield return OperateSwitch(_switch);
			var state = IgSingletonMonoBehaviour<IgCamera>.i.state;
			yield return ShowFallingContainerScene(id);
			yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(new IgCameraChangeState(state));
		}
		// Container 0 disables "Spawn9" and container 1 disables "Spawn1"; other indices disable
		// nothing.
		if (id == 0) spawnList.DisableSpawn("Spawn9");
		else if (id == 1) spawnList.DisableSpawn("Spawn1");
		
		PrepareSpawns();
	}
	
	protected IEnumerator ShowFallingContainerScene(int id) {
		var container = containers[id];
		var containerData = containersData[id];
		// The container is shown first, then its falling scene plays.
		yield return containerData.Show(container);
		yield return containerData.FallingContainerScene(container);
	}
	
	protected override void OnDeserialized() {
		OnDeserializeSkirmish(spawnList);
		// Each container's state is restored from its matching info entry after a load.
		for (int i = 0; i < containers.Length; i++)
			containersData[i].OnDeserialized(containers[i]);
	}
	
	public override bool CanResurrectByPhoenixAnyAlly(IgTeam alliesTeam) {
		return false;
	}
	
	public override IgStats.MissionMode GetMode() {
		return IgStats.MissionMode.SkirmishOther;
	}
	
	public override bool EnableSpawnIndication() {
		return true;
	}
	
	/// <summary>
	/// Does nothing here; subclasses override it, and it is called after every container fall.
	/// </summary>
	protected virtual void PrepareSpawns() {
	}
}

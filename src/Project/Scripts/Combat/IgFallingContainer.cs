using UnityEngine;
using System;
using System.Collections;

[Serializable]
public class IgFallingContainerInfo {
	public IgSwitch containerSwitch;
	public GameObject container;
	public GameObject containerFallEffect;
	public IgZone containerZone;
	public IgDoor containerDoor;
}

[SaveGameSerialize]
public class IgFallingContainer {
	[DoNotSerialize]
	private const float containerHeight = 2.8f;
	[DoNotSerialize]
	static readonly string fallName = "SEA_Falling_Container_fall";
	[DoNotSerialize]
	static readonly string fallNoBloodName = "SEA_Falling_Container_fall_noblood";

	[DoNotSerialize]
	public bool IsDown {
		get {
			return containerDoor == null || (containerDoor.isClosed && containerDoor.isLocked);
		}
	}
	[Serialize]
	private bool killedAnyoneByContainer;
	[Serialize]
	private object containerShadowZone;
	[Serialize]
	private IgDoor containerDoor;

	public void CreateShadowZone(IgFallingContainerInfo info) {
		containerShadowZone = IgSingletonMonoBehaviour<IgGame>.i.shadowmap.AddZone(info.containerZone.cells, 0.8f);
		containerDoor = info.containerDoor;
	}

	public IEnumerator Show(IgFallingContainerInfo info) {
		yield return IgSingletonMonoBehaviour<IgCamera>.i.AddThread(
			new IgCameraLookAt(info.container.transform.position, 1) & new IgCameraZoom(0, 1));
	}

	public IEnumerator FallingContainerScene(IgFallingContainerInfo info, System.Action onKilledEnemies) {
		killedAnyoneByContainer = HaveVictims(info);
		var animName = killedAnyoneByContainer ? fallName : fallNoBloodName;
		var fall = info.container.animation[animName];
		float endTime = Time.time;
		if (fall != null) {
			info.container.animation.CrossFade(animName, 0.5f);
			endTime = Time.time + fall.length;
		}
		var boom = false;
		IgAnimationEventHandler.Subscribe(info.container, a => {
			if (a.stringParameter == "kill") {
				boom = true;
			} else
			if (a.stringParameter == "effect" && info.containerFallEffect != null) {
				info.containerFallEffect.transform.particleSystem.Play(true);
			}
		});

		while (!boom && Time.time < endTime) {
			yield return null;
		}

		IgTutorialHacks.blockHints = true;

		IgSingletonMonoBehaviour<IgGame>.i.shadowmap.RemoveZone(containerShadowZone);

		foreach (var c in info.containerZone.cells) {
			IgSingletonMonoBehaviour<IgGame>.i.SetLootOffset(c, containerHeight);
		}
		var killedEnemies = KillByContainer(info);
		IgSingletonMonoBehaviour<IgCombat>.i.AffectObjects(null, info.containerZone.cells, ScriptAccessHelper.Layer.Unit, true, null);
		yield return IgMissionScript.WaitForIdle();
		IgSingletonMonoBehaviour<IgCombat>.i.AffectObjects(null, info.containerZone.cells, ScriptAccessHelper.Layer.Unit, true, null);
		
		IgTutorialHacks.blockHints = false;
		if (killedEnemies && onKilledEnemies != null) {
			onKilledEnemies();
		}
		info.containerDoor.Close();
		info.containerDoor.Lock();
		
		while (Time.time < endTime) {
			yield return null;
		}
		
		if (info.containerFallEffect != null) {
			while (info.containerFallEffect.transform.particleSystem.IsAlive(true)) {
				yield return null;
			}
			IgUtils.SafeDestroy(ref info.containerFallEffect);
		}
		
		IgGameEvent.Container e = new IgGameEvent.Container();
		e.cont = this;
		IgGameEventDispatcher.Fire(e);
	}

	bool HaveVictims(IgFallingContainerInfo info) {
		foreach (var unit in IgUnit.units) {
			if (unit.alive && info.containerZone.Check(unit.coord)) {
				return true;
			}
		}
		return false;
	}

	bool KillByContainer(IgFallingContainerInfo info) {
		var found = false;
		foreach (var unit in IgUnit.units) {
			if (info.containerZone.Check(unit.coord)) {
				if (unit.alive) {
					IgUtils.PlayGeometricEffect(unit, "Prefabs/FX/Hit/CHA_Blood_Splash_03_FX", "Hit_Container", unit.position + new Vector3(0, 1, 0), Vector3.zero, 2);
					unit.Kill(IgUnit.DieReason.Container, true);
					unit.resources.PlayDieSound();
					if (unit.team.isAITeam) {
						found = true;
					}
				}
				unit.CreateBloodSpot(false);
				unit.BuryDeadBody(null, true, true);
			}
		}
		return found;
	}

	public void OnDeserialized(IgFallingContainerInfo info) {
		if (IsDown) {
			var animName = killedAnyoneByContainer ? fallName : fallNoBloodName;
			var fall = info.container.animation[animName];
			if (fall != null) {
				info.container.animation.Stop();
				info.container.animation.Play(animName);
				fall.time = fall.length;
			}
			IgUtils.SafeDestroy(ref info.containerFallEffect);
		}
	}
}

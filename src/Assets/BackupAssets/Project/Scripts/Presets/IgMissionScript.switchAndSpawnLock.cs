/*
 * OperateSwitch turns the switch's operator toward it, then waits for idle and the use animation.
 * LockSpawn and UnlockSpawn pause the game and block saves around a spawn, and must be called in
 * pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Object = UnityEngine.Object;

public partial class IgMissionScript {
	public static IEnumerator OperateSwitch(IgSwitch _switch) {
		if(_switch == null) {
			yield break;
		}
		var unit = _switch.GetOperator();
		if(unit == null) {
			yield break;
		}
		unit.FaceTarget(_switch.locator.transform.TransformDirection(Vector3.forward) + unit.position);
		yield return WaitUnitIdle(unit);
		yield return Wait(unit.animator.PlayUse());
	}

	public void LockSpawn() {
		spawnInProcess = true;
		IgGame.instance.pauseByMission += this;
		IgGame.i.lockSaveMission += spawnLocker;
	}

	public void UnlockSpawn() {
		spawnInProcess = false;
		IgGame.instance.pauseByMission -= this;
		IgGame.i.lockSaveMission -= spawnLocker;
	}
}

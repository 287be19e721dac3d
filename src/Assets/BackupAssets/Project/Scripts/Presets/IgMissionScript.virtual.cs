/*
 * Holds the default hooks that mission subclasses override. Start begins combat, turn start starts
 * the turn, and mission end moves to the next mission on victory or back to the list otherwise.
 * Death and bury events end in defeat when the player team is wiped out and no ally can be
 * resurrected by the phoenix.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public partial class IgMissionScript {
	public virtual IEnumerator OnMissionInit() {
		return null;
	}

	public virtual IEnumerator OnMissionStart() {
		StartCombat();
		return null;
	}

	public virtual IEnumerator OnMissionEnd() {
		if(IgGame.i.gameState == IgGameState.VICTORY) {
			NextMission();
		} else {
			IgGame.instance.ExitToMissionsList();
		}
		return null;
	}

	public virtual object GetMissionResults() {
		return null;
	}

	public virtual bool IsMissionPerfect() {
		return false;
	}

	public virtual IgStats.MissionMode GetMode() {
		return IgStats.MissionMode.Normal;
	}

	public virtual IgDatabase.Loot CustomChestLoot(IgDatabase.Loot[] chests) {
		return null;
	}

	/// <summary>
	/// Only in Steam mode, and then returns the chest with the given id or null.
	/// </summary>
	protected static IgDatabase.Loot GetRoundSkirmishChestLoot(IgDatabase.Loot[] chests) {
		if(IgGameMode.gameMode != IgGameMode.Mode.Steam) {
			return null;
		}
		return Array.Find(chests, obj => obj.id == "chest_deadman");
	}

	public virtual int GetSkirmishRounds() {
		return 0;
	}

	public virtual bool IsMaxReward() {
		return true;
	}

	public virtual bool HasSpecialConditions() {
		return false;
	}

	public virtual IEnumerator OnTurnStart(int turn, IgTeam team) {
		StartTurn();
		return null;
	}

	public virtual void OnGameEvent(IgGameEvent.Death e) {
		if(IgGame.isInstantiated && IgGame.i.IsMultiPlayer) {
			return;
		}
		if(!IgGame.isInstantiated) {
			return;
		}
		var team = IgGame.i.GetPlayerTeam();
		if(IsLastAllyDied(e.victim, team)) {
			OnLastPlayerUnitDie(team);
		}
	}

	public void OnLastPlayerUnitDie(IgTeam alliesTeam) {
		// When a phoenix resurrection is possible, the defeat box is shown with false instead of
		// ending the mission.
		if(IgDatabase.i.IsPhoenixEnabled() && CanResurrectByPhoenixAnyAlly(alliesTeam)) {
			IgGame.i.ShowDefeatBoxIfNeed(false);
		} else {
			DefeatMissionEnd();
		}
	}

	public virtual void OnGameEvent(IgGameEvent.Bury e) {
		if(IgGame.isInstantiated && IgGame.i.IsMultiPlayer) {
			return;
		}
		if(!IgGame.isInstantiated) {
			return;
		}
		if(!NeedShowDefeaxBox()) {
			return;
		}
		// After burial with all allies dead, the mission ends in defeat only when the phoenix is
		// enabled and no ally can use it. With the phoenix disabled, the death handler has already
		// ended it.
		if(IgDatabase.i.IsPhoenixEnabled() && !CanResurrectByPhoenixAnyAlly(IgGame.i.GetPlayerTeam())) {
			DefeatMissionEnd();
		}
	}
}

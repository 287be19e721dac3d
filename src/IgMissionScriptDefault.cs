/*
 * Ends a single-player mission with VICTORY when IsLastEnemyDied holds for a death's victim
 * against the player's team; multiplayer games skip this check.
 */
using UnityEngine;
using System.Collections;

// Default mission script
// Default end mission conditions are used
[SaveGameCoroutineSerialize]
public class IgMissionScriptDefault : IgMissionScript {
    public IgMissionScriptDefault() : base() { }

    public override void OnGameEvent(IgGameEvent.Death e) {
        base.OnGameEvent(e);
        if (IgSingletonMonoBehaviour<IgGame>.isInstantiated)
            if (!IgSingletonMonoBehaviour<IgGame>.i.IsMultiPlayer)
                if (IsLastEnemyDied(e.victim, IgSingletonMonoBehaviour<IgGame>.i.GetPlayerTeam())) {
                   DefaultMissionEnd(IgGameState.VICTORY);
                }
    }
	
	/// <summary>
	/// There is no yield here, so both panels are hidden as soon as this is called, before the base
	/// enumerator runs.
	/// </summary>
	public override IEnumerator OnMissionStart() {
		IgSingletonMonoBehaviour<IgCombatUI>.instance.HideTaskPanel(this);
		IgSingletonMonoBehaviour<IgCombatUI>.instance.HideCounterPanel(this);
		return base.OnMissionStart();
	}
}

/*
 * Reuses the SAM_Mission_5 boss mission with three spawned player units, the last one selected,
 * and its own dialog keys.
 */
using System.Collections;

[SaveGameCoroutineSerialize]
public class SOMA_Mission_G12 : SAM_Mission_5
{
	public override IEnumerator OnMissionInit()
	{
		IgMissionScript.SpawnTeamUnit(spawnValery);
        IgMissionScript.SpawnTeamUnit(spawnSunny);
		IgSingletonMonoBehaviour<IgGame>.i.selectedAllyUnit = IgMissionScript.SpawnTeamUnit(spawnBucket);
		yield break;
	}

    protected override string GetNovellDialog(string part)
    {
        // For example "dialog7" becomes "soma_g12_dialog7".
        return "soma_g12_" + part;
    }

    [DoNotSerialize]
    public IgSpawn spawnBucket;
    [DoNotSerialize]
    public IgSpawn spawnValery;
    [DoNotSerialize]
    public IgSpawn spawnSunny;
}

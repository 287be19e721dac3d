/*
 * Decides when in-game advertising may be shown and plays a banner through IgAdvertisingBanner,
 * waiting until it closes. Each placement is gated twice: first by player progress (the leading
 * completed missions in the ELDEDEX pack, or the total missions started), then by a counter stored
 * in IgDataStore that lets one call in each period through.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class IgGameAdvertising
{
    const string showAdvertisingQuatanorCounter = "ADVERTISING_QUATANOR_COUNTER";
    const string showAdvertisingMatchineCounter = "ADVERTISING_MATCHINE_COUNTER";

    public static IEnumerator ShowAfterGame(MonoBehaviour obj)
    {
        yield break;
    }

    public static IEnumerator ShowAdvertising(MonoBehaviour obj, bool advQuatanor, bool advMatchine)
    {
        yield break;
    }

    /// <summary>
    /// Returns at once when there is no banner instance; otherwise it checks once per frame until
    /// the banner reports it is no longer showing.
    /// </summary>
    static IEnumerator Show(string id)
    {
        if (!IgAdvertisingBanner.isInstantiated)
            yield break;

        IgAdvertisingBanner.i.Show(id);
        while (IgAdvertisingBanner.i.isShow)
            yield return null;
    }

    static int NumberFirstCompletedMissions()
    {
        IgDatabase.MissionPack eldedex = IgDatabase.instance.GetMissionPackByIdentificator(IgDatabase.MissionPack.Ident.ELDEDEX);
        if (eldedex == null || eldedex.missions_single == null)
            return 0;

        int tmp = 0;
        // Counts only the unbroken run from the start, so completed, completed, not completed,
        // completed gives 2.
        foreach (var mission in eldedex.missions_single)
        {
            if (!IgPlayerProfile.instance.IsMissionComplete(mission.ident))
                break;

            tmp++;
        }

        return tmp;
    }

    static int NumberStartedMissions()
    {
        int num_started_missions = 0;
        foreach (var entry in IgStats.i.common.missionsStarted)
            num_started_missions += entry.count;

        return num_started_missions;
    }

    static bool CheckCounter(string id, int period)
    {
        // With period 3 and an empty store, calls see 1, 2, 3 and then reset to 1, so the result
        // is true on the first call and on every third call after it.
        int count_nums = IgDataStore.GetInt(id, 0);
        if (count_nums >= period)
            count_nums = 0;
        count_nums++;

        IgDataStore.SetInt(id, count_nums);

        return (count_nums == 1);
    }

    static bool CheckAdvertisingQuatanor()
    {
        // Eligible once either threshold is met, for example 4 leading completions with only 2
        // missions started.
        if (NumberFirstCompletedMissions() < 4 && NumberStartedMissions() < 10)
            return false;

        return CheckCounter(showAdvertisingQuatanorCounter, 3);
    }

    static bool CheckAdvertisingMatchine()
    {
        if (NumberFirstCompletedMissions() < 6 && NumberStartedMissions() < 14)
            return false;

        return CheckCounter(showAdvertisingMatchineCounter, 4);
    }
}

/*
 * Holds one game tip (localization id, availability check, display type, icon) and builds tip
 * arrays for mission start, mission continue and return to the main menu. Each builder calls
 * IgGameTipsManager.i.SelectTips with a context flag, then puts a new Skills-type tip at the front
 * of the result.
 */
using System;


using UnityEngine;

public class IgGameTips
{
    public enum Type
    {
        Small,
        Big,
        Skills,
        Items,
        None
    };

    public IgLocalizationTag id = IgLocalizationTag.empty;
    /// <summary>
    /// Defaults to always available; callers can replace it with a condition.
    /// </summary>
    public Func<bool> isAvailable = () => { return true; };
    public Type type = Type.Small;
    public string icon = null;

    public static IgGameTips[] GetTipsForStartMission(IgMissionParameters _params)
    {
        var tips = IgGameTipsManager.i.SelectTips(_params.mission, _params.difficulty, IgGameTipsManager.START, _params.team);

        var IgGameTips = new IgGameTips();
        IgGameTips.type = IgGameTips.Type.Skills;
        IgUtils.ArrayPushFront(ref tips, IgGameTips);

        return tips;
    }

    public static IgGameTips[] GetTipsForContinueMission(string missionName)
    {
        var mission = IgDatabase.i.GetMissionByIdentificator(missionName);

        // Continuing has no mission parameters, so difficulty is fixed to EASY and team is passed
        // as null.
        var tips = IgGameTipsManager.i.SelectTips(mission, IgMissionDifficulty.EASY, IgGameTipsManager.CONT, null);

        var IgGameTips = new IgGameTips();
        IgGameTips.type = IgGameTips.Type.Skills;
        IgUtils.ArrayPushFront(ref tips, IgGameTips);

        return tips;
    }

    public static IgGameTips[] GetTipsForMainMenu(IgMissionParameters _params, IgGameState result)
    {
        if (_params == null)
        {
            return null;
        }

        // EXIT is always set; DEFEAT or SURRENDER is ORed in for those results, and any other
        // state leaves just EXIT.
        int flags = IgGameTipsManager.EXIT;

        switch (result)
        {
            case IgGameState.DEFEAT:
                flags |= IgGameTipsManager.DEFEAT;
                break;

            case IgGameState.SURRENDER:
                flags |= IgGameTipsManager.SURRENDER;
                break;
        }

        var tips = IgGameTipsManager.i.SelectTips(_params.mission, _params.difficulty, flags, _params.team);

        var IgGameTips = new IgGameTips();
        IgGameTips.type = IgGameTips.Type.Skills;
        IgUtils.ArrayPushFront(ref tips, IgGameTips);

        return tips;
    }
}

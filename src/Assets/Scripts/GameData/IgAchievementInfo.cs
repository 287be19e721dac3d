/*
 * Holds the per-achievement state used for display and sharing. Name and Desc build localization
 * tags by prefixing the upper-cased id with NAME_ or DESC_. NeedShare reports whether a completed
 * achievement has not yet been shared to some available social network.
 */
using UnityEngine;
using System;

public class IgAchievementInfo
{
    public int    idx;
    public string id;
    public string serverId;
    public string icon;
    public bool   complete;
    public bool   shown;
    public int    points;
    public int    condition;
    public int    score;

    public int    perc;
    public System.DateTimeOffset updateTime;

    public bool[] shared;

    public IgLocalizationTag name
    {
        get
        {
            return Name( id );
        }
    }

    public IgLocalizationTag desc
    {
        get
        {
            return Desc( id );
        }
    }

    public string iconName
    {
        get
        {
            // For the default icon "Unsorted" this gives ACHIEVEMENT_UNSORTED.
            return "ACHIEVEMENT_" + icon.ToString().ToUpper();
        }
    }

    public bool NeedShare
    {
        get
        {
            if ( !complete )
                return false;
            // A null array, or one with fewer slots than SocialType has names, counts as not yet
            // shared, so the share is still offered.
            if ( shared == null || shared.Length < Enum.GetNames(typeof(SocialType)).Length )
                return true;
            for ( int i = 0; i < shared.Length; ++i )
            {
                // Networks that IgGameMode reports as unavailable are skipped, so only available
                // ones decide the result.
                if ( !IgGameMode.IsSocialAvailable( (SocialType)i ) )
                    continue;
                if ( !shared[i] )
                    return true;
            }
            return false;
        }
    }

    public static IgLocalizationTag Name( string id )
    {
        return new IgLocalizationTag( "NAME_" + id.ToUpper() );
    }

    public static IgLocalizationTag Desc( string id )
    {
        return new IgLocalizationTag( "DESC_" + id.ToUpper() );
    }
}

/*
 * Market whose ProductIdToInternal lower-cases an id and prefixes "item.", so "Gold" becomes
 * "item.gold". CultureTag returns the culture localization tag.
 */
using UnityEngine;
using System;

public class IgWildTangentMarket : IgIMarket
{
    public const string itemsListFileName = "wildtangent.txt";

    static string wildtangentProductPrefix = "item.";

    public static string CultureTag()
    {
        return IgLocTag.CULTURE_TAGS.tag;
    }

    public static string ProductIdToInternal( string id )
    {
        return wildtangentProductPrefix + id.ToLower();
    }
}

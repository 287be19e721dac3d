/*
 * Holds the items-list locations and turns a store product id into a localization tag for its
 * display name.
 */
using UnityEngine;

public static class IgMarket
{
    public const string itemsListDefault = "Data/itemslist.json";
    public const string itemsListURL     = "http://items.example/MarketItems/v20/";

    private static string ItemNameByID( string id )
    {
        // The number after the last underscore sets the amount: "pack_gems_100" gives GEMS_100,
        // then NAME_GEMS_100. Ids without GEMS get the COINS_ prefix, and an id with no underscore
        // is used whole.
        int idx = id.LastIndexOf('_');
        if ( idx < 0 ) return id;
        string type = "COINS_";
        if ( id.ToUpper().Contains("GEMS") )
        {
            type = "GEMS_";
        }
        return type + IgUtils.ParseInt( id.Substring(idx + 1) ).ToString();
    }

    public static IgLocalizationTag LocalizationItemNameByID( string id )
    {
        return new IgLocalizationTag( "NAME_" + ItemNameByID(id).ToUpper() );
    }
}

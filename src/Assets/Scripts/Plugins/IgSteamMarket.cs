/// <summary>
/// Converts a Steam price string to whole hundredths: "4.99" or "4,99" gives 499 and "5" gives 500.
/// A comma is searched for before a dot. Unparsable parts or a fraction outside 0 to 99 give 0.
/// </summary>
public class IgSteamMarket
{
    public const string itemsListFileName = "steam.txt";

    static readonly IgLocalizationTag languagesTags = IgLocTag.LANGUAGE_TAGS;

    public static int ConvertPrice( string price )
    {
        if ( price == null ) return 0;
        int point = price.IndexOf(',');
        if ( point < 0 ) point = price.IndexOf('.');
        int res;
        if ( point < 0 )
        {
            if ( !int.TryParse( price, out res ) )
                return 0;
            return res * 100;
        }

        int res1, res2;
        if ( !int.TryParse( price.Substring(0, point), out res1 ) )
            return 0;
        if ( !int.TryParse( price.Substring(point + 1), out res2 ) )
            return 0;
        if ( !(res2 >= 0 && res2 < 100) )
            return 0;

        return res1 * 100 + res2;
    }
}

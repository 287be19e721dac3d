/*
 * Splits a localized price string into its numeric part and a currency label. SplitPrice finds the
 * first and last digits, returns the span between them, and puts the text on the other side into
 * currency. SplitAmazonPrice first reads a JSON object with value and currency fields and falls
 * back to SplitPrice.
 */
using System;
using System.Collections;

public static class IgSplitPrice
{
    static bool isPriceSymbol( char c )
    {
        return c >= '0' && c <= '9';
    }

    public static string SplitPrice( string id, out string currency )
    {
        currency = string.Empty;
        if ( id == null ) return id;

        int priceStart = -1;
        for ( int i = 0; i < id.Length; ++i )
            if ( isPriceSymbol(id[i]) )
            {
                priceStart = i;
                break;
            }
        if ( priceStart < 0 ) return id;
        int priceFinish = -1;
        for ( int i = id.Length - 1; i >= 0; --i )
            if ( isPriceSymbol(id[i]) )
            {
                priceFinish = i;
                break;
            }
        if ( priceFinish < 0 ) return id;

        priceFinish++;

        // Digits at the start: "30 RUB" returns "30" with currency "RUB". A string that is all
        // digits is returned whole with an empty currency.
        if ( priceStart == 0 )
        {
            if ( priceFinish < id.Length )
            {
                currency = id.Substring(priceFinish).Trim( new char[]{' '} );
                return id.Substring(0, priceFinish);
            }
        }
        else
        {
            // Digits at the end: "RUB 30.2" returns "30.2" with currency "RUB". When digits sit in
            // the middle, as in "$3 USD", neither case applies and id is returned unchanged.
            if ( priceFinish == id.Length && priceStart > 0 )
            {
                currency = id.Substring(0, priceStart).Trim( new char[]{' '} );
                return id.Substring(priceStart);
            }
        }
        return id;
    }

    public static string SplitAmazonPrice( string id, out string currency )
    {
        string result;

        // Any failure, such as text that is not a JSON object or a missing value field making the
        // cast throw, drops to the plain-text parser, which also resets currency.
        try
        {
            var json = MiniJSON.jsonDecode( id ) as Hashtable;

            currency = json["currency"] as string;
            result   = ((double)json["value"]).ToString();
        }
        catch
        {
            result = SplitPrice( id, out currency );
        }

        return result;
    }

    public static void TestSplitPrice()
    {
        string res, cur;
        res = SplitPrice( "RUB 30.2", out cur );
        res = SplitPrice( "RUB 30", out cur );
        res = SplitPrice( "30 RUB", out cur );
        res = SplitPrice( "30.0 RUB", out cur );
        res = SplitAmazonPrice( "{ \"value\": 16.99,\"currency\": \"USD\"}", out cur );
        cur = res;
    }
}

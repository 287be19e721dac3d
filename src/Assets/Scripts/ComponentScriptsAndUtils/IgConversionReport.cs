/*
 * Report runs Initialize once, then looks up the named conversion in IgDatabase.i and returns when
 * none exists.
 */
using System.Collections.Generic;


public static class IgConversionReport
{
    private static bool initialized = false;

    static IgConversionReport()
    {
    }

    public static void Report(string name)
    {
        if (!initialized)
        {
            Initialize();
        }

        var conversionInfo = IgDatabase.i.FindConversion(name);
        if (conversionInfo == null)
        {
            return;
        }
    }

    public static void Initialize()
    {
        var resultedGates = new HashSet<string>();
        foreach (var cInfo in IgDatabase.i.conversionInfo)
        {
            if (resultedGates.Contains(cInfo.id))
            {
                continue;
            }

            resultedGates.Add(cInfo.id);
        }

        // Set only after the scan finishes, so if it throws, Report retries Initialize on its next
        // call.
        initialized = true;
    }
}

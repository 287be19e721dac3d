/*
 * Resolves a stored localization tag and optional format arguments to display text on demand. The
 * chosen variant is cached in a serialized field, so repeated reads give the same wording.
 */
using System;

[SaveGameSerialize()]
public class IgLocString
{
    [Serialize()]
    private string strId = null;
    [Serialize()]
    private System.Object[] prms = null;
    [Serialize()]
    private int variant = -1;

    public IgLocString()
    {
    }

    public IgLocString(IgLocalizationTag strId)
    {
        this.strId = strId.tag;
        this.prms = null;
    }

    public IgLocString(IgLocalizationTag strId, params System.Object[] prms)
    {
        this.strId = strId.tag;
        this.prms = prms;
    }

    public string text
    {
        get
        {
            try
            {
                if (variant < 0)
                {
                    variant = IgLocalization.i.SelectVariant(new IgLocalizationTag(strId));
                }

                string retVal = IgLocalization.i.GetString(new IgLocalizationTag(strId), variant);

                if (prms == null || prms.Length == 0)
                {
                    return retVal;
                }
                // If the template uses an index the arguments lack, such as {2} with two
                // arguments, the catch below returns the raw tag id instead.
                return String.Format(retVal, prms);
            }
            catch (System.FormatException)
            {
                return strId;
            }
        }
    }
}

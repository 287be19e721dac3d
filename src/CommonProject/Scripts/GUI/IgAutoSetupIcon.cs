/*
 * Puts icons onto a SpriteRoot, passing each drawing variant to IgIconsTools. In hero/enemy mode
 * the icon tag is uppercased and given the prefix. The icon is tinted with the class color from
 * the matching database stat, or with the stored color when there is none. Small helpers turn a
 * currency, an ammunition type or a chest id into icon tags. Alpha runs Start on demand so it can
 * be used before Unity starts the component.
 */
using UnityEngine;

public class IgAutoSetupIcon : IgAutoSetupIconAbstract<SpriteRoot>
{
    public bool isHeroOrEnemy = false;
    public enum PrefixType
    {
        ROUND,
        DEF,
    }
    public PrefixType prefix = PrefixType.ROUND;

    public float Alpha
    {
        get
        {
            // Runs Start first when it hasn't run yet, so alpha can be read or set earlier.
            if (!wasStarted) Start();
            return sr.Color.a;
        }
        set
        {
            if (!wasStarted) Start();
            sr.SetColor(new Color(sr.Color.r, sr.Color.g, sr.Color.b, value));
        }
    }

    protected override void SetupIconR()
    {
        if (isHeroOrEnemy)
        {
            // A tag "HERO1" with DEF becomes "HERO1_DEF", and the empty tag passes through
            // unchanged.
            string curTag = icontag != empty_tag ? icontag.ToUpper() + "_" + prefix.ToString() : empty_tag;
            setup = true;
            IgIconsTools.SetupIcon(sr, IgIconsManager.i.GetIcon(curTag));

            if (IgDatabase.isInstantiated)
            {
                // The stat is looked up by the raw icontag, not by the composed tag.
                IgDatabase.Stat stat = IgDatabase.i.GetStatById(icontag);

                if (stat != null)
                {
                    sr.SetColorRGB(IgIconsManager.i.FindColor(stat.clas.ToString()));
                }
                else
                {
                    sr.SetColorRGB(storedColor);
                }
            }
            else
            {
                sr.SetColorRGB(storedColor);
            }
        }
        else
        {
            base.SetupIconR();
        }
    }
    public bool SetupCurrencyIcon(IgCurrency cur)
    {
        return SetupIcon(IgCurrencyConverter.IconTagByPrice(cur));
    }
    public bool SetupAmmunitionIcon(IgDatabase.Ammunition.AmmunitionType at)
    {
        // BODY maps to "SKINS", and every other ammunition type maps to "WEAPONS".
        return at == IgDatabase.Ammunition.AmmunitionType.BODY ? SetupIcon("SKINS") : SetupIcon("WEAPONS");
    }
    public bool SetupChestIcon(string chestId)
    {
        return SetupIcon(chestId);
    }


    protected override void SetupContourGrayscaleIcon(SpriteRoot sr, IgIconDesc desc) { IgIconsTools.SetupContourGrayscaleIcon(sr, desc); }
    protected override void SetupGrayscaleAlphaIcon(SpriteRoot sr, IgIconDesc desc) { IgIconsTools.SetupGrayscaleAlphaIcon(sr, desc); }
    protected override void SetupGrayscaleIcon(SpriteRoot sr, IgIconDesc desc) { IgIconsTools.SetupGrayscaleIcon(sr, desc); }
    protected override void SetupContourIcon(SpriteRoot sr, IgIconDesc desc) { IgIconsTools.SetupContourIcon(sr, desc); }
    protected override void SetupIcon(SpriteRoot sr, IgIconDesc desc) { IgIconsTools.SetupIcon(sr, desc); }

}

/*
 * Options button that cycles the game language and shows the current language's icon. Start finds
 * the first IgGUIInputHelper under this object, keeps its renderer's shared material plus a copy
 * of it, and hooks clicks to ChangeLanguage, which moves to the next entry of the
 * available-language list and redraws the icon. SetButtonIcon uses a named button state when the
 * button has one for the language's icon id. Otherwise it draws the language's texture through the
 * copied material, and if there is no texture it falls back to the "english" state.
 */
using System;
using UnityEngine;

public class IgOptionsLanguageButton : MonoBehaviour
{
    IgGUIInputHelper button;

    Material originalMaterial;
    Material replacedMaterial;

    bool wasStarted;

    IgLocalization.LangDesc[] languages;

    [LocalizationField("LanguageModeText")]
    [SerializeField]
    IgLocalized mode;

    void Start()
    {
        if (wasStarted == true)
        {
            return;
        }
        wasStarted = true;

        button = gameObject.GetComponentsInChildren<IgGUIInputHelper>(true)[0];
        originalMaterial = ((UIStateToggleBtn)button.Control).renderer.sharedMaterial;
        // The copy receives per-language textures, so the shared original material is not
        // modified.
        replacedMaterial = new Material(originalMaterial);
        replacedMaterial.name = "LanguageIconMaterial";
        button.Clicked += ChangeLanguage;

        languages = IgSingletonClassic<IgLocalization>.instance.availableLanguages.ToArray();
        SetButtonIcon();

    }

    void OnDestroy()
    {
        IgUtils.SafeDestroy(ref replacedMaterial);
    }

    void OnEnable()
    {
        // Unity calls OnEnable before Start, so initialization runs here first and the later Start
        // call returns at the wasStarted check.
        if (wasStarted == false)
        {
            Start();
        }
        SetButtonIcon();
    }

    void ChangeLanguage()
    {
        if (languages == null)
        {
            return;
        }
        if (languages.Length == 0)
        {
            return;
        }
        int i = FindLanguage();
        // Wraps around: with four languages and the current one at index 3, the next is (3 + 1) %
        // 4 = 0.
        i = (i + 1) % languages.Length;
        IgSingletonClassic<IgLocalization>.instance.SwitchLanguage(languages[i].id);
        SetButtonIcon();
    }

    int FindLanguage()
    {
        // Ids are compared case-insensitively. An unknown current language yields 0, so the next
        // click picks index 1.
        for (int i = 0; i < languages.Length; i++)
        {
            if (languages[i].id.ToLower() == IgSingletonClassic<IgLocalization>.instance.currentLanguage.ToLower())
            {
                return i;
            }
        }
        return 0;
    }

    void SetButtonIcon()
    {

        if (IgLocalization.i.currentLanguageInternal == true)
        {
            SetModeText(IgLocTag.GUI_INTERNAL_LANGUAGE);
        }
        else
        {
            SetModeText(IgLocTag.GUI_EXTERNAL_LANGUAGE);
        }
        
        string id = IgLocalization.i.currentLanguageIconId;

        UIStateToggleBtn toggle = (UIStateToggleBtn)button.Control;

        if (string.IsNullOrEmpty(id) == false && button.HasState(id) == true)
        {
            // use sprites
            // ezgui button is a sprite - restore material back to default value
            toggle.renderer.sharedMaterial = originalMaterial;
            button.State = id;


        }


        else
        {
            var icon = IgLocalization.i.currentLanguageIconTexture;
            if (icon != null)
            {
                // use texture
                // ezgui button is a text - hide it and set texture instead
                replacedMaterial.mainTexture = icon;
                toggle.renderer.sharedMaterial = replacedMaterial;

                var rect = SpriteUtil.GetOccupiedRect(icon);
                // Converts the texture's occupied pixel rect to 0..1 UVs; for example, an occupied
                // area from x 16 to 112 on a 128-wide texture gives xMin 0.125 and width 0.75.
                rect = new Rect(rect.xMin / icon.width, rect.yMin / icon.height, rect.width / icon.width, rect.height / icon.height);
                toggle.SetUVs(rect);
                toggle.SetBleedCompensation();
                toggle.UpdateUVs();

                toggle.PlayToggleAnimation();
 

               

            }
            else
            {
                // use sprites
                // ezgui button is a sprite - restore material back to default value
                toggle.renderer.sharedMaterial = originalMaterial;
                button.State = "english";
            }
        }
    }

    void SetModeText([LocalizationTag("LanguageModeText")] IgLocalizationTag _tag)
    {
        if (mode == null)
        {
            return;
        }
        mode.Localize(_tag);
    }
}

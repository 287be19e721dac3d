/*
 * Shows build and version text in the SpriteText on the same object, in the form the serialized
 * mode selects. The text is refreshed each time the object is enabled. Any exception while the
 * text is built leaves the text empty.
 */
using System;
using UnityEngine;

using Int32 = System.Int32;

// This intended to serve developers

[AddComponentMenu("IG/Version Info")]
public class IgVersionInfo : MonoBehaviour
{
    private enum Mode
    {
        Full,
        BuildNumber,
        BuildTag,
        BundleVersion,
    }

    [SerializeField]
    private Mode mode;

    private SpriteText txt;
    private bool wasStarted = false;

    void Start()
    {
        // Start can run from OnEnable before Unity calls it, so this flag makes the second call
        // return at once.
        if (wasStarted)
            return;

        wasStarted = true;
        txt = gameObject.GetComponent<SpriteText>();
    }

    void OnEnable()
    {
        // OnEnable comes before Start, so Start is called here to find txt before the first
        // update.
        if (!wasStarted)
            Start();

        UpdateInfo();
    }

    void OnDestroy()
    {
    }

    private void UpdateInfo()
    {
        if (txt == null)
            return;

        string val = String.Empty;

        try
        {
            switch (mode)
            {
                case Mode.Full:
                    val = IgBuildSettings.buildVersionInfo;

                    if (!String.IsNullOrEmpty(val))
                        val += " | ";

                    val += "BN: " + IgBuildSettings.buildNumber;

                    Int32 revision = IgUpdater.GetUpdateRevision();
                    // A negative revision is left out of the text.
                    if (revision >= 0)
                        val += "\n DR: " + revision.ToString();

                    if (IgApp.AppIsAltered())
                        val += "\n IceCream";

                    break;
                case Mode.BuildNumber:
                    val = IgBuildSettings.buildNumber;
                    break;
                case Mode.BuildTag:
                    val = IgBuildSettings.buildTag;
                    break;
                case Mode.BundleVersion:
                    val = "v: " + IgBuildSettings.bundleVersion;
                    break;
            }
        }
        catch (Exception)
        {
            val = String.Empty;
        }

        txt.text = val;
    }
}

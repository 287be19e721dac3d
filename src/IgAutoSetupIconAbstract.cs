/*
 * Abstract base for a component that draws an icon on a sibling component of type T. It looks the
 * icon up in IgIconsManager by icontag plus suffix, then passes the result to exactly one of five
 * abstract setup methods, chosen by the gray and contour modes. The component is fetched lazily,
 * once, by Start, the sprite getter or SetupIcon. Drawing is skipped while the manager does not
 * exist or the component is missing, and in that case the setup flag stays false.
 */
using System;
using UnityEngine;

public abstract class IgAutoSetupIconAbstract<T> : MonoBehaviour where T : Component
{
    protected T sr;
    public string suffix = String.Empty;
    public string icontag = String.Empty;
    public Color storedColor = Color.white;
    protected bool setup;
    public bool grayRegim;
    public bool contourRegim;
    public bool useAlphaGrayscale;
    /// <summary>
    /// Copies of grayRegim and contourRegim taken when SetupIcon(string) last ran. SetupIconR reads
    /// only these copies, so changing the public flags does nothing until SetupIcon(string) is
    /// called again.
    /// </summary>
    private bool _grayRegim;
    private bool _contourRegim;

    protected bool wasStarted;

    public static readonly string empty_tag = "EMPTY";

    public bool IsEmpty { get { return icontag == empty_tag; } }

    /// <summary>
    /// Reading this property forces Start, so callers get the component even before Unity has
    /// started this object.
    /// </summary>
    public T sprite
    {
        get
        {
            if (!wasStarted)
                Start();
            return sr;
        }
    }

    protected void Start()
    {
        if (wasStarted)
            return;
        wasStarted = true;
        sr = GetComponent<T>();
        SetupIcon();
    }

    public bool SetupIcon(string _icontag)
    {
        // Returns false without redrawing when the tag and both modes match the last applied
        // setup. SetupTagWithoutIcon counts as a setup too, so a later call with the same tag and
        // the same modes draws nothing.
        if (setup && icontag == _icontag && grayRegim == _grayRegim && contourRegim == _contourRegim)
            return false;
        _contourRegim = contourRegim;
        _grayRegim = grayRegim;
        icontag = _icontag;
        SetupIcon();
        return true;
    }

    public bool SetupEmptyIcon()
    {
        // Clearing contour first means the empty icon is drawn plain or grayscale, never outlined.
        contourRegim = false;
        return SetupIcon(empty_tag);
    }

    public void SetupTagWithoutIcon(string _icontag)
    {
        setup = true;
        icontag = _icontag;
    }

    protected virtual bool Use4 { get { return false; } }
    protected abstract void SetupContourGrayscaleIcon(T sr, IgIconDesc desc);
    protected abstract void SetupGrayscaleAlphaIcon(T sr, IgIconDesc desc);
    protected abstract void SetupGrayscaleIcon(T sr, IgIconDesc desc);
    protected abstract void SetupContourIcon(T sr, IgIconDesc desc);
    protected abstract void SetupIcon(T sr, IgIconDesc desc);

    protected virtual void SetupIcon()
    {
        // Resolves the component without going through Start, because Start itself calls this
        // method.
        if (!wasStarted) 
        {
            sr = GetComponent<T>(); 
            wasStarted = true; 
        }
        // An empty or null tag is stored as EMPTY, so IsEmpty stays true for it.
        if (String.IsNullOrEmpty(icontag))
            icontag = empty_tag;

        if (!IgIconsManager.isInstantiated)
            return;

        if (sr == null)
            return;

        SetupIconR();
    }

    protected virtual void SetupIconR()
    {
        string tag = icontag + suffix;
        setup = true;
        IgIconDesc desc = IgIconsManager.instance.GetIcon(tag, Use4);

        // The four conditions exclude each other, so exactly one branch runs. For example, gray
        // on, contour off and useAlphaGrayscale on calls SetupGrayscaleAlphaIcon.
        if (_grayRegim && _contourRegim)
            SetupContourGrayscaleIcon(sr, desc);
        if (_grayRegim && !_contourRegim)
        {
            if (useAlphaGrayscale)
                SetupGrayscaleAlphaIcon(sr, desc);
            else
                SetupGrayscaleIcon(sr, desc);
        }
        if (!_grayRegim && _contourRegim)
            SetupContourIcon(sr, desc);
        if (!_grayRegim && !_contourRegim)
            SetupIcon(sr, desc);
    }
}

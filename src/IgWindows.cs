/*
 * Switches a window between its stored normal style and a borderless one. DisableFrame removes the
 * caption, sizing border, minimize/maximize and system-menu bits from normalStyle and pairs that
 * style with a rectangle covering only the client area. RestoreFrame passes normalStyle and
 * windowRect back to SetStyle unchanged.
 */
using UnityEngine;

public class IgWindows : IgSingletonClassic<IgWindows>
{
    private const uint SWP_FRAMECHANGED = 0x20u;
    private const uint SWP_NOZORDER = 0x4;
    private const uint SWP_NOSIZE = 0x1;
    private const uint SWP_NOMOVE = 0x2;

    private const int GWL_STYLE = -16;

    private const uint WS_CAPTION = 0xC00000;
    private const uint WS_THICKFRAME = 0x40000;
    private const uint WS_MINIMIZE = 0x20000000;
    private const uint WS_MAXIMIZE = 0x1000000;
    private const uint WS_SYSMENU = 0x80000;

    private uint normalStyle;
    private RECT windowRect;
    private RECT clientRect;

    public IgWindows()
    {
    }

    public void SetText(string text)
    {

    }

    public void DisableFrame()
    {
        RECT r = new RECT();

        // The client origin is offset by the window's top-left corner. For example, a window at
        // (100,50) and a client at (8,31) put the frameless window at (108,81).
        r.left = windowRect.left + clientRect.left;
        r.top = windowRect.top + clientRect.top;
        r.right = r.left + clientRect.width;
        r.bottom = r.top + clientRect.height;

        SetStyle(normalStyle & ~(WS_CAPTION | WS_THICKFRAME | WS_MINIMIZE | WS_MAXIMIZE | WS_SYSMENU), r);
    }

    public void RestoreFrame()
    {
        SetStyle(normalStyle, windowRect);
    }

    private void SetStyle(uint style, RECT rect)
    {
        
    }

    public struct RECT
    {
        /// <summary>
        /// Width and height are right minus left and bottom minus top, so they come out negative if
        /// the edges are reversed.
        /// </summary>
        public int left, top, right, bottom;
        
        public int width
        {
            get
            {
                return right - left;
            }
        }

        public int height
        {
            get
            {
                return bottom - top;
            }
        }
    }
}

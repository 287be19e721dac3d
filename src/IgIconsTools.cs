/*
 * SpriteRoot extension methods that apply an IgIconDesc to a sprite. Each one assigns one of the
 * icon's material variants to the renderer's shared material, but only when it differs from the
 * current one. It then sets the UV rect, applies bleed compensation and refreshes the UVs. The
 * alpha-grayscale, contour and contour-grayscale variants fall back to a simpler method when their
 * material is null. The HFlip methods mirror the texture by swapping the rect's x edges.
 */
using UnityEngine;

public static class IgIconsTools
{
    public static void SetupIcon(this SpriteRoot _sp, IgIconDesc _icon)
    {
        // The renderer check skips only the material change. The UVs are still set when there is
        // no renderer.
        if (_sp.renderer && _sp.renderer.sharedMaterial != _icon.material)
            _sp.renderer.sharedMaterial = _icon.material;
        _sp.SetUVs(_icon.uv);
        _sp.SetBleedCompensation();
        _sp.UpdateUVs();
    }

    public static void SetupGrayscaleIcon(this SpriteRoot _sp, IgIconDesc _icon)
    {
        if (_sp.renderer && _sp.renderer.sharedMaterial != _icon.grayscaleMaterial)
            _sp.renderer.sharedMaterial = _icon.grayscaleMaterial;
        _sp.SetUVs(_icon.uv);
        _sp.SetBleedCompensation();
        _sp.UpdateUVs();
    }

    public static void SetupGrayscaleAlphaIcon(this SpriteRoot _sp, IgIconDesc _icon)
    {
        // Falls back to the plain grayscale material.
        if (_icon.grayscaleMaterialAlpha == null)
        {
            SetupGrayscaleIcon(_sp, _icon);
            return;
        }
        if (_sp.renderer && _sp.renderer.sharedMaterial != _icon.grayscaleMaterialAlpha)
            _sp.renderer.sharedMaterial = _icon.grayscaleMaterialAlpha;
        _sp.SetUVs(_icon.uv);
        _sp.SetBleedCompensation();
        _sp.UpdateUVs();
    }

    public static void SetupContourIcon(this SpriteRoot _sp, IgIconDesc _icon)
    {
        // Falls back to the plain icon material.
        if (_icon.contourMaterial == null)
        {
            SetupIcon(_sp, _icon);
            return;
        }
        if (_sp.renderer && _sp.renderer.sharedMaterial != _icon.contourMaterial)
            _sp.renderer.sharedMaterial = _icon.contourMaterial;
        _sp.SetUVs(_icon.uv);
        _sp.SetBleedCompensation();
        _sp.UpdateUVs();
    }

    public static void SetupContourGrayscaleIcon(this SpriteRoot _sp, IgIconDesc _icon)
    {
        // Falls back to plain grayscale, not to the alpha grayscale variant.
        if (_icon.contourGrayScaleMaterial == null)
        {
            SetupGrayscaleIcon(_sp, _icon);
            return;
        }
        if (_sp.renderer && _sp.renderer.sharedMaterial != _icon.contourGrayScaleMaterial)
            _sp.renderer.sharedMaterial = _icon.contourGrayScaleMaterial;
        _sp.SetUVs(_icon.uv);
        _sp.SetBleedCompensation();
        _sp.UpdateUVs();
    }

    public static void SetupIconHFlip(this SpriteRoot _sp, IgIconDesc _icon)
    {
        if (_sp.renderer && _sp.renderer.sharedMaterial != _icon.material)
            _sp.renderer.sharedMaterial = _icon.material;
        Rect uv = _icon.uv;
        // Swaps the edges so the width becomes negative and the texture is sampled right to left.
        // For example, xMin 0.25 and xMax 0.5 become x 0.5 and width -0.25.
        float tmp = uv.xMin;
        uv.xMin = uv.xMax;
        uv.xMax = tmp;
        _sp.SetUVs(uv);
        _sp.SetBleedCompensation();
        _sp.UpdateUVs();
    }

    public static void SetupGrayscaleIconHFlip(this SpriteRoot _sp, IgIconDesc _icon)
    {
        if (_sp.renderer && _sp.renderer.sharedMaterial != _icon.grayscaleMaterial)
            _sp.renderer.sharedMaterial = _icon.grayscaleMaterial;
        // Same edge swap as SetupIconHFlip, here with the grayscale material.
        Rect uv = _icon.uv;
        float tmp = uv.xMin;
        uv.xMin = uv.xMax;
        uv.xMax = tmp;
        _sp.SetUVs(uv);
        _sp.SetBleedCompensation();
        _sp.UpdateUVs();
    }
}

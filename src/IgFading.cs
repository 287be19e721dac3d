/*
 * Fades a character hierarchy toward a target opacity over time, driven by an IgCoroutine that the
 * owner must advance by calling Process each frame. Process returns true while a fade runs or
 * while the object is not fully opaque. Calling Fade again replaces any running fade, and the new
 * one starts from the current value.
 */
using UnityEngine;
using System.Collections;

public class IgFading
{
    GameObject root = null;
    float currentFade = 1f;
    IgCoroutine fadeCoroutine = null;
    public IgFading(GameObject go)
    {
        root = go;
    }

    public void Fade(float val, float duration)
    {
        fadeCoroutine = new IgCoroutine(FadeImpl(val, duration));
    }

    public bool Process()
    {
        if (fadeCoroutine != null && !fadeCoroutine.Process())
        {
            fadeCoroutine = null;
        }

        return (fadeCoroutine != null || currentFade != 1f);
    }

    IEnumerator FadeImpl(float val, float duration)
    {
        if (val == currentFade)
            yield break;
        float startFade = currentFade;
        float t = 0;
        while (root != null)
        {
            t += Time.deltaTime;
            bool wasTransparent = currentFade < 1f;
            bool wasVisible = currentFade > 0f;
            if (t >= duration)
                currentFade = val;
            else currentFade = Mathf.Lerp(startFade, val, t / duration);
            bool currTransparent = currentFade < 1f;
            bool currVisible = currentFade > 0f;
            // Shaders are swapped only when crossing full opacity, so the transparent shader is in
            // use only below 1.
            if (currTransparent != wasTransparent)
            {
                if (currTransparent)
                {
                    root.ChangeShaderResursively(IgUsedShaders.i.character, IgUsedShaders.i.characterTransparent);
                }
                else
                {
                    root.ChangeShaderResursively(IgUsedShaders.i.characterTransparent, IgUsedShaders.i.character);
                }
            }
            if (currTransparent) root.SetMaterialFactorResursively("_FadeFactor", currentFade);

            // Renderers are toggled only when crossing 0, which hides the object once it is fully
            // faded.
            if (currVisible != wasVisible)
            {
                root.SetRenderableRecursively(currVisible);
            }
            if (t >= duration) break;
            yield return null;
        }
        // Stores the target even when root was null and the loop never ran.
        currentFade = val;
    }
}

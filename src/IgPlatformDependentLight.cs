/*
 * On Awake, optionally deactivates its object, then disables the attached Light, since
 * lightEnabled is a constant false.
 */
using UnityEngine;

[AddComponentMenu("IG/FX/Platform Dependent Light")]
[RequireComponent(typeof(Light))]
public class IgPlatformDependentLight : MonoBehaviour
{
    const bool lightEnabled = false;
    public bool deactivateOnStart = false;
    private void Awake()
    {
        if (deactivateOnStart)
            Util.SetActiveSafe(gameObject, false, true);
        if (light == null)
            return;
        light.enabled = lightEnabled;
    }
}

/*
 * Keeps a static set of Light components that can light the character layer: each component adds
 * its own Light on Awake when the culling mask includes layer 8, removes it on OnDestroy, and
 * other code reads the set through characterLights.
 */
using System.Collections.Generic;

using UnityEngine;

[AddComponentMenu("IG/Character Light Registrator")]
public class IgCharacterLightRegistrator : MonoBehaviour
{
    private const int CharacterLayer = 8;

    private static readonly HashSet<Light> characterLightsStorage = new HashSet<Light>();
    public static HashSet<Light> characterLights
    {
        get { return characterLightsStorage; }
    }

    private void Awake()
    {
        var selfLight = GetComponent<Light>();
        if (selfLight == null)
        {
            return;
        }

        // Layer 8 is bit 1 << 8 = 256; a mask without that bit means no registration.
        if ((selfLight.cullingMask & (1 << CharacterLayer)) == 0)
        {
            return;
        }

        if (characterLightsStorage.Contains(selfLight))
        {
            return;
        }

        characterLightsStorage.Add(selfLight);
    }

    private void OnDestroy()
    {
        var selfLight = GetComponent<Light>();
        if (!characterLightsStorage.Contains(selfLight))
        {
            return;
        }

        characterLightsStorage.Remove(selfLight);
    }
}

/*
 * When the mission starts, puts testMaterial into every material slot of each renderer found in
 * the scene, skipping renderers on the GUI layer, then starts combat.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class OverdrawTest : IgMissionScript
{
    public Material testMaterial;

    public override IEnumerator OnMissionStart()
    {
        int disabledLayer = LayerMask.NameToLayer("GUI");

        var rendererList = (Renderer[])GameObject.FindObjectsOfType(typeof(Renderer));

        foreach (Renderer rendernode in rendererList)
        {
            if (rendernode.gameObject.layer != disabledLayer)
            {
                // The slot count is kept, so a renderer with several materials gets testMaterial
                // in each slot.
                Material[] sms = new Material[rendernode.sharedMaterials.Length];
                for (int i = 0; i < sms.Length; ++i)
                    sms[i] = testMaterial;
                rendernode.sharedMaterials = sms;
            }
        }

        StartCombat();
        return null;
    }
}

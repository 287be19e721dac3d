/*
 * Adds a special-spawn step to this mission's start-up and fills its dialog hooks with keyed
 * phrase sets, some shown with character art. Start-up runs the inherited initialisation first,
 * then hands the serialized spawn list to a shared helper.
 */
using System.Collections;
using UnityEngine;


[SaveGameCoroutineSerialize]
public class ELDEDEX_Mission_P12 : ELDEDEX_Mission_5
{
    [Serialize]
    public IgSpecialMissioncript.SpecialSpawn[] spawns;
    public override IEnumerator OnMissionInit() {
        yield return base.OnMissionInit();
        // Yielded after the base coroutine, so the spawns come after the inherited setup.
        yield return IgSpecialMissioncript.OnMissionInitImpl(spawns);
    }

    protected override IEnumerator DialogStart()
    {

        yield return RandomSkipableDialog("eldedex_p12_dialog1");
        // Turns the camera toward desperado between the two opening dialogs.
        yield return Camera(new IgCameraLookAt(desperado, 1f) & new IgCameraZoom(0.8f, 1f));
        yield return Wait(0.5f);
        yield return RandomSkipableDialog("eldedex_p12_dialog2");
    }

    protected override IEnumerator DialogDummies()
    {
        yield return RandomSkipableDialog("eldedex_p12_dialog3");
    }
    protected override IEnumerator DialogDummiesDead()
    {
        // This hook shows art by building the phrase set itself rather than using
        // RandomSkipableDialog.
        yield return SkipableDialogWithArt("Desperado01", RandomDialogPhrases("eldedex_p12_dialog4"));
    }
    protected override IEnumerator DialogCharacterDie()
    {
        yield return RandomSkipableDialog("eldedex_p12_dialog5");
    }
    protected override IEnumerator DialogArmorLoss()
    {
        yield return RandomSkipableDialog("eldedex_p12_dialog6");
    }

    protected override IEnumerator DialogFinal()
    {
        yield return RandomSkipableDialog("eldedex_p12_dialog7");
        yield return Wait(1f);
        // Closes the mission with a second piece of art after a one-second pause.
        yield return RandomSkipableDialogWithArt("eldedex_p12_dialog8", "Desperado02var");
    }
}

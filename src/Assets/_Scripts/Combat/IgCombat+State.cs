/*
 * Refreshes the shadow darkening of placed objects when options change, and unhooks the option and
 * game event handlers when destroyed.
 */
using UnityEngine;

public partial class IgCombat : IgSingletonMonoBehaviour<IgCombat>
{
    void UpdateShadedObjects()
    {
        if (!IgSingletonMonoBehaviour<IgGame>.isInstantiated)
            return;

        foreach (DropObject dropObject in dropObjects)
            dropObject.UpdateShadowFactor();

        IgSingletonMonoBehaviour<IgGame>.i.shadowmap.UpdateProbes();
    }

    public override void OnDestroy()
    {
        if (IgSingletonClassic<IgGameOptions>.isInstantiated)
            IgSingletonClassic<IgGameOptions>.i.OnChangeOptions -= UpdateShadedObjects;

        IgGameEventDispatcher.RmHandler(OnDispatchGameEvent);
        base.OnDestroy();
    }
}

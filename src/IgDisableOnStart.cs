/*
 * Deactivates its object hierarchy on the first Start; the flag blocks any repeat.
 */
using UnityEngine;

[AddComponentMenu("IG/FX/Disable On Start")]
public class IgDisableOnStart : MonoBehaviour {
    private bool started;

    void Start() {
        if (started) 
            return;
        started = true;
        Util.SetActiveRecursivelySafe(gameObject, false);
    }
}

/*
 * On Awake, builds a shadow object from unitStat for this GameObject when fake shadow mode is on.
 */
using UnityEngine;

public class IgFakeUnitShadow : MonoBehaviour
{
    [SerializeField]
    private string unitStat;

    void Awake()
    {
        if (IgUnitResources.FakeShadowMode())
        {
            IgUnitResources.CreateShadowObject(gameObject, unitStat);
        }
    }
}

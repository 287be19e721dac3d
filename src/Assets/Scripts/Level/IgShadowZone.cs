/*
 * Registers the cells of the required IgZone with the game's shadow map at shadeFactor, at most
 * once per component, and skips this while a level is being deserialized.
 */
using UnityEngine;

[AddComponentMenu("IG/Shadow Zone")]
[RequireComponent(typeof(IgZone))]
public class IgShadowZone : MonoBehaviour
{
    private bool wasStarted = false;

    [SerializeField]
    private float shadeFactor = 0.8f;

    private void Start()
    {
        if (LevelSerializer.IsDeserializing)
            return;

        if (wasStarted)
            return;
        wasStarted = true;

        var zone = GetComponent<IgZone>();
        if (zone == null)
            return;
        IgGame.i.shadowmap.AddZone(zone.cells, shadeFactor);
    }
}

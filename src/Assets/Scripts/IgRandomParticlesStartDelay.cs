/*
 * On Awake, gives every active particle system here and below a random start delay between min and
 * max, then plays this object's system.
 */
using UnityEngine;

/// Рандомный Delay для запуска частиц
public class IgRandomParticlesStartDelay : MonoBehaviour
{
    public float min = 0f;
    public float max = 1f;

    private void Awake()
    {
        foreach (var p in this.gameObject.GetComponentsInChildren<ParticleSystem>())
        {
            p.startDelay = Random.Range(min, max);
        }
        this.gameObject.GetComponent<ParticleSystem>().Play();
    }

}

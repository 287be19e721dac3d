/*
 * Handles animation events on a turret's animated body. PlayParticles restarts particle systems
 * under a named child, and ActivateObject switches a named child on. Each can be undone after the
 * event's float parameter in seconds. FindObjectsWith returns an empty array rather than null when
 * the name is empty, missing or has no matching components, so callers can iterate without checks.
 */
using UnityEngine;
using System.Collections;

public class IgTurretEventHandler : MonoBehaviour
{

    /// <summary>
    /// stringParameter names the child and a nonzero intParameter searches its whole subtree.
    /// floatParameter is the stop delay; zero or negative leaves the particles running.
    /// </summary>
    public void PlayParticles(AnimationEvent animEvent)
    {
        var duration = animEvent.floatParameter;
        var particles = PlayParticlesImpl(animEvent.stringParameter, animEvent.intParameter);
        if (duration > 0f)
        {
            StartCoroutine(DelayedStopParticles(particles, duration));
        }
    }

    IEnumerator DelayedStopParticles(ParticleSystem[] particles, float duration)
    {
        yield return new WaitForSeconds(duration);
        IgUnitResources.StopParticlesImpl(particles);
    }

    /// <summary>
    /// Auto-destruct components are activated and objects with the inactive-disabler are re-enabled
    /// before anything plays. Each system is then stopped and played, so one that is already
    /// running restarts from the beginning.
    /// </summary>
    public UnityEngine.ParticleSystem[] PlayParticlesImpl(string stringParameter, int intParameter)
    {
        var particles = FindObjectsWith<ParticleSystem>("PlayParticles", stringParameter, intParameter != 0);
        foreach (var ps in particles)
        {
            var autodestruct = ps.GetComponent<IgAutoDestructParticles>();
            if (autodestruct != null)
            {
                autodestruct.Activate();
            }
            var disabler = ps.GetComponent<IgDisableInactiveParticles>();
            if (disabler != null)
            {
                Util.SetActiveRecursivelySafe(ps.gameObject, true);
            }
        }
        foreach (var ps in particles)
        {
            ps.Stop();
            ps.Play();
        }
        return particles;
    }

    T[] FindObjectsWith<T>(string _func, string _obj_name, bool _recursive) where T : Component
    {
        if (!string.IsNullOrEmpty(_obj_name))
        {
            var tr = IgUtils.FindTransform(_obj_name, transform);
            if (tr != null)
            {
                T[] t = null;
                if (_recursive)
                {
                    // Includes inactive children, so systems on disabled objects are still found.
                    t = tr.GetComponentsInChildren<T>(true);
                }
                else
                {
                    var c = tr.GetComponent<T>();
                    if (c)
                    {
                        t = new T[] { c };
                    }
                }
                if (t != null && t.Length > 0)
                    return t;
            }
        }
        return new T[0];
    }

    public void ActivateObject(AnimationEvent animEvent)
    {
        if (!string.IsNullOrEmpty(animEvent.stringParameter))
        {
            var tr = IgUtils.FindTransform(animEvent.stringParameter, transform);
            if (tr != null)
            {
                Util.SetActiveRecursivelySafe(tr.gameObject, true);
                var duration = animEvent.floatParameter;
                if (duration > 0f)
                {
                    StartCoroutine(DelayedDeactivateObject(tr.gameObject, duration));
                }
            }
        }
    }

    IEnumerator DelayedDeactivateObject(GameObject go, float duration)
    {
        yield return new WaitForSeconds(duration);
        // The object may have been destroyed during the wait, which the Unity null check catches.
        if (go != null)
            Util.SetActiveRecursivelySafe(go, false);
    }
}

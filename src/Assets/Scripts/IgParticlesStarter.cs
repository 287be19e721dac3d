/*
 * Drives particle systems from animation events. Each public handler resolves its targets through
 * ProcessParticles: either the single system named by the event's object parameter, or every child
 * system whose name matches the string parameter, where "*" matches all. StartParticles plays a
 * fresh copy when an object is given, while the stop handlers act on the targets directly.
 * StopParticles can also start a coroutine that deactivates matched child objects once they stop
 * playing.
 */
using UnityEngine;

public class IgParticlesStarter : MonoBehaviour
{
    public bool activateObjectOnStart = false;
    public bool deactivateObjectOnStop = false;

    // Непосредственно запускает эффект.
    public void StartParticles(AnimationEvent animEvent)
    {
        // With an object parameter this lambda never runs and the copy is only played, so
        // activation applies only to systems matched by name.
        ProcessParticles(animEvent, e =>
        {
            if (activateObjectOnStart)
            {
                e.gameObject.SetActiveRecursivelySafe(true);
                // Activates every IgAutoDestructParticles under this whole object, including
                // inactive ones, not just those under the matched system.
                foreach (var pa in this.gameObject.GetComponentsInChildren<IgAutoDestructParticles>(true))
                {
                    pa.Activate();
                }
            }
            e.Play();
        }, true);
    }
    
    // Останавливает эффект без очищения точек.
    public void StopParticles(AnimationEvent animEvent)
    {
        ProcessParticles(animEvent, e =>
        {
            e.Stop();
        });
        if (deactivateObjectOnStop)
        {
            var r = RadicalRoutine.Create(DeactivateParticles(animEvent));
            r.dontSerialize = true;
            r.Run();
        }
    }

    // Останавливает эффект и очищает все точки.
    public void StopAndClearParticles(AnimationEvent animEvent)
    {
        ProcessParticles(animEvent, e =>
        {
            e.Stop();
            e.Clear();
        });
    }

    /// <summary>
    /// The object parameter takes precedence over the string. A GameObject or MonoBehaviour is
    /// searched only for its own ParticleSystem, not its children's. With spawnCopy the system is
    /// instantiated and played instead of being passed to action. Name matching ignores case, so
    /// "Smoke" matches a child named "smoke".
    /// </summary>
    private void ProcessParticles(AnimationEvent animEvent, System.Action<ParticleSystem> action, bool spawnCopy = false)
    {
        ParticleSystem sys = null;
        if (animEvent.objectReferenceParameter != null)
        {
            if (animEvent.objectReferenceParameter is ParticleSystem)
            {
                sys = (ParticleSystem)animEvent.objectReferenceParameter;
            } 
            else if (animEvent.objectReferenceParameter is GameObject)
            {
                sys = ((GameObject)animEvent.objectReferenceParameter).GetComponent<ParticleSystem>();
            }
            else if (animEvent.objectReferenceParameter is MonoBehaviour)
            {
                sys = ((MonoBehaviour)animEvent.objectReferenceParameter).GetComponent<ParticleSystem>();
            }
            if (sys != null)
            {
                var s = spawnCopy ? (ParticleSystem)Object.Instantiate(sys) : sys;
                if (s != null)
                {
                    if (spawnCopy)
                        s.Play();
                    else
                        action(s);
                }
            }
        } 
        else if (!string.IsNullOrEmpty(animEvent.stringParameter))
        {
            
            foreach (var o in this.gameObject.GetComponentsInChildren<ParticleSystem>(true))
            {
                if (animEvent.stringParameter == "*" || animEvent.stringParameter.Equals(o.name, System.StringComparison.OrdinalIgnoreCase))
                {
                    action(o);
                }
            }
        }
    }

    private System.Collections.IEnumerator DeactivateParticles(AnimationEvent animEvent)
    {
        bool stillPlaying = true;
        // An empty string falls back to "*", so every child system is watched.
        var name = !string.IsNullOrEmpty(animEvent.stringParameter) ? animEvent.stringParameter : "*";

        // Each frame makes a full pass over the matched systems and deactivates active ones that
        // have stopped; the loop ends once a pass finds none still playing.
        while (stillPlaying)
        {
            stillPlaying = false;
            foreach (var o in this.gameObject.GetComponentsInChildren<ParticleSystem>(true))
            {
                if (name == "*" || name.Equals(o.name, System.StringComparison.OrdinalIgnoreCase))
                {
                    if (o.gameObject.IsActiveSafe())
                    {
                        if (o.isPlaying)
                        {
                            stillPlaying = true;
                        } else
                        {
                            o.gameObject.SetActiveSafe(false, true);
                        }
                    }
                }
            }
            yield return null;
        }
    }
}

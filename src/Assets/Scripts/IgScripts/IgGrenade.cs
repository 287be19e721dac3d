/*
 * Spawns the explosion prefab where the grenade is when it fires. It sets the finish time to the
 * longest of the explosion's particle durations and its animation clip length, hides every
 * renderer under the grenade, and triggers the task's fire, hit, blood and skill effects. OnFinish
 * destroys both objects.
 */
using UnityEngine;

public class IgGrenade : IgThrowableObject
{
    public GameObject explosion;
    private GameObject explosionInstance;

    public override void OnStart()
	{
		base.OnStart();
	}

    public override void OnFire()
    {
        base.OnFire();

        if (explosion != null)
        {
            this.explosionInstance = Util.InstantiateGameObject(explosion, transform.position, Quaternion.identity, true, true);

            // Example: particle durations 1.5 and 2.0 with a 1.2 s clip give 2.0. With no
            // particles and no clip the time stays 0.
            float animationDuration = 0;

            var particles = explosionInstance.GetComponentsInChildren<ParticleSystem>(true);
            foreach (var p in particles)
            {
                if (p != null)
                    IgMath.UpdateMax(ref animationDuration, p.duration);
            }

            var clip = this.explosionInstance.animation ? this.explosionInstance.animation.clip : null;

            if (clip != null)
                IgMath.UpdateMax(ref animationDuration, clip.length);

            SetTimeToFinish(animationDuration);
        }

        // The grenade is only hidden here. It is destroyed later in OnFinish, together with the
        // explosion instance.
        IgUtils.ForeachAction hideRenderers = o =>
        {
            if (o.renderer != null)
                o.renderer.enabled = false;
        };
        IgUtils.ForeachRecursively(this.gameObject, hideRenderers);

        task.EventFire();
        task.PlayHitAnimations();
        task.PlayBloodEffects(IgUnit.DamageType.Explosion);
        task.PlaySkillEffects();
    }

    public override void OnFinish()
    {
        Object.DestroyObject(explosionInstance);
        Object.DestroyObject(gameObject);
    }
}

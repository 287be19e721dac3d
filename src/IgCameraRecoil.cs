/*
 * Applies a recoil offset: each frame it adds dir times the curve value times ampScale to the
 * camera shift, until the curve's last key time. CreateSpringCurve builds such a curve from a
 * simulated spring.
 */
using System;
using UnityEngine;

public class IgCameraRecoil : IgCameraTask
{

    /****************************************    CLASSES     ****************************************/

    [Serializable]
    public class Desc
    {

        #region Variables

        public AnimationCurve motion = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        public float ampScale = 0.15f;

        #endregion

    }

    /****************************************    VARIABLES    ****************************************/

    public readonly Desc desc; 
    public readonly Vector3 dir;

    private float time;
    private float duration;

    /****************************************    METHODS     ****************************************/

    public IgCameraRecoil(Desc desc, Vector3 dir)
    {
        this.dir = dir;
        this.desc = desc;
    }

    #region CameraTask Methods

    public override void OnStart()
    {
        // Duration is the time of the last key, so the curve needs at least one key.
        duration = desc.motion.keys[desc.motion.length-1].time;
        time = 0f;
    }

    public override void OnExecute(float dt)
    {
        time += dt;

        float k = desc.motion.Evaluate(time) * desc.ampScale;
        camera.state.shift += dir * k;

        if (time >= duration)
            Finish();
    }

    #endregion

    /// <summary>
    /// Integrates a damped spring with step dt, where c is the velocity and z the position; each
    /// step averages the previous and the new acceleration. Example: impulse 1, resistance 0,
    /// dumper 0 and dt 0.1 give a first key of z = 0.1 at t = 0.1. After repeat extra impulses
    /// spaced by repeatPeriod, it stops once z drops to 0 or below, and never runs past t = 10.
    /// </summary>
    public static AnimationCurve CreateSpringCurve(float impulse, float resistance, float dumper,
        int repeat, float repeatPeriod, float dt)
    {
        var curve = new AnimationCurve();

        // A step of zero or less would never advance t, so an empty curve is returned instead.
        if (dt <= 0f)
            return curve;


        float c = impulse;
        float vz = 0f;
        float z = 0f;
        float repeatCounter = 0f;
        float tr = 0f;
        float t = 0f;
        do
        {
            t += dt;
            tr += dt;

            float az = -z * resistance - c * dumper;
            float dc = c + ((vz + az) * 0.5f * dt);
            z += ((c + dc) * 0.5f * dt);

            curve.AddKey(t, z);

            c = dc;
            vz = az;

            if (repeatCounter < repeat)
            {
                if (tr > repeatPeriod)
                {
                    c += impulse;
                    repeatCounter++;
                    tr = 0f;
                }
            }
            else
            {
                if (z <= 0f)
                    break;
            }
        } while (t < 10f);

        return curve;
    }
}

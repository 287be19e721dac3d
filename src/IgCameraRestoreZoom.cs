/*
 * Blends zoom from its value at start back to common.userZoom over the given duration, or over
 * camera.motion.time when none is given (-1), then finishes. userZoom is read every frame, so a
 * change to it during the blend is followed.
 */
using UnityEngine;

public class IgCameraRestoreZoom : IgCameraTask
{

    #region Variables
        
    // Temporary data
    private float time;
    private IgCamera.State bgnState;

    private float duration = -1f;

    #endregion

    #region Public methods

    public IgCameraRestoreZoom()
    {
    }

    public IgCameraRestoreZoom(float duration)
    {
        this.duration = duration;
    }

    // CameraTask overrides

    public override void OnStart()
    {
        if (duration == -1f)
            duration = camera.motion.time;

        bgnState = camera.state;
    }

    public override void OnExecute(float dt)
    {
        time += dt;
        float k = TimeFactor(time, duration);

        camera.state.zoom = Mathf.Lerp(bgnState.zoom, camera.common.userZoom, camera.motion.zoomFn.Evaluate(k));

        if (k >= 1f)
            Finish();
    }

    #endregion
}

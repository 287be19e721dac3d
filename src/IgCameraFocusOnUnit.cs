/*
 * Moves and zooms the camera so one unit lies inside the focus area. It runs either as a timed
 * blend or, when following, as a blend that re-aims each frame and then keeps the unit in view.
 * UpdateEndState computes the end state on the live camera with the static Focus, then restores
 * the saved state, and OnExecute blends toward that end state. IgCameraFollowUnit also calls Focus
 * directly.
 */
using UnityEngine;

public class IgCameraFocusOnUnit : IgCameraTask
{

    #region Variables

    // Stored data
    private IgUnit unit;

    // Temporary data
    private float time;
    private IgCamera.State bgnState;
    private IgCamera.State endState;

    /// <summary>
    /// -1 marks an unset value: OnStart then takes duration from camera.motion.time, and
    /// UpdateEndState takes zoom from common.userZoom. Passing -1 explicitly behaves the same way.
    /// </summary>
    private float duration = -1f;
    private float zoom = -1f;
    private bool follow;

    #endregion

    #region Public methods

    public IgCameraFocusOnUnit(IgUnit unit)
    {
        this.unit = unit;
    }

    public IgCameraFocusOnUnit(IgUnit unit, float duration)
    {
        this.unit = unit;
        this.duration = duration;
    }

    public IgCameraFocusOnUnit(IgUnit unit, float zoom, float duration)
    {
        this.unit = unit;
        this.duration = duration;
        this.zoom = zoom;
    }

    public IgCameraFocusOnUnit(IgUnit unit, bool follow)
    {
        this.unit = unit;
        this.follow = follow;
    }

    public IgCameraFocusOnUnit(IgUnit unit, bool follow, float duration)
    {
        this.unit = unit;
        this.follow = follow;
        this.duration = duration;
    }

    public override void OnStart()
    {
        bgnState = camera.state;

        if (duration == -1f)
            duration = camera.motion.time;

        // Without follow, the end state is computed once. If Focus made no move it returns false,
        // and the task ends at once.
        if (!follow && !UpdateEndState())
            Finish();
    }

    public override void OnExecute(float dt)
    {
        time += dt;
        float k = TimeFactor(time, duration);
        
        // In follow mode the end state is recomputed while k < 1. After that, Focus runs on the
        // live camera every frame, and this method does not call Finish.
        if (follow)
        {
            if (k < 1f)
            {
                UpdateEndState();
                UpdateCamera(k);
            }
            else
            {
                Focus(unit, camera, camera.focus.area);
            }
        }
        else
        {
            UpdateCamera(k);
            if (k >= 1f)
                Finish();
        }
    }

    #endregion

    #region Private methods

    private void UpdateCamera(float t)
    {
        camera.state.target = Vector3.Lerp(bgnState.target, endState.target, camera.motion.moveFn.Evaluate(t));
        camera.state.zoom = Mathf.Lerp(bgnState.zoom, endState.zoom, camera.motion.zoomFn.Evaluate(t));
    }

    private bool UpdateEndState()
    {
        // Calculate ending state
        var cs = camera.state;
        camera.state.zoom = (zoom == -1f) ? camera.common.userZoom : zoom;
        camera.state.zoomLimit = 1f;
        camera.UpdateCamera();

        var ret = Focus(unit, camera, camera.focus.area);
        endState = camera.state;
        endState.target = camera.ClampInBounds(endState.target);

        // Restore beginning state
        camera.state = cs;
        camera.UpdateCamera();

        return ret;
    }

    /// <summary>
    /// Runs two passes, major axis first and then lateral, with up to 10 moves each. Each move
    /// shifts the target by half of the unit's overshoot past 0 or 1 and clamps it to bounds; a
    /// pass stops once both ends are inside, and the low end is checked first. Example: aunit =
    /// -0.4 gives t = -0.2, then the projection is recomputed. Returns true if any move was made.
    /// </summary>
    public static bool Focus(IgUnit unit, IgCamera camera, Rect area)
    {
        var ret = false;

        var focusTry = 10;
        {
            do
            {
                var lmajor = IgCameraUtils.RectProjectionLng(camera.camera, area);

                IgLine munit, ounit;
                IgCameraUtils.UnitScreenBoundsProjection(camera.camera, unit, out munit, out ounit);
                
                float aunit = lmajor.Projection(munit.bgn);
                float aunit2 = lmajor.Projection(munit.end);

                if (aunit > aunit2)
                    IgUtils.Swap(ref aunit, ref aunit2);

                float t = 0f;
                
                if (aunit < 0f)
                    t = aunit * 0.5f;
                else if (aunit2 > 1f)
                    t = (aunit2 - 1f) * 0.5f;
                else
                    break;

                camera.state.target = camera.ClampInBounds(
                    camera.state.target + lmajor.direction * (lmajor.length * t));
                
                camera.UpdateCamera();
                ret = true;

                --focusTry;
            }
            while (focusTry > 0);
        }

        focusTry = 10;
        {
            do
            {
                var lmajor = IgCameraUtils.RectProjectionLng(camera.camera, area);

                IgLine munit, ounit;
                IgCameraUtils.UnitScreenBoundsProjection(camera.camera, unit, out munit, out ounit);

                // The lateral line is built from where the unit's center projects on the major
                // axis.
                var lminor = IgCameraUtils.RectProjectionLat(camera.camera, area, 0f, lmajor.Projection(munit.center));
                float b = lminor.Projection(ounit.bgn);
                float b2 = lminor.Projection(ounit.end);

                if (b > b2)
                    IgUtils.Swap(ref b, ref b2);

                float t = 0f;
                
                if (b < 0f)
                    t = b * 0.5f;
                else if (b2 > 1f)
                    t = (b2 - 1f) * 0.5f;
                else
                    break;

                camera.state.target = camera.ClampInBounds(
                    camera.state.target + lminor.direction * (lminor.length * t));
                
                camera.UpdateCamera();
                ret = true;

                --focusTry;
            }
            while (focusTry > 0);
        }

        return ret;
    }

    #endregion
}

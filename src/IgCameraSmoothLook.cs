/*
 * Glides the target to a point over the time given to SetTarget, which must be called first; the
 * user moving the camera cancels it. Each frame, a cubic is stepped by dt/leaveTime, running from
 * the current target with the stored speed to the clamped end target with zero speed.
 */
using UnityEngine;

public class IgCameraSmoothLook : IgCameraTask
{
    #region Variables

    private Vector3 targetPoint;
    private Vector3 currentSpeed = Vector2.zero;
    private float duration;
    private float leaveTime;
    #endregion

    #region Public methods

    public void SetTarget(Vector3 point, float duration)
    {
        this.targetPoint = point;
        this.leaveTime = duration;
    }

    public override void OnExecute(float dt)
    {
        // A dt of zero would divide by zero in the speed update.
        if (dt <= 0.0f)
            return;

        if (IgCameraUserControl.IsMoveCameraKeyPressed())
        {
            Finish();
            return;
        }
        Vector3 target = IgCameraUtils.CalculateTarget(camera.camera, targetPoint);

        target = camera.ClampInBounds(target);

        if (leaveTime <= dt)
        {
            camera.state.target = target;

            currentSpeed = Vector2.zero;
            leaveTime = 0f;
            Finish();
        }
        else
        {
            Vector3 prevTarget = camera.state.target;
            Vector3 interpolate = Interpolate(prevTarget, target, currentSpeed, Vector3.zero, (dt / leaveTime), leaveTime);
            if ((interpolate - prevTarget).magnitude > 5)
            {
                interpolate = Interpolate(prevTarget, target, currentSpeed, Vector3.zero, (dt / leaveTime), leaveTime);
            }
            // Speed comes from the step actually taken, with its y dropped.
            currentSpeed = (interpolate - prevTarget) / dt;
            currentSpeed.y = 0;
            camera.state.target = interpolate;

            leaveTime -= dt;
        }
    }

    #endregion

    #region Private methods
    /// <summary>
    /// The cubic gives p(0) = ps and p(1) = pe, with start slope vs·ft and end slope ve·ft. If
    /// either velocity along the path, times ft, exceeds √2 times the distance, it falls back to a
    /// straight lerp.
    /// </summary>
    private Vector3 Interpolate(Vector3 ps, Vector3 pe, Vector3 vs, Vector3 ve, float t, float ft)
    {
        Vector3 diff = pe - ps;
        if ((IgMath.Sqr(Vector3.Dot(diff, vs) * ft) > 2 * diff.sqrMagnitude) || (IgMath.Sqr(Vector3.Dot(diff, ve) * ft) > 2 * diff.sqrMagnitude))
            return ps + (pe - ps) * t;

        var a = vs * ft;
        var b = ps;
        var c = a + b - pe;
        var d = vs - ve;
        var e = 2.0f * c - d * ft;
        var f = d * ft - 3.0f * c;
        return e * (t * t * t) + f * (t * t) + a * t + b;
    }
    #endregion
}

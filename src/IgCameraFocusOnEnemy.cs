/*
 * Moves and zooms the camera so that an ally and an enemy unit both fit inside the camera's focus
 * area, then blends from the current state to that framing. OnStart finds the end state by
 * changing the live camera state, running Focus twice, and then restoring the saved start state.
 * OnExecute blends zoom and target toward that end state. Focus searches for a zoom by halving
 * steps and shifts the target by any overshoot; it also fills debugPts, which OnRender draws.
 */
using UnityEngine;

public class IgCameraFocusOnEnemy : IgCameraTask
{

    #region Variables

    // Stored data
    private IgUnit ally;
    private IgUnit enemy;

    // Temporary data
    private float time;
    private IgCamera.State bgnState;
    private IgCamera.State endState;

    private Vector3[] debugPts = new Vector3[4];
    private Rect[] unitAreas = new Rect[2];

    #endregion

    #region Public methods

    public IgCameraFocusOnEnemy(IgUnit ally, IgUnit enemy)
    {
        this.ally = ally;
        this.enemy = enemy;
    }

    public override void OnStart()
    {
        bgnState = camera.state;

        // Calculate ending state
        camera.state.zoom = camera.common.userZoom;
        camera.state.zoomLimit = 1f;
        camera.UpdateCamera();

        Rect area = camera.focus.area;
        Focus(ally, enemy, area);
        // The second run resets zoom to the user zoom but keeps the target that the first run
        // shifted, so the zoom search repeats from the new position.
        camera.state.zoom = camera.common.userZoom;
        camera.UpdateCamera();
        Focus(ally, enemy, area);

        endState = camera.state;
        // Only the target is clamped to bounds, not the zoom.
        endState.target = camera.ClampInBounds(endState.target);

        // Restore beginning state
        camera.state = bgnState;
        camera.UpdateCamera();
    }

    #endregion

    #region Private methods
    
    /// <summary>
    /// Units are projected onto axes of the area, where 0 and 1 are the axis ends. The major axis
    /// is settled first because the lateral lines are built from it. The last block then shifts the
    /// target so the enemy fits its own lateral line.
    /// </summary>
    private void Focus(IgUnit ally, IgUnit enemy, Rect area)
    {
        IgLine lmajor, lminor, lminor2;
        float v1, v2;
        float z = camera.state.zoom;
        float dz = z;
        {
            // dz starts at z and halves on each pass, so the first trial step is z/2. Zoom goes
            // down when the span is longer than the axis (|v2 - v1| > 1) and up otherwise. The
            // loop ends before applying a step that would reach z, or once dz drops under 0.005,
            // so zoom never rises above its start. Example: z = 2 with a span of 1.4 gives zn = 1;
            // if the span then fits, the next trial is 1.5.
            while (true)
            {
                lmajor = IgCameraUtils.RectProjectionLng(camera.camera, area);

                IgLine mally, oally;
                IgCameraUtils.UnitScreenBoundsProjection(camera.camera, ally, out mally, out oally);

                float amally = lmajor.Projection(mally.bgn);
                float amally2 = lmajor.Projection(mally.end);

                if (amally > amally2)
                    IgUtils.Swap(ref amally, ref amally2);

                IgLine menemy, oenemy;
                IgCameraUtils.UnitScreenBoundsProjection(camera.camera, enemy, out menemy, out oenemy);

                float aenemy = lmajor.Projection(menemy.bgn);
                float aenemy2 = lmajor.Projection(menemy.end);

                if (aenemy > aenemy2)
                    IgUtils.Swap(ref aenemy, ref aenemy2);

                // If the ally's lower end comes first, the span runs from it to the enemy's upper
                // end. Otherwise it runs from the ally's upper end to the enemy's lower end, so v2
                // can be below v1.
                if (amally < aenemy)
                {
                    v1 = amally;
                    v2 = aenemy2;
                }
                else
                {
                    v1 = amally2;
                    v2 = aenemy;
                }

                debugPts[2] = lmajor.Point(v1);
                debugPts[3] = lmajor.Point(v2);

                dz *= 0.5f;

                float zn = camera.state.zoom + ((Mathf.Abs(v2 - v1) > 1f) ? -dz : dz);
                if (zn >= z || dz < 0.005f)
                    break;

                camera.state.zoom = zn;
                camera.UpdateCamera();
            }
        }

        // If v1 is past an edge, dt takes its overshoot; v2 moves by the same dt, and any
        // overshoot of v2 is then added. Example: v1 = -0.2 and v2 = 0.7 give dt = -0.2 and v2 =
        // 0.9, so the target moves by -0.2 axis lengths.
        float dt = 0f;
        if (v1 < 0f)
            dt = v1;
        else if (v1 > 1f)
            dt = v1 - 1f;

        v2 -= dt;

        if (v2 < 0f)
            dt += v2;
        else if (v2 > 1f)
            dt += v2 - 1f;

        camera.state.target += lmajor.direction * (lmajor.length * dt);
        camera.UpdateCamera();
        
        z = camera.state.zoom;

        {
            float dz2 = z;
            while (true)
            {
                lmajor = IgCameraUtils.RectProjectionLng(camera.camera, area);

                IgLine mally, oally;
                IgCameraUtils.UnitScreenBoundsProjection(camera.camera, ally, out mally, out oally);

                // Each unit gets its own lateral line, built from the projection of its center on
                // the major axis. The unit is measured with its second bounds line.
                lminor = IgCameraUtils.RectProjectionLat(camera.camera, area, 0f, lmajor.Projection(mally.center));
                float aally = lminor.Projection(oally.bgn);
                float aally2 = lminor.Projection(oally.end);

                if (aally > aally2)
                    IgUtils.Swap(ref aally, ref aally2);

                IgLine menemy, oenemy;
                IgCameraUtils.UnitScreenBoundsProjection(camera.camera, enemy, out menemy, out oenemy);

                lminor2 = IgCameraUtils.RectProjectionLat(camera.camera, area, 0f, lmajor.Projection(menemy.center));
                float aenemy = lminor2.Projection(oenemy.bgn);
                float aenemy2 = lminor2.Projection(oenemy.end);

                if (aenemy > aenemy2)
                    IgUtils.Swap(ref aenemy, ref aenemy2);

                if (aally < aenemy)
                {
                    v1 = aally;
                    v2 = aenemy2;
                }
                else
                {
                    v1 = aally2;
                    v2 = aenemy;
                }

                debugPts[0] = lminor.Point(v1);
                debugPts[1] = lminor2.Point(v2);

                dz2 *= 0.5f;

                float zn = camera.state.zoom + ((Mathf.Abs(v2 - v1) > 1f) ? -dz2 : dz2);
                if (zn >= z || dz2 < 0.01f)
                    break;

                camera.state.zoom = zn;
                camera.UpdateCamera();
            }
        }

        float dt2 = 0f;
        if (v1 < 0f)
            dt2 = v1;
        else if (v1 > 1f)
            dt2 = v1 - 1f;

        camera.state.target += lminor.direction * (lminor.length * dt2);
        camera.UpdateCamera();

        {
            // Measured after the lateral shift: if the enemy's lower lateral bound is below 0, the
            // target moves by a; otherwise, if its upper bound passes 1, it moves by a2 - 1.
            IgLine menemy, oenemy;
            IgCameraUtils.UnitScreenBoundsProjection(camera.camera, enemy, out menemy, out oenemy);

            lminor2 = IgCameraUtils.RectProjectionLat(camera.camera, area, 0f, lmajor.Projection(menemy.center));
            float a = lminor2.Projection(oenemy.bgn);
            float a2 = lminor2.Projection(oenemy.end);

            if (a > a2)
                IgUtils.Swap(ref a, ref a2);

            float dt3 = 0f;
            if (a < 0f)
                dt3 = a;
            else if (a2 > 1f)
                dt3 += a2 - 1f;

            camera.state.target += lminor2.direction * (lminor2.length * dt3);
            camera.UpdateCamera();
        }
    }

    public override void OnExecute(float dt)
    {
        time += dt;
        float k = TimeFactor(time, camera.motion.time);

        camera.state.zoom = Mathf.Lerp(bgnState.zoom, endState.zoom, camera.motion.zoomFn.Evaluate(k));
        camera.state.target = Vector3.Lerp(bgnState.target, endState.target, camera.motion.moveFn.Evaluate(k));

        // && binds tighter than ||, so the task ends when k reaches 1, or when zoom (within 0.001)
        // and target (within 0.01) both already match the end state.
        if (k >= 1f || IgMath.CompareFloats(camera.state.zoom, endState.zoom, 0.001f) && IgMath.CompareVectors(camera.state.target, endState.target, 0.01f))
            Finish();
    }

    public override void OnRender()
    {
        // Even indices hold the v1 ends (ally side) and are drawn blue; odd indices hold the v2
        // ends (enemy side) and are drawn magenta.
        var points = new Vector2[] {
            camera.camera.WorldToScreenPoint(debugPts[0]),
            camera.camera.WorldToScreenPoint(debugPts[1]),
            camera.camera.WorldToScreenPoint(debugPts[2]),
            camera.camera.WorldToScreenPoint(debugPts[3])
        };

        for (int i = 0; i < points.Length; ++i)
            IgDebugDraw.Circle2D(points[i], 2f, 16, i % 2 == 0 ? Color.blue : Color.magenta);

        IgLine mally, oally;
        IgCameraUtils.UnitScreenBoundsProjection(camera.camera, ally, out mally, out oally);
        IgDebugDraw.Line(mally.bgn, mally.end, Color.blue);
        IgDebugDraw.Line(oally.bgn, oally.end, Color.blue);

        IgLine menemy, oenemy;
        IgCameraUtils.UnitScreenBoundsProjection(camera.camera, enemy, out menemy, out oenemy);
        IgDebugDraw.Line(menemy.bgn, menemy.end, Color.magenta);
        IgDebugDraw.Line(oenemy.bgn, oenemy.end, Color.magenta);

        foreach (var unitArea in unitAreas)
            IgDebugDraw.Rect(unitArea, Color.white);
    }

    #endregion
}

/*
 * Moves the camera target toward an anchor, given as a GameObject, Component, Vector3 or IgCoord,
 * over a duration that defaults to camera.motion.time. The anchor becomes a delegate evaluated
 * every frame, so a moving object is tracked while the blend runs from the fixed start target.
 * With a screen point, the end target comes from ScrnWorldMatch; without one, it comes from
 * CalculateTarget.
 */
using System;
using UnityEngine;

public class IgCameraLookAt : IgCameraTask
{

    #region Variables

    // Stored data
    private Func<Vector3> point;
    private Vector2? scrnPoint;
    private float? duration;

    // Temporary data
    private Vector3 bgnTarget;
    private Vector3 endTarget;
    private float time;
    
    /// <summary>
    /// When set, the task keeps re-aiming after k reaches 1 instead of finishing.
    /// </summary>
    private bool continous = false;

    #endregion

    #region Public methods

    public IgCameraLookAt(object obj)
    {
        SetAnchor(obj);
    }

    public IgCameraLookAt(object obj, bool continous)
    {
        SetAnchor(obj);
        this.continous = continous;
    }

    public IgCameraLookAt(object obj, float duration)
    {
        SetAnchor(obj);
        this.duration = duration;
    }

    public IgCameraLookAt(object obj, float duration, bool continous)
    {
        SetAnchor(obj);
        this.duration = duration;
        this.continous = continous;
    }

    public IgCameraLookAt(object obj, Vector2 scrnPoint, float duration)
    {
        SetAnchor(obj);
        this.scrnPoint = scrnPoint;
        this.duration = duration;
    }

    public IgCameraLookAt(object obj, Vector2 scrnPoint, float duration, bool continous)
    {
        SetAnchor(obj);
        this.scrnPoint = scrnPoint;
        this.duration = duration;
        this.continous = continous;
    }

    public override void OnStart()
    {
        bgnTarget = camera.state.target;

        if (!duration.HasValue)
            duration = camera.motion.time;
    }

    public override void OnExecute(float dt)
    {
        time += dt;
        float k = TimeFactor(time, duration.Value);

        Vector3 lookpoint;
        // If no anchor was set, point is null and invoking it throws NullReferenceException. That
        // or any other exception from the anchor ends the task.
        try
        {
            lookpoint = point();
        }
        catch (Exception)
        {
            Finish();
            return;
        }

        if (scrnPoint.HasValue)
            endTarget = camera.state.target + IgCameraUtils.ScrnWorldMatch(camera.camera, scrnPoint.Value, lookpoint);
        else
            endTarget = IgCameraUtils.CalculateTarget(camera.camera, lookpoint);

        endTarget = camera.ClampInBounds(endTarget);
        
        var pk = camera.motion.moveFn.Evaluate(k);
        camera.state.target = Vector3.Lerp(bgnTarget, endTarget, pk);

        if (k >= 1f && !continous)
            Finish();
    }

    #endregion

    #region Private methods

    private void SetAnchor(object obj)
    {
        if (obj == null)
            return;

        // The != null checks use Unity's equality, so destroyed objects are skipped and leave no
        // anchor.
        if (obj is GameObject && (obj as GameObject) != null)
        {
            SetObjectAnchor(obj as GameObject);
        }
        else if (obj is Component && (obj as Component) != null)
        {
            SetObjectAnchor((obj as Component).gameObject);
        }
        else if (obj is Vector3)
        {
            // Vector3 and IgCoord anchors are fixed; an IgCoord is turned into its cell center
            // once, here.
            var pt = (Vector3)obj;
            point = () => pt;
        }
        else if (obj is IgCoord)
        {
            var pt = IgGrid.i.CalcCellCenter((IgCoord)obj);
            point = () => pt;
        }
    }

    private void SetObjectAnchor(GameObject obj)
    {
        // Anchor priority: an IgUnit's camera anchor first, then an IgCameraLocator's locator
        // transform, then the object's own position.
        var unit = obj.GetComponent<IgUnit>();
        
        if (unit != null)
        {
            point = () => unit.GetAnchorPosition(IgUnitResources.Anchor.Camera);
        }
        else
        {
            var locator = obj.GetComponent<IgCameraLocator>();
            
            if (locator != null)
                point = () => locator.locator.position;
            else
                point = () => obj.transform.position;
        }
    }

    #endregion
}

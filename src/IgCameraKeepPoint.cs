/*
 * Keeps a world point under a fixed screen position: OnStart projects the screen point onto the
 * plane once, and every frame the target moves by what ScrnWorldMatch returns for that pair.
 */
using UnityEngine;

public class IgCameraKeepPoint : IgCameraTask
{
    #region Variables

    private Vector3 point;
    private Vector2 screenPoint;

    #endregion

    #region Public methods

    public IgCameraKeepPoint(Vector2 point)
    {
        screenPoint = point;
    }

    public override bool IsIdle()
    {
        return true;
    }

    public override void OnStart()
    {
        point = IgCameraUtils.ProjectScreenPointOnPlane(camera.camera, screenPoint);
    }

    public override void OnExecute(float dt)
    {
        camera.state.target += IgCameraUtils.ScrnWorldMatch(camera.camera, screenPoint, point);           
    }

    #endregion
}

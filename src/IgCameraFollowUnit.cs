/*
 * Follows a unit: each frame it runs the static Focus on the live state, reads the target Focus
 * produced, restores the previous state and moves 30% of the way there.
 */
using UnityEngine;

public class IgCameraFollowUnit : IgCameraTask
{

    #region Variables

    private IgUnit unit;

    #endregion

    #region Public methods

    public IgCameraFollowUnit(IgUnit unit)
    {
        this.unit = unit;
    }

    public override bool IsIdle()
    {
        return true;
    }

    public override void OnExecute(float dt)
    {
        IgCamera.State cs = camera.state;
        IgCameraFocusOnUnit.Focus(unit, camera, camera.focus.area);

        IgCamera.State ps = camera.state;
        camera.state = cs;

        const float PRECISION = 0.3f;
        camera.state.target = Vector3.Lerp(cs.target, ps.target, PRECISION);
    }

    #endregion
}

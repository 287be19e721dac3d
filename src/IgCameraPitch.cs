/*
 * A camera state change that sets only the pitch, with an optional duration, and flags PITCH as
 * the affected parameter.
 */
using UnityEngine;

public class IgCameraPitch : IgCameraChangeState
{

    #region Public methods

    public IgCameraPitch(float pitch)
    {
        endState.pitch = pitch;
        affected = IgCameraChangeState.Param.PITCH;
    }

    public IgCameraPitch(float pitch, float duration)
    {
        endState.pitch = pitch;
        affected = IgCameraChangeState.Param.PITCH;
        this.duration = duration;
    }

    #endregion
}

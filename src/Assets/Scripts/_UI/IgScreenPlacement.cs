/*
 * Pins an object to an edge, corner or the center of an orthographic camera's view, offset by x
 * and y in view units. It repositions on Awake, on screen resize and whenever a camera is set, in
 * edit mode as well. The camera comes from another IUseCamera component on the same object, or
 * else is looked up through UIManager.
 */
using UnityEngine;

[ExecuteInEditMode]
public class IgScreenPlacement : ScreenResizeUpdater, IUseCamera
{
    public enum VerticalAlign
    {
        NONE,

        UP,
        CENTER,
        DOWN,
    }

    public enum HorizontalAlign
    {
        NONE,

        LEFT,
        CENTER,
        RIGHT,
    }

    public VerticalAlign   verticalAlign;
    public HorizontalAlign horizontalAlign;

    public float x;
    public float y;

    public Camera renderCamera;

    protected override void Awake()
    {
        base.Awake();

        FindCamera();

        UpdatePosition();
    }

    protected override void OnScreenResize()
    {
        UpdatePosition();
    }

    public void UpdatePosition()
    {
        if ( renderCamera == null )
            return;

        // Half-height and half-width of the orthographic view. With size 5 and aspect 1.6, the
        // right edge sits at x = 8 in camera space.
        float ortho        = renderCamera.orthographicSize;
        float orthoByAspec = renderCamera.orthographicSize * renderCamera.aspect;

        // Works in camera-local space so the alignment follows the camera's position and rotation.
        // An axis set to NONE keeps its current coordinate.
        Vector3 pos = renderCamera.transform.worldToLocalMatrix.MultiplyPoint3x4( transform.position );

        switch ( verticalAlign )
        {
            case VerticalAlign.NONE: break;
            case VerticalAlign.UP     : pos.y =  ortho + y; break;
            case VerticalAlign.CENTER : pos.y =          y; break;
            case VerticalAlign.DOWN   : pos.y = -ortho + y; break;
        }

        switch ( horizontalAlign )
        {
            case HorizontalAlign.NONE: break;
            case HorizontalAlign.LEFT   : pos.x = -orthoByAspec + x; break;
            case HorizontalAlign.CENTER : pos.x =                 x; break;
            case HorizontalAlign.RIGHT  : pos.x =  orthoByAspec + x; break;
        }

        transform.position = renderCamera.transform.localToWorldMatrix.MultiplyPoint3x4( pos );
    }

    void FindCamera()
    {
        if ( renderCamera == null )
        {
            foreach ( Component o in GetComponents( typeof( IUseCamera ) ) )
            {
                var iuc = o as IUseCamera;
                // Skips itself, because its own renderCamera is still null at this point.
                if ( iuc != this )
                    if ( iuc.RenderCamera != null )
                    {
                        renderCamera = iuc.RenderCamera;
                        break;
                    }
            }
        }
        if ( renderCamera == null )
            renderCamera = UIManager.FindCamera( this.gameObject, Util.MainCamera );
    }

    #region IUseCamera

    public Camera RenderCamera
    {
        get { return this.renderCamera; }
        set { SetCamera(value); }
    }

    public void UpdateCamera()
    {
        SetCamera( renderCamera );
    }

    public void SetCamera()
    {
        SetCamera( renderCamera );
    }

    public void SetCamera( Camera c )
    {
        // A null camera is ignored and the current one is kept, without repositioning.
        if ( c == null )    return;
        this.renderCamera = c;

        UpdatePosition();
    }

    #endregion IUseCamera
}

/*
 * Moves three objects on an ellipse with x half-axis a and y half-axis b, with left, center and
 * right resting at angles fil, 0 and fir degrees. RotateLeft and RotateRight reassign the three
 * roles, lock UI input and start an animation. LateUpdate interpolates each object's angle over
 * rotation_time, then snaps to the resting positions, unlocks input and fires onEnd. onBegin and
 * onEnd fire at most once and are then cleared. ImmediateRotateRight reassigns and snaps with no
 * animation, lock or callbacks.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class IgTeamCarousel : MonoBehaviour
{
    public GameObject centerPoint;
    public GameObject rightPoint;
    public GameObject leftPoint;

    public float b = 1.0f;
    public float a = 0.5f;
    public int fil = -45;
    public int fir = 45;
    public bool useSimmetrical = true;

    private int old_fil;
    private int old_fir;

    public float rotation_time = 0.2f;
    private float now_time = 0.0f;
    private bool leftrot = true;
    private bool isRotating = false;
    public bool IsRotating
    {
        get { return isRotating; }
    }
    public Action onBegin;
    public Action onEnd;

    /// <summary>
    /// Ignored while a rotation runs. The old center becomes left, the old right becomes center and
    /// the old left becomes right.
    /// </summary>
    public void RotateLeft()
    {
        if (isRotating)
            return;
        GameObject originLeftPoint = leftPoint;
        leftPoint = centerPoint;
        centerPoint = rightPoint;
        rightPoint = originLeftPoint;
        // The lock is released in LateUpdate when the rotation finishes.
        UIManager.instance.LockInput(this);
        leftrot = true;
        now_time = 0.0f;
        isRotating = true;
        if (onBegin != null)
        {
            onBegin();
            onBegin = null;
        }
    }

    public void RotateRight()
    {
        if (isRotating)
            return;

        GameObject originRightPoint = rightPoint;
        rightPoint = centerPoint;
        centerPoint = leftPoint;
        leftPoint = originRightPoint;
        UIManager.instance.LockInput(this);
        leftrot = false;
        now_time = 0.0f;
        isRotating = true;
        if (onBegin != null)
        {
            onBegin();
            onBegin = null;
        }
    }

    public void ImmediateRotateRight()
    {
        GameObject originRightPoint = rightPoint;
        rightPoint = centerPoint;
        centerPoint = leftPoint;
        leftPoint = originRightPoint;
        isRotating = false;

        SetupFinalPositions();
    }

    public void LateUpdate()
    {
        if (!isRotating)
            return;

        if (leftrot)
        {
            // The new center goes from fir to 0 while the new left goes from 0 to fil.
            float fi = (fir) * (1.0f - Mathf.Clamp01(now_time / rotation_time));
            centerPoint.transform.localPosition = new Vector3(a * Mathf.Cos(fi * Mathf.Deg2Rad), b * Mathf.Sin(fi * Mathf.Deg2Rad), 0.0f);
            centerPoint.transform.localRotation = Quaternion.Euler(0, 0, fi);

            fi = (fil) * Mathf.Clamp01(now_time / rotation_time);
            leftPoint.transform.localPosition = new Vector3(a * Mathf.Cos(fi * Mathf.Deg2Rad), b * Mathf.Sin(fi * Mathf.Deg2Rad), 0.0f);
            leftPoint.transform.localRotation = Quaternion.Euler(0, 0, fi);

            // The object wrapping from left to right travels the long way round, behind the
            // ellipse. With fil=-45 and fir=45 its angle runs from 315 down to 45.
            fi = (fir) + (360 + (fil) - (fir)) * (1.0f - Mathf.Clamp01(now_time / rotation_time));
            rightPoint.transform.localPosition = new Vector3(a * Mathf.Cos(fi * Mathf.Deg2Rad), b * Mathf.Sin(fi * Mathf.Deg2Rad), 0.0f);
            rightPoint.transform.localRotation = Quaternion.Euler(0, 0, fi);
        }
        else
        {
            // The mirror of the left case: the new center goes from fil to 0, and the new right
            // goes from 0 to fir.
            float fi = (fil) * (1.0f - Mathf.Clamp01(now_time / rotation_time));
            centerPoint.transform.localPosition = new Vector3(a * Mathf.Cos(fi * Mathf.Deg2Rad), b * Mathf.Sin(fi * Mathf.Deg2Rad), 0.0f);
            centerPoint.transform.localRotation = Quaternion.Euler(0, 0, fi);

            fi = (fir) * Mathf.Clamp01(now_time / rotation_time);
            rightPoint.transform.localPosition = new Vector3(a * Mathf.Cos(fi * Mathf.Deg2Rad), b * Mathf.Sin(fi * Mathf.Deg2Rad), 0.0f);
            rightPoint.transform.localRotation = Quaternion.Euler(0, 0, fi);

            // The wrapping object runs from fir up to 360+fil, which is 45 to 315 with the default
            // angles.
            fi = (fir) + (360 + (fil) - (fir)) * Mathf.Clamp01(now_time / rotation_time);
            leftPoint.transform.localPosition = new Vector3(a * Mathf.Cos(fi * Mathf.Deg2Rad), b * Mathf.Sin(fi * Mathf.Deg2Rad), 0.0f);
            leftPoint.transform.localRotation = Quaternion.Euler(0, 0, fi);
        }
        now_time += IgUtils.RealTimeStep();

        // Clamp01 holds the final frame at the end angles; SetupFinalPositions then writes exact
        // resting values.
        if (now_time >= rotation_time)
        {
            isRotating = false;
            UIManager.instance.UnlockInput(this);

            SetupFinalPositions();

            if (onEnd != null)
            {
                onEnd();
                onEnd = null;
            }
        }
    }

    private void SetupFinalPositions()
    {
        // The center rests at angle 0, which is (a, 0) on the ellipse.
        centerPoint.transform.localPosition = new Vector3(a, 0.0f, 0.0f);
        centerPoint.transform.localRotation = Quaternion.identity;
        float fi = (fil) * Mathf.Deg2Rad;
        leftPoint.transform.localPosition = new Vector3(a * Mathf.Cos(fi), b * Mathf.Sin(fi), 0.0f);
        leftPoint.transform.localRotation = Quaternion.Euler(0, 0, fil);
        fi = fir * Mathf.Deg2Rad;
        rightPoint.transform.localPosition = new Vector3(a * Mathf.Cos(fi), b * Mathf.Sin(fi), 0.0f);
        rightPoint.transform.localRotation = Quaternion.Euler(0, 0, fir);
    }
}

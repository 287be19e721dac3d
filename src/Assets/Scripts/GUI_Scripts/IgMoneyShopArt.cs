/*
 * Rotates a set of art panels as a slideshow. StandartShow brings in panel 0; then every four
 * seconds Update dismisses the current panel, and once that panel has dismissed, AfterDismiss
 * brings in the next one, wrapping to the first after the last. StandartHide stops the rotation,
 * and AfterBringIn dismisses any panel that finishes arriving after hiding was requested.
 */
using System;
using UnityEngine;
public class IgMoneyShopArt : MonoBehaviour
{
    private const float timeDeltaChange = 4f;
    public UIPanel[] panel;
    private bool wasStarted;
    private bool isShow;
    private int numberPanel;
    private float timeLastChange;
    private bool isShowPanel;

    public void Start()
    {
        if (this.wasStarted)
        {
            return;
        }
        this.wasStarted = true;
        this.isShow = false;
        this.isShowPanel = false;
        for (int index = 0; index < this.panel.Length; index++)
        {
            this.panel[index].DismissImmediate();
        }
    }

    public void StandartShow()
    {
        // Start is guarded by wasStarted, so calling it here resets the panels only the first
        // time.
        this.Start();
        this.isShow = true;
        this.isShowPanel = false;
        this.numberPanel = 0;
        this.timeLastChange = Time.time;
        this.panel[0].onBringIn += new System.Action(this.AfterBringIn);
        this.panel[0].BringIn();
    }

    private void Update()
    {
        if (this.isShow && this.timeLastChange + timeDeltaChange <= Time.time)
        {
            this.timeLastChange = Time.time;
            int num = this.numberPanel;
            // The next index wraps: with three panels, index 2 becomes 0. The old index is kept in
            // num so the outgoing panel can still be dismissed.
            this.numberPanel = this.numberPanel + 1 >= this.panel.Length ? 0 : this.numberPanel + 1;
            this.panel[this.numberPanel].onBringIn += new System.Action(this.AfterBringIn);
            this.panel[num].onDismissed += new System.Action(this.AfterDismiss);
            this.panel[num].Dismiss();
        }

    }

    public void StandartHide()
    {
        this.isShow = false;
        if (this.isShowPanel)
        {
            this.panel[this.numberPanel].Dismiss();
        }
    }

    private void AfterDismiss()
    {
        if (this.isShow)
        {
            this.panel[this.numberPanel].BringIn();
        }
    }

    private void AfterBringIn()
    {
        this.isShowPanel = true;
        if (!this.isShow)
        {
            this.panel[this.numberPanel].Dismiss();
        }
    }
}

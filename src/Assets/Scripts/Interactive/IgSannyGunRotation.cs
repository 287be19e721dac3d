/*
 * Spins the barrels transform about its local z axis. The spin speed eases toward speedMax while
 * ChangeSpeed(true) is in effect and back toward speedMin otherwise.
 */
using UnityEngine;

public class IgSannyGunRotation : MonoBehaviour {

    public Transform barrels;

    public float speedMin = 100;
    public float speedMax = 500;
    public float accelerationUp = 800;
    public float accelerationDown = 100;

    float currentSpeed = 0;

    bool speedUp = false;

    public void ChangeSpeed(bool second)
    {
        speedUp = second;
    }


    void Start()
    {
        currentSpeed = speedMin;
        speedUp = false;
    }

    void Update () {
        if (speedUp)
        {
            if (currentSpeed != speedMax)
            {
                // MoveTowards never overshoots: starting from 100, with accelerationUp at 800 and
                // a 0.02 s frame, the speed rises by 16 to 116 and keeps rising each frame until
                // it reaches 500.
                currentSpeed = Mathf.MoveTowards(currentSpeed, speedMax, accelerationUp * Time.deltaTime);
            }
        }
        else
        {
            if (currentSpeed != speedMin)
            {
                currentSpeed = Mathf.MoveTowards(currentSpeed, speedMin, accelerationDown * Time.deltaTime);
            }
        }

        if (barrels != null)
        {
            Vector3 localRotate = barrels.localEulerAngles;
            localRotate.z += currentSpeed * Time.deltaTime;
            barrels.localEulerAngles = localRotate;
        }
    }
}

/*
 * Holds per-launcher tuning that LauncherController reads, plus optional camera limits copied onto
 * the camera holder's CameraBounds.
 */
using UnityEngine;

public class LauncherProperties : MonoBehaviour
{
    public bool IsStartLauncher = true;
    public float TimeBetweenFlings = 1.5f;
    public float maxFlingForce = 2000f;
    public float minFlingForce = 300f;
    public float flingForce = 300f;
    public float flingTorque = -30f;
    public float minimumStretchDistance = 1;
    public float maxDragDist = 2.7f;

    public bool SideLeft = true;

    public Sprite RubberbandSprite;
    public AudioClip StretchSound;
    public AudioClip FlingSound;

    public bool UseUpdateForCameraTesting;
    public bool OverrideCameraPosition;
    public float CameraTop;
    public float CameraBottom;
    public float CameraSide;

    public GameObject RubberballPrefab;

    void Update()
    {
        // With the testing flag off, the camera values are copied only when something calls
        // UpdateCameraBounds.
        if (UseUpdateForCameraTesting)
            UpdateCameraBounds();
    }

    public void UpdateCameraBounds()
    {
        // Does nothing unless the override is set or the camera holder has no CameraBounds. When
        // it runs, it also enables the component.
        if (OverrideCameraPosition)
        {
            var cameraBounds = GameManager.CameraHolder.GetComponent<CameraBounds>();
            if (cameraBounds != null)
            {
                cameraBounds.enabled = true;
                cameraBounds.CameraTop = CameraTop;
                cameraBounds.CameraBottom = CameraBottom;
                cameraBounds.SideLeft = SideLeft;
                cameraBounds.CameraSide = CameraSide;
            }
        }
    }
}

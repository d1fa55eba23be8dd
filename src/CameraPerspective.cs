using UnityEngine;

/// <summary>
/// Gives the background depth: each background camera (a camera under the main one) holds back
/// Parallax of the camera holder's travel, so the far layers drift slower than the play field.
/// CameraController turns it off while it moves the camera itself.
/// </summary>
public class CameraPerspective : MonoBehaviour
{
    public float Parallax = 0.5f;

    Vector3 startPosition;

    void Start()
    {
        startPosition = transform.position;
    }

    void LateUpdate()
    {
        Vector3 travel = transform.position - startPosition;
        foreach (Camera backgroundCamera in GameManager.BackgroundCameras)
        {
            backgroundCamera.transform.localPosition = new Vector3(-travel.x * Parallax, -travel.y * Parallax, backgroundCamera.transform.localPosition.z);
        }
    }
}

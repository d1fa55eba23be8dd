/*
 * Each frame steers the main camera so a side bound and the middle of a top/bottom band move
 * toward the viewport edge, and changes its orthographic size until the top bound sits at the top
 * of the view. Background cameras keep the size offset from the main camera that they had at
 * Start. The bounds can come from three marker objects instead of the fields. Setting SaveBounds
 * or LoadBounds stores or restores the camera, the background cameras and the markers through
 * GameManager's object-state store; each flag clears itself, so each setting acts once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CameraBounds : MonoBehaviour
{
    public bool SaveBounds;
    public bool LoadBounds;

    public float CameraTop;
    public float CameraBottom;
    public float CameraSide; // Technically left, but can be right when swinging to the right

    public bool SideLeft = true;

    // Cameras that are set to be swung back in funky cameras like "Window mayham"
    public Dictionary<Camera, float> backgroundCameraSizeDiffs = new Dictionary<Camera, float>();
    
    public bool useCameraGameObjects = false;
    public GameObject cameraTopObj;
    public GameObject cameraBottomObj;
    public GameObject cameraSideObj;

    private int updateCount = 0;



    public void SaveOrLoadBounds()
    {
        // Any exception while reading the object or its scene, or an empty scene name, skips both
        // save and load. The flags then stay set and are tried again on the next frame.
        try
        {
            // Do not save 
            if (gameObject == null || string.IsNullOrEmpty(gameObject.scene.name))
            {
                return;
            }
        }
        catch {
            return;
        }
        

        if (SaveBounds)
        {
            SaveBounds = false;
            GameManager.SaveGameObjectState(gameObject, Camera.main.orthographicSize);

            foreach (Camera backgroundCamera in GameManager.BackgroundCameras)
            {
                GameManager.SaveGameObjectState(backgroundCamera.gameObject, backgroundCamera.orthographicSize);
            }
            // Save edge objects too
            GameManager.SaveGameObjectState(cameraTopObj);
            GameManager.SaveGameObjectState(cameraBottomObj);
            GameManager.SaveGameObjectState(cameraSideObj);
        }

        if (LoadBounds)
        {
            LoadBounds = false;
            // Once a stored state is applied it is deleted, so a second load finds nothing unless
            // a new save has been made. Background camera states are deleted even when none was
            // found.
            GameObjectState gameObjectState = GameManager.LoadGameObjectState(gameObject);
            if (gameObjectState != null)
            {
                transform.position = gameObjectState.Position;
                transform.rotation = gameObjectState.Rotation;
                Camera.main.orthographicSize = gameObjectState.CameraOrthographicSize;
                GameManager.DeleteGameObjectState(gameObject);
            }

            foreach (Camera backgroundCamera in GameManager.BackgroundCameras)
            {
                gameObjectState = GameManager.LoadGameObjectState(backgroundCamera.gameObject);
                if (gameObjectState != null)
                {
                    backgroundCamera.orthographicSize = gameObjectState.CameraOrthographicSize;
                }
                GameManager.DeleteGameObjectState(backgroundCamera.gameObject);
            }
            gameObjectState = GameManager.LoadGameObjectState(cameraTopObj);
            if (gameObjectState != null)
            {
                cameraTopObj.transform.position = gameObjectState.Position;
                cameraTopObj.transform.rotation = gameObjectState.Rotation;
                GameManager.DeleteGameObjectState(cameraTopObj);
            }
            gameObjectState = GameManager.LoadGameObjectState(cameraBottomObj);
            if (gameObjectState != null)
            {
                cameraBottomObj.transform.position = gameObjectState.Position;
                cameraBottomObj.transform.rotation = gameObjectState.Rotation;
                GameManager.DeleteGameObjectState(cameraBottomObj);
            }
            gameObjectState = GameManager.LoadGameObjectState(cameraSideObj);
            if (gameObjectState != null)
            {
                cameraSideObj.transform.position = gameObjectState.Position;
                cameraSideObj.transform.rotation = gameObjectState.Rotation;
                GameManager.DeleteGameObjectState(cameraSideObj);
            }
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        foreach (Camera backgroundCamera in GameManager.BackgroundCameras)
        {
            // Example: a background camera at size 7 with the main camera at 5 stores 2, so when
            // the main camera later reaches 6 this camera is set to 8.
            backgroundCameraSizeDiffs.Add(backgroundCamera, backgroundCamera.orthographicSize - Camera.main.orthographicSize);
        }
    }

    // Update is called once per frame
    void Update()
    {
        SaveOrLoadBounds();
        if (useCameraGameObjects)
        {
            if (cameraTopObj != null)
            {
                CameraTop = cameraTopObj.transform.position.y;
            }
            if (cameraBottomObj != null)
            {
                CameraBottom = cameraBottomObj.transform.position.y;
            }
            if (cameraSideObj != null)
            {
                CameraSide = cameraSideObj.transform.position.x;
            }
        }

        // The viewport offset is added straight to the world position, so each frame moves only
        // part of the way. With SideLeft and CameraSide showing at viewport x 0.2, the camera
        // moves 0.2 units right that frame. For the right side the target is viewport x 1, and the
        // band's middle is pulled toward viewport y 0.5.
        float cameraYMiddleFloat = (CameraTop + CameraBottom) * 0.5f;
        Vector3 sideViewportPosition = Camera.main.WorldToViewportPoint(new Vector3(CameraSide, cameraYMiddleFloat));

        // For bounds
        transform.position += new Vector3(SideLeft ? sideViewportPosition.x : sideViewportPosition.x - 1, sideViewportPosition.y - 0.5f);

        // For scrolling
        Vector3 topViewportPosition = Camera.main.WorldToViewportPoint(new Vector3(0, CameraTop));

        // If CameraTop shows at viewport y 1.3, the size grows by 0.03 this frame and the top
        // bound moves down on screen. Below the top edge the size shrinks, so the size settles
        // when the bound sits exactly at y 1.
        Camera.main.orthographicSize += (topViewportPosition.y - 1) * .1f;
        
        // Move background cameras with different spacing in window mayham
        foreach (var backgroundCameraSizeDiff in backgroundCameraSizeDiffs)
        {
            // Runs after the main size has changed this frame, so each background camera keeps its
            // fixed offset from the new value.
            backgroundCameraSizeDiff.Key.orthographicSize = Camera.main.orthographicSize + backgroundCameraSizeDiff.Value;
        }
    }
}

/*
 * Runs a temporary slow-motion follow. SlowTimeAndFollowPlayer records the camera's position and
 * size, the sizes of its child cameras, the current follow target and limits, and which of the
 * three camera behaviours were enabled. It then sets the time scale, points FollowPlayer at the
 * given object and turns off CameraPerspective and CameraBounds. FixedUpdate ends the effect at
 * the deadline, or early once the followed object leaves the area the main camera showed when the
 * effect began, and restores everything recorded. A call made while an effect runs is ignored
 * unless forceChange is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraController : MonoBehaviour
{
    private CameraPerspective cameraPerspective;
    private CameraBounds cameraBounds;
    private FollowPlayer followPlayer;

    private bool cameraPerspectiveWasActive;
    private bool cameraBoundsWasActive;
    private bool followPlayerWasActive;

    private GameObject prevFollowingPlayer;
    private float prevMinOrthoSize;
    private float prevMaxOrthoSize;

    private float timeToReturnToNormal;

    private bool doingSlowAndFollow;

    private Vector3 prevPosition;

    private float prevOrthoSize;

    private List<float> bgCamPrevOrthoSize = new List<float>();
    private List<Camera> bgCams = new List<Camera>();

    // Start is called before the first frame update
    void Start()
    {
        cameraPerspective = GetComponent<CameraPerspective>();
        cameraBounds = GetComponent<CameraBounds>();
        followPlayer = GetComponent<FollowPlayer>();
        bgCamPrevOrthoSize = new List<float>();
        bgCams = new List<Camera>();
    }

    public void SlowTimeAndFollowPlayer(
            float timeScale, float duration, GameObject playerToFollow,
            float minOrthoSize, float maxOrthoSize,
            bool forceChange = false,
            bool obeyNotVisibleToCameraRule = true)
    {
        // A call that is ignored leaves the running follow's visibility rule alone.
        if (forceChange || !doingSlowAndFollow) ignoreNotVisibleToCamera = !obeyNotVisibleToCameraRule;

        // With forceChange during a running effect, only the time scale, deadline and follow
        // settings change. The saved state is not recorded again, so the restore still returns to
        // how things were before the first call.
        if (forceChange && doingSlowAndFollow)
        {
            // To change only the duration and the timeScale as the current policemen dies
            // as the city is destroyed.
            Time.timeScale = timeScale;
            timeToReturnToNormal = Time.fixedTime + duration;
            followPlayer.objectToFollow = playerToFollow;
            followPlayer.minOrthoSize = minOrthoSize;
            followPlayer.maxOrthoSize = maxOrthoSize;
            return;
        }
        else if (!doingSlowAndFollow)
        {
            // The visible rectangle is captured once, when the effect starts. The early-exit test
            // keeps comparing against these corners even after the camera has moved or zoomed to
            // follow.
            topRightCam = Camera.main.ViewportToWorldPoint(new Vector3(1, 1, 1));
            bottomLeftCam = Camera.main.ViewportToWorldPoint(new Vector3(0, 0, 0));

            cameraPerspectiveWasActive = cameraPerspective.isActiveAndEnabled;
            cameraBoundsWasActive = cameraBounds.isActiveAndEnabled;
            followPlayerWasActive = followPlayer.isActiveAndEnabled;

            prevFollowingPlayer = followPlayer.objectToFollow;
            prevMinOrthoSize = followPlayer.minOrthoSize;
            prevMaxOrthoSize = followPlayer.maxOrthoSize;
            prevPosition = transform.position;
            prevOrthoSize = Camera.main.orthographicSize;

            bgCamPrevOrthoSize = new List<float>();
            bgCams = new List<Camera>();
            // Every descendant camera except this object's own is recorded. bgCams and
            // bgCamPrevOrthoSize are filled together so the restore can pair them by index.
            List<GameObject> allChildren = GameManager.GetSelfAndAllChildren(gameObject);
            foreach (GameObject child in allChildren)
            {
                if (child == gameObject) continue;
                Camera childCamera = child.GetComponent<Camera>();
                if (childCamera != null)
                {
                    bgCams.Add(childCamera);
                    bgCamPrevOrthoSize.Add(childCamera.orthographicSize);
                }
            }

            Time.timeScale = timeScale;
            // Time.fixedTime advances at the scaled rate, so with timeScale 0.25 and duration 1
            // the effect lasts about four real seconds.
            timeToReturnToNormal = Time.fixedTime + duration;
            followPlayer.objectToFollow = playerToFollow;
            followPlayer.minOrthoSize = minOrthoSize;
            followPlayer.maxOrthoSize = maxOrthoSize;

            cameraPerspective.enabled = false;
            cameraBounds.enabled = false;
            followPlayer.enabled = true;

            doingSlowAndFollow = true;
        }
    }

    private void returnToNormal()
    {
    }

    void FixedUpdate()
    {
        if (doingSlowAndFollow)
        {
            if (Time.fixedTime >= timeToReturnToNormal)
            {
                doingSlowAndFollow = false;
                // Sets the time scale back to GameManager.origTimeScale, not to whatever scale was
                // in effect before the call.
                Time.timeScale = GameManager.origTimeScale;
                followPlayer.objectToFollow = prevFollowingPlayer;
                followPlayer.minOrthoSize = prevMinOrthoSize;
                followPlayer.maxOrthoSize = prevMaxOrthoSize;

                transform.position = prevPosition;
                Camera.main.orthographicSize = prevOrthoSize;
                for (int i = 0; i < bgCams.Count; i++)
                {
                    bgCams[i].orthographicSize = bgCamPrevOrthoSize[i];
                }
                
                cameraPerspective.enabled = cameraPerspectiveWasActive;
                cameraBounds.enabled = cameraBoundsWasActive;
                followPlayer.enabled = followPlayerWasActive;
            }
            else
            {
                // Moving the deadline to the current time makes the restore branch run on the next
                // FixedUpdate.
                if (notVisibleToCamera(followPlayer.objectToFollow.transform))
                {
                    // If it is not visible to the camera, do not follow it anymore
                    timeToReturnToNormal = Time.fixedTime;
                }
            }
        }
    }

    private bool notVisibleToCamera(Transform transform)
    {
        // When the caller passed obeyNotVisibleToCameraRule as false, the object always counts as
        // visible, so only the deadline ends the effect.
        if (ignoreNotVisibleToCamera) return false;
        // The comparisons are strict, so an object exactly on an edge still counts as visible.
        return transform.position.x > topRightCam.x || transform.position.y > topRightCam.y || transform.position.x < bottomLeftCam.x || transform.position.y < bottomLeftCam.y;
    }

    private Vector3 topRightCam;
    private Vector3 bottomLeftCam;

    private bool ignoreNotVisibleToCamera = false;
}

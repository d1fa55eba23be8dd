/*
 * Moves and zooms a camera that follows a target object inside a dead-zone box. The box's size
 * scales with the camera's orthographic size. Each physics step works out the target's speed and
 * position, moves the box only as far as the target leaves it, and places the camera relative to
 * the box. The camera's zoom eases toward that speed, limited to the min and max sizes.
 * UpdateTarget switches targets and starts a two-second glide from the current view to the new
 * target. Child cameras keep their size offsets from the main camera.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FollowPlayer : MonoBehaviour
{
    public GameObject objectToFollow;
    public float speed = 2.0f;
    /// <summary>
    /// Each child camera's orthographic size minus the main camera's size, recorded once in Start
    /// and reapplied after every zoom change.
    /// </summary>
    public Dictionary<Camera, float> backgroundCameraSizeDiffs = new Dictionary<Camera, float>();

    public Camera theCam;
    public float maxOrthoSize = 201f;
    public float minOrthoSize = 5.3f;
    private float prevOrthoSize = 5.3f;
    public Vector3 CameraOffset;

    public float BufferCircleWidth = .25f; public float BufferCircleHeight = .25f;
    /// <summary>
    /// Centre of the dead-zone box. The camera only moves when the target leaves the box's
    /// half-extents around this point.
    /// </summary>
    private Vector3 BufferCirclePosition;
    private Vector3 BufferCircleOffset;
    private Vector3 prevFollowPosition = Vector3.zero;
    private GameObject prevFollowObject;

    private CatControllerScript catControllerScript;
    public Sprite BufferFrameSide;
    private List<GameObject> frameSides;
    private float lastTimeTargetUpdated = -10f;
    /// <summary>
    /// Gap between the new target and the old view point, recorded by UpdateTarget and reduced to
    /// zero over updateShiftTime.
    /// </summary>
    private Vector3 origTargetDelta = Vector3.zero;
    private float updateShiftTime = 2f;


    // Use this for initialization
    void Start()
    {
        if (GameManager.getMeOrAncestorHavingComponent<CatControllerScript>(objectToFollow) != null)
        {
            // The target, or one of its ancestors, may carry the cat controller. It is used for
            // the handlebar and for death.
            catControllerScript = GameManager.getMeOrAncestorHavingComponent<CatControllerScript>(objectToFollow).GetComponent<CatControllerScript>();
        }
        BufferCircleOffset = new Vector3(BufferCircleWidth, -BufferCircleHeight, 0f);
        BufferCirclePosition = gameObject.transform.position;
        List<GameObject> theCamChildren = GameManager.GetSelfAndAllChildren(theCam.gameObject, true);
        foreach (GameObject theCamChild in theCamChildren) { if (theCamChild != theCam.gameObject && theCamChild.GetComponent<Camera>() != null) { backgroundCameraSizeDiffs.Add(theCamChild.GetComponent<Camera>(), theCamChild.GetComponent<Camera>().orthographicSize - theCam.orthographicSize); } }

        if (BufferFrameSide != null) 
        {
            frameSides = new List<GameObject>();
            for (int i = 0; i < 4; i++) { var newFrameSide = new GameObject("frameSide" + i.ToString()); newFrameSide.AddComponent<SpriteRenderer>().sprite = BufferFrameSide;
                // Even-indexed sides (0 and 2) are rotated and later sit above and below the box.
                // Odd sides (1 and 3) sit left and right.
                if (i % 2 == 0) { newFrameSide.transform.Rotate(new Vector3(0f, 0f, 90f)); }
                frameSides.Add(newFrameSide); }
        }
        
        prevOrthoSize = theCam.orthographicSize;
    }

    void FixedUpdate()
    {
        // Called from FixedUpdate, so Time.deltaTime here is the fixed step.
        float step = speed * Time.deltaTime;
        Vector3 followPosition = objectToFollow.transform.position;
        Rigidbody2D followBody = objectToFollow.GetComponent<Rigidbody2D>();
        float followSpeed = 1f;
       
        
        // Without a Rigidbody2D the speed stays 1, and the zoom then settles at the minimum size.
        if (followBody != null)
        {
            // Clearing prevFollowObject means a later non-dynamic step won't measure from a stale
            // position.
            if (followBody.bodyType == RigidbodyType2D.Dynamic) { followSpeed = followBody.velocity.magnitude; prevFollowObject = null; }
            else {
                // A speed needs the same target's position from the step before.
                if (prevFollowObject == objectToFollow) { followSpeed = Vector3.Distance(followPosition, prevFollowPosition) / Time.deltaTime; }
                prevFollowPosition = followPosition;
                prevFollowObject = objectToFollow;
            }
        }
        
        if (catControllerScript!= null && catControllerScript.ConnectedHandleBar != null)
        {
            
            // In Average mode, the camera follows the midpoint between the target and the
            // handlebar, and the average of their speeds.
            if (catControllerScript.ConnectedHandleBar.GetComponent<HandleBarCollision>().ToFollow == HandleBarCollision.ObjectToFollow.Average)
            {
                followSpeed = (followSpeed + catControllerScript.ConnectedHandleBar.GetComponentInParent<Rigidbody2D>().velocity.magnitude) / 2;
                followPosition = (followPosition + catControllerScript.ConnectedHandleBar.GetComponentInParent<Transform>().position) / 2;
            }
        }
        Vector3 newTarget = this.transform.position;
        float timeSinceUpdate = Time.fixedTime - lastTimeTargetUpdated;
        bool shiftingToTarget = false;
        if (timeSinceUpdate < updateShiftTime)
        {
            shiftingToTarget = true;
            float timeUntilUpdate = updateShiftTime - timeSinceUpdate;
            // Glides from the old view point to the target. Example: a delta of (10,0) at 0.5 s
            // has 0.75 of the time left, so the camera aims 7.5 units short.
            newTarget = followPosition - origTargetDelta * (timeUntilUpdate/updateShiftTime);
            newTarget.z = this.transform.position.z;
        }
        else
        {
            newTarget = new Vector3(followPosition.x, followPosition.y, this.transform.position.z);
        }
        var xCircleComponent = BufferCircleWidth * prevOrthoSize;
        var yCircleComponent = BufferCircleHeight * prevOrthoSize;
        BufferCircleOffset = new Vector3(xCircleComponent, -yCircleComponent, 0f);
        if (shiftingToTarget)
        {
            // While gliding, the box is pinned so that the camera lands exactly on the glide
            // point.
            BufferCirclePosition = newTarget - BufferCircleOffset;
        }
        else
        {
            var bufferToTarget = newTarget - BufferCirclePosition;
            // Per axis, the box moves only by the amount the target exceeds the half-extent.
            // Example: half-width 0.25 × 8 = 2 with the target 3 to the right moves the box 1.
            if (bufferToTarget.x > xCircleComponent) { BufferCirclePosition += new Vector3(bufferToTarget.x - xCircleComponent, 0f, 0f); }
            else if (bufferToTarget.x < -xCircleComponent) { BufferCirclePosition += new Vector3(bufferToTarget.x + xCircleComponent, 0f, 0f); }
            if (bufferToTarget.y > yCircleComponent) { BufferCirclePosition += new Vector3(0f, bufferToTarget.y - yCircleComponent, 0f); }
            else if (bufferToTarget.y < -yCircleComponent) { BufferCirclePosition += new Vector3(0f, bufferToTarget.y + yCircleComponent, 0f); }
            
        }
        
        BufferCirclePosition.z = this.transform.position.z;
        

        // The camera offset is scaled by the zoom, so it stays the same fraction of the view.
        this.transform.position = BufferCirclePosition +  BufferCircleOffset + CameraOffset * prevOrthoSize;
        if (frameSides != null && frameSides.Count==4)
        {
            
            frameSides[1].transform.position = new Vector3(BufferCirclePosition.x-xCircleComponent, BufferCirclePosition.y, 0f);
            frameSides[3].transform.position = new Vector3(BufferCirclePosition.x+xCircleComponent, BufferCirclePosition.y, 0f);
            frameSides[0].transform.position = new Vector3(BufferCirclePosition.x, BufferCirclePosition.y+yCircleComponent, 0f);
            frameSides[2].transform.position = new Vector3(BufferCirclePosition.x, BufferCirclePosition.y-yCircleComponent, 0f);

        }
        var ease = 0.8f; //lerping into ease to slow it down more at higher speeds (i.e. make it softer)
        // The clamped speed becomes the target orthographic size, so faster motion zooms out.
        if (followSpeed < minOrthoSize) { followSpeed = minOrthoSize; }
        else if (followSpeed > maxOrthoSize) { followSpeed = maxOrthoSize; }
        float realLerp = step * ease;
        // Half a second after the cat dies, the lower zoom limit drops to 3. It first takes effect
        // on the next step's clamp.
        if (catControllerScript != null && catControllerScript.isDead && (Time.fixedTime - catControllerScript.timeOfDeath) > .5f) { minOrthoSize = 3f; }
        // The zoom moves a fraction step × 0.8 of the way each step. Example: speed 2 and a 0.02
        // fixed step give 3.2%.
        theCam.orthographicSize = Mathf.Lerp(prevOrthoSize, followSpeed, realLerp);
        prevOrthoSize = theCam.orthographicSize;
        foreach (KeyValuePair<Camera, float> kvp in backgroundCameraSizeDiffs) { kvp.Key.orthographicSize = prevOrthoSize + kvp.Value; }
        

    }

    public void UpdateTarget(GameObject toFollow, float newMinOrthoSize, float newMaxOrthoSize)
    {
        // The delta is measured from the point the camera is looking at now (its position minus
        // the scaled offset), so the glide starts without a jump.
        origTargetDelta = toFollow.transform.position - (base.transform.position - CameraOffset * prevOrthoSize);
        objectToFollow = toFollow;
        minOrthoSize = newMinOrthoSize;
        maxOrthoSize = newMaxOrthoSize;
        lastTimeTargetUpdated = Time.fixedTime;
    }

}

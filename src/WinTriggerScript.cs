/*
 * Runs the level's win zone. A player entering marks the level as pending success, enables the
 * handlebar and starts a timer; OnTriggerStay2D confirms success only when the cat registered on
 * the handlebar is inside. Update reverts to the earlier state if success is not confirmed within
 * 0.4 s. Otherwise it creates a warp controller and points the camera at the cat after 1 s, or at
 * once for a fast mine cart, and activates the warp after 4 s or as soon as it is ready. Other
 * bodies inside are broken or deactivated.
 */
using UnityEngine;

public class WinTriggerScript : MonoBehaviour
{
    /// <summary>
    /// Mine cart speed above which the warp is prepared at once and activated without the 4 s wait.
    /// </summary>
    public float FastMovingWarpMinSpeed = 7;
    /// <summary>
    /// Fixed time of the first trigger; 0 means idle, and Update acts only while it is above 1.
    /// </summary>
    float triggeredTime = 0;
    /// <summary>
    /// The level state to restore if the pending success is not confirmed.
    /// </summary>
    private GameManager.LevelState prevLevelState = GameManager.LevelState.Playing;

    public bool OverrideFastMovingWarp = false;
    bool isMoving = false;
    /// <summary>
    /// Set once a fast cart has been queued for warping, which lets Update activate the warp on the
    /// next frame.
    /// </summary>
    bool isReadyToWarp = false;

    GameObject handleBar;

    void Start()
    {
        // Cached for Update and the trigger callbacks.
        handleBar = GameManager.getDescendant(transform.parent.gameObject, "Handlebar");
        mineCart = GameManager.getMeOrAncestorHavingComponent<MineCartRiderScript>(gameObject);
        
    }

    public GameObject warpControllerPrefab;
    GameObject warpController;
    GameObject mineCart;
    WarpScript warpScript;

    void FixedUpdate()
    {

    }

    void Update()
    {
        if (triggeredTime > 1)
        {
            // Update runs every frame but measures elapsed time against physics time.
            float timeSoFar = Time.fixedTime - triggeredTime;
            if (GameManager.levelState == GameManager.LevelState.PreSuccess)
            {
                
                // Still pending after 0.4 s means the cat never confirmed at the handlebar, so the
                // handlebar is disabled, the earlier state restored and the timer cleared for the
                // next entry.
                if (timeSoFar > 0.4f)
                {
                    handleBar.GetComponent<BoxCollider2D>().enabled = false;
                    handleBar.GetComponent<HandleBarCollision>().enabled = false;
                    GameManager.levelState = prevLevelState;
                    triggeredTime = 0;
                    isMoving = false;
                }
            }
            else if (timeSoFar >= 4 || isReadyToWarp)
            {
                // Activation: the controller created in the branch below gets the rider cat added
                // and is switched on; because these are else-if branches, creation happens between
                // 1 and 4 s and activation from 4 s.
                if (warpController != null)
                {
                    if (mineCart != null && handleBar != null)
                    {
                        var handleBarCollision = handleBar.GetComponent<HandleBarCollision>();
                        if (handleBarCollision.catControllerScript != null)
                        {
                            warpScript.ObjectsToWarp.Add(handleBarCollision.catControllerScript.gameObject);
                        }

                        
                    }
                    warpController.SetActive(true);
                }

                // Pushes triggeredTime far ahead so that timeSoFar becomes negative and the 4 s
                // test fails from then on; at 12 s it becomes 1200.
                triggeredTime = Time.fixedTime * 100;

            }
            else if (isMoving || timeSoFar >= 1)
            { 

                // Created only once.
                if (warpController == null)
                {
                    var cameraHolder = GameObject.Find("CameraHolder");
                    if (cameraHolder != null)
                    {
                        var followPlayer = cameraHolder.GetComponent<FollowPlayer>();
                        if (followPlayer != null && warpControllerPrefab != null)
                        {
                            // Spawned at the trigger's position; the cart is queued for warping
                            // and the camera is set to follow the cat's body.
                            warpController = Instantiate(warpControllerPrefab, transform.position, Quaternion.identity);
                            warpScript = warpController.GetComponent<WarpScript>();

                            if (mineCart != null)
                            {
                                warpScript.ObjectsToWarp.Add(mineCart);

                                // A fast cart skips the 4 s wait: isReadyToWarp lets the next
                                // Update activate the warp.
                                if (isMoving)
                                {
                                    isReadyToWarp = true;
                                }
                            }

                            if (handleBar != null)
                            {
                                var handleBarCollision = handleBar.GetComponent<HandleBarCollision>();

                                if (handleBarCollision.catControllerScript != null)
                                {
                                    GameObject catBody = GameManager.getDescendant(handleBarCollision.catControllerScript.gameObject, "Cat_body");
                                    followPlayer.objectToFollow = catBody;
                                    followPlayer.enabled = true;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // A player entry opens a pending success unless the level has already failed or succeeded.
        if (collision.gameObject.tag == "Player")
        {
            if (!(GameManager.levelState == GameManager.LevelState.Failure || GameManager.levelState == GameManager.LevelState.Success))
            {
                handleBar.GetComponent<BoxCollider2D>().enabled = true;
                handleBar.GetComponent<HandleBarCollision>().enabled = true;

                // Re-entries during PreSuccess keep the state saved before the first entry, so the
                // revert returns to that state.
                if (GameManager.levelState != GameManager.LevelState.PreSuccess)
                {
                    prevLevelState = GameManager.levelState;
                }

                //pending success
                GameManager.levelState = GameManager.LevelState.PreSuccess;

                // Only the first entry starts the timer and samples the cart's speed; later
                // entries while pending keep the original time.
                if (triggeredTime < 1)
                {
                    triggeredTime = Time.fixedTime;

                    if (!OverrideFastMovingWarp && mineCart != null)
                    {
                        if (mineCart.GetComponent<Rigidbody2D>().velocity.magnitude > FastMovingWarpMinSpeed)
                        {
                            isMoving = true;
                        }
                    }
                }

                if (EZCameraShake.CameraShaker.Instance != null)
                {
                    EZCameraShake.CameraShaker.Instance.ShakeOnce(0.6f, 2f, 0.1f, 2f);
                }
            }
        }
        else
        {
            // The checks run in order, so an object with several of these scripts gets only the
            // first treatment.
            if (collision.GetComponent<BrokenBoardScript>() != null)
            {
                //destroy broken boards
                var brokenBoardScript = collision.GetComponent<BrokenBoardScript>();
                brokenBoardScript.Health = 0;
            }
            else if (collision.GetComponent<CrateScript>() != null)
            {
                //destroy boxes
                var crateScript = collision.GetComponent<CrateScript>();
                crateScript.BreakForce = 0;
            }
            else if (triggeredTime < 0.0001 && collision.GetComponent<FishScript>() != null)
            {
                // Fish are removed only before the win trigger has started, and not when
                // ignoreWinTriggerDestroy is set.
                var fish = collision.GetComponent<FishScript>();
                if (!fish.ignoreWinTriggerDestroy)
                {
                    fish.DeactivateFish();
                }
            }
        }
    }

    private void OnTriggerStay2D(Collider2D collision)
    {
        // Uses the top-level parent, so any child collider of the player counts, whereas
        // OnTriggerEnter2D tests the collider's own tag.
        var topLevelParent = GameManager.getTopLevelParent(collision.gameObject);

        if (topLevelParent.tag == "Player")
        { 
            //finalize success.... stop updating handle
            if (GameManager.levelState == GameManager.LevelState.PreSuccess)
            {
                var cat = topLevelParent.GetComponent<CatControllerScript>();
                // Success needs the same cat the handlebar has registered, not just any player
                // object.
                if (cat != null && handleBar.GetComponent<HandleBarCollision>().catControllerScript == cat)
                {
                    GameManager.levelState = GameManager.LevelState.Success;

                    // Starts the timer here if Enter did not, with the same fast-cart check.
                    if (triggeredTime < 1)
                    {
                        triggeredTime = Time.fixedTime;
                        if (!OverrideFastMovingWarp && mineCart != null)
                        {
                            if (mineCart.GetComponent<Rigidbody2D>().velocity.magnitude > FastMovingWarpMinSpeed)
                            {
                                isMoving = true;
                            }
                        }
                    }


                    if (EZCameraShake.CameraShaker.Instance != null)
                    {
                        EZCameraShake.CameraShaker.Instance.ShakeOnce(0.5f, 2f, 0.1f, 2f);
                    }
                }
            }
        }
        else
        {
            // Boards and crates that stay inside are zeroed again on every physics step.
            if (collision.GetComponent<BrokenBoardScript>() != null)
            {
                //destroy broken boards
                var brokenBoardScript = collision.GetComponent<BrokenBoardScript>();
                brokenBoardScript.Health = 0;
            }
            else if (collision.GetComponent<CrateScript>() != null)
            {
                //destroy boxes
                var crateScript = collision.GetComponent<CrateScript>();
                crateScript.BreakForce = 0;
            }
        }
    }
}

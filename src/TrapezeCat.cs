/*
 * Drives a cat that swings from handlebar to handlebar by itself. The constructor gathers the
 * visible Handlebar-tagged objects. Each ThinkAndDo picks the nearest free bar other than the last
 * one grabbed, then runs two states. Hanging pumps the swing and lets go once the predicted path
 * meets the target; LetGo steers and jumps in the air until a new bar is held. CatWillCollideWith
 * checks the predicted path against the target, ObjectsOnCollisionCourse estimates the cat's
 * height on reaching the target's x, and DisplayDialog types SpeakingWords onto the dialog canvas.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TrapezeCat : CatAI
{
    /// <summary>
    /// Candidate handlebars, fixed at construction.
    /// </summary>
    List<GameObject> handleBars;
    Rigidbody2D catRigidBody;
    GameObject targetHandleBar;
    /// <summary>
    /// Bar most recently grabbed; it is skipped when a target is chosen.
    /// </summary>
    GameObject prevHandlebar;
    /// <summary>
    /// Height of the first bar grabbed, recorded in ThinkAndDo.
    /// </summary>
    float lowHandlebarPoint;
    float stateStartTime = Time.fixedTime;
    float timeStartedSpeaking = -10;
    string textDisplayed = "";
    /// <summary>
    /// Letters typed per second and seconds the full text is held, both used by DisplayDialog.
    /// </summary>
    float lettersPerSecond = 20f;
    float holdTimeAfterTextIsDisplayed = 5;

    /// <summary>
    /// Total mass from GameManager; ObjectsOnCollisionCourse divides momentum by it to get
    /// velocity.
    /// </summary>
    float catMass;
    /// <summary>
    /// Defaults to Hanging, the enum's first value.
    /// </summary>
    CatStates CatState;
    bool upperLeftCamPrevActivated;
    bool dialogCanvasPrevActivated;

    enum CatStates { Hanging, LetGo, Died };

    public TrapezeCat(GameObject catGameObject) : base(catGameObject)
    {
        handleBars = new List<GameObject>();
        GameObject[] handleBarSlats = GameObject.FindGameObjectsWithTag("Handlebar");

        for (int i = 0; i < handleBarSlats.Length; i++)
        {            
            SpriteRenderer renderer = handleBarSlats[i].gameObject.GetComponent<SpriteRenderer>();
            // Only bars with an enabled SpriteRenderer are kept; bars without a renderer are
            // dropped.
            if (renderer != null && renderer.enabled)
            {
                handleBars.Add(handleBarSlats[i]);
            }
        }
        catRigidBody = CatBody.GetComponent<Rigidbody2D>();
        catMass = GameManager.getTotalMass(catGameObject);
    }

    public override void ThinkAndDo()
    {
        if (GameManager.ShowCatAIProjectionLines && projectionLine != null)
        {
            // Same prediction that the Hanging check uses: let-go push, thrust and gravity.
            DrawProjectionLine(true, true);
        }
        // Handles only the first grab; later grabs are taken up in the LetGo case.
        if (prevHandlebar == null && catControllerScript.ConnectedHandleBar != null)
        {
            prevHandlebar = catControllerScript.ConnectedHandleBar;
            CatState = CatStates.Hanging;
            targetHandleBar = null;
            lowHandlebarPoint = prevHandlebar.transform.position.y;
        }

        // Decide which handlebar to target
        foreach (GameObject handleBar in handleBars)
        {
            // The target carries over between calls and is replaced only by a free bar strictly
            // closer to the cat's rigidbody, so a tie keeps the current target.
            if (prevHandlebar != null && prevHandlebar == handleBar)
            {
                continue;   //  If the cat has gone to this handlebar before, skip it
            }
            HandleBarCollision collisionScript = handleBar.GetComponent<HandleBarCollision>();
            // A non-null catControllerScript on the bar's HandleBarCollision marks it as held.
            if (collisionScript.catControllerScript != null)
            {
                // A target another cat has taken is given up.
                if (targetHandleBar == handleBar)
                {
                    targetHandleBar = null;
                }
                continue; // Another cat is already holding on to this handlebar, different from the one this object represents
            }
            else if (targetHandleBar == null)
            {
                targetHandleBar = handleBar;
            }
            else    //  Select which handlebar to target
            {
                Rigidbody2D handleBarRigidBody = handleBar.GetComponent<Rigidbody2D>();
                if (Vector3.Distance(catRigidBody.position, handleBarRigidBody.position) < Vector3.Distance(catRigidBody.position, targetHandleBar.GetComponent<Rigidbody2D>().position))
                {
                    targetHandleBar = handleBar;
                }
            }
        }

        switch (CatState)
        {
            case CatStates.Hanging:
                // With no free target, the buttons keep their last values.
                if (targetHandleBar != null)
                {
                    // Let go as soon as the predicted flight, with the let-go push, thrust and the
                    // target's own motion, meets the target.
                    if (CatWillCollideWith(targetHandleBar, true, true, true))
                    {
                        this.playerControllerScript.LetGo = true;
                        this.CatState = CatStates.LetGo;
                        break;
                    }
                    Vector2 direction = targetHandleBar.GetComponent<Rigidbody2D>().position - catRigidBody.position;
                    // Pumping happens only when thrustForcePower is more than half of
                    // MagicHorizontalThrustForce.
                    float thrustForceRatio = catControllerScript.thrustForcePower / catControllerScript.MagicHorizontalThrustForce;
                    // In this branch and the next, the button pressed matches the sign of the
                    // cat's horizontal velocity, so thrust adds to the current swing. For example,
                    // moving left with the target to the right presses left.
                    if (thrustForceRatio > 0.5f && (catRigidBody.velocity.x > 0 && direction.x > 0 || catRigidBody.velocity.x < 0 && direction.x < 0))
                    {
                        this.playerControllerScript.PressingLeftButton = direction.x <= 0;
                        this.playerControllerScript.PressingRightButton = direction.x >= 0;
                        break;
                    }
                    if (thrustForceRatio > 0.5f && (catRigidBody.velocity.x < 0 && direction.x > 0 || catRigidBody.velocity.x > 0 && direction.x < 0))
                    {
                        this.playerControllerScript.PressingLeftButton = direction.x >= 0;
                        this.playerControllerScript.PressingRightButton = direction.x <= 0;
                        break;
                    }
                    // Reached with low thrust, zero horizontal velocity or a target straight above
                    // or below: both buttons are released.
                    this.playerControllerScript.PressingLeftButton = false;
                    this.playerControllerScript.PressingRightButton = false;
                }
                break;
            case CatStates.LetGo:
                // Jump is released at the start of every LetGo call, so a jump press lasts until
                // the next call.
                this.playerControllerScript.PressingJumpButton = false;
                // A new grab returns to Hanging with this bar as prevHandlebar, and targeting
                // starts over.
                if (catControllerScript.ConnectedHandleBar != null)
                {
                    this.CatState = CatStates.Hanging;
                    targetHandleBar = null;
                    prevHandlebar = catControllerScript.ConnectedHandleBar;
                    break;
                }
                // Value is the projected height at the target's x minus the target's height, or
                // NaN when no estimate is possible. Every comparison below is false for NaN, so
                // the buttons are left as they were.
                KeyValuePair<bool, float> collisionCourse = ObjectsOnCollisionCourse(this.CatBody, targetHandleBar, false, true);
                if (!collisionCourse.Key)   // If no collision between this cat and its target handlebar, steer towards it!
                {
                    if (collisionCourse.Value < -CatBody.GetComponent<Collider2D>().bounds.extents.y * 2)  // Less than, no longer on a direct collision course
                    {
                        // Projected more than a full body height below the target, so jump.
                        this.playerControllerScript.PressingJumpButton = true;
                    }
                    else if (collisionCourse.Value < 0) // If the target handlebar is above the cat
                    {
                        // Within a body height below the target, so push along the current
                        // direction of travel.
                        if (catRigidBody.velocity.x > 0)
                        {
                            this.playerControllerScript.PressingRightButton = true;
                            this.playerControllerScript.PressingLeftButton = false;
                        }
                        else
                        {
                            this.playerControllerScript.PressingRightButton = false;
                            this.playerControllerScript.PressingLeftButton = true;
                        }
                    }
                    else if (collisionCourse.Value > CatBody.GetComponent<Collider2D>().bounds.extents.y)
                    {
                        // Projected more than half a body height above the target and within four
                        // half-widths of it horizontally, so push against the direction of travel.
                        if (Mathf.Abs(targetHandleBar.GetComponent<Rigidbody2D>().position.x - catRigidBody.position.x) < CatBody.GetComponent<Collider2D>().bounds.extents.x * 4)
                        {
                            if (catRigidBody.velocity.x > 0)
                            {
                                this.playerControllerScript.PressingRightButton = false;
                                this.playerControllerScript.PressingLeftButton = true;
                            }
                            else
                            {
                                this.playerControllerScript.PressingRightButton = true;
                                this.playerControllerScript.PressingLeftButton = false;
                            }
                        }
                    }
                }
                else
                {
                    // On course, so steering is released and the cat coasts.
                    playerControllerScript.PressingRightButton = false;
                    playerControllerScript.PressingLeftButton = false;
                }
                break;
        }
    }

    //  Returns true if this cat will connect to the target handlebar going at its current velocity and letting go vertical force,
    //  OR at least end up overlapping with the handlebar.
    bool CatWillCollideWith(GameObject target, bool factorInLetGoForce, bool factorInThrustForce, bool factorInTargetVelocity)
    {
        // The cat's path is the ten-point projection from CatAI, so only the next 1.8 s are
        // considered.
        Vector3[] catProjectionLine = GetProjectionLinePoints(CatBody, factorInLetGoForce, factorInThrustForce, true);
        // A target whose momentum size is over 1 counts as moving and gets its own straight,
        // gravity-free projection. Each of the cat's 9 segments is tested against each of its 9,
        // 81 pairs, whatever the timing. A result whose x is not positive infinity counts as a
        // crossing.
        if (factorInTargetVelocity && GameManager.getTotalMomentum(target).magnitude > 1)
        {
            //  Collisions with a moving target can be checked with a line-line intersection point
            Vector3[] targetProjectionLine = GetProjectionLinePoints(target, false, false, false);
            for (int catLoopIndex = 1; catLoopIndex < catProjectionLine.Length; catLoopIndex++)
            {
                for (int targetLoopIndex = 1; targetLoopIndex < targetProjectionLine.Length; targetLoopIndex++)
                {
                    if (GameManager.FindIntersection(catProjectionLine[catLoopIndex - 1], catProjectionLine[catLoopIndex], targetProjectionLine[targetLoopIndex - 1], targetProjectionLine[targetLoopIndex], true).x != float.PositiveInfinity)
                    {
                        return true;
                    }
                }
            }
        }
        else
        {
            //  Collisions with a static target probably can't be checked that way, but we can do something similar with raycasting!
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            LayerMask mask = new LayerMask();
            // The filter lets only the target's layer through, but other objects may share that
            // layer, so each hit's object is checked.
            mask |= 1 << target.layer;  //  Makes it so Linecast only detects the target GameObject
            ContactFilter2D contactFilter = new ContactFilter2D();
            contactFilter.SetLayerMask(mask);

            for (int i = 1; i < catProjectionLine.Length; i++)
            {
                // Each of the 9 segments is linecast in turn, and the first hit on the target ends
                // the search.
                if (Physics2D.Linecast(catProjectionLine[i - 1], catProjectionLine[i], contactFilter, hits) > 0)
                {
                    foreach (RaycastHit2D hit in hits)
                    {
                        if (hit.transform.gameObject == target)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns whether obj1, flying under gravity, passes within the two colliders' summed
    /// half-heights of obj2. Its Value is the projected height minus obj2's height at obj2's x.
    /// Value is NaN when either object is null, when obj1 moves sideways away from obj2, when obj1
    /// is below obj2 and moving down, or when the crossing time is not between 0 and 10 s.
    /// </summary>
    KeyValuePair<bool, float> ObjectsOnCollisionCourse(GameObject obj1, GameObject obj2, bool factorInLetGoForce, bool ignoreObj2Velocity)
    {
        if (obj1 == null || obj2 == null)
        {
            return new KeyValuePair<bool, float>(false, float.NaN);
        }
        Rigidbody2D obj1Rigidbody = obj1.GetComponent<Rigidbody2D>();
        Vector2 obj1Momentum = GameManager.getTotalMomentum(obj1);
        Rigidbody2D obj2Rigidbody = obj2.GetComponent<Rigidbody2D>();
        if ((obj1Rigidbody.position.x > obj2Rigidbody.position.x && obj1Momentum.x > 0) ||
            (obj1Rigidbody.position.x < obj2Rigidbody.position.x && obj1Momentum.x < 0) ||
            (obj1Rigidbody.position.y < obj2Rigidbody.position.y && obj1Momentum.y < 0))
        {
            return new KeyValuePair<bool, float>(false, float.NaN);
        }
        //  Cat position formula : currPosition.X + currVelocity * time;
        //    Target handlebar can move with player input, so having it travel to the right is hard to predict, and it might have already pulled to the right when the cat lets go!
        //    t ~= (obj2_x - obj1_x) / obj1_velocity.x, this time value can be plugged into the y=(1/2) * a * (t^2) + vel * t + pos_init to check where the obj will be
        float time = (obj2Rigidbody.position.x - obj1Rigidbody.position.x) / (obj1Momentum.x / catMass);
        if (time > 0 && time < 10)  // Has to be less than 10 seconds in the future to be useful
        {
            //  Change in y felt by the poor simple cat during a frame where the hands were let go
            float letGoOffsetPerSecond = 0;
            if (factorInLetGoForce)
            {
                GameObject leftHand = GameManager.getDescendant(obj1, "Cat_hand_left");
                if (leftHand != null)
                {
                    // The let-go push is added once to the projected height as a fixed offset;
                    // time does not scale it.
                    letGoOffsetPerSecond = leftHand.GetComponent<Rigidbody2D>().mass * 1000f * Time.fixedDeltaTime;
                }
            }
            // The formula above, with the velocity the time is taken from: the momentum over the
            // cat's mass.
            float projectedY = obj1Rigidbody.position.y + (obj1Momentum.y / catMass * time + 0.5f * Physics2D.gravity.y * time * time * obj1Rigidbody.gravityScale) + letGoOffsetPerSecond;
            Vector2 projectedPosition = new Vector2(obj2Rigidbody.position.x, projectedY);
            // For an object named TrapezeCat, a scene object named WhiteCircle is moved onto the
            // projected point to mark it.
            if (gameObject.name == "TrapezeCat")
            {
                GameObject.Find("WhiteCircle").transform.position = projectedPosition;
            }
            // projectedPosition shares obj2's x, so this is a test of the vertical gap alone.
            float distanceTolerance = obj1Rigidbody.GetComponent<Collider2D>().bounds.extents.y + obj2Rigidbody.GetComponent<Collider2D>().bounds.extents.y;
            if (Vector2.Distance(projectedPosition, obj2Rigidbody.position) < distanceTolerance)
            {
                // A positive Value means the projection passes above obj2, a negative one below.
                return new KeyValuePair<bool, float>(true, projectedPosition.y - obj2Rigidbody.position.y);
            }
            else
            {
                return new KeyValuePair<bool, float>(false, projectedPosition.y - obj2Rigidbody.position.y);
            }
        }
        return new KeyValuePair<bool, float>(false, float.NaN);
    }

    /// <summary>
    /// Same typewriter as the rescue cat's. It saves and shows the camera and canvas on new words,
    /// types 1 + elapsed × 20 letters, holds for 5 s plus length / 20, then clears and restores. If
    /// SpeakingWords is emptied by other code, this method changes nothing.
    /// </summary>
    void DisplayDialog()
    {
        if (this.playerControllerScript.SpeakingWords != "")
        {
            if (textDisplayed == "")
            {
                //  Cat has started saying things, so prepare for it
                timeStartedSpeaking = Time.fixedTime;
                upperLeftCamPrevActivated = upperLeftCamera.activeInHierarchy;
                dialogCanvasPrevActivated = dialogCanvas.activeInHierarchy;
                // Only the first letter is stored here; the canvas is written from the next call
                // onward.
                textDisplayed = playerControllerScript.SpeakingWords.Substring(0, 1);
                upperLeftCamera.SetActive(true);
                dialogCanvas.SetActive(true);
                FollowPlayer followPlayerScript = upperLeftCamera.GetComponent<FollowPlayer>();
                followPlayerScript.objectToFollow = GameManager.getDescendant(gameObject, "Cat_head");
                followPlayerScript.minOrthoSize = 1.0f; // scale of UI elements
                followPlayerScript.maxOrthoSize = 2.0f; // scale of UI elements
            }
            else if (textDisplayed == playerControllerScript.SpeakingWords)
            {
                // Example: a 40-letter line finishes typing after 1.95 s and closes at 5 + 40 / 20
                // = 7 s.
                if (Time.fixedTime - timeStartedSpeaking >= holdTimeAfterTextIsDisplayed + textDisplayed.Length / lettersPerSecond)
                {
                    playerControllerScript.SpeakingWords = "";
                    textDisplayed = "";
                    canvasText.GetComponent<Text>().text = textDisplayed;
                    upperLeftCamera.SetActive(upperLeftCamPrevActivated);
                    dialogCanvas.SetActive(dialogCanvasPrevActivated);
                }
            }
            else
            {
                float sayingWordsDuration = Time.fixedTime - timeStartedSpeaking;
                // Example: 0.25 s in gives 1 + 5 = 6 letters; the cap stops Substring from running
                // past the end.
                int numLettersDisplayed = 1 + (int)(sayingWordsDuration * lettersPerSecond);
                if (numLettersDisplayed > playerControllerScript.SpeakingWords.Length)
                {
                    numLettersDisplayed = playerControllerScript.SpeakingWords.Length;
                }
                textDisplayed = playerControllerScript.SpeakingWords.Substring(0, numLettersDisplayed);
                canvasText.GetComponent<Text>().text = textDisplayed;
            }
        }
    }
}

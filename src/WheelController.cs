/*
 * Drives one wheel in Unity 2D physics: it connects the wheel to an axle through a WheelJoint2D,
 * runs the joint motor from the player's left and right input, and performs jumps, downward slams
 * and airborne braking. Update latches jump requests from the PlayerControllerScript and draws a
 * circle around the wheel while the jump button is held on the ground; FixedUpdate consumes those
 * latches and applies motor, jump, slam and thrust. Ground contact, jump directions and the
 * alreadyJumped flag all go through a sibling WheelCollision. SetIsActivated binds or releases a
 * cat's controller, and BreakWheel stops input handling.
 */
using UnityEngine;

public class WheelController : MonoBehaviour
{
    /// <summary>
    /// When false, Start freezes the body's rotation until the first MotorNeutral call unfreezes
    /// it.
    /// </summary>
    public bool RotateBeforeActivation = false;
    /// <summary>
    /// Anchor on the axle's own joint, in the axle's local space, applied by SetAxle.
    /// </summary>
    public Vector2 WheelJointAnchor = new Vector2(0f, 0.2f);
    public float WheelSuspensionDampingRatio = 0.9f;
    public float WheelSuspensionFrequency = 8.5f;
    /// <summary>
    /// Jump force magnitudes; they also scale the exhaust puffs' force and temperature in
    /// shootExhaust.
    /// </summary>
    public float SmallJumpAcceleration = 350;
    public float BigJumpAcceleration = 600;
    /// <summary>
    /// Minimum seconds of fixed time between successful jumps; a misfire does not restart the
    /// cooldown.
    /// </summary>
    public float TimeBetweenJumps = 0.3f;
    /// <summary>
    /// Starts at -1, so at fixedTime 0 the gap is already 1 s, past the default 0.3 s cooldown.
    /// </summary>
    float lastJumpTime = -1;
    private bool isActivated;
    /// <summary>
    /// Set by BreakWheel; while true, FixedUpdate skips all motor, jump, slam and thrust handling.
    /// </summary>
    public bool isBroken;
    public bool hasMotor;
    public GameObject Axle;
    private WheelJoint2D wheelJoint;
    public float ForwardMotorSpeed, ReverseMotorSpeed;
    public float ForwardMaxMotorTorque, ReverseMaxMotorTorque;
    public bool jumpable;
    public UnityEngine.UI.Text DebugText;
    private Rigidbody2D wheelBody;
    /// <summary>
    /// Supplies the contact count, the collision direction and the alreadyJumped flag.
    /// </summary>
    WheelCollision wheelCollision;
    /// <summary>
    /// Reset to true at the start of each FixedUpdate and cleared by a motor call made with ground
    /// contact, so the particles show only on steps with both drive and contact.
    /// </summary>
    bool hideWheelParticles = true;
    public PlayerControllerScript playerControllerScript;
    StandardRopeScript standardRopeScript;
    public GameObject cat;
    /// <summary>
    /// One scene object found by name and shared by every wheel; the driving wheel moves it beside
    /// itself.
    /// </summary>
    GameObject wheelParticles;

    LineRenderer jumpLineRenderer;
    /// <summary>
    /// Number of points in the circle line drawn around the wheel; Update fills exactly this many
    /// positions.
    /// </summary>
    int lengthOfLineRenderer = 40;
    /// <summary>
    /// Used by Update as the indicator line width for small and big jump charge.
    /// </summary>
    float smallJumpRadius = 0.08f;
    float bigJumpRadius = 0.22f;
    Gradient smallJumpGradient, bigJumpGradient;
    /// <summary>
    /// Replaced in Start by the CircleCollider2D radius; used for the indicator circle and for
    /// exhaust spawn offsets.
    /// </summary>
    float wheelRadius = 1f;

    public GameObject ExhaustCircle;

    // Start is called before the first frame update
    void Start()
    {
        // Fills wheelBody, which the freezeRotation line below needs.
        Initialize();
        if (Axle != null)
        {
            SetAxle(Axle);
        }
        // Looked up by name, so every wheel ends up with the same particle object.
        wheelParticles = GameObject.Find("WheelParticles");


        wheelBody.freezeRotation = !RotateBeforeActivation;

        // The collider's local radius, not scaled by the transform.
        wheelRadius = gameObject.GetComponent<CircleCollider2D>().radius;

        //helper to draw circle: http://answers.unity.com/answers/1136706/view.html


        jumpLineRenderer = gameObject.AddComponent<LineRenderer>();

        jumpLineRenderer.material = new Material(Shader.Find("Sprites/Default"));
        jumpLineRenderer.widthMultiplier = smallJumpRadius;
        // Sized to match the positions array that Update rewrites each frame.
        jumpLineRenderer.positionCount = lengthOfLineRenderer;
        jumpLineRenderer.sortingLayerName = "WheelLayer";
        jumpLineRenderer.numCornerVertices = 2;

        // Both gradients hold alpha at 0.5 from end to end, so only the hue changes along the
        // line.
        float alpha = 0.5f;
        bigJumpGradient = new Gradient();
        bigJumpGradient.SetKeys(
            new GradientColorKey[] { new GradientColorKey(Color.yellow, 0.0f), new GradientColorKey(Color.red, 1.0f) },
            new GradientAlphaKey[] { new GradientAlphaKey(alpha, 0.0f), new GradientAlphaKey(alpha, 1.0f) }
        );

        smallJumpGradient = new Gradient();
        smallJumpGradient.SetKeys(
            new GradientColorKey[] { new GradientColorKey(Color.white, 0.0f), new GradientColorKey(Color.blue, 1.0f) },
            new GradientAlphaKey[] { new GradientAlphaKey(alpha, 0.0f), new GradientAlphaKey(alpha, 1.0f) }
        );

        // The small-jump look is the starting state; Update switches gradients as the charge time
        // grows.
        jumpLineRenderer.colorGradient = smallJumpGradient;
    }

    /// <summary>
    /// Caches sibling components; SetAxle calls it too, so it works even when SetAxle runs before
    /// Start.
    /// </summary>
    void Initialize()
    {
        wheelBody = gameObject.GetComponent<Rigidbody2D>();
        wheelCollision = gameObject.GetComponent<WheelCollision>();
        standardRopeScript = gameObject.GetComponent<StandardRopeScript>();
    }

    public void SetAxle(GameObject axle)
    {
        Initialize();
        Axle = axle;

        if (axle != null)
        {
            // Reuses an existing joint on the axle and adds one only if it is missing, so repeated
            // calls don't stack joints.
            wheelJoint = Axle.GetComponent<WheelJoint2D>();
            if (wheelJoint == null)
            {
                wheelJoint = Axle.AddComponent<WheelJoint2D>();
            }
            wheelJoint.connectedBody = wheelBody;
            // With auto-configure off, Unity does not recompute the connected anchor from the
            // bodies' current poses.
            wheelJoint.autoConfigureConnectedAnchor = false;
            wheelJoint.anchor = WheelJointAnchor;

            // JointSuspension2D is a struct returned by a property, so a copy is filled and
            // assigned back; assigning fields on wheelJoint.suspension directly would not compile.
            JointSuspension2D suspensionToChange = new JointSuspension2D();
            suspensionToChange.dampingRatio = WheelSuspensionDampingRatio;
            suspensionToChange.frequency = WheelSuspensionFrequency;
            wheelJoint.suspension = suspensionToChange;


        }
    }

    public void MotorReverse()
    {
        if (hasMotor && Axle != null)
        {
            // Same struct rule as the suspension: build a JointMotor2D and assign it whole.
            JointMotor2D motorToChange = new JointMotor2D();
            motorToChange.motorSpeed = ReverseMotorSpeed;
            motorToChange.maxMotorTorque = ReverseMaxMotorTorque;
            wheelJoint.motor = motorToChange;
            wheelJoint.useMotor = true;


            // Particles appear only with ground contact; in reverse they sit one radius right of
            // and below the wheel's center.
            if (wheelCollision.collisionCount > 0)
            {
                wheelParticles.transform.position = new Vector3(gameObject.transform.position.x + GetComponent<CircleCollider2D>().radius,
                                                                gameObject.transform.position.y - GetComponent<CircleCollider2D>().radius,
                                                                gameObject.transform.position.z);
                hideWheelParticles = false;
            }
        }
    }

    public void MotorForward()
    {
        if (hasMotor && Axle != null)
        {
            JointMotor2D motorToChange = new JointMotor2D();
            motorToChange.motorSpeed = ForwardMotorSpeed;
            motorToChange.maxMotorTorque = ForwardMaxMotorTorque;
            wheelJoint.motor = motorToChange;
            wheelJoint.useMotor = true;

            if (wheelCollision.collisionCount > 0)
            {
                // Forward places them one radius left of and below the center, mirroring
                // MotorReverse.
                wheelParticles.transform.position = new Vector3(gameObject.transform.position.x - GetComponent<CircleCollider2D>().radius,
                                                                gameObject.transform.position.y - GetComponent<CircleCollider2D>().radius,
                                                                gameObject.transform.position.z);
                hideWheelParticles = false;
            }
        }


    }

    public void MotorNeutral()
    {
        // Rotation is unfrozen even when the wheel has no motor, so an unpowered wheel rolls
        // freely from the first neutral step.
        wheelBody.freezeRotation = false;
        if (hasMotor && Axle != null && wheelJoint != null)
        { 
            wheelJoint.useMotor = false;
        }
    }

    /// <summary>
    /// A jump happens only when jumpable, outside the cooldown, and when WheelCollision reports a
    /// direction with an upward part; a first-time miss records its time and size so that
    /// FixedUpdate retries it for 0.2 s.
    /// </summary>
    public void Jump(bool doBigJump, bool waitingForCollision)
    {
        if (jumpable)
        {
            // Uses fixed time, so the cooldown follows physics steps. With TimeBetweenJumps at 0.3
            // and the last jump at 5.0, a request at 5.2 is refused and one at 5.3 passes.
            if (Time.fixedTime - lastJumpTime >= TimeBetweenJumps)
            {
                float jumpStrength = doBigJump ? BigJumpAcceleration : SmallJumpAcceleration;

                // The base direction is mostly up; holding left or right tilts it to (±1, 0.3)
                // before WheelCollision adjusts it.
                Vector2 jumpDirection = new Vector2(0, 0.3f);
                if (playerControllerScript.PressingRightButton)
                {
                    jumpDirection = new Vector2(1, 0.3f);
                }
                else if (playerControllerScript.PressingLeftButton)
                {
                    jumpDirection = new Vector2(-1, 0.3f);
                }

                Vector2 collisionDirection = wheelCollision.GetCollisionDirection(jumpDirection);
                // Normalized so that the applied force equals jumpStrength whatever the
                // direction's length; a zero vector stays zero and counts as a misfire.
                collisionDirection.Normalize();
                // Only a direction with an upward part jumps; level or downward directions
                // misfire.
                if (collisionDirection.y > 0)
                {
                    GameManager.Jump(wheelBody.gameObject, collisionDirection * jumpStrength);
                    wheelCollision.alreadyJumped = true;
                    lastJumpTime = Time.fixedTime;
                    // -10 puts the 0.2 s retry window far in the past, which stops FixedUpdate
                    // from calling Jump again.
                    triedToJumpTime = -10;
                    // Exhaust blows opposite to the jump direction.
                    shootExhaust(-collisionDirection, doBigJump ? BigJumpAcceleration : SmallJumpAcceleration);

                    if (DebugText != null)
                    {
                        DebugText.text = "Jumped!";
                    }
                }
                else
                {
                    // A retry must not refresh the timestamp, or the 0.2 s window would keep
                    // extending for as long as contact stays missing.
                    if (!waitingForCollision)
                    {
                        triedToJumpTime = Time.fixedTime;
                        triedToJumpBig = doBigJump;
                    }

                    if (DebugText != null)
                    {
                        DebugText.text = "Misfired!";
                    }
                }
            }
            else
            {
                if (DebugText != null)
                {
                    DebugText.text = "Tried to jump too soon!";
                }
            }
        }
    }

    public void SlamWheelDown()
    {
        if (jumpable)
        {
            Vector2 collisionDirection = wheelCollision.GetCollisionDirection(new Vector2(0, 0));
            // Pushes down only when the reported direction has no upward part; the force is 0.15 ×
            // SmallJumpAcceleration, so 350 gives 52.5 downward.
            if (collisionDirection.y <= 0)
            {
                wheelBody.AddForce(new Vector2(0, -SmallJumpAcceleration * 0.15f));
            }

        }
    }


    /// <summary>
    /// Fixed time of the last missed jump; FixedUpdate retries while fixedTime is within 0.2 s of
    /// it.
    /// </summary>
    private float triedToJumpTime = -10;
    bool triedToJumpBig = false;



    /// <summary>
    /// Airborne braking: while moving right, applies a force of -vx × mass × 8, which slows
    /// horizontal speed without adding speed the other way. For mass 1 and vx 2 that is -16.
    /// </summary>
    private void thrustLeft()
    {
        if (!wheelIsColliding && wheelBody.velocity.x > 0)
        {
            wheelBody.AddForce(new Vector2(-wheelBody.velocity.x * wheelBody.mass * 8, 0));
        }
    }
    /// <summary>
    /// Mirror of thrustLeft: brakes leftward motion while the right button is held in the air.
    /// </summary>
    private void thrustRight()
    {
        if (!wheelIsColliding && wheelBody.velocity.x < 0)
        {
            wheelBody.AddForce(new Vector2(-wheelBody.velocity.x * wheelBody.mass * 8, 0));
        }
    }

    /// <summary>
    /// Latched by Update and cleared by FixedUpdate after one Jump call, so a press between physics
    /// steps is not lost.
    /// </summary>
    bool doLittleJump, doBigJump;

    /// <summary>
    /// Starts at Done, so no slam is possible until the wheel first leaves the ground; leaving
    /// contact sets Ready, holding slam sets Slamming, and releasing after enough total hold time
    /// sets Done.
    /// </summary>
    enum slamWheelStates { Ready, Slamming, Done};
    slamWheelStates slamWheelState = slamWheelStates.Done;

    /// <summary>
    /// Holds the previous step's contact, so that leaving the ground can be detected as an edge.
    /// </summary>
    bool wheelIsColliding = false;
    float slammedTime = 0f;
    void FixedUpdate()
    {
        // Only the change from contact to no contact resets the slam cycle and its timer.
        if (wheelIsColliding)
        {
            if (wheelCollision.collisionCount == 0)
            {
                wheelIsColliding = false;
                slamWheelState = slamWheelStates.Ready;
                slammedTime = 0;
            }
        }
        else
        {
            if (wheelCollision.collisionCount > 0)
            {
                wheelIsColliding = true;
            }
        }

        if (playerControllerScript != null)
        {
            // Assumed hidden; a motor call with ground contact on this step clears it.
            hideWheelParticles = true;

            if (isActivated && !isBroken)
            {
                if (playerControllerScript.PressingLeftButton)
                {
                    MotorReverse();
                }
                if (playerControllerScript.PressingRightButton)
                {
                    MotorForward();
                }
                // Holding both buttons runs MotorReverse and then MotorForward, so the forward
                // motor setting is the one kept.
                if (!playerControllerScript.PressingLeftButton && !playerControllerScript.PressingRightButton)
                {
                    MotorNeutral();
                }

                // A jump request takes priority over a slam, and a slam over a retry; only one of
                // them runs per step.
                if (doLittleJump || doBigJump)
                {
                    Jump(doBigJump, false);
                    doLittleJump = false;
                    doBigJump = false;
                }
                else if (playerControllerScript.SlamWheelDown)
                {
                    if (slamWheelState != slamWheelStates.Done)
                    {
                        SlamWheelDown();
                        slamWheelState = slamWheelStates.Slamming;
                        // Adds up the seconds slam has been held, compared with
                        // bigJumpTimeThreshold when slam is released.
                        slammedTime += Time.fixedDeltaTime;
                    }
                }
                else if (Time.fixedTime - triedToJumpTime < 0.2f)
                {
                    // Retries a missed jump on each step for 0.2 s after the miss, passing true so
                    // the miss time is not refreshed.
                    Jump(triedToJumpBig, true);
                }

                // A release before the threshold leaves the state at Slamming, so another hold
                // keeps slamming until the total time reaches the threshold.
                if (!playerControllerScript.SlamWheelDown && slamWheelState == slamWheelStates.Slamming)
                {
                    if (slammedTime >= playerControllerScript.bigJumpTimeThreshold)
                    {
                        slamWheelState = slamWheelStates.Done;
                    }
                }
            

                // Steering applies only in the air, and the thrust methods repeat this check.
                if (!wheelIsColliding)
                {
                    if (playerControllerScript.PressingLeftButton)
                    {
                        thrustLeft();
                    }
                    if (playerControllerScript.PressingRightButton)
                    {
                        thrustRight();
                    }
                }

                // Every driving wheel sets the shared particle object, so the wheel that runs last
                // on a step decides whether it shows.
                if (hideWheelParticles)
                {
                    wheelParticles.SetActive(false);
                }
                else
                {
                    wheelParticles.SetActive(true);
                }
            }
        }
    }

    void Update()
    {
        if (playerControllerScript != null)
        {
            // Only sets the latches; FixedUpdate clears them, so a request raised across several
            // frames still gives one jump.
            if (playerControllerScript.DoLittleJump)
            {
                doLittleJump = true;
            }
            if (playerControllerScript.DoBigJump)
            {
                doBigJump = true;
            }

            if (jumpLineRenderer != null)
            {
                // The indicator shows only on the ground while the jump button is held.
                if (wheelIsColliding && playerControllerScript.PressingJumpButton)
                {
                    jumpLineRenderer.enabled = true;

                    float jumpRadius = smallJumpRadius;

                    // Charge time is fixedTime minus the press time; for example, with a threshold
                    // of 0.5 and a press at 2.0, the big-jump look starts at 2.5.
                    if (Time.fixedTime - playerControllerScript.jumpButtonPressedTime >= playerControllerScript.bigJumpTimeThreshold)
                    {
                        jumpLineRenderer.colorGradient = bigJumpGradient;
                        // With jumpRadius at 0, Random.Range(-0, 0) adds nothing, so every point
                        // lies exactly on the circle.
                        jumpRadius = 0;
                        jumpLineRenderer.widthMultiplier = bigJumpRadius;
                    }
                    else
                    {
                        jumpLineRenderer.colorGradient = smallJumpGradient;
                        jumpRadius = 0;
                        jumpLineRenderer.widthMultiplier = smallJumpRadius;
                    }

                    Vector3[] positions = new Vector3[lengthOfLineRenderer];
                    jumpLineRenderer.GetPositions(positions);
                    float x;
                    float y;
                    float z = 0f;
                    // The int overload gives a whole-degree start angle from 0 to 359.
                    float angle = UnityEngine.Random.Range(0, 360);

                    for (int i=0; i< lengthOfLineRenderer; i++)
                    {
                        x = Mathf.Sin(Mathf.Deg2Rad * angle) * wheelRadius + UnityEngine.Random.Range(-jumpRadius, jumpRadius);
                        y = Mathf.Cos(Mathf.Deg2Rad * angle) * wheelRadius + UnityEngine.Random.Range(-jumpRadius, jumpRadius);

                        // Points are world positions, the LineRenderer default, and are recomputed
                        // each frame so the circle follows the wheel.
                        positions[i] = transform.position + new Vector3(x, y, z);
                        // The step is 360/38 ≈ 9.47°, so index 39 lands about 369° from the start,
                        // past the first point, which closes the loop.
                        angle += (360f / (lengthOfLineRenderer-2));
                    }
                    jumpLineRenderer.SetPositions(positions);
                }
                else
                {
                    jumpLineRenderer.enabled = false;
                }
            }
            prevPos = transform.position;
        }
        
    }

    private Vector3 prevPos = new Vector3();
    /// <summary>
    /// Marks the wheel broken, which stops FixedUpdate's input handling, and refocuses the cameras
    /// on the cat if the controller belongs to one.
    /// </summary>
    public void BreakWheel()
    {
        isBroken = true;

        if (playerControllerScript != null)
        {
            var catControllerScript = playerControllerScript.gameObject.GetComponent<CatControllerScript>();
            if (catControllerScript != null)
            {
                catControllerScript.FocusCamerasOnCat();
            }
        }
    }

    public void SetIsActivated(bool isActive, GameObject connectedCat)
    {
        // Neutral comes first, so a released wheel does not keep running its last motor setting;
        // this also unfreezes rotation.
        MotorNeutral();

        isActivated = isActive;
        cat = connectedCat;

        if (isActivated)
        {
            if (connectedCat != null)
            {
                playerControllerScript = cat.GetComponent<PlayerControllerScript>();

                // Scans every HitchScript in the scene; the first one whose anchor or ball body is
                // this wheel hands control to the whole chain.
                Object[] hitchScripts = GameObject.FindObjectsOfType(typeof(HitchScript));

                foreach (HitchScript hitchScript in hitchScripts)
                {
                    if (hitchScript.HitchAnchorBody == wheelBody || hitchScript.HitchBallBody == wheelBody)
                    {
                        hitchScript.takeControlOfAllWheelsInChain();
                        break;
                    }
                }
            }
        }
        else
        {
            // Relies on the StandardRopeScript cached by Initialize.
            standardRopeScript.SetIsCatConnected(false);
            playerControllerScript = null;
        }
    }

    /// <summary>
    /// Spawns 10 pooled exhaust puffs on the wheel rim, fanned around the given direction, each
    /// with a random temperature and push scaled by acceleration.
    /// </summary>
    void shootExhaust(Vector2 direction, float acceleration)
    {
        int numOfExhaustPuffs = 10;
        for (int i=0; i< numOfExhaustPuffs; i++)
        {

            Vector2 newPuffDirection = direction.normalized;

            // (numOfExhaustPuffs - 1)/2 is integer division, 9/2 = 4, so offsets run from -4 to 5;
            // the y line uses the x value already changed. For direction (0, -1) and i = 0, x
            // becomes 0.4 and y becomes -1.56 before normalizing.
            newPuffDirection.x += (i - (numOfExhaustPuffs - 1)/2) * (newPuffDirection.y - newPuffDirection.x) * 0.1f;
            newPuffDirection.y += (i - (numOfExhaustPuffs - 1)/2) * (newPuffDirection.x - newPuffDirection.y) * 0.1f;
            newPuffDirection.Normalize();
            // Spawned one wheel radius out from the center along the puff direction.
            Vector3 startingPosition = new Vector3(transform.position.x + newPuffDirection.x * wheelRadius, transform.position.y + newPuffDirection.y * wheelRadius, transform.position.z);
            GameObject newExhaustCircle = ObjectPool.GetNewExhaustCircle(ExhaustCircle, startingPosition, transform.rotation);
            newExhaustCircle.GetComponent<ExhaustCircleScript>().SetTemperature(acceleration * Random.Range(0.5f, 1.5f), acceleration);
            // The push is 0.25 × acceleration × a random 1.2–1.8, so an acceleration of 600 gives
            // 180–270.
            newExhaustCircle.GetComponent<Rigidbody2D>().AddForce(newPuffDirection * 0.25f * acceleration * Random.Range(1.2f, 1.8f));
        }
    }
}

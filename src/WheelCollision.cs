/*
 * Tracks a wheel's contacts so GetCollisionDirection can give a jump or push direction, and breaks
 * the wheel when it touches a breaker layer or meets a saw blade again later. Collision enter and
 * exit refill a shared contact list and count from the wheel's solid circle collider. Exit also
 * stamps the time, opening a 0.3 second window in which the last entered collision's contacts can
 * still be used. GetCollisionDirection blends the strongest upward contact impulse with the
 * caller's influence and normalizes the result. The first saw-blade hit swaps in a broken sprite
 * and hangs four hinged board splinters around the wheel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class WheelCollision : MonoBehaviour
{
    /// <summary>
    /// Replaced with a fresh list on every enter and exit; GetCollisionDirection reads it and may
    /// refill it from prevCollision.
    /// </summary>
    private List<ContactPoint2D> contacts = new List<ContactPoint2D>();
    private Vector2 collisionDirection = new Vector2(0, 0);

    /// <summary>
    /// Both layer fields are overwritten in Start by setLayers, so these initial values only hold
    /// before Start.
    /// </summary>
    private int wheelLayer = (int)GameManager.GameObjectLayers.WheelLayer;
    private int breakWheelLayer = (int)GameManager.GameObjectLayers.BreakWheelLayer;

    public int collisionCount;
    public Text DebugText;
    /// <summary>
    /// Starts at -1, so the jump window stays closed until the first exit has been recorded.
    /// </summary>
    public float LastCollisionExit = -1f;
    /// <summary>
    /// Break force and torque for the splinter hinges; the right-side and right-to-top hinges use a
    /// quarter of it.
    /// </summary>
    public float brokenBoardBreakForce = 2000;

    private CircleCollider2D wheelCollider;
    /// <summary>
    /// A value of -1 means no saw blade has been hit yet; the first hit stores Time.fixedTime here.
    /// </summary>
    private float hitSawBladeTime = -1;

    /// <summary>
    /// Cleared on every collision enter; while true, the jump window after an exit is closed.
    /// </summary>
    public bool alreadyJumped;
    private Collision2D prevCollision;
    private Vector3 oldPosition;
    private WheelController wheelController;

    public GameObject brokenBoard;
    public Sprite brokenWheel;

    void Start()
    {
        setLayers();

        // The last non-trigger circle collider found becomes the contact source; a wheel with only
        // trigger colliders leaves wheelCollider null.
        foreach (CircleCollider2D Col in gameObject.GetComponents<CircleCollider2D>())
        {
            if (!Col.isTrigger)
            {
                wheelCollider = Col;
            }
        }
        oldPosition = transform.position;
        wheelController = gameObject.GetComponent<WheelController>();
    }

    // Update is called once per frame
    void Update()
    {
        oldPosition = transform.position;
    }

    /// <summary>
    /// Picks which layer counts as another wheel and which layer breaks this wheel, from this
    /// object's own layer at Start.
    /// </summary>
    private void setLayers()
    {
        // Layers from Background1 upward use a second set of wheel and breaker layers; the same offsets
        // apply to both sets.
        if (gameObject.layer >= (int)GameManager.GameObjectLayers.Background1)
        {
            wheelLayer = (int)GameManager.GameObjectLayers.Bg1WheelLayer;
            breakWheelLayer = (int)GameManager.GameObjectLayers.Bg1BreakWheelLayer;
        }
        else
        {
            wheelLayer = (int)GameManager.GameObjectLayers.WheelLayer;
            breakWheelLayer = (int)GameManager.GameObjectLayers.BreakWheelLayer;
        }
    }
    /// <summary>
    /// Returns the impulse-scaled normal of the contact with the largest vertical part; the first
    /// contact is taken without comparison and an empty list gives zero. Example: vectors (2,3) and
    /// (1,5) give (1,5), or (0.6,5) if the second contact's rigidbody is on wheelLayer.
    /// </summary>
    private Vector2 getContactsDirection(List<ContactPoint2D> contacts)
    {
        Vector2 normalDirection = Vector2.zero;

        for (int i = 0; i < contacts.Count; i++)
        {
            Vector2 direction = contacts[i].normalImpulse * contacts[i].normal;

            if (i == 0 || direction.y > normalDirection.y)
            {
                // if the other object that we collide with is a wheel,
                // make the influence slightly weaker
                // This way it's more difficult passing over big wheels
                if (contacts[i].otherRigidbody != null)
                {
                    if (contacts[i].otherRigidbody.gameObject.layer == wheelLayer)
                    {
                        normalDirection = new Vector2(direction.x * 0.6f, direction.y);
                        // Skips the plain assignment below so the weakened x is kept.
                        continue;
                    }
                }
                normalDirection = direction;
            }
        }
        return normalDirection;
    }

    public Vector2 GetCollisionDirection(Vector2 influence)
    {
        // Example: last exit at 10.0 and a query at 10.25 gives 0.25, within 0.3, so the window is
        // open if no jump has happened since.
        bool isJumpPossible = !alreadyJumped && Time.fixedTime - LastCollisionExit <= 0.3f;

        if (collisionCount == 0 && !isJumpPossible)
        {
            return Vector2.zero;
        }

        collisionDirection = Vector2.zero;
        int contactsCount = contacts.Count;

        // While airborne inside the window, contacts from the last entered collision are used
        // instead; GetContacts refills the shared list, so later calls read those contacts too.
        if (contactsCount == 0 && isJumpPossible)
        {
            // Jumping near world object
            // Check if jump is possible on previous collision
            if (prevCollision != null)
            {
                contactsCount = prevCollision.GetContacts(contacts);
                collisionDirection += getContactsDirection(contacts);
            }
        }
        else
        {
            collisionDirection += getContactsDirection(contacts);
        }

        // With zero contacts, the code continues only when the window is open; then, with no
        // prevCollision, the result is just the normalized influence.
        if (contactsCount == 0 && !isJumpPossible)
        {
            return Vector2.zero;
        }
        // Halves a horizontal contact push that opposes the influence. Example: contact (0.8,2)
        // with influence (-1,0.5) becomes (0.4,2).
        if (collisionDirection.x > 0 && influence.x < 0 || collisionDirection.x < 0 && influence.x > 0)
        {
            collisionDirection.x *= 0.5f;
        }

        // A downward contact push, as when touching something from below, flips the influence's
        // vertical part so it adds to that push.
        if (collisionDirection.y < 0)
        {
            influence.y *= -1;
        }

        collisionDirection += influence;
        // Continuing the example, (0.4,2) plus (-1,0.5) is (-0.6,2.5), length about 2.571, giving
        // about (-0.233,0.972); a zero vector stays zero.
        collisionDirection = collisionDirection.normalized; // Normalize so it doesn't lead to jump higher

        return collisionDirection;
    }

    private void RegisterCollisionEnter()
    {
        // The count covers every current contact of the solid collider, not only the collision
        // that triggered this call.
        contacts = new List<ContactPoint2D>();
        collisionCount = wheelCollider.GetContacts(contacts);

        alreadyJumped = false;

        if (DebugText != null)
        {
            DebugText.text = "collisionCount: " + collisionCount;
        }
    }

    /// <summary>
    /// Tells the controller to break, then removes the first WheelJoint2D found on this object or
    /// its children; the camera shakes only when a joint was actually removed.
    /// </summary>
    private void breakWheel()
    {
        wheelController.BreakWheel();
        WheelJoint2D joint = gameObject.GetComponentInChildren<WheelJoint2D>();
        if (joint != null)
        {
            Destroy(joint);
            if (EZCameraShake.CameraShaker.Instance != null)
            {
                EZCameraShake.CameraShaker.Instance.ShakeOnce(0.8f, 4.0f, 0.1f, 0.8f);
            }
        }
    }

    // === HANDLE REGISTERING COLLISIONS START ===
    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Stored before registering so that, after a later exit, the jump window can reuse this
        // collision's contacts.
        prevCollision = collision;
        RegisterCollisionEnter();

        // if it's a breakable wheel running to break stuff, break it!
        if (wheelController != null)
        {
            // Once isBroken is set, neither breaker layers nor saw blades have any further effect
            // here.
            if (!wheelController.isBroken)
            {
                if (collision.collider.gameObject.layer == breakWheelLayer)
                {
                    breakWheel();
                    return;
                }
                else if (collision.gameObject.tag == "SawBlade")
                {
                    // make sure that if we get something stuck in the saw blade that gets the wheel broken after a second
                    if (hitSawBladeTime > 0 && Time.fixedTime - hitSawBladeTime > 1f)
                    {
                        breakWheel();
                        return;
                    }
                    // A first hit only records the time and, when both brokenBoard and brokenWheel
                    // are set, switches to the broken look; breakWheel is not called on this path.
                    if (hitSawBladeTime <= 0)
                    {
                        // the first time we hit it, just break the wheel
                        hitSawBladeTime = Time.fixedTime;

                        if (brokenBoard != null && brokenWheel != null)
                        {
                            // if we have some deconstruction setup, make use of it!
                            var rend = GetComponent<SpriteRenderer>();
                            // change the appearance of the wheel to the broken version
                            rend.sprite = brokenWheel;
                            rend.sortingOrder = rend.sortingOrder - 1;

                            // make the collider smaller to match the broken wheel's appearance
                            var circleCollider = GetComponent<CircleCollider2D>();
                            // Sprite bounds and collider radius are both local, so the radius
                            // becomes the broken sprite's half-width.
                            circleCollider.radius = brokenWheel.bounds.extents.x;

                            var rigidBody = GetComponent<Rigidbody2D>();
                            // start splitting the wheel parts away by spawning in splinter objects to mimic that
                            // 1. up
                            var topBroken = Object.Instantiate(brokenBoard);
                            topBroken.GetComponent<BrokenBoardScript>().enabled = false;
                            GameManager.ChangeLayer(topBroken, (int)GameManager.GameObjectLayers.WheelLayer);
                            topBroken.transform.position = transform.position + new Vector3(0f, brokenWheel.bounds.extents.y, 0f);
                            var topJoint = topBroken.AddComponent<HingeJoint2D>();
                            // Without this, Unity would compute the connected anchor itself
                            // instead of using the edge point set below.
                            topJoint.autoConfigureConnectedAnchor = false;
                            topJoint.connectedBody = rigidBody;
                            topJoint.connectedAnchor = new Vector2(0f, brokenWheel.bounds.extents.y);
                            topJoint.breakForce = brokenBoardBreakForce;
                            topJoint.breakTorque = brokenBoardBreakForce;
                            // 2. down
                            var bottomBroken = Object.Instantiate(brokenBoard);
                            bottomBroken.GetComponent<BrokenBoardScript>().enabled = false;
                            GameManager.ChangeLayer(bottomBroken, (int)GameManager.GameObjectLayers.WheelLayer);
                            bottomBroken.transform.position = transform.position + new Vector3(0f, -brokenWheel.bounds.extents.y, 0f);
                            // The 180, 90 and 270 degree turns point each splinter's local axes a
                            // quarter turn further round, so the shared anchor used below falls at
                            // a different corner on each.
                            bottomBroken.transform.Rotate(new Vector3(0f, 0f, 180f));
                            var bottomJoint = bottomBroken.AddComponent<HingeJoint2D>();
                            bottomJoint.autoConfigureConnectedAnchor = false;
                            bottomJoint.connectedBody = rigidBody;
                            bottomJoint.connectedAnchor = new Vector2(0f, -brokenWheel.bounds.extents.y);
                            bottomJoint.breakForce = brokenBoardBreakForce;
                            bottomJoint.breakTorque = brokenBoardBreakForce;
                            // 3. left
                            var leftBroken = Object.Instantiate(brokenBoard);
                            leftBroken.GetComponent<BrokenBoardScript>().enabled = false;
                            GameManager.ChangeLayer(leftBroken, (int)GameManager.GameObjectLayers.WheelLayer);
                            leftBroken.transform.position = transform.position + new Vector3(-brokenWheel.bounds.extents.x, 0f, 0f);
                            leftBroken.transform.Rotate(new Vector3(0f, 0f, 90f));
                            var leftJoint = leftBroken.AddComponent<HingeJoint2D>();
                            leftJoint.autoConfigureConnectedAnchor = false;
                            leftJoint.connectedBody = rigidBody;
                            leftJoint.connectedAnchor = new Vector2(-brokenWheel.bounds.extents.x, 0f);
                            leftJoint.breakForce = brokenBoardBreakForce;
                            leftJoint.breakTorque = brokenBoardBreakForce;
                            // 4. right
                            var rightBroken = Object.Instantiate(brokenBoard);
                            rightBroken.GetComponent<BrokenBoardScript>().enabled = false;
                            GameManager.ChangeLayer(rightBroken, (int)GameManager.GameObjectLayers.WheelLayer);
                            rightBroken.transform.position = transform.position + new Vector3(brokenWheel.bounds.extents.x, 0f, 0f);
                            rightBroken.transform.Rotate(new Vector3(0f, 0f, 270f));
                            var rightJoint = rightBroken.AddComponent<HingeJoint2D>();
                            rightJoint.autoConfigureConnectedAnchor = false;
                            rightJoint.connectedBody = rigidBody;
                            rightJoint.connectedAnchor = new Vector2(brokenWheel.bounds.extents.x, 0f);
                            // A quarter of the break force and torque, 500 at the default 2000,
                            // making these the weakest hinges along with right-to-top.
                            rightJoint.breakForce = brokenBoardBreakForce * 0.25f;
                            rightJoint.breakTorque = brokenBoardBreakForce * 0.25f;

                            // chain up the splinters to make the nice object which visuals like a greek wheel cross
                            // 1. top to left
                            var topSprite = brokenBoard.GetComponent<SpriteRenderer>().sprite;
                            var jointTopLeft = topBroken.AddComponent<HingeJoint2D>();
                            // Puts the hinge at the board's local negative-x end, inset by half
                            // its thickness. Example: extents 1.0 by 0.1 give an anchor of
                            // (-0.9,0). The connected anchor is left to Unity's auto
                            // configuration.
                            jointTopLeft.anchor = new Vector2(-(topSprite.bounds.extents.x - topSprite.bounds.extents.y), 0f);
                            jointTopLeft.connectedBody = leftBroken.GetComponent<Rigidbody2D>();
                            jointTopLeft.breakForce = brokenBoardBreakForce;
                            jointTopLeft.breakTorque = brokenBoardBreakForce;
                            // 2, left to bottom
                            var jointLeftBottom = leftBroken.AddComponent<HingeJoint2D>();
                            jointLeftBottom.anchor = new Vector2(-(topSprite.bounds.extents.x - topSprite.bounds.extents.y), 0f);
                            jointLeftBottom.connectedBody = bottomBroken.GetComponent<Rigidbody2D>();
                            jointLeftBottom.breakForce = brokenBoardBreakForce;
                            jointLeftBottom.breakTorque = brokenBoardBreakForce;
                            // 3. bottom to right
                            var jointBottomRight = bottomBroken.AddComponent<HingeJoint2D>();
                            jointBottomRight.anchor = new Vector2(-(topSprite.bounds.extents.x - topSprite.bounds.extents.y), 0f);
                            jointBottomRight.connectedBody = rightBroken.GetComponent<Rigidbody2D>();
                            jointBottomRight.breakForce = brokenBoardBreakForce;
                            jointBottomRight.breakTorque = brokenBoardBreakForce;
                            // 4. right to top
                            var jointRightTop = rightBroken.AddComponent<HingeJoint2D>();
                            jointRightTop.anchor = new Vector2(-(topSprite.bounds.extents.x - topSprite.bounds.extents.y), 0f);
                            jointRightTop.connectedBody = topBroken.GetComponent<Rigidbody2D>();
                            // Like rightJoint, this closing link of the ring uses a quarter of the
                            // break force and torque.
                            jointRightTop.breakForce = brokenBoardBreakForce * 0.25f;
                            jointRightTop.breakTorque = brokenBoardBreakForce * 0.25f;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stamps the exit time even when other contacts remain, so the count can still be above zero
    /// while the window is open.
    /// </summary>
    private void RegisterCollisionExit()
    {
        contacts = new List<ContactPoint2D>();
        collisionCount = wheelCollider.GetContacts(contacts);

        LastCollisionExit = Time.fixedTime;

        if (DebugText != null)
        {
            DebugText.text = "collisionCount: " + collisionCount;
        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        RegisterCollisionExit();
    }
    // === HANDLE REGISTERING COLLISIONS END ===
}

/*
 * Builds a 2D rope bridge at run time or from the editor: a chain of rope link bodies hinged end
 * to end from the left anchor to the right anchor, then a row of board bodies fixed or hinged to
 * the nearest links. GenerateBridge clears the old children (sparing the anchors), works out the
 * layers, lays out and joins the links, re-hinges the right anchor to the last link, then places
 * the boards. Some boards are fragile, with breakable hinges. Non-fragile boards may get a contact
 * component that holds a reference back to this generator. Update compares TotalImpactTime times
 * SnapsPerSecondOfImpact with the snaps done so far and calls snap, which inserts frayed links
 * until the last snap removes a hinge and splits the rope.
 */
using System.Collections.Generic;
using UnityEngine;

public class BridgeGenerator : MonoBehaviour
{
    /// <summary>
    /// Must carry a Rigidbody2D: its body is the first link's connected body, and its position is
    /// where the chain starts.
    /// </summary>
    public GameObject LeftAnchor;
    /// <summary>
    /// Receives a hinge to the last link; any hinges already on it are removed on each generation.
    /// </summary>
    public GameObject RightAnchor;
    public Sprite LineSprite;
    public Sprite FrayedLineSprite;
    public Sprite LeftFray;    //The left broken end
    public Sprite RightFray;    //The right broken end
    /// <summary>
    /// Extra z rotation in degrees, added to every link on top of the bridge angle.
    /// </summary>
    public float LineRotation = 0f;
    /// <summary>
    /// Overwritten by GenerateBridge from the anchor distance, so a value set here does not survive
    /// generation.
    /// </summary>
    public int NumLinks;
    public float LineMass = 0.4f;
    /// <summary>
    /// Below 0.01 the links are joined with fixed joints instead of hinges, and snap then finds no
    /// hinge to break.
    /// </summary>
    public float HingeAngleLimit = 8f;
    public Sprite BoardSprite;
    public Sprite FragileBoardSprite;
    public float BoardRotation = 0f;
    public float BoardMass = 0.8f;
    public float BoardLinearDrag = 0.5f;
    public float BoardAngularDrag = 0.5f;
    public float SpaceBetweenBoards = 0.3f;
    public float SpaceToBoardFromAnchor = 0.5f;
    public float BoardYAdjust = 0f;
    /// <summary>
    /// Either break timer above zero adds a BridgeBoardBreak to every board; the default of -1
    /// leaves it off.
    /// </summary>
    public float BreakBoardAfterCollisionSeconds = -1f;
    public float BreakBoardAfterCollisionExitSeconds = -1f;
    /// <summary>
    /// Above zero this turns on snapping in Update and adds contact components to non-fragile
    /// boards; the snap that reaches this count splits the rope.
    /// </summary>
    public int NumSnapsToBreakRope = -1;
    /// <summary>
    /// The snap target is floor(TotalImpactTime * SnapsPerSecondOfImpact); for example, 1.6 seconds
    /// at 2 per second gives 3 snaps.
    /// </summary>
    public float SnapsPerSecondOfImpact = -1f;
    public float TotalImpactTime = 0f;
    /// <summary>
    /// Compared with Random.value for each board, so 0.5 makes about half of the boards fragile.
    /// </summary>
    public float FragileBoardPercent = 0.5f;
    public float FragileBoardBreakForce = 100f;

    /// <summary>
    /// Placeholder layers; setLayers replaces both depending on this object's own layer.
    /// </summary>
    private int wheelLayer = (int)GameManager.GameObjectLayers.WheelLayer;
    private int zipLineLayer = (int)GameManager.GameObjectLayers.ZipLineLayer;

    public bool Reload = false;
    private int numSnapsOccured = 0;
    /// <summary>
    /// Base sorting order that the per-link and per-board orders are counted up from.
    /// </summary>
    private int sortingOrderStart = 1;    //That lines are on

    void Start()
    {
        setLayers();
    }

    private void setLayers()
    {
        // Objects on Background1 or any higher layer get the background variants of both layers.
        if (gameObject.layer >= (int)GameManager.GameObjectLayers.Background1)
        {
            wheelLayer = (int)GameManager.GameObjectLayers.Bg1WheelLayer;
            zipLineLayer = (int)GameManager.GameObjectLayers.Bg1WheelLineLayer;
        }
        else
        {
            wheelLayer = (int)GameManager.GameObjectLayers.WheelLayer;
            zipLineLayer = (int)GameManager.GameObjectLayers.ZipLineLayer;
        }
    }


    //Creates the bridge between the two set anchors
    public void GenerateBridge(bool immediate)
    {
        Reload = false;
        // If a reference is missing, the existing bridge is left as it is.
        if(RightAnchor == null || LeftAnchor == null || LineSprite == null || BoardSprite == null)
        {
            return;
        }
        DestroyChildren(immediate);
        // Start does not run in the editor, so the layers are worked out here too.
        setLayers();

        // Bridge direction in radians, derived from GameManager.VectorToAngle; cos and sin of it
        // give the step from the left anchor toward the right anchor.
        float angle = -(GameManager.VectorToAngle(RightAnchor.transform.position - LeftAnchor.transform.position, true) - 90f) * Mathf.Deg2Rad;
        // A link's length is the longer side of its sprite and its thickness is the shorter side.
        float lineLengthMax = Mathf.Max(LineSprite.bounds.extents.x, LineSprite.bounds.extents.y) * 2f;
        float lineLengthMin = Mathf.Min(LineSprite.bounds.extents.x, LineSprite.bounds.extents.y) * 2f;
        float totalBridgeLength = Vector3.Distance(LeftAnchor.transform.position, RightAnchor.transform.position);
        // Worked example: a distance of 10.5 with 2-long links gives 5 links and lineScale 1 +
        // 5.25 - 5 = 1.25, so the stretched last link covers 2.5 and 4 × 2 + 2.5 = 10.5.
        NumLinks =  (int)(totalBridgeLength / lineLengthMax);
        float lineScale = 1f + (totalBridgeLength / lineLengthMax) - NumLinks;
        Vector3 rotEuler = new Vector3(0f, 0f, angle * Mathf.Rad2Deg);
        JointAngleLimits2D limits = new JointAngleLimits2D
        {
            min = -HingeAngleLimit,
            max = HingeAngleLimit
        };

        // The chain starts from the left anchor's body, and each new link then becomes the
        // previous body.
        Rigidbody2D prevRigidBody = LeftAnchor.GetComponent<Rigidbody2D>();
        // The first link's centre sits half a link from the anchor along the bridge direction.
        Vector2 spawnPoint = new Vector2(Mathf.Cos(angle) * lineLengthMax * 0.5f + prevRigidBody.position.x, Mathf.Sin(angle) * lineLengthMax * 0.5f + prevRigidBody.position.y);
        for (int i = 0; i < NumLinks; i++)
        {
            GameObject newObj = new GameObject("line" + i.ToString());
            newObj.transform.parent = gameObject.transform;
            newObj.layer = zipLineLayer;
            SpriteRenderer spriteRenderer = newObj.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = LineSprite;
            // Earlier links draw on top: with a start of 1 and 5 links, link 0 gets order 8 and
            // link 4 gets order 4.
            spriteRenderer.sortingOrder = sortingOrderStart + (NumLinks + 2) - i;
            Rigidbody2D newObjRigidBody = newObj.AddComponent<Rigidbody2D>();
            newObjRigidBody.mass = LineMass;
            if (i > 0)
            {
                // Later links are placed one full link length past the previous link's body
                // position.
                spawnPoint = new Vector2(Mathf.Cos(angle) * lineLengthMax + prevRigidBody.position.x, Mathf.Sin(angle) * lineLengthMax + prevRigidBody.position.y);
            }
            newObj.transform.position = new Vector3(spawnPoint.x, spawnPoint.y, 0f);
            newObj.transform.eulerAngles = rotEuler + new Vector3(0f, 0f, LineRotation);
            if(HingeAngleLimit < 0.01f)
            {
                FixedJoint2D joint2D = newObj.AddComponent<FixedJoint2D>();
                joint2D.connectedBody = prevRigidBody;
            }
            else
            {
                HingeJoint2D jointDown = newObj.AddComponent<HingeJoint2D>();
                jointDown.autoConfigureConnectedAnchor = false;
                jointDown.connectedBody = prevRigidBody;
                if (i > 0)
                {
                    // In the previous link's local space, this is its front end plus half the
                    // thickness; the first link keeps the anchor body's own connected anchor.
                    jointDown.connectedAnchor = new Vector2(lineLengthMax * 0.5f + lineLengthMin * 0.5f, 0f);
                }
                // With a length of 2 and a thickness of 0.2, the connected anchor is 1.1 and this
                // anchor is -0.9, so link centres end up 2.0 apart.
                jointDown.anchor = new Vector2(-(lineLengthMax * 0.5f - lineLengthMin * 0.5f), 0f);
                jointDown.useLimits = true;
                jointDown.limits = limits;
            }
            prevRigidBody = newObjRigidBody;
        }

        //scale the last line
        prevRigidBody.transform.localScale = new Vector3(lineScale, 1, 1);

        //Put the end point on the anchor
        spawnPoint = new Vector2(RightAnchor.transform.position.x - Mathf.Cos(angle) * lineLengthMax * lineScale * 0.5f, RightAnchor.transform.position.y - Mathf.Sin(angle) * lineLengthMax * lineScale * 0.5f);
        // Moves the stretched link so that its far end meets the right anchor: its centre goes
        // back by half the scaled length.
        prevRigidBody.transform.position = spawnPoint;

        //Connect the rigidbodies with HingeJoints if needed
        HingeJoint2D[] joints = RightAnchor.GetComponents<HingeJoint2D>();
        // Old hinges are cleared first, or each regeneration would add another joint to the
        // anchor.
        foreach (HingeJoint2D joint in joints)
        {
            if (immediate)
                DestroyImmediate(joint);
            else
                Destroy(joint);
        }

        HingeJoint2D jointEndDown = RightAnchor.AddComponent<HingeJoint2D>();
        jointEndDown.autoConfigureConnectedAnchor = false;
        jointEndDown.connectedAnchor = new Vector2(lineLengthMax * 0.5f + lineLengthMin * 0.5f, 0f);
        jointEndDown.connectedBody = prevRigidBody;
        jointEndDown.useLimits = true;
        // The end hinge always uses ±8 degrees, whatever HingeAngleLimit is.
        limits.min = -8f;
        limits.max = 8f;
        jointEndDown.limits = limits;

        //What is the maximum size of the board
        float boardLengthMax = Mathf.Max(BoardSprite.bounds.extents.x, BoardSprite.bounds.extents.y) * 2f;
        float boardLengthMin = Mathf.Min(BoardSprite.bounds.extents.x, BoardSprite.bounds.extents.y) * 2f;
        // Board pitch is the board length plus half of SpaceBetweenBoards.
        float spaceBetween =  boardLengthMax + SpaceBetweenBoards * 0.5f;
        // SpaceToBoardFromAnchor is subtracted here as a count: with a length of 10.5, a board of
        // 1 and a space of 0.3, the pitch is 1.15, 10.5 / 1.15 is about 9.13, and 9.13 - 1.0 gives
        // 8 boards.
        int numBoards = (int)(totalBridgeLength / spaceBetween - SpaceToBoardFromAnchor * 2f);
        // The x offset from the anchor is added on the world x axis only, and BoardYAdjust only on
        // y, whatever the bridge angle.
        spawnPoint = new Vector2((Mathf.Cos(angle) * spaceBetween) + LeftAnchor.transform.position.x + SpaceToBoardFromAnchor - spaceBetween * 0.5f, (Mathf.Sin(angle) * spaceBetween) + LeftAnchor.transform.position.y + BoardYAdjust);
        for (int i = 0; i < numBoards; i++)
        {
            bool isFragile = Random.value <= FragileBoardPercent;
            GameObject newObj = new GameObject("board" + i.ToString());
            newObj.transform.parent = gameObject.transform;
            newObj.layer = wheelLayer;
            SpriteRenderer spriteRenderer = newObj.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = isFragile ? FragileBoardSprite : BoardSprite;
            // Uses the same order formula as the links, so board i shares the order of link i.
            spriteRenderer.sortingOrder = sortingOrderStart + (NumLinks + 2) - i;

            Rigidbody2D newObjRigidBody = newObj.AddComponent<Rigidbody2D>();
            newObjRigidBody.mass = BoardMass;
            newObjRigidBody.drag = BoardLinearDrag;
            newObjRigidBody.angularDrag = BoardAngularDrag;

            BoxCollider2D boxCollider = newObj.AddComponent<BoxCollider2D>();

            if(BreakBoardAfterCollisionExitSeconds > 0f || BreakBoardAfterCollisionSeconds > 0f)
            {
                BridgeBoardBreak bridgeBoardBreak = newObj.AddComponent<BridgeBoardBreak>();
                bridgeBoardBreak.timeAfterCollisionToBreak = BreakBoardAfterCollisionSeconds;
                bridgeBoardBreak.timeAfterExitCollisionToBreak = BreakBoardAfterCollisionExitSeconds;
            }

            // Fragile boards never get the contact component, so only sturdy boards take part in
            // rope snapping.
            if(NumSnapsToBreakRope > 0 && !isFragile)
            {
                BridgeBoardContact bridgeBoardContact = newObj.AddComponent<BridgeBoardContact>();
                bridgeBoardContact.bridgeGenerator = this;
            }

            // Later boards are placed one pitch past the previous board's body position.
            if (i > 0)
            {
                spawnPoint = new Vector2((Mathf.Cos(angle) * spaceBetween) + prevRigidBody.position.x, (Mathf.Sin(angle) * spaceBetween) + prevRigidBody.position.y);
            }
            newObj.transform.position = new Vector3(spawnPoint.x, spawnPoint.y, 0f);
            newObj.transform.eulerAngles = rotEuler + new Vector3(0f, 0f, BoardRotation);

            // Fragile boards hang on two breakable hinges, one near each end, each connected to
            // the link nearest that end.
            if (isFragile)
            {

                HingeJoint2D leftJoint = newObj.AddComponent<HingeJoint2D>();
                // Local offset of half the board length plus half its thickness along the board,
                // and half its thickness upward.
                Vector3 boardAnchorPoint = new Vector3(boardLengthMax * 0.5f + boardLengthMin * 0.5f, boardLengthMin * 0.5f, 0);
                leftJoint.anchor = new Vector2(-boardAnchorPoint.x, boardAnchorPoint.y);
                leftJoint.connectedBody = getClosestLink(newObj.transform.position - new Vector3(boardAnchorPoint.x, 0f)).GetComponent<Rigidbody2D>();

                HingeJoint2D rightJoint = newObj.AddComponent<HingeJoint2D>();
                rightJoint.anchor = new Vector2(boardAnchorPoint.x, boardAnchorPoint.y);
                rightJoint.connectedBody = getClosestLink(newObj.transform.position + new Vector3(boardAnchorPoint.x, 0f)).GetComponent<Rigidbody2D>();

                leftJoint.breakForce = FragileBoardBreakForce;
                leftJoint.breakTorque = FragileBoardBreakForce;

                rightJoint.breakForce = FragileBoardBreakForce;
                rightJoint.breakTorque = FragileBoardBreakForce;

                // About one fragile board in five (Random.value above 0.8) gets a zero break limit
                // on one of its two hinges.
                if(Random.value > 0.8f)
                {
                    //break off one end of the board,but not both
                    if(Random.value > 0.5)
                    {
                        leftJoint.breakForce = 0;
                        leftJoint.breakTorque = 0;
                    }
                    else
                    {
                        rightJoint.breakForce = 0;
                        rightJoint.breakTorque = 0;
                    }
                }
            }
            else
            {
                // Sturdy boards are fixed rigidly to the single link nearest their centre.
                FixedJoint2D joint2D = newObj.AddComponent<FixedJoint2D>();
                joint2D.connectedBody = getClosestLink(newObj.transform.position).GetComponent<Rigidbody2D>();
            }

            // From here on prevRigidBody tracks boards, so board spacing steps from the previous
            // board.
            prevRigidBody = newObjRigidBody;
        }
    }

    /// <summary>
    /// Returns the child named with the "line" prefix that lies nearest by squared distance, or
    /// null if there is none. Frayed links ("frayedLine…") never match; on a tie the child with the
    /// higher index wins, because the scan runs backwards and uses a strict comparison.
    /// </summary>
    private GameObject getClosestLink(Vector3 fromPoint)
    {
        GameObject closest = null;
        for (int i = gameObject.transform.childCount - 1; i >= 0; i--)
        {
            GameObject child = gameObject.transform.GetChild(i).gameObject;
            if (child.name.StartsWith("line"))
            {
                if (closest == null)
                {
                    closest = child;
                }
                else if ((child.transform.position - fromPoint).sqrMagnitude < (closest.transform.position - fromPoint).sqrMagnitude)
                {
                    closest = child;
                }
            }
        }
        return closest;
    }

    private void DestroyChildren(bool immediate)
    {
        // Each anchor, its children, and its parent (unless that parent is this object) are
        // excluded, so anchors placed under the bridge object survive clearing.
        List<GameObject> leftExclusions = GameManager.GetSelfAndAllChildren(LeftAnchor, true);
        if (LeftAnchor.transform.parent != null && LeftAnchor.transform.parent != gameObject.transform)
        {
            leftExclusions.Add(LeftAnchor.transform.parent.gameObject);
        }
        List<GameObject> rightExclusions = GameManager.GetSelfAndAllChildren(RightAnchor, true);
        if (RightAnchor.transform.parent != null && RightAnchor.transform.parent != gameObject.transform)
        {
            rightExclusions.Add(RightAnchor.transform.parent.gameObject);
        }

        // Iterates backwards because DestroyImmediate (or detaching) removes the child from the
        // list at once, which would shift the indices still to be visited.
        for (int i = gameObject.transform.childCount - 1; i >= 0; i--)
        {
            GameObject child = gameObject.transform.GetChild(i).gameObject;
            if (!leftExclusions.Contains(child) && !rightExclusions.Contains(child))
            {
                if(immediate)
                    DestroyImmediate(child);
                else
                {
                    // Destroy waits for the end of the frame, so the child is detached first and
                    // the new boards cannot find the old links.
                    child.transform.parent = null;
                    Destroy(child);
                }
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        //If enabled, snap joints based on the impact time.
        if (NumSnapsToBreakRope > 0 && Mathf.FloorToInt(TotalImpactTime * SnapsPerSecondOfImpact) > numSnapsOccured && numSnapsOccured < NumSnapsToBreakRope)
        {
            // At most one snap per frame, so a large jump in impact time is worked off over
            // several frames.
            snap();
        }
    }

    //Break 1 random joint of the rope
    private void snap()
    {
        numSnapsOccured++;
        // This length is the frayed sprite's length, while the thickness below comes from the
        // regular sprite.
        float lineLengthMax = Mathf.Max(FrayedLineSprite.bounds.extents.x, FrayedLineSprite.bounds.extents.y) * 2f;
        float lineLengthMaxRegular = Mathf.Max(LineSprite.bounds.extents.x, LineSprite.bounds.extents.y) * 2f;
        float lineLengthMin = Mathf.Min(LineSprite.bounds.extents.x, LineSprite.bounds.extents.y) * 2f;
        // The target link is the one nearest a random x between the anchors, at the left anchor's
        // height.
        float xRand = Random.Range(LeftAnchor.transform.position.x, RightAnchor.transform.position.x);
        float yRand = LeftAnchor.transform.position.y;
        GameObject link = getClosestLink(new Vector3(xRand, yRand));
        // A link's hinge points back to the previous body, toward the left anchor.
        HingeJoint2D jointDown = link.GetComponent<HingeJoint2D>();
        // A rigid rope (HingeAngleLimit under 0.01) hangs on fixed joints and has no hinge to snap.
        if (jointDown == null)
        {
            return;
        }
        SpriteRenderer spriteRenderer = link.GetComponent<SpriteRenderer>();
        // The last snap needs a SpriteRenderer on the connected body too, since that body receives
        // the right frayed end.
        if (numSnapsOccured >= NumSnapsToBreakRope)
        {
            //Destroy the hinge joint, but use special sprites to show broken ends
            link.GetComponent<SpriteRenderer>().sprite = LeftFray;
            jointDown.connectedBody.GetComponent<SpriteRenderer>().sprite = RightFray;

            Destroy(jointDown);
            if(EZCameraShake.CameraShaker.Instance != null)
                EZCameraShake.CameraShaker.Instance.ShakeOnce(0.8f, 2f, 0.1f, 0.4f);
            return;
        }
        // Before the last snap, a frayed link is spliced in between the chosen link and its
        // previous body instead.
        Rigidbody2D prevRigidBody = jointDown.connectedBody;

        GameObject newObj = new GameObject("frayedLine" + numSnapsOccured.ToString()) { transform = { parent = gameObject.transform }, layer = zipLineLayer };
        SpriteRenderer newSpriteRenderer = newObj.AddComponent<SpriteRenderer>();
        newSpriteRenderer.sprite = FrayedLineSprite;
        newSpriteRenderer.sortingOrder = spriteRenderer.sortingOrder;
        Rigidbody2D newObjRigidBody = newObj.AddComponent<Rigidbody2D>();
        newObjRigidBody.mass = LineMass;
        newObj.transform.position = link.transform.position;
        HingeJoint2D newObjHinge = newObj.AddComponent<HingeJoint2D>();
        newObjHinge.autoConfigureConnectedAnchor = false;
        newObjHinge.anchor = jointDown.anchor;
        newObjHinge.connectedBody = prevRigidBody;

        // The connected anchor uses the frayed length if the previous body is itself a frayed
        // piece (its name contains "fray"), and the regular length otherwise.
        if(prevRigidBody.name.Contains("fray"))
        {
            newObjHinge.connectedAnchor = new Vector2(lineLengthMax * 0.5f + lineLengthMin * 0.5f, 0f);
        }
        else
        {
            newObjHinge.connectedAnchor = new Vector2(lineLengthMaxRegular * 0.5f + lineLengthMin * 0.5f, 0f);
        }
        // Replaces the anchor copied from the old hinge, offsetting it for the frayed sprite's
        // length.
        newObjHinge.anchor = new Vector2(-(lineLengthMax * 0.5f - lineLengthMin * 0.5f), 0f);
        newObjHinge.useLimits = jointDown.useLimits;
        newObjHinge.limits = jointDown.limits;
        // The original link keeps its own anchors but now hangs from the new frayed piece.
        jointDown.connectedBody = newObjRigidBody;
        // A lighter, shorter shake than the one on the final break.
        if(EZCameraShake.CameraShaker.Instance != null)
            EZCameraShake.CameraShaker.Instance.ShakeOnce(0.5f, 2f, 0.1f, 0.2f);
    }
}

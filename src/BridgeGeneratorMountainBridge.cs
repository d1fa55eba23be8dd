/*
 * Builds a physics rope bridge out of generated child GameObjects, then frays and breaks its rope
 * at random points. GenerateBridge clears the old pieces. GenerateTopRope then hinges a chain of
 * line links from the left to the right top anchor. GenerateBottomRope alternates line links and
 * collidable boards between the bottom anchors, and calls GenerateVerticalRope from each inner
 * line link to tie it up to the nearest top link. The pieces find one another only through child
 * names containing "topline", "vertline", "Bottomline" and "BottomBoard", which getClosestLink and
 * snap search by substring. Update turns TotalImpactTime into a count of snaps; each snap frays
 * one link's hinge, and the last one removes it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BridgeGeneratorMountainBridge : MonoBehaviour {
    /// <summary>
    /// Cleared by GenerateBridge; nothing in this class reads it.
    /// </summary>
    public bool Reload;
    public float LineMass = .4f;
    /// <summary>
    /// Hinge limit in degrees either side of zero, applied to line links and to non-fragile boards.
    /// Below .01 each piece joins its predecessor with a FixedJoint2D instead, though the joints
    /// added on the right anchors and on top links stay hinges.
    /// </summary>
    public float HingeAngleLimit = 8;
    public float BoardMass = .8f;
    public float BoardLinearDrag = 0.5f;
    public float BoardAngularDrag = 0.5f;
    public float SpaceToBoardFromAnchor = .5f;
    public float BreakBoardAfterCollisionSeconds = -1;
    public float BreakBoardAfterCollisionExitSeconds = -1; //will break after exiting collider (think bus) and putting force on board
    /// <summary>
    /// Number of snaps Update allows before the rope breaks. Zero or below turns off snapping and
    /// leaves boards without BridgeBoardContact.
    /// </summary>
    public int NumSnapsToBreakRope = -1;
    public float SnapsPerSecondOfImpact = -1;
    /// <summary>
    /// Chance that each board is fragile, compared against Random.value, so 0.5 makes about half of
    /// them fragile. Fragile boards use FragileBoardSprite and hinge without limits.
    /// </summary>
    public float FragileBoardPercent = .5f;
    public float FragileBoardBreakForce = 100;
    public GameObject LeftAnchorTop;
    public GameObject RightAnchorTop;
    public GameObject LeftAnchorBottom;
    public GameObject RightAnchorBottom;
    /// <summary>
    /// Its longer side gives each link's length and its shorter side the join width used for hinge
    /// offsets in every rope.
    /// </summary>
    public Sprite LineSprite;
    /// <summary>
    /// In snap, its longer side sets the spacing of a frayed link's hinges.
    /// </summary>
    public Sprite FrayedLineSprite;
    public Sprite LeftFray;
    public Sprite RightFray;
    /// <summary>
    /// Added in degrees to the rotation of every line link and board, after the rope direction.
    /// </summary>
    public float LineRotation;
    public Sprite BoardSprite;
    public Sprite FragileBoardSprite;
    public float BoardRotation;
    public float BoardYAdjust;
    /// <summary>
    /// Read by Update together with SnapsPerSecondOfImpact; nothing in this class raises it.
    /// </summary>
    public float TotalImpactTime;
    /// <summary>
    /// These are defaults only; Start and GenerateBridge replace both through setLayers.
    /// </summary>
    private int wheelLayer = (int)GameManager.GameObjectLayers.WheelLayer, zipLineLayer = (int)GameManager.GameObjectLayers.ZipLineLayer;
    /// <summary>
    /// numSnapsOccured counts the snaps so far. sortingOrderStart is the base that each rope adds
    /// its piece counter to, so later pieces in a rope draw over earlier ones.
    /// </summary>
    private int numSnapsOccured, sortingOrderStart = 1;

    /// <summary>
    /// Picks the wheel and line layers from this object's layer once, when play starts.
    /// </summary>
    void Start() {
        this.setLayers();
    }

    private void setLayers() {
        // Objects placed on the background layers use the Bg1 wheel and wheel line pair instead
        // of the wheel and zip line pair. BrokenBoardScript uses the same threshold.
        if (this.gameObject.layer >= (int)GameManager.GameObjectLayers.Background1) {
            wheelLayer = (int)GameManager.GameObjectLayers.Bg1WheelLayer;
            this.zipLineLayer = (int)GameManager.GameObjectLayers.Bg1WheelLineLayer;
        } else {
            wheelLayer = (int)GameManager.GameObjectLayers.WheelLayer;
            this.zipLineLayer = (int)GameManager.GameObjectLayers.ZipLineLayer;
        }
    }
    /// <summary>
    /// Lays a chain of line links from LeftAnchorTop toward RightAnchorTop, each hinged to the one
    /// before, with the first hinged to the left anchor's body. It then hinges RightAnchorTop to
    /// the last link. Each link is a child named "topline" plus its count, and GenerateVerticalRope
    /// relies on that name.
    /// </summary>
    private void GenerateTopRope() {
        
        // Direction from the left to the right top anchor, in radians, for the Cos/Sin steps
        // below. Mathf.Rad2Deg converts it back to degrees for eulerAngles.
        float rotationInRadians = -(GameManager.VectorToAngle(RightAnchorTop.transform.position - LeftAnchorTop.transform.position, true) - 90) * Mathf.Deg2Rad;
        Rigidbody2D previousLink;
        // length is the sprite's longer side and joinWidth its shorter one, whichever axis each
        // lies on. With extents of 0.5 by 0.1 that gives 1 and 0.2.
        float length = this.LineSprite.bounds.extents.x > this.LineSprite.bounds.extents.y ? this.LineSprite.bounds.extents.x * 2 : this.LineSprite.bounds.extents.y * 2, joinWidth = this.LineSprite.bounds.extents.x < this.LineSprite.bounds.extents.y ? this.LineSprite.bounds.extents.x * 2 : this.LineSprite.bounds.extents.y * 2;
        float distance = Vector3.Distance(LeftAnchorTop.transform.position, RightAnchorTop.transform.position);
        Vector3 newAngle = new Vector3(0, 0, rotationInRadians * Mathf.Rad2Deg);
        JointAngleLimits2D limits = new JointAngleLimits2D { min = -HingeAngleLimit, max = HingeAngleLimit };

        // The left anchor needs a Rigidbody2D, since its position starts the chain and it is the
        // first link's connected body. The first link's centre sits half a length along the rope
        // direction from it.
        previousLink = LeftAnchorTop.GetComponent<Rigidbody2D>();
        Vector2 newPos = new Vector2(Mathf.Cos(rotationInRadians) * length * .5f + previousLink.position.x, Mathf.Sin(rotationInRadians) * length * .5f + previousLink.position.y);

        bool done = false;
        int totalcount = 0;
        // Each later link goes a full length past the previous one. The loop ends only once a
        // link's x passes the right anchor's x, and that link is still built, so the chain reaches
        // at or just beyond the anchor.
        while (!done) {
            totalcount++;
            GameObject go = new GameObject("topline" + totalcount);
            go.transform.parent = this.gameObject.transform;
            go.layer = zipLineLayer;
            SpriteRenderer spriteRenderer = go.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = LineSprite;
            spriteRenderer.sortingOrder = sortingOrderStart + totalcount;
            Rigidbody2D newLink = go.AddComponent<Rigidbody2D>();
            newLink.mass = LineMass;
            if (totalcount > 1) {
                newPos = new Vector2(Mathf.Cos(rotationInRadians) * length + previousLink.position.x, Mathf.Sin(rotationInRadians) * length + previousLink.position.y);
                if (newPos.x > RightAnchorTop.transform.position.x) {
                    done = true;
                }
            }
            go.transform.position = new Vector3(newPos.x, newPos.y, 0);
            go.transform.eulerAngles = newAngle + new Vector3(0, 0, LineRotation);

            // Below .01 the chain is rigid, with FixedJoint2D instead of hinges, and snap then
            // finds no HingeJoint2D on the links and leaves them.
            if (this.HingeAngleLimit < .01f) {
                FixedJoint2D joint = go.AddComponent<FixedJoint2D>();
                joint.connectedBody = previousLink;
            } else {
                HingeJoint2D joint2D = go.AddComponent<HingeJoint2D>();
                joint2D.autoConfigureConnectedAnchor = false;
                joint2D.connectedBody = previousLink;
                if (totalcount > 1) {
                    // The hinge sits 0.5*length + 0.5*joinWidth past the previous link's centre
                    // and 0.5*length - 0.5*joinWidth behind this one's. With length 1 and
                    // joinWidth 0.2 that is 0.6 + 0.4 = 1, the same spacing the links were placed
                    // at. The first link, half a length from the left anchor, keeps the default
                    // and hangs from the anchor's origin.
                    joint2D.connectedAnchor = new Vector2((length * .5f) + (joinWidth * .5f), 0);
                }
                // Pulls this link's hinge point back from its centre by half its length less half
                // the join width, so neighbours overlap by the join width.
                joint2D.anchor = new Vector2(-((length * .5f) - (joinWidth * .5f)), 0);
                //only constrain angles in lines
                joint2D.useLimits = true;
                joint2D.limits = limits;
            }
            previousLink = newLink;
        }
        // Ties the right anchor to the last link at the same offset used between links. Its limits
        // are a fixed ±8 degrees rather than HingeAngleLimit.
        HingeJoint2D finalJoint2D = RightAnchorTop.AddComponent<HingeJoint2D>();
        finalJoint2D.autoConfigureConnectedAnchor = false;
        finalJoint2D.connectedAnchor = new Vector2((length * .5f) + (joinWidth * .5f), 0);
        finalJoint2D.connectedBody = previousLink;
        //only constrain angles in lines
        finalJoint2D.useLimits = true;
        limits.min = -8;
        limits.max = 8;
        finalJoint2D.limits = limits;
    }
    /// <summary>
    /// Builds a rope of "vertline" links from bottomLink toward the nearest "topline" link, then
    /// hinges that top link to the last vertical link. The top rope must already exist, because the
    /// target is looked up among the children by name.
    /// </summary>
    private void GenerateVerticalRope(GameObject bottomLink) {
        // Same formula as the top rope, but offset by 180 instead of 90, so the direction is the
        // top rope's direction turned a quarter turn counterclockwise. For a rope running to the
        // right, that points up.
        float rotationInRadians = -(GameManager.VectorToAngle(RightAnchorTop.transform.position - LeftAnchorTop.transform.position, true) - 180) * Mathf.Deg2Rad;
        Rigidbody2D previousLink;
        float length = this.LineSprite.bounds.extents.x > this.LineSprite.bounds.extents.y ? this.LineSprite.bounds.extents.x * 2 : this.LineSprite.bounds.extents.y * 2, joinWidth = this.LineSprite.bounds.extents.x < this.LineSprite.bounds.extents.y ? this.LineSprite.bounds.extents.x * 2 : this.LineSprite.bounds.extents.y * 2;
        // Chosen once from bottomLink's position. Vertical links, named "vertline", do not match
        // this filter.
        GameObject closest = getClosestLink(bottomLink.transform.position, "topline");
        float distance = Vector3.Distance(bottomLink.transform.position, closest.transform.position);

        Vector3 newAngle = new Vector3(0, 0, rotationInRadians * Mathf.Rad2Deg);
        JointAngleLimits2D limits = new JointAngleLimits2D { min = -HingeAngleLimit, max = HingeAngleLimit };

        previousLink = bottomLink.GetComponent<Rigidbody2D>();
        // The first vertical link is centred half a line length from the bottom link's centre,
        // along the vertical direction.
        Vector2 newPos = new Vector2(Mathf.Cos(rotationInRadians) * length * .5f + previousLink.position.x, Mathf.Sin(rotationInRadians) * length * .5f + previousLink.position.y);

        bool done = false;
        int totalcount = 0;
        while (!done) {
            totalcount++;
            GameObject go = new GameObject("vertline" + totalcount);
            go.transform.parent = this.gameObject.transform;
            go.layer = zipLineLayer;
            SpriteRenderer spriteRenderer = go.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = LineSprite;
            spriteRenderer.sortingOrder = sortingOrderStart + totalcount;
            Rigidbody2D newLink = go.AddComponent<Rigidbody2D>();
            newLink.mass = LineMass;
            if (totalcount > 1) {
                newPos = new Vector2(Mathf.Cos(rotationInRadians) * length + previousLink.position.x, Mathf.Sin(rotationInRadians) * length + previousLink.position.y);
                // Stops once the rope climbs above the nearest top link; the cap of 100 links ends
                // the loop if it never does. The link made for this pass is not used.
                if (newPos.y > closest.transform.position.y || totalcount >= 100) {
                    DestroyImmediate(go);
                    done = true;
                    break;
                }
            }
            go.transform.position = new Vector3(newPos.x, newPos.y, 0);
            go.transform.eulerAngles = newAngle + new Vector3(0, 0, LineRotation);

            if (this.HingeAngleLimit < .01f) {
                FixedJoint2D joint = go.AddComponent<FixedJoint2D>();
                joint.connectedBody = previousLink;
            } else {
                HingeJoint2D joint2D = go.AddComponent<HingeJoint2D>();
                joint2D.autoConfigureConnectedAnchor = false;
                joint2D.connectedBody = previousLink;
                if (totalcount > 1) {
                    joint2D.connectedAnchor = new Vector2((length * .5f) + (joinWidth * .5f), 0);
                }
                joint2D.anchor = new Vector2(-((length * .5f) - (joinWidth * .5f)), 0);
                //only constrain angles in lines
                if (totalcount > 1) {
                    joint2D.useLimits = true;
                    joint2D.limits = limits;
                }
            }
            previousLink = newLink;
        }
        // The closing hinge goes on the top link, so that link then carries two HingeJoint2D
        // components: its own chain hinge and this one. This one has no limits.
        HingeJoint2D finalJoint2D = closest.AddComponent<HingeJoint2D>();
        finalJoint2D.anchor = new Vector2(-((length * .5f) - (joinWidth * .5f)), 0);
        finalJoint2D.autoConfigureConnectedAnchor = false;
        finalJoint2D.connectedAnchor = new Vector2((length * .5f) - (joinWidth * .5f), 0);
        finalJoint2D.connectedBody = previousLink;
    }
    /// <summary>
    /// Lays the bottom rope between the bottom anchors, with line links on odd counts and boards on
    /// even counts, so it starts and ends with a line link. Each inner line link also starts a
    /// vertical rope up to the top rope.
    /// </summary>
    private void GenerateBottomRope() {
        float rotationInRadians = -(GameManager.VectorToAngle(RightAnchorBottom.transform.position - LeftAnchorBottom.transform.position, true) - 90) * Mathf.Deg2Rad;
        Rigidbody2D previousLink;
        // length is the centre spacing between a line link and a board. With lineLength 1 and
        // boardLength 2 it is 1.5: the first line is centred at 0.5 from the anchor, the board at
        // 2 and the next line at 3.5. The board then covers 1 to 3, and the pieces meet end to end
        // before the join overlap.
        float
            lineLength = this.LineSprite.bounds.extents.x > this.LineSprite.bounds.extents.y ? this.LineSprite.bounds.extents.x * 2 : this.LineSprite.bounds.extents.y * 2,
            linejoinWidth = this.LineSprite.bounds.extents.x < this.LineSprite.bounds.extents.y ? this.LineSprite.bounds.extents.x * 2 : this.LineSprite.bounds.extents.y * 2,
            boardLength = this.BoardSprite.bounds.extents.x > this.BoardSprite.bounds.extents.y ? this.BoardSprite.bounds.extents.x * 2 : this.BoardSprite.bounds.extents.y * 2,
            boardJoinWidth = this.BoardSprite.bounds.extents.x < this.BoardSprite.bounds.extents.y ? this.BoardSprite.bounds.extents.x * 2 : this.BoardSprite.bounds.extents.y * 2,
            length = (lineLength + boardLength) * .5f;//have each piece independent, not scale

        float distance = Vector3.Distance(LeftAnchorBottom.transform.position, RightAnchorBottom.transform.position);
        Vector3 newAngle = new Vector3(0, 0, rotationInRadians * Mathf.Rad2Deg);
        JointAngleLimits2D limits = new JointAngleLimits2D { min = -HingeAngleLimit, max = HingeAngleLimit };

        previousLink = LeftAnchorBottom.GetComponent<Rigidbody2D>();
        Vector2 newPos = new Vector2(Mathf.Cos(rotationInRadians) * lineLength * .5f + previousLink.position.x, Mathf.Sin(rotationInRadians) * lineLength * .5f + previousLink.position.y);

        bool done = false;
        int totalcount = 0;
        while (!done) {
            totalcount++;
            // Even counts make boards, so the loop can only end in the odd, line branch.
            if (totalcount % 2 == 0) {
                bool isFragileBoard = Random.value <= this.FragileBoardPercent;
                #region Board
                GameObject board = new GameObject("BottomBoard" + totalcount);
                board.transform.parent = this.gameObject.transform;
                board.layer = this.zipLineLayer;
                SpriteRenderer spriteRenderer = board.AddComponent<SpriteRenderer>();
                spriteRenderer.sprite = isFragileBoard ? this.FragileBoardSprite : BoardSprite;
                spriteRenderer.sortingOrder = sortingOrderStart + totalcount;
                Rigidbody2D newLink = board.AddComponent<Rigidbody2D>();
                newLink.mass = BoardMass;
                // Only boards get a collider.
                BoxCollider2D collider = board.AddComponent<BoxCollider2D>();
                // The board ends on the wheel layer; this replaces the line layer set above.
                board.layer = this.wheelLayer;
                //check board contact
                if (this.NumSnapsToBreakRope > 0) {
                    BridgeBoardContact boardContact = board.AddComponent<BridgeBoardContact>();
                    boardContact.bridgeGeneratorMountainBridge = this;
                    boardContact.isFragileBoard = isFragileBoard;
                }
                newPos = new Vector2(Mathf.Cos(rotationInRadians) * length + previousLink.position.x, Mathf.Sin(rotationInRadians) * length + previousLink.position.y);
                board.transform.position = new Vector3(newPos.x, newPos.y, 0);
                board.transform.eulerAngles = newAngle + new Vector3(0, 0, LineRotation);

                if (this.HingeAngleLimit < .01f) {
                    FixedJoint2D joint = board.AddComponent<FixedJoint2D>();
                    joint.connectedBody = previousLink;
                } else {
                    HingeJoint2D joint2D = board.AddComponent<HingeJoint2D>();
                    joint2D.autoConfigureConnectedAnchor = false;
                    joint2D.connectedBody = previousLink;
                    // The hinge sits at a line link's usual offset on the previous link, and half
                    // a board length less half the line join width back from the board's centre.
                    // Fragile boards get no limits and swing freely.
                    joint2D.connectedAnchor = new Vector2((lineLength * .5f) + (linejoinWidth * .5f), 0);
                    joint2D.anchor = new Vector2(-((boardLength * .5f) - (linejoinWidth * .5f)), 0);
                    joint2D.useLimits = !isFragileBoard;
                    if (!isFragileBoard) {
                        joint2D.limits = limits;
                    }
                }
                previousLink = newLink;
                #endregion
            } else {
                GameObject go = new GameObject("Bottomline" + totalcount);
                go.transform.parent = this.gameObject.transform;
                go.layer = this.zipLineLayer;
                SpriteRenderer spriteRenderer = go.AddComponent<SpriteRenderer>();
                spriteRenderer.sprite = LineSprite;
                spriteRenderer.sortingOrder = sortingOrderStart + totalcount;
                Rigidbody2D newLink = go.AddComponent<Rigidbody2D>();
                newLink.mass = LineMass;
                if (totalcount > 1) {
                    // After the first line, each line link sits length past the board before it,
                    // and the run stops once a link passes the right bottom anchor's x.
                    newPos = new Vector2(Mathf.Cos(rotationInRadians) * length + previousLink.position.x, Mathf.Sin(rotationInRadians) * length + previousLink.position.y);
                    if (newPos.x > RightAnchorBottom.transform.position.x) {
                        done = true;
                    }
                }
                go.transform.position = new Vector3(newPos.x, newPos.y, 0);
                go.transform.eulerAngles = newAngle + new Vector3(0, 0, LineRotation);

                if (this.HingeAngleLimit < .01f) {
                    FixedJoint2D joint = go.AddComponent<FixedJoint2D>();
                    joint.connectedBody = previousLink;
                } else {
                    HingeJoint2D joint2D = go.AddComponent<HingeJoint2D>();
                    joint2D.autoConfigureConnectedAnchor = false;
                    joint2D.connectedBody = previousLink;
                    if (totalcount > 1) {
                        // The offset is measured on the board before this link, so it uses
                        // boardLength.
                        joint2D.connectedAnchor = new Vector2((boardLength * .5f) + (linejoinWidth * .5f), 0);
                    }
                    joint2D.anchor = new Vector2(-((lineLength * .5f) - (linejoinWidth * .5f)), 0);
                    //only constrain angles in lines
                    joint2D.useLimits = true;
                    joint2D.limits = limits;
                }
                // Skips the first line and the last one, so vertical ropes hang only from inner
                // line links, and only after this link's joint exists.
                if (totalcount > 1 && !done) {
                    this.GenerateVerticalRope(go);
                }
                previousLink = newLink;
            }

        }
        // The rope ends with a line link, so the anchor's hinge uses line offsets; its limits are
        // fixed at ±8 degrees.
        HingeJoint2D finalJoint2D = RightAnchorBottom.AddComponent<HingeJoint2D>();
        finalJoint2D.autoConfigureConnectedAnchor = false;
        finalJoint2D.connectedAnchor = new Vector2((lineLength * .5f) + (linejoinWidth * .5f), 0);
        finalJoint2D.connectedBody = previousLink;
        //only constrain angles in lines
        finalJoint2D.useLimits = true;
        limits.min = -8;
        limits.max = 8;
        finalJoint2D.limits = limits;
    }
    /// <summary>
    /// Rebuilds the whole bridge, but does nothing unless all four anchors and both the line and
    /// board sprites are set. immediate picks DestroyImmediate, which edit mode requires, over
    /// Destroy for the old pieces and hinges.
    /// </summary>
    public void GenerateBridge(bool immediate) {
        this.Reload = false;
        if (RightAnchorTop == null || LeftAnchorTop == null || RightAnchorBottom == null || LeftAnchorBottom == null ||
            LineSprite == null ||
            BoardSprite == null) {
            return;
        }
        // Old links, vertical ropes and boards go first, so the name lookups below see only new
        // ones.
        this.DestroyChildren(immediate);
        // Start does not run in the editor, so the layers are worked out here too.
        this.setLayers();
        // The end joints of the top and bottom ropes live on the right anchors themselves.
        HingeJoint2D[] hinges = RightAnchorTop.GetComponents<HingeJoint2D>().Concat(RightAnchorBottom.GetComponents<HingeJoint2D>()).ToArray();
        // Without this step, each rebuild would add another end hinge to the anchors.
        foreach (HingeJoint2D hinge in hinges) {
            if (immediate) {
                DestroyImmediate(hinge);
            } else {
                Destroy(hinge);
            }
        }
        // The top rope is built first because the vertical ropes inside GenerateBottomRope look up
        // topline children, which must already exist.
        this.GenerateTopRope();
        this.GenerateBottomRope();
    }
    /// <summary>
    /// Scans children for names containing strFilter and returns the one nearest fromPoint by
    /// squared distance, which orders the same as distance but needs no square root. Children are
    /// read from last to first, and a tie keeps the one seen first. Returns null when nothing
    /// matches.
    /// </summary>
    private GameObject getClosestLink(Vector3 fromPoint, string strFilter) {
        GameObject closest = null;
        for (int i = this.gameObject.transform.childCount - 1; i >= 0; i--) {
            GameObject go = this.gameObject.transform.GetChild(i).gameObject;
            if (go.name.Contains(strFilter)) {
                if (closest == null) {
                    closest = go;
                } else {
                    if ((go.transform.position - fromPoint).sqrMagnitude < (closest.transform.position - fromPoint).sqrMagnitude) {
                        closest = go;
                    }
                }
            }
        }
        return closest;
    }
    /// <summary>
    /// Returns null when link is null or no child carries a HingeJoint2D hung on link.
    /// </summary>
    private HingeJoint2D getHingeJointConnectedTo(Rigidbody2D link) {
        if (link != null) {
            for (int i = this.gameObject.transform.childCount - 1; i >= 0; i--) {
                // Gathers this child's hinges whose connected body is link. Children are scanned
                // from last to first, and the first child with any match decides the result.
                HingeJoint2D[] hinges = System.Array.FindAll(this.gameObject.transform.GetChild(i).gameObject.GetComponents<HingeJoint2D>(), hinge => hinge.connectedBody == link);
                if (hinges.Length == 1) {
                    return hinges[0];
                } else if (hinges.Length > 1) {
                    for (int j = 0; j < hinges.Length; j++) {
                        if (!hinges[j].name.Contains("vert")) {
                            return hinges[j];
                        }
                    }
                    return hinges[0];
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Removes every child except LeftAnchorTop and RightAnchorTop, together with all their
    /// descendants and their parents.
    /// </summary>
    private void DestroyChildren(bool immediate) {
        //ok, we should not destroy anchors because they should be used just for positioning in the editor, but honestly it wouldn't hurt. Specifically LeftAnchorTop and RightAnchorTop should absolutely not be destroyed because they are the ends of the Main Line Hierarchy
        System.Collections.Generic.List<GameObject> leftAnchorTopList = GameManager.GetSelfAndAllChildren(LeftAnchorTop, true);
        if (LeftAnchorTop.transform.parent != null && LeftAnchorTop.transform.parent != this.gameObject)//also exclude Main Line Hierarchy parent
        {
            leftAnchorTopList.Add(LeftAnchorTop.transform.parent.gameObject);
        }
        System.Collections.Generic.List<GameObject> rightAnchorTopList = GameManager.GetSelfAndAllChildren(RightAnchorTop, true);
        if (RightAnchorTop.transform.parent != null && RightAnchorTop.transform.parent != this.gameObject)//also exclude Main Line Hierarchy parent
        {
            rightAnchorTopList.Add(RightAnchorTop.transform.parent.gameObject);
        }
        for (int i = this.gameObject.transform.childCount - 1; i >= 0; i--) {
            GameObject child = this.gameObject.transform.GetChild(i).gameObject;
            if (!leftAnchorTopList.Contains(child) && !rightAnchorTopList.Contains(child)) {

                if (immediate) {
                    DestroyImmediate(child);
                } else {
                    // Destroy waits for the end of the frame, so the child is detached first and
                    // the new ropes cannot find the old links.
                    child.transform.parent = null;
                    Destroy(child);
                }
            }
        }
    }
    /// <summary>
    /// Snaps while the impact time owes more snaps than have happened and the limit is not yet
    /// reached, at most one snap per frame. With SnapsPerSecondOfImpact 2 and TotalImpactTime 1.6,
    /// floor(3.2) is 3, so three snaps follow over three frames. With NumSnapsToBreakRope 3, the
    /// third snap breaks the rope and no more follow.
    /// </summary>
    void Update() {
        if (this.NumSnapsToBreakRope > 0 && Mathf.FloorToInt(this.TotalImpactTime * this.SnapsPerSecondOfImpact) > this.numSnapsOccured && this.numSnapsOccured < this.NumSnapsToBreakRope) {
            this.snap();
        }
    }
    /// <summary>
    /// Picks a random point level with LeftAnchorTop, between the two top anchors' x positions, and
    /// works on the nearest child whose name contains "line". That can be a top, vertical or bottom
    /// line link. Snaps before the last one fray the link; the last one cuts it.
    /// </summary>
    void snap() {
        this.numSnapsOccured++;
        // length is the frayed sprite's longer side, while joinWidth still comes from LineSprite.
        float length = this.FrayedLineSprite.bounds.extents.x > this.FrayedLineSprite.bounds.extents.y ? this.FrayedLineSprite.bounds.extents.x * 2 : this.FrayedLineSprite.bounds.extents.y * 2, joinWidth = this.LineSprite.bounds.extents.x < this.LineSprite.bounds.extents.y ? this.LineSprite.bounds.extents.x * 2 : this.LineSprite.bounds.extents.y * 2;
        float
            snapX = UnityEngine.Random.Range(this.LeftAnchorTop.transform.position.x, this.RightAnchorTop.transform.position.x),
            snapY = this.LeftAnchorTop.transform.position.y;
        GameObject closestSectionToX = this.getClosestLink(new Vector3(snapX, snapY, 0), "line");
        HingeJoint2D closestSectionToXHinge = closestSectionToX.GetComponent<HingeJoint2D>();
        // A rigid rope (HingeAngleLimit under .01) hangs on fixed joints and has no hinge to snap.
        if (closestSectionToXHinge == null) {
            return;
        }
        SpriteRenderer closestSectionToXSpriteRenderer = closestSectionToX.GetComponent<SpriteRenderer>();

        // On the last snap, both ends get the fray sprites and this link's hinge is destroyed,
        // which separates the link from the body it hung on.
        if (numSnapsOccured >= this.NumSnapsToBreakRope) {
            closestSectionToX.GetComponent<SpriteRenderer>().sprite = LeftFray;
            // The connected body may be an anchor or a board, and those keep their own sprites.
            if (closestSectionToXHinge.connectedBody.name.Contains("line")) {
                closestSectionToXHinge.connectedBody.GetComponent<SpriteRenderer>().sprite = RightFray;
            }
            Destroy(closestSectionToXHinge);
            // The break uses a stronger shake than a fray; the shake is skipped when no
            // CameraShaker instance exists.
            if (EZCameraShake.CameraShaker.Instance != null) {
                EZCameraShake.CameraShaker.Instance.ShakeOnce(magnitude: .8f, roughness: 2f, fadeInTime: .1f, fadeOutTime: 0.4f);
            }
        } else {
            closestSectionToX.GetComponent<SpriteRenderer>().sprite = FrayedLineSprite;
            // On earlier snaps, this link's hinge is respaced to the frayed length, and so is its
            // connected side when that link is already frayed.
            closestSectionToXHinge.anchor = new Vector2(-((length * .5f) - (joinWidth * .5f)), 0);
            if (closestSectionToXHinge.connectedBody.GetComponent<SpriteRenderer>().sprite == FrayedLineSprite) {
                closestSectionToXHinge.connectedAnchor = new Vector2((length * .5f) + (joinWidth * .5f), 0);
            }
            Rigidbody2D closestRigidBody = closestSectionToX.GetComponent<Rigidbody2D>();
            // Also moves the hinge that hangs on this link, found by getHingeJointConnectedTo, to
            // the frayed offset, so both ends of the frayed link match.
            HingeJoint2D hingeConnectedToClosest = this.getHingeJointConnectedTo(closestRigidBody);
            if (hingeConnectedToClosest != null) {
                hingeConnectedToClosest.connectedAnchor = new Vector2((length * .5f) + (joinWidth * .5f), 0);
            }
            if (EZCameraShake.CameraShaker.Instance != null) {
                EZCameraShake.CameraShaker.Instance.ShakeOnce(magnitude: .5f, roughness: 2f, fadeInTime: .1f, fadeOutTime: 0.2f);
            }
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds a chain of sprite segments from LeftAnchor to RightAnchor, each jointed to the one
/// before, and hangs a flag on every LinksBetweenFlags-th segment.
/// </summary>
public class ZipLineGenerator : MonoBehaviour
{
    public bool Reload;

    public GameObject LeftAnchor;
    public GameObject RightAnchor;

    public Sprite LineSprite;
    public Vector3 LineOffset;

    public int NumLinks;
    public float LineMass = .4f;

    public List<GameObject> Flags;
    public int LinksBetweenFlags = 5;
    private int flagIndex = 0;

    public Vector3 FlagOffset;

    public float taughtness = 0.05f;
    public float HingeAngleLimit = 8;

    private int zipLineLayer = (int)GameManager.GameObjectLayers.ZipLineLayer;
    private int sortingOrderStart = 1;

    // Start is called before the first frame update
    void Start()
    {
        setLayers();
    }

    private void setLayers()
    { 
        if(gameObject.layer >= (int)GameManager.GameObjectLayers.Background1)
        {
            //if the zipline is created in a layer that is at or above Background1 (the underwater scene / platform layer)
            //then make all objects layer Bg1WheelLineLayer (the underwater child level item layer)
            zipLineLayer = (int)GameManager.GameObjectLayers.Bg1WheelLineLayer;
        }
        else
        {
            zipLineLayer = (int)GameManager.GameObjectLayers.ZipLineLayer;
        }
    }

    /// <summary>
    /// Rebuilds the whole line. All existing children, flags included, are removed first. Does
    /// nothing while either anchor or the sprite is unset.
    /// </summary>
    public void GenerateZipLine(bool immediate)
    {
        Reload = false;

        if (RightAnchor == null || LeftAnchor == null || LineSprite == null)
        {
            return;
        }

        DestroyChildren(immediate);
        // Start does not run in the editor, so the layer is worked out here too.
        setLayers();

        // Rotation that turns each segment's local right axis so it points from the left anchor
        // toward the right anchor.
        float angleBetweenRadians = -(GameManager.VectorToAngle(RightAnchor.transform.position - LeftAnchor.transform.position, true) - 90) * Mathf.Deg2Rad;
        Vector3 startPoint = LeftAnchor.transform.position;

        // spriteLength is the longer side of the sprite and spriteThickness the shorter.
        // Subtracting the thickness below makes neighbouring segments overlap by that much. For
        // example, a 1.0 x 0.2 sprite gives a step of 0.8.
        float spriteLength = LineSprite.bounds.extents.x > LineSprite.bounds.extents.y ? LineSprite.bounds.extents.x * 2 : LineSprite.bounds.extents.y * 2;
        float spriteThickness = LineSprite.bounds.extents.x < LineSprite.bounds.extents.y ? LineSprite.bounds.extents.x * 2 : LineSprite.bounds.extents.y * 2;
        float lineSpriteSize = spriteLength;
        lineSpriteSize -= spriteThickness; //essentially assumes that the dim with the highest value is the length of the line segment

        float distance = Vector3.Distance(LeftAnchor.transform.position, RightAnchor.transform.position);
        // The cast truncates, so the links fall short of the gap, and fitSizeScale stretches them
        // to close it. For example, a distance of 10 with a step of 0.8 gives 12 links, a scale of
        // 10 / 9.6 ≈ 1.042 and a step of about 0.833.
        NumLinks = (int)(distance / lineSpriteSize);

        float fitSizeScale = distance / (NumLinks * lineSpriteSize);
        lineSpriteSize *= fitSizeScale;

        Vector3 eulerRotation = new Vector3(0, 0, (angleBetweenRadians * Mathf.Rad2Deg));
        JointAngleLimits2D hingeLimit = new JointAngleLimits2D() { min = -this.HingeAngleLimit, max = this.HingeAngleLimit};

        Rigidbody2D prevRb2d = LeftAnchor.GetComponent<Rigidbody2D>();
        for (int Loop = 0; Loop < NumLinks; Loop++)
        {
            var SegmentObj = new GameObject("line" + Loop.ToString());
            SegmentObj.transform.parent = this.gameObject.transform;
            // Only x is scaled, so each segment gets longer while its thickness stays the same.
            SegmentObj.transform.localScale = new Vector3(fitSizeScale, 1, 1);
            SegmentObj.layer = zipLineLayer;

            var spriteRenderer = SegmentObj.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = LineSprite;
            // Earlier segments get higher sorting orders, so each link draws over the link to its
            // right.
            spriteRenderer.sortingOrder = sortingOrderStart + (NumLinks + 2) - Loop;

            var rb2d = SegmentObj.AddComponent<Rigidbody2D>();
            rb2d.mass = LineMass;
            rb2d.collisionDetectionMode = CollisionDetectionMode2D.Continuous;

            var collider = SegmentObj.AddComponent<BoxCollider2D>();
            SegmentObj.transform.eulerAngles = eulerRotation; //because we're adding joints, we need to rotate now rather than later to not break the joints

            // Each segment is placed one scaled step further along the rotated right axis than the
            // one before, starting at the left anchor plus LineOffset.
            SegmentObj.transform.position = startPoint + LineOffset + (SegmentObj.transform.right * Loop) * lineSpriteSize;

            // A limit this close to zero welds the links rigidly instead of hinging them.
            if (HingeAngleLimit < 0.01f)
            {
                var fixedJoint2D = SegmentObj.AddComponent<FixedJoint2D>();
                fixedJoint2D.connectedBody = prevRb2d;
            }
            else
            {
                HingeJoint2D hingeJoint2D = SegmentObj.AddComponent<HingeJoint2D>();
                // Anchors are set by hand. On the first link connectedAnchor keeps its default
                // value, so that link joins the left anchor's body directly.
                hingeJoint2D.autoConfigureConnectedAnchor = false;
                hingeJoint2D.connectedBody = prevRb2d;

                if (Loop > 0) //connect to previous element
                {
                    // Pins this link's origin just short of the previous link's far end. A larger
                    // taughtness shortens every gap and pulls the line tighter.
                    hingeJoint2D.connectedAnchor = new Vector2(lineSpriteSize - this.taughtness, 0);
                }

                hingeJoint2D.anchor = new Vector2(0f, 0f);
                hingeJoint2D.useLimits = true;
                hingeJoint2D.limits = hingeLimit;
            }

            prevRb2d = rb2d;

            // The first link never gets a flag. Flags are taken from the list in order and wrap
            // around, and flagIndex carries over between rebuilds.
            if (Flags.Count > 0 && Loop > 0 && Loop % LinksBetweenFlags == 0)
            {
                var flagObj = Instantiate(Flags[flagIndex]);
                flagObj.transform.position = SegmentObj.transform.position + FlagOffset;
                flagObj.transform.parent = this.gameObject.transform;
                flagIndex++;

                if(flagIndex >= Flags.Count)
                {
                    flagIndex = 0;
                }

                var pinJoint2D = flagObj.AddComponent<HingeJoint2D>();
                pinJoint2D.connectedBody = rb2d;
                pinJoint2D.useLimits = true;
                pinJoint2D.limits = hingeLimit;
            }
        }

        // Closes the chain by hinging the last link to the right anchor, once the hinges an earlier
        // build left there are removed.
        foreach (HingeJoint2D oldHinge in RightAnchor.GetComponents<HingeJoint2D>())
        {
            if (immediate)
            {
                DestroyImmediate(oldHinge);
            }
            else
            {
                Destroy(oldHinge);
            }
        }
        HingeJoint2D hingeJoint2DAfter = RightAnchor.AddComponent<HingeJoint2D>();
        hingeJoint2DAfter.connectedBody = prevRb2d.GetComponent<Rigidbody2D>();
        hingeJoint2DAfter.useLimits = true;
        hingeJoint2DAfter.limits = hingeLimit;
    }

    void DestroyChildren(bool immediate)
    {
        // Runs backwards so the remaining child indices stay valid while children are destroyed.
        // The immediate form is needed outside play mode, where Destroy is not allowed.
        for (int i = this.gameObject.transform.childCount - 1; i >= 0; i--)
        {
            GameObject childGameObject = this.gameObject.transform.GetChild(i).gameObject;

            if (immediate)
            {
                DestroyImmediate(childGameObject);
            }
            else
            {
                Destroy(childGameObject);
            }
        }
    }
}

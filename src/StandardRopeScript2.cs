/*
 * Builds a hanging rope out of child sprite links, each with its own Rigidbody2D joined to the
 * body before it, starting from this object's own body. GenerateLinks does the work only while
 * Reload is true and clears that flag, so each rebuild needs Reload set again; Start sets it and
 * builds at once. The rope and wheel-line layers are chosen from this object's own layer before
 * each build. SetAngleLimits later changes the hinge limits on links that already exist, without
 * rebuilding them.
 */
using UnityEngine;

public class StandardRopeScript2 : MonoBehaviour
{
    /// <summary>
    /// Rebuild request consumed by GenerateLinks: a call does nothing unless this is true, and sets
    /// it back to false.
    /// </summary>
    public bool Reload;
    public Sprite Link;
    public string NameTag = "";
    public int NumLinks;
    public float LinkMass = 0.2f;
    public float LinkOrientation = 90f;
    public float RopeAngle = 270f;
    public float JointAngleLimits = 13;

    /// <summary>
    /// Defaults used when setLayers finds neither wheel layer.
    /// </summary>
    private int ropeLayer = (int)GameManager.GameObjectLayers.RopeLayer;
    private int wheelLineLayer = (int)GameManager.GameObjectLayers.WheelLineLayer;

    /// <summary>
    /// Base sorting order; each link's order is counted down from this plus NumLinks + 2.
    /// </summary>
    int sortingOrderStart = 101;

    void Start()
    {
        Reload = true;
        GenerateLinks(true);
    }

    // destroys all child objects
    void DestroyChildren(bool immediate)
    {
        // Counting down keeps the remaining child indices valid when DestroyImmediate removes a
        // child from the list at once.
        for (int i = gameObject.transform.childCount - 1; i >= 0; --i)
        {
            GameObject child = gameObject.transform.GetChild(i).gameObject;

            if (immediate)
            {
                DestroyImmediate(child);
            }
            else
            {
                Destroy(child);
            }
        }
    }

    /// <summary>
    /// Symmetric limits: a value of 13 allows each hinge to swing from -13 to +13 degrees. Links
    /// that were built with a fixed joint have no HingeJoint2D and are skipped.
    /// </summary>
    public void SetAngleLimits(float newAngleLimits)
    {
        JointAngleLimits = newAngleLimits;
        JointAngleLimits2D jointLimits = new JointAngleLimits2D();
        jointLimits.min = -JointAngleLimits;
        jointLimits.max = JointAngleLimits;

        for (int i = gameObject.transform.childCount - 1; i >= 0; --i)
        {
            GameObject child = gameObject.transform.GetChild(i).gameObject;

            // Matches the names GenerateLinks gives its links (NameTag + "link" + index).
            if (child.name.Contains("link"))
            {
                HingeJoint2D hingeJoint = child.GetComponent<HingeJoint2D>();
                if (hingeJoint != null)
                {
                    hingeJoint.limits = jointLimits;
                }
            }
        }
    }

    void setLayers()
    {
        // WheelLayer and Bg1WheelLayer each select their own rope and wheel-line layers; any other
        // layer keeps the previous values.
        if (gameObject.layer == (int)GameManager.GameObjectLayers.WheelLayer) //platfroms
        {
            ropeLayer = (int)GameManager.GameObjectLayers.RopeLayer; //rope
            wheelLineLayer = (int)GameManager.GameObjectLayers.WheelLineLayer;
        }
        else if (gameObject.layer == (int)GameManager.GameObjectLayers.Bg1WheelLayer)
        {
            ropeLayer = (int)GameManager.GameObjectLayers.Bg1RopeLayer;
            wheelLineLayer = (int)GameManager.GameObjectLayers.Bg1WheelLineLayer;
        }
    }

    public void GenerateLinks(bool immediate)
    {
        try
        {
            // Returns without building when the object's scene has no name or the check itself
            // throws.
            if (gameObject == null) { return; }
            if (string.IsNullOrEmpty(gameObject.scene.name)) { return; }
        }
        catch { return; }
        setLayers();
        if (!Reload)
        {
            return;
        }
        Reload = false;

        // Every child goes, not only earlier links.
        DestroyChildren(immediate);

        Vector3 orientation = new Vector3(0f, 0f, RopeAngle + LinkOrientation);

        JointAngleLimits2D jointLimits = new JointAngleLimits2D();
        jointLimits.min = -JointAngleLimits;
        jointLimits.max = JointAngleLimits;

        float linklength;
        float linkwidth;
        // The longer side of the sprite is taken as the link length and the shorter as its width,
        // so the sprite can face either way.
        if (Link.rect.height > Link.rect.width) { linklength = Link.rect.height; } else { linklength = Link.rect.width; }
        if (Link.rect.height > Link.rect.width) { linkwidth = Link.rect.width; } else { linkwidth = Link.rect.height; }
        // Gap from this body to the first link. For a 100x20 px sprite at 100 pixels per unit it
        // is 100/100 - 26/100 = 0.74.
        float distance = linklength / Link.pixelsPerUnit - (linkwidth + 6) / Link.pixelsPerUnit;


        float ropeAngleRad = RopeAngle * Mathf.Deg2Rad;
        Rigidbody2D parentRigidBody = GetComponent<Rigidbody2D>();
        // The top of the chain needs a body to join to, so one is added when this object has none.
        if (parentRigidBody == null) { parentRigidBody = gameObject.AddComponent<Rigidbody2D>(); }
        for (int k = 0; k < NumLinks; ++k)
        {

            //First, create a rope segment
            GameObject ropesegment = new GameObject(NameTag + "link" + k);
            ropesegment.transform.parent = gameObject.transform;
            ropesegment.layer = ropeLayer;
            SpriteRenderer renderer = ropesegment.AddComponent<SpriteRenderer>();
            renderer.sprite = Link;
            // Later links draw below earlier ones. With NumLinks = 5, link 0 gets 101 + 7 - 0 =
            // 108 and link 4 gets 104.
            renderer.sortingOrder = sortingOrderStart + (NumLinks + 2) - k;

            Rigidbody2D segmentRigidBody = ropesegment.AddComponent<Rigidbody2D>();
            segmentRigidBody.mass = LinkMass;
            // Places the link `distance` away from the previous body along RopeAngle. At 270
            // degrees cos is 0 and sin is -1, so each link hangs straight below the last.
            Vector2 NewRopePos = new Vector2((Mathf.Cos(ropeAngleRad) * distance) + parentRigidBody.transform.position.x, (Mathf.Sin(ropeAngleRad) * distance) + parentRigidBody.transform.position.y);
            ropesegment.transform.position = new Vector3(NewRopePos.x, NewRopePos.y, 0f);
            ropesegment.transform.eulerAngles = orientation;

            //Link first rope segment to the last node
            if (JointAngleLimits < 0.01f)
            {
                FixedJoint2D fixedJoint = ropesegment.AddComponent<FixedJoint2D>();
                fixedJoint.connectedBody = parentRigidBody;
            }
            else
            {
                HingeJoint2D segmentHingeJoint = ropesegment.AddComponent<HingeJoint2D>();
                segmentHingeJoint.connectedBody = parentRigidBody;
                // Anchor is half a link length back along the link's local x axis.
                segmentHingeJoint.anchor = new Vector2(-distance * 0.5f, 0f);
                segmentHingeJoint.useLimits = true;
                segmentHingeJoint.limits = jointLimits;
            }
            // The next link joins to this one, so the links form a chain rather than all hanging
            // from the root.
            parentRigidBody = segmentRigidBody;
            // For the 100x20 px sprite at 100 pixels per unit, every later gap is 1 - 0.03 = 0.97.
            distance = linklength / Link.pixelsPerUnit - (3) / Link.pixelsPerUnit; // -(3) is the part that squeezes them together to remove links between each joint

        }
    }
}

/*
 * Builds a hanging rope as children of this object, in edit mode as well as play. The rope has a
 * top knot at TopAnchor, NumLinks link bodies chained along RopeAngle, and a handle bar at the
 * end, each jointed to the body before it, with a chance to spawn a random cat at the bar.
 * GenerateLinks rebuilds only while Reload is set, after deleting children whose names start with
 * NameTag, except a handle bar with exactly one HandleBarCollision. CustomSleep freezes TopAnchor
 * and child bodies as static and CustomWake restores them; Update wakes the rope once a cat
 * connects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
public class StandardRopeScript : MonoBehaviour
{

    /// <summary>
    /// One-shot request: GenerateLinks does nothing unless it is true and then clears it, and Start
    /// sets it so every rope builds once.
    /// </summary>
    public bool Reload = false;
    /// <summary>
    /// Prefix of every generated child's name; DestroyChildren removes only children whose names
    /// start with it.
    /// </summary>
    public string NameTag = "";
    public GameObject topKnot;
    public bool TopKnotVisible = true;
    SpriteRenderer tKSprite;
    Rigidbody2D tKBody;
    CircleCollider2D tKCollider;
    public GameObject handleBar;
    SpriteRenderer handleBarSprite;
    HingeJoint2D handleBarHingeJoint;

    public Sprite TopKnot;
    public Vector3 TopKnotPosition;
    public bool TopKnotHasCollider = false;
    public bool TopKnotIsFixed = false;
    public Rigidbody2D TopAnchor;
    /// <summary>
    /// Read in Awake, before Start's CustomSleep forces TopAnchor static, so CustomWake can put
    /// back the body type set in the scene.
    /// </summary>
    private RigidbodyType2D topAnchorBodyType;
    public Sprite HandleBar;
    public bool HandleBarIsFixed = false;
    public bool HandleBarIsAnchored = false;
    public Vector3 HandleBarAnchorPosition;
    public HandleBarCollision.ObjectToFollow HandleBarCollision_ToFollow = HandleBarCollision.ObjectToFollow.none;
    public float HandleBarCollision_MaxOrthoAdjust = 0f;
    public float HandleBarCollision_MinOrthoAdjust = 0f;
    public AudioClip CatSnatch;
    public float LinkMass = 0.2f;
    public Sprite Link;
    public int NumLinks;
    public float RopeAngle = 270f;
    /// <summary>
    /// Degrees either side for each link hinge; below 0.01 the links get fixed joints instead and
    /// cannot bend.
    /// </summary>
    public float JointAngleLimits = 0.13f;
    int ropeLayer = (int)GameManager.GameObjectLayers.RopeLayer;
    int wheelLineLayer = (int)GameManager.GameObjectLayers.WheelLineLayer;
    /// <summary>
    /// Base drawing order: the handle bar gets this value, link i gets start + NumLinks + 2 - i,
    /// and the top knot gets start + NumLinks + 3. With NumLinks 5, the links run from 108 down to
    /// 104, the knot is 109 and the bar is 101.
    /// </summary>
    int sortingOrderStart = 101;
    private bool isCatConnected = false;
    private float timeCatConnectedToSceneEndRope = 0f;
    /// <summary>
    /// Set by the first full wake and never cleared here, so Update's cat-triggered wake happens
    /// only once.
    /// </summary>
    bool objectHasActivated = false;
    /// <summary>
    /// Compared as Random.value &lt;= odds, so 0.5 spawns a cat on about half of the rebuilds.
    /// </summary>
    public float OddsToSpawnCat = 0.5f;

    private Rigidbody2D handleBarBody;
    private BoxCollider2D handleBarCollider;
    private HandleBarCollision handleBarCollision;
    private FlingyCatsController flingyCatsController;

    private GameObject cameraFolder;
    /// <summary>
    /// Together with isAwake, this lets CustomSleep run on its first call but skip later calls
    /// while the rope is still asleep.
    /// </summary>
    private bool hasRunCustomSleep = false;
    /// <summary>
    /// If true before Start, the rope is not frozen at start.
    /// </summary>
    public bool isAwake = false;

    void Awake()
    {
        topAnchorBodyType = TopAnchor.bodyType;
    }

    // Start is called before the first frame update
    void Start()
    {
        cameraFolder = GameObject.Find("CameraFolder");
        Reload = true;

        GenerateLinks(true);

        if (!isAwake)
        {
            CustomSleep();
        }
    }

    private void DestroyChildren(bool immediate, List<GameObject> excluded)
    {
        // Iterates from the last child down, so an immediate destroy, which removes the child from
        // the list at once, does not shift the indices still to visit.
        for (int childIndex = (gameObject.transform.childCount - 1); childIndex >= 0; childIndex--)
        {
            GameObject childObject = gameObject.transform.GetChild(childIndex).gameObject;
            if (!excluded.Contains(childObject) && childObject.name.StartsWith(NameTag))
            {
                if (immediate)
                {
                    DestroyImmediate(childObject);
                } else
                {
                    Destroy(childObject);
                }
            }
        }
    }

    public void SetAngleLimits(float newAngleLimits)
    {
        JointAngleLimits = newAngleLimits;

        JointAngleLimits2D limits = new JointAngleLimits2D();
        limits.min = -JointAngleLimits;
        limits.max = JointAngleLimits;

        // Matches any child whose name contains "link", with or without NameTag. Links built with
        // fixed joints have no hinge and keep that joint, so this cannot make a rigid rope bend.
        // SetAngleLimits(5) gives each hinge -5 to 5.
        for (int childIndex = (gameObject.transform.childCount - 1); childIndex >= 0; childIndex--)
        {
            GameObject childObject = gameObject.transform.GetChild(childIndex).gameObject;
            if (childObject.name.Contains("link"))
            {
                HingeJoint2D linkHinge = childObject.GetComponent<HingeJoint2D>();
                if (linkHinge != null)
                {
                    linkHinge.limits = limits;
                }
            }
        }
    }

    /// <summary>
    /// Layer pairs follow the rope's own layer: WheelLayer gives RopeLayer/WheelLineLayer and
    /// Bg1WheelLayer gives Bg1RopeLayer/Bg1WheelLineLayer; other layers keep the previous values.
    /// </summary>
    private void setLayers()
    {
        if (gameObject.layer == (int)GameManager.GameObjectLayers.WheelLayer)
        {
            ropeLayer = (int)GameManager.GameObjectLayers.RopeLayer;
            wheelLineLayer = (int)GameManager.GameObjectLayers.WheelLineLayer;
            return;
        }
        if (gameObject.layer == (int)GameManager.GameObjectLayers.Bg1WheelLayer)
        {
            ropeLayer = (int)GameManager.GameObjectLayers.Bg1RopeLayer;
            wheelLineLayer = (int)GameManager.GameObjectLayers.Bg1WheelLineLayer;
            return;
        }
    }

    public void GenerateLinks(bool immediate)
    {
        // Skips building when the object is not in a named scene, or when the check itself throws;
        // either way Reload stays set for a later call.
        try
        {
            if (gameObject == null || string.IsNullOrEmpty(gameObject.scene.name))
                return;


        }
        catch
        {
            return;
        }

        // Layers are chosen before the Reload test, so they follow the object's layer even when no
        // rebuild happens.
        setLayers();

        if (!Reload)
        {
            return;
        }
        Reload = false;

        List<GameObject> excludedObjects = new List<GameObject>();
        if (handleBar == null)
        {
            handleBar = GameManager.getDescendant(gameObject, "handleBar");
        }
        if (handleBar != null)
        {
            // A bar with exactly one HandleBarCollision survives the rebuild, and its current
            // world position becomes HandleBarAnchorPosition, replacing any inspector value; any
            // other bar is dropped from the field and rebuilt.
            if (handleBar.GetComponents<HandleBarCollision>().Length == 1)
            {
                excludedObjects.Add(handleBar);
                HandleBarAnchorPosition = handleBar.transform.position;
            }
            else
            {
                handleBar = null;
            }
        }
        DestroyChildren(immediate, excludedObjects);

        // A top knot removed by an immediate DestroyChildren compares equal to null and is
        // rebuilt; a live one is reused and must already have a SpriteRenderer, Rigidbody2D and
        // CircleCollider2D.
        if (topKnot == null)
        {
            topKnot = new GameObject(NameTag + "topKnot");
            topKnot.transform.parent = gameObject.transform;
            tKSprite = topKnot.AddComponent<SpriteRenderer>();
            tKSprite.sprite = TopKnot;
            tKSprite.sortingOrder = sortingOrderStart + NumLinks + 3;

            tKBody = topKnot.AddComponent<Rigidbody2D>();

            tKBody.mass = 1;

            tKCollider = topKnot.AddComponent<CircleCollider2D>();

            topKnot.layer = wheelLineLayer;
        }
        else
        {
            tKSprite = topKnot.GetComponent<SpriteRenderer>();
            tKSprite.sprite = TopKnot;
            tKSprite.sortingOrder = sortingOrderStart + NumLinks + 3;

            tKBody = topKnot.GetComponent<Rigidbody2D>();
            tKCollider = topKnot.GetComponent<CircleCollider2D>();

            topKnot.layer = wheelLineLayer;
        }
        // Sprites turn by RopeAngle + 90 so that their height runs along the rope: the default 270
        // gives 360, an upright sprite on a rope hanging straight down.
        Vector3 angles = new Vector3(0.0f, 0.0f, RopeAngle + 90);

        topKnot.transform.position = new Vector3(TopAnchor.position.x, TopAnchor.position.y, 0.0f) + TopKnotPosition;
        topKnot.transform.eulerAngles = angles;
        tKSprite.enabled = TopKnotVisible;
        tKCollider.enabled = TopKnotHasCollider;

        JointAngleLimits2D limits = new JointAngleLimits2D();
        limits.min = -JointAngleLimits;
        limits.max = JointAngleLimits;
        Rigidbody2D prev_body = tKBody;
        // First centre-to-centre gap, from the top knot to link 0: half of each sprite's height in
        // world units, less a 3-pixel overlap. A 64-pixel link and a 32-pixel knot at 100 pixels
        // per unit give 0.32 + 0.16 - 0.03 = 0.45.
        float step_length = ((Link.rect.height / Link.pixelsPerUnit) * 0.5f)
            + ((TopKnot.rect.height / TopKnot.pixelsPerUnit) * 0.5f)
            - (3f/Link.pixelsPerUnit);
        Vector2 newBodyPos;
        float rope_angle_rad = RopeAngle * Mathf.Deg2Rad;
        for (int i = 0; i < NumLinks; i++)
        {
            GameObject linkObject = new GameObject(NameTag + "link" + i.ToString());
            linkObject.transform.parent = gameObject.transform;
            linkObject.layer = ropeLayer;
            SpriteRenderer newSprite = linkObject.AddComponent<SpriteRenderer>();
            newSprite.sprite = Link;
            newSprite.sortingOrder = sortingOrderStart + (NumLinks + 2) - i;
            Rigidbody2D newBody = linkObject.AddComponent<Rigidbody2D>();
            newBody.mass = LinkMass;

            // Each link sits step_length from the previous body along the rope direction; at 270
            // degrees the cosine is about 0 and the sine is -1, so the link goes straight down.
            newBodyPos = new Vector2((Mathf.Cos(rope_angle_rad) * step_length) + prev_body.transform.position.x, (Mathf.Sin(rope_angle_rad) * step_length) + prev_body.transform.position.y);
            linkObject.transform.position = new Vector3(newBodyPos.x, newBodyPos.y, 0.0f);
            linkObject.transform.eulerAngles = angles;
            if (JointAngleLimits < 0.01f)
            {
                FixedJoint2D newFixedJoint = linkObject.AddComponent<FixedJoint2D>();
                newFixedJoint.connectedBody = prev_body;
            }
            else
            {
                HingeJoint2D newJoint = linkObject.AddComponent<HingeJoint2D>();
                newJoint.connectedBody = prev_body;
                newJoint.useLimits = true;
                newJoint.limits = limits;
            }

            // Each new link becomes the body the next one joins, so after the loop prev_body is
            // the last link, or the top knot when NumLinks is 0.
            prev_body = newBody;

            // Gaps between links are one full link height less the overlap: 0.64 - 0.03 = 0.61 in
            // the example above.
            step_length = (Link.rect.height / Link.pixelsPerUnit)
                - (3f/Link.pixelsPerUnit);
        }

        // The last gap, from the final link to the bar, uses half of each height, again less the
        // overlap.
        step_length = ((HandleBar.rect.height / HandleBar.pixelsPerUnit)
            * 0.5f)
            + ((Link.rect.height / Link.pixelsPerUnit)
            * 0.5f)
            - (3f/Link.pixelsPerUnit);

        if (handleBar == null)
        {
            handleBar = new GameObject(NameTag + "handleBar");
        }
        handleBar.transform.parent = gameObject.transform;
        handleBar.layer = ropeLayer;
        handleBarSprite = handleBar.GetComponent<SpriteRenderer>();
        if (handleBarSprite == null)
        {
            handleBarSprite = handleBar.AddComponent<SpriteRenderer>();
        }
        handleBarSprite.sprite = HandleBar;
        handleBarSprite.sortingOrder = sortingOrderStart;

        handleBarBody = handleBar.GetComponent<Rigidbody2D>();
        if (handleBarBody == null)
        {
            handleBarBody = handleBar.AddComponent<Rigidbody2D>();
        }
        newBodyPos = new Vector2((Mathf.Cos(rope_angle_rad) * step_length) + prev_body.transform.position.x, (Mathf.Sin(rope_angle_rad) * step_length) + prev_body.transform.position.y);
        handleBar.transform.position = new Vector3(newBodyPos.x, newBodyPos.y, 0.0f);
        handleBar.transform.eulerAngles = angles;

        handleBarCollider = handleBar.GetComponent<BoxCollider2D>();
        if (handleBarCollider == null)
        {
            handleBarCollider = handleBar.AddComponent<BoxCollider2D>();
        }
        AudioSource newAudioSource = handleBar.GetComponent<AudioSource>();
        if (newAudioSource == null)
        {
            newAudioSource = handleBar.AddComponent<AudioSource>();
        }

        handleBarCollision = handleBar.GetComponent<HandleBarCollision>();
        if (handleBarCollision == null)
        {
            handleBarCollision = handleBar.AddComponent<HandleBarCollision>();
        }
        // These settings are pushed to the collision script on every rebuild, overwriting values
        // set on the bar itself.
        handleBarCollision.ToFollow = HandleBarCollision_ToFollow;
        handleBarCollision.MinOrthoAdjust = HandleBarCollision_MinOrthoAdjust;
        handleBarCollision.MaxOrthoAdjust = HandleBarCollision_MaxOrthoAdjust;
        handleBarCollision.catSnatch = CatSnatch;
        handleBarCollision.Anchor = gameObject;

        // With a WheelController present, the top knot is handed over as its axle and gets no
        // joint to TopAnchor here.
        WheelController wheelController = gameObject.GetComponent<WheelController>();
        if (wheelController != null)
        {
            wheelController.SetAxle(topKnot);
        }
        else
        {
            if (TopKnotIsFixed)
            {
                FixedJoint2D topKnotJoint = topKnot.AddComponent<FixedJoint2D>();
                topKnotJoint.connectedBody = TopAnchor;
            }
            else
            {
                HingeJoint2D topKnotHinge = topKnot.AddComponent<HingeJoint2D>();
                topKnotHinge.connectedBody = TopAnchor;
                topKnotHinge.useLimits = false;
            }
        }
        
        handleBarHingeJoint = handleBar.GetComponent<HingeJoint2D>();
        if (HandleBarIsFixed)
        {
            if (handleBarHingeJoint != null)
            {
                // Destroy is deferred, so the old hinge stays on the bar until the end of this
                // frame; the editor refuses it, so there it goes at once.
                if (immediate)
                {
                    DestroyImmediate(handleBarHingeJoint);
                } else
                {
                    Destroy(handleBarHingeJoint);
                }
            }
            // A kept handle bar keeps its fixed joint, hooked onto the new last link.
            FixedJoint2D newFixedJoint = handleBar.GetComponent<FixedJoint2D>();
            if (newFixedJoint == null)
            {
                newFixedJoint = handleBar.AddComponent<FixedJoint2D>();
            }
            newFixedJoint.connectedBody = prev_body;
        }
        else
        {

            if (handleBarHingeJoint == null)
            {
                handleBarHingeJoint = handleBar.AddComponent<HingeJoint2D>();
            }
            handleBarHingeJoint.autoConfigureConnectedAnchor = true;
            handleBarHingeJoint.connectedBody = prev_body;
            handleBarHingeJoint.useLimits = true;
            // The limits struct was copied into each link hinge when assigned, so widening it to 8
            // degrees here changes only the bar's hinge.
            limits.min = -8f;
            limits.max = 8f;
            handleBarHingeJoint.limits = limits;

            if (HandleBarIsAnchored)
            {
                // An anchored bar is put back at HandleBarAnchorPosition rather than at the rope's
                // end, and its connected anchor is no longer recalculated automatically.
                handleBarHingeJoint.autoConfigureConnectedAnchor = false;
                handleBar.transform.position = HandleBarAnchorPosition;
            }
        }

        if (flingyCatsController == null)
        {
            flingyCatsController = FindObjectOfType<FlingyCatsController>();
        }
        if (flingyCatsController != null && UnityEngine.Random.value <= OddsToSpawnCat) {
            int catIndex = -1;
            // Up to five random picks look for a cat not excluded from random spawning; the first
            // such pick spawns one cat and ends the loop, and five excluded picks spawn none.
            for (int i = 0; i < 5; i++)
            {
                catIndex = UnityEngine.Random.Range(0, flingyCatsController.AllCatObjects.Count);
                if (!flingyCatsController.AllCatObjects[catIndex].ExcludeFromRandomSpawn)
                {
                    GameObject newObject = Instantiate(flingyCatsController.CatPrefab, handleBar.transform.position, Quaternion.identity);
                    CatControllerScript newCatControllerScript = newObject.GetComponent<CatControllerScript>();
                    newCatControllerScript.catObject = flingyCatsController.AllCatObjects[catIndex];
                    List<CatShirt> matchedShirts = flingyCatsController.AllCatShirts.Where(entry => (entry.Gender == Gender.Neutral || entry.Gender == newCatControllerScript.catObject.Gender)).ToList();
                    // Int Range excludes its top, so -1 to Count gives Count + 1 equal outcomes,
                    // with -1 meaning no shirt: 3 matching shirts leave a 1 in 4 chance of none.
                    catIndex = UnityEngine.Random.Range(-1, matchedShirts.Count);
                    if (catIndex >= 0)
                    {
                        newCatControllerScript.catShirt = matchedShirts[catIndex];
                    }
                    List<CatHat> matchedHats = flingyCatsController.AllCatHats.Where(entry => (entry.Gender == Gender.Neutral || entry.Gender == newCatControllerScript.catObject.Gender)).ToList();
                    catIndex = UnityEngine.Random.Range(-1, matchedHats.Count);
                    // Both paths end the loop; -1 leaves the cat without a hat.
                    if (catIndex < 0)
                    {
                        break;
                    }
                    newCatControllerScript.catHat = matchedHats[catIndex];
                    break;
                }
            }
        }

    }

    public void SetIsCatConnected(bool val)
    {
        isCatConnected = val;
        // The collider follows the connection only when the rope is set up with a top knot
        // collider.
        if (TopKnotHasCollider)
        {
            tKCollider.enabled = val;
        }
    }

    public void CustomSleep()
    {
        // The first call always runs; later calls run only if the rope has been woken since.
        if (!isAwake && hasRunCustomSleep)
        {
            return;
        }
        isAwake = false;
        hasRunCustomSleep = true;
        TopAnchor.bodyType = RigidbodyType2D.Static;
        // The knot collider goes off even when TopKnotHasCollider is set, and CustomWake does not
        // turn it back on.
        tKCollider.enabled = false;
        for (int childIndex = (gameObject.transform.childCount - 1); childIndex >= 0; childIndex--)
        {
            GameObject childObject = gameObject.transform.GetChild(childIndex).gameObject;
            Rigidbody2D childRigidbody = childObject.GetComponent<Rigidbody2D>();
            if (childRigidbody != null)
            {
                childRigidbody.bodyType = RigidbodyType2D.Static;
            }
        }
    }

    public void CustomWake()
    {
        // An already awake rope only re-applies the cat-connected state: an anchored handle bar
        // turns dynamic and the top knot moves onto the rope layer.
        if (isAwake)
        {
            if (isCatConnected)
            {
                if (HandleBarIsAnchored)
                {
                    handleBarBody.bodyType = RigidbodyType2D.Dynamic;
                }
                topKnot.layer = ropeLayer;
            }
            return;
        }
        isAwake = true;
        objectHasActivated = true;
        TopAnchor.bodyType = topAnchorBodyType;
        for (int childIndex = (gameObject.transform.childCount - 1); childIndex >= 0; childIndex--)
        {
            GameObject childObject = gameObject.transform.GetChild(childIndex).gameObject;
            Rigidbody2D childRigidbody = childObject.GetComponent<Rigidbody2D>();
            if (childRigidbody != null)
            {
                // An anchored handle bar stays static on wake, holding the rope's end in place
                // until a cat connects.
                if (HandleBarIsAnchored && childRigidbody.Equals(handleBarBody))
                {
                    childRigidbody.bodyType = RigidbodyType2D.Static;
                    continue;
                }
                childRigidbody.bodyType = RigidbodyType2D.Dynamic;
            }
        }
    }

    private void Update()
    {
        // A sleeping rope is woken the first time a cat connects; once objectHasActivated is set,
        // a rope put back to sleep is not woken again by this check.
        if (isCatConnected && !objectHasActivated)
        {
            CustomWake();
        }

        // Once awake, this re-applies the cat-connected state every frame; an asleep rope waits
        // for a cat to connect.
        if (isAwake)
        {
            CustomWake();
        }
    }

}

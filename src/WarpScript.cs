/*
 * Plays a warp effect: the listed objects are gathered under a temporary parent at their average
 * position, which shrinks and spins away (WarpSpeed < 0) or grows back in (WarpSpeed > 0). Start
 * optionally turns their bodies static, remembering each original body type, and builds a black
 * hole sprite and a field of random stars. Update waits a quarter of totalWarpTime, then scales
 * and rotates the parent until its x scale passes 0 or 1. It then unparents the objects and either
 * loads the transition scene (shrinking) or restores the saved body types (growing). The black
 * hole grows, shrinks and is destroyed on its own schedule, while the stars spiral one way or the
 * other depending on the sign of WarpSpeed.
 */
using System.Collections.Generic;
using UnityEngine;

public class WarpScript : MonoBehaviour
{
    public List<GameObject> ObjectsToWarp = new List<GameObject>();
    /// <summary>
    /// Scale change per second for the warp parent. The sign picks the direction: -1 shrinks a
    /// parent at scale 1 to zero in about one second.
    /// </summary>
    public float WarpSpeed = -1;
    /// <summary>
    /// Degrees added to the parent's z rotation each second.
    /// </summary>
    public float WarpRotationSpeed = 1;
    public bool GoToTransitionScene = true;
    /// <summary>
    /// Scale the warp parent starts at. A growing warp ends once its x scale reaches 1.
    /// </summary>
    public Vector3 StartScale = new Vector3(1,1,1);
    public bool MakeBodiesStaticWhileWarping = true;
    /// <summary>
    /// Original body type of each body made static in Start, written back when a growing warp ends.
    /// </summary>
    Dictionary<Rigidbody2D, RigidbodyType2D> rigidBodyTypes = new Dictionary<Rigidbody2D, RigidbodyType2D>();

    GameObject theParent;
    public Sprite BlackHoleSprite;
    GameObject blackHole;
    SpriteRenderer blackHoleSpriteRenderer;
    public Sprite WhitePixelSprite;
    public int NumStars = 100;
    List<GameObject> stars = new List<GameObject>();
    /// <summary>
    /// Three times the black hole sprite's half-size, used as the area the stars spawn in and drift
    /// within.
    /// </summary>
    Vector3 blackHoleBounds;
    /// <summary>
    /// Length of the warp in seconds; the parent and black hole phases are fractions and multiples
    /// of it.
    /// </summary>
    float totalWarpTime;
    float startTime;

    GameObject starParent;

    AudioSource audioSource;
    public AudioClip SuckSound;


    // Start is called before the first frame update
    void Start()
    {
        if (ObjectsToWarp.Count > 0)
        {
            if (MakeBodiesStaticWhileWarping)
            {
                changeAllRigidBodyTypes(RigidbodyType2D.Static);
            }


            theParent = new GameObject("warpParent");
            GameObject cat = null;
            // Sums the positions to average next. A Player-tagged object uses its descendant named
            // Cat_body when found; the else branch resets cat so one player's body never counts
            // for the next object.
            foreach (GameObject g in ObjectsToWarp)
            {
                if (g.tag == "Player")
                {
                    cat = GameManager.getDescendant(g, "Cat_body");
                }
                else
                {
                    cat = null;
                }
                if (cat != null)
                {
                    theParent.transform.position += cat.transform.position;
                }
                else
                {
                    theParent.transform.position += g.transform.position;
                }

            }
            // Divides the sum by the count: objects at (0,0) and (2,4) put the parent at (1,2).
            theParent.transform.position *= 1f / ObjectsToWarp.Count;

            // Parenting happens after the parent is placed, so scaling and rotating the parent
            // pulls the objects in around their shared centre.
            foreach (GameObject g in ObjectsToWarp)
            {
                g.transform.parent = theParent.transform;
            }
            theParent.transform.localScale = StartScale;
        }

        if (BlackHoleSprite != null)
        {
            blackHole = new GameObject("blackHole");
            blackHoleSpriteRenderer = blackHole.AddComponent<SpriteRenderer>();
            blackHoleSpriteRenderer.sprite = BlackHoleSprite;
            blackHoleSpriteRenderer.sortingLayerName = "BehindWheelLayer";
            // Taken while the sprite is still at its original scale; after it is set to zero
            // below, its bounds would have no size.
            blackHoleBounds = blackHoleSpriteRenderer.bounds.extents * 3;

            if (theParent != null) { blackHole.transform.position = theParent.transform.position; }

            if (WhitePixelSprite != null)
            {
                starParent = new GameObject("stars");
                starParent.transform.position = blackHole.transform.position;

                for (int i = 0; i < NumStars; ++i)
                {
                    GameObject star = new GameObject("star" + i);
                    star.transform.parent = starParent.transform;
                    star.transform.localScale = new Vector3(2f, 2f, 1f);
                    SpriteRenderer renderer = star.AddComponent<SpriteRenderer>();
                    renderer.sprite = WhitePixelSprite;
                    renderer.sortingLayerName = "BehindWheelLayer";
                    renderer.sortingOrder = 1;
                    // Red 0 to 0.5, no green, blue 0.5 to 1, so every star is a blue-to-purple
                    // shade.
                    renderer.color = new Color(Random.Range(0f, .5f), 0f, Random.Range(.5f, 1f));
                    star.transform.localPosition = new Vector3(Random.Range(-blackHoleBounds.x, blackHoleBounds.x), Random.Range(-blackHoleBounds.y, blackHoleBounds.y));
                    stars.Add(star);
                }
            }

            blackHole.transform.localScale = new Vector3(0f, 0f, 1f); //Don't use blackHoleBounds, it's too big :o
        }

        totalWarpTime = 1f;
        // Update compares against this with a strict greater-than, so nothing moves in the frame
        // Start runs.
        startTime = Time.time;

        audioSource = GetComponent<AudioSource>();
        // Needs an AudioSource on this same object.
        audioSource.PlayOneShot(SuckSound);
    }

    /// <summary>
    /// Walks the same objects as changeAllRigidBodyTypes. Rigidbody2D components are made static
    /// rather than disabled. Any other Behaviour is turned off, while components that are not
    /// Behaviours are left alone. The type tests match exact types only.
    /// </summary>
    void disableComponentsExceptSpriteRenderers()
    {
        foreach (GameObject g in ObjectsToWarp)
        {
            foreach (GameObject child in GameManager.GetSelfAndAllChildren(g, true))
            {
                foreach (Component comp in child.GetComponents<Component>())
                {
                    if (comp.GetType() != typeof(SpriteRenderer))
                    {
                        if (comp.GetType() == typeof(Rigidbody2D))
                        {
                            (comp as Rigidbody2D).bodyType = RigidbodyType2D.Static;
                        }
                        else
                        {
                            Behaviour behaviour = comp as Behaviour;
                            if (behaviour != null)
                            {
                                behaviour.enabled = false;
                            }
                        }

                    }
                }

            }
        }
    }

    /// <summary>
    /// Stores each body's current type before overwriting it, so the values can be written back
    /// later.
    /// </summary>
    void changeAllRigidBodyTypes(RigidbodyType2D rigidbodyType2D)
    {
        foreach (GameObject g in ObjectsToWarp)
        {
            foreach (GameObject child in GameManager.GetSelfAndAllChildren(g, true))
            {
                Rigidbody2D rigidbody2D = child.GetComponent<Rigidbody2D>();
                if (rigidbody2D != null)
                {
                    rigidBodyTypes.Add(rigidbody2D, rigidbody2D.bodyType);
                    rigidbody2D.bodyType = rigidbodyType2D;
                }
            }
        }
    }

    void removeObjectsFromTempParent()
    {
        List<GameObject> objs = GameManager.GetSelfAndAllChildren(theParent, false);
        foreach (GameObject g in objs)
        {
            // Unparenting first keeps these objects alive when the parent is destroyed, since
            // destroying a GameObject also destroys its children.
            g.transform.parent = null;
        }
        Destroy(theParent);
        theParent = null;
    }





    void Update()
    {
        if (Time.time > startTime)
        {
            float timer = Time.time - startTime;
            // The parent holds still for the first quarter of totalWarpTime (0.25 s) while the
            // black hole opens.
            if (theParent != null && timer > totalWarpTime * .25f)
            {
                float warpMultiplier = WarpSpeed * Time.deltaTime;
                theParent.transform.localScale += new Vector3(warpMultiplier, warpMultiplier);
                float warpRotation = WarpRotationSpeed * Time.deltaTime;
                theParent.transform.rotation = Quaternion.Euler(0f,0f, theParent.transform.rotation.eulerAngles.z + warpRotation);

                Vector3 scale = theParent.transform.localScale;
                // A shrinking warp ends once x scale reaches zero; after that theParent is null,
                // so this block stops running.
                if (WarpSpeed < 0 && scale.x <= 0)
                {
                    removeObjectsFromTempParent();
                    if (GoToTransitionScene)
                    {
                        GameManager.levelState = GameManager.LevelState.Playing;
                        GameManager.LoadScene(GameManager.GameScenes.TransitionScene);
                    }
                }
                else if (WarpSpeed > 0 && scale.x >= 1)
                {
                    removeObjectsFromTempParent();
                    if (MakeBodiesStaticWhileWarping)
                    {
                        foreach (KeyValuePair<Rigidbody2D, RigidbodyType2D> kvp in rigidBodyTypes)
                        {
                            kvp.Key.bodyType = kvp.Value;
                        }
                    }
                }
                
            }

            if (blackHole != null) // control the black hole
            {
                if (timer < totalWarpTime * 1.25f) //control how long the effect lasts.
                {

                    // Opens for the first eighth of the warp at 24 times |WarpSpeed| per second.
                    // With WarpSpeed = -1 that is 24 × 0.125 = 3 in scale.
                    if (timer < totalWarpTime * .125f) //expand
                    {
                        float blackHoleStart = Mathf.Abs(WarpSpeed) * 24 * Time.deltaTime;
                        blackHole.transform.localScale += new Vector3(blackHoleStart, blackHoleStart);
                    }
                    else if (timer > totalWarpTime * 1.125f) //shrink
                    {
                        float blackHoleEnd = -Mathf.Abs(WarpSpeed) * Time.deltaTime * 24;
                        blackHole.transform.localScale += new Vector3(blackHoleEnd, blackHoleEnd);
                        // Without a white pixel sprite there is no star parent to shrink.
                        if (starParent != null) { starParent.transform.localScale += new Vector3(blackHoleEnd * 24, blackHoleEnd * 24); }
                        if (starParent != null && starParent.transform.localScale.x < 0)
                        {
                            starParent.transform.localScale = Vector3.zero;
                        }
                    }

                    // The factor (timer × 2 - totalWarpTime) is -1 at the start, 0 at timer 0.5
                    // and +0.5 at 1.25, so the spin slows, stops and turns the other way halfway
                    // through.
                    blackHole.transform.Rotate(new Vector3(0, 0, Time.deltaTime * -WarpRotationSpeed * .8f * ((timer*2)-totalWarpTime)));
                }
                else //destroy it
                {
                    Destroy(blackHole);
                    blackHole = null;
                    // Emptying the list also stops the star loops below, which run over it every
                    // frame.
                    stars.Clear(); //garbage collect is okay afterward.
                    Destroy(starParent);
                    starParent = null;
                }
            }
        }

        if (WarpSpeed > 0) //fractal effect to have the stars implode
        {
            foreach (GameObject g in stars)
            {
                float starDis = Vector3.Distance(g.transform.position, starParent.transform.position);
                // Stars that drift past the black hole's x extent respawn within the inner 40% of
                // the area.
                if (starDis > blackHoleBounds.x)
                {
                    g.transform.localPosition = new Vector3(Random.Range(-blackHoleBounds.x, blackHoleBounds.x) * .4f, Random.Range(-blackHoleBounds.y, blackHoleBounds.y) * .4f);
                }
                // Moves each star toward twice its own local position, so it is pushed outward
                // from the centre by up to 4 units per second.
                g.transform.localPosition = Vector3.MoveTowards(g.transform.localPosition, g.transform.localPosition * 2, Time.deltaTime * 4);

                //rotate
                float radians = (Mathf.PI / 180f) * Time.deltaTime * starDis * -360f;
                Vector3 pos = g.transform.localPosition;
                pos = new Vector3(pos.x * Mathf.Cos(radians) - pos.y * Mathf.Sin(radians), pos.x * Mathf.Sin(radians) + pos.y * Mathf.Cos(radians));
                g.transform.localPosition = pos;

                // Stars get smaller as they move away from the centre.
                g.transform.localScale = new Vector3(blackHoleBounds.x * 2 - starDis, blackHoleBounds.y * 2 - starDis, 1f);
            }
        }
        else //fractal effect to have the stars explode
        {
            foreach (GameObject g in stars)
            {
                float starDis = Vector3.Distance(g.transform.position, starParent.transform.position);
                if (starDis < .1f)
                {
                    // Stars that reach the centre respawn. On each axis the outer limit is drawn
                    // from each side's outer 40%, and the position is then chosen between those
                    // two limits.
                    g.transform.localPosition = new Vector3(Random.Range(Random.Range(-blackHoleBounds.x, -blackHoleBounds.x * .6f), Random.Range(blackHoleBounds.x * .6f, blackHoleBounds.x)), Random.Range(Random.Range(-blackHoleBounds.y, -blackHoleBounds.y * .6f), Random.Range(blackHoleBounds.y * .6f, blackHoleBounds.y)));
                }
                // Pulled toward the centre in world space at up to 4 units per second.
                g.transform.position = Vector3.MoveTowards(g.transform.position, starParent.transform.position, Time.deltaTime * 4);

                //rotate
                float radians = (Mathf.PI / 180f) * Time.deltaTime * starDis * 360f;
                Vector3 pos = g.transform.localPosition;
                pos = new Vector3(pos.x * Mathf.Cos(radians) - pos.y * Mathf.Sin(radians), pos.x * Mathf.Sin(radians) + pos.y * Mathf.Cos(radians));
                g.transform.localPosition = pos;

                g.transform.localScale = new Vector3(blackHoleBounds.x * 2 - starDis, blackHoleBounds.y * 2 - starDis, 1f);
            }
        }
    }
}

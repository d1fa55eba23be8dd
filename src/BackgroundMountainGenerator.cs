/*
 * Builds a random mountain outline on the attached SpriteShapeController's spline, then scatters
 * decoration sprites along its top edge. When Regenerate is set, GenerateMountain rebuilds every
 * spline point and tangent, sets DrawTopSprites and makes sure an EdgeCollider2D exists. Update,
 * which also runs in the editor because of ExecuteAlways, waits until that collider has more than
 * two points. It then linecasts down onto the collider at random x positions, places the sprites
 * at the hit points and destroys the collider. Both stages call initializePrivateVars first,
 * because they read the cached controller and the half-size bounds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;

[ExecuteAlways]
public class BackgroundMountainGenerator : MonoBehaviour {
    /// <summary>
    /// Number of spline points up to the end cap: the start cap sits at indices 0-1, random points
    /// fill 2 to NumNodes-1, and the end cap sits at NumNodes and NumNodes+1, giving NumNodes+2
    /// points in all.
    /// </summary>
    public int NumNodes = 100;
    public Vector3 Size = new Vector3(500, 300, 0);
    /// <summary>
    /// Depth of the first and last points below bottomY, which close the shape under its outer
    /// ends.
    /// </summary>
    public float baseHeight = 5;
    public int NumPeaks = 5;
    /// <summary>
    /// Chance per node of bumping the band counter by one, which flips the climb or descent
    /// direction for that node only.
    /// </summary>
    public float flukePercent = 0.1f;
    public float wiggleRoomPercent = 0.001f;
    public float tangentMax = 1;

    /// <summary>
    /// One-shot trigger: GenerateMountain touches the spline only while this is true, and clears it
    /// before rebuilding.
    /// </summary>
    public bool Regenerate = false;

    public bool DrawTopSprites = false;
    public Sprite TopSprite1;
    public Sprite TopSprite2;
    public Sprite TopSprite3;
    public int MinTopSprites = 1;
    public int MaxTopSprites = 100;
    /// <summary>
    /// Rebuilt by setUpTopSprites from the non-null TopSprite slots; Update picks one of these at
    /// random for each sprite it places.
    /// </summary>
    public List<Sprite> TopSprites;
    /// <summary>
    /// Local x positions between leftX and rightX where Update tries to place top sprites.
    /// </summary>
    public List<float> TopSpriteXLocations;
    /// <summary>
    /// Spawned top sprites get this name, and setUpTopSprites finds and destroys them by it on the
    /// next pass.
    /// </summary>
    public string TopSpriteGameObjectName = "TOP_SPRITE";

    SpriteShapeController spriteShapeController;

    /// <summary>
    /// Half-size bounds in local space, centred on the object: with Size (500, 300) they are topY
    /// 150, bottomY -150, leftX -250, rightX 250.
    /// </summary>
    float topY;
    float bottomY;
    float leftX;
    float rightX;


    void initializePrivateVars() {
        spriteShapeController = GetComponent<SpriteShapeController>();

        topY = Size.y * 0.5f;
        bottomY = -Size.y * 0.5f;
        leftX = -Size.x * 0.5f;
        rightX = Size.x * 0.5f;
    }


    public void GenerateMountain() {
        if (Regenerate) {
            Regenerate = false;

            initializePrivateVars();

            Spline spline = spriteShapeController.spline;
            int count = spline.GetPointCount();

            // let's get rid of all the points in the spline
            spline.Clear();

            // set up our start and end points
            Vector3 prevPoint = new Vector3(leftX, bottomY, 0);
            spline.InsertPointAt(0, new Vector3(prevPoint.x, prevPoint.y - baseHeight, 0));
            spline.InsertPointAt(1, prevPoint);

            // now randomize our mountain by putting in our "peaks and valleys"

            // for now, we're going to **ASSUME** that NumPeaks is an even number (we could account for and allow odd numbers later)
            Vector3 sizePerPeak = Size / NumNodes * 2 * (1f + wiggleRoomPercent);
            // Per-step ranges: x advances by Random.Range(changeMin.x, sizePerPeak.x) and y moves
            // by Random.Range(changeMin.y, sizePerPeak.y) in the current direction. With Size
            // 500x300, 100 nodes, 5 peaks and 0.001 wiggle, that is x in about -0.01..10.01 and y
            // in about -0.06..60.06, so a step can go slightly backwards.
            sizePerPeak.y *= NumPeaks * 2;
            Vector3 changeMin = -Size / NumNodes * 2 * wiggleRoomPercent;
            changeMin.y *= NumPeaks * 2;

            int iterations = 1;
            for (int i = 2; i < NumNodes; i++) {
                // Integer division splits the nodes into NumPeaks*2 equal bands, and even bands
                // climb while odd bands descend. With 100 nodes and 5 peaks each band is 10 nodes:
                // i 2..9 gives 0 (climb) and i 10..19 gives 1 (descend).
                iterations = i / (NumNodes / (NumPeaks * 2));
                if (Random.value < flukePercent) {
                    // skip an iteration!
                    iterations++;
                }

                float newY = prevPoint.y;
                // Climbs are clamped at topY and descents at bottomY, so peaks and valleys flatten
                // at the bounds.
                if (iterations % 2 == 0) {
                    newY += Random.Range(changeMin.y, sizePerPeak.y);
                    if (newY > topY) {
                        newY = topY;
                    }
                } else {
                    newY -= Random.Range(changeMin.y, sizePerPeak.y);
                    if (newY < bottomY) {
                        newY = bottomY;
                    }
                }

                // x is not clamped; the end cap at rightX is added wherever the last random point
                // lands.
                float newX = prevPoint.x + Random.Range(changeMin.x, sizePerPeak.x);

                Vector3 newPoint = new Vector3(newX, newY, prevPoint.z);

                // A rejected point decrements i, so the same index is redrawn with fresh random
                // values while prevPoint stays unchanged.
                if (IsPositionValid(prevPoint, newPoint)) {
                    spline.InsertPointAt(i, newPoint);
                    prevPoint = newPoint;
                } else {
                    // too close to the previous point, so try this one again
                    i--;
                }
            }

            // last two points are the rightmost
            prevPoint = new Vector3(rightX, bottomY, 0);
            spline.InsertPointAt(NumNodes, prevPoint);
            spline.InsertPointAt(NumNodes + 1, new Vector3(prevPoint.x, prevPoint.y - baseHeight, 0));

            // all right, so we've got our points. Now let's get those tangents set up
            for (int i = 1; i < NumNodes + 1; i++) {
                Vector3 prevPosition = spline.GetPosition(i - 1);
                Vector3 position = spline.GetPosition(i);
                Vector3 nextPosition = spline.GetPosition(i + 1);

                Vector3 prevToNext = nextPosition - prevPosition;
                float angle = Mathf.Atan2(prevToNext.y, prevToNext.x);

                // Rebuilding the vector from its angle and length yields prevToNext itself; each
                // handle is a quarter of it, scaled by the share of that side's segment length.
                Vector2 tangent = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle)) * prevToNext.magnitude;

                float sumOfMagnitudes = (nextPosition - position).magnitude + (position - prevPosition).magnitude;

                float weightOfPrev = (position - prevPosition).magnitude / sumOfMagnitudes;
                float weightOfNext = (nextPosition - position).magnitude / sumOfMagnitudes;

                spline.SetTangentMode(i, ShapeTangentMode.Continuous);
                Vector3 leftTangent = spline.GetLeftTangent(i);
                leftTangent = -tangent * weightOfPrev * 0.25f;

                spline.SetLeftTangent(i, leftTangent);

                Vector3 rightTangent = spline.GetRightTangent(i);
                rightTangent = tangent * weightOfNext * 0.25f;

                spline.SetRightTangent(i, rightTangent);
            }

            // Hands placement of the top sprites over to Update.
            DrawTopSprites = true;
        }

        if (DrawTopSprites) {
            // attach an edge collider if need be
            if (GetComponent<EdgeCollider2D>() == null) {
                gameObject.AddComponent<EdgeCollider2D>();
            }
        }
    }

    // we put this in update so that the edge collider will be set up first
    private void Update() {
        // Proceeds only once the edge collider has more than two points; until then DrawTopSprites
        // stays true and the check repeats on the next Update.
        if (DrawTopSprites) {
            EdgeCollider2D edgeCollider = GetComponent<EdgeCollider2D>();
            if (edgeCollider != null && edgeCollider.pointCount > 2) {
                DrawTopSprites = false;

                initializePrivateVars();
                // Runs before the loop because it removes the previous sprites and draws the new x
                // locations the loop reads.
                setUpTopSprites();

                Spline spline = spriteShapeController.spline;
                for (int i = 1; i < NumNodes + 1; i++) {
                    Vector3 prevPosition = spline.GetPosition(i - 1);
                    Vector3 position = spline.GetPosition(i);
                    Vector3 nextPosition = spline.GetPosition(i + 1);

                    // NOW where should we place any top sprites?
                    for (int j = 0; j < TopSpriteXLocations.Count; j++) {
                        // A location matches the segment whose endpoint x values strictly bracket
                        // it.
                        if (prevPosition.x < TopSpriteXLocations[j] && position.x > TopSpriteXLocations[j]) {
                            // OK, time to put a top sprite down!
                            GameObject go = new GameObject(TopSpriteGameObjectName);
                            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
                            sr.sprite = TopSprites[Random.Range(0, TopSprites.Count)];
                            go.layer = gameObject.layer;
                            go.transform.parent = transform;

                            float t = (TopSpriteXLocations[j] - prevPosition.x) / (position.x - prevPosition.x);

                            // I think we should use a raycast down to see WHERE we should put this top sprite
                            Vector2 top = new Vector3(TopSpriteXLocations[j] + transform.position.x, transform.position.y + Size.y);
                            Vector2 bottom = new Vector3(top.x, transform.position.y - Size.y * 0.5f);

                            ContactFilter2D contactFilter = new ContactFilter2D();
                            contactFilter.layerMask = 1 << gameObject.layer;

                            List<RaycastHit2D> hitRaycasts = new List<RaycastHit2D>();
                            int hits = Physics2D.Linecast(top, bottom, contactFilter, hitRaycasts);
                            if (hits > 0) {
                                RaycastHit2D chosenRaycastHit = new RaycastHit2D();
                                float maxY = float.NegativeInfinity;
                                // Keeps the highest hit on this object's layer and places the
                                // sprite there, raised by half its vertical extent plus 0.5; with
                                // no hit, the sprite stays where it was created.
                                foreach (RaycastHit2D raycastHit in hitRaycasts) {
                                    if (raycastHit.point.y > maxY && raycastHit.collider.gameObject.layer == gameObject.layer) {
                                        chosenRaycastHit = raycastHit;
                                        maxY = raycastHit.point.y;
                                        go.transform.position = new Vector3(chosenRaycastHit.point.x, chosenRaycastHit.point.y + (sr.sprite.bounds.extents.y * 0.5f) + 0.5f, 0);
                                    }

                                }
                            }
                        }
                    }
                }

                // Removed once placement is done; GenerateMountain adds a new one on the next
                // regeneration.
                DestroyImmediate(edgeCollider);
            }
        }
    }

    void setUpTopSprites() {
        // let's remove any sprites we already have (we DO need this if we're in "editor mode" and keep regenerating the mountain)
        foreach (GameObject child in GameManager.GetSelfAndAllChildren(gameObject, true)) {
            if (child.name == TopSpriteGameObjectName) {
                DestroyImmediate(child);
            }
        }

        TopSprites = new List<Sprite>();
        if (TopSprite1 != null) {
            TopSprites.Add(TopSprite1);
        }
        if (TopSprite2 != null) {
            TopSprites.Add(TopSprite2);
        }
        if (TopSprite3 != null) {
            TopSprites.Add(TopSprite3);
        }

        if (TopSprites.Count > 0) {
            // we need x positions for the top sprites to use, picked at random across the mountain
            int numPositions = Random.Range(MinTopSprites, MaxTopSprites);
            TopSpriteXLocations = new List<float>();
            for (int i = 0; i < numPositions; i++) {
                TopSpriteXLocations.Add(Random.Range(leftX, rightX));
            }
        }
    }

    /// <summary>
    /// A point closer than 0.01 units to the previous one is invalid, and GenerateMountain redraws
    /// it.
    /// </summary>
    bool IsPositionValid(Vector3 prevPoint, Vector3 point) {
        float minDistance = 0.01f;

        float difference = (prevPoint - point).magnitude;
        if (difference < minDistance) {
            return false;
        }

        return true;
    }

}

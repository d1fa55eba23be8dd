/*
 * Keeps drifting debris inside the wind area. On its first Update it finds the BackgroundCamera1
 * camera under the main camera and the scene's WindScript, then creates NumberToGenerate pooled
 * pieces for each prefab that has DebrisVariables, scattered with random rotation over that
 * camera's view. After that, each Update checks one randomly chosen piece. If the piece has left
 * the span between the left wind box's lower corner and the right box's upper corner, it is
 * placed, at rest, inside one of the two boxes.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebrisGenerator : MonoBehaviour
{
    public List<GameObject> DebrisPrefabs;
    private WindScript windScript;

    // The camera being followed is the second background.
    private float screenTop;
    private float screenBottom;
    private float screenLeft;
    private float screenRight;
    private List<GameObject> debrisObjects;
    private bool initialized = false;

    Camera camera;

    /// <summary>
    /// Runs on the first Update. It needs a descendant named BackgroundCamera1 with a Camera under
    /// Camera.main, and a WindScript in the scene.
    /// </summary>
    private void Initialize()
    {
        initialized = true;
        // Search for the second background object because it is the camera being moved
        camera = GameManager.getDescendant(Camera.main.gameObject, "BackgroundCamera1").GetComponent<Camera>();

        windScript = FindObjectOfType<WindScript>();

        // Viewport (0,0) is the bottom-left corner and (1,1) the top-right, so these four values
        // bound the camera's view in world space.
        screenLeft = camera.ViewportToWorldPoint(new Vector3(0, 0)).x;
        screenRight = camera.ViewportToWorldPoint(new Vector3(1, 0)).x;
        screenTop = camera.ViewportToWorldPoint(new Vector3(0, 1)).y;
        screenBottom = camera.ViewportToWorldPoint(new Vector3(0, 0)).y;

        debrisObjects = new List<GameObject>();
        foreach (GameObject debrisPrefab in DebrisPrefabs)
        {
            DebrisVariables debrisVariables = debrisPrefab.GetComponent<DebrisVariables>();
            if (debrisVariables != null)
            {
                // Prefabs without DebrisVariables add nothing. Example: two prefabs asking for 10
                // and 5 pieces give 15 tracked pieces.
                for (int i = 0; i < debrisVariables.NumberToGenerate; i++)
                {
                    GameObject debrisObj = ObjectPool.GetNewDebris(debrisPrefab, Vector3.zero, Quaternion.identity);
                    debrisObj.transform.parent = transform;
                    setInitialDebrisInsideScreen(debrisObj);
                    debrisObjects.Add(debrisObj);
                }
            }
        }
    }

    private void setInitialDebrisInsideScreen(GameObject debrisObj)
    {

        // The generator position is always the center pivot no matter the camera size
        debrisObj.transform.position = new Vector3(Random.Range(screenLeft,screenRight), Random.Range(screenBottom,screenTop));
        // Random.Range with integers excludes the top value, so each axis gets 0 to 364 degrees,
        // including rotation around x and y.
        debrisObj.transform.Rotate(new Vector3(Random.Range(0, 365), Random.Range(0, 365), Random.Range(0, 365)));
    }

    private void setDebrisInsideOuterWindBoxes(GameObject debrisObj)
    {

        // Either box is equally likely. Resetting the rotation and both velocities makes the piece
        // start again from rest.
        debrisObj.transform.position = Random.value > .5f ?
            new Vector3(
                Random.Range(windScript.LeftBoxRect.xMin, windScript.LeftBoxRect.xMax),
                Random.Range(windScript.LeftBoxRect.yMin, windScript.LeftBoxRect.yMax))
            :
            new Vector3(
                Random.Range(windScript.RightBoxRect.xMin, windScript.RightBoxRect.xMax),
                Random.Range(windScript.RightBoxRect.yMin, windScript.RightBoxRect.yMax));

        debrisObj.transform.rotation = Quaternion.identity;

        Rigidbody2D rb = debrisObj.GetComponent<Rigidbody2D>();
        rb.velocity = Vector2.zero;
        rb.angularVelocity = 0;
    }

    void Update()
    {
        if (!initialized)
        {
            Initialize();
        }

        // The camera can zoom in during the game
        if (screenLeft != camera.ViewportToWorldPoint(new Vector3(0, 0)).x)
        {
            screenLeft = camera.ViewportToWorldPoint(new Vector3(0, 0)).x;
            screenRight = camera.ViewportToWorldPoint(new Vector3(1, 0)).x;
            screenTop = camera.ViewportToWorldPoint(new Vector3(0, 1)).y;
            screenBottom = camera.ViewportToWorldPoint(new Vector3(0, 0)).y;
        }

        // Only one piece is tested per frame, so with 15 pieces each one is checked about once
        // every 15 frames on average.
        GameObject debris = debrisObjects[Random.Range(0, debrisObjects.Count)];
        if (debris.transform.position.x > windScript.RightBoxRect.xMax
            || debris.transform.position.y > windScript.RightBoxRect.yMax
            || debris.transform.position.x < windScript.LeftBoxRect.xMin
            || debris.transform.position.y < windScript.LeftBoxRect.yMin)
        {
            setDebrisInsideOuterWindBoxes(debris);
        }
    }
}

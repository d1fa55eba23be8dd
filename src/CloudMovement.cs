/*
 * Scrolls a cloud strip to the right without end by keeping three copies side by side and reusing
 * whichever one falls off an end. The scene's own cloud clones itself twice in Start, disables the
 * copies' scripts, and places them one strip width to each side. From then on, only its Update
 * moves all three and rotates their back, middle and front roles around the main camera.
 */
using System;
using UnityEngine;

public class CloudMovement : MonoBehaviour
{
    public float movementSpeed = 0.2f;
    float halfWidth = 0;

    public GameObject cloudInFront;
    public GameObject cloudInBack;
    public GameObject cloudInMiddle;

    // Start is called before the first frame update
    void Start()
    {
        // Unity names instantiated copies with "(Clone)", so only the scene's own cloud runs this
        // branch, and the copies never spawn copies of their own.
        if (!this.gameObject.name.ToLower().Contains("clone"))  // This should be the starting middle, so it will need 2 other clouds for "buffering"
        {
            cloudInBack = GameObject.Instantiate(gameObject);
            cloudInBack.GetComponent<CloudMovement>().enabled = false;
            cloudInFront = GameObject.Instantiate(gameObject);
            cloudInFront.GetComponent<CloudMovement>().enabled = false;

            UnityEngine.U2D.SpriteShapeController spriteShapeController = this.GetComponent<UnityEngine.U2D.SpriteShapeController>();
            // Half the strip width, taken from the sprite shape's first bound; twice this is the
            // spacing between neighbouring copies.
            halfWidth = spriteShapeController.spriteShapeRenderer.GetBounds()[0].extents.x;
            cloudInBack.transform.position = transform.position - new Vector3(halfWidth * 2, 0);
            cloudInFront.transform.position = transform.position + new Vector3(halfWidth * 2, 0);
            cloudInMiddle = this.gameObject;
        }
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 moveToTheRight = new Vector3(Time.deltaTime * movementSpeed, 0, 0);
        // All three references come from Start; Update depends on them being set.
        cloudInMiddle.transform.position += moveToTheRight;
        cloudInBack.transform.position += moveToTheRight;
        cloudInFront.transform.position += moveToTheRight;
        Vector3 cameraPosition = Camera.main.transform.position;
        // Once the left copy's centre reaches the camera, the right copy jumps one width to the
        // left of it and the roles shift, keeping a copy on each side of the camera.
        if (cloudInBack.transform.position.x >= cameraPosition.x)
        {
            cloudInFront.transform.position = cloudInBack.transform.position - new Vector3(halfWidth * 2, 0);
            GameObject tempCloud = cloudInFront;
            cloudInFront = cloudInMiddle;
            cloudInMiddle = cloudInBack;
            cloudInBack = tempCloud;
        }
        // Mirror case, for the camera passing the centre of the right copy.
        if (cloudInFront.transform.position.x <= cameraPosition.x)
        {
            cloudInBack.transform.position = cloudInFront.transform.position + new Vector3(halfWidth * 2, 0);
            GameObject tempCloud = cloudInBack;
            cloudInBack = cloudInMiddle;
            cloudInMiddle = cloudInFront;
            cloudInFront = tempCloud;
        }
    }
}

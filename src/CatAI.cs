/*
 * Holds the shared setup and path prediction for computer-controlled cats. The constructor finds
 * the cat's body, its controller scripts, player 1's body, the upper-left camera and the dialog
 * canvas, and hides the camera and canvas. It also works out the cat's total mass and the let-go
 * and thrust pushes ahead of time. Subclasses override ThinkAndDo to drive the cat on each call.
 * They use GetProjectionLinePoints to predict where a body will travel, or DrawProjectionLine to
 * show that path.
 */
using System.Linq;           // Contains among other things, the OrderBy function to be used with LINQ
using UnityEngine;
using UnityEngine.UI;
using System.Text;    // Contains StringBuilder

public class CatAI
{
    public CatAI(GameObject catGameObject)
    {
        this.gameObject = catGameObject;
        CatBody = GameManager.getDescendant(gameObject, "Cat_body");
        this.playerControllerScript = gameObject.GetComponent<PlayerControllerScript>();
        this.catControllerScript = gameObject.GetComponent<CatControllerScript>();
        player1 = GameManager.GetPlayer1();
        player1Body = GameManager.getDescendant(player1, "Cat_body");
        upperLeftCamera = GameObject.FindGameObjectWithTag("UpperLeftCamera");
        dialogCanvas = GameObject.Find("DialogCanvas");
        // The canvas and camera are each looked up and hidden only if found; subclasses turn them
        // on while a cat speaks.
        if (dialogCanvas != null)
        {
            canvasText = GameManager.getDescendant(dialogCanvas, "Text");
            dialogCanvas.SetActive(false);
        }
        if (upperLeftCamera != null)
        {
            upperLeftCamera.SetActive(false);
        }
        if (GameManager.ShowCatAIProjectionLines)
        {
            //Add a line to represent the cat AI Projection Lines
            projectionLine = gameObject.AddComponent<LineRenderer>();
            // Ten positions, matching the ten points GetProjectionLinePoints returns;
            // DrawProjectionLine needs this component, which exists only when
            // ShowCatAIProjectionLines was on at construction.
            projectionLine.positionCount = 10;
        }

        TotalMass = GameManager.getTotalMass(gameObject);

        GameObject leftHand = GameManager.getDescendant(gameObject, "Cat_hand_left");
        if (leftHand != null)
        {
            // Upward push used when the hands let go: hand mass × 1000 × fixed step, so a hand
            // mass of 1 with a step of 0.02 gives (0, 20). Stays zero if no left hand is found.
            LetGoForce = new Vector2(0, leftHand.GetComponent<Rigidbody2D>().mass * 1000f * Time.fixedDeltaTime);
        }

        CatControllerScript catController = gameObject.GetComponent<CatControllerScript>();
        if (catController != null)
        {
            // Both components get the same size; GetProjectionLinePoints flips the x sign for a
            // body moving left. Stays zero without a CatControllerScript.
            ThrustForce = new Vector2(TotalMass * catController.thrustForcePower * Time.fixedDeltaTime, TotalMass * catController.thrustForcePower * Time.fixedDeltaTime);
        }
    }
    public GameObject gameObject { get; set; }
    public GameObject CatBody { get; set; }
    public PlayerControllerScript playerControllerScript { get; set; }
    public CatControllerScript catControllerScript { get; set; }
    public GameObject player1 { get; set; }
    public GameObject player1Body { get; set; }
    public GameObject upperLeftCamera { get; set; }
    public GameObject dialogCanvas { get; set; }
    public GameObject canvasText { get; set; }
    public LineRenderer projectionLine { get; set; }
    public float TotalMass { get; set; }
    public Vector2 LetGoForce { get; set; }
    public Vector2 ThrustForce { get; set; }



    public virtual void ThinkAndDo()
    {
    }

    public void DrawProjectionLine(bool factorInLetGoForce, bool factorInThrustforce)
    {
        projectionLine.SetPositions(GetProjectionLinePoints(CatBody, factorInLetGoForce, factorInThrustforce, true));
    }

    /// <summary>
    /// Samples ten predicted positions of body, 0.2 s apart, from now to 1.8 s ahead. The start
    /// velocity is the momentum from getTotalMomentum divided by this cat's TotalMass, and the
    /// let-go and thrust pushes can be added to it.
    /// </summary>
    public Vector3[] GetProjectionLinePoints(GameObject body, bool factorInLetGoForce, bool factorInThrustForce, bool useGravity)
    {
        Vector2 totalMomentum = GameManager.getTotalMomentum(body);
        Vector2 initialVelocity = totalMomentum / TotalMass;

        Vector2 initialPosition = body.transform.position;
        Vector2 pointForce; // Another name for "force vector" or "velocity vector" to be added to the (x,y) velocity vector
        if (factorInLetGoForce)
            pointForce = LetGoForce;
        else
            pointForce = Vector2.zero;

        Vector2 thrustForce;
        if (factorInThrustForce)
        {
            thrustForce = ThrustForce;
        }
        else
        {
            thrustForce = Vector2.zero;
        }

        // If the cat is currently moving left, swap the direction of the thrust force
        if (initialVelocity.x < 0)
        {
            // A body with zero horizontal velocity keeps the rightward sign.
            thrustForce.x *= -1f;
        }

        Vector3[] points = new Vector3[10];
        for (int i = 0; i < points.Length; i++)
        {
            float currentPointTime = i * 0.2f;
            // Worked case: at i = 5, t = 1.0, so the point is start + (velocity + pushes) × 1.0 +
            // gravity × 0.45. With useGravity off the path is a straight line.
            points[i] = initialPosition + (initialVelocity + pointForce + thrustForce) * currentPointTime + (useGravity ? Physics2D.gravity * currentPointTime * currentPointTime * 0.45f : Vector2.zero);
        }

        return points;
    }

}

/*
 * Scripts the opening of level one. At start, the scene's cat flails in fright, is pushed by an
 * impulse, and an unused ball is parked out of view. When the cat first grabs a handlebar, the
 * camera stops following, the cat is removed and the launcher is reset so it loads a real ball.
 * Update then moves the new cat's mood from Frightened to Scared to Normal over time.
 */
using Assets.Scripts.Models;
using UnityEngine;

public class Level1Choreography : MonoBehaviour
{
    public GameObject rubberBallPrefab;
    GameObject startBall;

    LauncherController launcherController;
    LauncherProperties launcherProperties;

    CatControllerScript catControllerScript;
    bool didSwitcharoo;
    float switcharooTime;

    Rigidbody2D catBody;

    public Vector2 catStartForce;

    FollowPlayer followPlayer;
    CameraBounds cameraBounds; 

    enum level1States
    {
        Frightened, //from swing into place
        Scared, //after cat is loose
        Normal //settled down
    }

    level1States level1State = level1States.Frightened;

    // Start is called before the first frame update
    void Start()
    {
        launcherProperties = GameObject.FindObjectOfType<LauncherProperties>();
        launcherController = GameObject.FindObjectOfType<LauncherController>();

        catControllerScript = GameObject.FindObjectOfType<CatControllerScript>();        
        catControllerScript.SetCatAction(CatAction.CatActions.Flail, Vector2.zero);
        catControllerScript.Emotion = CatControllerScript.Emotions.Frightened;

        //the only ball spawned is a decoy, placed far off screen
        startBall = Instantiate(rubberBallPrefab);
        startBall.transform.position = new Vector3(-1000, -1000, 0);

        catBody = GameManager.getDescendant(catControllerScript.gameObject, "Cat_body").GetComponent<Rigidbody2D>();

        float catMass = GameManager.getTotalMass(catControllerScript.gameObject);
        // Scaling by the total mass makes the push the same per unit of mass. For example, (2, 3)
        // on a mass of 5 gives an impulse of (10, 15).
        catBody.AddForce(new Vector2(catStartForce.x * catMass, catStartForce.y * catMass), ForceMode2D.Impulse);

        followPlayer = GameObject.FindObjectOfType<FollowPlayer>();

        cameraBounds= GameObject.FindObjectOfType<CameraBounds>();
    }

    private void FixedUpdate()
    {
        //wait for the cat to connect before running the switch
        //can't simply relay on dragging because the cat may hit the HB when switcharooing ... ha!
        if (!didSwitcharoo && catControllerScript.ConnectedHandleBar != null)
        {
            // Swaps the follow camera for fixed camera bounds until the Normal state releases
            // them.
            followPlayer.enabled = false;
            cameraBounds.enabled = true;

            // didSwitcharoo makes this switch run once.
            didSwitcharoo = true;
            switcharooTime = Time.time;

            // The cat is detached from the handlebar before it is destroyed.
            catControllerScript.disconnectCat();
            Destroy(catControllerScript.gameObject);

            //now that the starter cat is done, create the first real rubberball
            launcherController.isLoaded = false;
            launcherProperties.IsStartLauncher = true;
        }

    }
    private void Update()
    {
        if (didSwitcharoo)
        {
            // Once the destroyed cat reads as null, it waits until the launcher's new cat exists
            // and skips that frame.
            if (catControllerScript == null)
            {
                catControllerScript = GameObject.FindObjectOfType<CatControllerScript>();
                return;
            }

            float timeDelta = Time.time - switcharooTime;

            // Frightened is reasserted every frame until 1.5 s after the switch.
            if (level1State == level1States.Frightened)
            {
                catControllerScript.Emotion = CatControllerScript.Emotions.Frightened;
            }

            // Both thresholds are measured from the switch, so Scared lasts from 1.5 s to 4 s.
            if (level1State == level1States.Frightened && timeDelta > 1.5f )
            {
                level1State = level1States.Scared;
                catControllerScript.Emotion = CatControllerScript.Emotions.Scared;
            }
            else if (level1State == level1States.Scared && timeDelta > 4.0f)
            {
                level1State = level1States.Normal;
                catControllerScript.Emotion = CatControllerScript.Emotions.Normal;
                // Runs once, since the state leaves Scared. It frees the camera and shows the
                // dialog line.
                cameraBounds.enabled = false;
                GameObject.FindObjectOfType<CharacterDialog>().Speak("Wow. That was lucky.", true);
            }
        }
        
    }
}

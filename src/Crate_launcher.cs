/*
 * Catches a physics object that enters its trigger, hides it, holds it for launchTimer seconds,
 * then fires it from the launcher's position and rotation with a random impulse and spin.
 * Meanwhile the launcher keeps swinging about its starting angle. The work passes between
 * callbacks through flags: OnTriggerEnter2D sets loadObject, FixedUpdate hides the object and sets
 * launcherLoaded, Update counts down and sets readyToLaunch, FixedUpdate fires and sets
 * launchComplete, and the next Update clears the state for the next load.
 */
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class Crate_launcher : MonoBehaviour
{
    public float minPower = 2f;
    public float maxPower = 10f;

    public float maxAngularVelocity;

    public float launchTimer = 2f;

    /// <summary>
    /// Z angle in degrees captured at Start; the swing limits in FixedUpdate are measured from it.
    /// </summary>
    private float startingRotation;

    public float leftRotationDeviation;
    public float rightRotationDeviation;
    public float rotationSpeed;

    public List<string> tagsToLaunch = new List<string>(); // If this is empty, then tag is irrelevant

    private Rigidbody2D launcherRb;
    private Animator animator;
    private BoxCollider2D launchBc;
    private bool playLoadObjectAnimation;
    private float loadAnimationTime;
    /// <summary>
    /// Starts far in the past so the first elapsed-time checks against loadAnimationTime pass at
    /// once.
    /// </summary>
    private float loadAnimationStartTime = -100f;

    private bool launcherLoaded;
    private bool readyToLaunch;
    private bool launchComplete;
    private bool loadObject;

    private GameObject objectToLaunch;
    private GameObject prevObjectLaunched;
    private float _launchTimer;

    // Start is called before the first frame update
    void Start()
    {
        playLoadObjectAnimation = false;
        loadObject = false;
        launcherLoaded = false;
        readyToLaunch = false;
        launchComplete = false;
        _launchTimer = launchTimer;
        launcherRb = GetComponent<Rigidbody2D>();
        animator = GetComponent<Animator>();
        launchBc = GetComponent<BoxCollider2D>();
        startingRotation = transform.rotation.eulerAngles.z;
        UpdateAnimClipTimes();
    }

    public void UpdateAnimClipTimes()
    {
        AnimationClip[] clips = animator.runtimeAnimatorController.animationClips;
        foreach (AnimationClip clip in clips)
        {
            switch (clip.name)
            {
                case "Launch_animation":
                    // The lock-out is the launch clip's length plus 0.3 s, e.g. a 1.0 s clip gives
                    // 1.3 s before the clip may restart or the same object be reloaded.
                    loadAnimationTime = clip.length + 0.3f;
                    break;
                case "Launch_idle":
                    break;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(playLoadObjectAnimation)
        {
            // Restarts the clip only once the previous play has had loadAnimationTime to run; the
            // request flag is cleared either way, so an early request is dropped.
            if (Time.time - loadAnimationStartTime > loadAnimationTime)
            {
                animator.Play("Base Layer.Launch_animation");
                loadAnimationStartTime = Time.time;
            }
            playLoadObjectAnimation = false;
        }

        if (launcherLoaded)
        {
            _launchTimer -= Time.deltaTime;
        }

        if (_launchTimer <= 0)
        {
            readyToLaunch = true;
            playLoadObjectAnimation = true;

            // launchComplete is set by FixedUpdate after firing, so the reset happens on the first
            // Update after the launch and readyToLaunch stays true until then.
            if (launchComplete)
            {
                launcherLoaded = false;
                prevObjectLaunched = objectToLaunch;
                objectToLaunch = null;

                _launchTimer = launchTimer;
                launchComplete = false;
                readyToLaunch = false;
            }
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (!launcherLoaded)
        {
            objectToLaunch = GameManager.getMeOrAncestorHavingComponent<Rigidbody2D>(collision.gameObject);
            if (objectToLaunch != null)
            {
                if (tagsToLaunch.Count == 0 || tagsToLaunch.Contains(objectToLaunch.tag))
                {
                    // The object just launched can be caught again only after loadAnimationTime
                    // has passed since the last animation start, so it is not reloaded as it
                    // leaves the trigger.
                    if (objectToLaunch != prevObjectLaunched || Time.time - loadAnimationStartTime > loadAnimationTime)
                    {
                        playLoadObjectAnimation = true;
                        loadObject = true;
                    }
                }
            }
        }
    }

    void FixedUpdate()
    {
        if (loadObject)
        {
            if (objectToLaunch != null)
            {
                objectToLaunch.SetActive(false);
            }

            // While loaded the box collider is solid, so other objects bump off it instead of
            // entering the trigger.
            launchBc.isTrigger = false;
            loadObject = false;
            launcherLoaded = true;
        }

        if (readyToLaunch)
        {
            launchBc.isTrigger = true;

            if (objectToLaunch != null)   // If time elapses with no object this will be null
            {
                objectToLaunch.SetActive(true);
                Rigidbody2D body = objectToLaunch.gameObject.GetComponent<Rigidbody2D>();
                if(body != null)
                {
                    // Clears leftover motion and places the body on the launcher so the impulse
                    // alone sets its path along the launcher's up axis.
                    body.angularVelocity = 0;
                    body.velocity = Vector2.zero;
                    body.transform.position = launcherRb.transform.position;
                    body.transform.rotation = launcherRb.transform.rotation;
                    body.AddForce(transform.up * Random.Range(minPower, maxPower), ForceMode2D.Impulse);
                    body.AddTorque(Random.Range(-maxAngularVelocity, maxAngularVelocity), ForceMode2D.Impulse);
                }
            }
            launchComplete = true;
        }

        // Reverses the swing once the z angle leaves the band from startingRotation minus
        // rightRotationDeviation to plus leftRotationDeviation, e.g. start 90 with 30 each way
        // turns back below 60 or above 120.
        if (transform.rotation.eulerAngles.z < startingRotation - rightRotationDeviation || transform.rotation.eulerAngles.z > startingRotation + leftRotationDeviation)
        {
            rotationSpeed *= -1;
        }

        transform.Rotate(new Vector3(0, 0, rotationSpeed * Time.fixedDeltaTime));

    }
}

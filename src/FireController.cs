/*
 * Keeps a fire effect upright. When it first touches a Water-tagged trigger, it detaches, plays
 * its sound, stops emitting new particles and destroys itself fizzleTime seconds later.
 */
using UnityEngine;

public class FireController : MonoBehaviour
{
    public float fizzleTime = 1.5f;

    private ParticleSystem particleSystem;
    private AudioSource audioSource;

    private bool isFizzling = false;
    private float fizzleStartTime = 0;

    float initialEmissionRate;

    private bool hasBeenInitialized = false;

    /// <summary>
    /// Guarded so it runs once; OnTriggerEnter2D also calls it in case a trigger arrives before
    /// Start has run.
    /// </summary>
    private void initialize()
    {
        if (!hasBeenInitialized)
        {
            particleSystem = GetComponent<ParticleSystem>();
            audioSource = GetComponent<AudioSource>();
            initialEmissionRate = particleSystem.emission.rateOverTime.constant;
            hasBeenInitialized = true;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        initialize();
    }

    // Update is called once per frame
    void Update()
    {
        // Example: fizzling from 10.0 s with 1.5 destroys the object on the first frame at or
        // after 11.5 s.
        if (isFizzling && fizzleStartTime + fizzleTime - Time.time <= 0) {
            Destroy(this.gameObject);
        }
        // Resets rotation every frame so a rotating parent does not tilt the flame.
        transform.rotation = Quaternion.identity;
    }

    private void OnTriggerEnter2D(Collider2D collision) {
        initialize();

        if (!isFizzling && collision.gameObject.tag == "Water")
        {
            if (transform.parent != null)
            {
                transform.parent = null;
            }
            if (audioSource)
            {
                audioSource.Play();
            }
            isFizzling = true;
            fizzleStartTime = Time.time;
            var emissionModule = particleSystem.emission;
            ParticleSystem.MinMaxCurve rate = new ParticleSystem.MinMaxCurve();
            rate.constant = 0;
            emissionModule.rateOverTime = rate;
        }
    }
}

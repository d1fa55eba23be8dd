/*
 * Plays a randomly chosen bounce clip on each 2D collision, with volume scaled by impact speed.
 */
using UnityEngine;

public class TireBounce : MonoBehaviour
{
    
    public AudioClip Bounce1;
    public AudioClip Bounce2;

    private AudioSource audioSource;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        AudioClip clipToPlay = Bounce1;
        if(UnityEngine.Random.value > 0.5f) clipToPlay = Bounce2;
        // Volume is impact speed times 0.05, so a hit at 10 units per second plays at 0.5.
        audioSource.PlayOneShot(clipToPlay, collision.relativeVelocity.magnitude*0.05f);
    }
}

/*
 * Plays a glass ting on the parent's AudioSource, louder for harder impacts.
 */
using UnityEngine;

public class GlassSoundScript : MonoBehaviour
{
    AudioSource audioSource;
    public AudioClip glassTingSound;
    void Start()
    {
        audioSource = gameObject.transform.parent.gameObject.GetComponent<AudioSource>();
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // Volume is 5% of the impact speed. Example: 10 units per second gives 0.5.
        audioSource.PlayOneShot(glassTingSound, collision.relativeVelocity.magnitude*.05f);
    }
}

/*
 * Plays a collision sound whose volume scales with impact speed, choosing a random clip when the
 * list is non-empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlaySoundOnCollisionScript : MonoBehaviour
{
    public List<AudioClip> randomSounds = new List<AudioClip>();
    public float volumeFactor = 0.1f;
    private AudioSource audioSource;

    // Use this for initialization
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // Collisions during playback are ignored rather than restarting the clip.
        if (audioSource != null && !audioSource.isPlaying)
        {
            if (randomSounds.Count > 0)
            {
                audioSource.clip = randomSounds[Random.Range(0, randomSounds.Count)];
            }

            // Example: relative speed 20 with volumeFactor 0.1 gives 20 × 0.05 × 0.1 = 0.1.
            audioSource.volume = collision.relativeVelocity.magnitude * 0.05f * volumeFactor;
            audioSource.Play();
        }
    }
}

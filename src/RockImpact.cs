/*
 * Plays a random impact clip when this object hits something in 2D. It picks the clip list by the
 * name of the other collider's physics material, scales volume by impact speed and plays at most
 * once per soundFrequency seconds.
 */
using UnityEngine;
using System.Collections.Generic;
public class RockImpact : MonoBehaviour
{
    //ground materials
    public List<AudioClip> ImpactWithGroundSounds = new List<AudioClip>();
    public List<AudioClip> ImpactWithStoneSounds = new List<AudioClip>();
    public List<AudioClip> ImpactWithWoodSounds = new List<AudioClip>();
    public List<AudioClip> ImpactWithMetalSounds = new List<AudioClip>();
    /// <summary>
    /// Minimum gap in seconds between playbacks; a collision inside the gap still swaps the clip
    /// but stays silent.
    /// </summary>
    public float soundFrequency = 0.4f; //0.4 seconds
    private float lastSoundPlayedTime = 0;

    private AudioSource audioSource;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // A collider without a material counts as ground; another material name or an empty list
        // keeps the previous clip.
        if (collision.collider.sharedMaterial != null)
        {
            if (collision.collider.sharedMaterial.name == "Stone" && ImpactWithStoneSounds.Count > 0)
                audioSource.clip = ImpactWithStoneSounds[Random.Range(0, ImpactWithStoneSounds.Count)];
            else if (collision.collider.sharedMaterial.name == "Wood" && ImpactWithWoodSounds.Count > 0)
                audioSource.clip = ImpactWithWoodSounds[Random.Range(0, ImpactWithWoodSounds.Count)];
            else if (collision.collider.sharedMaterial.name == "Metal" && ImpactWithMetalSounds.Count > 0)
                audioSource.clip = ImpactWithMetalSounds[Random.Range(0, ImpactWithMetalSounds.Count)];
        }
        else
        {
            if (ImpactWithGroundSounds.Count > 0)
                audioSource.clip = ImpactWithGroundSounds[Random.Range(0, ImpactWithGroundSounds.Count)];
        }
        
        if (audioSource.clip != null && Time.time - lastSoundPlayedTime >= soundFrequency)
        {
            // Speed 10 gives volume 0.5; speeds from 20 up hit Unity's volume cap of 1.
            audioSource.volume = collision.relativeVelocity.magnitude * 0.05f;
            audioSource.Play();

            lastSoundPlayedTime = Time.time;
        }
    }
}

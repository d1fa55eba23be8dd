using Assets.Scripts.Models;
using System;
using System.Collections.Generic;
using UnityEngine;

public class MetalBarrelCollision : MonoBehaviour
{
    public List<AudioClip> ImpactSounds;
    AudioSource audioSource;
    Rigidbody2D rigidbody;

    public GameObject ExplosionPrefab;
    public bool ExplodeOnNextImpact;

    public float MinExplosionForce = 10;
    // Start is called before the first frame update
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        rigidbody = GetComponent<Rigidbody2D>();
    }

    /// <summary>
    /// A hit above MinExplosionForce, or an earlier flag, replaces the barrel with the explosion
    /// prefab.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.relativeVelocity.magnitude > MinExplosionForce)
        {
            ExplodeOnNextImpact = true;
        }

        //this version just explodes on impact
        //problem: destroy is deferred. By the time we get the flames the collider could be hit again and count strikes
        if (ExplodeOnNextImpact && ExplosionPrefab != null)
        {
            Instantiate(ExplosionPrefab, transform.position, Quaternion.identity);
            Destroy(this.gameObject);
        }
        else if (rigidbody.gravityScale < 1)
        {

            audioSource.pitch = UnityEngine.Random.Range(.5f, .8f);
            audioSource.PlayOneShot(ImpactSounds[UnityEngine.Random.Range(0, ImpactSounds.Count)], collision.relativeVelocity.magnitude * .01f);
        }
        else
        {
            //normal sound effect volume level
            audioSource.pitch = UnityEngine.Random.Range(.8f, 1.2f);
            audioSource.PlayOneShot(ImpactSounds[UnityEngine.Random.Range(0, ImpactSounds.Count)], collision.relativeVelocity.magnitude * .05f);
        }
    }
}

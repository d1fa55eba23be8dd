/*
 * Applies a one-off explosion when the object starts: it plays a random clip from Explosions, then
 * pushes each dynamic Rigidbody2D found within ForceRadius away from the centre, skipping tags in
 * TagsToIgnore. The push shrinks linearly with distance, and pushes at or above DeathForce also
 * kill a cat or enabled AliveTest on the body. The camera shakes once if any body was pushed.
 */
using System.Collections.Generic;
using UnityEngine;
using EZCameraShake;

public class ExplosionBehavior : MonoBehaviour
{
    public float ForceRadius = 5;
    public float MaxExplosionForce = 200;
    public float MinExplosionForce = 50;
    /// <summary>
    /// With the defaults (radius 5, forces 50 to 200), force reaches 80 at distance 4 or closer, so
    /// that inner ring is lethal.
    /// </summary>
    public float DeathForce = 80;

    public float ShakeMagnituede = 1;
    public float ShakeRoughness = 0.5f;
    public float ShakeFadeInTime = 0.5f;
    public float ShakeFadeOutTime = 0.5f;

    public List<AudioClip> Explosions;
    private AudioSource audioSource;

    public List<string> TagsToIgnore;

    // Start is called before the first frame update
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        audioSource.clip = Explosions[Random.Range(0, Explosions.Count)];
        audioSource.Play();

        // Every Rigidbody2D found at this moment is checked once.
        var bodies = FindObjectsOfType<Rigidbody2D>();
        bool shaken = false;
        foreach (var body in bodies)
        {
            if (body.bodyType == RigidbodyType2D.Dynamic && !TagsToIgnore.Contains(body.gameObject.tag))
            {
                float distance = Vector2.Distance(transform.position, body.transform.position);
                if (distance <= ForceRadius)
                {
                    // Gives 0 at the edge and 1 at the centre. Example: distance 1 gives 0.8, so
                    // the force is 150 * 0.8 + 50 = 170.
                    float distDiffFactor = (ForceRadius - distance) / ForceRadius;
                    float forceToAdd = (MaxExplosionForce - MinExplosionForce) * distDiffFactor + MinExplosionForce;
                    if (forceToAdd >= DeathForce)
                    {
                        // Cat kills itself!
                        var cat = GameManager.getMeOrAncestorHavingComponent<CatControllerScript>(body.gameObject)?.GetComponent<CatControllerScript>();
                        if (cat != null)
                        {
                            cat.KillCat(true);
                        }

                        // Alive test kills itself!
                        var aliveTest = body.gameObject.GetComponent<AliveTest>();
                        if (aliveTest != null && aliveTest.enabled)
                        {
                            aliveTest.Kill(new Vector2(forceToAdd, forceToAdd));
                        }
                    }
                    // An impulse pointing from the explosion centre to the body, scaled by
                    // forceToAdd.
                    body.AddForceAtPosition((body.transform.position - transform.position).normalized * forceToAdd, transform.position, ForceMode2D.Impulse);
                    // One shake per explosion, started by the first body in range.
                    if (!shaken)
                    {
                        CameraShaker.Instance.ShakeOnce(ShakeMagnituede, ShakeRoughness, ShakeFadeInTime, ShakeFadeOutTime);
                        shaken = true;
                    }
                }
            }
        }
    }
}

/*
 * Handles a ball's contacts. At Start it stops its own collider from colliding with each
 * FishScript object's collider. On each hit it reloads a catapult, turns itself into a cat through
 * AliveTest, or plays a bounce sound. It then checks whether the impact was hard enough to harm a
 * cat.
 */
using UnityEngine;

public class BallBounce : MonoBehaviour
{
    AudioSource audioSource;
    public AudioClip bounceSound;
    AliveTest aliveTest;

    bool canChange = true;

    // Start is called before the first frame update
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        aliveTest = GetComponent<AliveTest>();
        Collider2D coll = GetComponent<Collider2D>();
        // Only fish present when Start runs are ignored; fish created later still collide.
        FishScript[] fishes = GameObject.FindObjectsOfType<FishScript>();
        foreach (FishScript fish in fishes) {
            Collider2D collider = fish.GetComponent<Collider2D>(); 
            Physics2D.IgnoreCollision(coll, collider);

        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        HandleBarCollision hbc = collision.collider.GetComponent<HandleBarCollision>();
        if (hbc != null) {
            // bounce back the catapult
            if (hbc.launcherController != null) {
                hbc.launcherController.loadLauncher(true, this.gameObject);
            } else {
                // if we're not a cat yet, replace ourselves with one!
                if (hbc.catControllerScript == null && aliveTest != null && aliveTest.enabled) {
                    
                    aliveTest.ChangeToCat(transform.rotation, false, hbc);
                }
            }
        } else {
            if (audioSource != null && audioSource.enabled) {
                // Volume scales at 0.05 per unit of impact speed, so a relative speed of 10 plays
                // at 0.5.
                audioSource.PlayOneShot(bounceSound, collision.relativeVelocity.magnitude * 0.05f);
            }
        }

        // did we hit the cat too? That would kill it
        if (collision.relativeVelocity.magnitude > 10) {
            GameObject catObject = GameManager.getMeOrAncestorHavingComponent<CatControllerScript>(collision.gameObject);
            if (catObject != null) {
                CatControllerScript catControllerScript = catObject.GetComponent<CatControllerScript>();
                if (catControllerScript != null && !catControllerScript.isDead) {
                    if (catControllerScript.canDieWhenHit) {
                        catControllerScript.KillCat(false);
                    } else {
                        catControllerScript.wasHit = true;
                        catControllerScript.wasHitBy = this.gameObject;
                    }
                }
            }
        }
    }

}

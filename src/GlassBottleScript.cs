/*
 * Breaks a glass bottle on hard impacts and clinks on soft ones. At start it collects the 2D
 * joints in the scene that attach to the bottle's rigidbody at either end. Every collision raises
 * the collision event first. A hit from a body breaks the bottle if impact speed times that body's
 * mass beats BreakForce, or if the body is tagged SawBlade; any other hit from a body only plays a
 * clink. Breaking frees the joints, scatters pooled shards, can spawn flung and extra balls, plays
 * a break sound and strips the bottle's physics and sprite, and blewUp then ignores later
 * collisions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using EZCameraShake;

public class GlassBottleScript : MonoBehaviour
{
   public List<GameObject> BrokenGlass;
   public float BreakForce = 20.0f;
   /// <summary>
   /// Int Random.Range excludes the upper bound, so the shard loop below can only draw from
   /// minBrokenGlass up to maxBrokenGlass - 1.
   /// </summary>
   public int minBrokenGlass = 2, maxBrokenGlass = 5;
   public float MaxExplodeForce = 10f;
   public float MaxExplodeTorque = 320f;

  // Loose balls
   public bool SpawnLooseBall = false;
   public int NumLooseBallsToSpawn = 1;

  // Extra balls
  public bool SpawnExtraBall = false;
   public int NumExtraBallsToSpawn = 1;
   public GameObject BallPrefab;

   public List<AudioClip> ClinkSounds = new List<AudioClip>();
   public List<AudioClip> BreakSounds = new List<AudioClip>();

   /// <summary>
   /// Filled once in Start, so joints created after Start are never released when the bottle
   /// breaks.
   /// </summary>
   private List<Joint2D> dependentJoints;
   private Rigidbody2D bottleBody;

   private Sprite ballSprite;

   public UnityEvent<Collision2D> GlassBottleCollisionEvent;

   bool blewUp = false;

   private AudioSource audioSource;
   // Start is called before the first frame update
   void Start()
   {
      if (this.GlassBottleCollisionEvent == null)
      {
         this.GlassBottleCollisionEvent = new GlassBottleCollisionEvent();
      }
      audioSource = GetComponent<AudioSource>();
      // The sprite is handed to every ExtraBallScript created on break; it stays null when there
      // is no BallPrefab.
      if (BallPrefab != null) ballSprite = BallPrefab.GetComponent<SpriteRenderer>().sprite;
      fillDependentJoints();
   }

   void fillDependentJoints()
   {
      dependentJoints = new List<Joint2D>();
      bottleBody = GetComponent<Rigidbody2D>();
      foreach (Joint2D joint in FindObjectsOfType<Joint2D>())
      {
         // Matches joints whose connected body is the bottle and joints placed on the bottle's own
         // body, so either end of a link is caught.
         if (joint.connectedBody == bottleBody || joint.GetComponent<Rigidbody2D>() == bottleBody)
         {
            dependentJoints.Add(joint);
         }
      }
   }

   void OnCollisionEnter2D(Collision2D collision)
   {
      if (blewUp) return;

      if (this.GlassBottleCollisionEvent == null)
      {
         this.GlassBottleCollisionEvent = new GlassBottleCollisionEvent();
      }
      this.GlassBottleCollisionEvent.Invoke(collision);
      // Example: relative speed 5 against a body of mass 5 gives 25 > 20 and breaks; mass 3 gives
      // 15 and only clinks. Hits from colliders without a rigidbody raise the event but neither
      // break nor clink.
      if (collision.rigidbody != null && ((collision.relativeVelocity.magnitude * collision.rigidbody.mass > BreakForce) || (collision.gameObject.tag=="SawBlade" )))
      {

         foreach (Joint2D joint in dependentJoints)
         {
            Destroy(joint);
         }

         if (collision.gameObject.tag == "Player")
         {
            GameManager.bottlesBusted++;
         }

         blewUp = true;

         if (CameraShaker.Instance != null)
            CameraShaker.Instance.ShakeOnce(.8f,8f,.1f,.5f);

         foreach (GameObject glassPrefab in BrokenGlass)
         {
            // The bound is drawn again on every loop check. With 2 and 5 each check draws 2, 3 or
            // 4, so every prefab yields between two and four shards.
            for (int i = 0; i < Random.Range(minBrokenGlass, maxBrokenGlass); i++)
            {
               Vector3 extents = GetComponent<SpriteRenderer>().bounds.extents;
               // Shards start at random points inside the sprite's bounds rectangle, at the
               // bottle's depth.
               Vector3 newPos = new Vector3(transform.position.x + Random.Range(-extents.x, extents.x), transform.position.y + Random.Range(-extents.y, extents.y), transform.position.z);
               GameObject glassBit = ObjectPool.GetNewBrokenGlass(glassPrefab, newPos, transform.rotation);
               Rigidbody2D glassRB = glassBit.GetComponent<Rigidbody2D>();
               glassRB.AddForce(new Vector2(Random.Range(-MaxExplodeForce, MaxExplodeForce), Random.Range(-MaxExplodeForce, MaxExplodeForce)),ForceMode2D.Impulse);
               glassRB.AddTorque(Random.Range(-MaxExplodeTorque, MaxExplodeTorque),ForceMode2D.Impulse);               
            }
         }

         if (SpawnLooseBall)
         {
            for (int i = 0; i < NumLooseBallsToSpawn; i++)
            {
               GameObject looseBall = Instantiate<GameObject>(BallPrefab);
               looseBall.GetComponent<FlingBall>().SetIsFlinged();
               looseBall.transform.position = transform.position;
               Rigidbody2D rb = looseBall.GetComponent<Rigidbody2D>();
               // Loose balls get twice the shard impulse range, ±20 per axis with the default
               // MaxExplodeForce.
               float explodeConst = MaxExplodeForce * 2;               
               rb.AddForce(new Vector2(Random.Range(-explodeConst, explodeConst), Random.Range(-explodeConst, explodeConst)), ForceMode2D.Impulse);
               rb.AddTorque(Random.Range(-MaxExplodeTorque, MaxExplodeTorque), ForceMode2D.Impulse);
            }

         }

         if (SpawnExtraBall)
         {
            for (int i = 0; i < NumExtraBallsToSpawn; i++)
            {
               GameObject newObj = new GameObject("ExtraBall");
               ExtraBallScript extraBall = newObj.AddComponent<ExtraBallScript>();
               extraBall.ballSprite = ballSprite;
               // Each extra ball is offset one unit right and one down per index: i = 0 sits on
               // the bottle, i = 1 at (+1, -1).
               newObj.transform.position = transform.position + new Vector3(i, -i);
               extraBall.startPosition = transform.position + new Vector3(i, -i);
            }
         }

         if (audioSource != null)
         {
            // The int overload picks any index of the list, so BreakSounds needs at least one clip
            // whenever there is an AudioSource.
            audioSource.clip = BreakSounds[Random.Range(0, BreakSounds.Count)];
            // Loudness follows impact speed: 10 units/s gives 0.5, and AudioSource volume tops out
            // at 1, so 20 or more plays at full volume.
            audioSource.volume = collision.relativeVelocity.magnitude * .05f;
            audioSource.Play();
         }

         // Only these components go; the GameObject and its AudioSource stay alive, so the break
         // sound can finish playing.
         Destroy(this.GetComponent<PolygonCollider2D>());
         Destroy(this.GetComponent<SpriteRenderer>());
         Destroy(this.GetComponent<Rigidbody2D>());
      }
      else if (collision.rigidbody != null)
      {
         if (audioSource != null)
         {
            // Same pick-and-scale as the break sound, so ClinkSounds also needs at least one clip.
            audioSource.clip = ClinkSounds[Random.Range(0, ClinkSounds.Count)];
            audioSource.volume = collision.relativeVelocity.magnitude * .05f;
            audioSource.Play();
         }
      }

   }


}

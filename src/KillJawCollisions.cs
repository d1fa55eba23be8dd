/*
 * Kills whatever enters the trigger through three independent checks: a cat controller on the
 * collider's object or an ancestor, an enabled AliveTest, and a Puffer_squish. One collider can
 * match several.
 */
using UnityEngine;

public class KillJawCollisions : MonoBehaviour
{
   private void OnTriggerEnter2D(Collider2D collision)
   {
      CatControllerScript catController = GameManager.getMeOrAncestorHavingComponent<CatControllerScript>(collision.gameObject)?.GetComponent<CatControllerScript>();
      if (catController != null)
      {
         catController.KillCat();
      }

      AliveTest aliveTest = collision.gameObject.GetComponent<AliveTest>();
      if (aliveTest != null && aliveTest.enabled)
      {
         Rigidbody2D collisionRB = collision.gameObject.GetComponent<Rigidbody2D>();
         // AliveTest gets twice the body's velocity as its kill force, or zero when there is no
         // rigidbody.
         Vector2 collisionForce = collisionRB ? collisionRB.velocity * 2 : Vector2.zero;
         aliveTest.Kill(collisionForce);
      }

      Puffer_squish puffer = collision.gameObject.GetComponent<Puffer_squish>();
      if (puffer != null)
      {
         puffer.KillPuffer();
      }
   }
}

/*
 * Swings a hammer held in the cat's right hand through repeating sets of strikes, all driven from
 * FixedUpdate by strikeCount, pullingBack and lastHammerStrike. The hammer rides a HingeJoint2D
 * whose motor is reversed at each limit. Each arrival at the lower limit counts a strike and plays
 * a sound. After numStrikesPerSet strikes the hinge is switched off. Once timeBetweenSets has
 * passed since the last strike, the hammer is walked back to Target and the hinge re-enabled for
 * the next set. ThrowHammer takes over the loop and launches the hammer after a short delay, and
 * DoFinalHit makes the next strike end all sets.
 */
using UnityEngine;

public class HammeringScript : MonoBehaviour
{
   public GameObject HammerPrefab;
   public GameObject hammer;
   public HingeJoint2D hammerHinge;
   /// <summary>
   /// Used both as the spawn point of a new hammer and as the rest position it is returned to
   /// between sets.
   /// </summary>
   public Vector3 Target = new Vector3(51.55f, -7.59f, 0);
   public float timeBetweenStrikes = 1.0f;
   public int numStrikesPerSet = 3;
   public float timeBetweenSets = 3.0f;
   private AudioSource hammerAudioSource;
   public AudioClip HammerImpactSound;
   public AudioClip ReverberatingPing;


   private CatControllerScript catControllerScript;

   private float lastHammerStrike = 0.0f;
   private bool pullingBack = false;
   private int strikeCount = 0;
   private bool doFinalHit = false;
   public bool FinalHitDone = false;
   private float pitchIncrease = 0.0f;

   private bool isThrowing = false;
   private Vector2 throwTarget;
   private float throwVelocity = 0;
   private float throwStartTime;

   // Start is called before the first frame update
   void Start()
   {
      catControllerScript = GetComponent<CatControllerScript>();
      // Backdating by one set interval lets the reset branch run immediately after the first
      // spawn, so the first set starts without waiting.
      lastHammerStrike = Time.time - timeBetweenSets;
   }

   public void IncreasePitchPerStrike(float increase)
   {
      this.pitchIncrease = increase;
   }

   public void DoFinalHit()
   {
      doFinalHit = true;
   }

   public void DropHammer()
   {
      Destroy(hammer.GetComponent<FixedJoint2D>());
      EnableHammerCollider();
   }

   public void ThrowHammer(Vector2 target, float velocity)
   {
      isThrowing = true;
      throwTarget = target;
      throwVelocity = velocity;
      pullingBack = false;
      throwStartTime = Time.time;
      catControllerScript.SetCatAction(CatAction.CatActions.Throw, Vector2.zero);

   }
   public void DisableHammerCollider()
   {
      hammer.GetComponent<Collider2D>().enabled = false;
   }

   public void EnableHammerCollider()
   {
      hammer.GetComponent<Collider2D>().enabled = true;
   }

   void FixedUpdate()
   {
      if (isThrowing)
      {
         // The launch happens on the first physics step at least 1.05 s after ThrowHammer set the
         // throw action.
         if (Time.time - throwStartTime >= 1.05f)
         {

            DropHammer();
            // Moves the thrown hammer to the OnlyCollidesWithTerrain layer so it collides
            // differently from the held one.
            hammer.layer = (int)GameManager.GameObjectLayers.OnlyCollidesWithTerrain;
            Vector2 forceVector = throwTarget - new Vector2(hammer.transform.position.x, hammer.transform.position.y);
            Rigidbody2D hammerBody = hammer.GetComponent<Rigidbody2D>();
            // The impulse is (desired velocity - current velocity) * mass, which sets the hammer's
            // velocity exactly. Example: mass 2, velocity (1,0), desired (0,5) gives impulse
            // (-2,10).
            hammerBody.AddForce(((forceVector.normalized * throwVelocity) - hammerBody.velocity) * hammerBody.mass, ForceMode2D.Impulse);
            hammerBody.AddTorque(throwVelocity / 15f, ForceMode2D.Impulse);
            catControllerScript.rightHand.GetComponent<Rigidbody2D>().AddForce(forceVector.normalized * throwVelocity, ForceMode2D.Impulse);
            isThrowing = false;
         }
      }
      else if (strikeCount < this.numStrikesPerSet)
      {
         if (hammer == null)
         {
            hammer = Instantiate<GameObject>(HammerPrefab, Target, Quaternion.identity);
            // The new hammer ignores collisions with this cat's own object.
            GameManager.IgnoreAllCollisions(hammer, gameObject, true);

            FixedJoint2D hammerJoint = hammer.AddComponent<FixedJoint2D>();
            hammerJoint.connectedBody = catControllerScript.rightHand.GetComponent<Rigidbody2D>();
            hammerJoint.autoConfigureConnectedAnchor = false;
            hammerJoint.connectedAnchor = new Vector2(0, 0);

            catControllerScript.disconnectRightArm(20f, false);
            // Draw order: left hand behind the hammer, right hand in front of it, so the grip
            // looks wrapped.
            catControllerScript.leftHand.GetComponent<SpriteRenderer>().sortingOrder = hammer.GetComponent<SpriteRenderer>().sortingOrder - 1;
            catControllerScript.rightHand.GetComponent<SpriteRenderer>().sortingOrder = hammer.GetComponent<SpriteRenderer>().sortingOrder + 1;
            hammerHinge = hammer.GetComponent<HingeJoint2D>();
            hammerAudioSource = hammer.GetComponent<AudioSource>();

            pullingBack = true;
            // Pushing the count past the set size sends the next step to the reset branch, which
            // seats the hammer at Target and enables the hinge before striking starts.
            strikeCount = numStrikesPerSet + 1;
         }
         if (pullingBack && hammerHinge.limitState == JointLimitState2D.UpperLimit)
         {
            JointMotor2D hingeMotor = new JointMotor2D();
            hingeMotor.maxMotorTorque = hammerHinge.motor.maxMotorTorque;
            // JointMotor2D is a struct read back as a copy, so a new motor with negated speed must
            // be assigned whole to reverse the swing.
            hingeMotor.motorSpeed = -hammerHinge.motor.motorSpeed;
            hammerHinge.motor = hingeMotor;
            pullingBack = false;
         }
         else if (!pullingBack && hammerHinge.limitState == JointLimitState2D.LowerLimit)
         {
            strikeCount++;
            lastHammerStrike = Time.time;
            JointMotor2D hingeMotor = new JointMotor2D();
            hingeMotor.maxMotorTorque = hammerHinge.motor.maxMotorTorque;
            hingeMotor.motorSpeed = -hammerHinge.motor.motorSpeed;
            hammerHinge.motor = hingeMotor;
            pullingBack = true;

            if (this.doFinalHit)
            {
               this.hammerAudioSource.pitch = 1.0f;
               this.hammerAudioSource.PlayOneShot(ReverberatingPing);
               // With lastHammerStrike at float.MaxValue, Time.time minus it is hugely negative,
               // so the reset branch never fires again and striking stops for good.
               strikeCount = numStrikesPerSet + 1;
               lastHammerStrike = float.MaxValue;
               FinalHitDone = true;
            }
            else
            {
               // Pitch climbs across every strike and every set; it is only reset to 1 by the
               // final hit. With 0.1 the strikes play at +0.1, +0.2, +0.3 and so on.
               this.hammerAudioSource.pitch += this.pitchIncrease;
               this.hammerAudioSource.PlayOneShot(HammerImpactSound);
            }

            if (strikeCount >= numStrikesPerSet)
            {
               // Switching the hinge off stops the motor swing until the reset branch turns it
               // back on.
               hammerHinge.enabled = false;

            }
         }


      }
      else if (strikeCount >= numStrikesPerSet && Time.time - lastHammerStrike > this.timeBetweenSets)
      {
         // Moves at most 0.3 units per physics step, then snaps exactly to Target and an upright
         // rotation once within 0.1.
         hammer.transform.position = Vector3.MoveTowards(hammer.transform.position, Target, .3f);
         if (Vector3.Distance(hammer.transform.position, Target) < .1f)
         {
            strikeCount = 0;
            hammer.transform.position = Target;
            hammer.transform.localRotation = Quaternion.identity;
            hammerHinge.enabled = true;
         }
      }

   }
}

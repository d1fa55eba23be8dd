/*
 * Turns a mine cart wheel hitting this object into a crash. On first contact it stops the cart's
 * drive, throws the cat off in ragdoll, spins cart and cat, and silences the wheels. In
 * FixedUpdate 0.2 s later it dumps the fish, separates cart and cat, and sets the cat flailing.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

public class MineCartBustScript : MonoBehaviour
{
    bool collided;
    float timeCollided;
    GameObject mineCart;
    GameObject cat;
    CatControllerScript catControllerScript;
    bool done;
    MineCartFish mineCartFish;
    Rigidbody2D catBody;

    void FixedUpdate()
    {
        // done makes the delayed step run once; the 0.2 s is measured in fixed time from the
        // collision.
        if(!done && collided && Time.fixedTime - timeCollided>0.2f)
        {
            mineCartFish.EjectFish();

            GameManager.IgnoreAllCollisions(mineCart, cat, true);

            if(catBody.velocity.x<0)
            {
                // Only when the cat moves left: the impulse cancels that velocity and adds 20,
                // e.g. vx −3 with total mass 2 gives 6 + 20 = 26 to the right.
                catBody.AddForce(new Vector2(-catBody.velocity.x * GameManager.getTotalMass(cat)+20, 0), ForceMode2D.Impulse);
            }

            catControllerScript.SetCatAction(CatAction.CatActions.Flail);
            
            done = true;
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if(!collided && collision.collider.gameObject.name.StartsWith("Cart_Wheel") == true)
        {
            collided = true;
            timeCollided = Time.fixedTime;

            // The cart is the wheel's parent and needs at least two WheelJoint2D components: the
            // second is disabled and the first loses its motor.
            mineCart = collision.collider.gameObject.transform.parent.gameObject;
            WheelJoint2D[] wheelJoints = mineCart.GetComponents<WheelJoint2D>();
            wheelJoints[1].enabled = false;
            wheelJoints[0].useMotor = false;

            catControllerScript = FindObjectOfType<CatControllerScript>();
            cat = catControllerScript.gameObject;

            catControllerScript.disconnectCat();
            catControllerScript.TryTossFish(true);
            catControllerScript.isFishTosser = false;
            catControllerScript.SetCatAction(CatAction.CatActions.Ragdoll);
            mineCartFish = FindObjectOfType<MineCartFish>();
            mineCartFish.enabled = true;

            mineCart.GetComponent<Rigidbody2D>().AddTorque(200, ForceMode2D.Impulse);

            catBody = GameManager.getDescendant(cat, "Cat_body").GetComponent<Rigidbody2D>();
            catBody.AddTorque(200, ForceMode2D.Impulse);

            AudioSource wheelSpin = mineCart.GetComponent<AudioSource>();
            wheelSpin.Stop();
            wheelSpin.loop = false;
            wheelSpin.playOnAwake = false;
        }
    }
}

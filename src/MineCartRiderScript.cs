/*
 * Controls a cart a cat can ride: its wheel motors, its link to a rider and when its body turns
 * dynamic. ConnectCat and DisconnectCat are called from outside on landing and on letting go, and
 * both stamp connectedTime. FixedUpdate uses that time to release the tail hinge after two seconds
 * and to wake a cart that starts static. A connected rider's PlayerControllerScript steers
 * controllable motors and keeps the cart from being destroyed on death ground.
 */
using UnityEngine;

public class MineCartRiderScript : MonoBehaviour {
	public bool startStaticUntilConnected;
	public float delayToDynamicAfterConnected = 1f;
	public bool thrustAtGo;
	public bool isMotorizedAllTheTime;
	public bool isMotorizedWhenCatConnectedOnly;
	/// <summary>
	/// Right steering and the motor started in Start or on connect use this value; left steering
	/// uses its negation.
	/// </summary>
	public float MotorSpeed = -1000f;
	public float MaxMotorTorque = 10000f;
	public bool MotorIsControllable;
	public bool DestroyOnDeathGroundCollision;
	HingeJoint2D tailJoint;
	PlayerControllerScript playerControllerScript;
	float connectedTime = float.MaxValue;	// no cat has connected yet

	void Start () {
		if (isMotorizedAllTheTime) {
			setWheelMotors(true, MotorSpeed);
		}
		if (thrustAtGo) {
			// A one-off impulse of 200 along x at start.
			GetComponent<Rigidbody2D>().AddForce(new Vector2(200, 0), ForceMode2D.Impulse);
		}
		if (startStaticUntilConnected) {
			GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Static;
		}
	}

	/// <summary>
	/// Writes the same motor to every WheelJoint2D on this object; the torque is read from
	/// MaxMotorTorque at call time, and with on false the settings are stored but the motor is
	/// unused.
	/// </summary>
	public void setWheelMotors(bool on, float speed) {
		JointMotor2D jointMotor2D = new JointMotor2D();
		jointMotor2D.motorSpeed = speed;
		jointMotor2D.maxMotorTorque = MaxMotorTorque;
		WheelJoint2D[] wheelJointArray = gameObject.GetComponents<WheelJoint2D>();
		foreach (WheelJoint2D wheelJoint2D in wheelJointArray) {
			wheelJoint2D.motor = jointMotor2D;
			wheelJoint2D.useMotor = on;
		}
	}

	public void ConnectCat(GameObject cat) {	// CALLED AFTER LANDING IN CART
		// Cats carrying AliveTest are placed 0.5 above the cart's origin and set upright.
		if (cat.GetComponent<AliveTest>() != null) {
			cat.transform.position = transform.position + new Vector3(0f, 0.5f, 0f);
			cat.transform.rotation = Quaternion.Euler(Vector3.zero);
		}
		// Only a cat with a long tail is fully connected: its tail end is hinged to the cart at a
		// fixed local anchor, and its arm and left forearm colliders are turned off until the
		// hinge is released.
		if (GameManager.getDescendant(cat, "Cat_tail_long") != null) {
			GameObject catTailEnd = GameManager.getDescendant(cat, "Cat_tail_end");
			if (catTailEnd != null) {
				tailJoint = gameObject.AddComponent<HingeJoint2D>();
				tailJoint.connectedBody = catTailEnd.GetComponent<Rigidbody2D>();
				tailJoint.autoConfigureConnectedAnchor = false;
				tailJoint.anchor = new Vector2(-.69f, .62f);
				tailJoint.connectedAnchor = new Vector2(0f, 0f);
			}
			// Setting this marks the cart as ridden: it enables steering in FixedUpdate and stops
			// death-ground destruction.
			playerControllerScript = cat.GetComponent<PlayerControllerScript>();
			GameObject catArm = GameManager.getDescendant(cat, "Cat_arm");
			if (catArm != null) {
				catArm.GetComponent<BoxCollider2D>().enabled = false;
				GameObject catForeArmLeft = GameManager.getDescendant(catArm, "Cat_forearm_left");
				if (catForeArmLeft != null) {
					catForeArmLeft.GetComponent<BoxCollider2D>().enabled = false;
				}
			}
			connectedTime = Time.fixedTime;
		}
		if (isMotorizedWhenCatConnectedOnly) {
			setWheelMotors(true, MotorSpeed);
		}
	}

	public void DisconnectCat(GameObject cat) {	// CALLED WHEN LETTING GO
		playerControllerScript = null;
		connectedTime = Time.fixedTime;
		if (tailJoint != null) {
			// Letting go within the two seconds: FixedUpdate no longer finds the tail hinge, so the
			// arm colliders are restored here.
			GameObject catArm = GameManager.getDescendant(cat, "Cat_arm");
			if (catArm != null) {
				catArm.GetComponent<BoxCollider2D>().enabled = true;
				GameObject catForeArmLeft = GameManager.getDescendant(catArm, "Cat_forearm_left");
				if (catForeArmLeft != null) {
					catForeArmLeft.GetComponent<BoxCollider2D>().enabled = true;
				}
			}
			Destroy(tailJoint);
			tailJoint = null;
		}
		GameObject catBodyGameObject = GameManager.getDescendant(cat, "Cat_body");
		// The cat must have a Cat_body descendant; it gets an impulse of (20, 30), up and along
		// +x, to throw it clear.
		catBodyGameObject.GetComponent<Rigidbody2D>().AddForce(new Vector2(20, 30), ForceMode2D.Impulse);
		if (isMotorizedWhenCatConnectedOnly) {
			setWheelMotors(false, MotorSpeed);
		}
	}

	void FixedUpdate() {
		if (tailJoint != null) {
			// Two seconds after connecting the tail hinge is released and the arm colliders are
			// restored, if the cat is still there (a cat thrown as a ball is gone).
			if (Time.fixedTime - connectedTime > 2) {
				// The cat is found again through the hinge's connected body.
				GameObject topLevelParent = tailJoint.connectedBody != null ? GameManager.getTopLevelParent(tailJoint.connectedBody.gameObject) : null;
				GameObject catArm = topLevelParent != null ? GameManager.getDescendant(topLevelParent, "Cat_arm") : null;
				if (catArm != null) {
					catArm.GetComponent<BoxCollider2D>().enabled = true;
					GameObject catForeArmLeft = GameManager.getDescendant(catArm, "Cat_forearm_left");
					if (catForeArmLeft != null) {
						catForeArmLeft.GetComponent<BoxCollider2D>().enabled = true;
					}

				}
				Destroy(tailJoint);
				tailJoint = null;
			}
		}
		// Re-set every physics step: left takes priority over right, and with neither button
		// pressed or no rider the motor is off.
		if (MotorIsControllable) {
			if (playerControllerScript != null) {
				if (playerControllerScript.PressingLeftButton) {
					setWheelMotors(true, -MotorSpeed);
				} else if (playerControllerScript.PressingRightButton) {
					setWheelMotors(true, MotorSpeed);
				} else {
					setWheelMotors(false, MotorSpeed);
				}
			} else {
				setWheelMotors(false, MotorSpeed);
			}
		}
		if (startStaticUntilConnected) {
			// connectedTime stays at its maximum until a cat connects, so a static cart turns
			// dynamic only delayToDynamicAfterConnected after a cat connects or lets go.
			if (Time.time > connectedTime + delayToDynamicAfterConnected) {
				Rigidbody2D body = GetComponent<Rigidbody2D>();
				if (body.bodyType == RigidbodyType2D.Static) {
					body.bodyType = RigidbodyType2D.Dynamic;
				}
			}
		}
	}

	void OnCollisionEnter2D(Collision2D collision) {
		if (DestroyOnDeathGroundCollision) {
			if (playerControllerScript == null) {
				// Only an empty cart is removed on hitting the death ground layer.
				if (collision.gameObject.layer == (int)GameManager.GameObjectLayers.DeathGroundLayer) {
					Destroy(gameObject);
				}
			}
		}
	}

	public void FlipCart() {
		DisconnectCat(GameManager.GetPlayer1());
		// Every rigidbody in the cart's hierarchy gets an upward impulse and a torque impulse of
		// -200, spinning it clockwise after the rider is released.
		GameObject[] children = GameManager.GetSelfAndAllChildren(gameObject, true).ToArray();
		foreach (GameObject child in children) {
			Rigidbody2D rb = child.GetComponent<Rigidbody2D>();
			if (rb != null) {
				rb.AddForce(new Vector2(0, 10), ForceMode2D.Impulse);
				rb.AddTorque(-200f, ForceMode2D.Impulse);
			}
		}
	}

	public void SpeedUp() {
		// Reads the speed from the first WheelJoint2D found and sets all of them to 1.1 times it
		// with the motor on, e.g. -1000 becomes -1100; repeated calls compound.
		float currentSpeed = GetComponent<WheelJoint2D>().motor.motorSpeed;
		setWheelMotors(true, currentSpeed * 1.1f);

	}

	/// <summary>
	/// Torque is stored first because setWheelMotors reads it.
	/// </summary>
	public void SetSpeedAndTorque(float speed, float torque) {
		MaxMotorTorque = torque;
		setWheelMotors(true, speed);
	}
}

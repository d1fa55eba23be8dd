/*
 * Drives a crane built from physics joints: one slider arm, one hinged arm and a set of wheels.
 * Start finds each joint by child object name. Each frame, an arm whose move flag is set gets its
 * motor run toward its target and stopped once the target or a joint limit is reached. The wheels
 * get a new motor only when WheelSpeed changes.
 */
using UnityEngine;
using UnityEngine.U2D;
using System.Collections.Generic;

/// <summary>
/// Other scripts set the move flags and targets, and this component clears each pair of flags
/// itself when that move finishes.
/// </summary>
public class CraneController : MonoBehaviour {
	public float SmallArmMotorSpeed = 2f;
	public float BigArmMotorSpeed = 2f;
	public bool extendingSmallArm = false;
	public bool retractingSmallArm = false;
	public float SmallArmTargetTranslation = 0;
	public bool liftingBigArm = false;
	public bool loweringBigArm = false;
	public float BigArmTargetAngle = 0f;
	public float WheelSpeed = 0;
	/// <summary>
	/// WheelSpeed as of the last frame, so the wheel motors are rewritten only when it changes; it
	/// starts at 0, so a WheelSpeed left at 0 never touches the wheels.
	/// </summary>
	float prevWheelSpeed = 0f;

	UnityEngine.SliderJoint2D smallArmSliderJoint;
	UnityEngine.HingeJoint2D bigArmHingeJoint;
	List<WheelJoint2D> wheels = new List<WheelJoint2D>();
	public int MaxLinks = 80;
	public int TargetLinks = 30;
	public float ReelLinksPerSecond = 3f;

	void Start() {
		// Find each joint component.
		foreach (GameObject child in GameManager.GetSelfAndAllChildren(gameObject, true)) { // get the child guys
			// Joints are matched by exact name for the arms, but for wheels any name containing
			// "Tire" is enough, so every such child must carry a WheelJoint2D.
			if (child.name == "Small_arm") { smallArmSliderJoint = child.GetComponent<SliderJoint2D>(); }
			else if (child.name == "Big_arm") { bigArmHingeJoint = child.GetComponent<HingeJoint2D>(); }
			else if (child.name.Contains("Tire")) { wheels.Add(child.GetComponent<WheelJoint2D>()); }
		}
		GameManager.IgnoreAllChildCollisions(gameObject);
	}

	void Update () {
		// The two flags of an arm act as one "moving" state; each operate method clears both
		// together when the move ends.
		if (extendingSmallArm || retractingSmallArm) { operateSmallArm(); }
		if (liftingBigArm || loweringBigArm) { operateBigArm(); }
		operateWheels();

	}

	void operateSmallArm() {
		// Move the small arm to the target distance.
		float motorSpeed = extendingSmallArm ? -SmallArmMotorSpeed : SmallArmMotorSpeed;
		
		// Turn on the motor.
		smallArmSliderJoint.useMotor = true;

		// Save the motor.
		float maxMotorTorque = smallArmSliderJoint.motor.maxMotorTorque;
		// JointMotor2D is a struct, so the whole motor is rebuilt and assigned back, keeping the
		// torque limit and changing only the speed.
		JointMotor2D tempMotor = new JointMotor2D(); tempMotor.maxMotorTorque = maxMotorTorque; tempMotor.motorSpeed = motorSpeed;
		smallArmSliderJoint.motor = tempMotor;

		// Extending drives the slider with negative speed, so translation falls and the move ends
		// at the lower limit or at or below the target; retracting mirrors this upward.
		if (extendingSmallArm && (smallArmSliderJoint.limitState == JointLimitState2D.LowerLimit || smallArmSliderJoint.jointTranslation <= SmallArmTargetTranslation) || 
			retractingSmallArm && (smallArmSliderJoint.limitState == JointLimitState2D.UpperLimit || smallArmSliderJoint.jointTranslation >= SmallArmTargetTranslation)) {
			extendingSmallArm = false;
			retractingSmallArm = false;
			// The motor stays enabled at zero speed, which holds the arm in place.
			tempMotor.motorSpeed = 0f;
			smallArmSliderJoint.motor = tempMotor; //stop arm movement
		}
	}

	void operateBigArm() {
		// Move the big arm to the target angle.
		float motorSpeed = liftingBigArm ? BigArmMotorSpeed : -BigArmMotorSpeed;

		// Turn on the motor.
		bigArmHingeJoint.useMotor = true; 

		// Save the motor.
		float maxMotorTorque = bigArmHingeJoint.motor.maxMotorTorque;
		JointMotor2D tmpMotor = new JointMotor2D(); tmpMotor.maxMotorTorque = maxMotorTorque; tmpMotor.motorSpeed = motorSpeed;
		bigArmHingeJoint.motor = tmpMotor;

		// Lifting uses positive speed, so the angle rises and the move ends at the upper limit or
		// once the angle reaches BigArmTargetAngle; lowering mirrors this.
		if (liftingBigArm && (bigArmHingeJoint.limitState == JointLimitState2D.UpperLimit || bigArmHingeJoint.jointAngle >= BigArmTargetAngle) || 
			loweringBigArm && (bigArmHingeJoint.limitState == JointLimitState2D.LowerLimit || bigArmHingeJoint.jointAngle <= BigArmTargetAngle)) {
			liftingBigArm = false;
			loweringBigArm = false;
			tmpMotor.motorSpeed = 0f;
			bigArmHingeJoint.motor = tmpMotor; //stop big arm movement
		}
	}

	void operateWheels() {
		// Set the wheel speed with the motor.
		if (WheelSpeed != prevWheelSpeed) {
			// All wheels share the torque limit of the first wheel found, so at least one tire
			// must exist once WheelSpeed changes.
			JointMotor2D tmpMotor = new JointMotor2D(); tmpMotor.maxMotorTorque = wheels[0].motor.maxMotorTorque; tmpMotor.motorSpeed = WheelSpeed;
			foreach (WheelJoint2D w in wheels) {
				w.motor = tmpMotor;
			}
		}
		prevWheelSpeed = WheelSpeed;
	}
}

/*
 * Makes a slider joint's motor run back and forth: each physics step reads the joint's limit
 * state, and on the step it newly reaches the upper or lower limit, the motor speed is negated
 * while its torque is kept.
 */
using UnityEngine;

public class SliderMovement : MonoBehaviour
{
    Rigidbody2D body;
    public SliderJoint2D sliderJoint;
    JointLimitState2D prevState;

    // Start is called before the first frame update
    void Start()
    {
        body = gameObject.GetComponent<Rigidbody2D>();
        if (body == null)
        {
            body = gameObject.AddComponent<Rigidbody2D>();
        }
        // Any joint set in the inspector is replaced by the one on this object, which is added if
        // missing.
        sliderJoint = gameObject.GetComponent<SliderJoint2D>();
        if (sliderJoint == null)
        {
            sliderJoint = gameObject.AddComponent<SliderJoint2D>();
        }
    }

    void FixedUpdate()
    {
        if (sliderJoint.limitState != prevState)
        {
            if (sliderJoint.limitState == JointLimitState2D.UpperLimit || sliderJoint.limitState == JointLimitState2D.LowerLimit)
            {
                MotorReverse();
            }
        }
        prevState = sliderJoint.limitState;
    }

    void MotorReverse()
    {
        JointMotor2D new_motor = new JointMotor2D();
        new_motor.motorSpeed = sliderJoint.motor.motorSpeed * -1.0f;
        new_motor.maxMotorTorque = sliderJoint.motor.maxMotorTorque;
        sliderJoint.motor = new_motor;

    }
}

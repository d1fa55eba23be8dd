/*
 * Drives one hinge joint toward a target angle for a bounded time, either by setting the joint's
 * motor or, when MinimizeReactionTorque is set, by turning the connected body's transform
 * directly. Each Run takes one step. The first call stamps the start time. A call ends the motion
 * at MaxTime, or once the angle has crossed the target and MinTime has passed, and otherwise takes
 * one drive step. Ending switches the motor off and takes back any sprite turn, and Reset lets the
 * same motion run again.
 */
using UnityEngine;

public class CatMotion
{
    public CatMotion(HingeJoint2D theJoint,float targetAngle,bool motorOn, float speed, float maxTorque, float minTime, float maxTime, bool minimizeReactionTorque = false)
    {
        TheJoint = theJoint;
        TargetAngle = targetAngle;
        MotorOn = motorOn;
        Speed = speed;
        MaxTorque = maxTorque;
        MinTime = minTime;
        MaxTime = maxTime;
        MinimizeReactionTorque = minimizeReactionTorque;
    }

    public HingeJoint2D TheJoint { get; private set; }
    public float TargetAngle { get; private set; }
    public bool MotorOn { get; private set; }
    public float Speed { get; private set; }
    public float MaxTorque { get; private set; }
    public float MinTime { get; private set; }
    public float MaxTime { get; private set; }
    public bool MinimizeReactionTorque { get; set; }
    public bool HasStarted { get; private set; }
    public float StartTime { get; private set; }
    public bool HasEnded { get; private set; }

    /// <summary>
    /// Latches true once the joint angle crosses TargetAngle, and only the motor path clears it
    /// again, when the joint drifts more than 15 degrees away.
    /// </summary>
    private bool _targetReached = false;
    /// <summary>
    /// Angle from the previous step, used to spot the target being crossed between two steps rather
    /// than hit exactly.
    /// </summary>
    private float _prevJointAngle;

    public void Run()
    {
        if (HasEnded || TheJoint == null) return;

        if (!HasStarted)
        {
            StartTime = Time.fixedTime;
            HasStarted = true;
            _prevJointAngle = TheJoint.jointAngle; // initialize the angle for the first go
        }

        float timeElapsed = Time.fixedTime - StartTime;

        // MaxTime is checked before the target, so it caps the motion even if the target is never
        // reached.
        if (timeElapsed >= MaxTime)
        {
            HasEnded = true;
            TheJoint.useMotor = false;
            undoSpriteRotation();
            return;
        }

        // A crossing is any step where the angle moves from one side of the target to the other or
        // lands on it: with a target of 30, a step from 25 to 34 counts.
        if ((_prevJointAngle <= TargetAngle && TheJoint.jointAngle >= TargetAngle)
            || (_prevJointAngle >= TargetAngle && TheJoint.jointAngle <= TargetAngle))
            _targetReached = true;

        // After the target is reached, the drive keeps working on the joint until MinTime has
        // passed.
        if (_targetReached && timeElapsed >= MinTime)
        {
            HasEnded = true;
            TheJoint.useMotor = false;
            undoSpriteRotation();
            return;
        }

        if (MinimizeReactionTorque)
        {
            performSpriteRotation();
        }
        else
        {
            performMotorMotion();
        }
        _prevJointAngle = TheJoint.jointAngle;
    }

    private void performForceMotion()
    {
        float desiredSpeed = TargetAngle - TheJoint.jointAngle;

        if (!_targetReached)
        {
            TheJoint.useLimits = false;
            GameObject attachedGameObject = TheJoint.connectedBody.gameObject;
            Vector3 gameObjectPosition = attachedGameObject.transform.position;

            Vector2 farEndConnectedBody = getOppositeEndOfConnectedBody();

            float degreePerpendicular = desiredSpeed > 0 ? attachedGameObject.transform.rotation.eulerAngles.z - 180 + 90 : attachedGameObject.transform.rotation.eulerAngles.z - 180 - 90;

            Vector2 forceDirection = new Vector2(Mathf.Cos(Mathf.Deg2Rad * degreePerpendicular), Mathf.Sin(Mathf.Deg2Rad * degreePerpendicular));

            float distFromTarget = Mathf.Abs(desiredSpeed);

            float intensity = Speed;

            if(distFromTarget < 100)
            {
                intensity *= distFromTarget/100;
            }
            TheJoint.connectedBody.AddForceAtPosition(forceDirection * intensity, farEndConnectedBody);
        }
        else
        {
            if (Mathf.Abs(desiredSpeed) > 15)
            {
                _targetReached = false;
            }
        }
        TheJoint.useMotor = MotorOn;
    }

    private Vector2 getOppositeEndOfConnectedBody() // returns vector for far end of connected body, in proper unity coordinates
    {
        GameObject attachedGameObject = TheJoint.connectedBody.gameObject;
        float radiansZ = Mathf.Deg2Rad * (attachedGameObject.transform.rotation.eulerAngles.z - 180);
        Sprite sprite = attachedGameObject.GetComponent<SpriteRenderer>().sprite;
        float maxLen = (sprite.rect.width > sprite.rect.height ? sprite.rect.width : sprite.rect.height) / sprite.pixelsPerUnit;
        float radius = maxLen * 0.5f; // half because rotation is about center
        return new Vector2(attachedGameObject.transform.position.x + Mathf.Cos(radiansZ) * radius, attachedGameObject.transform.position.y + Mathf.Sin(radiansZ) * radius);
    }

    float spriteOffset = 0f;
    // All that performSpriteRotation has turned the sprite by, for the undo to take back.
    float spriteTurn = 0f;

    Vector2 clockWise = new Vector2(1f, -1f);
    Vector2 counterClockWise = new Vector2(-1f, 1f);

    private void performSpriteRotation()
    {
        float desiredSpeed = TargetAngle - (TheJoint.jointAngle + spriteOffset);

        // Once the target is latched, the whole turn is taken back at once and spriteOffset
        // restarts from zero.
        if (_targetReached)
        {
            undoSpriteRotation();
        }
        else
        {
            GameObject attachedGameObject = TheJoint.connectedBody.gameObject;
            Vector2 nearEnd = getNearEndOfConnectedBody();
            // The offset moves Speed * fixedDeltaTime further toward the target each step, and the
            // body is turned by the whole offset, so turns grow: with Speed 90 and a 0.02 s step
            // the offset runs 1.8, 3.6, 5.4 and spriteTurn totals 1.8, 5.4, 10.8.
            spriteOffset = desiredSpeed > 0? spriteOffset + Speed * Time.fixedDeltaTime: spriteOffset - Speed * Time.fixedDeltaTime;
            attachedGameObject.transform.Rotate(new Vector3(0, 0, spriteOffset));
            spriteTurn += spriteOffset;
        }

        TheJoint.useMotor = MotorOn;
    }

    /// <summary>
    /// Turns the sprite back by the whole of its accumulated turn, and clears it, so a motion that
    /// ends or runs again leaves no turn behind.
    /// </summary>
    private void undoSpriteRotation()
    {
        if (spriteTurn != 0f)
        {
            TheJoint.connectedBody.gameObject.transform.Rotate(new Vector3(0, 0, -spriteTurn));
        }
        spriteOffset = 0f;
        spriteTurn = 0f;
    }

    private Vector2 getNearEndOfConnectedBody() // returns vector for near end of connected body, in proper unity coordinates
    {
        // Takes half the sprite's longer side in world units and subtracts that distance from the
        // body's position along its z rotation less 180 degrees. For example, a 200 by 50 pixel
        // sprite at 100 pixels per unit gives a distance of 1.
        GameObject attachedGameObject = TheJoint.connectedBody.gameObject;
        float radiansZ = Mathf.Deg2Rad * (attachedGameObject.transform.rotation.eulerAngles.z - 180);
        Sprite sprite = attachedGameObject.GetComponent<SpriteRenderer>().sprite;
        float maxLen = (sprite.rect.width > sprite.rect.height ? sprite.rect.width : sprite.rect.height) / sprite.pixelsPerUnit;
        float radius = maxLen * 0.5f; // half because rotation is about center
        return new Vector2(attachedGameObject.transform.position.x - Mathf.Cos(radiansZ) * radius, attachedGameObject.transform.position.y - Mathf.Sin(radiansZ) * radius);
    }

    private void performMotorMotion()
    {
        // JointMotor2D is a struct, so the motor is built fresh and assigned whole, and motorSpeed
        // stays 0 on any branch that does not set it.
        JointMotor2D theMotor = new JointMotor2D();
        theMotor.maxMotorTorque = MaxTorque;

        if (!_targetReached)
        {
            theMotor.motorSpeed = TheJoint.jointAngle < TargetAngle ? Speed : Speed * -1;
        }
        else
        {
            // Near the target the speed is proportional to the error: at angle 25 with target 30
            // the speed is 5, and within 1 degree it is 0. Beyond 15 degrees the latch clears, so
            // this step leaves the speed at 0 and full speed resumes on the next step.
            float desiredSpeed = TargetAngle - TheJoint.jointAngle;
            if (Mathf.Abs(desiredSpeed) > 15)
            {
                _targetReached = false;
            }
            else if (Mathf.Abs(desiredSpeed) > 1)
            {
                theMotor.motorSpeed = desiredSpeed;
            }
            else
            {
                theMotor.motorSpeed = 0;
            }
        }

        // The motor is written back only when torque or speed differ from what the joint already
        // holds.
        if ( TheJoint.motor.maxMotorTorque != MaxTorque || TheJoint.motor.motorSpeed != theMotor.motorSpeed)
        {
            TheJoint.motor = theMotor;
        }

        TheJoint.useMotor = MotorOn;
    }
    
    /// <summary>
    /// The start time and previous angle are taken afresh on the next Run because HasStarted is
    /// cleared.
    /// </summary>
    public void Reset()
    {
        _targetReached = false;
        HasEnded = false;
        HasStarted = false;
    }
}

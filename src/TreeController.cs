/*
 * Pushes a hinged tree back toward angle zero with a motor whose speed grows with how far the tree
 * bends. On hard hits it plays the parent's sound and sheds leaves.
 */
using UnityEngine;

public class TreeController : MonoBehaviour
{
    private HingeJoint2D hingeJoint;

    public float MaxMotorSpeed = 100;

    public GameObject LeafPrefab;

    private AudioSource audioSource;

    // Start is called before the first frame update
    void Start()
    {
        hingeJoint = GetComponent<HingeJoint2D>();
        // The null-conditional leaves audioSource null when there is no parent, and the collision
        // code checks for that.
        audioSource = transform.parent?.GetComponent<AudioSource>();
    }

    void FixedUpdate()
    {
        if (hingeJoint.jointAngle > 0)
        {
            JointMotor2D motor = new JointMotor2D();
            motor.maxMotorTorque = hingeJoint.motor.maxMotorTorque;
            // Speed is proportional to the angle's share of the max limit. For example, angle 10
            // with limit 20 and MaxMotorSpeed 100 gives -50.
            motor.motorSpeed = (-1 * MaxMotorSpeed) * (hingeJoint.jointAngle / hingeJoint.limits.max);

            hingeJoint.motor = motor;
        }
        else
        {
            JointMotor2D motor = new JointMotor2D();
            motor.maxMotorTorque = hingeJoint.motor.maxMotorTorque;
            // Dividing by the negative min limit gives a positive ratio. For example, angle -10
            // with min -20 gives +50, and angle 0 gives 0.
            motor.motorSpeed = MaxMotorSpeed * (hingeJoint.jointAngle / hingeJoint.limits.min);

            hingeJoint.motor = motor;
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (LeafPrefab != null)
        {
            // Only impacts whose relative speed exceeds 5 make sound or leaves.
            if (collision.relativeVelocity.magnitude > 5)
            {
                if (audioSource != null && !audioSource.isPlaying)
                {
                    // Volume scales with impact speed times a random factor from 0 to 1. For
                    // example, speed 8 gives at most 0.8.
                    audioSource.PlayOneShot(audioSource.clip, collision.relativeVelocity.magnitude * .1f * UnityEngine.Random.value);
                }

                for (int i = 0; i < UnityEngine.Random.Range(1, 4); i++)
                {
                    GameObject leaf = Instantiate(LeafPrefab, collision.transform.position, Quaternion.identity);
                    // Pushes each leaf against the impact direction, scaling each axis by its own
                    // random factor between -0.1 and 0.1.
                    leaf.GetComponent<Rigidbody2D>().AddForce(-collision.relativeVelocity * new Vector2(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f)));
                    leaf.transform.Rotate(new Vector3(UnityEngine.Random.Range(0, 365), UnityEngine.Random.Range(0, 365), UnityEngine.Random.Range(0, 365)));
                    leaf.AddComponent<DestroyTimer>();
                }
            }
        }
    }
}

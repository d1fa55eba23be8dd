using UnityEngine;

public class CraneArmController : MonoBehaviour
{
    public AudioClip ArmLoweringSound;
    public AudioClip ArmRaisingSound;
    public AudioClip ArmStoppingSound;
    public AudioClip ArmIdleSound;
    public AudioClip ImpactSound;
    public bool IdleAfterSound = true;
    private AudioSource audioSource;
    private bool isIdling = false;

    // Start is called before the first frame update
    void Start()
    {
        // Needs an AudioSource on this object; without one Update throws every frame.
        audioSource = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        // Check if we should start idling sound again after a sound effect is done
        if (IdleAfterSound && !isIdling && !audioSource.isPlaying)
        {
            IdleArm();
        }
    }

    public void LowerArm()
    {
        StopIdling(); // Stop idling to play the lowering sound
        audioSource.PlayOneShot(ArmLoweringSound);
    }

    public void RaiseArm()
    {
        StopIdling(); // Stop idling to play the raising sound
        audioSource.PlayOneShot(ArmRaisingSound);
    }

    public void StopArm()
    {
        StopIdling(); // Stop idling to play the stopping sound
        audioSource.PlayOneShot(ArmStoppingSound);
    }

    public void IdleArm()
    {
        // Set so Update stops calling IdleArm while the loop plays.
        isIdling = true;
        audioSource.clip = ArmIdleSound;
        audioSource.loop = true;
        audioSource.Play();
    }

    public void StopIdling()
    {
        // With IdleAfterSound on, clearing the flag lets Update restart the hum next frame.
        isIdling = false;
        audioSource.Stop();
    }

    /// <summary>
    /// Volume scales with hit speed: a relative speed of 10 plays at 0.5, and 20 at 1.0.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Play the impact sound
        audioSource.PlayOneShot(ImpactSound, collision.relativeVelocity.magnitude * 0.05f);

    }
}

/*
 * Holds per-waypoint settings for a boss path: movement and rotation speed, animation and tint, an
 * optional projectile with its velocity range and delay, and a sound with a pitch shift.
 */
using UnityEngine;

public class BossPathPointVars : MonoBehaviour
{
    public float speed = 0.1f;
    public float rotationSpeed = 1;

    public enum BossAnimations {Swim, SwimLight, Backstroke, Flailing, Roar, SwimAndBite, None};
    public BossAnimations BossAnimation;
    public float animationSpeed = 1;

    public Color BossColor = Color.white;

    public enum SpitObjects { empty, Puffer, RadioactiveBall};
    public SpitObjects ObjectToShoot;
    public Vector2 shotVelocityMin;
    public Vector2 shotVelocityMax;
    public float shotDelay;

    public AudioClip SoundToPlay;
    public float SoundPitchShift;
}

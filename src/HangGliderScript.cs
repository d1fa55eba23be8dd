using UnityEngine;

/// <summary>
/// Marks a hang glider. A cat holding one of its bars glides: CatControllerScript lifts its
/// braking while connected.
/// </summary>
public class HangGliderScript : MonoBehaviour
{
}

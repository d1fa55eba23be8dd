/*
 * Declares an empty MonoBehaviour with no fields, methods or behaviour.
 */
using UnityEngine;

public class AliveTest20201001 : MonoBehaviour
{
}

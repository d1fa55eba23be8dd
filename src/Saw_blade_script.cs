using System;
using UnityEngine;

/// <summary>
/// A saw blade; every blade tells OnCollided what it hit.
/// </summary>
public class Saw_blade_script : MonoBehaviour
{
    public static event Action<GameObject> OnCollided;

    void OnCollisionEnter2D(Collision2D collision)
    {
        OnCollided?.Invoke(collision.gameObject);
    }
}

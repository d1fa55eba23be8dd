/*
 * Drifts a bubble by a random, mass-scaled force each physics step and sends it back to a shared
 * pool when popped.
 */
using UnityEngine;

public class WaterBubbleScript : MonoBehaviour
{
    private Rigidbody2D rigidBody;

    private void Start()
    {
        rigidBody = GetComponent<Rigidbody2D>();
    }

    void FixedUpdate()
    {
        rigidBody.AddForce(new Vector2(Random.Range(-1f, 1f) * rigidBody.mass, Random.Range(0f, 1f) * rigidBody.mass));
    }

    public void Pop()
    {
        ObjectPool.WaterBubbles.Enqueue(gameObject);
        gameObject.SetActive(false);
    }
}

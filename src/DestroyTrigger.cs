using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Destroys dynamic bodies that enter this trigger, except objects tagged WaterBubble and objects
/// on the listed layers.
/// </summary>
public class DestroyTrigger : MonoBehaviour
{
    public List<int> ignoreLayers = new List<int>();
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        Rigidbody2D rb = collision.gameObject.GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            // The check is on the body's type, so kinematic and static bodies survive even when
            // not on an ignored layer.
            if (rb.gameObject.tag != "WaterBubble" && !ignoreLayers.Contains(collision.gameObject.layer) && rb.bodyType == RigidbodyType2D.Dynamic)
            {
                Destroy(collision.gameObject);
            }
        }
    }
}

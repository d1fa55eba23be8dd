using UnityEngine;

/// <summary>
/// Spins the object about Z while rotate is set.
/// </summary>
public class Rotate_object : MonoBehaviour
{
    public bool rotate = false;
    public float rotationSpeed = 0.1f;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    /// <summary>
    /// The rotation runs in FixedUpdate, so rotationSpeed means degrees per physics step, not per
    /// second.
    /// </summary>
    private void FixedUpdate()
    {
        if (rotate == true)
        {
            transform.Rotate(new Vector3(0, 0, rotationSpeed));
        }
    }
}

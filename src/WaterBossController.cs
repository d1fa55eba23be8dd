using UnityEngine;

/// <summary>
/// Has no behaviour; it only serves as an empty component.
/// </summary>
public class WaterBossController : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

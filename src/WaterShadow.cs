using UnityEngine;

/// <summary>
/// Holds the object to shadow; Start and Update are both empty, so the component has no effect at
/// runtime.
/// </summary>
public class WaterShadow : MonoBehaviour
{
    public GameObject ObjectToShadow;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}

using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Empty behaviour; it does nothing when attached.
/// </summary>
public class MoveAroundRandomly : MonoBehaviour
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

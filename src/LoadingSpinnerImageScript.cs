using UnityEngine;

public class LoadingSpinnerImageScript : MonoBehaviour
{
    /// <summary>
    /// Spin rate swings between the limits, reversing direction of acceleration whenever a limit is
    /// passed.
    /// </summary>
    public float currentSpinRate = 0;
    public float maxSpinRate = 360 * 4;
    public float minSpinRate = -360 * 4;
    public float acceleration = 20;
    // Update is called once per frame
    void Update()
    {
        // Uses the fixed step rather than frame time, so the spin speed depends on frame rate.
        currentSpinRate += Time.fixedDeltaTime * acceleration;
        if (currentSpinRate > maxSpinRate || currentSpinRate < minSpinRate)
        {
            acceleration = -1 * acceleration;
        }
        transform.Rotate(new Vector3(0, 0, currentSpinRate * Time.fixedDeltaTime));
    }
}

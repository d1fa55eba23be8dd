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
        // Uses the real frame time, so the spin keeps its speed at any frame rate and while paused.
        currentSpinRate += Time.unscaledDeltaTime * acceleration;
        if (currentSpinRate > maxSpinRate || currentSpinRate < minSpinRate)
        {
            acceleration = -1 * acceleration;
        }
        transform.Rotate(new Vector3(0, 0, currentSpinRate * Time.unscaledDeltaTime));
    }
}

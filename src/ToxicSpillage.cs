/*
 * Grows a sprite toward a target scale while fading its alpha, then disables itself once the x
 * scale reaches the target.
 */
using UnityEngine;

public class ToxicSpillage : MonoBehaviour
{
    public Vector3 TargetScale;

    public float scaleSpeed;
    public float dissipateSpeed;

    private SpriteRenderer spriteRenderer;


    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// Each second adds TargetScale times scaleSpeed, so from zero scale with scaleSpeed 0.5 the x
    /// target is reached after two seconds.
    /// </summary>
    void Update()
    {
        // Increase size over time
        transform.localScale += TargetScale * scaleSpeed * Time.deltaTime;

        // Dissipate over time
        spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, spriteRenderer.color.a - Time.deltaTime * dissipateSpeed);

        // Stop once the target size is reached
        if (transform.localScale.x >= TargetScale.x)
        {
            GetComponent<ToxicSpillage>().enabled = false;
        }
    }

}

/*
 * Fades a TextMeshProUGUI's alpha in or out over FadeSpeed seconds whenever FadeIn or FadeOut is
 * switched on, and clears the flag when the fade completes.
 */
using UnityEngine;
using TMPro;

public class FadeUITextScript : MonoBehaviour
{
    public float FadeSpeed = 3;
    public bool FadeIn;
    public bool FadeOut;
    private TextMeshProUGUI fadeTextText;
    private float fadeStartTime = 0;

    private bool prevFadeIn;
    private bool prevFadeOut;

    // Start is called before the first frame update
    void Start()
    {
        fadeTextText = GetComponent<TextMeshProUGUI>();
        if (FadeIn || FadeOut)
        {
            fadeStartTime = Time.time;
        }
        prevFadeIn = FadeIn;
        prevFadeOut = FadeOut;
    }

    // Update is called once per frame
    void Update()
    {
        // A rising edge of either flag resets the start time; the prev fields hold last frame's
        // values.
        if ((!prevFadeIn && FadeIn) || (!prevFadeOut && FadeOut))
        {
            fadeStartTime = Time.time;
        }
        prevFadeIn = FadeIn;
        prevFadeOut = FadeOut;

        float timeElapsed = Time.time - fadeStartTime;
        float alpha = timeElapsed / FadeSpeed;
        // FadeOut takes precedence; alpha is not clamped, so 1 - alpha can go below 0 on the last
        // frame before the flag clears.
        if (FadeOut)
        {
            fadeTextText.color = new Color(fadeTextText.color.r, fadeTextText.color.g,
                fadeTextText.color.b, 1 - alpha);
            if (alpha >= 1)
            {
                FadeOut = false;
            }
        }
        else if (FadeIn)
        {
            fadeTextText.color = new Color(fadeTextText.color.r, fadeTextText.color.g,
                fadeTextText.color.b, alpha);
            if (alpha >= 1)
            {
                FadeIn = false;
            }
        }

    }
}

/*
 * Fades an Image's alpha in or out when FadeIn or FadeOut is set, timing from fadeStartTime. On a
 * Canvas it moves the image to the front while fading in and behind everything once faded out.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeImageScript : MonoBehaviour
{
    /// <summary>
    /// Works as the fade's duration in seconds: alpha is elapsed time divided by FadeSpeed, so with
    /// 3, alpha is 0.5 after 1.5 s of fading in.
    /// </summary>
    public float FadeSpeed = 3;
    public bool FadeIn;
    public bool FadeOut;
    private Image fadeImage;
    public float fadeStartTime;

    private bool prevFadeIn;
    private bool prevFadeOut;
    private Canvas canvas;

    // Start is called before the first frame update
    void Start()
    {
        fadeImage = GetComponent<Image>();
        canvas = GetComponent<Canvas>();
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
        // Restarts the timer when either flag turns on, so a fade begun by another script starts
        // from zero.
        if ((!prevFadeIn && FadeIn) || (!prevFadeOut && FadeOut))
        {
            fadeStartTime = Time.time;
        }
        prevFadeIn = FadeIn;
        prevFadeOut = FadeOut;

        float timeElapsed = Time.time - fadeStartTime;
        float alpha = timeElapsed / FadeSpeed;
        // FadeOut wins if both flags are set.
        if (FadeOut)
        {
            fadeImage.color = new Color(fadeImage.color.r, fadeImage.color.g,
                fadeImage.color.b, 1 - alpha);
            if (alpha >= 1)
            {
                FadeOut = false;
                if (canvas != null)
                {
                    canvas.sortingOrder = -1;
                }
            }
        } else if (FadeIn)
        {
            if (canvas != null)
            {
                canvas.sortingOrder = 100;
            }
            fadeImage.color = new Color(fadeImage.color.r, fadeImage.color.g,
                fadeImage.color.b, alpha);
            if (alpha >= 1)
            {
                FadeIn = false;
            }
        }

    }
}

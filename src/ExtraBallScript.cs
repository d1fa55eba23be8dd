using UnityEngine;

/// <summary>
/// An extra ball earned from coins, a crate or a bottle: it shows the ball where it was earned,
/// flies to the lives counter at the top panel's right edge, at the top of the screen, and, on
/// arriving, gives the player one more ball.
/// </summary>
public class ExtraBallScript : MonoBehaviour
{
    public Sprite ballSprite;
    public Vector3 startPosition;
    public float flightTime = 1f;

    float startTime;
    RectTransform scoreRT;

    void Start()
    {
        gameObject.AddComponent<SpriteRenderer>().sprite = ballSprite;
        startTime = Time.time;
        scoreRT = GameManager.getDescendant(GameObject.Find("ScoreCanvas"), "TopPanel").GetComponent<RectTransform>();
    }

    void Update()
    {
        Vector3 livesCounter = Camera.main.ScreenToWorldPoint(new Vector3(scoreRT.offsetMax.x + scoreRT.anchoredPosition.x, Screen.height));
        livesCounter.z = startPosition.z;
        float flown = (Time.time - startTime) / flightTime;
        transform.position = Vector3.Lerp(startPosition, livesCounter, flown);
        if (flown >= 1)
        {
            GameManager.numBalls += 1;
            Destroy(gameObject);
        }
    }
}

/*
 * Collects a coin when the player touches it. The coin flies at a constant speed toward the score
 * panel's top edge and adds to the shared coin count. Every hundredth coin resets the count and
 * spawns nine extra balls, one per interval. The object destroys itself only after it has arrived,
 * its sound has finished and every extra ball has spawned.
 */
using UnityEngine;

public class CoinScript : MonoBehaviour
{
    GameObject scoreCanvas;
    public Vector3 startPosition;
    Vector3 endPosition;
    float startTime;

    AudioSource audioSource;
    bool triggered;

    public float speed = 100;
    float extraBallsTime = -1;
    public float timeBetweenExtraBalls = 0.2f;

    int extraBalls = 0;
    public Sprite ballSprite;

    // Start is called before the first frame update
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        if (triggered)
        {
            float distCovered = speed * (Time.time - startTime);
            float journeyLength = Vector3.Distance(startPosition, endPosition);

            if (distCovered > journeyLength)
            {
                // Waiting for the sound and the pending spawns keeps the object alive, because the
                // spawning loop below runs in this Update.
                if (!audioSource.isPlaying && extraBalls == 0)
                {
                    Destroy(gameObject);
                }
            }
            else
            {
                // Moves along the straight start-to-end line. The final frame may stop short of
                // the end by up to one frame's step.
                transform.position = startPosition + distCovered * (endPosition - startPosition).normalized;
            }
        }

        if (extraBalls > 0)
        {
            // The first ball spawns one interval after pickup. With the default 0.2 and nine
            // balls, the last one appears about 1.8 seconds later.
            if (Time.time - timeBetweenExtraBalls  >= extraBallsTime)
            {
                extraBallsTime = Time.time;
                extraBalls--;

                GameObject extraBallGameObject = new GameObject("ExtraBall");

                ExtraBallScript extraBallScript = extraBallGameObject.AddComponent<ExtraBallScript>();
                extraBallScript.ballSprite = ballSprite;

                extraBallGameObject.transform.position = startPosition;
                extraBallScript.startPosition = startPosition;
            }
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (GameManager.getTopLevelParent(collision.gameObject).transform.tag == "Player" && audioSource != null)
        {
            // Plays the clip at a random volume between 0 and 1.
            audioSource.PlayOneShot(audioSource.clip, Random.value);

            // Disabling the collider stops the same coin from being counted twice.
            GetComponent<Collider2D>().enabled = false;

            scoreCanvas = GameObject.Find("ScoreCanvas");
            RectTransform scoreRT = GameManager.getDescendant(scoreCanvas, "TopPanel").GetComponent<RectTransform>();

            // Takes x from the panel's offset plus its anchored position and y from the top of the
            // screen.
            endPosition = Camera.main.ScreenToWorldPoint(new Vector3(scoreRT.offsetMax.x + scoreRT.anchoredPosition.x, Screen.height));
            endPosition.z = 0;

            startPosition = transform.position;

            startTime = Time.time;

            triggered = true;

            GameManager.numCoins++;

            if (GameManager.numCoins == 100)
            {
                GameManager.numCoins = 0;
                extraBalls = 9;
                extraBallsTime = Time.time;
            }
        }
    }
}

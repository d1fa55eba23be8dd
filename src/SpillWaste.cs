using UnityEngine;

public class SpillWaste : MonoBehaviour
{
    public GameObject ToxicWastePrefab;
    public float ReleaseRate; //Time between releases
    public float ReleaseRadius;

    public int WasteCount = 10; //Number of waste objects to release

    private float lastReleaseTime;

    Rigidbody2D rb;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();

    }
    void Update()
    {
        // Disabling only stops later frames, so this frame ends here.
        if(WasteCount <= 0)
        {
            GetComponent<SpillWaste>().enabled = false;
            return;
        }
        // Waste only drops while gravity is inverted, i.e. the container is flipped.
        if (rb.gravityScale < 0)
        {
            if (Time.time - lastReleaseTime >= ReleaseRate)
            {
                // Calculate random position within the release radius
                Vector3 releasePosition = transform.position + new Vector3(Random.Range(-ReleaseRadius, ReleaseRadius), Random.Range(-ReleaseRadius, ReleaseRadius));

                // Instantiate toxic waste at the random position
                Instantiate(ToxicWastePrefab, releasePosition, Quaternion.identity);
                WasteCount--; //One less waste object left to release
                lastReleaseTime = Time.time;
            }
        }
    }
}

using UnityEngine;

public class CreateCoinTrail : MonoBehaviour
{
    public GameObject CoinPrefab;

    public float distanceBetweenCoins = 5.0f;

    private GameObject CoinTrail;

    private GameObject prevCoin;

    private Vector3 prevPos;
    void Start()
    {
        CoinTrail = GameObject.Find("Coin Trail");
        if (CoinTrail == null) CoinTrail = new GameObject("Coin Trail");
        prevPos = transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        // The first frame always places one because prevCoin starts null.
        if (prevCoin == null || Vector3.Distance(prevPos, transform.position) > distanceBetweenCoins)
        {
            prevCoin = Instantiate(CoinPrefab, transform.position, Quaternion.identity, CoinTrail.transform);
            prevPos = transform.position;
        }
    }
}

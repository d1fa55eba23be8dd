/*
 * Scatters a grid of white-pixel sprites over a rectangle and keeps them flickering. Start lays
 * out NumRows rows, each holding WaveArea.x * WaveDensity sprites at random x positions. Update
 * then recolours and nudges a few random sprites every frame. getRandomColor picks each colour in
 * both passes.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaterShimmer : MonoBehaviour
{
    public Sprite WhitePixel;

    public float WaveDensity = 4;
    public Vector3 Scale = new Vector3(15, 5, 1);
    public float alpha;
    public Vector2 WaveArea;
    public Vector2 WaveCenter;
    public int NumRows;

    private List<GameObject> waves = new List<GameObject>();

    // Start is called before the first frame update
    void Start()
    {
        float top = WaveCenter.y + WaveArea.y * .5f;        
        float left = WaveCenter.x - WaveArea.x * 0.5f;
        float right = WaveCenter.x + WaveArea.x * 0.5f;

        // The row sprites are drawn starting just above this object's own sorting order. For
        // example, with 3 rows, width 10 and density 4 the count is 120. This object then sits at
        // -119 and the rows at -118, -117 and -116.
        int orderCount = (int)(NumRows * WaveArea.x * WaveDensity);

        var spriteRenderer = GetComponent<SpriteRenderer>();
        spriteRenderer.sortingOrder = -1 * orderCount + 1;

        for (int i = 0; i < NumRows; i++)
        {
            // Rows are spaced evenly down from the top of the area; with NumRows 0 the loop never
            // runs.
            float YSpacing = WaveArea.y / NumRows;
            float y = top - i * YSpacing;
            for (int j = 0; j < WaveArea.x * WaveDensity; j++)
            {
                float x = Random.Range(left, right);

                GameObject wave = new GameObject("wave"+i.ToString()+j.ToString());
                wave.transform.position = new Vector3(x, y);
                SpriteRenderer sprite = wave.AddComponent<SpriteRenderer>();
                sprite.sprite = WhitePixel;
                sprite.color = getRandomColor(new Vector2(x, y));
                sprite.sortingLayerID = spriteRenderer.sortingLayerID;
                sprite.sortingOrder = spriteRenderer.sortingOrder + (i + 1);
                wave.transform.localScale = Scale;
                wave.layer = gameObject.layer;
                waves.Add(wave);
            }
        }
    }

    /// <summary>
    /// A wave can only be white within 0.2 * WaveArea.x of the centre, and it is more likely the
    /// closer it is. With a width of 10 the limit is 2, so a wave at distance 1 is white about half
    /// the time. Otherwise it gets a random shade of blue at the set alpha.
    /// </summary>
    Color getRandomColor(Vector2 pos)
    {
        float dist = Vector2.Distance(pos, WaveCenter);
        if (Random.Range(0, WaveArea.x * .2f) > dist)
        {
            return Color.white;
        }
        else
        {
            return new Color(0, 0, Random.value, alpha);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The float is truncated, so with 100 waves between 0 and 5 sprites change this frame.
        // With no waves the loop never runs.
        int numChanged = (int)Random.Range(0, waves.Count * .05f);

        for (int i = 0; i < numChanged; i++)
        {
            int wIndex = Random.Range(0, waves.Count);
            waves[wIndex].GetComponent<SpriteRenderer>().color = getRandomColor(waves[wIndex].transform.position);
            // make shimmer movement
            waves[wIndex].transform.position += new Vector3(Random.Range(-0.1f, 0.1f), Random.Range(-.001f, .001f));
        }
    }
}

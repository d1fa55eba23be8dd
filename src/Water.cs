using UnityEngine;

/// <summary>
/// A level's body of water. Its colour is its sprite's colour; changing it tints every sprite of
/// the water, its surface rows included.
/// </summary>
public class Water : MonoBehaviour
{
    public Color GetCurrentWaterColor()
    {
        return GetComponent<SpriteRenderer>().color;
    }

    public void ChangeWaterColor(Color color)
    {
        foreach (SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer>())
        {
            spriteRenderer.color = color;
        }
    }
}

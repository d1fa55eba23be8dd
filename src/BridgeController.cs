/*
 * Raises the draw order of this object's own and child renderers on the "WheelLayer" sorting layer
 * by 220 when the scene starts. It also records in a public flag the first time an object whose
 * name starts with "MineCart" enters its trigger; nothing here ever clears that flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class BridgeController : MonoBehaviour
{
    public bool MineCartTrainHasEnteredTrigger;

    void Start()
    {
        changeSortingLayerOrder("WheelLayer", 220);
    }

    /// <summary>
    /// A child with a SpriteRenderer is never checked for a SpriteShapeRenderer; only children
    /// without one reach the else branch. Example: a wheel renderer with sortingOrder 5 on
    /// WheelLayer ends at 225 after Start.
    /// </summary>
    private void changeSortingLayerOrder(string forSortingLayerName, int layerOrderChangeAmount)
    {
        List<GameObject> allChildren = GameManager.GetSelfAndAllChildren(gameObject);
        foreach (GameObject child in allChildren)
        {
            SpriteRenderer spriteRenderer = child.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                if (spriteRenderer.sortingLayerName == forSortingLayerName)
                {
                    spriteRenderer.sortingOrder = spriteRenderer.sortingOrder + layerOrderChangeAmount;
                }
            }
            else
            {
                UnityEngine.U2D.SpriteShapeRenderer spriteShapeRenderer = child.GetComponent<UnityEngine.U2D.SpriteShapeRenderer>();
                if (spriteShapeRenderer != null && spriteShapeRenderer.sortingLayerName == forSortingLayerName)
                {
                    spriteShapeRenderer.sortingOrder = spriteShapeRenderer.sortingOrder + layerOrderChangeAmount;
                }
            }
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        // Avoid every subsequent MineCart object from having only one wheel on the bridge instead of two.
        if (!MineCartTrainHasEnteredTrigger && collision.gameObject.name.StartsWith("MineCart"))
        {
            MineCartTrainHasEnteredTrigger = true;
        }
    }
}

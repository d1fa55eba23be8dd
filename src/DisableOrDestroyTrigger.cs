/*
 * Reacts to objects entering this trigger according to three independent flags: it deactivates a
 * win trigger found through the entering object, destroys mine carts, or destroys fish. The first
 * two act only while the level is in neither PreSuccess nor Success. Fish are destroyed in any
 * level state.
 */
using UnityEngine;

public class DisableOrDestroyTrigger : MonoBehaviour
{
    public bool DestroyMineCartsUponEnter;
    public bool DestroyFishUponEnter;
    public bool DisableWinTrigger;
    void OnTriggerEnter2D(Collider2D collision)
    {
        if (DisableWinTrigger)
        {
            if (GameManager.levelState != GameManager.LevelState.PreSuccess && GameManager.levelState != GameManager.LevelState.Success)
            {
                GameObject other = GameManager.getMeOrDescendantHavingComponent<WinTriggerScript>(collision.gameObject);

                if (other != null)
                {
                    other.SetActive(false);
                }
            }
        }

        if (DestroyMineCartsUponEnter)
        {
            if (GameManager.levelState != GameManager.LevelState.PreSuccess && GameManager.levelState != GameManager.LevelState.Success)
            {
                // Only the collider's own object is checked for the rider component, not its
                // parents or children.
                if (collision.GetComponent<MineCartRiderScript>() != null)
                {
                    Object.Destroy(collision.gameObject);

                }

            }
        }


        if (DestroyFishUponEnter)
        {
            if (collision.GetComponent< FishScript>() != null)
            {
                Object.Destroy(collision.gameObject);

            }
        }
    }
}

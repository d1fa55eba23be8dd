/*
 * Applies start-up rules to this object's 2D collider. The collider can begin as a trigger and
 * turn solid on its first trigger exit. It can also ignore collisions with one other object for a
 * set time. Init may be called directly before Start; wasInitialized keeps Start from running it a
 * second time.
 */
using UnityEngine;

public class ColliderRules : MonoBehaviour
{
    public bool StartAsTrigger = true;
    public bool ChangeFromTriggerOnFirstTriggerExit = true;

    public GameObject colliderToIgnore;
    public float ignoreColliderTime;
    float startTime;

    Collider2D theCollider;
    bool wasInitialized;

    // Start is called before the first frame update
    void Start()
    {
        if (!wasInitialized)
        {
            Init();
        }
    }

    public void Init()
    {
        wasInitialized = true;
        theCollider = this.gameObject.GetComponent<Collider2D>();
        if (theCollider != null)
        {
            if (StartAsTrigger)
            {
                theCollider.isTrigger = true;
            }
            if (colliderToIgnore != null)
            {
                GameManager.IgnoreAllCollisions(this.gameObject, colliderToIgnore, true);
            }
        }
        // The ignore timer counts from Init, not from Start.
        startTime = Time.time;
    }

    // Update is called once per frame
    void Update()
    {
        // A time of zero or less leaves collisions ignored for good. After the restore, the time
        // is set to -1 so the restore runs only once.
        if (ignoreColliderTime > 0)
        {
            if (colliderToIgnore != null)
            {
                if (Time.time - startTime >= ignoreColliderTime)
                {
                    GameManager.IgnoreAllCollisions(this.gameObject, colliderToIgnore, false);
                    ignoreColliderTime = -1;
                }
            }
        }
    }

    // To be used for when a mine cart lands on the ground after a level win.
    private void OnTriggerExit2D(Collider2D collision)
    {
        // Only the first exit matters in effect, since the collider is solid afterwards.
        if (theCollider != null && ChangeFromTriggerOnFirstTriggerExit)
        {
            theCollider.isTrigger = false;
        }
    }
}

using UnityEngine;

/// <summary>
/// Sits on every handlebar. A cat that touches a free bar gets hold of it: the bar becomes the
/// cat's ConnectedHandleBar, and the cat makes its grip joints on its next physics step. A bar
/// does not grab while it ignores collisions, nor a dead cat, one already holding a bar, or one
/// that has just let go of this bar. The rope the bar hangs from learns that a cat holds it. A bar
/// switched off while held, or while a flung ball leaves it, comes back on once it stops ignoring
/// collisions and no cat holds it.
/// </summary>
public class HandleBarCollision : MonoBehaviour
{
    public enum ObjectToFollow
    {
        none,
        Cat,
        Average,
        Handlebar
    }

    public ObjectToFollow ToFollow = ObjectToFollow.none;
    public float MinOrthoAdjust;
    public float MaxOrthoAdjust;
    public GameObject Anchor;
    public GameObject Anchor2;
    public GameObject ObjectToActivateOnlyWhenConnected;
    public AudioClip catSnatch;

    public float ignoreCollisionUntil;
    public CatControllerScript catControllerScript;
    public LauncherController launcherController;

    void Start()
    {
        if (launcherController == null)
        {
            launcherController = GetComponentInParent<LauncherController>();
        }
    }

    void Update()
    {
        if (ignoreCollisionUntil > 0 && Time.time >= ignoreCollisionUntil && catControllerScript == null)
        {
            GetComponent<Collider2D>().enabled = true;
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (Time.time < ignoreCollisionUntil || catControllerScript != null)
        {
            return;
        }
        GameObject catObject = GameManager.getMeOrAncestorHavingComponent<CatControllerScript>(collision.gameObject);
        if (catObject == null)
        {
            return;
        }
        CatControllerScript cat = catObject.GetComponent<CatControllerScript>();
        if (!cat.isDead && cat.ConnectedHandleBar == null && cat.PrevConnectedHandleBar != gameObject)
        {
            ForceConnectCat(catObject);
        }
    }

    /// <summary>
    /// Hands this bar to the cat whatever the bar was doing, as a launcher loading its ball does.
    /// </summary>
    public void ForceConnectCat(GameObject cat)
    {
        catControllerScript = cat.GetComponent<CatControllerScript>();
        catControllerScript.ConnectedHandleBar = gameObject;

        AudioSource audioSource = GetComponent<AudioSource>();
        if (audioSource != null && catSnatch != null)
        {
            audioSource.PlayOneShot(catSnatch);
        }

        StandardRopeScript rope = GetComponentInParent<StandardRopeScript>();
        if (rope != null)
        {
            rope.SetIsCatConnected(true);
        }
    }
}

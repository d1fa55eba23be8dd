using System.Collections.Generic;
using UnityEngine;

public class UnderwaterRocksBehavior : MonoBehaviour
{
    public GameObject Explosion;
    public float ExplosionForce;

    public List<GameObject> UnderwaterScaffolds;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // When the Boss-tagged object first enters, every rigidbody in the listed scaffolds and
        // their descendants starts taking 5 damage per second, and an explosion is spawned at the
        // boss; trigger messages still reach the script once it is disabled, so later ones stop.
        if(collision.gameObject.tag == "Boss" && enabled)
        {
            foreach(GameObject scaffold in UnderwaterScaffolds)
            {
                foreach(GameObject scaffoldChild in GameManager.GetSelfAndAllChildren(scaffold, true))
                {
                    if(scaffoldChild.GetComponent<Rigidbody2D>() != null)
                    {
                        BrokenBoardScript brokenBoardScript = scaffoldChild.AddComponent<BrokenBoardScript>();
                        brokenBoardScript.AutoDamagePerSecond = 5;
                    }
                }
            }

            GameObject blast = Instantiate(Explosion, collision.gameObject.transform.position, collision.transform.rotation);
            ExplosionBehavior exBehavior = blast.GetComponent<ExplosionBehavior>();
            // Setting min and max to the same value keeps the blast force fixed.
            exBehavior.MaxExplosionForce = ExplosionForce;
            exBehavior.MinExplosionForce = ExplosionForce;

            this.enabled = false;
        }
    }
}

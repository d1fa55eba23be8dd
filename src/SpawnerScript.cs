/*
 * Spawns copies of a prefab at this object's position. Spawns are driven by a repeating timer, a
 * one-time initial time, and this spawner's own spawns entering its trigger. Each live spawn is
 * tracked with its creation time. Destroyed or inactive entries are pruned before every spawn so
 * that the alive cap counts only real objects. Spawns past their lifespan are removed unless the
 * level is in a success state. Removing a spawn deactivates it and can also destroy the
 * hierarchies of bodies jointed to it.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnerScript : MonoBehaviour
{
    public GameObject ObjectToSpawn;
    public bool SpawnOnInitialSpawnTime = true;
    public float InitialSpawnTime;
    public bool SpawnOnTriggerEnter = true;
    public bool DestroyOnTriggerEnter;
    public bool DestroyConnectedObjectsOnDestroy = true;
    public bool SpawnPerFrequency = true;
    public float LastSpawnTime;
    public float SpawnFrequency = 1f;
    public bool DestroyObjectAfterSomeTime = true;
    public float ObjectLifeSpan = 30f;
    public int MaxAliveSpawnedObjects = 15;
    public bool SpawnOnlyIfTriggerIsEmpty = true;

    public Vector2 minSpawnForce;
    public Vector2 maxSpawnForce;

    public float minSpawnTorque;
    public float maxSpawnTorque;

    /// <summary>
    /// Maps each live spawn to the Time.time it was created. Its count is what
    /// MaxAliveSpawnedObjects limits.
    /// </summary>
    Dictionary<GameObject, float> spawnedObjects = new Dictionary<GameObject, float>();
    /// <summary>
    /// Filled on trigger enter and emptied on exit. Any entry blocks spawning while
    /// SpawnOnlyIfTriggerIsEmpty is set.
    /// </summary>
    List<GameObject> objectsInsideTrigger = new List<GameObject>();

    // Start is called before the first frame update
    void Start()
    {
        // The inspector value acts as an offset. For example, 2 at start time 5 gives 7, so with a
        // frequency of 1 the first timed spawn waits until time 8.
        LastSpawnTime = Time.time + LastSpawnTime;
    }

    /// <summary>
    /// Spawns only while fewer than MaxAliveSpawnedObjects are alive and, when required, nothing
    /// is inside the trigger. A random impulse and torque within the min/max ranges is applied only
    /// if the spawned object has a Rigidbody2D.
    /// </summary>
    void Spawn()
    {
        // Pruning first lets slots freed by objects destroyed or deactivated elsewhere count
        // toward the cap.
        cleanUpList();
        //Check if spawn condition is true
        if (spawnedObjects.Count < MaxAliveSpawnedObjects)
        {
            if (!SpawnOnlyIfTriggerIsEmpty || (SpawnOnlyIfTriggerIsEmpty && objectsInsideTrigger.Count == 0))
            {
                // Reset only when a spawn succeeds, so a blocked timed spawn is retried every
                // frame.
                LastSpawnTime = Time.time;
                GameObject spawnedObj = Instantiate(ObjectToSpawn, transform.position, transform.rotation);

                spawnedObjects.Add(spawnedObj, Time.time);

                Rigidbody2D rb2d = spawnedObj.GetComponent<Rigidbody2D>();

                if (rb2d != null)
                {
                    rb2d.AddForce(new Vector2(Random.Range(minSpawnForce.x, maxSpawnForce.x), Random.Range(minSpawnForce.y, maxSpawnForce.y)), ForceMode2D.Impulse);
                    rb2d.AddTorque(Random.Range(minSpawnTorque, maxSpawnTorque), ForceMode2D.Impulse);
                }
            }
        }
    }

    void cleanUpList()
    {
        // Removals are gathered first because a Dictionary cannot be changed while it is being
        // enumerated.
        List<GameObject> itemsToRemove = new List<GameObject>();
        foreach (KeyValuePair<GameObject, float> kvp in spawnedObjects)
        {
            // Unity's overloaded == makes a destroyed object compare equal to null, which catches
            // spawns destroyed by other code.
            if(kvp.Key == null || kvp.Key.activeSelf == false)
            {
                    itemsToRemove.Add(kvp.Key);
            }
        }

        foreach (GameObject toRemove in itemsToRemove)
        {
            spawnedObjects.Remove(toRemove);
        }
    }

    // Update is called once per frame
    void Update()
    {
        //Check for frequency
        if (SpawnPerFrequency)
        {
            if (Time.time - LastSpawnTime >= SpawnFrequency)
            {
                Spawn();
            }
        }

        //Check if initial spawn time
        if (SpawnOnInitialSpawnTime)
        {
            if (Time.time >= InitialSpawnTime)
            {
                // Cleared before calling Spawn, so the initial attempt happens once even if the
                // cap or the trigger blocks it.
                SpawnOnInitialSpawnTime = false;
                Spawn();
            }
        }

        //Check for life-span
        if (DestroyObjectAfterSomeTime)
        {
            List<GameObject> expiredKeys = new List<GameObject>();
            foreach (KeyValuePair<GameObject, float> kvp in spawnedObjects)
            {
                if (Time.time - kvp.Value >= ObjectLifeSpan)
                {
                    // During PreSuccess and Success, expired spawns are kept. They are checked
                    // again on every frame.
                    if (GameManager.levelState != GameManager.LevelState.PreSuccess &&
                        GameManager.levelState != GameManager.LevelState.Success)
                    {
                        expiredKeys.Add(kvp.Key);
                    }
                }
            }

            foreach (GameObject obj in expiredKeys)
            {
                // Dropped from tracking even if already destroyed. The null check only guards the
                // destroy call.
                spawnedObjects.Remove(obj);

                if (obj != null)
                {
                    destroy(obj);
                }
            }
        }
    }

    void destroy(GameObject obj)
    {
        // Deactivating at once means cleanUpList treats the object as gone before the deferred
        // Destroy takes effect.
        obj.SetActive(false);

        if (DestroyConnectedObjectsOnDestroy)
        {
            List<Rigidbody2D> connectedBodies = GameManager.getBodiesConnectedByJoints(obj);

            foreach (Rigidbody2D rb2d in connectedBodies)
            {
                // Bodies inside the object's own hierarchy are skipped. Any other jointed body has
                // its whole top-level hierarchy destroyed.
                if (!GameManager.isDescendantOf(rb2d.gameObject, obj))
                {
                    Destroy(GameManager.getTopLevelParent(rb2d.gameObject));
                }
            }
        }

        Destroy(obj);
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Only this spawner's own spawns react here. The destroy branch runs only while
        // SpawnOnTriggerEnter is off.
        if (SpawnOnTriggerEnter)
        {
            if (spawnedObjects.ContainsKey(collision.gameObject))
            {
                Spawn();
            }
        }
        else if (DestroyOnTriggerEnter)
        {
            if (spawnedObjects.ContainsKey(collision.gameObject))
            {
                spawnedObjects.Remove(collision.gameObject);
                destroy(collision.gameObject);
            }
        }

        // Every entering object is recorded, whether or not it was spawned here.
        objectsInsideTrigger.Add(collision.gameObject);
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        if (objectsInsideTrigger.Contains(collision.gameObject))
        {
            objectsInsideTrigger.Remove(collision.gameObject);
        }
    }
}

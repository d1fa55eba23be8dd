/*
 * Keeps app-wide pools of inactive GameObjects, one static queue per kind, each with its own
 * getter. A getter dequeues at most one entry. If the queue is empty or the entry has been
 * destroyed, it instantiates the given prefab; otherwise it reactivates and moves the pooled
 * object. The getters only take objects out, so anything returned to a pool is enqueued directly
 * on the public queue. Fish alone are capped, by a count of instances created.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The menu entry creates an asset instance, but every field and method is static, so pool state
/// belongs to the type for the whole run and is not stored in any asset.
/// </summary>
[CreateAssetMenu]
public class ObjectPool : ScriptableObject
{
    /// <summary>
    /// Each queue hands back the oldest returned object first.
    /// </summary>
    public static Queue<GameObject> BrokenBoards = new Queue<GameObject>();
    public static Queue<GameObject> BrokenGlass = new Queue<GameObject>();
    public static Queue<GameObject> ExhaustCircles = new Queue<GameObject>();
    public static Queue<GameObject> WaterBubbles = new Queue<GameObject>();
    public static Queue<GameObject> HairBalls = new Queue<GameObject>();
    public static Queue<GameObject> Debris = new Queue<GameObject>();
    public static Queue<GameObject> Fish = new Queue<GameObject>();
    /// <summary>
    /// Raised only when GetNewFish instantiates and never lowered in this class, so a dequeued fish
    /// that was already destroyed still counts toward MaxFish.
    /// </summary>
    public static int TotalFishCount = 0;
    public static int MaxFish = 50;

    /// <summary>
    /// Every getter follows this pattern: a destroyed board at the front is removed by the Dequeue,
    /// a fresh instance replaces it, and live objects behind it stay queued for later calls.
    /// </summary>
    public static GameObject GetNewBrokenBoard(GameObject prefabBoard, Vector3 position, Quaternion rotation)
    {
        GameObject obj = null;
        if (BrokenBoards.Count > 0)
        {
            obj = BrokenBoards.Dequeue();
        }
        // Unity's equality treats a destroyed object as null, so a stale queue entry falls through
        // to Instantiate rather than being returned.
        if (obj == null)
        {
            obj = Instantiate(prefabBoard, position, rotation);
        }
        else
        {
            // A reused object keeps its parent and any other state from its last use; only its
            // active flag, position and rotation are reset, and the prefab argument is ignored.
            obj.SetActive(true);
            obj.transform.SetPositionAndRotation(position, rotation);
        }
        return obj;

    }

    public static GameObject GetNewBrokenGlass(GameObject prefabGlass, Vector3 position, Quaternion rotation)
    {
        GameObject obj = null;
        if (BrokenGlass.Count > 0)
        {
            obj = BrokenGlass.Dequeue();
        }
        if (obj == null)
        {
            obj = Instantiate(prefabGlass, position, rotation);
        }
        else
        {
            obj.SetActive(true);
            obj.transform.SetPositionAndRotation(position, rotation);
        }
        return obj;

    }

    public static GameObject GetNewExhaustCircle(GameObject prefabCircle, Vector3 position, Quaternion rotation)
    {
        GameObject obj = null;
        if (ExhaustCircles.Count > 0)
        {
            obj = ExhaustCircles.Dequeue();
        }
        if (obj == null)
        {
            obj = Instantiate(prefabCircle, position, rotation);
        }
        else
        {
            obj.SetActive(true);
            obj.transform.SetPositionAndRotation(position, rotation);
        }
        return obj;

    }

    public static GameObject GetNewWaterBubble(GameObject prefabBubble, Vector3 position, Quaternion rotation)
    {
        GameObject obj = null;
        if (WaterBubbles.Count > 0)
        {
            obj = WaterBubbles.Dequeue();
        }
        if (obj == null)
        {
            obj = Instantiate(prefabBubble, position, rotation);
        }
        else
        {
            obj.SetActive(true);
            obj.transform.SetPositionAndRotation(position, rotation);
        }
        return obj;

    }

    public static GameObject GetNewHairBall(GameObject prefabHairBall, Vector3 position, Quaternion rotation)
    {
        GameObject obj = null;
        if (HairBalls.Count > 0)
        {
            obj = HairBalls.Dequeue();
        }
        if (obj == null)
        {
            obj = Instantiate(prefabHairBall, position, rotation);
        }
        else
        {
            obj.SetActive(true);
            obj.transform.SetPositionAndRotation(position, rotation);
        }
        return obj;

    }

    public static GameObject GetNewDebris(GameObject prefabDebris, Vector3 position, Quaternion rotation)
    {
        GameObject obj = null;
        if (Debris.Count > 0)
        {
            obj = Debris.Dequeue();
        }
        if (obj == null)
        {
            obj = Instantiate(prefabDebris, position, rotation);
        }
        else
        {
            obj.SetActive(true);
            obj.transform.SetPositionAndRotation(position, rotation);
        }
        return obj;

    }

    /// <summary>
    /// Only fish are capped, and null is returned once MaxFish fish exist and none is back in the
    /// pool, so callers must handle null.
    /// </summary>
    public static GameObject GetNewFish(GameObject prefabFish, Vector3 position, Quaternion rotation)
    {
        GameObject obj = null;
        if (Fish.Count > 0)
        {
            obj = Fish.Dequeue();
        }
        if (obj == null)
        {
            // The count is of instances made, so the cap applies only when a new one would be
            // needed; reusing a pooled fish does not count.
            if (TotalFishCount >= MaxFish)
            {
                return null;
            }
            obj = Instantiate(prefabFish, position, rotation);
            TotalFishCount++;
        }
        else
        {
            obj.SetActive(true);
            obj.transform.SetPositionAndRotation(position, rotation);
        }
        return obj;

    }

}

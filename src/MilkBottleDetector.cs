/*
 * Tracks which colliders of the listed milk bottles are inside this trigger. Entry is checked by
 * the collider's top-level parent, and exit removes the collider's object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MilkBottleDetector : MonoBehaviour
{
    public List<GameObject> MilkBottles = new List<GameObject>();
    public List<GameObject> MilkBottlePartsInsideTrigger = new List<GameObject>();

    void OnTriggerEnter2D(Collider2D collision)
    {
        GameObject candidate = GameManager.getTopLevelParent(collision.gameObject);
        // Membership is kept per collider object, so a bottle with several colliders can have
        // several entries, and a part already listed is not added again.
        if (MilkBottles.Contains(candidate) && !MilkBottlePartsInsideTrigger.Contains(collision.gameObject))
        {
            MilkBottlePartsInsideTrigger.Add(collision.gameObject);            
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if (MilkBottlePartsInsideTrigger.Contains(collision.gameObject))
        {
            MilkBottlePartsInsideTrigger.Remove(collision.gameObject);
        }
    }
}

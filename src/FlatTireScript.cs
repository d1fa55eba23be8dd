/*
 * Keeps a tire's child pieces in place. It records every descendant's local position and world
 * rotation at Start. Each frame, if any descendant has drifted more than 0.35 units from its
 * parent's origin, all of them are snapped back to those recorded values.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlatTireScript : MonoBehaviour {
    /// <summary>
    /// These are parallel lists, matched by enumeration index with the children from
    /// GetSelfAndAllChildren.
    /// </summary>
    List<Vector3> initialPositions = new List<Vector3>();
    List<Quaternion> initialRotations = new List<Quaternion>();

    // Use this for initialization
    void Start() {
        foreach (GameObject child in GameManager.GetSelfAndAllChildren(gameObject, true)) {
            if (child != gameObject) {
                initialPositions.Add(child.transform.localPosition);
                initialRotations.Add(child.transform.rotation);
            }
        }
    }

    // Update is called once per frame
    void Update() { // Check if anything has moved from initial position. If so, reset all back there.
        foreach (GameObject child in GameManager.GetSelfAndAllChildren(gameObject, true)) {
            if (child == gameObject) continue;
            // Measures distance from the parent's local origin, not from the recorded start
            // position.
            if (Vector3.Distance(Vector3.zero, child.transform.localPosition) > .35f) {
                setInitials();
                break;
            }
        }
    }

    void setInitials() {
        int i = 0;
        // Restoring by index relies on the children being listed in the same order and count as at
        // Start.
        foreach (GameObject child in GameManager.GetSelfAndAllChildren(gameObject, true)) {
            if (child != gameObject) {
                child.transform.localPosition = initialPositions[i];
                // Position is restored in local space, but rotation is restored in world space.
                child.transform.rotation = initialRotations[i];
                i++;
            }
        }
    }
}

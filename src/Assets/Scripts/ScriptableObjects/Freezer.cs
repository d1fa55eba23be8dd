/*
 * Saves the positions and 2D physics motion of an object and its children into parallel lists on a
 * ScriptableObject asset, and later puts them back. Freeze replaces any earlier snapshot, records
 * each object by its hierarchy path, and pauses every Rigidbody2D it finds. If the root carries a
 * CatControllerScript holding a handle bar, Freeze also stores the bar's path and both hands'
 * hinge anchors. Unfreeze matches objects by path, restores their state, and rebuilds both hand
 * hinges on the bar. Freeze must run before Unfreeze, and each new Freeze overwrites the last
 * snapshot.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Scripts.ScriptableObjects
{
    [CreateAssetMenu(fileName = "FrozenBodies", menuName = "BodiesInMotion")]
    public class Freezer : ScriptableObject
    {
        /// <summary>
        /// The six lists are parallel: index i in each one describes the object whose path is
        /// frozenGameObjects[i]. Freeze appends exactly one entry to every list for each object, so
        /// the indices stay aligned.
        /// </summary>
        public List<string> frozenGameObjects = new List<string>();
        public List<Vector3> frozenPositions = new List<Vector3>();
        public List<Quaternion> frozenRotations = new List<Quaternion>();
        public List<Vector2> frozenVelocities = new List<Vector2>();
        public List<float> frozenAngularVelocities = new List<float>();
        public List<float> frozenInertias = new List<float>();

        // hand bar ensurance
        public string connectedHandleBarPath;
        /// <summary>
        /// Copied from the hands' HingeJoint2D components in Freeze and applied to the new hinges
        /// in Unfreeze.
        /// </summary>
        public Vector2 leftHandAnchor = new Vector2();
        public Vector2 leftHandConnectedAnchor = new Vector2();
        public bool leftHandAutoConfigureConnectedAnchor = true;
        public Vector2 rightHandAnchor = new Vector2();
        public Vector2 rightHandConnectedAnchor = new Vector2();
        public bool rightHandAutoConfigureConnectedAnchor = true;

        /// <summary>
        /// Emptying the bar path here means Unfreeze skips the hinge rebuild unless the next Freeze
        /// records a bar again.
        /// </summary>
        void clearLists()
        {
            frozenGameObjects.Clear();
            frozenPositions.Clear();
            frozenRotations.Clear();
            frozenVelocities.Clear();
            frozenAngularVelocities.Clear();
            frozenInertias.Clear();
            connectedHandleBarPath = "";
        }

        public void Freeze(GameObject toFreeze, bool removeDestroyed = true)
        {
            // Clearing first makes each Freeze replace the snapshot instead of adding to it.
            clearLists();
            foreach (GameObject frozenGameObject in GameManager.GetSelfAndAllChildren(toFreeze, true))
            {
                // A path is stored instead of an object reference; Unfreeze finds each object
                // again by computing the same path.
                frozenGameObjects.Add(GameManager.GetGameObjectPath(frozenGameObject));
                frozenPositions.Add(frozenGameObject.transform.position);
                frozenRotations.Add(frozenGameObject.transform.rotation);
                Rigidbody2D rigidBody = frozenGameObject.GetComponent<Rigidbody2D>();
                if (rigidBody != null)
                {
                    frozenVelocities.Add(rigidBody.velocity);
                    frozenAngularVelocities.Add(rigidBody.angularVelocity);
                    frozenInertias.Add(rigidBody.inertia);
                    // Kinematic bodies ignore gravity and forces but keep their velocity, so it is
                    // zeroed and the body stays put until Unfreeze.
                    rigidBody.bodyType = RigidbodyType2D.Kinematic;
                    rigidBody.velocity = Vector2.zero;
                    rigidBody.angularVelocity = 0.0f;
                }
                else
                {
                    // These zeros only keep the lists aligned. Unfreeze reads them only for
                    // objects that have a Rigidbody2D when it runs.
                    frozenVelocities.Add(Vector2.zero);
                    frozenAngularVelocities.Add(0.0f);
                    frozenInertias.Add(0.0f);
                }

            }

            // Only the root object is checked for the cat script, not its children.
            if (toFreeze.GetComponent<CatControllerScript>() != null)
            {
                CatControllerScript cat = toFreeze.GetComponent<CatControllerScript>();
                if (cat.ConnectedHandleBar != null)
                {
                    // Only the hinges' anchor settings are saved; Unfreeze takes the connected
                    // body from the bar again.
                    connectedHandleBarPath = GameManager.GetGameObjectPath(cat.ConnectedHandleBar); 
                    if (cat.leftHand != null)
                    {
                        HingeJoint2D LeftHinger = cat.leftHand.GetComponent<HingeJoint2D>();
                        leftHandAutoConfigureConnectedAnchor = LeftHinger.autoConfigureConnectedAnchor;
                        leftHandAnchor = LeftHinger.anchor;
                        leftHandConnectedAnchor = LeftHinger.connectedAnchor;
                    }
                    if (cat.rightHand != null)
                    {
                        HingeJoint2D RightHinger = cat.rightHand.GetComponent<HingeJoint2D>();
                        rightHandAutoConfigureConnectedAnchor = RightHinger.autoConfigureConnectedAnchor;
                        rightHandAnchor = RightHinger.anchor;
                        rightHandConnectedAnchor = RightHinger.connectedAnchor;
                    }
                }
            }

        }
        public void Unfreeze(GameObject toUnfreeze)
        {
            foreach (GameObject frozenGameObject in GameManager.GetSelfAndAllChildren(toUnfreeze, true))
            {
                // IndexOf returns the first match, so objects that yield the same path all get the
                // first entry's values. Objects not present at Freeze return -1 and are left as
                // they are.
                int i = frozenGameObjects.IndexOf(GameManager.GetGameObjectPath(frozenGameObject));
                if (i >= 0)
                {
                    frozenGameObject.transform.position = frozenPositions[i];
                    frozenGameObject.transform.rotation = frozenRotations[i];
                    Rigidbody2D rigidBody = frozenGameObject.GetComponent<Rigidbody2D>();
                    if (rigidBody != null)
                    {
                        // Every restored body becomes Dynamic, whatever type it had before Freeze,
                        // because the earlier body type is not recorded.
                        rigidBody.bodyType = RigidbodyType2D.Dynamic;
                        rigidBody.velocity = frozenVelocities[i];
                        rigidBody.angularVelocity = frozenAngularVelocities[i];
                        rigidBody.inertia = frozenInertias[i];
                    } 
                }
            }
            // The hinge rebuild needs both a path recorded by Freeze and a bar that can still be
            // found from that path.
            if (!string.IsNullOrEmpty(connectedHandleBarPath))
            {
                CatControllerScript cat = toUnfreeze.GetComponent<CatControllerScript>();
                GameObject HandleBar = GameManager.GetGameObjectFromPath(connectedHandleBarPath);
                if (HandleBar != null)
                {
                    // Links the cat and the bar in both directions: the cat's fields point to the
                    // bar, and the bar's HandleBarCollision points back to the cat.
                    cat.ConnectedHandleBar = HandleBar;
                    cat.hasConnectedToHandleBar = true;
                    HandleBar.GetComponent<HandleBarCollision>().catControllerScript = cat;
                    // Create a new HingeJoint2D component and attach it to the cat's left hand
                    HingeJoint2D leftHandHinge = cat.leftHand.AddComponent<HingeJoint2D>();
                    // When autoConfigureConnectedAnchor is true, Unity computes the connected
                    // anchor itself, so the saved connectedAnchor matters mainly when that flag is
                    // false.
                    leftHandHinge.connectedBody = HandleBar.GetComponent<Rigidbody2D>();
                    leftHandHinge.autoConfigureConnectedAnchor = leftHandAutoConfigureConnectedAnchor;
                    leftHandHinge.anchor = leftHandAnchor;
                    leftHandHinge.connectedAnchor = leftHandConnectedAnchor;
                    // Create a new HingeJoint2D component and attach it to the cat's right hand
                    HingeJoint2D rightHandHinge = cat.rightHand.AddComponent<HingeJoint2D>();
                    rightHandHinge.connectedBody = HandleBar.GetComponent<Rigidbody2D>();
                    rightHandHinge.autoConfigureConnectedAnchor = rightHandAutoConfigureConnectedAnchor;
                    rightHandHinge.anchor = rightHandAnchor;
                    rightHandHinge.connectedAnchor = rightHandConnectedAnchor;
                }
            }

        }
    }
}

// Plain stand-in for the Unity engine's Transform and RectTransform (the engine is not part of
// this project): the hierarchy with local and world position, rotation and scale.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        internal Quaternion localRot = Quaternion.identity;
        internal Vector3 localScl = Vector3.one;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position, scale = lossyScale;
            Quaternion worldRotation = rotation;
            if (!ReferenceEquals(parentTransform, null))
            {
                parentTransform.children.Remove(this);
            }
            else if (!ReferenceEquals(newParent, null))
            {
                go.sceneData = null;
            }
            parentTransform = ReferenceEquals(newParent, null) ? null : newParent;
            if (!ReferenceEquals(parentTransform, null))
            {
                parentTransform.children.Add(this);
            }
            else
            {
                go.sceneData = EngineHost.NewObjectScene;
            }
            if (worldPositionStays)
            {
                Vector3 parentScale = ReferenceEquals(parentTransform, null) ? Vector3.one : parentTransform.lossyScale;
                localScl = new Vector3(Div(scale.x, parentScale.x), Div(scale.y, parentScale.y), Div(scale.z, parentScale.z));
                rotation = worldRotation;
                position = worldPosition;
            }
            EngineHost.Refresh(go);
        }

        static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

        /// <summary>
        /// World position and lossyScale here multiply scales component by component up the parent
        /// chain. Unity composes full transform matrices, so under a rotated parent with
        /// non-uniform scale the two give different results.
        /// </summary>
        public Vector3 position
        {
            get
            {
                if (ReferenceEquals(parentTransform, null))
                {
                    return localPos;
                }
                return parentTransform.position + parentTransform.rotation * Vector3.Scale(parentTransform.lossyScale, localPos);
            }
            set
            {
                if (ReferenceEquals(parentTransform, null))
                {
                    localPos = value;
                    return;
                }
                Vector3 local = Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
                Vector3 s = parentTransform.lossyScale;
                localPos = new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
            }
        }

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }

        public Quaternion rotation
        {
            get { return ReferenceEquals(parentTransform, null) ? localRot : parentTransform.rotation * localRot; }
            set { localRot = ReferenceEquals(parentTransform, null) ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 localScale { get { return localScl; } set { localScl = value; } }

        public Vector3 lossyScale
        {
            get { return ReferenceEquals(parentTransform, null) ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public void Rotate(Vector3 eulers) { localRot = localRot * Quaternion.Euler(eulers); }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>Swaps this plain transform for a RectTransform in place, as UI objects have.</summary>
        internal RectTransform ToRectTransform()
        {
            if (this is RectTransform rect)
            {
                return rect;
            }
            rect = new RectTransform { go = go, parentTransform = parentTransform, localPos = localPos, localRot = localRot, localScl = localScl };
            rect.children.AddRange(children);
            foreach (Transform child in children)
            {
                child.parentTransform = rect;
            }
            if (!ReferenceEquals(parentTransform, null))
            {
                parentTransform.children[parentTransform.children.IndexOf(this)] = rect;
            }
            go.components[0] = rect;
            return rect;
        }
    }

    /// <summary>
    /// In this stub these are independent fields that never move the transform. In Unity,
    /// anchoredPosition drives the local position, and offsetMax is derived from anchors, pivot,
    /// sizeDelta and anchoredPosition, so setting one of them changes the others.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 offsetMax;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);
    }
}

// Stand-in for the Unity engine: Transform and RectTransform as a plain hierarchy with stored values
// (no layout or rendering is computed).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentValue;

        public Transform parent
        {
            get => parentValue;
            set => SetParent(value);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            // worldPositionStays is ignored, so the local position is kept and the world position
            // moves with the new parent. In Unity, a true value adjusts the local values so that
            // the world position stays the same.
            if (newParent == parentValue) return;
            var before = Scene.ActiveBehaviours(gameObject);
            parentValue?.children.Remove(this);
            parentValue = newParent;
            newParent?.children.Add(this);
            if (newParent != null) gameObject.inScene = newParent.gameObject.inScene;
            Scene.ApplyActivation(gameObject, before);
        }

        public int GetSiblingIndex() => parentValue?.children.IndexOf(this) ?? 0;

        public void SetSiblingIndex(int index)
        {
            if (parentValue == null) return;
            parentValue.children.Remove(this);
            parentValue.children.Insert(System.Math.Max(0, System.Math.Min(index, parentValue.children.Count)), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// <summary>
        /// Only a direct child with exactly this name matches. Unity also accepts a slash-separated
        /// path and walks down the hierarchy.
        /// </summary>
        public Transform Find(string childName)
        {
            foreach (var child in children)
                if (child.name == childName) return child;
            return null;
        }

        [SerializeField] private Vector3 localPositionValue;
        [SerializeField] private Vector3 localScaleValue = Vector3.one;
        [SerializeField] private Quaternion rotationValue = Quaternion.identity;
        [SerializeField] private Vector3 eulerAnglesValue;

        public Vector3 localPosition { get => localPositionValue; set => localPositionValue = value; }
        public Vector3 position
        {
            get => parentValue == null ? localPositionValue : parentValue.position + localPositionValue;
            set => localPositionValue = parentValue == null ? value : value - parentValue.position;
        }
        public Vector3 localScale { get => localScaleValue; set => localScaleValue = value; }
        /// <summary>
        /// Rotation and Euler angles are stored apart, so setting one does not update the other,
        /// and setting rotation zeroes the angles. In Unity both describe the same rotation.
        /// </summary>
        public Quaternion rotation { get => rotationValue; set { rotationValue = value; eulerAnglesValue = Vector3.zero; } }
        public Vector3 eulerAngles { get => eulerAnglesValue; set => eulerAnglesValue = value; }
        public Vector3 localEulerAngles { get => eulerAnglesValue; set => eulerAnglesValue = value; }
        public Vector3 right
        {
            get => new Vector3(Mathf.Cos(eulerAnglesValue.z * Mathf.Deg2Rad), Mathf.Sin(eulerAnglesValue.z * Mathf.Deg2Rad), 0);
            set => eulerAnglesValue = new Vector3(0, 0, Mathf.Atan2(value.y, value.x) * Mathf.Rad2Deg);
        }

        public void Rotate(Vector3 eulers) => eulerAnglesValue += eulers;
        public void Rotate(Vector3 axis, float angle) => eulerAnglesValue += axis * angle;
        public void Rotate(float x, float y, float z) => eulerAnglesValue += new Vector3(x, y, z);
    }

    public class RectTransform : Transform
    {
        [SerializeField] private Vector2 anchorMinValue = Vector2.zero;
        [SerializeField] private Vector2 anchorMaxValue = Vector2.one;
        [SerializeField] private Vector2 sizeDeltaValue = new Vector2(100, 100);
        [SerializeField] private Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 offsetMinValue, offsetMaxValue;

        public Vector2 anchorMin { get => anchorMinValue; set => anchorMinValue = value; }
        public Vector2 anchorMax { get => anchorMaxValue; set => anchorMaxValue = value; }
        public Vector2 sizeDelta { get => sizeDeltaValue; set => sizeDeltaValue = value; }
        public Vector2 pivot { get => pivotValue; set => pivotValue = value; }
        public Vector2 offsetMin { get => offsetMinValue; set => offsetMinValue = value; }
        public Vector2 offsetMax { get => offsetMaxValue; set => offsetMaxValue = value; }
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = value; }
        public Rect rect => new Rect(-sizeDeltaValue.x * pivotValue.x, -sizeDeltaValue.y * pivotValue.y, sizeDeltaValue.x, sizeDeltaValue.y);

        public void SetSizeWithCurrentAnchors(Axis axis, float size) =>
            sizeDeltaValue = axis == Axis.Horizontal ? new Vector2(size, sizeDeltaValue.y) : new Vector2(sizeDeltaValue.x, size);

        public enum Axis { Horizontal, Vertical }
    }
}

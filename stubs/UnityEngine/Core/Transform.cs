// Stand-in for UnityEngine.Transform and RectTransform: placement and the parent/child hierarchy (scale is not applied to children).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Vector3 m_localPosition;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;
        internal Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();

        internal Transform() { }

        // new Quaternion() is all zeros; Unity treats it as no rotation.
        static Quaternion Valid(Quaternion q) { return Quaternion.Dot(q, q) < 1e-12f ? Quaternion.identity : q; }

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }

        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = Valid(value); } }

        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

        public Vector3 position
        {
            get { return m_parent is null ? m_localPosition : m_parent.position + m_parent.rotation * m_localPosition; }
            set { m_localPosition = m_parent is null ? value : Quaternion.Inverse(m_parent.rotation) * (value - m_parent.position); }
        }

        public Quaternion rotation
        {
            get { return m_parent is null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent is null ? Valid(value) : Quaternion.Inverse(m_parent.rotation) * Valid(value); }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }

        // ---- Hierarchy ----

        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }

        public int childCount { get { return m_children.Count; } }

        /// <summary>
        /// An index out of range throws ArgumentOutOfRangeException here, unlike Unity, which
        /// throws a UnityException with the same message.
        /// </summary>
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_children.Count)
                throw new ArgumentOutOfRangeException(nameof(index), "Transform child out of bounds");
            return m_children[index];
        }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            for (Transform above = parent; above is not null; above = above.m_parent)
                if (ReferenceEquals(above, this))
                    throw new InvalidOperationException("Cannot make " + name + " a child of itself or of its own child");
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            AttachTo(parent);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
            Host.RefreshActive(m_gameObject);
        }

        // Moves this transform into parent's child list (or the scene's roots); no messages.
        internal void AttachTo(Transform parent)
        {
            if (m_parent is not null)
                m_parent.m_children.Remove(this);
            else
                Host.RemoveRoot(m_gameObject);
            m_parent = parent;
            if (parent is not null)
                parent.m_children.Add(this);
            else
                Host.AddRoot(m_gameObject);
        }

        /// <summary>A child by name, or a path "a/b" below this transform; inactive children count.</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                    continue;
                Transform match = null;
                foreach (Transform child in current.m_children)
                {
                    if (child.m_gameObject.name == part)
                    {
                        match = child;
                        break;
                    }
                }
                if (match is null)
                    return null;
                current = match;
            }
            return current;
        }

        public int GetSiblingIndex()
        {
            return m_parent is null ? Math.Max(0, Host.RootIndex(m_gameObject)) : m_parent.m_children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            if (m_parent is null)
            {
                Host.SetRootIndex(m_gameObject, index);
                return;
            }
            m_parent.m_children.Remove(this);
            m_parent.m_children.Insert(Math.Clamp(index, 0, m_parent.m_children.Count), this);
        }

        // ---- Movement (local space: along the transform's own axes) ----

        public void Translate(Vector3 translation) { position = position + rotation * translation; }

        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }

        public void Rotate(Vector3 eulers) { m_localRotation = m_localRotation * Quaternion.Euler(eulers); }

        public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle)); }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 direction = worldPosition - position;
            if (direction.sqrMagnitude > 1e-10f)
                rotation = Quaternion.LookRotation(direction, Vector3.up);
        }

        // AddComponent<RectTransform>() swaps the plain transform for a RectTransform in the same place.
        internal void ReplaceWithRectTransform()
        {
            RectTransform rect = new RectTransform();
            rect.m_localPosition = m_localPosition;
            rect.m_localRotation = m_localRotation;
            rect.m_localScale = m_localScale;
            rect.m_parent = m_parent;
            rect.m_children = m_children;
            foreach (Transform child in m_children)
                child.m_parent = rect;
            if (m_parent is not null)
                m_parent.m_children[m_parent.m_children.IndexOf(this)] = rect;
            GameObject owner = m_gameObject;
            rect.m_gameObject = owner;
            owner.m_components[owner.m_components.IndexOf(this)] = rect;
            owner.m_transform = rect;
            m_children = new List<Transform>();
            m_bDestroyed = true;
        }
    }

    /// <summary>
    /// RectTransform here adds nothing to Transform: there are no anchors, pivot, sizeDelta or rect
    /// as in Unity's RectTransform, so code that reads them will not compile against this stub.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        internal RectTransform() { }
    }
}

// Stands in for UnityEngine.GameObject: a named node holding components, with active state passed down the Transform tree.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        Transform _transform;
        bool _active = true;
        internal bool keep;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            _name = name;
            _transform = new Transform();
            Attach(_transform);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is kept here, while Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here, while Unity rejects a tag that is not defined in the Tag
        /// Manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return _active; } }
        public bool activeInHierarchy { get { return _active && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); } }

        public bool CompareTag(string tag) { return this.tag == tag; }

        public void SetActive(bool value)
        {
            if (_active == value) return;
            _active = value;
            Engine.SyncTree(this);
        }

        internal void SetActiveQuiet(bool value) { _active = value; }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (destroyed) return null;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!r.m_Type0.IsAbstract && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            if (c is Transform t) { ReplaceTransform(t); return t; }
            Cloner.Fill(c);
            Attach(c);
            if (activeInHierarchy) Engine.Sync(c);
            return c;
        }

        // Adding a Transform subclass (RectTransform) replaces the plain Transform, keeping its place in the tree.
        internal void ReplaceTransform(Transform t)
        {
            var old = _transform;
            t.go = this;
            components[components.IndexOf(old)] = t;
            _transform = t;
            t.TakeOver(old);
            old.destroyed = true;
            Engine.all.Remove(old);
        }

        Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public T GetComponentInChildren<T>() { return ComponentsInChildren<T>(false).FirstOrDefault(); }

        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (var c in _transform.children.ToArray())
                foreach (var g in c.gameObject.Tree()) yield return g;
        }

        internal IEnumerable<T> ComponentsInChildren<T>(bool includeInactive)
        {
            return Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>());
        }
    }
}

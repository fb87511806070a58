// Stands in for UnityEngine.Object: names, instance ids, fake null, Destroy, Instantiate and scene-wide lookups.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal int id;
        internal string _name = "";
        internal bool destroyed, dying;

        public Object() { Engine.Register(this); }

        public string name
        {
            get { return this is Component c && (object)c.go != null ? c.go._name : _name; }
            set { if (this is Component c && (object)c.go != null) c.go._name = value; else _name = value; }
        }

        internal void Init() { if (id == 0) id = ++nextId; }

        public int GetInstanceID() { return id; }

        public override string ToString() { return destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

        public override bool Equals(object o) { return o is Object x ? this == x : o == null && destroyed; }

        public override int GetHashCode() { return id; }

        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null && (object)b == null) return true;
            if ((object)b == null) return a.destroyed;
            if ((object)a == null) return b.destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return (object)o != null && !o.destroyed; }

        public static void Destroy(Object obj, float t = 0f) { if (obj) Engine.destroys.Add((obj, Time.now + t)); }

        public static void DestroyImmediate(Object obj) { Engine.Kill(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.gameObject;
            if (!g) return;
            if (g.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            g.keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.all.OfType<T>().Where(o => !o.destroyed && (o is GameObject g ? g.activeInHierarchy
                : !(o is Component c) || (object)c.go != null && c.go.activeInHierarchy)).ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            var t = (original as GameObject)?.transform ?? (original as Component)?.transform;
            return t == null ? Cloner.Copy(original) : Instantiate(original, t.position, t.rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Instantiate(original, position, rotation, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return Cloner.Clone(original, parent, t => { t.position = position; t.rotation = rotation; });
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            var o = (original as GameObject)?.transform ?? ((Component)(Object)original).transform;
            return Cloner.Clone(original, parent, t =>
            {
                if (instantiateInWorldSpace) { t.position = o.position; t.rotation = o.rotation; }
                else { t.localPosition = o.localPosition; t.localRotation = o.localRotation; }
            });
        }
    }
}

// Stand-in-only internals of Object.Instantiate (not Unity API): copies a GameObject tree or an object, field by field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly object Skip = new object();

        internal static T Clone<T>(T original, Transform parent, Action<Transform> place) where T : Object
        {
            var src = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = Build(src, parent, map, true);
            root._name = src._name + "(Clone)";
            place(root.transform);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c) Fields(c, pair.Value, c.GetType(), map, 0);
            root.SetActiveQuiet(src.activeSelf);
            Engine.SyncTree(root);
            return (T)map[original];
        }

        static GameObject Build(GameObject s, Transform parent, Dictionary<object, object> map, bool root)
        {
            var g = new GameObject(s._name) { layer = s.layer, tag = s.tag };
            g.SetActiveQuiet(!root && s.activeSelf);
            if (s.transform.GetType() != typeof(Transform)) g.ReplaceTransform((Transform)Activator.CreateInstance(s.transform.GetType(), true));
            g.transform.SetParent(parent, false);
            g.transform.localPosition = s.transform.localPosition;
            g.transform.localRotation = s.transform.localRotation;
            g.transform.localScale = s.transform.localScale;
            map[s] = g;
            foreach (var c in s.components)
            {
                if (c is Transform) { map[c] = g.transform; continue; }
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(n);
                if (c is Behaviour b) ((Behaviour)n).enabled = b.enabled;
                map[c] = n;
            }
            foreach (Transform child in s.transform) Build(child.gameObject, g.transform, map, false);
            return g;
        }

        // Instantiate of an object that is not in a scene (a ScriptableObject, a material...).
        internal static T Copy<T>(T original) where T : Object
        {
            var n = (Object)New(original.GetType());
            if (n.id == 0) Engine.Register(n);
            Fields(original, n, original.GetType(), new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = n }, 0);
            n._name = original._name + "(Clone)";
            if (n is ScriptableObject) { Engine.Call(n, "Awake"); Engine.Call(n, "OnEnable"); }
            return (T)n;
        }

        // Unity's serializer leaves no serialized field of a component null: strings, arrays, lists, events and
        // [Serializable] classes start empty, as in an object read from a scene; a class value set by an initializer is filled too.
        internal static void Fill(object o, int depth = 0)
        {
            for (var t = o.GetType(); t != null && !Core(t) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Flags))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)
                        || !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    var ft = f.FieldType;
                    var v = f.GetValue(o);
                    bool plain = depth < 7 && ft.IsClass && !ft.IsAbstract && !typeof(Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft)
                        && ft.IsDefined(typeof(SerializableAttribute), false) && ft.Assembly != typeof(object).Assembly
                        && ft.GetConstructor(Type.EmptyTypes) != null;
                    if (v != null) { if (plain) Fill(v, depth + 1); }
                    else if (ft == typeof(string)) f.SetValue(o, "");
                    else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(ft));
                    else if (plain)
                    {
                        v = Activator.CreateInstance(ft);
                        Fill(v, depth + 1);
                        f.SetValue(o, v);
                    }
                }
        }

        static object New(Type t)
        {
            return t.GetConstructor(Flags & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }

        static bool Core(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(ScriptableObject);
        }

        // Copies the fields Unity would carry over; references into the cloned tree are pointed at the clones.
        static void Fields(object s, object d, Type t, Dictionary<object, object> map, int depth)
        {
            for (; t != null && !Core(t); t = t.BaseType)
                foreach (var f in t.GetFields(Flags))
                {
                    // Unity's Instantiate carries over only public or [SerializeField] fields and
                    // leaves other private fields as the new object's constructor and initializers
                    // set them; here every instance field above the core classes is copied unless
                    // it is [NonSerialized].
                    if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    var v = Value(f.GetValue(s), map, depth);
                    if (v != Skip) f.SetValue(d, v);
                }
        }

        static object Value(object v, Dictionary<object, object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                case string _: return v;
                case Array a when a.Rank == 1:
                    var r = (Array)a.Clone();
                    if (!a.GetType().GetElementType().IsValueType)
                        for (int i = 0; i < a.Length; i++) { var x = Value(a.GetValue(i), map, depth); if (x != Skip) r.SetValue(x, i); }
                    return r;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var n = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) { var y = Value(x, map, depth); n.Add(y == Skip ? x : y); }
                    return n;
            }
            var t = v.GetType();
            if (t.IsValueType) return v;
            if (depth < 10 && t.IsDefined(typeof(SerializableAttribute), false) && !(v is Delegate) && t.Assembly != typeof(object).Assembly)
            {
                // The copy is built as the value's runtime type; for a field without
                // [SerializeReference], Unity's serializer rebuilds it as the field's declared
                // type, so data of a derived class is dropped there but kept here.
                var n = New(t);
                Fields(v, n, t, map, depth + 1);
                return n;
            }
            return Skip;
        }
    }
}

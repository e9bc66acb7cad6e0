// Stand-in for the engine's UnityEngine.Object: names, instantiation (a copy of the object, its
// children and its components' field values), destruction at the end of the frame and the
// object queries. Not the engine: no native side, no serialization to disk.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Gives engine objects identity and fake-null equality (a destroyed object equals null and
    /// tests false), queues destruction through EngineHost, and answers object searches from the
    /// live, active objects. Instantiate first copies the whole hierarchy in CopyTree. CopyFields
    /// then copies field values, using a shared map to turn references to objects inside the copy
    /// into references to their copies. Only after that is the result registered and activated.
    /// </summary>
    public class Object
    {
        string objectName;
        internal bool destroyed;
        static int nextId = 1;
        readonly int instanceId = nextId++;

        public virtual string name { get => objectName; set => objectName = value; }
        public int GetInstanceID() => instanceId;
        public override string ToString() => name + " (" + GetType().Name + ")";
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => ReferenceEquals(this, other);

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            EngineHost.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            EngineHost.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Unity accepts only root objects here: for a child it only warns and leaves it alone.
            // This stub instead marks the child's whole root hierarchy as kept.
            if (go != null) go.transform.root.gameObject.sceneHandle = EngineHost.DontDestroySceneHandle;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in EngineHost.LiveObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) found.Add(c);
            }
            // An array of the type asked for, as the engine gives (callers cast it with 'as T[]').
            var typed = (Object[])Array.CreateInstance(type, found.Count);
            found.CopyTo(typed);
            return typed;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
            => (T)Instantiate((Object)original, parent, instantiateInWorldSpace);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Instantiate((Object)original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Instantiate((Object)original, position, rotation, parent);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            GameObject copy = Clone(source, parent, go =>
            {
                go.transform.position = position;
                go.transform.rotation = rotation;
            });
            return Counterpart(original, source, copy);
        }

        static Object Instantiate(Object original, Transform parent, bool worldSpace)
        {
            if (original is ScriptableObject so) return so.CloneAsset();
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            GameObject copy = Clone(source, parent, go =>
            {
                // With no parent, the copy takes the source's local position and rotation as its
                // world values. Unity's Instantiate(original) keeps the original's world position
                // and rotation, so the two differ for a source that has a parent.
                if (parent != null && worldSpace)
                {
                    go.transform.position = source.transform.position;
                    go.transform.rotation = source.transform.rotation;
                }
            });
            return Counterpart(original, source, copy);
        }

        static Object Counterpart(Object original, GameObject source, GameObject copy)
        {
            if (original is GameObject) return copy;
            return copy.components[source.components.IndexOf((Component)original)];
        }

        /// Copies the hierarchy under source, places it under parent, then wakes it.
        static GameObject Clone(GameObject source, Transform parent, Action<GameObject> place)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component from && !(pair.Key is Transform))
                    CopyFields(from, (Component)pair.Value, map);
            copy.transform.SetParent(parent, false);
            place(copy);
            EngineHost.Register(copy);
            copy.transform.Walk(t => EngineHost.Register(t.gameObject));
            if (copy.activeInHierarchy) copy.Activate();
            return copy;
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, false);
            go.layer = source.layer;
            go.tag = source.tag;
            go.activeSelfField = source.activeSelf;
            map[source] = go;
            Transform st = source.transform, ct = (Transform)go.AddComponent(st.GetType());
            if (st is RectTransform sr && ct is RectTransform cr)
            {
                cr.sizeDelta = sr.sizeDelta; cr.anchorMin = sr.anchorMin; cr.anchorMax = sr.anchorMax;
                cr.pivot = sr.pivot; cr.offsetMin = sr.offsetMin; cr.offsetMax = sr.offsetMax;
            }
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            map[st] = ct;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObject = go;
                if (n is Behaviour b) b.enabledField = ((Behaviour)c).enabledField;
                go.components.Add(n);
                map[c] = n;
            }
            foreach (Transform child in st.children.ToArray())
            {
                GameObject cc = CopyTree(child.gameObject, map);
                cc.transform.SetParent(ct, false);
            }
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            bool engineType = from.GetType().Assembly == typeof(Object).Assembly;
            for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (t == typeof(Component) || t == typeof(Behaviour)) continue;
                    if (engineType ? f.IsDefined(typeof(NonSerializedAttribute)) : !IsSerialized(f)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, f.GetValue(to)));
                }
            }
        }

        /// As the engine's serializer does for a new component: serialized fields of strings, arrays,
        /// lists and serializable classes (events among them) are never null.
        internal static void InitSerializedFields(object target, int depth)
        {
            if (depth > 7 || target.GetType().Assembly == typeof(Object).Assembly) return;
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f) || f.GetValue(target) != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(target, "");
                    else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
                    else if (ft.IsClass && !ft.IsAbstract && !typeof(Object).IsAssignableFrom(ft) && ft.IsDefined(typeof(SerializableAttribute)) && ft.Assembly != typeof(object).Assembly
                        && !typeof(Delegate).IsAssignableFrom(ft))
                    {
                        // Like the engine, a class without a parameterless constructor is made without one.
                        object value = ft.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(ft) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(ft);
                        InitSerializedFields(value, depth + 1);
                        f.SetValue(target, value);
                    }
                }
        }

        // The engine copies public fields and [SerializeField] ones; others keep their initial values.
        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, object initial)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case string _: return value;
                case Delegate _: return value;
                case Array a:
                    Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, null), i);
                    return na;
                case IList l when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    IList nl = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object e in l) nl.Add(CopyValue(e, map, null));
                    return nl;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (type.IsDefined(typeof(SerializableAttribute)) && !(value is IEnumerable) && type.GetConstructor(Type.EmptyTypes) != null
                && (type.IsValueType || type.Assembly != typeof(object).Assembly))
            {
                object copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
                copy = RuntimeCopy(value, copy, map);
                return copy;
            }
            return type.IsValueType ? value : initial;
        }

        static object RuntimeCopy(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(to, CopyValue(f.GetValue(from), map, f.GetValue(to)));
            return to;
        }
    }
}

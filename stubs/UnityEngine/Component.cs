// Stand-in for the engine's Component, Behaviour and MonoBehaviour: the component lookups, the
// enabled flag with OnEnable/OnDisable, coroutines and Invoke. The engine messages themselves are
// sent by EngineHost, found by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        internal bool awoken;
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            transform.Walk(t =>
            {
                if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.GetComponents<T>());
            });
            return found.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        /// <summary>
        /// Unlike GetComponentInParent above, this also takes components from inactive objects; the
        /// engine's overload without an includeInactive argument leaves them out.
        /// </summary>
        public T[] GetComponentsInParent<T>()
        {
            var found = new List<T>();
            for (Transform t = transform; t != null; t = t.parent) found.AddRange(t.gameObject.GetComponents<T>());
            return found.ToArray();
        }
        public bool CompareTag(string t) => gameObject.CompareTag(t);
        public void SendMessage(string methodName) => gameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => gameObject.SendMessage(methodName, value);

        internal virtual void OnHostActivated()
        {
            if (!awoken)
            {
                awoken = true;
                EngineHost.Send(this, "Awake");
            }
        }
        internal virtual void OnHostDeactivated() { }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        internal bool onEnableSent;
        internal bool started;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (!awoken || destroyed || !gameObject.activeInHierarchy) return;
                if (value) SendEnable();
                else SendDisable();
            }
        }
        public bool isActiveAndEnabled => enabledField && gameObject.activeInHierarchy;

        internal override void OnHostActivated()
        {
            base.OnHostActivated();
            if (enabledField && !destroyed && gameObject.activeInHierarchy) SendEnable();
        }
        internal override void OnHostDeactivated()
        {
            if (enabledField) SendDisable();
            if (this is MonoBehaviour mb) EngineHost.StopCoroutines(mb, null);
        }
        void SendEnable()
        {
            if (onEnableSent) return;
            onEnableSent = true;
            EngineHost.Send(this, "OnEnable");
        }
        internal void SendDisable()
        {
            if (!onEnableSent) return;
            onEnableSent = false;
            EngineHost.Send(this, "OnDisable");
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout = true;

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName)
            => EngineHost.StartCoroutine(this, (IEnumerator)EngineHost.Send(this, methodName), methodName);
        public Coroutine StartCoroutine(string methodName, object value)
            => EngineHost.StartCoroutine(this, (IEnumerator)EngineHost.Send(this, methodName, new[] { value }), methodName);
        public void StopCoroutine(IEnumerator routine) { if (routine != null) EngineHost.StopCoroutines(this, c => c.Holds(routine)); }
        public void StopCoroutine(Coroutine routine) { if (routine != null) EngineHost.StopCoroutines(this, c => c == routine); }
        public void StopCoroutine(string methodName) => EngineHost.StopCoroutines(this, c => c.methodName == methodName);
        public void StopAllCoroutines() => EngineHost.StopCoroutines(this, null);

        public void Invoke(string methodName, float time) => EngineHost.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineHost.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => EngineHost.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => EngineHost.CancelInvoke(this, methodName);
        public bool IsInvoking() => EngineHost.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => EngineHost.IsInvoking(this, methodName);
    }
}

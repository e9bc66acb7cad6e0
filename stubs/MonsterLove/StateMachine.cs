// Stand-in for the MonsterLove.StateMachine plug-in, doing its real work: a machine over an enum
// whose states are the component's methods named {State}_Enter, _Exit (IEnumerator ones run as
// coroutines), _Update, _FixedUpdate and _LateUpdate, driven by a runner on the same object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace MonsterLove.StateMachine
{
    public enum StateTransition { Safe, Overwrite }

    public interface IStateMachine
    {
        MonoBehaviour Component { get; }
        void Call(string suffix);
    }

    public class StateMachine<T> : IStateMachine where T : struct, IConvertible, IComparable
    {
        readonly MonoBehaviour component;
        readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        bool hasState;
        T state, lastState;
        IEnumerator transition;

        public event Action<T> Changed;
        public T State => state;
        public T LastState => lastState;
        public bool IsInTransition => transition != null;
        public MonoBehaviour Component => component;

        StateMachine(MonoBehaviour component)
        {
            this.component = component;
            for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.GetParameters().Length == 0 && !methods.ContainsKey(m.Name)) methods[m.Name] = m;
        }

        /// Makes a machine for the component and hands it to the runner on the component's object.
        public static StateMachine<T> Initialize(MonoBehaviour component)
        {
            var machine = new StateMachine<T>(component);
            StateMachineRunner runner = component.GetComponent<StateMachineRunner>() ?? component.gameObject.AddComponent<StateMachineRunner>();
            runner.machines.Add(machine);
            return machine;
        }
        public static StateMachine<T> Initialize(MonoBehaviour component, T startState)
        {
            StateMachine<T> machine = Initialize(component);
            machine.ChangeState(startState);
            return machine;
        }

        object Invoke(T s, string suffix)
            => methods.TryGetValue(s + "_" + suffix, out MethodInfo m) ? m.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null) : null;

        public void Call(string suffix)
        {
            if (hasState && transition == null) Invoke(state, suffix);
        }

        public void ChangeState(T newState) => ChangeState(newState, StateTransition.Safe);

        /// Leaves the current state (its _Exit), then enters newState (its _Enter). Safe lets a
        /// running transition end first; Overwrite drops it.
        public void ChangeState(T newState, StateTransition how)
        {
            if (transition != null)
            {
                if (how == StateTransition.Safe)
                {
                    component.StartCoroutine(AfterTransition(newState));
                    return;
                }
                component.StopCoroutine(transition);
                transition = null;
            }
            // The new state is current while the old one exits (its _Exit may ask where it goes).
            bool had = hasState;
            T old = state;
            lastState = had ? old : newState;
            state = newState;
            hasState = true;
            object exit = had ? Invoke(old, "Exit") : null;
            if (exit is IEnumerator exitRoutine && component.gameObject.activeInHierarchy)
            {
                transition = ExitThenEnter(exitRoutine, newState);
                component.StartCoroutine(transition);
            }
            else Enter(newState);
        }

        IEnumerator AfterTransition(T newState)
        {
            while (transition != null) yield return null;
            ChangeState(newState);
        }

        IEnumerator ExitThenEnter(IEnumerator exitRoutine, T newState)
        {
            yield return exitRoutine;
            transition = null;
            Enter(newState);
        }

        void Enter(T newState)
        {
            object enter = Invoke(newState, "Enter");
            if (enter is IEnumerator enterRoutine && component.gameObject.activeInHierarchy) component.StartCoroutine(enterRoutine);
            Changed?.Invoke(newState);
        }
    }

    /// Calls each machine's current state from the frame loop, while its component is enabled.
    public class StateMachineRunner : MonoBehaviour
    {
        [NonSerialized] internal readonly List<IStateMachine> machines = new List<IStateMachine>();

        void Run(string suffix)
        {
            foreach (IStateMachine m in machines.ToArray())
                if (m.Component != null && m.Component.isActiveAndEnabled) m.Call(suffix);
        }
        void FixedUpdate() => Run("FixedUpdate");
        void Update() => Run("Update");
        void LateUpdate() => Run("LateUpdate");
    }
}

// Stand-in for the engine's Animator and ParticleSystem. Animator: Play and CrossFade set the
// current state of a layer; normalizedTime advances with time, one second a loop (no clips exist);
// parameters are stored. No controller assets, so no transitions.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        public float normalizedTime { get; internal set; }
        public float length => 1f;
        public float speed { get; internal set; }
        public bool loop => true;
        public int shortNameHash => Animator.StringToHash(stateName ?? "");
        public int fullPathHash => shortNameHash;
        public bool IsName(string name) => stateName == name || stateName != null && name.EndsWith("." + stateName) && name.StartsWith("Base Layer");
    }

    public class Animator : Behaviour
    {
        class Layer { public string state; public float time, weight = 1f; }
        // Play state is not serialized: a copy starts with its own base layer.
        [NonSerialized] readonly List<Layer> layers = new List<Layer> { new Layer() };
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public float speed = 1f;
        public AnimatorUpdateMode updateMode;
        public bool applyRootMotion, keepAnimatorControllerStateOnDisable;
        public RuntimeAnimatorController runtimeAnimatorController;
        /// The layer names, by index; the host names layers beyond the base one.
        public List<string> layerNames = new List<string> { "Base Layer" };

        public int layerCount => layerNames.Count;
        /// <summary>
        /// The hash is the string's own hash code, which .NET may change from one process to the
        /// next; the engine's hash of a name is fixed.
        /// </summary>
        public static int StringToHash(string name) => name.GetHashCode();

        Layer At(int index)
        {
            while (layers.Count <= index) layers.Add(new Layer());
            return layers[index];
        }
        public int GetLayerIndex(string layerName) => layerNames.IndexOf(layerName);
        public string GetLayerName(int index) => layerNames[index];
        public void SetLayerWeight(int index, float weight)
        {
            // The engine logs a bad index and goes on.
            if (index < 0) Debug.LogError("Invalid Layer Index '" + index + "'");
            else At(index).weight = weight;
        }
        public float GetLayerWeight(int index) => At(index).weight;

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);
        /// <summary>
        /// A layer of -1 plays on the base layer here, whereas the engine plays the first state of
        /// that name on any layer.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            Layer l = At(Math.Max(0, layer));
            bool same = l.state == stateName;
            l.state = stateName;
            // Without a time, playing the current state again leaves it running.
            if (!float.IsNegativeInfinity(normalizedTime)) l.time = normalizedTime;
            else if (!same) l.time = 0;
        }
        /// <summary>
        /// The transition duration is ignored, so the state switches at once, where the engine
        /// blends into it over that time.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) => Play(stateName, -1, 0);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) => Play(stateName, layer, 0);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTime) => Play(stateName, layer, normalizedTime);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) => Play(stateName, -1, 0);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Layer l = At(layerIndex);
            return new AnimatorStateInfo { stateName = l.state, normalizedTime = l.time, speed = speed };
        }

        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && (bool)v;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out object v) ? (float)v : 0f;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public int GetInteger(string name) => parameters.TryGetValue(name, out object v) ? (int)v : 0;
        public void SetTrigger(string name) => parameters[name] = true;
        public void ResetTrigger(string name) => parameters[name] = false;

        public void Rebind() { foreach (Layer l in layers) { l.state = null; l.time = 0; } }
        public void Update(float deltaTime)
        {
            foreach (Layer l in layers) if (l.state != null) l.time += deltaTime * speed;
        }

        // Engine message: the host advances the states each frame.
        void Update() => Update(updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
    }

    public class RuntimeAnimatorController : Object { }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool isStopped => !isPlaying;
        public bool isPaused { get; private set; }
        public void Play() { isPlaying = true; isPaused = false; }
        public void Play(bool withChildren) => Play();
        public void Stop() { isPlaying = false; isPaused = false; }
        public void Stop(bool withChildren) => Stop();
        public void Pause() { isPlaying = false; isPaused = true; }
        /// <summary>
        /// Clear, Emit and Simulate do nothing here, so no particles ever exist; in the engine they
        /// remove, emit and advance particles.
        /// </summary>
        public void Clear() { }
        public void Emit(int count) { }
        public void Simulate(float t) { }
    }
}

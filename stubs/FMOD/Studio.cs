// Stand-in for the FMOD audio engine and its Unity integration (plain, no sound): event
// instances keep their playback state, pause, parameters, pitch, volume and 3D position and attachment; buses
// keep volume and mute; RuntimeManager creates instances, records one-shots and hands out buses.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE, ERR_EVENT_NOTFOUND }
    public struct ATTRIBUTES_3D { public Vector3 position; }
}

namespace FMOD.Studio
{
    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    /// A handle; copies of it reach the same instance, and the default handle reaches none.
    public struct EventInstance
    {
        internal class State
        {
            public string path;
            public PLAYBACK_STATE playback = PLAYBACK_STATE.STOPPED;
            public bool paused, released;
            public float volume = 1f, pitch = 1f;
            public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
            public Transform attachedTo;
            public Vector3 position;
        }
        internal State state;
        internal EventInstance(string path) { state = new State { path = path }; }

        public string Path => state?.path;
        public Transform AttachedTo => state?.attachedTo;
        public bool isValid() => state != null && !state.released;
        RESULT Do(Action<State> a)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            a(state);
            return RESULT.OK;
        }

        public RESULT start() => Do(s => s.playback = PLAYBACK_STATE.PLAYING);
        /// <summary>
        /// The mode is ignored and the state is STOPPED at once, whereas FMOD with ALLOWFADEOUT
        /// reports STOPPING until the fade ends.
        /// </summary>
        public RESULT stop(STOP_MODE mode) => Do(s => s.playback = PLAYBACK_STATE.STOPPED);
        public RESULT release() => Do(s => s.released = true);
        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = isValid() ? this.state.playback : PLAYBACK_STATE.STOPPED;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) => Do(s => s.position = attributes.position);
        public RESULT setPaused(bool paused) => Do(s => s.paused = paused);
        public RESULT getPaused(out bool paused)
        {
            paused = isValid() && state.paused;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
        public RESULT setVolume(float volume) => Do(s => s.volume = volume);
        public RESULT getVolume(out float volume)
        {
            volume = isValid() ? state.volume : 0f;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
        public RESULT setPitch(float pitch) => Do(s => s.pitch = pitch);
        /// <summary>
        /// Any name is stored, and an unset one reads as 0 with OK, whereas FMOD returns
        /// ERR_EVENT_NOTFOUND for a parameter the event lacks.
        /// </summary>
        public RESULT setParameterValue(string name, float value) => Do(s => s.parameters[name] = value);
        public RESULT getParameterValue(string name, out float value)
        {
            float v = 0f;
            RESULT r = Do(s => s.parameters.TryGetValue(name, out v));
            value = v;
            return r;
        }
        public RESULT getParameter(string name, out ParameterInstance instance)
        {
            instance = isValid() ? new ParameterInstance(state, name) : default;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
        internal RESULT attach(Transform t) => Do(s => s.attachedTo = t);
    }

    public struct ParameterInstance
    {
        readonly EventInstance.State owner;
        readonly string name;
        internal ParameterInstance(EventInstance.State owner, string name) { this.owner = owner; this.name = name; }
        public RESULT setValue(float value)
        {
            if (owner == null) return RESULT.ERR_INVALID_HANDLE;
            owner.parameters[name] = value;
            return RESULT.OK;
        }
        public RESULT getValue(out float value)
        {
            value = 0f;
            if (owner == null) return RESULT.ERR_INVALID_HANDLE;
            owner.parameters.TryGetValue(name, out value);
            return RESULT.OK;
        }
    }

    public struct Bus
    {
        internal class State { public string path; public float volume = 1f; public bool mute; }
        internal State state;
        internal Bus(string path) { state = new State { path = path }; }
        public bool isValid() => state != null;
        public RESULT setVolume(float volume) { if (state == null) return RESULT.ERR_INVALID_HANDLE; state.volume = volume; return RESULT.OK; }
        public RESULT getVolume(out float volume, out float finalVolume)
        {
            volume = finalVolume = state?.volume ?? 0f;
            return state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
        public RESULT getVolume(out float volume) => getVolume(out volume, out _);
        public RESULT setMute(bool mute) { if (state == null) return RESULT.ERR_INVALID_HANDLE; state.mute = mute; return RESULT.OK; }
        public RESULT getMute(out bool mute) { mute = state != null && state.mute; return state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK; }
        /// Stops every event instance that RuntimeManager created (the stand-in routes all to every bus).
        public RESULT stopAllEvents(STOP_MODE mode)
        {
            if (state == null) return RESULT.ERR_INVALID_HANDLE;
            foreach (EventInstance e in FMODUnity.RuntimeManager.Instances) e.stop(mode);
            return RESULT.OK;
        }
    }
}

namespace FMODUnity
{
    using FMOD.Studio;

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class EventRefAttribute : Attribute { }

    public static class RuntimeManager
    {
        static readonly Dictionary<string, Bus> buses = new Dictionary<string, Bus>();
        internal static readonly List<EventInstance> Instances = new List<EventInstance>();
        /// One-shots played, in order: the event path and where.
        public static readonly List<(string path, Vector3 position)> OneShots = new List<(string, Vector3)>();
        static RuntimeManager() { EngineHost.Resetting += () => { buses.Clear(); Instances.Clear(); OneShots.Clear(); }; }

        /// <summary>
        /// Any path gives an instance, whereas the FMOD Unity integration throws
        /// EventNotFoundException for a path it does not know.
        /// </summary>
        public static EventInstance CreateInstance(string path)
        {
            var e = new EventInstance(path);
            Instances.Add(e);
            return e;
        }
        public static Bus GetBus(string path)
        {
            // Any path gives a bus, made on the first request, whereas the integration throws
            // BusNotFoundException for an unknown one.
            if (!buses.TryGetValue(path, out Bus b)) buses[path] = b = new Bus(path);
            return b;
        }
        public static void PlayOneShot(string path) => OneShots.Add((path, Vector3.zero));
        public static void PlayOneShot(string path, Vector3 position) => OneShots.Add((path, position));
        /// <summary>
        /// Only the object's position at this moment is recorded, whereas the integration keeps the
        /// sound following the object.
        /// </summary>
        public static void PlayOneShotAttached(string path, GameObject gameObject) => OneShots.Add((path, gameObject.transform.position));
        /// <summary>
        /// The rigidbody is ignored, whereas the integration also takes velocity from it.
        /// </summary>
        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody2D rigidBody2D) => instance.attach(transform);
    }

    public static class RuntimeUtils
    {
        public static FMOD.ATTRIBUTES_3D To3DAttributes(Vector3 position) => new FMOD.ATTRIBUTES_3D { position = position };
    }

    [Serializable]
    public class ParamRef { public string Name; public float Value; }

    public class StudioEventEmitter : MonoBehaviour
    {
        [EventRef] public string Event;
        public ParamRef[] Params = new ParamRef[0];
        public EventInstance EventInstance;
        public void Play()
        {
            if (!EventInstance.isValid()) EventInstance = RuntimeManager.CreateInstance(Event);
            EventInstance.start();
        }
        public void Stop() => EventInstance.stop(STOP_MODE.ALLOWFADEOUT);
        public bool IsPlaying()
        {
            EventInstance.getPlaybackState(out PLAYBACK_STATE s);
            return s != PLAYBACK_STATE.STOPPED;
        }
        public void SetParameter(string name, float value) => EventInstance.setParameterValue(name, value);
    }
}

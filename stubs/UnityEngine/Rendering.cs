// Stand-in for the engine's renderers, camera, particles, audio sources and line/trail renderers:
// holders of what callers set. Nothing is drawn or played; visibility is the camera's view box
// (EngineHost sends OnBecameVisible/Invisible) and a playOnAwake source with a clip plays when enabled.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        bool enabledField = true;
        public bool enabled { get => enabledField; set => enabledField = value; }
        /// <summary>
        /// material and sharedMaterial are one field here, so a change made through material
        /// reaches every renderer holding that same Material; the engine instead copies the shared
        /// material the first time material is read.
        /// </summary>
        public Material material = new Material((Shader)null);
        public Material sharedMaterial { get => material; set => material = value; }
        public Material[] materials = new Material[0];
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public int sortingLayerID;
        /// Seen by an enabled camera at the last frame's end (EngineHost sends OnBecameVisible/Invisible).
        public bool isVisible { get; internal set; }
        /// <summary>
        /// This is a fixed one-unit box at the transform's position, whatever the sprite or mesh,
        /// unlike the engine's bounds taken from the drawn geometry.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.one);
    }

    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }
    public enum SpriteDrawMode { Simple, Sliced, Tiled }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
        public Vector2 size = Vector2.one;
        public SpriteDrawMode drawMode;
        public SpriteMaskInteraction maskInteraction;
    }
    public class SpriteMask : Renderer
    {
        public Sprite sprite;
        public bool isCustomRangeActive;
        public float alphaCutoff;
    }
    public class MeshRenderer : Renderer { }
    public class MeshFilter : Component { public Mesh mesh = new Mesh(); public Mesh sharedMesh { get => mesh; set => mesh = value; } }

    public enum LineAlignment { View, TransformZ }
    public class LineRenderer : Renderer
    {
        // A new line has two points, as in the engine.
        readonly List<Vector3> points = new List<Vector3> { Vector3.zero, Vector3.forward };
        public bool useWorldSpace = true;
        public float startWidth = 1f, endWidth = 1f, widthMultiplier = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        public int positionCount
        {
            get => points.Count;
            set { while (points.Count < value) points.Add(Vector3.zero); if (points.Count > value) points.RemoveRange(value, points.Count - value); }
        }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
        public void SetPositions(Vector3[] positions) { points.Clear(); points.AddRange(positions); }
        public int GetPositions(Vector3[] positions) { points.CopyTo(0, positions, 0, Math.Min(points.Count, positions.Length)); return points.Count; }
    }
    public class TrailRenderer : Renderer
    {
        public float time = 5f, startWidth = 1f, endWidth = 1f, widthMultiplier = 1f;
        public bool emitting = true;
        public Color startColor = Color.white, endColor = Color.white;
        public void Clear() { }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f, aspect = 16f / 9f, depth, nearClipPlane = 0.3f, farClipPlane = 1000f;
        public bool orthographic = true;
        public Color backgroundColor;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        /// The first enabled camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (GameObject go in EngineHost.LiveObjects())
                    if (go.tag == "MainCamera" && go.activeInHierarchy && go.GetComponent<Camera>() is Camera c && c.enabled) return c;
                return null;
            }
        }
        /// <summary>
        /// The mapping is always orthographic, even when orthographic is false, where the engine
        /// would use a perspective projection.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float h = orthographicSize * 2f, w = h * Screen.width / Math.Max(1, Screen.height);
            return transform.position + new Vector3((p.x / Screen.width - 0.5f) * w, (p.y / Screen.height - 0.5f) * h, p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            float h = orthographicSize * 2f, w = h * Screen.width / Math.Max(1, Screen.height);
            Vector3 d = p - transform.position;
            return new Vector3((d.x / w + 0.5f) * Screen.width, (d.y / h + 0.5f) * Screen.height, d.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 s = WorldToScreenPoint(p);
            return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 p) => ScreenToWorldPoint(new Vector3(p.x * Screen.width, p.y * Screen.height, p.z));
        /// Whether bounds overlap this camera's orthographic view.
        internal bool Sees(Bounds b)
        {
            float h = orthographicSize, w = h * Screen.width / Math.Max(1, Screen.height);
            Vector3 d = b.center - transform.position;
            return Math.Abs(d.x) < w + b.extents.x && Math.Abs(d.y) < h + b.extents.y;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, time;
        public bool loop, mute, playOnAwake = true;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop or Pause, since no clip length is tracked; in the engine
        /// it turns false when a non-looping clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
        public void PlayOneShot(AudioClip c) { }
        public void PlayOneShot(AudioClip c, float volumeScale) { }
        // Engine message: a source set to play on awake starts its clip whenever it is enabled.
        void OnEnable() { if (playOnAwake && clip != null) Play(); }
    }
    public class AudioClip : Object { public float length; }
    public class AudioLowPassFilter : Behaviour { public float cutoffFrequency = 5000f, lowpassResonanceQ = 1f; }
    public class AudioListener : Behaviour { public static float volume = 1f; public static bool pause; }
}

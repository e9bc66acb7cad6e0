// Stand-in for the engine's Time, Debug and Gizmos: frame time set by EngineHost.RunFrames
// (deltaTime is the frame's length times timeScale); Debug logs to the console; drawing does nothing.
using System;

namespace UnityEngine
{
    public static class Time
    {
        static float unscaledDelta;
        internal static bool inFixedStep;
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float maximumDeltaTime = 0.3333333f;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// This is the sum of the frame lengths the host passed, not wall-clock time as in the
        /// engine.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        /// <summary>
        /// It equals time and is not restarted when a scene loads, unlike the engine.
        /// </summary>
        public static float timeSinceLevelLoad => time;
        /// <summary>
        /// This follows time directly rather than advancing in fixedDeltaTime steps as the engine's
        /// does; smoothDeltaTime below likewise does no smoothing.
        /// </summary>
        public static float fixedTime => time;
        public static int frameCount { get; private set; }
        public static float deltaTime => unscaledDelta * timeScale;
        public static float unscaledDeltaTime => unscaledDelta;
        public static float smoothDeltaTime => deltaTime;
        public static float fixedUnscaledDeltaTime => unscaledDelta;

        /// <summary>
        /// dt is used as given and is not capped at maximumDeltaTime, while the engine caps
        /// deltaTime at that value.
        /// </summary>
        internal static void BeginFrame(float dt)
        {
            unscaledDelta = dt;
            frameCount++;
            time += dt * timeScale;
            unscaledTime += dt;
        }

        internal static void Reset()
        {
            unscaledDelta = 0; frameCount = 0; time = 0; unscaledTime = 0; timeScale = 1f;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// Every line logged, for the host to read back.
        public static readonly System.Collections.Generic.List<string> Lines = new System.Collections.Generic.List<string>();
        public static bool echo = true;

        static void Write(string prefix, object message)
        {
            string line = prefix + (message ?? "Null");
            Lines.Add(line);
            if (echo) Console.WriteLine(line);
        }
        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception exception)
        {
            string where = exception.StackTrace?.Split('\n')[0].Trim();
            Write("Exception: ", exception.GetType().Name + ": " + exception.Message + " " + where);
        }
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void Break() { }
        public static bool isDebugBuild => true;
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }
}

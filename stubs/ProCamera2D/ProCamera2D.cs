// Stand-in for the ProCamera2D camera plug-in (plain): the camera, its shake, content fitter,
// parallax, letterbox and cinematics hold what callers set. Nothing moves a real camera.
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D
{
    public class ProCamera2D : MonoBehaviour
    {
        public bool IgnoreTimeScale;
        public float OffsetX, OffsetY;
        public bool IsMoving;
        public static ProCamera2D Instance => FindObjectOfType<ProCamera2D>();
    }

    public class ProCamera2DShake : MonoBehaviour
    {
        static ProCamera2DShake instance;
        /// The shake presets played, in order, and the constant shake running, if any.
        public readonly List<string> ShakesPlayed = new List<string>();
        public string ConstantShakePlaying;
        public bool IsShaking;

        public static ProCamera2DShake Instance
        {
            get
            {
                if (instance == null) instance = FindObjectOfType<ProCamera2DShake>() ?? new GameObject("ProCamera2DShake").AddComponent<ProCamera2DShake>();
                return instance;
            }
        }
        public static bool Exists => instance != null;

        public void Shake(string presetName) { ShakesPlayed.Add(presetName); IsShaking = true; }
        public void StopShaking() => IsShaking = false;
        public void ConstantShake(string presetName) => ConstantShakePlaying = presetName;
        /// <summary>
        /// The duration is ignored in this stub and the constant shake stops at once, unlike the
        /// plug-in, which eases the shake out over that time.
        /// </summary>
        public void StopConstantShaking(float duration = 0.3f) => ConstantShakePlaying = null;
    }

    public class ProCamera2DContentFitter : MonoBehaviour
    {
        public float TargetWidth = 16f, TargetHeight = 9f;
    }

    public class ProCamera2DParallax : MonoBehaviour
    {
        public Vector3 RootPosition;
    }

    public class ProCamera2DLetterbox : MonoBehaviour
    {
        public float Amount;
        public Color Color = Color.black;
    }

    public class ProCamera2DCinematics : MonoBehaviour
    {
        public bool IsPlaying;
        public void Play() => IsPlaying = true;
        public void Stop() => IsPlaying = false;
        /// <summary>
        /// Does nothing in this stub, unlike the plug-in, which moves the cinematics on to their
        /// next target.
        /// </summary>
        public void GoToNextTarget() { }
    }
}

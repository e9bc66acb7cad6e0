// Stand-in for the DOTween animation plug-in (visual effects, plain): tweens and sequences hold
// their settings (loops, ease, children); nothing is animated.
using System.Collections.Generic;

namespace DG.Tweening
{
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, OutQuad, InQuad, InOutQuad }

    public class Tween
    {
        public int Loops = 1;
        public LoopType LoopType;
        public Ease Ease;
        public bool IsPlaying, IsKilled;
        public float Duration;
        public float fullPosition;
    }

    public class Tweener : Tween { }

    public sealed class Sequence : Tween
    {
        public readonly List<(float at, Tween tween)> Children = new List<(float, Tween)>();
    }

    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();
        /// <summary>
        /// Kills nothing and returns 0, unlike DOTween, which kills every active tween and returns
        /// how many it killed.
        /// </summary>
        public static int KillAll(bool complete = false) => 0;
    }

    public static class TweenSettingsExtensions
    {
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.Loops = loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.Loops = loops; t.LoopType = loopType; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.Ease = ease; return t; }
        public static Sequence Append(this Sequence s, Tween t)
        {
            float end = 0;
            foreach (var c in s.Children) end = System.Math.Max(end, c.at + c.tween.Duration);
            s.Children.Add((end, t));
            s.Duration = end + t.Duration;
            return s;
        }
        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            s.Children.Add((atPosition, t));
            s.Duration = System.Math.Max(s.Duration, atPosition + t.Duration);
            return s;
        }
        public static T Play<T>(this T t) where T : Tween { t.IsPlaying = true; return t; }
        /// <summary>
        /// The complete argument is ignored, whereas DOTween with complete set first sends the
        /// tween to its end state.
        /// </summary>
        public static void Kill(this Tween t, bool complete = false) { t.IsKilled = true; t.IsPlaying = false; }
    }
}

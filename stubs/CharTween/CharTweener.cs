// Stand-in for the CharTween text-effect plug-in (visual effects, plain): a tweener per text that
// holds per-character alpha and offsets and hands out DOTween tweens that animate nothing.
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace CharTween
{
    public class CharTweener
    {
        public readonly TMP_Text Text;
        public readonly Dictionary<int, float> Alpha = new Dictionary<int, float>();
        public readonly Dictionary<int, Vector2> Offset = new Dictionary<int, Vector2>();
        internal CharTweener(TMP_Text text) { Text = text; }

        public void SetAlpha(int charIndex, float alpha) => Alpha[charIndex] = alpha;
        public void SetPositionOffset(int charIndex, Vector2 offset) => Offset[charIndex] = offset;
        public void ResetCharTweener() { Alpha.Clear(); Offset.Clear(); }
        /// <summary>
        /// These return a bare Tweener carrying only the duration, ignoring the character index and
        /// end value, so nothing moves, unlike CharTween, whose tweens animate the character.
        /// </summary>
        public Tweener DOFade(int charIndex, float endValue, float duration) => new Tweener { Duration = duration };
        public Tweener DOLocalMoveX(int charIndex, float endValue, float duration) => new Tweener { Duration = duration };
        public Tweener DOLocalMoveY(int charIndex, float endValue, float duration) => new Tweener { Duration = duration };
        public Tweener DOShakePosition(int charIndex, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
            => new Tweener { Duration = duration };
    }

    public static class CharTweenerUtility
    {
        static readonly Dictionary<TMP_Text, CharTweener> tweeners = new Dictionary<TMP_Text, CharTweener>();
        public static CharTweener GetCharTweener(this TMP_Text text)
        {
            if (!tweeners.TryGetValue(text, out CharTweener t)) tweeners[text] = t = new CharTweener(text);
            return t;
        }
    }
}

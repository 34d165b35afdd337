// Stand-in for DOTween: DOFade moves a SpriteRenderer's alpha linearly over seconds of game time, one step a frame.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static void DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            float from = target.color.a, elapsed = 0;
            Engine.tweens.Add(() =>
            {
                elapsed += Time.deltaTime;
                target.color.a = from + (endValue - from) * Math.Min(1, elapsed / duration);
                return elapsed < duration && target;
            });
        }
    }
}

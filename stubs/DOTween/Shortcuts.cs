// Stand-in for DOTween's shortcut methods (DG.Tweening.ShortcutExtensions and its TextMesh Pro module):
// the tweens the scripts start on Transform, SpriteRenderer, TMP_Text and Camera, and DOKill, DOComplete,
// DOPause and DOPlay on the tweens whose target is a component.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Tweens targeting a component: the tween's target is the component it is started on.
    /// </summary>
    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            var options = new VectorOptions { snapping = snapping };
            return Vector(target, () => target.position, v => target.position = v, endValue, duration, options);
        }

        public static TweenerCore<float> DOMoveX(this Transform target, float endValue, float duration)
            => Float(target, () => target.position.x, x => { Vector3 p = target.position; p.x = x; target.position = p; }, endValue, duration);

        public static TweenerCore<float> DOMoveY(this Transform target, float endValue, float duration)
            => Float(target, () => target.position.y, y => { Vector3 p = target.position; p.y = y; target.position = p; }, endValue, duration);

        public static TweenerCore<float> DOLocalMoveY(this Transform target, float endValue, float duration)
            => Float(target, () => target.localPosition.y, y => { Vector3 p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration);

        public static TweenerCore<Vector3> DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(Vector3.one * endValue, duration);

        public static TweenerCore<Vector3> DOScale(this Transform target, Vector3 endValue, float duration)
            => Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration, default);

        public static TweenerCore<float> DOScaleY(this Transform target, float endValue, float duration)
            => Float(target, () => target.localScale.y, y => { Vector3 s = target.localScale; s.y = y; target.localScale = s; }, endValue, duration);

        public static TweenerCore<float> DOFade(this SpriteRenderer target, float endValue, float duration)
            => Float(target, () => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration);

        public static TweenerCore<Color> DOColor(this SpriteRenderer target, Color endValue, float duration)
            => new TweenerCore<Color>(() => target.color, c => target.color = c, endValue, duration,
                (a, b, k) => new Color(a.r + (b.r - a.r) * k, a.g + (b.g - a.g) * k, a.b + (b.b - a.b) * k, a.a + (b.a - a.a) * k))
                .SetTarget(target);

        public static TweenerCore<float> DOFade(this TMP_Text target, float endValue, float duration)
            => Float(target, () => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration);

        /// <summary>
        /// Shakes the camera's local position: vibrato moves a second, each in a direction turned about half a
        /// turn (give or take randomness degrees) from the last, shrinking to nothing with fadeOut, ending where it began.
        /// </summary>
        public static Tweener DOShakePosition(this Camera target, float duration, float strength, int vibrato, float randomness, bool fadeOut)
            => new Shake(target.transform, duration, strength, vibrato, randomness, fadeOut).SetTarget(target);

        /// <summary>Kills the tweens targeting the component, completing them first if asked; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
            => DOTween.ForEach(t => ReferenceEquals(t.target, target), t => t.Kill(complete));

        /// <summary>Sends the tweens targeting the component to their end.</summary>
        public static int DOComplete(this Component target, bool withCallbacks = false)
            => DOTween.ForEach(t => ReferenceEquals(t.target, target), t => t.Complete(withCallbacks));

        /// <summary>
        /// Only tweens whose target is this component are paused here, while DOTween's DOPause also
        /// pauses tweens whose id is the component.
        /// </summary>
        public static int DOPause(this Component target)
            => DOTween.ForEach(t => ReferenceEquals(t.target, target), t => t.playing = false);

        /// <summary>
        /// As with DOPause, only tweens targeting this component are resumed, while DOTween's
        /// DOPlay also matches tweens by id.
        /// </summary>
        public static int DOPlay(this Component target)
            => DOTween.ForEach(t => ReferenceEquals(t.target, target), t => t.playing = true);

        static TweenerCore<float> Float(Object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => new TweenerCore<float>(getter, setter, endValue, duration, Mathf.LerpUnclamped).SetTarget(target);

        static TweenerCore<Vector3> Vector(Object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, VectorOptions options)
            => new TweenerCore<Vector3>(getter, setter, endValue, duration, (a, b, k) =>
            {
                Vector3 v = Vector3.LerpUnclamped(a, b, k);
                return options.snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
            }).SetTarget(target);

        sealed class Shake : Tweener
        {
            readonly Transform _transform;
            readonly float _strength, _randomness;
            readonly int _vibrato;
            readonly bool _fadeOut;
            Vector3[] _points;

            internal Shake(Transform transform, float duration, float strength, int vibrato, float randomness, bool fadeOut)
            {
                _transform = transform;
                this.duration = Mathf.Max(0f, duration);
                _strength = strength;
                _vibrato = vibrato;
                _randomness = randomness;
                _fadeOut = fadeOut;
                ease = Ease.Linear;
            }

            internal override void Startup()
            {
                int n = Mathf.Max(2, Mathf.RoundToInt(_vibrato * duration));
                _points = new Vector3[n + 1];
                _points[0] = _points[n] = _transform.localPosition;
                float angle = Random.Range(0f, 360f);
                for (int i = 1; i < n; i++)
                {
                    float size = _fadeOut ? _strength * (n - i) / (n - 1) : _strength;
                    _points[i] = _points[0] + new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad)) * size;
                    angle += 180f + Random.Range(-_randomness, _randomness);
                }
            }

            internal override void Set(float k)
            {
                float f = Mathf.Clamp01(k) * (_points.Length - 1);
                int i = Mathf.Min((int)f, _points.Length - 2);
                _transform.localPosition = Vector3.LerpUnclamped(_points[i], _points[i + 1], f - i);
            }
        }
    }
}

// Stand-in for DOTween (tweening library): shortcut tweens on transforms and UI, settings, callbacks and control.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) { t.ease = ease; t.curve = null; } return t; }
        public static T SetEase<T>(this T t, AnimationCurve curve) where T : Tween { if (t != null) t.curve = curve; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { if (t != null && !t.started) t.delay = Math.Max(0f, delay); return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (t != null && !t.started) { t.loops = loops < 0 ? -1 : loops; t.loopType = loopType; }
            return t;
        }
        public static T SetRelative<T>(this T t) where T : Tween { if (t != null) t.relative = true; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { if (t != null) t.target = target; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onStart = action; return t; }
        public static Sequence Append(this Sequence s, Tween t) { s?.Add(t); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { s?.AddInterval(interval); return s; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => t?.DoKill(complete);
        // Tweens play as soon as they are created; Play only returns the tween for chaining.
        public static T Play<T>(this T t) where T : Tween => t;
        public static YieldInstruction WaitForCompletion(this Tween t) => new TweenWait(t);
    }

    public static class ShortcutExtensions
    {
        static Tweener FloatTween(UnityEngine.Object target, float duration, Func<float> get, Action<float> set, float end)
        {
            var tw = new Tweener(target, duration);
            float s = 0f, e = end;
            tw.begin = () => { s = get(); e = tw.relative ? s + end : end; };
            tw.apply = p => set(s + (e - s) * p);
            return tw;
        }

        static Tweener VectorTween(UnityEngine.Object target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end, Func<Vector3, Vector3, Vector3> fix = null)
        {
            var tw = new Tweener(target, duration);
            Vector3 s = default, e = end;
            tw.begin = () =>
            {
                s = get();
                e = tw.relative ? s + end : fix != null ? fix(s, end) : end;
            };
            tw.apply = p => set(s + (e - s) * p);
            return tw;
        }

        // One axis (x when x is true, else y) of a vector value.
        static Tweener Axis(UnityEngine.Object target, float duration, Func<Vector3> get, Action<Vector3> set, bool x, float end) =>
            FloatTween(target, duration, () => x ? get().x : get().y, a => { var v = get(); if (x) v.x = a; else v.y = a; set(v); }, end);

        static Tweener Fade(UnityEngine.Object target, Func<Color> get, Action<Color> set, float end, float duration) =>
            FloatTween(target, duration, () => get().a, a => { var c = get(); c.a = a; set(c); }, end);

        // Transform
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            VectorTween(t, duration, () => t.position, v => t.position = v, endValue);
        /// <summary>
        /// The snapping argument is ignored here and in the other shortcuts that take it, unlike
        /// DOTween, which rounds the tweened values to integers when it is true.
        /// </summary>
        public static Tweener DOMoveX(this Transform t, float endValue, float duration, bool snapping = false) =>
            Axis(t, duration, () => t.position, v => t.position = v, true, endValue);
        public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
            Axis(t, duration, () => t.position, v => t.position = v, false, endValue);
        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false) =>
            VectorTween(t, duration, () => t.localPosition, v => t.localPosition = v, endValue);
        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false) =>
            Axis(t, duration, () => t.localPosition, v => t.localPosition = v, true, endValue);
        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false) =>
            Axis(t, duration, () => t.localPosition, v => t.localPosition = v, false, endValue);
        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) =>
            VectorTween(t, duration, () => t.localScale, v => t.localScale = v, endValue);
        public static Tweener DOScale(this Transform t, float endValue, float duration) => t.DOScale(new Vector3(endValue, endValue, endValue), duration);
        public static Tweener DOScaleX(this Transform t, float endValue, float duration) =>
            Axis(t, duration, () => t.localScale, v => t.localScale = v, true, endValue);

        // Fast turns each angle the short way; FastBeyond360 goes to the given angles as they are.
        static Vector3 Shortest(Vector3 s, Vector3 e, RotateMode mode)
        {
            if (mode != RotateMode.Fast) return e;
            Func<float, float, float> d = (a, b) => { float x = (b - a) % 360f; return x > 180f ? x - 360f : x < -180f ? x + 360f : x; };
            return new Vector3(s.x + d(s.x, e.x), s.y + d(s.y, e.y), s.z + d(s.z, e.z));
        }
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            VectorTween(t, duration, () => t.eulerAngles, v => t.eulerAngles = v, endValue, (s, e) => Shortest(s, e, mode));
        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            VectorTween(t, duration, () => t.localEulerAngles, v => t.localEulerAngles = v, endValue, (s, e) => Shortest(s, e, mode));

        // Moves to endValue while hopping numJumps times, each an arc jumpPower high.
        static Tweener Jump(Transform t, bool local, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            Func<Vector3> get = local ? () => t.localPosition : () => t.position;
            Action<Vector3> set = local ? v => t.localPosition = v : v => t.position = v;
            var tw = VectorTween(t, duration, get, set, endValue).SetEase(Ease.Linear);
            var move = tw.apply;
            int n = Math.Max(1, numJumps);
            tw.apply = p =>
            {
                move(p);
                float f = tw.frac * n % 1f;
                var v = get();
                v.y += 4f * jumpPower * f * (1f - f);
                set(v);
            };
            return tw;
        }
        /// <summary>
        /// Returns a single Tweener, unlike DOTween, whose DOJump returns a Sequence.
        /// </summary>
        public static Tweener DOJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false) =>
            Jump(t, false, endValue, jumpPower, numJumps, duration);
        public static Tweener DOLocalJump(this Transform t, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false) =>
            Jump(t, true, endValue, jumpPower, numJumps, duration);

        // RectTransform
        public static Tweener DOAnchorPosX(this RectTransform t, float endValue, float duration, bool snapping = false) =>
            Axis(t, duration, () => t.anchoredPosition, v => t.anchoredPosition = v, true, endValue);
        public static Tweener DOAnchorPosY(this RectTransform t, float endValue, float duration, bool snapping = false) =>
            Axis(t, duration, () => t.anchoredPosition, v => t.anchoredPosition = v, false, endValue);
        public static Tweener DOAnchorPos3D(this RectTransform t, Vector3 endValue, float duration, bool snapping = false) =>
            VectorTween(t, duration, () => t.anchoredPosition3D, v => t.anchoredPosition3D = v, endValue);
        public static Tweener DOSizeDelta(this RectTransform t, Vector2 endValue, float duration, bool snapping = false) =>
            VectorTween(t, duration, () => t.sizeDelta, v => t.sizeDelta = v, endValue);

        // UI and renderers
        public static Tweener DOFade(this Graphic g, float endValue, float duration) => Fade(g, () => g.color, c => g.color = c, endValue, duration);
        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration) => Fade(r, () => r.color, c => r.color = c, endValue, duration);
        public static Tweener DOColor(this SpriteRenderer r, Color endValue, float duration)
        {
            var tw = new Tweener(r, duration);
            Color s = default;
            tw.begin = () => s = r.color;
            tw.apply = p => r.color = new Color(s.r + (endValue.r - s.r) * p, s.g + (endValue.g - s.g) * p, s.b + (endValue.b - s.b) * p, s.a + (endValue.a - s.a) * p);
            return tw;
        }

        // Types endValue over the duration (relative: appends it to the current text); a text that does not extend the current one overwrites it char by char.
        public static Tweener DOText(this Text t, string endValue, float duration)
        {
            var tw = new Tweener(t, duration);
            string s = "", e = endValue ?? "";
            tw.begin = () => { s = t.text ?? ""; e = tw.relative ? s + endValue : endValue ?? ""; };
            tw.apply = p =>
            {
                p = Math.Max(0f, Math.Min(1f, p));
                if (e.StartsWith(s, StringComparison.Ordinal)) t.text = e.Substring(0, s.Length + (int)((e.Length - s.Length) * p));
                else { int n = (int)(e.Length * p); t.text = e.Substring(0, n) + (n < s.Length ? s.Substring(n) : ""); }
            };
            return tw;
        }

        public static Tweener DOHorizontalNormalizedPos(this ScrollRect t, float endValue, float duration, bool snapping = false) =>
            FloatTween(t, duration, () => t.horizontalNormalizedPosition, x => t.horizontalNormalizedPosition = x, endValue);
        public static Tweener DOVerticalNormalizedPos(this ScrollRect t, float endValue, float duration, bool snapping = false) =>
            FloatTween(t, duration, () => t.verticalNormalizedPosition, y => t.verticalNormalizedPosition = y, endValue);

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}

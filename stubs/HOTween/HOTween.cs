// Stand-in for the HOTween plug-in (not served by any registry): HOTween.To animates a float, int or
// Vector3 field or property of its target with a real easing curve, advanced by the frame loop's
// time through a hidden "HOTween" object, and calls OnComplete when the tween ends; Kill stops a
// target's tweens.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween
{
    /// <summary>
    /// This stub has only these eight ease types; HOTween's own EaseType has more, Linear among
    /// them.
    /// </summary>
    public enum EaseType
    {
        EaseInQuad,
        EaseOutQuad,
        EaseInOutQuad,
        EaseInQuart,
        EaseOutQuart,
        EaseInBack,
        EaseOutBack,
        EaseOutBounce
    }

    public static class TweenDelegate
    {
        public delegate void TweenCallback();
    }

    public class TweenParms
    {
        internal readonly List<KeyValuePair<string, object>> properties = new List<KeyValuePair<string, object>>();
        internal EaseType easeType = EaseType.EaseOutQuad;
        internal float delay;
        internal TweenDelegate.TweenCallback onComplete;

        public TweenParms Prop(string propertyName, object endValue)
        {
            properties.Add(new KeyValuePair<string, object>(propertyName, endValue));
            return this;
        }

        public TweenParms Ease(EaseType easeType)
        {
            this.easeType = easeType;
            return this;
        }

        public TweenParms Delay(float delay)
        {
            this.delay = delay;
            return this;
        }

        public TweenParms OnComplete(TweenDelegate.TweenCallback callback)
        {
            onComplete = callback;
            return this;
        }
    }

    public class Tweener
    {
        internal readonly object target;
        private readonly float duration;
        private readonly TweenParms parms;
        private float elapsed;
        private bool begun;
        private readonly List<Action<float>> setters = new List<Action<float>>();

        internal Tweener(object target, float duration, TweenParms parms)
        {
            this.target = target;
            this.duration = duration;
            this.parms = parms;
            elapsed = -parms.delay;
        }

        public bool isComplete { get; internal set; }

        /// <summary>Advances the tween; the start values are read when its delay has passed.</summary>
        internal void Update(float deltaTime)
        {
            UnityEngine.Object unityTarget = target as UnityEngine.Object;
            if (ReferenceEquals(unityTarget, null) == false && unityTarget == null)
            {
                isComplete = true;
                return;
            }
            elapsed += deltaTime;
            if (elapsed < 0) return;
            if (!begun)
            {
                begun = true;
                foreach (KeyValuePair<string, object> property in parms.properties) setters.Add(MakeSetter(property.Key, property.Value));
            }
            float t = duration <= 0 ? 1f : Math.Min(1f, elapsed / duration);
            float eased = t >= 1f ? 1f : HOTween.Evaluate(parms.easeType, t);
            foreach (Action<float> setter in setters) setter(eased);
            if (t >= 1f)
            {
                isComplete = true;
                if (parms.onComplete != null) parms.onComplete();
            }
        }

        /// <summary>
        /// Only Vector3 and values that Convert.ToSingle accepts can be tweened here; HOTween
        /// itself also tweens other types, such as Color.
        /// </summary>
        private Action<float> MakeSetter(string name, object endValue)
        {
            Type type = target.GetType();
            FieldInfo field = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            PropertyInfo property = field == null ? type.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) : null;
            Type valueType = field != null ? field.FieldType : property.PropertyType;
            Func<object> get = () => field != null ? field.GetValue(target) : property.GetValue(target);
            Action<object> set = v => { if (field != null) field.SetValue(target, v); else property.SetValue(target, v); };
            object start = get();
            if (valueType == typeof(Vector3))
            {
                Vector3 from = (Vector3)start;
                Vector3 to = (Vector3)endValue;
                return t => set(from + (to - from) * t);
            }
            float fromValue = Convert.ToSingle(start);
            float toValue = Convert.ToSingle(endValue);
            if (valueType == typeof(int)) return t => set((int)Math.Round(fromValue + (toValue - fromValue) * t));
            return t => set(fromValue + (toValue - fromValue) * t);
        }
    }

    public static class HOTween
    {
        private static readonly List<Tweener> tweens = new List<Tweener>();
        private static HOTweenComponent runner;

        public static Tweener To(object target, float duration, TweenParms parms)
        {
            if (runner == null) runner = new GameObject("HOTween").AddComponent<HOTweenComponent>();
            Tweener tweener = new Tweener(target, duration, parms);
            tweens.Add(tweener);
            return tweener;
        }

        /// <summary>Stops every tween of that target where it stands, without its OnComplete.</summary>
        public static void Kill(object target)
        {
            foreach (Tweener tweener in tweens)
            {
                if (tweener.target == target) tweener.isComplete = true;
            }
        }

        internal static void Update(float deltaTime)
        {
            foreach (Tweener tweener in tweens.ToArray())
            {
                if (!tweener.isComplete) tweener.Update(deltaTime);
            }
            tweens.RemoveAll(t => t.isComplete);
        }

        /// <summary>The eased fraction at time t in [0, 1] (the standard Penner curves).</summary>
        internal static float Evaluate(EaseType ease, float t)
        {
            const float back = 1.70158f;
            switch (ease)
            {
                case EaseType.EaseInQuad: return t * t;
                case EaseType.EaseOutQuad: return t * (2 - t);
                case EaseType.EaseInOutQuad: return t < 0.5f ? 2 * t * t : -1 + (4 - 2 * t) * t;
                case EaseType.EaseInQuart: return t * t * t * t;
                case EaseType.EaseOutQuart: return 1 - (float)Math.Pow(1 - t, 4);
                case EaseType.EaseInBack: return t * t * ((back + 1) * t - back);
                case EaseType.EaseOutBack: t -= 1; return t * t * ((back + 1) * t + back) + 1;
                case EaseType.EaseOutBounce:
                    if (t < 1 / 2.75f) return 7.5625f * t * t;
                    if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f;
                    return 7.5625f * t * t + 0.984375f;
                default: throw new ArgumentOutOfRangeException("ease");
            }
        }
    }

    /// <summary>The hidden object whose Update drives every tween.</summary>
    public class HOTweenComponent : MonoBehaviour
    {
        public void Update()
        {
            HOTween.Update(Time.deltaTime);
        }
    }
}

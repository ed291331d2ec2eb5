// Stand-ins for the packages beside the engine: the Timer package, SmartData's shared variables
// and events, BezierCurves, ScreenMgr's screens, the Facebook SDK (a plain stand-in: it only logs
// activations), and the UI and TextMeshPro components, which hold what is written to them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class Timer
{
    internal static List<Timer> timers = new List<Timer>();

    private float           duration;
    private float           elapsed;
    private Action          onComplete;
    private Action<float>   onUpdate;
    private bool            isLooped;
    private bool            useRealTime;

    public static Timer Register(float duration, Action onComplete, Action<float> onUpdate = null, bool isLooped = false, bool useRealTime = false)
    {
        var timer = new Timer { duration = duration, onComplete = onComplete, onUpdate = onUpdate, isLooped = isLooped, useRealTime = useRealTime };
        timers.Add(timer);
        return timer;
    }

    public void Reset() => elapsed = 0;
    public float GetRatioRemaining() => Mathf.Clamp01(1 - elapsed / duration);

    internal static void Tick()
    {
        foreach (var timer in timers.ToList().Where(t => timers.Contains(t)))
        {
            Engine.Guard(timer.Advance);
        }
    }

    private void Advance()
    {
        elapsed += useRealTime ? Time.unscaledDeltaTime : Time.deltaTime;
        onUpdate?.Invoke(elapsed);
        if (elapsed >= duration)
        {
            elapsed = 0;
            if (!isLooped)
            {
                timers.Remove(this);
            }
            onComplete?.Invoke();
        }
    }
}

namespace SmartData
{
    public class Variable<T>
    {
        public T            value;
        internal Action     onWrite;
    }

    public class Reader<T>
    {
        public Variable<T>  variable;

        public T value => variable.value;
        public bool isValid => variable != null;

        public void BindListener(Action listener) => variable.onWrite += listener;
        public void UnbindListener(Action listener) => variable.onWrite -= listener;
    }

    public class Writer<T> : Reader<T>
    {
        public new T value
        {
            get => variable.value;
            set
            {
                variable.value = value;
                variable.onWrite?.Invoke();
            }
        }
    }
}

namespace SmartData.SmartEvent
{
    public class EventDispatcher : UnityEvent
    {
        public void Dispatch() => Invoke();
    }
}

namespace SmartData.SmartInt
{
    public class IntReader : Reader<int> { }
    public class IntWriter : Writer<int> { }
}

namespace SmartData.SmartFloat
{
    public class FloatReader : Reader<float> { }
    public class FloatWriter : Writer<float> { }
}

namespace SmartData.SmartTimer
{
    public class TimerReader : Reader<Timer> { }
    public class TimerWriter : Writer<Timer> { }
}

namespace SmartData.SmartTransform
{
    public class TransformReader : Reader<Transform> { }
    public class TransformWriter : Writer<Transform> { }
}

namespace BezierCurves
{
    public class BezierPoint3D : MonoBehaviour
    {
        public Vector3 LeftHandleLocalPosition { get; set; }
        public Vector3 RightHandleLocalPosition { get; set; }

        public Vector3 Position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Vector3 LeftHandlePosition
        {
            get => transform.TransformPoint(LeftHandleLocalPosition);
            set => LeftHandleLocalPosition = transform.InverseTransformPoint(value);
        }

        public Vector3 RightHandlePosition
        {
            get => transform.TransformPoint(RightHandleLocalPosition);
            set => RightHandleLocalPosition = transform.InverseTransformPoint(value);
        }
    }

    public class BezierCurve3D : MonoBehaviour
    {
        public List<BezierPoint3D> KeyPoints = new List<BezierPoint3D>();

        // t runs from 0 to 1 over the whole curve, one cubic segment between each two key points.
        public Vector3 GetPoint(float t)
        {
            int segments = KeyPoints.Count - 1;
            int i = Math.Clamp((int)(t * segments), 0, segments - 1);
            float u = t * segments - i, v = 1 - u;
            BezierPoint3D a = KeyPoints[i], b = KeyPoints[i + 1];
            return a.Position * (v * v * v) + a.RightHandlePosition * (3 * v * v * u) + b.LeftHandlePosition * (3 * v * u * u) + b.Position * (u * u * u);
        }
    }
}

namespace ScreenMgr
{
    public class BaseScreen : MonoBehaviour
    {
        public virtual void OnShow() { }
        public virtual void OnHide() { }
    }
}

namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Here initialisation finishes at once: IsInitialized becomes true and the callback runs
        /// before Init returns, whereas the Facebook SDK initialises asynchronously and calls back
        /// later.
        /// </summary>
        public static void Init(Action onInitComplete)
        {
            IsInitialized = true;
            onInitComplete();
        }

        public static void ActivateApp() => Debug.Log("Facebook: app activated");
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public float fillAmount = 1;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text = "";
        public Color  color = new Color(1, 1, 1);
    }
}

/*
 * When RegisterTimer is called, registers a timer of the given duration that raises onComplete
 * when it fires; each call starts a separate timer.
 */
using UnityEngine;
using UnityEngine.Events;

public class TimerHelper : MonoBehaviour
{
    public float duration;
    public bool  ignoreTimescale;
    [SerializeField] private UnityEvent onComplete;
    public void RegisterTimer()
    {
        Timer.Register(
            duration,
            () =>
            {
                onComplete?.Invoke();
            },
            null,
            false,
            ignoreTimescale);
    }
}

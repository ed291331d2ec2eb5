/*
 * A screen that forwards the screen manager's show and hide notifications to UnityEvents wired up
 * in the Inspector.
 */
using ScreenMgr;
using UnityEngine;
using UnityEngine.Events;

public class SimpleScreen : BaseScreen
{
    [SerializeField] private UnityEvent onShowCallback;
    [SerializeField] private UnityEvent onHideCallback;

    public override void OnShow()
    {
        onShowCallback?.Invoke();
    }
        
    public override void OnHide ()
    {
        onHideCallback?.Invoke();
    }
}

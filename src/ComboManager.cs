/*
 * Raises a shared score multiplier while calls to CheckCombo keep arriving inside a time window
 * from GameSettings, and drops it back to 1 when that window lapses.
 */
using UnityEngine;

public class ComboManager : MonoBehaviour
{
    [SerializeField]
    private SmartData.SmartFloat.FloatWriter        scoreMultiplier = null;
    [SerializeField]
    private SmartData.SmartTimer.TimerWriter        comboTimerVar = null;
    private Timer                                   comboTimer;
    private bool                                    isComboActive;

    public void CheckCombo()
    {
        if (comboTimer == null)
        {
            // First call of a combo: the timer's callback runs CancelCombo, which nulls comboTimer
            // so the next call registers a new timer.
            comboTimer = Timer.Register(GameSettings.Instance.comboTimeWindow, () => CancelCombo());
            comboTimerVar.value             = comboTimer;
            scoreMultiplier.value           = GameSettings.Instance.comboScoreMultiplier;
        }
        else
        {
            comboTimer.Reset();
            scoreMultiplier.value = GameSettings.Instance.comboScoreMultiplier;
        }
    }

    public void CancelCombo()
    {
        scoreMultiplier.value   = 1;
        isComboActive           = false;
        comboTimerVar.value     = null;
        comboTimer              = null;
    }
}

/*
 * Every frame, sets a UI image's fill to the fraction of the shared combo timer still remaining,
 * and skips frames while any reference or timer is missing.
 */
using SmartData.SmartTimer;
using UnityEngine;
using UnityEngine.UI;

public class UIComboBar : MonoBehaviour
{
    [SerializeField] private TimerReader comboTimer;

    [SerializeField] private Image imgComboFill;

    private void Update()
    {
        if (imgComboFill == null || comboTimer == null || comboTimer.value == null) return;
        
        imgComboFill.fillAmount = comboTimer.value.GetRatioRemaining();
    }

    public void Reset()
    {
        imgComboFill.fillAmount = 0;
    }
}

/*
 * Floating popup that, when enabled, shows "+" and the current score multiplier, then fades while
 * drifting up.
 */
using DG.Tweening;
using SmartData.SmartFloat;
using TMPro;
using UnityEngine;

public class UIPointsUPScript : MonoBehaviour
{
    [SerializeField] private float duration = 1f;

    [SerializeField] private FloatReader scoreMultiplier;

    private void OnEnable()
    {
        var trans = GetComponent<RectTransform>();
        var text = GetComponentInChildren<TextMeshProUGUI>();

        text.text = "+" + scoreMultiplier.value;
        
        // The fade takes 90% of duration, so it ends before the delayed move completes and
        // destroys the object.
        text.DOColor(Color.clear, duration * .9f).SetEase(Ease.InExpo);
        trans.DOBlendableMoveBy(trans.up * 100f, duration).SetDelay(.1f).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }
}

/*
 * Shows the current and next level numbers and a progress bar for the score, and refreshes both
 * whenever the shared score changes while the object is enabled.
 */
using DG.Tweening;
using SmartData.SmartInt;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UILevelBehaviour : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private TextMeshProUGUI currLevelTxt;
    [SerializeField] private TextMeshProUGUI nextLevelTxt;
    [SerializeField] private Image progressBarImg;
    
    [SerializeField] private IntReader currLevel;
    [SerializeField] private IntReader currScore;

    [Header("Settings")]
    [SerializeField] private float progressBarFillTweenDuration = .3f;
    private Ease  progressBarFillTweenEase = Ease.OutSine;
    
    //Private Properties
    private Tween progressFillTween;

    /// <summary>
    /// Listeners are bound only while enabled and removed in OnDisable, so a disabled object gets
    /// no score updates.
    /// </summary>
    private void OnEnable()
    {
        currScore.BindListener(UpdateProgressBar);
        currScore.BindListener(UpdateLevels);
    }

    private void OnDisable()
    {
        currScore.UnbindListener(UpdateProgressBar);
        currScore.UnbindListener(UpdateLevels);
    }

    private void UpdateLevels()
    {
        currLevelTxt.text = currLevel.value.ToString();
        nextLevelTxt.text = (currLevel.value + 1).ToString();
    }

    private void UpdateProgressBar()
    {
        // Completing the running tween snaps it to its target first, so two fill tweens never run
        // on the image at once.
        progressFillTween?.Complete();
        
        var score = currScore.value;
        // InverseLerp clamps to 0..1: with 100 points per level, a score of 50 fills half the bar
        // and a score of 150 fills all of it.
        float pNormalized = Mathf.InverseLerp(0, GameSettings.Instance.pointsToNextLevel, score);
        
        progressFillTween = progressBarImg.DOFillAmount(pNormalized, progressBarFillTweenDuration).SetEase(progressBarFillTweenEase);
    }

    public void ResetState()
    {
        // The tween is finished before zeroing, so it cannot overwrite the zero fill afterwards.
        progressFillTween?.Complete();
        progressBarImg.fillAmount = 0;
        UpdateLevels();
    }
}

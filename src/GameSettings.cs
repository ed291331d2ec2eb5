/*
 * Holds game-wide tuning values in one shared asset reached through Instance, read by movement,
 * leveling, combo and coloring code, and tracks which color scheme is current.
 */
using System;
using UnityEngine;
using DG.Tweening;

[CreateAssetMenu]
public class GameSettings : SingletonScriptableObject<GameSettings>
{
    [Header("Gameplay")]
    public float                playerMoveSpeed = 0;

    [Space]
    [Header("Level Generation")]
    public Vector2              xAxisRotationMinMax;
    public Vector2              yAxisRotationMinMax;
                                
    [Header("Color Schemes")]
    public PB3DColorScheme[]    colorSchemes;
    public PB3DColorScheme      currentColorScheme;
    public float                colorChangeTweenDuration;
    public Ease                 colorChangeEase;

    [Space]
    [Header("Progression")]
    public float                pointsToNextLevel = 20;

    [Space]
    [Header("Combo")]

    public float comboTimeWindow = 2;
    public float comboScoreMultiplier = 2;
    public int colorChangeLevelInterval = 5;

    public void SelectNewColorScheme()
    {
        // With no schemes configured, currentColorScheme stays unchanged and an error is logged.
        if (colorSchemes == null || colorSchemes.Length == 0)
        {
            Debug.LogError("No color schemes in GameSettings");
            return;
        }

        // The int overload of Random.Range excludes the upper bound, so any index from 0 to
        // Length-1 can be picked, the current scheme included.
        currentColorScheme = colorSchemes[UnityEngine.Random.Range(0, colorSchemes.Length)];
    }
}

/*
 * Adds points to a shared score and turns each full bar into a level-up that resets the score;
 * every few levels it picks a new color scheme and announces it. The current level starts from,
 * and is reset to, the highest level stored in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.Events;
using SmartData.SmartEvent;
using SmartData.SmartInt;
using SmartData.SmartFloat;

public class LevelingManager : MonoBehaviour
{
    public static string    k_PrefsHighestLevel = "bp3d_highestLevel";

    [SerializeField]
    private IntWriter           currLevel = null;
    [SerializeField]
    private EventDispatcher     onLevelUpDispatcher = null;
    [SerializeField]
    private EventDispatcher     onChangeColorDispatcher = null;

    [SerializeField]
    private IntWriter           score = null;
    [SerializeField]
    private FloatReader         scoreMultiplier = null;
    
    private void Awake()
    {
        LoadHighLevel();
    }

    public void ScoreUp()
    {
        // The multiplier is truncated toward zero, so 2.7 adds 2.
        score.value += (int)scoreMultiplier.value;

        if (score.value >= GameSettings.Instance.pointsToNextLevel)
        {
            LevelUp();
            score.value = 0;
        }
    }

    public void LevelUp()
    {
        currLevel.value++;
        onLevelUpDispatcher?.Dispatch();

        // With an interval of 5, levels 5, 10 and 15 pick a new scheme; an interval of 0 throws
        // DivideByZeroException.
        if (currLevel.value % GameSettings.Instance.colorChangeLevelInterval == 0)
        {
            GameSettings.Instance.SelectNewColorScheme();
            onChangeColorDispatcher?.Dispatch();
        }
    }

    public void OnRestart()
    {
        LoadHighLevel();
        score.value = 0;
    }

    public void SaveHighLevel()
    {
        // Only raises the stored record; a lower current level leaves it as it is.
        int highestLevel = PlayerPrefs.GetInt(k_PrefsHighestLevel, 0);
        if (currLevel.value > highestLevel)
        {
            PlayerPrefs.SetInt(k_PrefsHighestLevel, currLevel.value);
        }
    }

    public void LoadHighLevel()
    {
        // Defaults to level 1 when nothing has been saved yet.
        currLevel.value = PlayerPrefs.GetInt(k_PrefsHighestLevel, 1);
    }
}

/*
 * Turns start and restart requests into dispatched events; an unassigned dispatcher makes its call
 * do nothing.
 */
using UnityEngine;
using SmartData.SmartEvent;

public class GameManager : MonoBehaviour
{
    [SerializeField]
    private EventDispatcher     gameRestartDispatcher = null;
    [SerializeField]
    private EventDispatcher     gameStartDispatcher = null;

    public void StartGame()
    {
        gameStartDispatcher?.Dispatch();
    }

    public void RestartGame()
    {
        gameRestartDispatcher?.Dispatch();
    }
}

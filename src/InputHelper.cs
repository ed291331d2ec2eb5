/*
 * Copies the current frame's device touches into a new list that the caller may change freely.
 */
using System.Collections.Generic;
using UnityEngine;

public class InputHelper : MonoBehaviour
{
    private static TouchCreator lastFakeTouch;

    public static List<Touch> GetTouches()
    {
        List<Touch> touches = new List<Touch>();
        touches.AddRange(Input.touches);
        return touches;
    }
}

/*
 * Asset holding the player, obstacle and prop colors of one color scheme.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PB3DColorScheme", menuName = "Point Blank 3D/ColorScheme")]
public class PB3DColorScheme : ScriptableObject
{
    public Color playerColor;
    public Color obstaclesColor;
    public Color propsColor;
}

/*
 * Shows how many direct children sectionsParent has, refreshing the text after each frame's
 * updates.
 */
using UnityEngine;
using TMPro;

public class Debug_UISectionCount : MonoBehaviour
{
    [SerializeField]
    private Transform           sectionsParent = null;
    [SerializeField]
    private TextMeshProUGUI     txt = null;

    private void LateUpdate()
    {
        txt.text = sectionsParent.childCount.ToString();
    }
}

/*
 * Spawns a points popup under a shared canvas transform and places it over this object's on-screen
 * position. The world position is projected to screen space and then into the canvas's local
 * space.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartData.SmartTransform;

public class PointOverlayHandler : MonoBehaviour
{
    [SerializeField]
    private TransformReader     canvasTransform = null;
    [SerializeField]
    private GameObject          pointsUIPrefab = null;
    private Camera              cam;

    private void Start()
    {
        cam = Camera.main;
    }

    public void AddPointsToUI()
    {
        RectTransform pointUI   = GameObject.Instantiate(pointsUIPrefab, canvasTransform.value).GetComponent<RectTransform>();
        // The popup's parent is expected to sit directly under the Canvas whose rect defines that
        // local space.
        Canvas parentCanvas     = canvasTransform.value.parent.GetComponent<Canvas>();
        RectTransform canvasRect= parentCanvas.GetComponent<RectTransform>();

        pointUI.localPosition = WorldToCanvasPosition(parentCanvas, canvasRect, cam, transform.position);
    }

    private Vector2 WorldToCanvasPosition(Canvas canvas, RectTransform canvasRect, Camera camera, Vector3 position)
    {
        Vector2 screenpos = RectTransformUtility.WorldToScreenPoint(camera, position);
        Vector2 localPoint;
        // Screen Space Overlay canvases take no camera for this conversion; other render modes
        // need one.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, screenpos, canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : camera, out localPoint);

        return localPoint;
    }
}

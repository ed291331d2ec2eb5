/*
 * A base the player lands on, linked to the next base through NextBase. Update draws a line to
 * that next base, Activate shows points and success effects on arrival, and Deactivate strips
 * tweens and colliders from every sibling under the same parent before the player leaves.
 */
using DG.Tweening;
using UnityEngine;

public class PlayerBase : MonoBehaviour
{
    public PlayerBase           NextBase;
    [SerializeField]
    private PointOverlayHandler pointsHandler = null;
    [SerializeField]
    private LineRenderer        lineRenderer = null;
    [SerializeField]
    private ParticleSystem      OnSuccessParticle = null;
    [SerializeField]
    private Renderer            renderer = null;

    private void OnValidate()
    {
        renderer = GetComponent<Renderer>();
    }

    public void Activate()
    {
        pointsHandler.AddPointsToUI();
        OnSuccessParticle?.Play();

        // Hides the base's own mesh after landing, when the object has one.
        if (renderer)
        {
            renderer.enabled = false;
        }
    }

    public void Deactivate()
    {
        // Walks every child of the parent, this base included, removing tween animations, paths
        // and colliders so those objects stop moving and no longer register hits.
        foreach (Transform child in transform.parent)
        {
            DOTweenAnimation anim = null;
            if (anim = child.GetComponent<DOTweenAnimation>())
            {
                Destroy(anim);
            }

            DOTweenPath path = null;
            if (path = child.GetComponent<DOTweenPath>())
            {
                Destroy(path);
            }

            Collider col = null;
            if (col = child.GetComponent<Collider>())
            {
                Destroy(col);
            }
        }

        lineRenderer.enabled = false;
    }

    private void Update()
    {
        if (NextBase == null || lineRenderer == null)
        {
            return;
        }

        UpdateLineRenderer();
    }

    private void UpdateLineRenderer()
    {
        lineRenderer.SetPositions(new Vector3[]
        {
            transform.position,
            NextBase.transform.position
        });
    }
}

/*
 * Moves the player from base to base on a tap or Space press. Each dash first sphere-casts toward
 * the next base: a clear path advances CurrentBase and slerps the player onto it, while a blocked
 * path flies toward the hit point and ends in a delayed game over that freezes time. OnGameStart
 * and Reset return the player to its start pose and re-enable input after a short timer.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using DG.Tweening;
using SmartData.SmartTransform;
using SmartData.SmartEvent;

public class PlayerController : MonoBehaviour
{
    public PlayerBase                           CurrentBase;
    public bool                                 debug_ignoreObstacles = false;
    [SerializeField]                            
    private LayerMask                           obstaclesMask = 0;
    [SerializeField]                            
    private EventDispatcher                     OnReachNewBaseDispatcher;
    [SerializeField]                            
    private EventDispatcher                     OnGameOverDispatcher;
    [SerializeField]                            
    private EventDispatcher                     OnMoveDispatcher;
    [SerializeField]                            
    private EventDispatcher                     OnPlayerHitObstacleDispatcher;
    [SerializeField]                            
    private UnityEvent                          OnHitObstacle;
    [SerializeField]                            
    private GameSettings                        gameSettings = null;
    [SerializeField]
    private TransformWriter                     nextBaseTrf = null;
    [SerializeField]
    private ParticleSystem                      dashParticles = null;
    [SerializeField]
    private ParticleSystem                      hitParticles = null;

    /// <summary>
    /// Captured in Awake and restored by Reset, so each run starts from the same pose.
    /// </summary>
    private Vector3                             initialPos;
    private Vector3                             initialScale;
    private Vector3                             currTargetPos;
    private Tween                               shotTween;
    private bool                                canMove;
    private bool                                moving;
    private bool                                willHitObstacle;
    private SphereCollider                      collider;
    /// <summary>
    /// Tweened from 0 to 1 during each dash; Update uses it as the Slerp fraction every frame.
    /// </summary>
    private float                               moveLerpTime;

    private void Awake()
    {
        initialPos      = transform.position;
        initialScale    = transform.localScale;
        canMove         = false;
        collider        = GetComponent<SphereCollider>();
    }

    private void Update()
    {
        if (!canMove)
        {
            return;
        }

        List<Touch> touches = InputHelper.GetTouches();
        // touches?.Count > 0 is false when touches is null, so the first touch is read only when
        // at least one exists.
        if ((touches?.Count > 0 && touches != null && touches[0].phase == TouchPhase.Began) || Input.GetKeyDown(KeyCode.Space))
        {
            GoToNextBase();
        }

        if (moving)
        {
            if (!willHitObstacle)
            {
                // On a clear path the target follows the base every frame, so the player still
                // lands on it if it moves.
                currTargetPos = CurrentBase.transform.position;
            }

            // Slerping from the current position with a rising fraction closes the gap faster over
            // time; at 1 the player sits on the target.
            transform.position          = Vector3.Slerp(transform.position, currTargetPos, moveLerpTime);

            transform.LookAt(CurrentBase.transform, CurrentBase.transform.up);
        }
    }

    public void OnGameStart()
    {
        Reset();
        Timer.Register(0.1f, () => canMove = true);
    }

    private void GameOver()
    {
        canMove = false;
        moving = false;
        willHitObstacle = false;

        CurrentBase.Deactivate();
        
        OnPlayerHitObstacleDispatcher?.Dispatch();

        // Detaching the hit particles keeps them in place and at full size while the player
        // shrinks to zero.
        hitParticles.transform.SetParent(null);
        hitParticles?.Play();
        dashParticles.Clear();

        transform.DOScale(Vector3.zero, 0.3f);

        // Waits half a second so the shrink and hit effects play before the game-over event and
        // the time freeze.
        Timer.Register(0.5f, ActualGameOver);
    }

    private void ActualGameOver()
    {
        OnGameOverDispatcher?.Dispatch();
        // Time stays frozen until Reset sets the scale back to 1.
        Time.timeScale = 0;
    }

    private void ReachedNewBase()
    {
        // Parenting to the base keeps the player attached if the base moves afterwards.
        transform.SetParent(CurrentBase.transform);
        transform.localPosition = Vector3.zero;

        CurrentBase.Activate();
        OnReachNewBaseDispatcher?.Dispatch();

        moving = false;
    }

    public void Reset()
    {
        transform.SetParent(null);
        transform.position      = initialPos;
        transform.localScale    = initialScale;
        moving = false;
        willHitObstacle = false;

        hitParticles.transform.SetParent(transform);
        hitParticles.transform.localPosition = Vector3.zero;

        hitParticles.Clear();
        dashParticles.Clear();

        Timer.Register(0.1f, () => canMove = true);

        Time.timeScale = 1;
    }

    private void GoToNextBase()
    {
        // Presses during a dash are ignored.
        if (CurrentBase == null || moving)
        {
            return;
        }

        OnMoveDispatcher?.Dispatch();

        Vector3 Direction           = CurrentBase.NextBase.transform.position - transform.position;

        // The cast radius is the collider radius times the x scale, and its length ends at the
        // next base, so obstacles beyond it are ignored.
        if (!debug_ignoreObstacles && Physics.SphereCast(transform.position, collider.radius * transform.localScale.x, Direction, out RaycastHit hit, Direction.magnitude, obstaclesMask))
        {
            moveLerpTime        = 0;
            currTargetPos       = hit.point;
            moving              = true;
            willHitObstacle     = true;

            // In a speed-based tween the duration argument is a rate, so 0.75 of the move speed
            // makes a blocked shot travel slower.
            shotTween = DOTween.To(() => moveLerpTime, x => moveLerpTime = x, 1, gameSettings.playerMoveSpeed * 0.75f)
                .SetSpeedBased()
                .SetAutoKill(true)
                .OnComplete(GameOver);

        }
        else
        {
            moveLerpTime    = 0;
            shotTween       = DOTween.To(() => moveLerpTime, x => moveLerpTime = x, 1, gameSettings.playerMoveSpeed)
                .SetSpeedBased()
                .SetAutoKill(true)
                .OnComplete(ReachedNewBase);

            moving = true;
            willHitObstacle = false;

            // CurrentBase switches to the destination as soon as the dash starts, so Update's
            // target and ReachedNewBase both refer to it.
            CurrentBase.Deactivate();
            CurrentBase = CurrentBase.NextBase;

            if (nextBaseTrf != null && nextBaseTrf.isValid)
            {
                // Publishes the base after the destination, which requires that base's NextBase to
                // be assigned.
                nextBaseTrf.value = CurrentBase.NextBase.transform;
            }
        }

        OnDashToNewBase();
    }

    private void OnDashToNewBase()
    {
        dashParticles.Clear();
        dashParticles.Stop();
        dashParticles.Play();
    }
}

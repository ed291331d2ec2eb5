/*
 * Moves the camera along a Bezier spline as the player goes from one base to the next, keeping the
 * offset and angles the camera was placed with. Awake records that placement, OnGameStart puts the
 * camera at the spline start, and each DoMove runs separate position and rotation tweens that
 * blend from the current base's parent rotation toward the next base's.
 */
using UnityEngine;
using SmartData.SmartTransform;
using BezierCurves;
using DG.Tweening;

public class CameraFollow : MonoBehaviour {
    public Transform followTarget;

    public TransformReader lookAtTarget;
    public Vector3 posOffset;
    public Vector3 lookAngles;
    [SerializeField] PlayerController player;
    [SerializeField] BezierCurve3D spline;
    public Ease positionTweenEase;
    public Ease rotationTweenEase;
    public float camPositionTweenSpeed = 2;
    public float camRotationTweenSpeed = 2;

    Vector3 newPos;
    Quaternion newRot;

    Tween cameraFollowTweenPosition;
    Tween cameraFollowTweenRotation;

    private void Awake() {
        // The camera's world position itself becomes the offset, so its placement in the scene
        // defines the follow distance.
        GetOffsetValuesFromTrf();
    }

    private void OnValidate() {
        if (camPositionTweenSpeed < 0) {
            camPositionTweenSpeed = 0;
        }

        if (camRotationTweenSpeed < 0) {
            camRotationTweenSpeed = 0;
        }
    }

    private void GetOffsetValuesFromTrf() {
        posOffset = transform.position;
        lookAngles = transform.localEulerAngles;
    }

    public void OnGameStart() {
        // The offset is unrotated here, while DoMove rotates it by the blended base rotation.
        transform.position = spline.GetPoint(0) + posOffset;
        transform.rotation = player.CurrentBase.transform.rotation * Quaternion.Euler(lookAngles);
    }

    public void OnGameOver() {
        cameraFollowTweenPosition.Kill();
        cameraFollowTweenRotation.Kill();
    }

    public void DoMove() {
        if (player.CurrentBase == null) {
            return;
        }

        // Completing rather than killing snaps an unfinished move to its end pose, so the next
        // move starts from there.
        cameraFollowTweenPosition?.Complete();
        cameraFollowTweenRotation?.Complete();

        var currBaseRot = player.CurrentBase.transform.parent.rotation;
        var nextBaseRot = player.CurrentBase.NextBase.transform.parent.rotation;

        float tPos = 0;
        // Speed-based with an end value of 1 makes the speed progress per second: a speed of 2
        // finishes in half a second.
        cameraFollowTweenPosition = DOTween.To(() => tPos, x => tPos = x, 1,
            camPositionTweenSpeed).SetSpeedBased().SetEase(positionTweenEase).SetRecyclable().OnUpdate(() => {
            var rot = Quaternion.Slerp(currBaseRot, nextBaseRot, tPos);
            transform.position = spline.GetPoint(tPos) + (rot * posOffset);
        });

        float tRot = 0;
        cameraFollowTweenRotation = DOTween.To(() => tRot, x => tRot = x, 1,
            camRotationTweenSpeed).SetSpeedBased().SetEase(rotationTweenEase).SetRecyclable().OnUpdate(() => {
            var rot = Quaternion.Slerp(currBaseRot, nextBaseRot, tRot);
            transform.rotation = rot * Quaternion.Euler(lookAngles);
        });
    }
}

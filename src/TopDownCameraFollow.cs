/*
 * Moves this camera toward a point at a fixed offset from a target each LateUpdate, easing with
 * SmoothDamp, and then sets its rotation. The target can be given through SetTarget or found
 * automatically, first by tag and then by a PlayerMovement component, and the search repeats every
 * frame while no target is held. SnapToTarget places the camera at the offset position at once and
 * clears the easing velocity.
 */
using UnityEngine;

/// <summary>
/// Keeps the diablo style top down camera above the player and follows it smoothly.
/// </summary>
public class TopDownCameraFollow : MonoBehaviour
{
    [SerializeField] private Transform target;
    [SerializeField] private bool autoFindTarget = true;
    [SerializeField] private string targetTag = "Player";

    /// <summary>
    /// With the default offset, a target at (5, 0, 5) puts the desired camera position at (5, 12,
    /// -3).
    /// </summary>
    [SerializeField] private Vector3 offset = new Vector3(0f, 12f, -8f);
    [SerializeField] private float smoothTime = 0.12f;
    [SerializeField] private float maxSpeed = 50f;

    [SerializeField] private bool useFixedRotation = true;
    [SerializeField] private Vector3 fixedEulerAngles = new Vector3(55f, 0f, 0f);
    [SerializeField] private bool lookAtTarget = false;

    private Vector3 followVelocity;

    private void Awake()
    {
        ResolveTarget();
    }

    public void SetTarget(Transform newTarget)
    {
        target = newTarget;
    }

    public void SnapToTarget()
    {
        ResolveTarget();

        if (target == null)
        {
            Debug.LogWarning("TopDownCameraFollow: Target is not assigned.", this);
            return;
        }

        // Clearing the velocity stops SmoothDamp from carrying the old motion past the new
        // position on the next frame.
        followVelocity = Vector3.zero;
        transform.position = target.position + offset;
        ApplyRotation();
    }

    public void SnapToTarget(Transform newTarget)
    {
        SetTarget(newTarget);
        SnapToTarget();
    }

    /// <summary>
    /// LateUpdate runs after the Update calls, so the camera follows the target's position for this
    /// frame.
    /// </summary>
    private void LateUpdate()
    {
        ResolveTarget();

        if (target == null)
        {
            return;
        }

        Vector3 desiredPosition = target.position + offset;

        transform.position = Vector3.SmoothDamp(
            transform.position,
            desiredPosition,
            ref followVelocity,
            smoothTime,
            maxSpeed
        );

        ApplyRotation();
    }

    private void ResolveTarget()
    {
        if (target != null || !autoFindTarget)
        {
            return;
        }

        if (!string.IsNullOrWhiteSpace(targetTag))
        {
            GameObject taggedTarget = GameObject.FindGameObjectWithTag(targetTag);

            if (taggedTarget != null)
            {
                target = taggedTarget.transform;
                return;
            }
        }

        PlayerMovement player = FindFirstObjectByType<PlayerMovement>();

        if (player != null)
        {
            target = player.transform;
        }
    }

    private void ApplyRotation()
    {
        // Fixed rotation takes priority over lookAtTarget; with both off, the rotation is left as
        // it is.
        if (useFixedRotation)
        {
            transform.rotation = Quaternion.Euler(fixedEulerAngles);
            return;
        }

        if (lookAtTarget)
        {
            Vector3 direction = target.position - transform.position;

            // A near-zero direction is skipped, since LookRotation cannot build a rotation from
            // it.
            if (direction.sqrMagnitude > 0.001f)
            {
                transform.rotation = Quaternion.LookRotation(direction.normalized, Vector3.up);
            }
        }
    }
}

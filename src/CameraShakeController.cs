/*
 * Shakes a camera by adding a random, decaying offset to its local position each frame from a
 * coroutine. That exact offset is taken back off before the next frame's offset is applied, when a
 * new shake replaces the old one, when the shake ends and when the component is disabled. Only the
 * offset it added is subtracted, so other changes made to the transform during a shake are kept.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class CameraShakeController : MonoBehaviour
{
    [SerializeField]
    private Transform cameraTransform;

    [SerializeField]
    private float defaultDuration = 0.22f;

    [SerializeField]
    private float defaultMagnitude = 0.18f;

    private Coroutine shakeRoutine;
    /// <summary>
    /// Offset currently added to the camera; zero means there is nothing to undo.
    /// </summary>
    private Vector3 currentShakeOffset;

    private void Awake()
    {
        if (cameraTransform == null)
        {
            var mainCamera = Camera.main;
            // Without a main camera, the component shakes its own transform.
            cameraTransform = mainCamera != null ? mainCamera.transform : transform;
        }
    }

    public void Shake()
    {
        Shake(defaultDuration, defaultMagnitude);
    }

    public void Shake(float duration, float magnitude)
    {
        if (cameraTransform == null)
        {
            return;
        }

        if (shakeRoutine != null)
        {
            StopCoroutine(shakeRoutine);
            RemoveCurrentShakeOffset();
        }

        shakeRoutine = StartCoroutine(ShakeRoutine(duration, magnitude));
    }

    private System.Collections.IEnumerator ShakeRoutine(float duration, float magnitude)
    {
        duration = Mathf.Max(0.01f, duration);
        magnitude = Mathf.Max(0f, magnitude);

        var elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;

            // Strength falls linearly to zero; with magnitude 0.18 over 0.22 s it is 0.09 at 0.11
            // s, and Lerp clamps to zero once elapsed passes duration.
            var strength = Mathf.Lerp(magnitude, 0f, elapsed / duration);
            var offset = Random.insideUnitCircle * strength;

            RemoveCurrentShakeOffset();
            currentShakeOffset = new Vector3(offset.x, offset.y, 0f);
            cameraTransform.localPosition += currentShakeOffset;

            yield return null;
        }

        RemoveCurrentShakeOffset();
        shakeRoutine = null;
    }

    private void RemoveCurrentShakeOffset()
    {
        if (cameraTransform == null || currentShakeOffset == Vector3.zero)
        {
            return;
        }

        cameraTransform.localPosition -= currentShakeOffset;
        currentShakeOffset = Vector3.zero;
    }

    private void OnDisable()
    {
        if (shakeRoutine != null)
        {
            StopCoroutine(shakeRoutine);
            shakeRoutine = null;
        }

        RemoveCurrentShakeOffset();
    }
}

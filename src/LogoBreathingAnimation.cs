/*
 * Makes a UI element pulse by scaling it up and down around the scale it had in Awake, and puts
 * that scale back when the component is disabled.
 */
using UnityEngine;

public class LogoBreathingAnimation : MonoBehaviour
{
    [SerializeField] private RectTransform target;

    [SerializeField] private float scaleAmount = 0.035f;
    [SerializeField] private float speed = 1.4f;

    /// <summary>
    /// Unscaled time keeps the pulse running while Time.timeScale is 0.
    /// </summary>
    [SerializeField] private bool useUnscaledTime = true;

    private Vector3 startScale;

    private void Awake()
    {
        if (target == null)
        {
            target = GetComponent<RectTransform>();
        }

        if (target == null)
        {
            Debug.LogWarning("LogoBreathingAnimation: Target RectTransform is not assigned.", this);
            enabled = false;
            return;
        }

        startScale = target.localScale;
    }

    private void Update()
    {
        float time = useUnscaledTime ? Time.unscaledTime : Time.time;

        // Maps the sine's -1..1 range to 0..1, so the scale only grows: with scaleAmount 0.035 it
        // swings between 1x and 1.035x of startScale, one cycle every 2π/speed, about 4.5 s at
        // speed 1.4.
        float wave = (Mathf.Sin(time * speed) + 1f) * 0.5f;
        float additiveScale = wave * scaleAmount;

        target.localScale = startScale * (1f + additiveScale);
    }

    private void OnDisable()
    {
        if (target != null)
        {
            target.localScale = startScale;
        }
    }
}

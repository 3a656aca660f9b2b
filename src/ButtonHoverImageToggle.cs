/*
 * Shows an Image while the pointer is over this UI object and hides it when the pointer leaves,
 * using Unity's event system callbacks. The image is resolved once in Awake, and each show or hide
 * goes through SetImageVisible, which picks how to hide it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonHoverImageToggle : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private Image targetImage;

    [SerializeField] private bool hideOnStart = true;

    private void Awake()
    {
        // Falls back to an Image on this same object, which then takes the alpha path in
        // SetImageVisible.
        if (targetImage == null)
        {
            targetImage = GetComponent<Image>();
        }

        if (targetImage == null)
        {
            Debug.LogWarning("ButtonHoverImageToggle: Target image is not assigned.", this);
            return;
        }

        if (hideOnStart)
        {
            SetImageVisible(false);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        SetImageVisible(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        SetImageVisible(false);
    }

    private void SetImageVisible(bool isVisible)
    {
        if (targetImage == null)
        {
            Debug.LogWarning("ButtonHoverImageToggle: Target image is not assigned.", this);
            return;
        }

        if (targetImage.gameObject == gameObject)
        {
            // This object's own Image takes the pointer's raycasts, so it stays enabled and only
            // turns clear.
            targetImage.canvasRenderer.SetAlpha(isVisible ? 1f : 0f);
            return;
        }

        // An image on another object is switched off entirely, so it stops drawing.
        targetImage.enabled = isVisible;
    }
}

/*
 * Reports a player entering and leaving this trigger collider to a ConsequenceEncounterController.
 * Each qualifying enter and exit updates SetPlayerInside. The first enter, or every enter when
 * oneShot is off, also calls ActivateFromTrigger and can disable this object.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public sealed class EncounterActivationTrigger : MonoBehaviour
{
    [SerializeField] private ConsequenceEncounterController encounterController;
    [SerializeField] private bool oneShot = true;
    [SerializeField] private bool deactivateAfterActivation = true;
    [SerializeField] private bool requirePlayer = true;

    private bool hasTriggered;

    /// <summary>
    /// Runs when the component is added or reset in the editor: it makes the collider a trigger and
    /// picks up a controller on this object or a parent.
    /// </summary>
    private void Reset()
    {
        GetComponent<Collider>().isTrigger = true;
        encounterController = GetComponentInParent<ConsequenceEncounterController>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (requirePlayer && !IsPlayer(other))
        {
            return;
        }

        // Presence is reported before the one-shot check, so later re-entries still update the
        // controller.
        encounterController?.SetPlayerInside(true, other.gameObject);

        if (oneShot && hasTriggered)
        {
            return;
        }

        hasTriggered = true;
        encounterController?.ActivateFromTrigger(other.gameObject);

        if (deactivateAfterActivation)
        {
            gameObject.SetActive(false);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (requirePlayer && !IsPlayer(other))
        {
            return;
        }

        encounterController?.SetPlayerInside(false, other.gameObject);
    }

    private static bool IsPlayer(Collider other)
    {
        // A collider counts as the player when it or a parent has PlayerMovement.
        return other != null && other.GetComponentInParent<PlayerMovement>() != null;
    }
}

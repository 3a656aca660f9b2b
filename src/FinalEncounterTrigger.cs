/*
 * Turns entry into a trigger volume into the start of the final encounter: it enables the arena
 * blockers and then hands the entering object to the encounter controller. With oneShot it fires
 * only for the first qualifying entry, and with requirePlayer only colliders with a PlayerMovement
 * on themselves or a parent count.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public sealed class FinalEncounterTrigger : MonoBehaviour
{
    [SerializeField]
    private FinalShadowEncounterController finalEncounterController;

    [SerializeField]
    private GameObject[] arenaBlockersToEnable;

    [SerializeField]
    private bool oneShot = true;

    [SerializeField]
    private bool requirePlayer = true;

    private bool hasTriggered;

    private void Reset()
    {
        // Runs in the editor when the component is added or reset, so the required collider
        // becomes a trigger and OnTriggerEnter can fire.
        GetComponent<Collider>().isTrigger = true;
        finalEncounterController = GetComponentInParent<FinalShadowEncounterController>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (oneShot && hasTriggered)
        {
            return;
        }

        if (requirePlayer && !IsPlayer(other))
        {
            return;
        }

        hasTriggered = true;
        SetArenaBlockers(true);
        if (finalEncounterController != null)
        {
            finalEncounterController.ActivateFromTrigger(other.gameObject);
        }
    }

    private void SetArenaBlockers(bool active)
    {
        if (arenaBlockersToEnable == null)
        {
            return;
        }

        foreach (GameObject blocker in arenaBlockersToEnable)
        {
            if (blocker != null)
            {
                blocker.SetActive(active);
            }
        }
    }

    private static bool IsPlayer(Collider other)
    {
        return other != null && other.GetComponentInParent<PlayerMovement>() != null;
    }
}

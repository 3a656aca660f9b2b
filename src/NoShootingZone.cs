using UnityEngine;

[RequireComponent(typeof(Collider))]
public class NoShootingZone : MonoBehaviour
{
    [Tooltip("Optional direct player shooter reference. If empty, the entering object is searched.")]
    [SerializeField] private PlayerCrossbowShooter playerShooter;

    /// <summary>
    /// Trigger enter and exit events below only fire when the collider is a trigger.
    /// </summary>
    private void Reset()
    {
        GetComponent<Collider>().isTrigger = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        PlayerCrossbowShooter shooter = GetShooter(other);
        if (shooter != null) shooter.SetCanShootInCurrentZone(false);
    }

    private void OnTriggerExit(Collider other)
    {
        PlayerCrossbowShooter shooter = GetShooter(other);
        if (shooter != null) shooter.SetCanShootInCurrentZone(true);
    }

    /// <summary>
    /// An assigned shooter is returned for any collider that enters or leaves, not only the
    /// player's.
    /// </summary>
    private PlayerCrossbowShooter GetShooter(Collider other)
    {
        if (playerShooter != null) return playerShooter;
        if (other == null) return null;
        // Searching parents lets a child collider of the player still find the shooter on its
        // root.
        return other.GetComponentInParent<PlayerCrossbowShooter>();
    }
}

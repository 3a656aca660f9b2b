using UnityEngine;

[RequireComponent(typeof(Collider))]
public class NoShootingZone : MonoBehaviour
{
    [Tooltip("Optional direct player shooter reference. If empty, the entering object is searched.")]
    [SerializeField] private PlayerCrossbowShooter playerShooter;

    /// <summary>
    /// The player's colliders inside, so shooting comes back only when the last one leaves.
    /// </summary>
    private int collidersInside;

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
        if (shooter != null)
        {
            collidersInside++;
            shooter.SetCanShootInCurrentZone(false);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        PlayerCrossbowShooter shooter = GetShooter(other);
        if (shooter != null) shooter.SetCanShootInCurrentZone(--collidersInside <= 0);
    }

    /// <summary>
    /// An assigned shooter is returned only for colliders under the same root, so other objects
    /// passing through leave it alone.
    /// </summary>
    private PlayerCrossbowShooter GetShooter(Collider other)
    {
        if (playerShooter != null) return other != null && other.transform.root == playerShooter.transform.root ? playerShooter : null;
        if (other == null) return null;
        // Searching parents lets a child collider of the player still find the shooter on its
        // root.
        return other.GetComponentInParent<PlayerCrossbowShooter>();
    }
}

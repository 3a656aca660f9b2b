/*
 * Holds crossbow tuning values as an asset and exposes each one through a property clamped to a
 * safe minimum. OnValidate writes the same clamps back into the serialized fields whenever the
 * asset is edited.
 */
using UnityEngine;

/// <summary>
/// Base da besta. Pode ser usada como ScriptableObject ou apenas lida como valor padrao.
/// No gameplay atual, arrowSpeed e arrowLifetime sao usados na seta spawnada.
/// </summary>
[CreateAssetMenu(fileName = "CrossbowStats", menuName = "The Last Potion/Crossbow Stats")]
public class CrossbowStats : ScriptableObject
{
    [Header("Damage")]
    [SerializeField] private int damage = 25;
    [SerializeField] private float knockbackForce = 0f;
    [SerializeField] private int pierceCount = 0;

    [Header("Fire Rate")]
    [SerializeField] private float fireCooldown = 0.5f;
    [SerializeField] private float reloadSpeedMultiplier = 1f;

    [Header("Arrow")]
    [SerializeField] private float arrowSpeed = 24f;
    [SerializeField] private float arrowLifetime = 20f;
    [SerializeField] private float maxRange = 40f;
    [SerializeField] private int arrowsPerShot = 1;
    [SerializeField] private float spreadAngle = 0f;

    [Header("Ammo")]
    [SerializeField] private int ammoCostPerShot = 1;

    /// <summary>
    /// The properties clamp again on read, so values that never passed through OnValidate still
    /// come out in range.
    /// </summary>
    public int Damage => Mathf.Max(0, damage);
    public float KnockbackForce => Mathf.Max(0f, knockbackForce);
    public int PierceCount => Mathf.Max(0, pierceCount);
    /// <summary>
    /// A cooldown of 0 or below reads as 0.01 seconds.
    /// </summary>
    public float FireCooldown => Mathf.Max(0.01f, fireCooldown);
    public float ReloadSpeedMultiplier => Mathf.Max(0.01f, reloadSpeedMultiplier);
    public float ArrowSpeed => Mathf.Max(0.01f, arrowSpeed);
    public float ArrowLifetime => Mathf.Max(0.01f, arrowLifetime);
    public float MaxRange => Mathf.Max(0.01f, maxRange);
    /// <summary>
    /// At least one arrow per shot: a stored 0 reads as 1.
    /// </summary>
    public int ArrowsPerShot => Mathf.Max(1, arrowsPerShot);
    public float SpreadAngle => Mathf.Max(0f, spreadAngle);
    public int AmmoCostPerShot => Mathf.Max(0, ammoCostPerShot);

    /// <summary>
    /// Applies the same minimums as the properties, so the Inspector shows what gameplay will use.
    /// </summary>
    private void OnValidate()
    {
        damage = Mathf.Max(0, damage);
        knockbackForce = Mathf.Max(0f, knockbackForce);
        pierceCount = Mathf.Max(0, pierceCount);
        fireCooldown = Mathf.Max(0.01f, fireCooldown);
        reloadSpeedMultiplier = Mathf.Max(0.01f, reloadSpeedMultiplier);
        arrowSpeed = Mathf.Max(0.01f, arrowSpeed);
        arrowLifetime = Mathf.Max(0.01f, arrowLifetime);
        maxRange = Mathf.Max(0.01f, maxRange);
        arrowsPerShot = Mathf.Max(1, arrowsPerShot);
        spreadAngle = Mathf.Max(0f, spreadAngle);
        ammoCostPerShot = Mathf.Max(0, ammoCostPerShot);
    }
}

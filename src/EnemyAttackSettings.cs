using System;
using UnityEngine;

/// <summary>
/// One attack slot of an enemy. A class, not a struct, so routines can tell slots apart by
/// reference and Reset presets can edit the slot in place.
/// </summary>
[Serializable]
public class EnemyAttackSettings
{
    public bool enabled = true;
    public string label = "Attack";
    public EnemyAttackKind kind = EnemyAttackKind.Close;
    public float range = 1.5f;
    public int damage = 10;
    public float cooldown = 1.5f;
    /// <summary>Seconds from the start of the swing or cast to the hit or the shot.</summary>
    public float damageDelay = 0.3f;
    /// <summary>Whole attack length in seconds, damageDelay included.</summary>
    public float duration = 0.8f;
    public bool useProjectile;
    public int projectileCount = 1;
    /// <summary>Total fan in degrees, shared evenly by the projectiles and centred on the aim.</summary>
    public float projectileSpreadAngle;
    public float projectileSpawnForwardOffset = 0.5f;
    public float projectileSpeed = 16f;
    public EnemyProjectile projectilePrefab;
    public Vector3 projectileRotationOffsetEuler;

    /// <summary>
    /// Runtime only: a copied prefab starts with its attacks ready.
    /// </summary>
    [NonSerialized]
    private float nextReadyTime;

    public bool IsReady => Time.time >= nextReadyTime;

    public void StartCooldown()
    {
        nextReadyTime = Time.time + Mathf.Max(0f, cooldown);
    }
}

/*
 * Sits on the animated model and forwards Animator event calls to the crossbow shooter on a parent
 * object. Every forward re-resolves the shooter first and does nothing if none is found.
 */
using UnityEngine;

/// <summary>
/// Colocado no model/animator do personagem.
/// Encaminha eventos do Animator para o PlayerCrossbowShooter no objeto pai.
/// </summary>
public class CrossbowAnimationEventRelay : MonoBehaviour
{
    [SerializeField] private PlayerCrossbowShooter shooter;

    private void Awake()
    {
        ResolveShooter();
    }

    public void ShowHandCrossbow()
    {
        ResolveShooter();
        shooter?.ShowHandCrossbow();
    }

    public void ShowBackCrossbow()
    {
        ResolveShooter();
        shooter?.ShowBackCrossbow();
    }

    public void HideHandCrossbow()
    {
        ResolveShooter();
        shooter?.HideHandCrossbow();
    }

    public void SpawnArrow()
    {
        ResolveShooter();
        shooter?.SpawnArrow();
    }

    public void BeginShootLock()
    {
        ResolveShooter();
        shooter?.BeginShootLock();
    }

    public void EndShootLock()
    {
        ResolveShooter();
        shooter?.EndShootLock();
    }

    public void EndShootAnimation()
    {
        ResolveShooter();
        shooter?.EndShootAnimation();
    }

    private void ResolveShooter()
    {
        if (shooter == null)
        {
            // Only searches while the reference is empty, so a shooter assigned in the Inspector
            // is kept.
            shooter = GetComponentInParent<PlayerCrossbowShooter>();
        }
    }
}

/*
 * Editor context-menu actions that set an Animator's parameters by hand, so its states and
 * transitions can be checked without gameplay code. Each action goes through a setter that first
 * checks that a parameter with that name and type exists, so a missing or mistyped parameter is
 * skipped rather than set.
 */
using UnityEngine;

public class PlayerShadowAnimatorDebugTester : MonoBehaviour
{
    [SerializeField] private Animator animator;

    private void Reset()
    {
        animator = GetComponentInChildren<Animator>();
    }

    /// <summary>
    /// Looks up a child Animator on first use if none is assigned, so the menu items work even when
    /// Reset never ran.
    /// </summary>
    private Animator Animator
    {
        get
        {
            if (animator == null)
                animator = GetComponentInChildren<Animator>();

            return animator;
        }
    }

    /// <summary>
    /// The idle, walk and run items pass Speed values of 0, 0.5 and 1.
    /// </summary>
    [ContextMenu("Player Shadow Animator Test/Locomotion Idle")]
    public void TestLocomotionIdle()
    {
        SetFloat("Speed", 0f);
    }

    [ContextMenu("Player Shadow Animator Test/Locomotion Walk")]
    public void TestLocomotionWalk()
    {
        SetFloat("Speed", 0.5f);
    }

    [ContextMenu("Player Shadow Animator Test/Locomotion Run")]
    public void TestLocomotionRun()
    {
        SetFloat("Speed", 1f);
    }

    [ContextMenu("Player Shadow Animator Test/Shoot")]
    public void TestShoot()
    {
        SetTrigger("Shoot");
    }

    [ContextMenu("Player Shadow Animator Test/Charged Shoot")]
    public void TestChargedShoot()
    {
        SetTrigger("ChargedShoot");
    }

    [ContextMenu("Player Shadow Animator Test/Summon")]
    public void TestSummon()
    {
        SetTrigger("Summon");
    }

    [ContextMenu("Player Shadow Animator Test/Introduction")]
    public void TestIntroduction()
    {
        SetTrigger("Introduction");
    }

    [ContextMenu("Player Shadow Animator Test/Hit")]
    public void TestHit()
    {
        SetTrigger("Hit");
    }

    [ContextMenu("Player Shadow Animator Test/Death")]
    public void TestDeath()
    {
        // IsDead is set before the trigger so it already holds when the trigger is evaluated.
        SetBool("IsDead", true);
        SetTrigger("Death");
    }

    [ContextMenu("Player Shadow Animator Test/Reset Animator For Testing")]
    public void ResetAnimatorForTesting()
    {
        Animator anim = Animator;

        if (anim == null)
            return;

        // Parameters are set before Rebind, and Update(0f) then evaluates the animator without
        // advancing time.
        SetFloat("Speed", 0f);
        SetBool("IsInCombat", false);
        SetBool("IsDead", false);

        anim.Rebind();
        anim.Update(0f);
    }

    private void SetTrigger(string parameterName)
    {
        if (HasParameter(parameterName, AnimatorControllerParameterType.Trigger))
            Animator.SetTrigger(parameterName);
    }

    private void SetBool(string parameterName, bool value)
    {
        if (HasParameter(parameterName, AnimatorControllerParameterType.Bool))
            Animator.SetBool(parameterName, value);
    }

    private void SetFloat(string parameterName, float value)
    {
        if (HasParameter(parameterName, AnimatorControllerParameterType.Float))
            Animator.SetFloat(parameterName, value);
    }

    private bool HasParameter(string parameterName, AnimatorControllerParameterType type)
    {
        Animator anim = Animator;

        if (anim == null)
            return false;

        // Scans every parameter on each call; both name and type must match, so a Float named
        // Shoot does not satisfy a trigger request.
        foreach (AnimatorControllerParameter parameter in anim.parameters)
        {
            if (parameter.name == parameterName && parameter.type == type)
                return true;
        }

        return false;
    }
}

/*
 * Editor context-menu commands for driving an Animator's triggers, bools and the Speed float by
 * hand. Each command goes through a setter that first checks the controller for a parameter with
 * that exact name and type. A missing or mismatched parameter is therefore skipped silently rather
 * than raising an Animator warning. The Animator is found among this object's children, either
 * when the component is reset in the editor or on first use.
 */
using UnityEngine;

public class AnimatorDebugTester : MonoBehaviour
{
    [SerializeField]
    private Animator animator;

    private void Reset()
    {
        animator = GetComponentInChildren<Animator>();
    }

    /// <summary>
    /// Resolves the Animator lazily, so commands still work when the serialized reference was never
    /// assigned. If no child has an Animator, it stays null and every command becomes a no-op.
    /// </summary>
    private Animator Animator
    {
        get
        {
            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>();
            }

            return animator;
        }
    }

    [ContextMenu("Animator Test/Attack")]
    public void TestAttack()
    {
        SetTrigger("Attack");
    }

    [ContextMenu("Animator Test/Heavy Attack")]
    public void TestHeavyAttack()
    {
        SetTrigger("HeavyAttack");
    }

    [ContextMenu("Animator Test/Hit")]
    public void TestHit()
    {
        SetTrigger("Hit");
    }

    [ContextMenu("Animator Test/Knockdown")]
    public void TestKnockdown()
    {
        SetTrigger("Knockdown");
    }

    [ContextMenu("Animator Test/Stand Up")]
    public void TestStandUp()
    {
        SetTrigger("StandUp");
    }

    [ContextMenu("Animator Test/Drink Potion")]
    public void TestDrink()
    {
        SetTrigger("DrinkPotion");
    }

    [ContextMenu("Animator Test/Cast")]
    public void TestCast()
    {
        SetTrigger("Cast");
    }

    [ContextMenu("Animator Test/Summon")]
    public void TestSummon()
    {
        SetTrigger("Summon");
    }

    [ContextMenu("Animator Test/Transform")]
    public void TestTransform()
    {
        SetTrigger("Transform");
    }

    [ContextMenu("Animator Test/Death")]
    public void TestDeath()
    {
        // IsDead is set before the Death trigger fires, so any transition that also requires
        // IsDead sees it already true.
        SetBool("IsDead", true);
        SetTrigger("Death");
    }

    [ContextMenu("Animator Test/Start Blocking")]
    public void TestStartBlocking()
    {
        SetBool("IsBlocking", true);
    }

    [ContextMenu("Animator Test/Stop Blocking")]
    public void TestStopBlocking()
    {
        SetBool("IsBlocking", false);
    }

    [ContextMenu("Animator Test/Walk Speed")]
    public void TestWalkSpeed()
    {
        // Speed is given as a fraction: 0 is idle, 0.5 is walk and 1 is run, matching the other
        // two speed commands.
        SetFloat("Speed", 0.5f);
    }

    [ContextMenu("Animator Test/Run Speed")]
    public void TestRunSpeed()
    {
        SetFloat("Speed", 1f);
    }

    [ContextMenu("Animator Test/Idle Speed")]
    public void TestIdleSpeed()
    {
        SetFloat("Speed", 0f);
    }

    private void SetTrigger(string parameterName)
    {
        if (HasParameter(parameterName, AnimatorControllerParameterType.Trigger))
        {
            Animator.SetTrigger(parameterName);
        }
    }

    private void SetBool(string parameterName, bool value)
    {
        if (HasParameter(parameterName, AnimatorControllerParameterType.Bool))
        {
            Animator.SetBool(parameterName, value);
        }
    }

    private void SetFloat(string parameterName, float value)
    {
        if (HasParameter(parameterName, AnimatorControllerParameterType.Float))
        {
            Animator.SetFloat(parameterName, value);
        }
    }

    /// <summary>
    /// Scans the controller's parameter list for a name-and-type match. A Bool named Attack, for
    /// example, does not satisfy a Trigger check.
    /// </summary>
    private bool HasParameter(string parameterName, AnimatorControllerParameterType type)
    {
        Animator targetAnimator = Animator;

        // With no Animator found, this returns false and none of the setters touch the Animator.
        if (targetAnimator == null)
        {
            return false;
        }

        AnimatorControllerParameter[] parameters = targetAnimator.parameters;

        foreach (AnimatorControllerParameter parameter in parameters)
        {
            if (parameter.name == parameterName && parameter.type == type)
            {
                return true;
            }
        }

        return false;
    }
}

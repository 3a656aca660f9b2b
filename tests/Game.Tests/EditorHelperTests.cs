/*
 * Checks two inspector helpers. The animator preview components set animator parameters from
 * parameterless test methods, and the dropdown sample reports two dropdowns' values or asks for a
 * selection. Each test builds its objects by hand. The Animator sits on a child object, so the
 * testers have to look below their own object to find it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;

public class EditorHelperTests : TestWorld
{
    [Fact]
    public void AnimatorPreviewMenusSetOnlyExistingParametersAndResetClearsThem()
    {
        GameObject character = new GameObject("Character");
        Animator animator = new GameObject("Visual").AddComponent<Animator>();
        animator.transform.SetParent(character.transform, false);
        // The controller holds exactly these four parameters. There is no Hit parameter, so
        // TestHit must pass without logging anything, which the empty Logs check proves.
        animator.runtimeAnimatorController = Controller(
            ("Attack", AnimatorControllerParameterType.Trigger),
            ("Death", AnimatorControllerParameterType.Trigger),
            ("IsDead", AnimatorControllerParameterType.Bool),
            ("Speed", AnimatorControllerParameterType.Float));
        AnimatorDebugTester tester = character.AddComponent<AnimatorDebugTester>();
        // Runs the tester's Reset as the editor would when the component is added, so its defaults
        // are set before the test methods are called.
        InspectorReset(tester);

        tester.TestAttack();
        tester.TestWalkSpeed();
        tester.TestDeath();
        tester.TestHit();
        Assert.True(animator.GetBool("Attack"));
        // TestWalkSpeed writes 0.5 into Speed. TestDeath sets both the IsDead bool and the Death
        // trigger, and a trigger that has not been consumed reads true through GetBool.
        Assert.Equal(0.5f, animator.GetFloat("Speed"));
        Assert.True(animator.GetBool("IsDead"));
        Assert.True(animator.GetBool("Death"));
        Assert.Empty(Logs);

        // Added without the editor's Reset: it finds the Animator itself.
        character.AddComponent<PlayerShadowAnimatorDebugTester>().ResetAnimatorForTesting();
        // Speed back at 0 and IsDead cleared show the reset undoes what the earlier calls set,
        // with the Animator found on the child and no warning logged.
        Assert.Equal(0f, animator.GetFloat("Speed"));
        Assert.False(animator.GetBool("IsDead"));
        Assert.Empty(Logs);
    }

    [Fact]
    public void DropdownSampleAsksForASelectionThenShowsBothValues()
    {
        GameObject sample = new GameObject("Dropdown Sample");
        // The sample stays inactive until its text and both dropdowns are set, so its startup sees
        // them.
        sample.SetActive(false);
        TextMeshProUGUI text = new GameObject("Text").AddComponent<TextMeshProUGUI>();
        TMP_Dropdown plain = new GameObject("Dropdown").AddComponent<TMP_Dropdown>();
        TMP_Dropdown withPlaceholder = new GameObject("Dropdown With Placeholder").AddComponent<TMP_Dropdown>();
        withPlaceholder.placeholder = new GameObject("Placeholder").AddComponent<TextMeshProUGUI>();
        foreach (TMP_Dropdown dropdown in new[] { plain, withPlaceholder })
        {
            dropdown.options = new List<TMP_Dropdown.OptionData> { new("A"), new("B"), new("C") };
        }

        DropdownSample script = sample.AddComponent<DropdownSample>();
        Engine.Set(script, "text", text);
        Engine.Set(script, "dropdownWithoutPlaceholder", plain);
        Engine.Set(script, "dropdownWithPlaceholder", withPlaceholder);
        sample.SetActive(true);

        // A value of -1 on the dropdown with a placeholder means nothing is chosen there, so the
        // button reports an error instead of values.
        withPlaceholder.value = -1;
        script.OnButtonClick();
        Assert.Equal("Error: Please make a selection", text.text);

        // With both dropdowns set, the text lists the two indices with the plain dropdown first: 1
        // and 2 give "1 - 2" on the line after the header.
        plain.value = 1;
        withPlaceholder.value = 2;
        script.OnButtonClick();
        Assert.Equal("Selected values:\n1 - 2", text.text);
    }
}

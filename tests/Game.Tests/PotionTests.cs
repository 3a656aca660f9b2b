/*
 * Covers the potion drink sequence and the story potion inventory. AddDrinkSequence builds a
 * controller on a character root with a bottle and a held weapon under the animator, plus an
 * animation event relay. The drink test then follows three ways a drink can end: the relay's
 * finish notification, the fail-safe timeout and an interrupt. It checks the consume and interrupt
 * event counts and the bottle and weapon visibility after each.
 */
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class PotionTests : TestWorld
{
    /// <summary>
    /// A drink sequence on a character root as a scene holds it: animator and bottle on the
    /// visual child, the held weapon beside it, the animation event relay on the root.
    /// </summary>
    public static PotionDrinkSequenceController AddDrinkSequence(GameObject root, Animator animator)
    {
        // The root is switched off while components are added and wired, then restored to its
        // earlier state. The controller therefore first runs with all four references set, and a
        // root that was inactive stays inactive.
        bool wasActive = root.activeSelf;
        root.SetActive(false);
        GameObject bottle = new GameObject("Potion Bottle");
        bottle.transform.SetParent(animator.transform, false);
        GameObject weapon = new GameObject("Held Weapon");
        weapon.transform.SetParent(animator.transform, false);
        CharacterAnimationEventRelay relay = root.AddComponent<CharacterAnimationEventRelay>();
        PotionDrinkSequenceController drink = root.AddComponent<PotionDrinkSequenceController>();
        Engine.Set(drink, "animator", animator);
        Engine.Set(drink, "animationEventRelay", relay);
        Engine.Set(drink, "potionBottleObject", bottle);
        Engine.Set(drink, "heldWeaponObject", weapon);
        root.SetActive(wasActive);
        return drink;
    }

    [Fact]
    public void DrinkEndsOnTheAnimationEventOrTheFailSafeAndInterruptConsumesNothing()
    {
        GameObject npc = new GameObject("Npc");
        GameObject visual = new GameObject("Visual");
        visual.transform.SetParent(npc.transform, false);
        Animator animator = visual.AddComponent<Animator>();
        // The controller has a single DrinkPotion trigger parameter, and GetBool reads that
        // trigger as set once the drink starts.
        animator.runtimeAnimatorController = Controller(("DrinkPotion", AnimatorControllerParameterType.Trigger));
        PotionDrinkSequenceController drink = AddDrinkSequence(npc, animator);
        GameObject bottle = Engine.Get<GameObject>(drink, "potionBottleObject");
        GameObject weapon = Engine.Get<GameObject>(drink, "heldWeaponObject");
        int consumed = 0, interrupted = 0;
        Engine.Get<UnityEvent>(drink, "onPotionConsumed").AddListener(() => consumed++);
        Engine.Get<UnityEvent>(drink, "onDrinkInterrupted").AddListener(() => interrupted++);
        Assert.False(bottle.activeSelf);

        Assert.True(drink.StartDrinkSequence());
        // A second start while a drink is running is refused and returns false.
        Assert.False(drink.StartDrinkSequence());
        Assert.True(bottle.activeSelf);
        Assert.False(weapon.activeSelf);
        Assert.True(animator.GetBool("DrinkPotion"));
        Engine.Run(1f);
        // The drink ends when the relay reports the animation finished. The bottle hides, the
        // weapon returns and onPotionConsumed fires once.
        npc.GetComponent<CharacterAnimationEventRelay>().NotifyAnimationFinished();
        Assert.False(drink.IsDrinking);
        Assert.False(bottle.activeSelf);
        Assert.True(weapon.activeSelf);
        Assert.Equal(1, consumed);

        // Without the event, the drink is still running at 3.4 s and over by 3.6 s. A fail-safe
        // between those times ends it and still counts as consumed.
        drink.StartDrinkSequence();
        Engine.Run(3.4f);
        Assert.True(drink.IsDrinking);
        Engine.Run(0.2f);
        Assert.False(drink.IsDrinking);
        Assert.Equal(2, consumed);

        drink.StartDrinkSequence();
        // After an interrupt, the 4 s run shows the fail-safe never fires a late consume. The
        // counts end at 2 consumed and 1 interrupted.
        drink.InterruptDrink();
        Engine.Run(4f);
        Assert.Equal((2, 1), (consumed, interrupted));
        Assert.False(bottle.activeSelf);
        Assert.True(weapon.activeSelf);
    }

    [Fact]
    public void StockedInventoryDeliversItsOnePotionThenRefuses()
    {
        StoryPotionInventory inventory = new GameObject("Inventory").AddComponent<StoryPotionInventory>();
        Engine.Set(inventory, "debugMode", false);
        Engine.Set(inventory, "requirePotionItem", true);
        Engine.Set(inventory, "infinitePotions", false);
        // With potion items required, not infinite, and one in stock, exactly one consume
        // succeeds.
        Engine.Set(inventory, "potionCount", 1);

        Assert.True(inventory.TryConsumePotion());
        Assert.False(inventory.TryConsumePotion());
        // The failed second consume leaves the count at 0, not below.
        Assert.Equal(0, inventory.PotionCount);
    }
}

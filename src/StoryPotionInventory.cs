/*
 * Decides whether a regular or a final story potion may be consumed, counts down a stock of
 * potions when that is enforced, and raises an event for each successful use. Inspector switches
 * relax the checks, and the Try methods decrement the count only when the item is required,
 * potions are not infinite and stock remains.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Optional debug gate for the story potion prototype.
/// </summary>
[DisallowMultipleComponent]
public sealed class StoryPotionInventory : MonoBehaviour
{
    [Header("Debug Inventory")]
    [SerializeField] private bool debugMode = true;
    [SerializeField] private bool requirePotionItem = false;
    [SerializeField] private bool infinitePotions = true;
    [SerializeField, Min(0)] private int potionCount = 3;

    [Header("Final Potion")]
    [SerializeField] private bool requireFinalPotionItem = false;
    [SerializeField] private bool debugAllowFinalPotion = true;

    [Header("Events")]
    [SerializeField] private UnityEvent onPotionConsumed;
    [SerializeField] private UnityEvent onFinalPotionConsumed;

    public bool DebugMode => debugMode;
    public bool RequirePotionItem => requirePotionItem;
    public bool InfinitePotions => infinitePotions;
    public int PotionCount => potionCount;
    public bool RequireFinalPotionItem => requireFinalPotionItem;
    public bool DebugAllowFinalPotion => debugAllowFinalPotion;

    public bool CanDeliverPotion()
    {
        // Any one switch is enough: with requirePotionItem on, infinitePotions off and potionCount
        // 0, debugMode true still returns true, and TryConsumePotion then succeeds without
        // decrementing because the count is already 0.
        return !requirePotionItem || infinitePotions || potionCount > 0 || debugMode;
    }

    public bool TryConsumePotion()
    {
        if (!CanDeliverPotion())
            return false;

        if (requirePotionItem && !infinitePotions && potionCount > 0)
            potionCount--;

        onPotionConsumed?.Invoke();
        return true;
    }

    public bool CanConsumeFinalPotion()
    {
        if (!requireFinalPotionItem)
            return true;

        return debugAllowFinalPotion || !requirePotionItem || infinitePotions || potionCount > 0;
    }

    public bool TryConsumeFinalPotion()
    {
        if (!CanConsumeFinalPotion())
            return false;

        // Final potions draw on the same stock: with both item checks on, debugAllowFinalPotion
        // and infinitePotions off and potionCount 2, one use leaves 1.
        if (requireFinalPotionItem && requirePotionItem && !debugAllowFinalPotion && !infinitePotions && potionCount > 0)
            potionCount--;

        onFinalPotionConsumed?.Invoke();
        return true;
    }

    public void AddDebugPotions(int amount)
    {
        // Negative amounts remove potions, floored at 0: 3 plus -5 gives 0.
        potionCount = Mathf.Max(0, potionCount + amount);
    }
}

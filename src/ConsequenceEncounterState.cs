/// <summary>
/// Steps of the consequence encounter, in the order the controller walks through them.
/// </summary>
public enum ConsequenceEncounterState
{
    Inactive,
    Activating,
    IntroDialogue,
    FightingTogether,
    AfterBattleDialogue,
    WaitingForPotion,
    GivingPotion,
    DrinkingPotion,
    WarningDialogue,
    ReadyForTransformation,
    Transforming,
    FightingConsequence,
    Completed,
    Interrupted
}

/// <summary>
/// Steps of the final shadow encounter, in the order the controller walks through them.
/// </summary>
public enum FinalShadowEncounterState
{
    Idle,
    Activated,
    UnknownVoiceDialogue,
    PlayerDrinkingPotion,
    ShadowSpawnRequested,
    FinalBattlePending,
    FinalBattleStarted,
    FinalBossDefeated,
    EndingRequested,
    Completed,
    Interrupted
}

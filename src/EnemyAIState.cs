/// <summary>
/// What an enemy AI is doing this frame, kept for subclasses, animation and debugging.
/// </summary>
public enum EnemyAIState
{
    Idle,
    Patrol,
    Chase,
    Attack,
    ReturnHome,
    Dead,
    Dormant,
    AwakeIdle,
    ReturnToChestMode
}

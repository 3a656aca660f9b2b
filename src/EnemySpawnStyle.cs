/// <summary>
/// How a summoned enemy appears before it starts to fight.
/// </summary>
public enum EnemySpawnStyle
{
    /// <summary>Appears as it is and waits out the activation delay.</summary>
    Default,
    SkeletonRise,
    SlimeScaleUp,
    BeholderAppear
}

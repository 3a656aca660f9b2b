/// <summary>
/// Which attack slot a setting fills; with dual triggers it also picks the animation trigger.
/// </summary>
public enum EnemyAttackKind
{
    Close,
    Medium,
    Far
}

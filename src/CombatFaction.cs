/// <summary>
/// Which side a combatant fights for, so hits between members of one side are ignored.
/// </summary>
public enum CombatFaction
{
    Neutral,
    Player,
    Enemy
}

/// <summary>
/// How an enemy's senses treat the player's stealth.
/// </summary>
public enum EnemyStealthCategory
{
    /// <summary>Cannot see a player whose stealth is active.</summary>
    Ordinary
}

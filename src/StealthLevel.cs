/// <summary>
/// Upgrade level of the player's stealth ability.
/// </summary>
public enum StealthLevel
{
    Level1
}

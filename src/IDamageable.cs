/// <summary>
/// Anything that projectiles can hurt without knowing whether it is the player or an enemy.
/// </summary>
public interface IDamageable
{
    void TakeDamage(int amount);
}

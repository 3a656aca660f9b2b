using UnityEngine;

/// <summary>
/// Common type of every enemy and ally AI, so summons, cutscenes and transformations can switch the
/// AI off with enabled = false without knowing which AI it is.
/// </summary>
public abstract class EnemyAIBase : MonoBehaviour
{
}

/*
 * Serializable UnityEvent that carries a FinalShadowEncounterState to listeners wired in the
 * inspector.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public sealed class FinalShadowEncounterStateEvent : UnityEvent<FinalShadowEncounterState>
{
}

/*
 * Marks a scene position under an id, with a flag for also applying its rotation to the arriving
 * player.
 */
using UnityEngine;

public class SceneSpawnPoint : MonoBehaviour
{
    [SerializeField]
    private string spawnPointId;

    [SerializeField]
    private bool applyRotation = true;

    public string SpawnPointId => spawnPointId;

    public bool ApplyRotation => applyRotation;
}

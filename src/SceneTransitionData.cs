/*
 * Static holder that carries the destination scene name and spawn point id across scene loads.
 * Values stay until cleared, and each part can be cleared on its own.
 */
using UnityEngine;

public static class SceneTransitionData
{
    public static string TargetSceneName { get; private set; }
    public static string TargetSpawnPointId { get; private set; }

    /// <summary>
    /// Null, empty and whitespace-only values all count as absent, so clearing to an empty string
    /// turns the flag off.
    /// </summary>
    public static bool HasTargetScene => !string.IsNullOrWhiteSpace(TargetSceneName);
    public static bool HasTargetSpawnPoint => !string.IsNullOrWhiteSpace(TargetSpawnPointId);

    public static void SetTarget(string sceneName, string spawnPointId = "")
    {
        TargetSceneName = sceneName;
        TargetSpawnPointId = spawnPointId;
    }

    public static void ClearTargetScene()
    {
        TargetSceneName = "";
    }

    public static void ClearSpawnPoint()
    {
        TargetSpawnPointId = "";
    }

    public static void Clear()
    {
        TargetSceneName = "";
        TargetSpawnPointId = "";
    }
}

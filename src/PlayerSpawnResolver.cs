/*
 * Places the player at the spawn point named in SceneTransitionData when a scene starts. It finds
 * the player by tag or through a PlayerMovement component and finds the SceneSpawnPoint with the
 * matching id. It then moves both the Rigidbody and the transform, and snaps every
 * TopDownCameraFollow onto the player now and again one frame later. The pending id is cleared
 * only after a successful move, so a failed attempt leaves it for a later call to
 * ApplyPendingSpawnPoint.
 */
using System.Collections;
using UnityEngine;

public class PlayerSpawnResolver : MonoBehaviour
{
    [SerializeField] private string playerTag = "Player";

    [SerializeField] private bool warnIfSpawnPointMissing = true;

    private void Start()
    {
        ApplyPendingSpawnPoint();
    }

    public void ApplyPendingSpawnPoint()
    {
        if (!SceneTransitionData.HasTargetSpawnPoint)
        {
            return;
        }

        GameObject player = FindPlayer();
        if (player == null)
        {
            Debug.LogWarning("PlayerSpawnResolver: Player was not found in the scene.", this);
            return;
        }

        SceneSpawnPoint spawnPoint = FindSpawnPoint(SceneTransitionData.TargetSpawnPointId);
        if (spawnPoint == null)
        {
            if (warnIfSpawnPointMissing)
            {
                Debug.LogWarning(
                    $"PlayerSpawnResolver: Spawn point '{SceneTransitionData.TargetSpawnPointId}' was not found.",
                    this);
            }
            return;
        }

        MovePlayer(player, spawnPoint);
        // Pushes the moved transform into the physics scene before the cameras read the player
        // position.
        Physics.SyncTransforms();
        SnapCamerasToPlayer(player.transform);
        StartCoroutine(SnapCamerasToPlayerNextFrame(player.transform));
        SceneTransitionData.ClearSpawnPoint();
    }

    private GameObject FindPlayer()
    {
        if (!string.IsNullOrWhiteSpace(playerTag))
        {
            GameObject taggedPlayer = GameObject.FindGameObjectWithTag(playerTag);
            if (taggedPlayer != null)
            {
                return taggedPlayer;
            }
        }

        // Falls back to the first PlayerMovement when the tag is blank or no object carries it.
        PlayerMovement movement = FindFirstObjectByType<PlayerMovement>();
        return movement != null ? movement.gameObject : null;
    }

    private SceneSpawnPoint FindSpawnPoint(string spawnPointId)
    {
        // Returns the first match in unsorted order, so when ids are duplicated, which point wins
        // is not fixed.
        SceneSpawnPoint[] spawnPoints = FindObjectsByType<SceneSpawnPoint>(FindObjectsSortMode.None);
        for (int i = 0; i < spawnPoints.Length; i++)
        {
            if (spawnPoints[i] != null && spawnPoints[i].SpawnPointId == spawnPointId)
            {
                return spawnPoints[i];
            }
        }

        return null;
    }

    private void MovePlayer(GameObject player, SceneSpawnPoint spawnPoint)
    {
        Transform playerTransform = player.transform;
        Rigidbody playerRigidbody = player.GetComponent<Rigidbody>();

        Vector3 spawnPosition = spawnPoint.transform.position;
        // A spawn point with rotation turned off keeps the player's current facing.
        Quaternion spawnRotation = spawnPoint.ApplyRotation
            ? spawnPoint.transform.rotation
            : playerTransform.rotation;

        if (playerRigidbody != null)
        {
            playerRigidbody.position = spawnPosition;
            playerRigidbody.rotation = spawnRotation;
            // Zeroes velocities so motion from before the transition does not carry into the new
            // scene.
            playerRigidbody.linearVelocity = Vector3.zero;
            playerRigidbody.angularVelocity = Vector3.zero;
        }

        // Sets the transform as well, since a Rigidbody position change otherwise waits for the
        // next physics step.
        playerTransform.SetPositionAndRotation(spawnPosition, spawnRotation);
    }

    private IEnumerator SnapCamerasToPlayerNextFrame(Transform player)
    {
        yield return null;
        Physics.SyncTransforms();
        SnapCamerasToPlayer(player);
    }

    private void SnapCamerasToPlayer(Transform player)
    {
        TopDownCameraFollow[] cameras = FindObjectsByType<TopDownCameraFollow>(FindObjectsSortMode.None);
        for (int i = 0; i < cameras.Length; i++)
        {
            if (cameras[i] != null)
            {
                cameras[i].SnapToTarget(player);
            }
        }
    }
}

/*
 * Drives the player's crossbow attack. Each frame, Update reads shoot input, and TryShoot passes a
 * chain of gate checks, spends ammo, locks movement, swaps the back crossbow for the hand one and
 * fires the animator shoot parameter. Arrows then spawn either from a timed coroutine or from an
 * Animation Event calling SpawnArrow, which builds a volley at the shoot point and starts a recoil
 * coroutine. A second coroutine ends the shot after shootingLockDuration: it clears the per-shot
 * flags, unlocks movement and puts the crossbow back on the back. PlayerHealth death and respawn
 * events reset this shared state, and CrossbowStats, when assigned, supplies the numbers, with
 * built-in fallbacks otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerCrossbowShooter : MonoBehaviour
{
    /// <summary>
    /// Serves as the inspector default and as one of the candidate names tried when the configured
    /// parameter is missing from the controller.
    /// </summary>
    private const string DefaultShootParameterName = "Shoot";

    [Header("Input")]
    [SerializeField] private PlayerInputReader inputReader;

    [Header("Stats")]
    [SerializeField] private CrossbowStats stats;

    [Header("Arrow Prefabs")]
    [Tooltip("Assign arrow prefabs here. Element 0 is the default arrow.")]
    [SerializeField] private GameObject[] arrowPrefabs;
    /// <summary>
    /// Clamped into the array's range only when read, so a value past the end selects the last
    /// prefab instead of failing.
    /// </summary>
    [SerializeField] private int currentArrowIndex;

    [Header("Ammo")]
    [SerializeField] private bool useAmmo;
    /// <summary>
    /// Only required and decremented while useAmmo is on; with it off, shots neither need nor
    /// consume ammo.
    /// </summary>
    [SerializeField] private int currentAmmo = 20;

    [Header("Visual References")]
    [Tooltip("Assign Crossbow_Back here.")]
    [SerializeField] private GameObject crossbowBackObject;

    [Tooltip("Assign Crossbow_Hand here.")]
    [SerializeField] private GameObject crossbowHandObject;

    [Tooltip("Assign ShootPoint from the hand crossbow here.")]
    [SerializeField] private Transform shootPoint;

    [Tooltip("Optional recoil pivot. Leave empty to skip recoil.")]
    [SerializeField] private Transform recoilPivot;

    /// <summary>
    /// When a shoot point exists, this forces spread to zero, so every arrow in a multi-arrow
    /// volley leaves along the shoot point's forward.
    /// </summary>
    [SerializeField] private bool useShootPointForwardOnly = true;
    /// <summary>
    /// Used, with the forward offset below, only when shootPoint is unassigned.
    /// </summary>
    [SerializeField] private float fallbackShootHeight = 1.1f;
    [SerializeField] private float fallbackShootForwardOffset = 0.75f;
    [SerializeField] private bool stickToEnemies = true;

    [Header("Animation")]
    [SerializeField] private Animator animator;
    /// <summary>
    /// Both this and the type below may be overwritten in Awake to match a parameter the controller
    /// actually has.
    /// </summary>
    [SerializeField] private string shootParameterName = DefaultShootParameterName;
    [SerializeField] private AnimatorControllerParameterType shootParameterType = AnimatorControllerParameterType.Trigger;
    /// <summary>
    /// Delay before the timed spawn. It must stay below shootingLockDuration, because the end of
    /// the lock clears isShooting and SpawnArrow then ignores the late call.
    /// </summary>
    [SerializeField] private float arrowSpawnDelay = 0.14f;
    [SerializeField] private float shootingLockDuration = 0.35f;
    /// <summary>
    /// When true, no timed spawn runs, and the arrow appears only if an Animation Event calls
    /// SpawnArrow inside the lock window.
    /// </summary>
    [SerializeField] private bool spawnArrowByAnimationEvent;

    [Header("Movement Lock")]
    [SerializeField] private PlayerMovement playerMovement;
    [SerializeField] private PlayerHealth playerHealth;
    [SerializeField] private Rigidbody playerRigidbody;
    [SerializeField] private bool stopPlayerWhileShooting = true;
    /// <summary>
    /// Forwarded as the second argument to PlayerMovement.SetMovementLocked when a shot begins.
    /// </summary>
    [SerializeField] private bool lockRotationWhileShooting;

    [Header("Recoil")]
    [SerializeField] private float recoilDistance = 0.08f;
    [SerializeField] private float recoilOutDuration = 0.04f;
    [SerializeField] private float recoilReturnDuration = 0.09f;

    [Header("Debug")]
    [SerializeField] private bool debugLogs;

    /// <summary>
    /// Filled once in Awake from animator.parameters, and HasAnimatorParameter looks names up here
    /// by hash, so only parameters present at Awake are seen.
    /// </summary>
    private readonly HashSet<int> animatorParameterHashes = new HashSet<int>();

    /// <summary>
    /// Set from outside through SetCanShootInCurrentZone and independent of isShootingEnabled; both
    /// must be true for CanShoot to pass.
    /// </summary>
    private bool canShootInCurrentZone = true;
    /// <summary>
    /// Cleared by DisableShooting and by death; set back to true by EnableShooting, respawn and
    /// OnDisable.
    /// </summary>
    private bool isShootingEnabled = true;
    /// <summary>
    /// True from TryShoot until EndShootAnimation. It blocks new shots and marks the only window in
    /// which SpawnArrow is honored.
    /// </summary>
    private bool isShooting;
    /// <summary>
    /// This flag and the next one together allow at most one volley per shot, whichever spawn path
    /// is used.
    /// </summary>
    private bool waitingForAnimationSpawn;
    private bool arrowSpawnedThisShot;
    private bool warnedMissingAnimator;
    private bool warnedMissingShootParameter;
    /// <summary>
    /// Compared against Time.time by CanShoot. Shots are also blocked while isShooting, so
    /// consecutive shots are at least as far apart as the longer of the cooldown and the lock
    /// duration.
    /// </summary>
    private float nextAllowedShotTime;
    /// <summary>
    /// Captured in Awake; every recoil starts from and returns to this position.
    /// </summary>
    private Vector3 recoilStartLocalPosition;
    private Coroutine shootRoutine;
    private Coroutine arrowSpawnRoutine;
    private Coroutine recoilRoutine;

    public bool CanShootInCurrentZone => canShootInCurrentZone;
    public bool IsShooting => isShooting;
    public int CurrentAmmo => currentAmmo;
    public int CurrentArrowIndex
    {
        get => currentArrowIndex;
        // Negative values become 0; the upper bound is applied only in GetSelectedArrowPrefab.
        set => currentArrowIndex = Mathf.Max(0, value);
    }

    /// <summary>
    /// Unity editor callback on adding or resetting the component. It fills references from this
    /// GameObject, and only the Animator falls back to children.
    /// </summary>
    private void Reset()
    {
        inputReader = GetComponent<PlayerInputReader>();
        playerMovement = GetComponent<PlayerMovement>();
        playerHealth = GetComponent<PlayerHealth>();
        playerRigidbody = GetComponent<Rigidbody>();
        animator = GetComponent<Animator>();
        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }
    }

    private void Awake()
    {
        // References resolve first because the parameter cache and parameter selection both read
        // the Animator they produce.
        ResolveReferences();
        CacheAnimatorParameters();
        SelectBestShootParameter();
        if (recoilPivot != null)
        {
            recoilStartLocalPosition = recoilPivot.localPosition;
        }

        // The crossbow starts on the back with the hand model hidden.
        ShowBackCrossbow();
    }

    private void OnEnable()
    {
        // The same handlers are removed in OnDisable, so enable and disable cycles don't stack
        // subscriptions.
        if (playerHealth != null)
        {
            playerHealth.OnDeath += HandlePlayerDeath;
            playerHealth.OnRespawn += HandlePlayerRespawn;
        }
    }

    private void OnDisable()
    {
        if (playerHealth != null)
        {
            playerHealth.OnDeath -= HandlePlayerDeath;
            playerHealth.OnRespawn -= HandlePlayerRespawn;
        }

        // Pending coroutines are stopped and the shot is closed out directly, so disabling
        // mid-shot doesn't leave isShooting set.
        if (shootRoutine != null)
        {
            StopCoroutine(shootRoutine);
            shootRoutine = null;
        }

        if (arrowSpawnRoutine != null)
        {
            StopCoroutine(arrowSpawnRoutine);
            arrowSpawnRoutine = null;
        }

        EndShootAnimation();
        // Disabling also lifts any DisableShooting or death-time block.
        isShootingEnabled = true;
    }

    private void Update()
    {
        // A dead player's input is ignored here; CanShoot repeats the check for other callers of
        // TryShoot.
        if (playerHealth != null && playerHealth.IsDead)
        {
            return;
        }

        if (inputReader != null && inputReader.ShootPressed)
        {
            Log("Shoot input pressed from PlayerInputReader.");
            TryShoot();
        }
    }

    public void SetCanShootInCurrentZone(bool canShoot)
    {
        canShootInCurrentZone = canShoot;
    }

    public void AddAmmo(int amount)
    {
        // Zero and negative amounts are ignored, and there is no upper cap.
        if (amount <= 0)
        {
            return;
        }

        currentAmmo += amount;
    }

    public void SetAmmo(int amount)
    {
        // Negative values are clamped to 0.
        currentAmmo = Mathf.Max(0, amount);
    }

    public bool CanSpendAmmo()
    {
        // Always true with ammo off; otherwise it compares against the cost from stats, or 1
        // without stats. Example: 2 left with a cost of 3 gives false.
        return !useAmmo || currentAmmo >= GetAmmoCost();
    }

    public bool SpendAmmo()
    {
        // Returns false without touching ammo when the cost is unaffordable; with ammo off it
        // succeeds without spending.
        if (!CanSpendAmmo())
        {
            return false;
        }

        if (useAmmo)
        {
            currentAmmo -= GetAmmoCost();
        }
        return true;
    }

    /// <summary>
    /// Only sets a flag checked by CanShoot, so a shot already in progress runs to its end.
    /// </summary>
    public void DisableShooting()
    {
        isShootingEnabled = false;
    }

    public void EnableShooting()
    {
        isShootingEnabled = true;
    }

    public void ShowHandCrossbow()
    {
        SetCrossbowVisuals(showBack: false, showHand: true);
    }

    public void ShowBackCrossbow()
    {
        SetCrossbowVisuals(showBack: true, showHand: false);
    }

    public void HideHandCrossbow()
    {
        SetCrossbowVisuals(showBack: true, showHand: false);
    }

    public void BeginShootLock()
    {
        // Does nothing when stopPlayerWhileShooting is off, so neither movement nor the Rigidbody
        // is touched.
        if (!stopPlayerWhileShooting)
        {
            return;
        }

        playerMovement?.SetMovementLocked(true, lockRotationWhileShooting);

        if (playerRigidbody != null)
        {
            // Horizontal velocity and spin are zeroed but vertical velocity is kept, so a shot
            // fired mid-air still falls.
            Vector3 velocity = playerRigidbody.linearVelocity;
            playerRigidbody.linearVelocity = new Vector3(0f, velocity.y, 0f);
            playerRigidbody.angularVelocity = Vector3.zero;
        }

        Log("Player movement locked for crossbow shot.");
    }

    public void EndShootLock()
    {
        // While the player is dead, the movement lock state is left untouched.
        if (playerHealth != null && playerHealth.IsDead)
        {
            return;
        }

        playerMovement?.SetMovementLocked(false, false);
        Log("Player movement unlocked after crossbow shot.");
    }

    /// <summary>
    /// Closes a shot by clearing the per-shot flags, releasing a Bool shoot parameter, unlocking
    /// movement and returning the crossbow to the back. Triggers need no release because the
    /// Animator consumes them. Called by the end-of-lock coroutine and by OnDisable.
    /// </summary>
    public void EndShootAnimation()
    {
        waitingForAnimationSpawn = false;
        arrowSpawnedThisShot = false;
        isShooting = false;

        if (shootParameterType == AnimatorControllerParameterType.Bool &&
            HasAnimatorParameter(shootParameterName))
        {
            animator.SetBool(shootParameterName, false);
        }

        EndShootLock();
        ShowBackCrossbow();
    }

    /// <summary>
    /// Public so an Animation Event can call it. The guards below let one volley spawn per shot,
    /// and only while that shot is active and the player alive.
    /// </summary>
    public void SpawnArrow()
    {
        if (playerHealth != null && playerHealth.IsDead)
        {
            Log("SpawnArrow ignored because player is dead.");
            return;
        }

        if (!isShooting)
        {
            Log("SpawnArrow ignored because no shot is active.");
            return;
        }

        if (arrowSpawnedThisShot)
        {
            Log("SpawnArrow ignored because this shot already spawned an arrow.");
            return;
        }

        // In Animation Event mode, a call is honored only while the shot is still marked as
        // waiting for its event.
        if (!waitingForAnimationSpawn && spawnArrowByAnimationEvent)
        {
            Log("SpawnArrow ignored to prevent double spawn from Animation Event.");
            return;
        }

        waitingForAnimationSpawn = false;
        arrowSpawnedThisShot = true;
        SpawnArrowVolley();
        // Recoil starts only when arrows actually spawn, not when the shot begins.
        StartRecoil();
    }

    /// <summary>
    /// Returns false with no side effects when any gate fails. On success, every step below runs in
    /// the same frame.
    /// </summary>
    public bool TryShoot()
    {
        if (!CanShoot(out string reason))
        {
            Log("Shot blocked: " + reason);
            return false;
        }

        isShooting = true;
        arrowSpawnedThisShot = false;
        waitingForAnimationSpawn = spawnArrowByAnimationEvent;
        // Example: with stats FireCooldown 1.0 and ReloadSpeedMultiplier 2, the next shot may
        // begin 0.5 s later. Without stats the cooldown is 0.5 s.
        nextAllowedShotTime = Time.time + GetCooldown();

        // CanShoot already confirmed the cost is affordable, so the result needs no check.
        SpendAmmo();
        BeginShootLock();
        ShowHandCrossbow();
        PlayShootAnimation();

        if (!spawnArrowByAnimationEvent)
        {
            // A previous coroutine is stopped before a new one starts, so each stored handle
            // refers to the current shot.
            if (arrowSpawnRoutine != null)
            {
                StopCoroutine(arrowSpawnRoutine);
            }
            arrowSpawnRoutine = StartCoroutine(SpawnArrowAfterDelay());
        }
        else
        {
            Log("Waiting for Animation Event SpawnArrow().");
        }

        if (shootRoutine != null)
        {
            StopCoroutine(shootRoutine);
        }
        shootRoutine = StartCoroutine(EndShootAfterDelay());
        return true;
    }

    /// <summary>
    /// Gates are checked in a fixed order, and the first failure supplies the reason for the debug
    /// log. The prefab check uses the clamped index, so a null array slot also blocks firing.
    /// </summary>
    private bool CanShoot(out string reason)
    {
        if (playerHealth != null && playerHealth.IsDead)
        {
            reason = "player is dead";
            return false;
        }

        if (isShooting)
        {
            reason = "already shooting";
            return false;
        }

        if (!isShootingEnabled)
        {
            reason = "shooting disabled by script";
            return false;
        }

        if (!canShootInCurrentZone)
        {
            reason = "current zone blocks shooting";
            return false;
        }

        if (Time.time < nextAllowedShotTime)
        {
            reason = "cooldown is active";
            return false;
        }

        if (!CanSpendAmmo())
        {
            reason = "not enough ammo";
            return false;
        }

        if (GetSelectedArrowPrefab() == null)
        {
            reason = "arrow prefab is not assigned";
            return false;
        }

        reason = string.Empty;
        return true;
    }

    /// <summary>
    /// Fills each reference left empty in the inspector from this GameObject; only the Animator
    /// also searches children. A missing Animator produces one warning, and firing still works
    /// without it.
    /// </summary>
    private void ResolveReferences()
    {
        if (inputReader == null)
        {
            inputReader = GetComponent<PlayerInputReader>();
        }

        if (playerMovement == null)
        {
            playerMovement = GetComponent<PlayerMovement>();
        }

        if (playerHealth == null)
        {
            playerHealth = GetComponent<PlayerHealth>();
        }

        if (playerRigidbody == null)
        {
            playerRigidbody = GetComponent<Rigidbody>();
        }

        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }

        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }

        if (animator == null)
        {
            WarnOnce(ref warnedMissingAnimator,
                "PlayerCrossbowShooter: Animator is not assigned and was not found on player or children. Shooting will work, but animation will not play.");
        }
        else
        {
            Log("Animator found: " + animator.name + ", controller: " +
                (animator.runtimeAnimatorController != null ? animator.runtimeAnimatorController.name : "none") + ".");
        }
    }

    private void CacheAnimatorParameters()
    {
        animatorParameterHashes.Clear();

        if (animator == null)
        {
            return;
        }

        foreach (AnimatorControllerParameter parameter in animator.parameters)
        {
            animatorParameterHashes.Add(parameter.nameHash);
            Log($"Animator parameter: {parameter.name} ({parameter.type}).");
        }
    }

    /// <summary>
    /// Keeps the configured parameter if the controller has it as a Trigger or Bool. Otherwise it
    /// tries the fixed candidates in order and adopts the first usable one, warning once if none
    /// fits.
    /// </summary>
    private void SelectBestShootParameter()
    {
        if (animator == null)
        {
            return;
        }

        string[] candidates =
        {
            "ShootCrossbow",
            DefaultShootParameterName,
            "Attack",
            "Fire"
        };

        if (TryUseAnimatorParameter(shootParameterName))
        {
            return;
        }

        foreach (string candidate in candidates)
        {
            if (TryUseAnimatorParameter(candidate))
            {
                Log($"Selected animator shoot parameter: {shootParameterName} ({shootParameterType}).");
                return;
            }
        }

        WarnOnce(ref warnedMissingShootParameter,
            "PlayerCrossbowShooter: no shoot animator parameter found. Add Trigger 'Shoot' or set Shoot Parameter Name to an existing Trigger/Bool.");
    }

    /// <summary>
    /// On a name match, this overwrites the serialized name and type with the controller's own, so
    /// a Bool named Shoot switches firing to SetBool. The first parameter with that name decides,
    /// and a Float or Int match returns false.
    /// </summary>
    private bool TryUseAnimatorParameter(string parameterName)
    {
        if (animator == null || string.IsNullOrWhiteSpace(parameterName))
        {
            return false;
        }

        foreach (AnimatorControllerParameter parameter in animator.parameters)
        {
            if (parameter.name != parameterName)
            {
                continue;
            }

            if (parameter.type != AnimatorControllerParameterType.Trigger &&
                parameter.type != AnimatorControllerParameterType.Bool)
            {
                return false;
            }

            shootParameterName = parameter.name;
            shootParameterType = parameter.type;
            return true;
        }

        return false;
    }

    private void PlayShootAnimation()
    {
        if (animator == null)
        {
            WarnOnce(ref warnedMissingAnimator, "PlayerCrossbowShooter: cannot play shoot animation because Animator is missing.");
            return;
        }

        if (!HasAnimatorParameter(shootParameterName))
        {
            WarnOnce(ref warnedMissingShootParameter,
                "PlayerCrossbowShooter: Animator parameter '" + shootParameterName + "' was not found. Shooting continues without animation.");
            return;
        }

        if (shootParameterType == AnimatorControllerParameterType.Trigger)
        {
            // Resetting before setting leaves a single pending trigger for this shot.
            animator.ResetTrigger(shootParameterName);
            animator.SetTrigger(shootParameterName);
            Log("Animator SetTrigger('" + shootParameterName + "') called.");
        }
        else if (shootParameterType == AnimatorControllerParameterType.Bool)
        {
            // The Bool stays true until EndShootAnimation or the death handler sets it back to
            // false.
            animator.SetBool(shootParameterName, true);
            Log("Animator SetBool('" + shootParameterName + "', true) called.");
        }
    }

    /// <summary>
    /// Uses the hash set built in Awake instead of scanning animator.parameters on every call.
    /// </summary>
    private bool HasAnimatorParameter(string parameterName)
    {
        return animator != null &&
               !string.IsNullOrWhiteSpace(parameterName) &&
               animatorParameterHashes.Contains(Animator.StringToHash(parameterName));
    }

    private void SpawnArrowVolley()
    {
        GameObject arrowPrefab = GetSelectedArrowPrefab();
        if (arrowPrefab == null)
        {
            return;
        }

        // Without stats, a volley is one arrow with no spread.
        int arrowsPerShot = stats != null ? stats.ArrowsPerShot : 1;
        float spread = stats != null ? stats.SpreadAngle : 0f;
        if (shootPoint != null && useShootPointForwardOnly)
        {
            spread = 0f;
        }

        // Direction and origin are computed once, so every arrow in the volley starts at the same
        // point and differs only by its spread rotation.
        Vector3 direction = GetShootDirection();
        Vector3 origin = GetShootOrigin(direction);
        for (int i = 0; i < arrowsPerShot; i++)
        {
            Quaternion spreadRotation = GetSpreadRotation(i, arrowsPerShot, spread);
            Vector3 shotDirection = spreadRotation * direction;
            GameObject arrow = Instantiate(arrowPrefab, origin, Quaternion.LookRotation(shotDirection, Vector3.up));

            // Prefabs with ArrowProjectile get the full stat set, a plain Rigidbody prefab only
            // gets a velocity, and anything else is spawned facing the shot and left as is.
            if (arrow.TryGetComponent(out ArrowProjectile projectile))
            {
                projectile.Launch(
                    transform,
                    shotDirection,
                    GetDamage(),
                    GetArrowSpeed(),
                    GetArrowLifetime(),
                    GetMaxRange(),
                    GetPierceCount(),
                    GetKnockbackForce(),
                    stickToEnemies);
            }
            else if (arrow.TryGetComponent(out Rigidbody rb))
            {
                rb.linearVelocity = shotDirection.normalized * GetArrowSpeed();
            }

            Log("Arrow spawned from " + (shootPoint != null ? shootPoint.name : "fallback player origin") + ".");
        }
    }

    private Vector3 GetShootDirection()
    {
        // The direction falls back from the shoot point's forward, to PlayerMovement's last aim,
        // to the player's forward flattened onto the ground plane. A squared length under 0.0001
        // (length under 0.01) counts as unusable.
        if (shootPoint != null && shootPoint.forward.sqrMagnitude > 0.0001f)
        {
            return shootPoint.forward.normalized;
        }

        if (playerMovement != null && playerMovement.LastAimDirection.sqrMagnitude > 0.0001f)
        {
            return playerMovement.LastAimDirection.normalized;
        }

        Vector3 fallback = transform.forward;
        fallback.y = 0f;
        // A player facing straight up flattens to zero, so world forward is used instead.
        return fallback.sqrMagnitude > 0.0001f ? fallback.normalized : Vector3.forward;
    }

    private Vector3 GetShootOrigin(Vector3 direction)
    {
        if (shootPoint != null)
        {
            return shootPoint.position;
        }

        // Example: with height 1.1 and offset 0.75 facing world forward, the origin is (0, 1.1,
        // 0.75) from the player's pivot.
        return transform.position + Vector3.up * fallbackShootHeight + direction.normalized * fallbackShootForwardOffset;
    }

    /// <summary>
    /// Spreads arrows evenly across the full angle as yaw about world up. Example: count 3 and
    /// spread 30 give halfSpread 15 and step 15, so the angles are -15, 0 and 15.
    /// </summary>
    private Quaternion GetSpreadRotation(int index, int count, float spread)
    {
        if (count <= 1 || spread <= 0f)
        {
            return Quaternion.identity;
        }

        float halfSpread = spread * 0.5f;
        float step = count > 1 ? spread / (count - 1) : 0f;
        float angle = -halfSpread + step * index;
        return Quaternion.AngleAxis(angle, Vector3.up);
    }

    private GameObject GetSelectedArrowPrefab()
    {
        if (arrowPrefabs == null || arrowPrefabs.Length == 0)
        {
            return null;
        }

        // Example: index 5 with three prefabs reads element 2.
        int index = Mathf.Clamp(currentArrowIndex, 0, arrowPrefabs.Length - 1);
        return arrowPrefabs[index];
    }

    private int GetDamage()
    {
        return stats != null ? stats.Damage : 25;
    }

    private float GetCooldown()
    {
        // Divides by the multiplier, so a multiplier of 2 halves the cooldown.
        return stats != null ? stats.FireCooldown / stats.ReloadSpeedMultiplier : 0.5f;
    }

    private float GetArrowSpeed()
    {
        return stats != null ? stats.ArrowSpeed : 24f;
    }

    private float GetArrowLifetime()
    {
        return stats != null ? stats.ArrowLifetime : 20f;
    }

    private float GetMaxRange()
    {
        return stats != null ? stats.MaxRange : 40f;
    }

    private int GetPierceCount()
    {
        return stats != null ? stats.PierceCount : 0;
    }

    private float GetKnockbackForce()
    {
        return stats != null ? stats.KnockbackForce : 0f;
    }

    private int GetAmmoCost()
    {
        return stats != null ? stats.AmmoCostPerShot : 1;
    }

    /// <summary>
    /// A null visual object is skipped, so either model may be left unassigned.
    /// </summary>
    private void SetCrossbowVisuals(bool showBack, bool showHand)
    {
        if (crossbowBackObject != null)
        {
            crossbowBackObject.SetActive(showBack);
        }

        if (crossbowHandObject != null)
        {
            crossbowHandObject.SetActive(showHand);
        }
    }

    private void StartRecoil()
    {
        if (recoilPivot == null)
        {
            return;
        }

        if (recoilRoutine != null)
        {
            StopCoroutine(recoilRoutine);
        }

        recoilRoutine = StartCoroutine(RecoilRoutine());
    }

    /// <summary>
    /// Pushes the pivot back by recoilDistance along the negative Z of its parent's space, then
    /// returns it. Both legs start from the position captured in Awake, so a restarted recoil jumps
    /// back there instead of blending from mid-motion.
    /// </summary>
    private IEnumerator RecoilRoutine()
    {
        Vector3 start = recoilStartLocalPosition;
        Vector3 target = start - Vector3.forward * recoilDistance;

        yield return MoveRecoilPivot(start, target, recoilOutDuration);
        yield return MoveRecoilPivot(target, start, recoilReturnDuration);
        recoilPivot.localPosition = start;
        recoilRoutine = null;
    }

    private IEnumerator MoveRecoilPivot(Vector3 from, Vector3 to, float duration)
    {
        // A zero or negative duration jumps straight to the target.
        if (duration <= 0f)
        {
            recoilPivot.localPosition = to;
            yield break;
        }

        // Example: a duration of 0.04 at about 0.016 s per frame gives t of roughly 0.4, 0.8 and
        // then 1 over three frames.
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            recoilPivot.localPosition = Vector3.Lerp(from, to, t);
            yield return null;
        }

        // Sets the exact end position once the loop exits.
        recoilPivot.localPosition = to;
    }

    private IEnumerator EndShootAfterDelay()
    {
        // The lock duration alone decides when a shot ends, whether or not an arrow has spawned.
        yield return new WaitForSeconds(shootingLockDuration);
        EndShootAnimation();
        shootRoutine = null;
    }

    private IEnumerator SpawnArrowAfterDelay()
    {
        // Negative delays count as zero, and with no delay the arrow spawns during StartCoroutine
        // itself.
        float delay = Mathf.Max(0f, arrowSpawnDelay);
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        SpawnArrow();
        arrowSpawnRoutine = null;
    }

    /// <summary>
    /// Stops the shot coroutines, restores the recoil pivot, releases a Bool parameter and blocks
    /// shooting until respawn. Unlike EndShootAnimation, it does not call EndShootLock.
    /// </summary>
    private void HandlePlayerDeath()
    {
        isShootingEnabled = false;
        isShooting = false;
        waitingForAnimationSpawn = false;
        arrowSpawnedThisShot = false;

        if (shootRoutine != null)
        {
            StopCoroutine(shootRoutine);
            shootRoutine = null;
        }

        if (arrowSpawnRoutine != null)
        {
            StopCoroutine(arrowSpawnRoutine);
            arrowSpawnRoutine = null;
        }

        if (recoilRoutine != null)
        {
            StopCoroutine(recoilRoutine);
            recoilRoutine = null;
            recoilPivot.localPosition = recoilStartLocalPosition;
        }

        if (shootParameterType == AnimatorControllerParameterType.Bool &&
            HasAnimatorParameter(shootParameterName))
        {
            animator.SetBool(shootParameterName, false);
        }

        ShowBackCrossbow();
    }

    /// <summary>
    /// Clears the per-shot state and re-enables shooting; ammo and the cooldown time carry over.
    /// </summary>
    private void HandlePlayerRespawn()
    {
        isShootingEnabled = true;
        isShooting = false;
        waitingForAnimationSpawn = false;
        arrowSpawnedThisShot = false;
        ShowBackCrossbow();
    }

    /// <summary>
    /// Each warning kind has its own flag passed by ref, so each logs at most once per component
    /// instance.
    /// </summary>
    private void WarnOnce(ref bool warningFlag, string message)
    {
        if (warningFlag)
        {
            return;
        }

        warningFlag = true;
        Debug.LogWarning(message, this);
    }

    /// <summary>
    /// Output is gated by debugLogs; warnings go through WarnOnce and ignore this switch.
    /// </summary>
    private void Log(string message)
    {
        if (debugLogs)
        {
            Debug.Log("PlayerCrossbowShooter: " + message, this);
        }
    }
}

/*
 * Drives a player body through its Rigidbody from values polled on PlayerInputReader, and turns
 * either a visual child or the body itself toward an aim direction. Update resolves the aim from
 * the right stick or the mouse ground point, rotates the visual, and may start a timed
 * invisibility coroutine. FixedUpdate accelerates or decelerates horizontal velocity and leaves
 * vertical velocity to gravity. Other code can lock movement and rotation through
 * SetMovementLocked, and PlayerHealth death and respawn events lock, unlock and zero the body.
 * lastAimDirection is the shared state: it sets the facing and, in AimRelative mode, the frame for
 * movement input.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(CapsuleCollider))]
[RequireComponent(typeof(PlayerInputReader))]
public class PlayerMovement : MonoBehaviour
{
    /// <summary>
    /// AimRelative treats the aim direction as forward for movement input; CameraRelative uses the
    /// camera's axes projected onto the ground.
    /// </summary>
    public enum MovementSpace
    {
        AimRelative,
        CameraRelative
    }

    [SerializeField] private PlayerInputReader inputReader;
    [SerializeField] private PlayerHealth playerHealth;
    [SerializeField] private PlayerStealthAbility stealthAbility;
    [SerializeField] private Rigidbody rb;
    [SerializeField] private Camera worldCamera;
    [SerializeField] private Transform visualRoot;

    [SerializeField] private MovementSpace movementSpace = MovementSpace.AimRelative;

    [SerializeField] private float moveSpeed = 5f;
    /// <summary>
    /// Units per second squared, applied in FixedUpdate; with a fixed step of 0.02 s, 35 adds 0.7
    /// per step, so reaching 5 from rest takes 8 steps.
    /// </summary>
    [SerializeField] private float acceleration = 35f;
    /// <summary>
    /// Same units, used while slowing with no input: 45 removes 0.9 per 0.02 s step, so stopping
    /// from 5 takes 6 steps.
    /// </summary>
    [SerializeField] private float deceleration = 45f;
    [SerializeField] private float inputDeadZone = 0.05f;

    /// <summary>
    /// At 720 degrees per second and 60 frames per second, yaw moves up to 12 degrees a frame, so a
    /// half turn takes about a quarter second.
    /// </summary>
    [SerializeField] private float rotationSpeedDegrees = 720f;
    [SerializeField] private float rotationDeadZoneDegrees = 1.5f;
    /// <summary>
    /// Added to the computed yaw so a model whose mesh faces another axis still points along the
    /// aim.
    /// </summary>
    [SerializeField] private float modelYawOffset = 0f;
    /// <summary>
    /// When true, Y rotation is frozen as well and RotateRigidbodyIfNeeded no longer turns the
    /// body.
    /// </summary>
    [SerializeField] private bool freezeYRotationToo = false;

    /// <summary>
    /// Horizontal distance below which the mouse point is too close to give a stable direction; it
    /// is compared squared, so 0.15 becomes 0.0225.
    /// </summary>
    [SerializeField] private float minMouseAimDistance = 0.15f;
    [SerializeField] private float mouseMoveThreshold = 0.01f;

    private enum AimSource
    {
        None,
        Mouse,
        Gamepad
    }

    /// <summary>
    /// Always kept horizontal and unit length by InitializeAimDirection and SetAimDirection.
    /// </summary>
    private Vector3 lastAimDirection = Vector3.forward;
    private bool hasAimDirection = false;

    [SerializeField] private bool debugAim = false;

    /// <summary>
    /// When false, the invisibility button is ignored here and the renderer-hiding routine never
    /// starts.
    /// </summary>
    [SerializeField] private bool handleLegacyInvisibility = false;
    [SerializeField] private float invisibilityDuration = 2f;
    [SerializeField] private float invisibilityCooldown = 5f;

    private bool isInvisible = false;
    private bool canUseInvisibility = true;

    /// <summary>
    /// Collected once in Awake, including inactive children, so renderers added later are not
    /// hidden.
    /// </summary>
    private Renderer[] renderers;

    private bool warnedNoVisualRoot = false;
    private AimSource currentAimSource = AimSource.None;
    private Coroutine invisibilityRoutine;

    private float currentSpeed;
    private bool isMoving;

    private bool movementLocked = false;
    private bool rotationLocked = false;

    /// <summary>
    /// Uses the stealth component's state whenever one is present, so the local flag only matters
    /// without PlayerStealthAbility.
    /// </summary>
    public bool IsInvisible
    {
        get
        {
            if (stealthAbility != null)
                return stealthAbility.IsStealthActive;

            return isInvisible;
        }
    }
    public Vector3 LastAimDirection => lastAimDirection;
    public bool IsMoving => isMoving;
    public float CurrentSpeed => currentSpeed;
    public bool IsMovementLocked => movementLocked;

    /// <summary>
    /// Editor callback when the component is added or reset: fills references from this object and
    /// applies the Rigidbody settings.
    /// </summary>
    private void Reset()
    {
        rb = GetComponent<Rigidbody>();
        inputReader = GetComponent<PlayerInputReader>();
        playerHealth = GetComponent<PlayerHealth>();
        stealthAbility = GetComponent<PlayerStealthAbility>();
        worldCamera = Camera.main;

        ConfigureRigidbody();
        InitializeAimDirection();
    }

    /// <summary>
    /// Fills only references left empty, so inspector assignments take precedence; then caches
    /// renderers and sets an initial aim.
    /// </summary>
    private void Awake()
    {
        if (inputReader == null)
            inputReader = GetComponent<PlayerInputReader>();

        if (playerHealth == null)
            playerHealth = GetComponent<PlayerHealth>();

        if (stealthAbility == null)
            stealthAbility = GetComponent<PlayerStealthAbility>();

        if (rb == null)
            rb = GetComponent<Rigidbody>();

        if (worldCamera == null)
            worldCamera = Camera.main;

        if (rb == null)
        {
            Debug.LogError("PlayerMovement requires Rigidbody.", this);
        }
        else
        {
            ConfigureRigidbody();
        }

        renderers = GetComponentsInChildren<Renderer>(true);

        InitializeAimDirection();
    }

    /// <summary>
    /// Awake has already resolved playerHealth before this runs; OnDisable removes both handlers
    /// again.
    /// </summary>
    private void OnEnable()
    {
        if (playerHealth != null)
        {
            playerHealth.OnDeath += HandlePlayerDeath;
            playerHealth.OnRespawn += HandlePlayerRespawn;
        }
    }

    private void Update()
    {
        if (playerHealth != null && playerHealth.IsDead)
            return;

        // Reads values written in PlayerInputReader.Update; Unity does not order Update calls
        // between components unless an execution order is set, so these may be one frame old.
        UpdateAimDirection();

        if (!rotationLocked)
        {
            RotateVisual();
        }

        HandleInvisibilityInput();
        DrawAimDebug();
    }

    private void FixedUpdate()
    {
        // Checked before death: HandlePlayerDeath sets movementLocked, so after a death event this
        // branch runs and clears only horizontal velocity, leaving gravity in effect. The dead
        // branch below covers a death seen without that event.
        if (movementLocked)
        {
            ForceStopHorizontalVelocity();
            return;
        }

        if (playerHealth != null && playerHealth.IsDead)
        {
            ForceStopAllVelocity();
            return;
        }

        MoveRigidbody();
        RotateRigidbodyIfNeeded();
    }

    private void ConfigureRigidbody()
    {
        if (rb == null)
            return;

        rb.useGravity = true;
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

        // X and Z rotation are always frozen so contacts cannot tip the capsule over.
        rb.constraints = freezeYRotationToo
            ? RigidbodyConstraints.FreezeRotation
            : RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
    }

    private void InitializeAimDirection()
    {
        // Projecting onto the ground drops any tilt; if the object faces straight up or down the
        // projection is near zero and world forward is used instead.
        lastAimDirection = Vector3.ProjectOnPlane(transform.forward, Vector3.up);

        if (lastAimDirection.sqrMagnitude < 0.0001f)
            lastAimDirection = Vector3.forward;

        lastAimDirection.Normalize();
        hasAimDirection = true;
    }

    private void UpdateAimDirection()
    {
        if (inputReader == null)
            return;

        // Right stick outside its dead zone always overrides the mouse.
        if (inputReader.IsUsingGamepadLook)
        {
            SetAimDirection(inputReader.LookDirectionWorld, AimSource.Gamepad);
            return;
        }

        bool mouseMoved = WasMouseMovedThisFrame();

        // After stick aim, a still mouse does not take over, so letting go of the stick keeps the
        // stick's facing instead of snapping to an old cursor point.
        if (currentAimSource == AimSource.Gamepad && !mouseMoved && hasAimDirection)
            return;

        Vector3 mouseDirection = inputReader.MouseWorldPosition - transform.position;
        mouseDirection.y = 0f;

        // A cursor within 0.15 units of the player leaves the previous aim in place.
        if (mouseDirection.sqrMagnitude >= minMouseAimDistance * minMouseAimDistance)
        {
            SetAimDirection(mouseDirection, AimSource.Mouse);
        }
    }

    private void SetAimDirection(Vector3 direction, AimSource source)
    {
        direction.y = 0f;

        // Near-zero input is ignored, which keeps the old aim and source.
        if (direction.sqrMagnitude < 0.0001f)
            return;

        lastAimDirection = direction.normalized;
        hasAimDirection = true;
        currentAimSource = source;
    }

    private void MoveRigidbody()
    {
        if (rb == null)
        {
            currentSpeed = 0f;
            isMoving = false;
            return;
        }

        // Without input the body slows to a stop rather than holding its speed.
        if (inputReader == null)
        {
            StopHorizontalVelocity();
            return;
        }

        Vector2 moveInput = inputReader.MoveInput;

        if (moveInput.sqrMagnitude < inputDeadZone * inputDeadZone)
        {
            StopHorizontalVelocity();
            return;
        }

        // Example: diagonal input (1, 1) has length 1.41 and is scaled to (0.71, 0.71), so
        // diagonals are not faster.
        moveInput = Vector2.ClampMagnitude(moveInput, 1f);

        Vector3 moveDirection = GetMoveDirection(moveInput);

        // Only X and Z are steered; Y is copied back unchanged so falls and gravity are left
        // alone.
        Vector3 currentVelocity = rb.linearVelocity;
        Vector3 currentHorizontalVelocity = new Vector3(currentVelocity.x, 0f, currentVelocity.z);
        Vector3 targetHorizontalVelocity = moveDirection * moveSpeed;

        // MoveTowards changes velocity by at most acceleration times the step in any direction, so
        // turning is rate-limited as well as speeding up.
        Vector3 newHorizontalVelocity = Vector3.MoveTowards(
            currentHorizontalVelocity,
            targetHorizontalVelocity,
            acceleration * Time.fixedDeltaTime
        );

        rb.linearVelocity = new Vector3(
            newHorizontalVelocity.x,
            currentVelocity.y,
            newHorizontalVelocity.z
        );

        currentSpeed = newHorizontalVelocity.magnitude;
        // The threshold keeps tiny residual speeds from counting as movement.
        isMoving = currentSpeed > 0.01f;
    }

    private Vector3 GetMoveDirection(Vector2 moveInput)
    {
        Vector3 forward;
        Vector3 right;

        if (movementSpace == MovementSpace.AimRelative && hasAimDirection)
        {
            forward = lastAimDirection;
            // Cross(up, forward) gives the right-hand axis: forward (0, 0, 1) yields right (1, 0,
            // 0).
            right = Vector3.Cross(Vector3.up, forward).normalized;
        }
        else
        {
            GetCameraGroundAxes(out forward, out right);
        }

        Vector3 moveDirection = forward * moveInput.y + right * moveInput.x;

        // Caps the combined length at 1 so speed never exceeds moveSpeed.
        if (moveDirection.sqrMagnitude > 1f)
            moveDirection.Normalize();

        return moveDirection;
    }

    /// <summary>
    /// Used when there is no usable input; it removes up to deceleration times the step from
    /// horizontal speed each physics step and keeps vertical velocity.
    /// </summary>
    private void StopHorizontalVelocity()
    {
        if (rb == null)
        {
            currentSpeed = 0f;
            isMoving = false;
            return;
        }

        Vector3 currentVelocity = rb.linearVelocity;
        Vector3 horizontal = new Vector3(currentVelocity.x, 0f, currentVelocity.z);

        Vector3 newHorizontalVelocity = Vector3.MoveTowards(
            horizontal,
            Vector3.zero,
            deceleration * Time.fixedDeltaTime
        );

        rb.linearVelocity = new Vector3(
            newHorizontalVelocity.x,
            currentVelocity.y,
            newHorizontalVelocity.z
        );

        currentSpeed = newHorizontalVelocity.magnitude;
        isMoving = currentSpeed > 0.01f;
    }

    /// <summary>
    /// Clears horizontal velocity in a single step and keeps vertical velocity; used for movement
    /// locks.
    /// </summary>
    private void ForceStopHorizontalVelocity()
    {
        if (rb == null)
        {
            currentSpeed = 0f;
            isMoving = false;
            return;
        }

        Vector3 currentVelocity = rb.linearVelocity;

        rb.linearVelocity = new Vector3(
            0f,
            currentVelocity.y,
            0f
        );

        currentSpeed = 0f;
        isMoving = false;
    }

    /// <summary>
    /// Zeroes linear and angular velocity, including falling speed; used on death, respawn and
    /// disable.
    /// </summary>
    private void ForceStopAllVelocity()
    {
        if (rb == null)
        {
            currentSpeed = 0f;
            isMoving = false;
            return;
        }

        rb.linearVelocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;

        currentSpeed = 0f;
        isMoving = false;
    }

    private void RotateVisual()
    {
        if (visualRoot == null)
        {
            if (!warnedNoVisualRoot)
            {
                Debug.LogWarning("PlayerMovement: Visual Root is not assigned.", this);
                warnedNoVisualRoot = true;
            }

            return;
        }

        if (!TryGetTargetYaw(out float targetYaw))
            return;

        // eulerAngles.y lies in 0 to 360; DeltaAngle gives the shortest difference, so from 350 to
        // 10 it is 20, not 340.
        float currentYaw = visualRoot.eulerAngles.y;
        float yawDifference = Mathf.Abs(Mathf.DeltaAngle(currentYaw, targetYaw));

        // Skips small corrections when the visual is already nearly aligned.
        if (yawDifference <= rotationDeadZoneDegrees)
            return;

        float newYaw = Mathf.MoveTowardsAngle(
            currentYaw,
            targetYaw,
            rotationSpeedDegrees * Time.deltaTime
        );

        // Pitch and roll of the visual are reset to zero whenever it turns.
        visualRoot.rotation = Quaternion.Euler(0f, newYaw, 0f);
    }

    /// <summary>
    /// Turns the whole body only when no visual root exists and Y rotation is not frozen; it runs
    /// from FixedUpdate, so it uses fixedDeltaTime.
    /// </summary>
    private void RotateRigidbodyIfNeeded()
    {
        if (rotationLocked)
            return;

        if (visualRoot != null)
            return;

        if (rb == null)
            return;

        if (freezeYRotationToo)
            return;

        if (!TryGetTargetYaw(out float targetYaw))
            return;

        // Angular velocity is cleared each step so collisions cannot keep the body spinning about
        // Y.
        rb.angularVelocity = Vector3.zero;

        float currentYaw = rb.rotation.eulerAngles.y;
        float yawDifference = Mathf.Abs(Mathf.DeltaAngle(currentYaw, targetYaw));

        if (yawDifference <= rotationDeadZoneDegrees)
            return;

        Quaternion targetRotation = Quaternion.Euler(0f, targetYaw, 0f);

        Quaternion newRotation = Quaternion.RotateTowards(
            rb.rotation,
            targetRotation,
            rotationSpeedDegrees * Time.fixedDeltaTime
        );

        rb.MoveRotation(newRotation);
    }

    private bool TryGetTargetYaw(out float targetYaw)
    {
        targetYaw = 0f;

        if (!hasAimDirection)
            return false;

        Vector3 direction = lastAimDirection;
        direction.y = 0f;

        if (direction.sqrMagnitude < 0.001f)
            return false;

        // Atan2(x, z) measures yaw from +Z toward +X: direction (1, 0, 0) gives 90 degrees and (0,
        // 0, -1) gives 180.
        targetYaw = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg + modelYawOffset;
        return true;
    }

    private void GetCameraGroundAxes(out Vector3 forward, out Vector3 right)
    {
        // A camera looking straight up or down projects to a zero forward, so world forward is
        // used; a vanishing right is rebuilt from forward.
        Camera cam = worldCamera != null ? worldCamera : Camera.main;

        if (cam == null)
        {
            forward = Vector3.forward;
            right = Vector3.right;
            return;
        }

        forward = Vector3.ProjectOnPlane(cam.transform.forward, Vector3.up);
        right = Vector3.ProjectOnPlane(cam.transform.right, Vector3.up);

        if (forward.sqrMagnitude < 0.0001f)
            forward = Vector3.forward;
        else
            forward.Normalize();

        if (right.sqrMagnitude < 0.0001f)
            right = Vector3.Cross(Vector3.up, forward).normalized;
        else
            right.Normalize();
    }

    private bool WasMouseMovedThisFrame()
    {
        // With no mouse connected, the mouse never counts as moved.
        if (Mouse.current == null)
            return false;

        Vector2 delta = Mouse.current.delta.ReadValue();
        // Delta is in pixels, and with threshold 0.01 the squared test is 0.0001, so any real
        // motion counts.
        return delta.sqrMagnitude > mouseMoveThreshold * mouseMoveThreshold;
    }

    private void DrawAimDebug()
    {
        if (!debugAim || inputReader == null)
            return;

        // Lines start 0.2 units above the pivot: red shows the aim 3 units long and yellow runs to
        // the mouse ground point.
        Vector3 origin = transform.position + Vector3.up * 0.2f;

        Debug.DrawRay(origin, lastAimDirection * 3f, Color.red);
        Debug.DrawLine(origin, inputReader.MouseWorldPosition + Vector3.up * 0.2f, Color.yellow);
    }

    private void HandleInvisibilityInput()
    {
        if (!handleLegacyInvisibility)
            return;

        if (inputReader == null)
            return;

        if (!inputReader.InvisibilityPressed)
            return;

        if (playerHealth != null && playerHealth.IsDead)
            return;

        // A running routine blocks a restart both while hidden and during its cooldown.
        if (isInvisible || !canUseInvisibility)
            return;

        invisibilityRoutine = StartCoroutine(InvisibilityRoutine());
    }

    public void SetMovementLocked(bool locked)
    {
        // Locks or unlocks movement while leaving rotation free.
        SetMovementLocked(locked, false);
    }

    public void SetMovementLocked(bool locked, bool lockRotation)
    {
        movementLocked = locked;
        // Rotation lock applies only while locked: (true, true) locks both, and (false, true)
        // clears both.
        rotationLocked = locked && lockRotation;

        if (movementLocked)
        {
            // Stops horizontal motion at once instead of waiting for FixedUpdate to decelerate it.
            ForceStopHorizontalVelocity();
        }
    }

    private void HandlePlayerDeath()
    {
        movementLocked = true;
        rotationLocked = true;

        ForceStopAllVelocity();

        // Stopping the routine mid-way would leave renderers hidden, so visibility and
        // availability are restored right after.
        if (handleLegacyInvisibility && invisibilityRoutine != null)
        {
            StopCoroutine(invisibilityRoutine);
            invisibilityRoutine = null;
        }

        if (handleLegacyInvisibility)
        {
            isInvisible = false;
            canUseInvisibility = true;
            SetRenderersEnabled(true);
        }
    }

    private void HandlePlayerRespawn()
    {
        // Clears both locks, including any set through SetMovementLocked, and drops any velocity
        // gained while dead.
        movementLocked = false;
        rotationLocked = false;

        ForceStopAllVelocity();
    }

    /// <summary>
    /// With default values: hidden for 2 s, visible again, then usable 5 s later, so 7 s pass from
    /// one use to the next.
    /// </summary>
    private System.Collections.IEnumerator InvisibilityRoutine()
    {
        isInvisible = true;
        canUseInvisibility = false;

        SetRenderersEnabled(false);

        yield return new WaitForSeconds(invisibilityDuration);

        isInvisible = false;
        SetRenderersEnabled(true);

        yield return new WaitForSeconds(invisibilityCooldown);

        canUseInvisibility = true;
        // Cleared so the death and disable handlers do not try to stop a finished routine.
        invisibilityRoutine = null;
    }

    private void SetRenderersEnabled(bool isEnabled)
    {
        if (renderers == null)
            return;

        foreach (Renderer r in renderers)
        {
            // Destroyed renderers compare equal to null in Unity and are skipped.
            if (r != null)
                r.enabled = isEnabled;
        }
    }

    /// <summary>
    /// Mirrors OnEnable's subscription and restores visibility so a disabled player is not left
    /// hidden.
    /// </summary>
    private void OnDisable()
    {
        if (playerHealth != null)
        {
            playerHealth.OnDeath -= HandlePlayerDeath;
            playerHealth.OnRespawn -= HandlePlayerRespawn;
        }

        if (handleLegacyInvisibility && invisibilityRoutine != null)
        {
            StopCoroutine(invisibilityRoutine);
            invisibilityRoutine = null;
        }

        if (handleLegacyInvisibility)
        {
            isInvisible = false;
            canUseInvisibility = true;
            SetRenderersEnabled(true);
        }

        ForceStopAllVelocity();
    }
}

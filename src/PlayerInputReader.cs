/*
 * Builds its own input actions in code, with keyboard, mouse and gamepad bindings, and samples
 * them once per frame into read-only properties that other components poll. OnEnable creates and
 * enables the actions, and OnDisable disables, disposes and nulls them, so each enable cycle
 * starts with new actions. Each Update first reads the raw move and look vectors and the three
 * button presses. It then turns the pointer into a point on a horizontal plane through this
 * object, and turns the right stick into a camera-relative world direction. Readers of these
 * properties see whatever the latest Update produced.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerInputReader : MonoBehaviour
{
    [SerializeField] private Camera inputCamera;

    /// <summary>
    /// Stick length at which right-stick look counts as active; it is compared as a squared length,
    /// so 0.2 becomes a 0.04 threshold.
    /// </summary>
    [SerializeField] private float lookDeadZone = 0.2f;

    // Actionok
    private InputAction moveAction;
    private InputAction pointerPositionAction;

    private InputAction lookAction;
    private InputAction shootAction;
    private InputAction interactAction;
    private InputAction invisibilityAction;

    public Vector2 MoveInput { get; private set; }
    public Vector2 LookInput { get; private set; }

    /// <summary>
    /// Keeps its previous value when the pointer ray misses the ground plane or no camera exists.
    /// </summary>
    public Vector3 MouseWorldPosition { get; private set; }
    /// <summary>
    /// A unit vector on the XZ plane, or zero while the stick is inside the dead zone.
    /// </summary>
    public Vector3 LookDirectionWorld { get; private set; }

    /// <summary>
    /// These three are true only in the frame the button went down, not while it is held.
    /// </summary>
    public bool ShootPressed { get; private set; }
    public bool InteractPressed { get; private set; }
    public bool InvisibilityPressed { get; private set; }

    public bool IsUsingGamepadLook { get; private set; }

    private void OnEnable()
    {
        CreateActions();
        EnableActions();
    }

    private void OnDisable()
    {
        DisableAndDisposeActions();
    }

    private void Update()
    {
        // Unity calls Update only while the component is enabled, so the actions built in OnEnable
        // exist here.
        MoveInput = moveAction.ReadValue<Vector2>();
        LookInput = lookAction.ReadValue<Vector2>();

        // Example: a stick at (0.1, 0.15) has squared length 0.0325, which is below 0.04, so
        // gamepad look stays off and the mouse keeps control.
        IsUsingGamepadLook = LookInput.sqrMagnitude >= lookDeadZone * lookDeadZone;

        ShootPressed = shootAction.WasPressedThisFrame();
        InteractPressed = interactAction.WasPressedThisFrame();
        InvisibilityPressed = invisibilityAction.WasPressedThisFrame();

        UpdateMouseWorldPosition();
        // Runs after IsUsingGamepadLook is set because UpdateLookDirection branches on it.
        UpdateLookDirection();
    }

    private void CreateActions()
    {
        moveAction = new InputAction(
            name: "Move",
            type: InputActionType.Value,
            binding: null,
            interactions: null,
            processors: null,
            expectedControlType: "Vector2"
        );

        // WASD is combined into one Vector2 so the keyboard and the left stick feed the same
        // action.
        moveAction.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/w")
            .With("Down", "<Keyboard>/s")
            .With("Left", "<Keyboard>/a")
            .With("Right", "<Keyboard>/d");

        moveAction.AddBinding("<Gamepad>/leftStick");

        // Pointer position is in screen pixels and is only used to build a camera ray.
        pointerPositionAction = new InputAction(
            name: "PointerPosition",
            type: InputActionType.Value,
            binding: "<Pointer>/position",
            interactions: null,
            processors: null,
            expectedControlType: "Vector2"
        );

        lookAction = new InputAction(
            name: "Look",
            type: InputActionType.Value,
            binding: "<Gamepad>/rightStick",
            interactions: null,
            processors: null,
            expectedControlType: "Vector2"
        );

        shootAction = new InputAction(
            name: "Shoot",
            type: InputActionType.Button
        );

        shootAction.AddBinding("<Mouse>/leftButton");
        shootAction.AddBinding("<Gamepad>/buttonSouth");
        shootAction.AddBinding("<Gamepad>/rightTrigger");
        shootAction.AddBinding("<Gamepad>/rightShoulder");

        interactAction = new InputAction(
            name: "Interact",
            type: InputActionType.Button
        );

        interactAction.AddBinding("<Keyboard>/e");
        interactAction.AddBinding("<Gamepad>/buttonWest");
        interactAction.AddBinding("<Gamepad>/buttonNorth");

        invisibilityAction = new InputAction(
            name: "Invisibility",
            type: InputActionType.Button
        );

        invisibilityAction.AddBinding("<Keyboard>/leftShift");
        invisibilityAction.AddBinding("<Keyboard>/space");
        invisibilityAction.AddBinding("<Gamepad>/leftShoulder");
        invisibilityAction.AddBinding("<Gamepad>/buttonEast");
    }

    private void EnableActions()
    {
        moveAction.Enable();
        pointerPositionAction.Enable();
        lookAction.Enable();
        shootAction.Enable();
        interactAction.Enable();
        invisibilityAction.Enable();
    }

    private void DisableAndDisposeActions()
    {
        // Null-conditional calls let this run even if the actions were never created or were
        // already released.
        moveAction?.Disable();
        pointerPositionAction?.Disable();
        lookAction?.Disable();
        shootAction?.Disable();
        interactAction?.Disable();
        invisibilityAction?.Disable();

        moveAction?.Dispose();
        pointerPositionAction?.Dispose();
        lookAction?.Dispose();
        shootAction?.Dispose();
        interactAction?.Dispose();
        invisibilityAction?.Dispose();

        // Clearing the fields lets the next OnEnable build new actions instead of reusing disposed
        // ones.
        moveAction = null;
        pointerPositionAction = null;
        lookAction = null;
        shootAction = null;
        interactAction = null;
        invisibilityAction = null;
    }

    private void UpdateMouseWorldPosition()
    {
        // An assigned camera takes precedence; otherwise the main camera is used.
        Camera cam = inputCamera != null ? inputCamera : Camera.main;

        if (cam == null)
            return;

        Vector2 screenPosition = pointerPositionAction.ReadValue<Vector2>();
        Ray ray = cam.ScreenPointToRay(screenPosition);

        // A horizontal plane at the object's current height, so the aim point lies level with the
        // player.
        Plane playerPlane = new Plane(Vector3.up, transform.position);

        // Raycast fails when the ray is parallel to the plane or points away from it, and
        // MouseWorldPosition then stays unchanged.
        if (playerPlane.Raycast(ray, out float distance))
        {
            MouseWorldPosition = ray.GetPoint(distance);
        }
    }

    private void UpdateLookDirection()
    {
        if (!IsUsingGamepadLook)
        {
            LookDirectionWorld = Vector3.zero;
            return;
        }

        Camera cam = inputCamera != null ? inputCamera : Camera.main;

        // Without any camera, the world Z and X axes are used so the stick still maps onto the
        // ground.
        Vector3 forward = cam != null ? cam.transform.forward : Vector3.forward;
        Vector3 right = cam != null ? cam.transform.right : Vector3.right;

        // Flattening and then renormalising keeps the direction horizontal even when the camera
        // pitches down; for example, stick (0, 1) maps to the camera's forward projected onto the
        // ground.
        forward.y = 0f;
        right.y = 0f;

        forward.Normalize();
        right.Normalize();

        Vector3 worldLookDirection = right * LookInput.x + forward * LookInput.y;

        // Avoids normalising a near-zero vector and reports zero direction instead.
        LookDirectionWorld = worldLookDirection.sqrMagnitude > 0.001f
            ? worldLookDirection.normalized
            : Vector3.zero;
    }
}

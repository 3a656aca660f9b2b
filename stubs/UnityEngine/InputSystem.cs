// Stand-in for Unity: the Input System package (actions, bindings, keyboard, mouse, gamepad).
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public abstract class InputControl
    {
        public string name { get; internal set; }

        internal virtual void BeginFrame()
        {
        }

        internal virtual void EndFrame()
        {
        }

        internal abstract void ResetState();
    }

    public class ButtonControl : InputControl
    {
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }

        private bool pendingDown;
        private bool pendingPress;

        /// Host-only: the button goes down; seen from the next frame on.
        public void Press()
        {
            if (!pendingDown)
            {
                pendingDown = true;
                pendingPress = true;
            }
        }

        /// Host-only: the button comes up; seen from the next frame on.
        public void Release()
        {
            pendingDown = false;
        }

        /// A press and release between two frames still counts as pressed that frame, as in Unity.
        internal override void BeginFrame()
        {
            isPressed = pendingDown;
            wasPressedThisFrame = pendingPress;
            pendingPress = false;
        }

        internal override void EndFrame()
        {
            wasPressedThisFrame = false;
        }

        internal override void ResetState()
        {
            isPressed = wasPressedThisFrame = false;
            pendingDown = pendingPress = false;
        }
    }

    public class KeyControl : ButtonControl
    {
    }

    public class Vector2Control : InputControl
    {
        private Vector2 value;
        internal Vector2 pending;
        internal bool hasPending;
        /// A delta holds only for the frame it happened in.
        internal bool perFrame;

        public Vector2 ReadValue()
        {
            return value;
        }

        /// Host-only: the control reads this from the next frame on (a delta: for the next frame only).
        public void Set(Vector2 newValue)
        {
            pending = newValue;
            hasPending = true;
        }

        internal override void BeginFrame()
        {
            if (hasPending)
            {
                value = pending;
                hasPending = false;
            }
        }

        internal override void EndFrame()
        {
            if (perFrame)
            {
                value = Vector2.zero;
            }
        }

        internal override void ResetState()
        {
            value = pending = Vector2.zero;
            hasPending = false;
        }
    }

    public class StickControl : Vector2Control
    {
    }

    public abstract class InputDevice
    {
        private readonly Dictionary<string, InputControl> controls = new Dictionary<string, InputControl>();

        protected T Add<T>(string controlName) where T : InputControl, new()
        {
            T control = new T();
            control.name = controlName;
            controls[controlName] = control;
            return control;
        }

        internal InputControl Find(string controlName)
        {
            controls.TryGetValue(controlName, out InputControl control);
            return control;
        }

        internal virtual void BeginFrame()
        {
            foreach (InputControl control in controls.Values)
            {
                control.BeginFrame();
            }
        }

        internal void EndFrame()
        {
            foreach (InputControl control in controls.Values)
            {
                control.EndFrame();
            }
        }

        internal void ResetState()
        {
            foreach (InputControl control in controls.Values)
            {
                control.ResetState();
            }
        }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl wKey { get; }
        public KeyControl aKey { get; }
        public KeyControl sKey { get; }
        public KeyControl dKey { get; }
        public KeyControl eKey { get; }
        public KeyControl leftShiftKey { get; }
        public KeyControl spaceKey { get; }

        /// <summary>
        /// Only these seven keys exist, so a binding to any other &lt;Keyboard&gt; key fails
        /// CheckPath with NotSupportedException. Unity's Keyboard has a control for every key.
        /// </summary>
        internal Keyboard()
        {
            wKey = Add<KeyControl>("w");
            aKey = Add<KeyControl>("a");
            sKey = Add<KeyControl>("s");
            dKey = Add<KeyControl>("d");
            eKey = Add<KeyControl>("e");
            leftShiftKey = Add<KeyControl>("leftShift");
            spaceKey = Add<KeyControl>("space");
        }
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; } = new Mouse();

        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public ButtonControl leftButton { get; }

        /// <summary>
        /// The mouse has only position, delta and the left button. Unity's Mouse also has right and
        /// middle buttons and a scroll control, and bindings to those fail CheckPath here.
        /// </summary>
        internal Mouse()
        {
            position = Add<Vector2Control>("position");
            delta = Add<Vector2Control>("delta");
            delta.perFrame = true;
            leftButton = Add<ButtonControl>("leftButton");
        }

        /// Moving the pointer gives that frame's delta unless the host set the delta itself.
        internal override void BeginFrame()
        {
            if (position.hasPending && !delta.hasPending)
            {
                delta.Set(position.pending - position.ReadValue());
            }

            base.BeginFrame();
        }
    }

    public class Gamepad : InputDevice
    {
        /// Null until the host plugs one in with Add().
        public static Gamepad current { get; private set; }

        public StickControl leftStick { get; }
        public StickControl rightStick { get; }
        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl leftShoulder { get; }
        public ButtonControl rightShoulder { get; }
        public ButtonControl rightTrigger { get; }

        /// <summary>
        /// Only these nine controls exist. Unity's Gamepad also has the d-pad, the left trigger,
        /// stick presses, start and select, and bindings to those fail CheckPath here.
        /// </summary>
        internal Gamepad()
        {
            leftStick = Add<StickControl>("leftStick");
            rightStick = Add<StickControl>("rightStick");
            buttonSouth = Add<ButtonControl>("buttonSouth");
            buttonWest = Add<ButtonControl>("buttonWest");
            buttonNorth = Add<ButtonControl>("buttonNorth");
            buttonEast = Add<ButtonControl>("buttonEast");
            leftShoulder = Add<ButtonControl>("leftShoulder");
            rightShoulder = Add<ButtonControl>("rightShoulder");
            rightTrigger = Add<ButtonControl>("rightTrigger");
        }

        /// Host-only: plugs in a gamepad, which becomes Gamepad.current.
        public static Gamepad Add()
        {
            current = new Gamepad();
            return current;
        }

        internal static void Remove()
        {
            current = null;
        }
    }

    public class InputAction : IDisposable
    {
        internal class Binding
        {
            public string path;
            /// Up, Down, Left, Right parts of a 2DVector composite; null for a plain binding.
            public Dictionary<string, string> parts;
        }

        public struct CompositeSyntax
        {
            private readonly Binding composite;

            internal CompositeSyntax(Binding composite)
            {
                this.composite = composite;
            }

            public CompositeSyntax With(string name, string binding)
            {
                CheckPath(binding);
                composite.parts[name.ToLowerInvariant()] = binding;
                return this;
            }
        }

        private readonly List<Binding> bindings = new List<Binding>();

        public string name { get; }
        public InputActionType type { get; }
        public string expectedControlType { get; }
        public bool enabled { get; private set; }

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null)
        {
            // interactions and processors are accepted but dropped, so unlike in Unity a hold
            // interaction or a processor such as normalize or invert changes nothing. The action
            // type is stored but does not affect how bindings are read.
            this.name = name;
            this.type = type;
            this.expectedControlType = expectedControlType;
            if (!string.IsNullOrEmpty(binding))
            {
                AddBinding(binding);
            }
        }

        public void AddBinding(string path)
        {
            CheckPath(path);
            bindings.Add(new Binding { path = path });
        }

        public CompositeSyntax AddCompositeBinding(string composite)
        {
            if (composite != "2DVector")
            {
                throw new NotSupportedException("The stand-in only knows the 2DVector composite, not " + composite + ".");
            }

            Binding binding = new Binding { path = composite, parts = new Dictionary<string, string>() };
            bindings.Add(binding);
            return new CompositeSyntax(binding);
        }

        public void Enable()
        {
            if (!enabled)
            {
                enabled = true;
                InputHost.enabledActions.Add(this);
            }
        }

        public void Disable()
        {
            enabled = false;
            InputHost.enabledActions.Remove(this);
        }

        public void Dispose()
        {
            Disable();
            bindings.Clear();
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            // Unity's ReadValue returns whatever value type the active control produces, such as a
            // float for a button or trigger. This stub reads only Vector2 and throws for any other
            // type, including float.
            if (typeof(TValue) != typeof(Vector2))
            {
                throw new InvalidOperationException("Cannot read value of type " + typeof(TValue).Name + " from action '" + name + "' (the stand-in reads Vector2).");
            }

            // A Value action reads the binding pushed furthest, as Unity's conflict resolution does.
            Vector2 best = Vector2.zero;
            if (!enabled)
            {
                return (TValue)(object)best;
            }

            foreach (Binding binding in bindings)
            {
                Vector2 candidate = binding.parts != null ? ReadComposite(binding) : ReadVector(InputHost.Resolve(binding.path));
                if (candidate.sqrMagnitude > best.sqrMagnitude)
                {
                    best = candidate;
                }
            }

            return (TValue)(object)best;
        }

        /// True in the frame a bound button went down.
        public bool WasPressedThisFrame()
        {
            if (!enabled)
            {
                return false;
            }

            foreach (Binding binding in bindings)
            {
                // Only plain bindings to button controls count here. Unity also reports a press
                // for composites and for sticks or other value controls once their actuation
                // crosses the press point.
                if (binding.parts == null && InputHost.Resolve(binding.path) is ButtonControl button && button.wasPressedThisFrame)
                {
                    return true;
                }
            }

            return false;
        }

        private static Vector2 ReadVector(InputControl control)
        {
            return control is Vector2Control vector ? vector.ReadValue() : Vector2.zero;
        }

        /// 2DVector's default mode: digital parts, the result normalized (W+D gives a unit diagonal).
        private static Vector2 ReadComposite(Binding composite)
        {
            Vector2 value = new Vector2(Part(composite, "right") - Part(composite, "left"), Part(composite, "up") - Part(composite, "down"));
            return value.sqrMagnitude > 1f ? value.normalized : value;
        }

        private static float Part(Binding composite, string part)
        {
            return composite.parts.TryGetValue(part, out string path) && InputHost.Resolve(path) is ButtonControl button && button.isPressed ? 1f : 0f;
        }

        /// Fails loudly on a path the stand-in does not model, rather than binding nothing.
        private static void CheckPath(string path)
        {
            if (InputHost.Layout(path, out string controlName)?.Find(controlName) == null)
            {
                throw new NotSupportedException("The stand-in does not model the control path '" + path + "'.");
            }
        }
    }

    /// Host side of input: Engine.Step and Engine.Reset call these.
    internal static class InputHost
    {
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        private static readonly Gamepad gamepadLayout = new Gamepad();

        internal static void BeginFrame()
        {
            Keyboard.current.BeginFrame();
            Mouse.current.BeginFrame();
            Gamepad.current?.BeginFrame();
        }

        internal static void EndFrame()
        {
            Keyboard.current.EndFrame();
            Mouse.current.EndFrame();
            Gamepad.current?.EndFrame();
        }

        internal static void Reset()
        {
            Keyboard.current.ResetState();
            Mouse.current.ResetState();
            Gamepad.Remove();
            foreach (InputAction action in enabledActions.ToArray())
            {
                action.Disable();
            }
        }

        /// The control a path names on the current device, or null (no gamepad plugged in).
        internal static InputControl Resolve(string path)
        {
            string controlName;
            InputDevice layout = Layout(path, out controlName);
            InputDevice device = layout == gamepadLayout ? Gamepad.current : layout;
            return device?.Find(controlName);
        }

        internal static InputDevice Layout(string path, out string controlName)
        {
            controlName = null;
            int slash = path == null ? -1 : path.IndexOf('/');
            if (slash < 0)
            {
                return null;
            }

            controlName = path.Substring(slash + 1);
            switch (path.Substring(0, slash))
            {
                case "<Keyboard>":
                    return Keyboard.current;
                case "<Mouse>":
                case "<Pointer>":
                    return Mouse.current;
                case "<Gamepad>":
                    return gamepadLayout;
                default:
                    return null;
            }
        }
    }
}

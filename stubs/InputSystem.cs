// Stand-in for Unity's Input System package (UnityEngine.InputSystem): the keyboard keys and the
// mouse that the game reads, set by the host frame by frame through StandIn. Not the package's code.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        internal bool down;
        bool previous;
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }
        public bool wasReleasedThisFrame { get; private set; }

        internal void BeginFrame()
        {
            isPressed = down;
            wasPressedThisFrame = down && !previous;
            wasReleasedThisFrame = !down && previous;
            previous = down;
        }
    }

    public sealed class KeyControl : ButtonControl { }

    public sealed class Vector2Control
    {
        internal Vector2 value;
        public Vector2 ReadValue() => value;
    }
}

namespace UnityEngine.InputSystem
{
    public sealed class Keyboard
    {
        /// <summary>
        /// Keyboard.current starts with a keyboard here even when none is attached, and
        /// Mouse.current does the same; Unity's Input System gives null for either when that device
        /// is not connected.
        /// </summary>
        public static Keyboard current { get; internal set; } = new Keyboard();
        public KeyControl spaceKey { get; } = new KeyControl();
        public KeyControl eKey { get; } = new KeyControl();
        public KeyControl escapeKey { get; } = new KeyControl();
        public KeyControl wKey { get; } = new KeyControl();
        public KeyControl aKey { get; } = new KeyControl();
        public KeyControl sKey { get; } = new KeyControl();
        public KeyControl dKey { get; } = new KeyControl();

        internal void BeginFrame()
        {
            foreach (var key in new[] { spaceKey, eKey, escapeKey, wKey, aKey, sKey, dKey }) key.BeginFrame();
        }
    }

    public sealed class Mouse
    {
        public static Mouse current { get; internal set; } = new Mouse();
        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control delta { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();

        internal void BeginFrame() => leftButton.BeginFrame();
    }
}

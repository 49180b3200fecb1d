// Stand-in for Unity's Input System: Keyboard.current with the WASD and arrow keys, and the UI
// input module (an empty component). No device is read: the host holds keys with Keyboard.SetHeld.
namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        internal bool held;

        /// <summary>True while the key is held.</summary>
        public bool isPressed => held;
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl wKey { get; } = new KeyControl();
        public KeyControl aKey { get; } = new KeyControl();
        public KeyControl sKey { get; } = new KeyControl();
        public KeyControl dKey { get; } = new KeyControl();
        public KeyControl upArrowKey { get; } = new KeyControl();
        public KeyControl downArrowKey { get; } = new KeyControl();
        public KeyControl leftArrowKey { get; } = new KeyControl();
        public KeyControl rightArrowKey { get; } = new KeyControl();

        /// <summary>Host-only: the letters among W, A, S, D (any case) are held from now on, every
        /// other key is let go; null or "" lets go of all.</summary>
        public static void SetHeld(string letters)
        {
            string s = (letters ?? "").ToUpperInvariant();
            Keyboard k = current;
            k.wKey.held = s.Contains('W');
            k.aKey.held = s.Contains('A');
            k.sKey.held = s.Contains('S');
            k.dKey.held = s.Contains('D');
            k.upArrowKey.held = k.downArrowKey.held = k.leftArrowKey.held = k.rightArrowKey.held = false;
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>The UI input module: present in the scene, does nothing here.</summary>
    public class InputSystemUIInputModule : UnityEngine.EventSystems.UIBehaviour { }
}

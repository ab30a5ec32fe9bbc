// Stand-in for Unity's Input System package: each device is a plain object whose buttons the host
// sets once a frame. A device's current is null while no such device is connected.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Only the names match the Input System's Key; the numeric values differ, so casting from
    /// numbers does not carry over.
    /// </summary>
    public enum Key
    {
        None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit0, Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        NumpadEnter, NumpadPeriod, NumpadDivide, NumpadMultiply, NumpadMinus, NumpadPlus,
        Enter, Space, Escape, Tab, Backspace, LeftArrow, RightArrow, UpArrow, DownArrow,
        LeftShift, RightShift, LeftCtrl, RightCtrl, LeftAlt, RightAlt, LeftMeta, RightMeta
    }

    public abstract class InputDevice
    {
        /// <summary>The device's buttons by control path, made on first use.</summary>
        public readonly Dictionary<string, ButtonControl> buttons = new(StringComparer.OrdinalIgnoreCase);
        public ButtonControl Button(string path)
            => buttons.TryGetValue(path, out var button) ? button : buttons[path] = new ButtonControl();
    }

    public sealed class Keyboard : InputDevice
    {
        public static Keyboard? current;
        public ButtonControl this[Key key] => Button(key.ToString());
    }

    public sealed class Mouse : InputDevice
    {
        public static Mouse? current;
        public readonly Vector2Control scroll = new();
        public ButtonControl leftButton => Button(nameof(leftButton));
        public ButtonControl rightButton => Button(nameof(rightButton));
        public ButtonControl middleButton => Button(nameof(middleButton));
        public ButtonControl backButton => Button(nameof(backButton));
        public ButtonControl forwardButton => Button(nameof(forwardButton));
    }

    public sealed class Gamepad : InputDevice
    {
        public static Gamepad? current;
        public readonly DpadControl dpad;
        public Gamepad() => dpad = new DpadControl(this);
        public ButtonControl buttonSouth => Button(nameof(buttonSouth));
        public ButtonControl buttonEast => Button(nameof(buttonEast));
        public ButtonControl buttonWest => Button(nameof(buttonWest));
        public ButtonControl buttonNorth => Button(nameof(buttonNorth));
        public ButtonControl leftShoulder => Button(nameof(leftShoulder));
        public ButtonControl rightShoulder => Button(nameof(rightShoulder));
        public ButtonControl leftTrigger => Button(nameof(leftTrigger));
        public ButtonControl rightTrigger => Button(nameof(rightTrigger));
        public ButtonControl leftStickButton => Button(nameof(leftStickButton));
        public ButtonControl rightStickButton => Button(nameof(rightStickButton));
        public ButtonControl startButton => Button(nameof(startButton));
        public ButtonControl selectButton => Button(nameof(selectButton));
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public sealed class ButtonControl
    {
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }
        /// <summary>Sets the button for a new frame; it was pressed only in the frame it goes down.</summary>
        public void Update(bool down)
        {
            wasPressedThisFrame = down && !isPressed;
            isPressed = down;
        }
    }

    public sealed class DpadControl
    {
        private readonly InputDevice _device;
        internal DpadControl(InputDevice device) => _device = device;
        public ButtonControl up => _device.Button("dpad/up");
        public ButtonControl down => _device.Button("dpad/down");
        public ButtonControl left => _device.Button("dpad/left");
        public ButtonControl right => _device.Button("dpad/right");
    }

    public sealed class Vector2Control
    {
        /// <summary>
        /// A settable field here, where the Input System's control gives a read-only value fed by
        /// the device.
        /// </summary>
        public Vector2 value;
        public Vector2 ReadValue() => value;
    }
}

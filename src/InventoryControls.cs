/*
 * Reads configurable keyboard, mouse, controller and wheel bindings each frame and turns them into
 * inventory commands for the local player's hotbar. It then reorders and highlights the hotbar
 * around the selected slot. Update in the plug-in sets the slot limit, records direct slot
 * presses, passes next, previous, put-away and drop input to InventoryCommands.Tick, logs any new
 * result, and finally refreshes HotbarPresentation with the resulting MainSlot. InventoryCommands
 * reaches the game only through IInventoryView and runs a small Idle, Storing and Drawing state
 * machine with time limits. SlotPolicy picks slots for it, and HotbarLayout supplies the rank and
 * padding arithmetic used by the presentation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

[assembly: InternalsVisibleTo("Tests")]
[assembly: InternalsVisibleTo("Host")]
namespace InventoryControls;

/// <summary>
/// Holds one named action's bindings in its own config section: a keyboard or mouse key with up to
/// two modifiers, a controller button with an optional modifier, and a wheel direction.
/// </summary>
internal sealed class ActionBinding
{
    /// <summary>
    /// Shared by every binding, it maps a KeyCode to its Input System Key; Key.None is stored for
    /// codes that fail to map, so each code's name is translated at most once.
    /// </summary>
    static readonly Dictionary<KeyCode, Key> KeyCache = new();
    private readonly ConfigEntry<KeyCode> _keyboard;
    private readonly ConfigEntry<KeyCode> _keyModifier;
    private readonly ConfigEntry<KeyCode> _keyModifier2;
    private readonly ConfigEntry<ControllerButton> _controller, _controllerModifier;
    private readonly ConfigEntry<WheelBinding> _wheel;
    /// <summary>
    /// Cached copies of the three keyboard entries, rebuilt by CacheShortcut; the controller and
    /// wheel entries are read live in Sample, so they need no cache.
    /// </summary>
    private KeyCode _mainKey;
    private KeyCode[] _modifiers = Array.Empty<KeyCode>();
    internal ActionBinding(ConfigFile config, string name, KeyCode keyboard, ControllerButton controller)
    {
        var section = "Bindings - " + name;
        // The old combined shortcut entry only seeds the defaults of the separate entries below:
        // its main key and first two modifiers. Once the new entries are saved in the config file,
        // their stored values are used instead.
        var legacyShortcut = config.Bind(section, "Keyboard or mouse", new KeyboardShortcut(keyboard), "Legacy shortcut retained for migration. Use Keyboard / Mouse Key and modifier settings instead.").Value;
        // Only the first two legacy modifiers carry over; any further ones are dropped.
        var migratedMods = legacyShortcut.Modifiers.ToArray();
        _keyboard = config.Bind(section, "Keyboard / Mouse Key", legacyShortcut.MainKey, "Choose a keyboard key or Mouse0 through Mouse4. None disables the keyboard/mouse binding.");
        _keyModifier = config.Bind(section, "Keyboard Modifier", migratedMods.Length > 0 ? migratedMods[0] : KeyCode.None, "Optional key that must also be held, for example LeftShift or LeftControl. None means no modifier.");
        _keyModifier2 = config.Bind(section, "Keyboard Modifier 2", migratedMods.Length > 1 ? migratedMods[1] : KeyCode.None, "Optional second modifier key for a three-key shortcut.");
        _controller = config.Bind(section, "Controller button", controller, "Choose a controller button. South = Xbox A / PlayStation Cross; East = B / Circle; West = X / Square; North = Y / Triangle. None disables it.");
        _controllerModifier = config.Bind(section, "Controller modifier", ControllerButton.None, "Optional controller button that must also be held.");
        _wheel = config.Bind(section, "Mouse wheel", WheelBinding.None, "Optional mouse-wheel direction. Does not require a keyboard shortcut.");
        CacheShortcut();
        // Rebuilds the cache when a keyboard entry is edited at runtime.
        _keyboard.SettingChanged += (_, _) => CacheShortcut();
        _keyModifier.SettingChanged += (_, _) => CacheShortcut();
        _keyModifier2.SettingChanged += (_, _) => CacheShortcut();
    }
    private void CacheShortcut()
    {
        _mainKey = _keyboard.Value;
        // Entries set to None are skipped: Modifier None with Modifier 2 LeftShift gives {
        // LeftShift }, and both set gives two keys. All listed keys must be held, so their order
        // does not matter.
        _modifiers = _keyModifier.Value == KeyCode.None ? (_keyModifier2.Value == KeyCode.None ? Array.Empty<KeyCode>() : new[] { _keyModifier2.Value }) : (_keyModifier2.Value == KeyCode.None ? new[] { _keyModifier.Value } : new[] { _keyModifier.Value, _keyModifier2.Value });
    }
    /// <summary>
    /// True on the frame a key or button goes down with its modifiers held, or on any frame the
    /// wheel moves in the bound direction.
    /// </summary>
    internal bool Pressed()
        => Sample().AnyPressed;

    /// <summary>
    /// Connected marks each source whose binding is set and whose device exists; Pressed marks only
    /// the frame of going down; Held marks every frame the button stays down. Modifiers only have
    /// to be held, so other keys held at the same time do not block the binding.
    /// </summary>
    internal BindingSample Sample()
    {
        BindingSample result = default;
        var key = KeyButton(_mainKey);
        if (key != null)
        {
            result.Connected |= BindingSource.KeyboardMouse;
            var modifiersHeld = true;
            // A modifier that cannot be mapped to a control counts as not held, so the binding
            // cannot fire while it is set.
            for (var i = 0; i < _modifiers.Length; i++)
                if (KeyButton(_modifiers[i])?.isPressed != true)
                { modifiersHeld = false; break; }
            if (modifiersHeld && key.wasPressedThisFrame) result.Pressed |= BindingSource.KeyboardMouse;
            if (modifiersHeld && key.isPressed) result.Held |= BindingSource.KeyboardMouse;
        }
        var pad = PadButton(_controller.Value);
        if (pad != null)
        {
            result.Connected |= BindingSource.Controller;
            // With no controller modifier the condition is met at once.
            var modifiersHeld = _controllerModifier.Value == ControllerButton.None || PadButton(_controllerModifier.Value)?.isPressed == true;
            if (modifiersHeld && pad.wasPressedThisFrame) result.Pressed |= BindingSource.Controller;
            if (modifiersHeld && pad.isPressed) result.Held |= BindingSource.Controller;
        }
        // The wheel check does not depend on the key bindings. A pulse is produced on each frame
        // whose scroll y has the bound sign.
        if (_wheel.Value != WheelBinding.None && Mouse.current is { } mouse)
        {
            var wheel = mouse.scroll.ReadValue().y;
            if (_wheel.Value == WheelBinding.Up ? wheel > 0 : wheel < 0)
                result.WheelPulse = true;
        }
        return result;
    }
    /// <summary>
    /// Returns the current device's control for a KeyCode. It returns null for None, for a missing
    /// device, or for a key name that has no Input System Key.
    /// </summary>
    private static ButtonControl? KeyButton(KeyCode code)
    {
        if (code == KeyCode.None) return null;
        if (code is KeyCode.Mouse0 or KeyCode.Mouse1 or KeyCode.Mouse2 or KeyCode.Mouse3 or KeyCode.Mouse4)
        {
            var mouse = Mouse.current;
            if (mouse == null) return null;
            return code switch { KeyCode.Mouse0 => mouse.leftButton, KeyCode.Mouse1 => mouse.rightButton,
                KeyCode.Mouse2 => mouse.middleButton, KeyCode.Mouse3 => mouse.backButton, _ => mouse.forwardButton };
        }
        var keyboard = Keyboard.current;
        if (keyboard == null) return null;
        // A cached Key.None means the name was already found not to map.
        if (KeyCache.TryGetValue(code, out var cached)) return cached == Key.None ? null : keyboard[cached];
        var name = code.ToString();
        // Unity's legacy names differ from Input System names in places, for example Alpha1
        // becomes Digit1 and Keypad5 becomes Numpad5. The switch below covers single renames, and
        // the parse ignores case.
        if (name.StartsWith("Alpha", StringComparison.Ordinal)) name = "Digit" + name.Substring(5);
        else if (name.StartsWith("Keypad", StringComparison.Ordinal)) name = "Numpad" + name.Substring(6);
        switch (code)
        {
            case KeyCode.Return: name = "Enter"; break;
            case KeyCode.LeftControl: name = "LeftCtrl"; break;
            case KeyCode.RightControl: name = "RightCtrl"; break;
            case KeyCode.LeftCommand or KeyCode.LeftWindows: name = "LeftMeta"; break;
            case KeyCode.RightCommand or KeyCode.RightWindows: name = "RightMeta"; break;
        }
        // Names that still do not parse are cached as Key.None, so they are not retried.
        if (!Enum.TryParse(name, true, out Key mapped)) mapped = Key.None;
        KeyCache[code] = mapped;
        return mapped == Key.None ? null : keyboard[mapped];
    }
    /// <summary>
    /// None, and any value not listed, gives null, which Sample treats as no controller binding.
    /// </summary>
    private static ButtonControl? PadButton(ControllerButton binding)
    {
        var pad = Gamepad.current;
        if (pad == null) return null;
        return binding switch
        {
            ControllerButton.DpadLeft => pad.dpad.left, ControllerButton.DpadRight => pad.dpad.right,
            ControllerButton.DpadUp => pad.dpad.up, ControllerButton.DpadDown => pad.dpad.down,
            ControllerButton.LeftShoulder => pad.leftShoulder, ControllerButton.RightShoulder => pad.rightShoulder,
            ControllerButton.LeftTrigger => pad.leftTrigger, ControllerButton.RightTrigger => pad.rightTrigger,
            ControllerButton.LeftStick => pad.leftStickButton, ControllerButton.RightStick => pad.rightStickButton,
            ControllerButton.South => pad.buttonSouth, ControllerButton.East => pad.buttonEast,
            ControllerButton.West => pad.buttonWest, ControllerButton.North => pad.buttonNorth,
            ControllerButton.Start => pad.startButton, ControllerButton.Select => pad.selectButton, _ => null
        };
    }
}
/// <summary>
/// None comes first, so a default value means unbound.
/// </summary>
internal enum ControllerButton
{
    None, South, East, West, North, DpadLeft, DpadRight, DpadUp, DpadDown, LeftShoulder, RightShoulder,
    LeftTrigger, RightTrigger, LeftStick, RightStick, Start, Select
}
internal enum WheelBinding { None, Up, Down }
/// <summary>
/// Flags, so a single sample can mark both the keyboard or mouse source and the controller.
/// </summary>
[Flags]
internal enum BindingSource { KeyboardMouse = 1, Controller = 2 }
/// <summary>
/// Snapshot of one binding for the current frame, built by ActionBinding.Sample.
/// </summary>
internal struct BindingSample
{
    internal BindingSource Connected, Pressed, Held;
    internal bool WheelPulse;
    // A wheel pulse counts as a press, so a wheel direction triggers like a key.
    internal bool AnyPressed => Pressed != 0 || WheelPulse;
}
/// <summary>Visual selection marker: a configurable line around the selected slot.</summary>
public sealed class HotbarHighlight : MaskableGraphic
{
    /// <summary>
    /// Line width in UI units, copied from the config by HotbarPresentation.Refresh.
    /// </summary>
    internal float Thickness = 4f;
    /// <summary>
    /// Draws three borders: a faint halo 2 units outside the rect with width Thickness + 3, the
    /// main border of width Thickness, and a 0.8-wide line just inside it. On a 100 by 100 rect
    /// with Thickness 4, the halo spans -2 to 102 with width 7 and the inner line sits on the 4 to
    /// 96 rect.
    /// </summary>
    protected override void OnPopulateMesh(VertexHelper mesh)
    {
        mesh.Clear();
        var rect = rectTransform.rect;
        var halo = rect;
        halo.xMin -= 2; halo.xMax += 2; halo.yMin -= 2; halo.yMax += 2;
        Border(mesh, halo, Thickness + 3, new Color(0.08f, 1f, 0.12f, 0.18f));
        Border(mesh, rect, Thickness, new Color(0.15f, 1f, 0.08f, 1f));
        rect.xMin += Thickness; rect.xMax -= Thickness; rect.yMin += Thickness; rect.yMax -= Thickness;
        Border(mesh, rect, 0.8f, new Color(0.7f, 1f, 0.55f, 0.9f));
    }
    /// <summary>
    /// The top and bottom strips run the full width, and the side strips fill only the height
    /// between them, so the corners are not drawn twice and the translucent halo keeps even alpha.
    /// The width is clamped to half the shorter side.
    /// </summary>
    private static void Border(VertexHelper mesh, Rect rect, float width, Color color)
    {
        if (rect.width <= 0 || rect.height <= 0) return;
        var w = Mathf.Min(width, Mathf.Min(rect.width, rect.height) * 0.5f);
        Quad(mesh, rect.xMin, rect.yMin, rect.xMax, rect.yMin + w, color);
        Quad(mesh, rect.xMin, rect.yMax - w, rect.xMax, rect.yMax, color);
        Quad(mesh, rect.xMin, rect.yMin + w, rect.xMin + w, rect.yMax - w, color);
        Quad(mesh, rect.xMax - w, rect.yMin + w, rect.xMax, rect.yMax - w, color);
    }
    /// <summary>
    /// Appends one quad as two triangles over vertices in bottom-left, top-left, top-right,
    /// bottom-right order; the indices start at the current vertex count. Empty quads are skipped,
    /// for example the side strips of a 6 by 6 rect, where w is 3 and the sides would span from 3
    /// to 3.
    /// </summary>
    private static void Quad(VertexHelper mesh, float left, float bottom, float right, float top, Color color)
    {
        if (right <= left || top <= bottom) return;
        var i = mesh.currentVertCount;
        mesh.AddVert(new Vector3(left, bottom), color, Vector2.zero);
        mesh.AddVert(new Vector3(left, top), color, Vector2.zero);
        mesh.AddVert(new Vector3(right, top), color, Vector2.zero);
        mesh.AddVert(new Vector3(right, bottom), color, Vector2.zero);
        mesh.AddTriangle(i, i + 1, i + 2);
        mesh.AddTriangle(i, i + 2, i + 3);
    }
}
/// <summary>
/// Pure arithmetic for ordering slots and fitting the bar width, with no game state involved.
/// </summary>
internal static class HotbarLayout
{
    /// <summary>
    /// Widest bar allowed, in the units of the world-corner distance that HotbarPresentation.Read
    /// measures.
    /// </summary>
    internal const float Available = 660f;

    /// <summary>
    /// Shrinks the padding by the excess width divided by 2 × (count − 1), with a floor of 0. For
    /// example, padding 20, width 700 and 9 slots give 20 − 40 / 16 = 17.5. A bar with fewer than
    /// two slots, or one already within Available, keeps its padding.
    /// </summary>
    internal static float FitPadding(float padding, float width, int count)
    {
        if (count < 2 || width <= Available) return padding;
        var fitted = padding - (width - Available) / (2f * (count - 1));
        return fitted > 0f ? fitted : 0f;
    }

    /// <summary>Position of a slot when the main slot is placed at the center, wrapping around.</summary>
    internal static int Rank(int ordinal, int mainOrdinal, int count)
    {
        if (count <= 0 || ordinal < 0 || ordinal >= count) return -1;
        if (mainOrdinal < 0 || mainOrdinal >= count) return ordinal; // original order
        // Shifts every ordinal so the main slot lands on rank (count − 1) / 2, wrapping around.
        // With count 5 and main 1, slot 1 gets rank 2, slot 0 gets 1, and slot 4 gets 0. With an
        // even count, the extra slot ends up above the center.
        return (ordinal - mainOrdinal + count + (count - 1) / 2) % count;
    }

    /// <summary>Ranks occupied slots around the main slot at the center; empty slots
    /// take the remaining ranks.</summary>
    internal static void PackedRanks(bool[] occupied, int count, int main, int[] ranks)
    {
        // Invalid arguments leave ranks untouched.
        if (occupied == null || ranks == null || count < 0 || count > occupied.Length || count > ranks.Length)
            return;
        var occupiedCount = 0;
        for (var index = 0; index < count; index++)
        {
            // Identity ranks are written first, so a bar with no occupied slots keeps its plain
            // order.
            ranks[index] = index;
            if (occupied[index]) occupiedCount++;
        }
        if (occupiedCount == 0) return;
        // If the main slot is invalid or empty, the first occupied slot in index order becomes the
        // center.
        if (main < 0 || main >= count || !occupied[main])
        {
            for (var index = 0; index < count; index++)
            {
                if (!occupied[index]) continue;
                main = index;
                break;
            }
        }
        // Occupied slots take the block of ranks from center − occupiedBefore to center +
        // occupiedAfter. That block always fits within 0 to count − 1, so together with the empty
        // slots each rank is used exactly once.
        var center = (count - 1) / 2;
        // occupiedBefore and occupiedAfter count the occupied slots ranked below and above the
        // main slot; with an even occupiedCount the extra one goes above.
        var occupiedBefore = (occupiedCount - 1) / 2;
        var occupiedAfter = occupiedCount - 1 - occupiedBefore;
        var nearerOccupied = 0;
        for (var offset = 0; offset < count; offset++)
        {
            var slot = (main + offset) % count;
            if (!occupied[slot]) continue;
            // Occupied slots are visited in wrap order from main. The first occupiedAfter+1 (main
            // included) take center and upward, and the rest wrap to just below center. Example:
            // count 9, occupied slots 1, 3, 4, 7, main 3: center is 4, slots 3, 4, 7 get ranks 4,
            // 5, 6, and slot 1 gets 3.
            ranks[slot] = center + (nearerOccupied <= occupiedAfter ? nearerOccupied : nearerOccupied - occupiedCount);
            nearerOccupied++;
        }
        // Empty slots are visited in wrap order, starting from the slot that plain Rank would
        // place at 0, and they take ranks upward while skipping over the occupied block. In the
        // example above, slots 8, 0 and 2 get ranks 0, 1 and 2. Rank 3 opens the block, so slots 5
        // and 6 get 7 and 8.
        var emptyRank = 0;
        for (var offset = 0; offset < count; offset++)
        {
            var slot = (offset + main - center + count) % count;
            if (occupied[slot]) continue;
            if (emptyRank == center - occupiedBefore) emptyRank = center + occupiedAfter + 1;
            ranks[slot] = emptyRank++;
        }
    }
}

/// <summary>
/// Rearranges the game's existing hotbar spots by adding a horizontal shift to each spot's private
/// layout offset, rather than reordering objects. It records every shift it adds so that exactly
/// that amount can be removed later. It also narrows the bar's padding to fit and owns the
/// selection highlight. The game's private members are reached through Harmony accessors bound by
/// name when the object is constructed.
/// </summary>
internal sealed class HotbarPresentation : IDisposable
{
    private readonly AccessTools.FieldRef<InventorySpot, float> _offset =
        AccessTools.FieldRefAccess<InventorySpot, float>("layoutOffsetX");
    private readonly Action<InventorySpot, float> _setOffset =
        AccessTools.MethodDelegate<Action<InventorySpot, float>>(AccessTools.DeclaredMethod(typeof(InventorySpot), "LayoutOffsetSet", new[] { typeof(float) }));
    private readonly AccessTools.FieldRef<InventoryUI, InventorySpot[]> _uiSpots =
        AccessTools.FieldRefAccess<InventoryUI, InventorySpot[]>("inventorySpots");
    private readonly AccessTools.FieldRef<InventoryUI, float[]> _slotX =
        AccessTools.FieldRefAccess<InventoryUI, float[]>("slotPositionsX");
    private readonly AccessTools.FieldRef<InventoryUI, float> _center =
        AccessTools.FieldRefAccess<InventoryUI, float>("slotCenterX");
    private readonly AccessTools.FieldRef<InventoryUI, float> _padding =
        AccessTools.FieldRefAccess<InventoryUI, float>("buttonPadding");
    private readonly AccessTools.FieldRef<InventoryUI, string[]> _previous =
        AccessTools.FieldRefAccess<InventoryUI, string[]>("previousBindings");
    private readonly Action<InventoryUI> _setup =
        AccessTools.MethodDelegate<Action<InventoryUI>>(AccessTools.DeclaredMethod(typeof(InventoryUI), "LayoutSetup", Type.EmptyTypes));

    /// <summary>
    /// Sized for nine slots, the most that InventoryCapacity allows; entries are indexed by slot.
    /// </summary>
    private readonly InventorySpot[] _spots = new InventorySpot[9];
    /// <summary>
    /// _baseOffsets holds the game's own offsets read in Read, _ownOffsets the shift this class
    /// added on top, and _positions the local x values used to pair battery indicators with spots.
    /// </summary>
    private readonly float[] _baseOffsets = new float[9], _ownOffsets = new float[9], _positions = new float[9];
    /// <summary>
    /// _indices maps each slot to the index of its battery indicator, or −1 if it has none.
    /// </summary>
    private readonly int[] _indices = new int[9], _ranks = new int[9];
    private readonly bool[] _occupied = new bool[9];
    private readonly Vector3[] _corners = new Vector3[4];
    private InventoryBattery[] _batteries = Array.Empty<InventoryBattery>();
    private Vector3[] _batteryOffsets = Array.Empty<Vector3>();
    /// <summary>
    /// −1 forces a Read on the first Refresh after a new bar is seen.
    /// </summary>
    private int _childCount = -1, _slotCount = -1;
    private float _fittedPadding = float.MaxValue;
    private InventoryUI? _ui;
    private HotbarHighlight? _highlight;
    private RectTransform? _highlightRect;
    /// <summary>
    /// Padding of the bar when it was first seen, restored by Dispose.
    /// </summary>
    private float _nativePadding;
    private readonly ConfigEntry<bool> _pack;
    private readonly ConfigEntry<float> _thickness;

    internal HotbarPresentation(ConfigFile config)
    {
        _pack = config.Bind("Hotbar", "Pack occupied slots", false, "Gather the occupied slots around the selected one, with the empty ones outside.");
        _thickness = config.Bind("Hotbar", "Highlight thickness", 4f, "Width of the line drawn around the selected slot.");
    }

    /// <summary>Orders the bar's first count spots around the main slot and highlights it.</summary>
    internal void Refresh(InventoryUI ui, IInventoryView view, int main)
    {
        if (ui != _ui)
        {
            // A new bar: the old one gets its offsets and padding back, and this one is read anew.
            Dispose();
            _ui = ui; _nativePadding = _padding(ui); _childCount = -1;
        }
        // Created lazily as a child of the bar, and created again after Dispose has destroyed it.
        if (_highlight == null)
        {
            _highlight = new GameObject("Hotbar highlight").AddComponent<HotbarHighlight>();
            _highlight.transform.SetParent(ui.transform);
            _highlightRect = _highlight.rectTransform;
        }
        // Capped by the view's slot limit, the bar's spot array and the nine-entry buffers.
        var count = Math.Min(Math.Min(view.Count, _uiSpots(ui).Length), _spots.Length);
        // A change in the bar's child count or in the slot count means the layout must be measured
        // again.
        if (ui.transform.childCount != _childCount || count != _slotCount) Read(ui, count);
        for (var index = 0; index < count; index++) _occupied[index] = view.ItemAt(index) != 0;
        if (_pack.Value) HotbarLayout.PackedRanks(_occupied, count, main, _ranks);
        else for (var index = 0; index < count; index++) _ranks[index] = HotbarLayout.Rank(index, main, count);
        var slotX = _slotX(ui);
        for (var index = 0; index < count; index++)
        {
            // Each spot moves to its rank's position on top of its base offset; its battery
            // indicator moves with it.
            var shift = slotX[_ranks[index]] - slotX[index];
            // An unchanged shift is skipped, so offsets are not written on every frame.
            if (shift == _ownOffsets[index]) continue;
            _setOffset(_spots[index], _baseOffsets[index] + shift);
            _ownOffsets[index] = shift;
            var battery = _indices[index];
            if (battery < 0) continue;
            // The battery moves by the difference between the new shift and the one already
            // applied; going from +40 to −40 moves it by −80.
            _batteries[battery].transform.localPosition += new Vector3(shift, 0) - _batteryOffsets[battery];
            _batteryOffsets[battery] = new Vector3(shift, 0);
        }
        // With no main slot the highlight is hidden.
        _highlight.enabled = main >= 0 && main < count;
        if (!_highlight.enabled) return;
        var selected = (RectTransform)_spots[main].transform;
        // Copies the selected spot's local position and size onto the highlight.
        _highlightRect!.localPosition = selected.localPosition;
        _highlightRect.sizeDelta = selected.sizeDelta;
        _highlight.Thickness = _thickness.Value;
    }

    private void Read(InventoryUI ui, int count)
    {
        // Offsets are restored first, so the base offsets read below are the game's own values.
        RestoreOffsets();
        var spots = _uiSpots(ui);
        for (var index = 0; index < _spots.Length; index++)
        {
            // Spots beyond count are cleared, so RestoreOffsets and later loops skip them.
            _spots[index] = index < count ? spots[index] : null!;
            _baseOffsets[index] = index < count ? _offset(spots[index]) : 0f;
        }
        _batteries = ui.GetComponentsInChildren<InventoryBattery>();
        _batteryOffsets = new Vector3[_batteries.Length];
        // The bar is measured at native padding, from the first spot's left edge to the last
        // spot's right edge, and the padding is fitted to that width.
        SetPadding(ui, _nativePadding);
        _setup(ui);
        if (count > 0)
        {
            ((RectTransform)spots[0].transform).GetWorldCorners(_corners);
            // GetWorldCorners lists the bottom-left corner first and the top-right corner third,
            // so the measured width runs from the first spot's left edge to the last spot's right
            // edge.
            var left = _corners[0].x;
            ((RectTransform)spots[count - 1].transform).GetWorldCorners(_corners);
            _fittedPadding = HotbarLayout.FitPadding(_nativePadding, _corners[2].x - left, count);
            SetPadding(ui, _fittedPadding);
            _setup(ui);
        }
        // Each battery indicator belongs to the spot it sits nearest to.
        for (var index = 0; index < count; index++)
        {
            _positions[index] = spots[index].transform.localPosition.x;
            _indices[index] = -1;
        }
        for (var battery = 0; battery < _batteries.Length; battery++)
        {
            var x = _batteries[battery].transform.localPosition.x;
            var nearest = -1;
            for (var index = 0; index < count; index++)
                if (nearest < 0 || Mathf.Abs(_positions[index] - x) < Mathf.Abs(_positions[nearest] - x)) nearest = index;
            if (nearest >= 0) _indices[nearest] = battery;
        }
        // Stored so that Refresh can tell when the bar needs to be read again.
        _childCount = ui.transform.childCount; _slotCount = count;
    }

    private void SetPadding(InventoryUI ui, float value)
    {
        // An unchanged padding returns early, which keeps the game's cached bindings intact.
        if (Mathf.Approximately(_padding(ui), value)) return;
        _padding(ui) = value;
        // Setting the same bindings again would return early without moving native buttons.
        var previous = _previous(ui);
        if (previous != null) Array.Clear(previous, 0, previous.Length);
    }

    /// <summary>
    /// Takes an offset back only while the spot still shows base plus own shift within 0.01; if the
    /// game has changed the offset since, it is left alone. All records are zeroed either way.
    /// </summary>
    internal void RestoreOffsets()
    {
        for (var index = 0; index < _spots.Length; index++)
        {
            var spot = _spots[index];
            if (spot != null && _ownOffsets[index] != 0f &&
                Mathf.Abs(_offset(spot) - (_baseOffsets[index] + _ownOffsets[index])) < 0.01f)
                _setOffset(spot, _baseOffsets[index]);
            _ownOffsets[index] = 0f;
        }
        for (var index = 0; index < _batteries.Length; index++)
        {
            if (_batteries[index] != null && _batteryOffsets[index] != Vector3.zero)
                _batteries[index].transform.localPosition -= _batteryOffsets[index];
            _batteryOffsets[index] = Vector3.zero;
        }
    }

    /// <summary>
    /// Returns the current bar to its own offsets and padding and removes the highlight. A later
    /// Refresh builds a new highlight.
    /// </summary>
    public void Dispose()
    {
        RestoreOffsets();
        if (_ui != null) SetPadding(_ui, _nativePadding);
        if (_highlight != null) UnityEngine.Object.Destroy(_highlight.gameObject);
        _highlight = null; _highlightRect = null;
    }
}
internal static class InventoryCapacity
{
    /// <summary>
    /// Three slots is the base. With the upgrade plug-in loaded and the option on, the upgrade
    /// level is added after clamping it to the range 0 to 6, giving at most nine. Level 2 gives 5,
    /// level 10 gives 9 and level −1 gives 3.
    /// </summary>
    internal static int Limit(bool slrDetected, bool inventoryUpgradeEnabled, int upgradeLevel)
    {
        if (!(slrDetected && inventoryUpgradeEnabled)) return 3;
        return 3 + Math.Min(6, Math.Max(0, upgradeLevel));
    }
}
/// <summary>
/// Turns input into store and draw requests that run one at a time. Storing waits for the held item
/// _source to be stored and settled, then may draw _target from _targetSlot. Drawing waits until
/// the hand holds _target and is ready again. Each phase is abandoned after Timeout.
/// </summary>
internal sealed class InventoryCommands
{
    private enum Phase { Idle, Storing, Drawing }
    private Phase _phase;
    /// <summary>
    /// Pending cycle steps of +1 or −1, capped at 16 in Tick.
    /// </summary>
    private readonly Queue<int> _steps = new();
    /// <summary>
    /// The inventory object last seen; when it changes, all state is reset.
    /// </summary>
    private object? _identity;
    private bool _putAway;
    private int _dropItem;
    private int _putAwayItem;
    /// <summary>
    /// _lastItem is the remembered item id and _cursor its slot. _observedHeld is the hand's item
    /// at the last observation, used to detect changes.
    /// </summary>
    private int _source, _target, _lastItem, _cursor = -1, _observedHeld;
    private int _directSlot = -1, _targetSlot = -1;
    /// <summary>
    /// _deadline limits the current phase, and _queuedUntil limits how long pending input waits.
    /// </summary>
    private float _deadline, _queuedUntil;

    /// <summary>
    /// Measured in Time.time seconds. Phases and queued put-away or drop requests expire after
    /// Timeout; cycle steps and direct slot choices expire after twice that.
    /// </summary>
    public float Timeout = 2f;
    /// <summary>
    /// Slot the hotbar centers and highlights, or −1 for none.
    /// </summary>
    public int MainSlot { get; private set; } = -1;
    /// <summary>
    /// The plug-in logs this value whenever it changes.
    /// </summary>
    public string? LastResult { get; private set; }

    /// <summary>
    /// Drops all pending work and returns to Idle, but keeps the remembered item, cursor and
    /// MainSlot.
    /// </summary>
    public void Cancel()
    {
        _steps.Clear(); _putAway = false; _phase = Phase.Idle;
        _source = _target = _dropItem = _putAwayItem = 0; _targetSlot = _directSlot = -1;
    }
    /// <summary>
    /// The slot index is zero-based and is not checked here; Direct checks that it is available
    /// when it runs.
    /// </summary>
    public void SelectSlot(int slot, float now)
    {
        StopCycling();
        _directSlot = slot; _queuedUntil = now + Timeout * 2f;
    }
    /// <summary>Manual selection overrides a pending cycle.</summary>
    public void StopCycling()
    {
        _steps.Clear(); _putAway = false; _dropItem = _putAwayItem = 0; _directSlot = -1;
        // Clearing _target during Storing lets the current store finish without drawing anything
        // afterwards.
        if (_phase == Phase.Storing) _target = 0;
    }

    /// <summary>
    /// Called once per frame. It resets on a new inventory, applies restricted browsing, takes new
    /// input (drop over put-away over a cycle step), checks the phase deadline, finishes the
    /// current phase, expires stale input, and then starts at most one pending action.
    /// </summary>
    public void Tick(IInventoryView view, float now, int direction, bool putAway,
        int dropItem = 0, int putAwayItem = 0)
    {
        if (_identity != view.Identity) { Cancel(); _cursor = MainSlot = -1; _lastItem = _observedHeld = 0; _identity = view.Identity; }
        if (!view.CanBrowse) { Cancel(); return; }
        // A pure direction press, with no put-away or drop in the same call.
        var browsing = direction != 0 && !putAway && dropItem == 0;
        if (!view.CanAct || view.BrowsingGrip && browsing)
        {
            Cancel();
            ObserveSelection(view);
            EnsureReadySelection(view);
            // When actions are unavailable, cycling only moves the selection,
            // never the held item.
            if (browsing)
                Browse(view, SlotPolicy.Next(view, _cursor, Math.Sign(direction), -1));
            return;
        }
        ObserveSelection(view);
        EnsureReadySelection(view);

        if (dropItem != 0)
        {
            // A drop replaces any other pending input.
            _steps.Clear(); _putAway = false; _putAwayItem = 0; _dropItem = dropItem;
            _directSlot = -1; if (_phase == Phase.Storing) _target = 0; _queuedUntil = now + Timeout;
        }
        else if (putAway)
        {
            // The expected item defaults to what is held now, so the put-away is cancelled if the
            // hand changes before it runs.
            _steps.Clear(); _putAway = true; _putAwayItem = putAwayItem != 0 ? putAwayItem : view.Held; _dropItem = 0; _directSlot = -1;
            if (_phase == Phase.Storing) _target = 0; _queuedUntil = now + Timeout;
        }
        else if (direction != 0 && _steps.Count < 16) { _steps.Enqueue(Math.Sign(direction)); _queuedUntil = now + Timeout * 2f; }
        if (_phase != Phase.Idle && now > _deadline)
        {
            LastResult = "Timed out waiting for the game's inventory animation";
            Cancel(); return;
        }
        if (_phase == Phase.Storing)
        {
            // Waits until the stored item is settled and has left the hand.
            if (!view.StoredAndSettled(_source) || view.Held == _source) return;
            if (view.Held != 0)
            {
                LastResult = "Manual item change interrupted cycling";
                Cancel(); return;
            }
            // Resolve the draw slot once storing completes, so items moved
            // during the animation are still found.
            if (_target != 0 && !_putAway && _dropItem == 0)
            {
                var draw = _targetSlot;
                // If the planned slot still holds the target, wait for it to settle; otherwise
                // find the item wherever it is ready.
                if (view.Available(draw) && view.ItemAt(draw) == _target)
                { if (!view.StoredAndSettled(_target)) return; }
                else draw = SlotPolicy.Ready(view, _target, _targetSlot);
                _phase = Phase.Idle;
                if (draw >= 0) StartDraw(view, now, draw);
                else LastResult = "No inventory item is ready after storing";
                return;
            }
            // A plain store ends here and falls through, so pending input can run on the same
            // frame.
            _phase = Phase.Idle;
        }
        if (_phase == Phase.Drawing)
        {
            // Drawing ends once the hand holds the target and is ready.
            if (view.Held != _target || view.HeldBusy) return;
            _phase = Phase.Idle;
        }
        if (now > _queuedUntil) { _steps.Clear(); _putAway = false; _dropItem = 0; _directSlot = -1; }
        if (view.HeldBusy) return;
        EnsureReadySelection(view);

        // Runs only while the hand still holds the item captured when drop was pressed.
        if (_dropItem != 0)
        {
            var expected = _dropItem; _dropItem = 0;
            if (view.Held != expected) { LastResult = "Held item changed; drop cancelled"; return; }
            LastResult = view.DropHeld(expected) ? "Dropped held item; removed from hotbar" : "Game rejected drop request";
            return;
        }
        if (_putAway)
        {
            _putAway = false;
            if (_putAwayItem != 0 && view.Held != _putAwayItem) { LastResult = "Held item changed; storage cancelled"; return; }
            // Reached only when put-away was pressed with an empty hand, because otherwise the
            // expected item differs from an empty hand. The remembered or preferred ready item is
            // then drawn back out.
            if (view.Held == 0)
            {
                var restore = SlotPolicy.Ready(view, _lastItem, _cursor);
                if (restore >= 0) StartDraw(view, now, restore);
                else LastResult = "No inventory item is ready yet";
                return;
            }
            if (!view.CanStoreHeld) { LastResult = "Held object cannot go in inventory"; return; }
            var first = SlotPolicy.FirstFree(view);
            if (first < 0) { LastResult = "Inventory full; held item kept in hand"; return; }
            StartStore(view, now, first, -1);
            return;
        }
        if (_directSlot >= 0)
        {
            Direct(view, now);
            return;
        }
        // One queued step is taken per call.
        if (_steps.Count == 0) return;
        var step = _steps.Dequeue();
        // The held item's origin slot counts as a cycle stop even when empty, so cycling can
        // return the item to its place.
        var origin = view.Held != 0 && view.CanStoreHeld && view.Available(view.HeldOrigin)
            ? view.HeldOrigin : -1;
        var target = SlotPolicy.Next(view, _cursor, step, origin);
        if (target < 0) { LastResult = "No occupied slots"; return; }
        if (view.Held != 0)
        {
            // The only stop is the empty origin itself, so there is nothing to draw.
            if (target == origin && view.ItemAt(target) == 0)
            {
                LastResult = "Already holding the selected item";
                return;
            }
            // Any other target is handled as a direct choice: store the held item, then draw the
            // target.
            _directSlot = target;
            Direct(view, now);
        }
        else Browse(view, target);
    }
    /// <summary>
    /// The message shows the slot number starting from 1.
    /// </summary>
    private void Browse(IInventoryView view, int slot)
    {
        if (slot < 0) { LastResult = "No occupied slots"; return; }
        _lastItem = view.ItemAt(slot);
        _cursor = MainSlot = slot;
        LastResult = "Ready slot " + (slot + 1) + "; selection only";
    }
    /// <summary>
    /// Keeps _directSlot set and waits while the chosen slot's item is still settling; Tick's
    /// expiry clears it if that takes too long.
    /// </summary>
    private void Direct(IInventoryView view, float now)
    {
        var slot = _directSlot;
        var occupant = view.ItemAt(slot);
        if (occupant != 0 && !view.StoredAndSettled(occupant)) return;
        _directSlot = -1;
        if (!view.Available(slot)) { LastResult = "Slot is no longer available"; return; }
        if (view.Held == 0)
        {
            if (occupant != 0) StartDraw(view, now, slot);
            return;
        }
        if (!view.CanStoreHeld)
        {
            LastResult = "Held object cannot go in inventory; kept in hand";
            return;
        }
        // An empty chosen slot simply receives the held item.
        if (occupant == 0) { StartStore(view, now, slot, -1); return; }
        // The held item goes back to its origin slot when that is empty, otherwise
        // to the first free slot; the selected slot is drawn afterwards.
        var origin = view.HeldOrigin;
        var target = origin >= 0 && view.Available(origin) && view.ItemAt(origin) == 0
            ? origin : SlotPolicy.FirstFree(view);
        if (target < 0) { LastResult = "Inventory full; held item kept in hand"; return; }
        StartStore(view, now, target, slot);
    }

    /// <summary>
    /// First available slot holding the remembered item, or −1.
    /// </summary>
    private int RememberedSlot(IInventoryView view)
    {
        if (_lastItem != 0)
            for (var index = 0; index < view.Count; index++)
                if (view.Available(index) && view.ItemAt(index) == _lastItem) return index;
        return -1;
    }

    /// <summary>
    /// Keeps the remembered item and cursor in step with the hand and the slots. MainSlot is set
    /// only when the cursor is valid and either the remembered item sits in a slot or the hand
    /// holds it as a storable item.
    /// </summary>
    private void ObserveSelection(IInventoryView view)
    {
        if (view.Held != _observedHeld)
        {
            _observedHeld = view.Held;
            // Only a storable held item becomes the remembered selection.
            if (view.Held != 0 && view.CanStoreHeld) { _lastItem = view.Held; _cursor = -1; }
        }
        // A held remembered item is placed at its origin slot, unless a stored copy is found
        // below.
        if (_lastItem == view.Held && view.Held != 0 && view.CanStoreHeld && view.Available(view.HeldOrigin))
            _cursor = view.HeldOrigin;
        var remembered = RememberedSlot(view);
        if (remembered >= 0) _cursor = remembered;
        MainSlot = view.Available(_cursor) && (remembered >= 0 ||
            (view.Held == _lastItem && view.CanStoreHeld)) ? _cursor : -1;
    }

    /// <summary>
    /// Acts only when Idle and the hand is ready. It picks the remembered item, or else the
    /// preferred or first settled slot, or else the origin of a storable held item. MainSlot
    /// becomes −1 when none applies.
    /// </summary>
    private void EnsureReadySelection(IInventoryView view)
    {
        if (_phase != Phase.Idle || view.HeldBusy) return;
        // A remembered, storable carried object stays selected.
        if (view.Held != 0 && view.CanStoreHeld && _lastItem == view.Held) return;
        var target = SlotPolicy.Ready(view, _lastItem, _cursor);
        if (target >= 0) { _lastItem = view.ItemAt(target); _cursor = target; }
        else if (view.Held != 0 && view.CanStoreHeld && view.Available(view.HeldOrigin))
        { _lastItem = view.Held; _cursor = target = view.HeldOrigin; }
        MainSlot = target;
    }
    /// <summary>
    /// next is the slot to draw afterwards, or −1; its item is captured now and looked up again
    /// once storing ends. The cursor follows the remembered item into its new slot. A rejected
    /// request leaves the phase unchanged.
    /// </summary>
    private void StartStore(IInventoryView view, float now, int slot, int next)
    {
        var item = view.Held;
        var nextItem = next >= 0 ? view.ItemAt(next) : 0;
        if (!view.Store(slot)) { LastResult = "Game rejected storage request"; return; }
        _source = item; _targetSlot = next; _target = nextItem;
        if (_lastItem == item) _cursor = slot;
        _phase = Phase.Storing; _deadline = now + Timeout; LastResult = "Putting held item away";
    }
    /// <summary>
    /// The item is captured so that Drawing can tell when the hand holds it.
    /// </summary>
    private void StartDraw(IInventoryView view, float now, int slot)
    {
        var item = view.ItemAt(slot); if (item == 0 || !view.Draw(slot)) { LastResult = "Game rejected selection request"; return; }
        _target = item; _targetSlot = slot; _phase = Phase.Drawing; _deadline = now + Timeout;
        LastResult = "Selecting occupied slot " + (slot + 1);
    }
}
[BepInPlugin(Guid, Name, Version)]
public sealed class InventoryControlsPlugin : BaseUnityPlugin
{
    /// <summary>
    /// Guid, Name and Version are passed to the BepInPlugin attribute above.
    /// </summary>
    internal const string Guid = "inventorycontrols", Name = "Inventory Controls", Version = "1.0.0";
    // The inventory-upgrade plug-in, whose upgrade levels add slots beyond the first three.
    internal const string UpgradeGuid = "inventoryupgrade";
    internal readonly InventoryCommands Commands = new();
    internal readonly GameInventoryView View = new();
    private ActionBinding _next = null!, _previous = null!, _putAway = null!, _drop = null!;
    private ActionBinding[] _slots = Array.Empty<ActionBinding>();
    private ConfigEntry<bool> _upgrade = null!;
    private string? _logged;
    private HotbarPresentation _presentation = null!;

    /// <summary>
    /// Each action gets its own config section. Slot keys default to the digits 1 to 9, since
    /// KeyCode.Alpha0 + n gives Alpha1 through Alpha9, and they pass zero-based slot indices.
    /// </summary>
    private void Awake()
    {
        _next = new ActionBinding(Config, "Next item", KeyCode.X, ControllerButton.DpadRight);
        _previous = new ActionBinding(Config, "Previous item", KeyCode.Z, ControllerButton.DpadLeft);
        _putAway = new ActionBinding(Config, "Put away", KeyCode.H, ControllerButton.DpadDown);
        _drop = new ActionBinding(Config, "Drop item", KeyCode.G, ControllerButton.DpadUp);
        _slots = Enumerable.Range(1, 9).Select(n => new ActionBinding(Config, "Slot " + n, KeyCode.Alpha0 + n, ControllerButton.None)).ToArray();
        _upgrade = Config.Bind("Inventory", "Inventory upgrade", true, "Offer the slots that the inventory upgrade plug-in adds, when it is loaded.");
        _presentation = new HotbarPresentation(Config);
    }

    /// <summary>
    /// Returns the hotbar to the game's own layout when the plug-in is removed.
    /// </summary>
    private void OnDestroy() => _presentation.Dispose();

    private void Update()
    {
        if (Inventory.instance == null) return;
        // Recomputed every frame, so changes to the option or the upgrade level take effect at
        // once.
        View.Limit = InventoryCapacity.Limit(Chainloader.PluginInfos.ContainsKey(UpgradeGuid), _upgrade.Value, Player.local.inventoryUpgrade);
        for (var slot = 0; slot < _slots.Length; slot++)
            if (_slots[slot].Pressed()) Commands.SelectSlot(slot, Time.time);
        // Next wins over previous when both fire.
        var direction = _next.Pressed() ? 1 : _previous.Pressed() ? -1 : 0;
        // Drop passes the held item's id, so it is cancelled if the hand changes first; with an
        // empty hand the id is 0 and nothing is queued.
        Commands.Tick(View, Time.time, direction, _putAway.Pressed(), _drop.Pressed() ? View.Held : 0);
        if (Commands.LastResult != _logged) Logger.LogInfo(_logged = Commands.LastResult);
        if (InventoryUI.instance != null) _presentation.Refresh(InventoryUI.instance, View, Commands.MainSlot);
    }
}
/// <summary>The game's local inventory, hand and menu state as InventoryCommands sees them.</summary>
internal sealed class GameInventoryView : IInventoryView
{
    // How many of the game's slots are offered; the plug-in sets it from InventoryCapacity.
    internal int Limit = 3;
    /// <summary>
    /// The inventory object itself, so a new instance resets InventoryCommands.
    /// </summary>
    public object? Identity => Inventory.instance;
    public bool CanBrowse => Inventory.instance != null && InventoryUI.instance != null;
    /// <summary>
    /// No store, draw or drop is started while a menu is open.
    /// </summary>
    public bool CanAct => !Player.local.menuOpen;
    public bool BrowsingGrip => Player.local.grabbing && Player.local.held != 0;
    public int Held => Player.local.held;
    /// <summary>
    /// The hand counts as busy until the player's held-ready time.
    /// </summary>
    public bool HeldBusy => Time.time < Player.local.heldReadyAt;
    public int HeldOrigin => Player.local.heldOrigin;
    public bool CanStoreHeld => Player.local.held != 0 && Player.local.heldIsItem;
    /// <summary>
    /// Slots past Limit are hidden from InventoryCommands and the hotbar.
    /// </summary>
    public int Count => Math.Min(Inventory.instance?.items.Length ?? 0, Limit);
    public bool Available(int slot) => slot >= 0 && slot < Count;
    /// <summary>
    /// Slots that are not available read as empty.
    /// </summary>
    public int ItemAt(int slot) => Available(slot) ? Inventory.instance!.items[slot] : 0;
    public bool StoredAndSettled(int item) => Inventory.instance?.Settled(item) == true;
    public bool Store(int slot) => Available(slot) && Inventory.instance!.Store(slot);
    public bool Draw(int slot) => Available(slot) && Inventory.instance!.Draw(slot);
    /// <summary>
    /// Drops only if the hand still holds the expected item.
    /// </summary>
    public bool DropHeld(int item) => item == Held && Inventory.instance!.Drop();
}
/// <summary>
/// Item ids are ints where 0 means empty or nothing held, and slots are zero-based indices below
/// Count.
/// </summary>
internal interface IInventoryView
{
    object? Identity { get; }
    bool CanBrowse { get; }
    bool CanAct { get; }
    bool BrowsingGrip { get; }
    int Held { get; }
    bool HeldBusy { get; }
    int HeldOrigin { get; }
    bool CanStoreHeld { get; }
    int Count { get; }
    bool Available(int slot);
    int ItemAt(int slot);
    bool StoredAndSettled(int item);
    bool Store(int slot);
    bool Draw(int slot);
    bool DropHeld(int item);
}
internal static class SlotPolicy
{
    internal static int Next(IInventoryView view, int cursor, int direction, int origin)
    {
        var count = view.Count;
        // Without a cursor the search starts at the first slot going forward and the last going
        // back; otherwise it wraps round to the cursor itself.
        var start = cursor >= 0 ? cursor : direction > 0 ? -1 : count;
        for (var step = 1; step <= count; step++)
        {
            // The double modulo keeps negative values in range: with count 5 and cursor 0,
            // stepping back gives ((−1 % 5) + 5) % 5 = 4. With count 0 the loop does not run and
            // −1 is returned.
            var slot = ((start + direction * step) % count + count) % count;
            if (view.Available(slot) && (view.ItemAt(slot) != 0 || slot == origin)) return slot;
        }
        return -1;
    }
    internal static int Ready(IInventoryView view, int item, int preferred)
    {
        // A stored item is ready only in its own slot, once settled.
        for (var slot = 0; item != 0 && slot < view.Count; slot++)
            if (view.Available(slot) && view.ItemAt(slot) == item) return view.StoredAndSettled(item) ? slot : -1;
        // When the item is not in any slot, the preferred slot is used if it is settled, then the
        // first settled slot.
        if (Settled(view, preferred)) return preferred;
        for (var slot = 0; slot < view.Count; slot++)
            if (Settled(view, slot)) return slot;
        return -1;
    }
    /// <summary>
    /// Lowest available empty slot, or −1 when the inventory is full.
    /// </summary>
    internal static int FirstFree(IInventoryView view)
    {
        for (var slot = 0; slot < view.Count; slot++)
            if (view.Available(slot) && view.ItemAt(slot) == 0) return slot;
        return -1;
    }
    /// <summary>
    /// An available slot whose item is non-zero and settled.
    /// </summary>
    private static bool Settled(IInventoryView view, int slot)
        => view.Available(slot) && view.ItemAt(slot) is var item and not 0 && view.StoredAndSettled(item);
}

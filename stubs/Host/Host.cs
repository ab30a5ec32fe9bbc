// Stand-in host: does what BepInEx and the engine would for the plug-in, and no more. It loads the
// plug-in as BepInEx does, then runs a frame for each line of the script on standard input and
// prints what the plug-in logs and, after each frame that changed it, the hotbar. The README lists
// the script's words.
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using InventoryControls;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

public static class Host
{
    public const float FrameTime = 0.1f;

    public static void Main() => Run(Console.In, Console.Out);

    public static void Run(TextReader script, TextWriter output)
    {
        MonoBehaviour.all.Clear();
        Chainloader.PluginInfos.Clear();
        ManualLogSource.Output = output;
        Time.time = 0;
        (Keyboard.current, Mouse.current, Gamepad.current) = (new Keyboard(), new Mouse(), null);
        (Player.local, Inventory.instance, InventoryUI.instance) = (new Player(), null, null);
        Level.Start(3);
        // As BepInEx does: the class with [BepInPlugin] in the plug-in's assembly, recorded by its
        // GUID and added to a GameObject, so that its Awake runs.
        var type = typeof(IInventoryView).Assembly.GetTypes().Single(type => type.IsDefined(typeof(BepInPlugin)));
        var metadata = type.GetCustomAttribute<BepInPlugin>()!;
        Chainloader.PluginInfos[metadata.GUID] = new PluginInfo();
        var plugin = (InventoryControlsPlugin)new GameObject(metadata.Name).AddComponent(type);
        var shown = "";
        for (string? line; (line = script.ReadLine()) != null;)
        {
            var held = new List<ButtonControl>();
            var (frames, scroll) = (1, 0f);
            Player.local.grabbing = false;
            foreach (var word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                var value = word.Substring(word.IndexOf(':') + 1);
                switch (word.Split(':')[0])
                {
                    case "wait": frames = int.Parse(value); break;
                    case "spots": Level.Start(int.Parse(value)); break;
                    case "level": Level.Start(Inventory.instance!.items.Length); break;
                    case "slot": Inventory.instance!.items[int.Parse(value.Split('=')[0]) - 1] = int.Parse(value.Split('=')[1]); break;
                    // The hand takes an item, or another object, with the same short animation as a draw.
                    case "hand" or "object":
                        (Player.local.held, Player.local.heldIsItem, Player.local.heldOrigin) = (int.Parse(value), word[0] == 'h', -1);
                        Player.local.heldReadyAt = Time.time + Inventory.AnimationTime;
                        break;
                    case "grab": Player.local.grabbing = true; break;
                    case "menu": Player.local.menuOpen = value == "on"; break;
                    case "upgrade": Player.local.inventoryUpgrade = int.Parse(value); break;
                    case "battery": InventoryUI.instance!.AddBattery(int.Parse(value) - 1); break;
                    case "destroy": UnityEngine.Object.Destroy(plugin.gameObject); break;
                    case "plugin": Chainloader.PluginInfos[value] = new PluginInfo(); break;
                    case "wheel": scroll = value == "up" ? 1 : -1; break;
                    case "pad": held.Add((Gamepad.current ??= new Gamepad()).Button(value)); break;
                    default: held.Add(KeyButton(word)); break;
                }
            }
            for (var frame = 0; frame < frames; frame++)
            {
                Time.time += FrameTime;
                foreach (var device in new InputDevice?[] { Keyboard.current, Mouse.current, Gamepad.current })
                    foreach (var button in device?.buttons.Values ?? Enumerable.Empty<ButtonControl>()) button.Update(held.Contains(button));
                Mouse.current.scroll.value = new Vector2(0, frame == 0 ? scroll : 0);
                foreach (var behaviour in MonoBehaviour.all.ToArray())
                    if (behaviour.enabled && MonoBehaviour.all.Contains(behaviour)) behaviour.SendMessage("Update");
                var spots = InventoryUI.instance!.GetComponentsInChildren<InventorySpot>();
                var highlight = InventoryUI.instance.GetComponentsInChildren<HotbarHighlight>().FirstOrDefault();
                var hotbar = $"slots={string.Join(",", Enumerable.Range(0, plugin.View.Count).Select(plugin.View.ItemAt))} " +
                    $"hand={Player.local.held} selected={(plugin.Commands.MainSlot < 0 ? "none" : plugin.Commands.MainSlot + 1)} " +
                    $"x={string.Join(",", spots.Take(plugin.View.Count).Select(spot => spot.transform.localPosition.x))} " +
                    $"batteries={string.Join(",", InventoryUI.instance!.GetComponentsInChildren<InventoryBattery>().Select(battery => battery.transform.localPosition.x))} " +
                    $"highlight={(highlight is { enabled: true } ? $"{highlight.rectTransform.localPosition.x}/{highlight.rectTransform.sizeDelta.x}/{highlight.Thickness}" : "none")}";
                if (hotbar != shown) output.WriteLine(shown = hotbar);
            }
        }
    }

    /// <summary>The button of a KeyCode name: Mouse0 to Mouse4, or the Input System key.</summary>
    private static ButtonControl KeyButton(string code)
    {
        if (code.StartsWith("Mouse")) return Mouse.current!.Button(new[] { "leftButton", "rightButton", "middleButton", "backButton", "forwardButton" }[code[5] - '0']);
        var name = code.StartsWith("Alpha") ? "Digit" + code[5..] : code.StartsWith("Keypad") ? "Numpad" + code[6..]
            : code == "Return" ? "Enter" : code.Replace("Control", "Ctrl").Replace("Command", "Meta").Replace("Windows", "Meta");
        return Keyboard.current![Enum.Parse<Key>(name)];
    }
}

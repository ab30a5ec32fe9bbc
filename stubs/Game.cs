// Stand-in for the game: the local player's hand and inventory with the game's rules, levels, and
// the inventory bar (InventoryUI with its InventorySpot buttons and InventoryBattery indicators)
// with the private members that the plug-in reads. Not the game; it plays by the rules that the
// plug-in expects of it.
using System;
using System.Linq;
using UnityEngine;

public sealed class InventorySpot : MonoBehaviour
{
    internal float layoutOffsetX;

    private void LayoutOffsetSet(float offset)
    {
        transform.localPosition += new Vector3(offset - layoutOffsetX, 0);
        layoutOffsetX = offset;
    }
}

public sealed class InventoryBattery : MonoBehaviour
{
    internal int spotIndex;
}

public sealed class InventoryUI : MonoBehaviour
{
    public static InventoryUI? instance;
    internal InventorySpot[] inventorySpots = Array.Empty<InventorySpot>();
    private float[] slotPositionsX = Array.Empty<float>();
    private float slotCenterX;
    private float buttonPadding = 10f;
    private string[] previousBindings = Array.Empty<string>();

    /// <summary>Centres the spots on slotCenterX, two paddings apart, each shifted by its offset.</summary>
    internal void LayoutSetup()
    {
        var widths = inventorySpots.Select(spot => ((RectTransform)spot.transform).rect.width).ToArray();
        slotPositionsX = new float[widths.Length];
        var left = slotCenterX - (widths.Sum() + 2 * buttonPadding * (widths.Length - 1)) / 2;
        for (var index = 0; index < widths.Length; index++)
        {
            slotPositionsX[index] = left + widths[index] / 2;
            left += widths[index] + 2 * buttonPadding;
            var spot = inventorySpots[index];
            spot.transform.localPosition = new Vector3(slotPositionsX[index] + spot.layoutOffsetX, spot.transform.localPosition.y);
        }
        foreach (var battery in GetComponentsInChildren<InventoryBattery>())
            battery.transform.localPosition = new Vector3(inventorySpots[battery.spotIndex].transform.localPosition.x, -40);
    }

    /// <summary>Shows a battery indicator beside a spot.</summary>
    public void AddBattery(int spot)
    {
        var battery = new GameObject("Battery").AddComponent<InventoryBattery>();
        battery.spotIndex = spot;
        battery.transform.SetParent(transform);
        LayoutSetup();
    }

    private void Update()
    {
        // The bar and its buttons are laid out anew only when the bindings that the buttons show
        // differ from the last ones drawn.
        var bindings = inventorySpots.Select((_, index) => "Alpha" + (index + 1)).ToArray();
        if (bindings.SequenceEqual(previousBindings)) return;
        previousBindings = bindings;
        LayoutSetup();
    }
}

/// <summary>The local player: the hand, the grab input, an open menu and the inventory upgrade.</summary>
public sealed class Player
{
    public static Player local = new();
    /// <summary>The held object's id, 0 for none; only an item fits in a slot.</summary>
    public int held, heldOrigin = -1;
    public bool heldIsItem, grabbing, menuOpen;
    public float heldReadyAt;
    public int inventoryUpgrade;
}

/// <summary>The local inventory: one item a slot. Each level brings a new one.</summary>
public sealed class Inventory
{
    public const float AnimationTime = 0.3f;
    public static Inventory? instance;
    public readonly int[] items;
    private readonly float[] _settledAt;

    public Inventory(int slots)
    {
        items = new int[slots];
        _settledAt = new float[slots];
    }

    public bool Settled(int item) => item != 0 && Array.IndexOf(items, item) is var slot and >= 0 && Time.time >= _settledAt[slot];

    public bool Store(int slot)
    {
        var player = Player.local;
        if (player.menuOpen || !player.heldIsItem || player.held == 0 || items[slot] != 0) return false;
        items[slot] = player.held;
        _settledAt[slot] = Time.time + AnimationTime;
        player.held = 0;
        player.heldOrigin = -1;
        return true;
    }

    public bool Draw(int slot)
    {
        var player = Player.local;
        if (player.menuOpen || player.held != 0 || items[slot] == 0) return false;
        (player.held, player.heldIsItem, player.heldOrigin) = (items[slot], true, slot);
        player.heldReadyAt = Time.time + AnimationTime;
        items[slot] = 0;
        return true;
    }

    /// <summary>Drops the held object; a dropped item leaves the hotbar.</summary>
    public bool Drop()
    {
        var player = Player.local;
        if (player.menuOpen || player.held == 0) return false;
        player.held = 0;
        player.heldOrigin = -1;
        return true;
    }
}

public static class Level
{
    /// <summary>Starts a new level with that many spots: a new inventory with the old items that
    /// fit, and a new inventory bar.</summary>
    public static void Start(int spots)
    {
        var inventory = new Inventory(spots);
        if (Inventory.instance != null) Array.Copy(Inventory.instance.items, inventory.items, Math.Min(spots, Inventory.instance.items.Length));
        Inventory.instance = inventory;
        if (InventoryUI.instance != null) UnityEngine.Object.Destroy(InventoryUI.instance.gameObject);
        InventoryUI.instance = new GameObject("Inventory").AddComponent<InventoryUI>();
        InventoryUI.instance.inventorySpots = Enumerable.Range(0, spots).Select(_ =>
        {
            var spot = new GameObject("Spot").AddComponent<InventorySpot>();
            spot.transform.SetParent(InventoryUI.instance.transform);
            ((RectTransform)spot.transform).sizeDelta = new Vector2(60, 60);
            return spot;
        }).ToArray();
        InventoryUI.instance.LayoutSetup();
    }
}

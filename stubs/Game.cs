// Stand-in for the game: its inventory bar (InventoryUI with its InventorySpot buttons and
// InventoryBattery indicators) with the private members that the plug-in reads. Not the game; it
// lays the bar out the way the plug-in expects the game to.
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

public sealed class InventoryBattery : MonoBehaviour { }

public sealed class InventoryUI : MonoBehaviour
{
    private InventorySpot[] inventorySpots = Array.Empty<InventorySpot>();
    private float[] slotPositionsX = Array.Empty<float>();
    private float slotCenterX;
    private float buttonPadding = 10f;
    private string[] previousBindings = Array.Empty<string>();

    /// <summary>Centres the spots on slotCenterX, two paddings apart, each shifted by its offset.</summary>
    private void LayoutSetup()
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
    }
}

/*
 * Drives the plug-in end to end through Host.Run. Each test writes a config file into a fresh
 * folder, feeds a newline-separated script of frames, and reads back the host's text output. Shows
 * then requires the expected strings to appear in the given order, which is how a test fixes a
 * sequence of events across frames. Dumps such as "slots=… hand=… selected=…" and "x=…" are
 * compared as plain text. A trailing space in an expected dump stops a shorter list from matching
 * the start of a longer one.
 */
using BepInEx;
using InventoryControls;
using UnityEngine;

// Each job runs through the plug-in as the host loads it, from a script of frames.
public class JobTests
{
    /// <summary>
    /// Each run gets a new temporary folder, so no test sees another's config file.
    /// Paths.ConfigPath must be set before Host.Run, because BaseUnityPlugin builds its config file
    /// path from it when the plug-in is created.
    /// </summary>
    private static string Run(string script, string config = "")
    {
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        // With the default empty text, every entry the plug-in binds takes its default value.
        File.WriteAllText(Path.Combine(Paths.ConfigPath, InventoryControlsPlugin.Guid + ".cfg"), config);
        var output = new StringWriter();
        Host.Run(new StringReader(script), output);
        return output.ToString();
    }

    private static void Shows(string output, params string[] lines)
    {
        var at = 0;
        // Each search starts at the previous match's index, so the strings must occur in the order
        // given. On failure the message prints the whole output.
        foreach (var line in lines)
            Assert.True((at = output.IndexOf(line, at, StringComparison.Ordinal)) >= 0, $"'{line}' not in order in:\n{output}");
    }

    [Fact]
    public void CycleWithEmptyHandsMovesTheSelectionAndPutAwayDraws()
        => Shows(Run("slot:1=11 slot:3=13\nX\n\nX\n\nZ\n\nH\nwait:5"), "Ready slot 3; selection only",
            "Ready slot 1; selection only", "Ready slot 3; selection only", "Selecting occupied slot 3", "slots=11,0,0 hand=13 selected=3");

    [Fact]
    public void CycleWithAnItemInHandStoresItAndDrawsTheNextButOnlySelectsInAMenuOrWhileGripping()
        => Shows(Run("slot:1=11 slot:2=12 slot:3=13\nH\nwait:5\nX\nwait:10\nmenu:on\nX\n\nmenu:off\nX grab\nwait:3"),
            "Putting held item away", "Selecting occupied slot 2", "slots=11,0,13 hand=12 selected=2",
            "Ready slot 3; selection only", "slots=11,0,13 hand=12 selected=3", "Ready slot 1; selection only", "hand=12 selected=1");

    [Fact]
    public void SlotKeyDrawsItsItemSwapsTheHeldOneBackAndAnEmptySlotTakesIt()
        => Shows(Run("slot:1=11 slot:3=13\nAlpha3\nwait:5\nAlpha1\nwait:10\nAlpha2\nwait:5"), "Selecting occupied slot 3",
            "slots=11,0,0 hand=13", "Putting held item away", "Selecting occupied slot 1", "slots=0,0,13 hand=11 selected=1",
            "Putting held item away", "slots=0,11,13 hand=0 selected=2");

    [Fact]
    public void PutAwayTogglesAndKeepsWhatCannotGoInTheInventory()
    {
        // H twice returns item 11 to slot 1, and a third H draws it again.
        Shows(Run("slot:1=11 slot:2=12\nH\nwait:5\nH\nwait:5\nH\nwait:5"), "Selecting occupied slot 1", "slots=0,12,0 hand=11",
            "Putting held item away", "slots=11,12,0 hand=0", "Selecting occupied slot 1", "slots=0,12,0 hand=11");
        // With three slots full, H keeps item 14 in hand. A held non-item object (object:7) is
        // refused with its own message.
        Shows(Run("slot:1=11 slot:2=12 slot:3=13 hand:14\nwait:5\nH\nwait:5\nobject:7\nwait:5\nH"),
            "Inventory full; held item kept in hand", "hand=7", "Held object cannot go in inventory");
    }

    [Fact]
    public void DropItemDropsTheHeldItem()
        => Shows(Run("slot:1=11\nH\nwait:5\nG\nwait:2"), "hand=11", "Dropped held item; removed from hotbar", "slots=0,0,0 hand=0");

    [Fact]
    public void BindingsComeFromTheConfigFile()
    {
        // Keys and the wheel are bound only through config text, so the frames show which inputs
        // now trigger each action.
        const string config = "[Bindings - Next item]\nKeyboard Modifier = LeftShift\n[Bindings - Previous item]\nMouse wheel = Up\n" +
            "[Bindings - Put away]\nController button = South\nController modifier = LeftShoulder\n[Bindings - Drop item]\nKeyboard or mouse = N + LeftControl";
        var output = Run("slot:1=11 slot:3=13\nX\n\nLeftShift\nLeftShift X\n\nwheel:up\n\npad:buttonSouth\n\npad:leftShoulder\n" +
            "pad:leftShoulder pad:buttonSouth\nwait:5\nLeftControl\nLeftControl N", config);
        // Splitting on the phrase gives 3 pieces, so exactly two "selection only" lines appear.
        // Plain X (without LeftShift) and LeftShift pressed alone must therefore not cycle.
        Assert.Equal(3, output.Split("; selection only").Length);
        Shows(output, "Ready slot 3; selection only", "Ready slot 1", "slots=0,0,13 hand=11", "Dropped held item");
        // Exactly one "Selecting" line: only the controller put-away with its modifier drew an
        // item.
        Assert.Equal(1, output.Split("Selecting").Length - 1);
    }

    [Fact]
    public void CapacityIsThreeSlotsUnlessTheUpgradePluginAddsItsLevel()
    {
        // The bar shows 3, then 7, then 9 slots, the counts InventoryCapacity.Limit gives for no
        // upgrade, level 4 and level 8.
        Shows(Run("spots:9\nplugin:inventoryupgrade upgrade:4\nupgrade:8"), "slots=0,0,0 ", "slots=0,0,0,0,0,0,0 ", "slots=0,0,0,0,0,0,0,0,0 ");
        // With the config entry off, the upgrade level is ignored and the bar never reaches four
        // slots.
        Assert.DoesNotContain("slots=0,0,0,0", Run("spots:9\nplugin:inventoryupgrade upgrade:4", "[Inventory]\nInventory upgrade = false"));
    }

    [Fact]
    public void SlotPolicyFindsTheNextReadyAndFreeSlots()
    {
        (Time.time, Player.local, Inventory.instance) = (0, new Player(), new Inventory(4));
        var view = new GameInventoryView { Limit = 4 };
        Inventory.instance.items[1] = 11;
        Inventory.instance.items[3] = 13;
        // Items sit in slots 1 and 3 of four. Stepping forward from nothing gives 1, backward
        // gives 3, forward from 1 gives 3, and forward from 3 wraps to 1. A last argument of 2
        // makes the answer 2 instead of 3.
        Assert.Equal(new[] { 1, 3, 3, 1, 2 }, new[] { SlotPolicy.Next(view, -1, 1, -1), SlotPolicy.Next(view, -1, -1, -1),
            SlotPolicy.Next(view, 1, 1, -1), SlotPolicy.Next(view, 3, 1, -1), SlotPolicy.Next(view, 1, 1, 2) });
        (Player.local.held, Player.local.heldIsItem) = (12, true);
        Inventory.instance.Store(0);
        // Item 12 is still settling: it is not ready, and without it the preferred or first settled slot is.
        Assert.Equal(new[] { -1, 3, 1, 2 }, new[] { SlotPolicy.Ready(view, 12, 3), SlotPolicy.Ready(view, 0, 3),
            SlotPolicy.Ready(view, 99, 0), SlotPolicy.FirstFree(view) });
        // FirstFree gave 2 above, so slots 0, 1 and 3 count as taken. Filling slot 2 leaves none,
        // hence -1.
        Inventory.instance.items[2] = 14;
        Assert.Equal(-1, SlotPolicy.FirstFree(view));
    }

    [Fact]
    public void PendingWorkEndsOnATimeoutAManualChangeAChangedHeldItemOrANewLevel()
    {
        // Each run ends pending work one way: a timeout, a manual hand change during cycling, a
        // changed held item before a drop, and a new level.
        Shows(Run("slot:1=11\nH\nhand:5\nwait:25"), "Timed out waiting for the game's inventory animation");
        Shows(Run("slot:1=11 slot:2=12\nH\nwait:5\nX\nhand:5\nwait:5"), "Putting held item away", "Manual item change interrupted cycling");
        Shows(Run("hand:11\nG\nhand:12\nwait:5"), "Held item changed; drop cancelled");
        var output = Run("slot:1=11 slot:2=12\nH\nwait:5\nX\nlevel\nwait:10");
        Shows(output, "Putting held item away");
        // After "level" the pending draw of slot 2 never happens, even after ten more frames.
        Assert.DoesNotContain("Selecting occupied slot 2", output);
    }

    [Fact]
    public void SelectedSlotTakesTheCentrePackedSlotsGatherRoundItAndBatteriesFollow()
    {
        // The selected slot sits at x=0 and the others at ±80. The battery of slot 1 follows its
        // slot, from 0 to 80 when X selects slot 3.
        Shows(Run("slot:1=11 slot:3=13 battery:1\nX"), "selected=1 x=0,80,-80 batteries=0 ", "selected=3 x=80,-80,0 batteries=80 ");
        // Slot 1 takes the centre, and slot 4, the other occupied one, sits beside it at 80. Empty
        // slots 2, 3 and 5 go to -80, 160 and -160.
        Shows(Run("plugin:inventoryupgrade upgrade:2 spots:5 slot:1=11 slot:4=14", "[Hotbar]\nPack occupied slots = true"), "x=0,-80,160,80,-160 ");
    }

    [Fact]
    public void WideBarGetsItsPaddingFitted()
        => Shows(Run("plugin:inventoryupgrade upgrade:6 spots:9"), "x=-300,-225,-150,-75,0,75,150,225,300 ");

    [Fact]
    public void HighlightSitsOnTheSelectedSlotWithTheConfiguredThicknessAndHidesWithoutOne()
        => Shows(Run("slot:3=13\n\nslot:3=0", "[Hotbar]\nHighlight thickness = 6"), "x=80,-80,0 batteries= highlight=0/60/6", "selected=none x=-80,0,80 batteries= highlight=none");

    [Fact]
    public void DestroyingThePluginPutsTheBarBack()
        => Shows(Run("plugin:inventoryupgrade upgrade:6 spots:9 slot:1=11 battery:1\n\ndestroy\n"), "x=0,75,150,225,300,-300,-225,-150,-75 batteries=0 highlight=0/60/4",
            "x=-320,-240,-160,-80,0,80,160,240,320 batteries=-320 highlight=none");
}

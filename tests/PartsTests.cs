/*
 * Checks the plug-in's parts directly, without the host: layout arithmetic in HotbarLayout,
 * InventoryCapacity.Limit, the HotbarHighlight mesh, and ActionBinding. ActionBinding is read
 * against a real config file in the temp folder. Input is faked by putting fresh stub devices in
 * Keyboard.current and Mouse.current and calling Update on every key's ButtonControl once per
 * simulated frame. These statics, like Paths.ConfigPath and MonoBehaviour.all, are shared between
 * tests, which is why the assembly attribute turns off parallel test runs.
 */
using BepInEx.Configuration;
using InventoryControls;
using UnityEngine;
using UnityEngine.InputSystem;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PartsTests
{
    [Fact]
    public void RankWrapsRoundTheMainSlot()
    {
        // With a second argument of 0 and a count of 4, slots 0 to 3 rank 1, 2, 3, 0. A second
        // argument of -1 leaves slot 2 at rank 2, and slot 4 lies outside the count, so it gives
        // -1.
        Assert.Equal(new[] { 1, 2, 3, 0 }, Enumerable.Range(0, 4).Select(slot => HotbarLayout.Rank(slot, 0, 4)));
        Assert.Equal(2, HotbarLayout.Rank(2, -1, 4));
        Assert.Equal(-1, HotbarLayout.Rank(4, 0, 4));
    }

    [Fact]
    public void PackedRanksGatherOccupiedSlotsRoundTheMainSlot()
    {
        var occupied = new bool[9];
        foreach (var slot in new[] { 1, 3, 4, 7 }) occupied[slot] = true;
        var ranks = new int[9];
        // PackedRanks fills the given array in place rather than returning one. The expected array
        // records the ranks for occupied slots 1, 3, 4 and 7 out of nine, with 3 as the main slot.
        HotbarLayout.PackedRanks(occupied, 9, 3, ranks);
        Assert.Equal(new[] { 1, 3, 2, 4, 5, 7, 8, 6, 0 }, ranks);
    }

    [Fact]
    public void FitPaddingSpreadsTheOverflowAndStopsAtZero()
    {
        // A padding of 20 shrinks to 13.75 for 760 across nine slots, stays 20 for 660, and never
        // goes below 0, even for a width far too large.
        Assert.Equal(13.75f, HotbarLayout.FitPadding(20, 760, 9));
        Assert.Equal(20f, HotbarLayout.FitPadding(20, 660, 9));
        Assert.Equal(0f, HotbarLayout.FitPadding(1, 2000, 9));
    }

    [Fact]
    public void CapacityNeedsTheUpgradePluginAndItsEntryAndClampsTheLevel()
    {
        // Both flags must be true to add the level: 3 + 4 = 7. Level 8 still gives 9, and a
        // negative level gives the base 3.
        Assert.Equal(3, InventoryCapacity.Limit(false, true, 4));
        Assert.Equal(3, InventoryCapacity.Limit(true, false, 4));
        Assert.Equal(7, InventoryCapacity.Limit(true, true, 4));
        Assert.Equal(9, InventoryCapacity.Limit(true, true, 8));
        Assert.Equal(3, InventoryCapacity.Limit(true, true, -2));
    }

    [Fact]
    public void HighlightThickerThanHalfASmallSlotDrawsNoCrossingOrEmptyQuads()
    {
        var highlight = new GameObject("highlight").AddComponent<HotbarHighlight>();
        highlight.rectTransform.sizeDelta = new Vector2(10, 10);
        // A thickness of 8 is more than half of the 10-unit size, so bands on opposite sides would
        // cross if drawn at full width.
        highlight.Thickness = 8;
        var mesh = highlight.Rebuild();
        // The halo and the border each keep their top and bottom bands; the inner line vanishes.
        Assert.Equal(16, mesh.vertices.Count);
        var quads = mesh.vertices.Chunk(4).ToArray();
        // Each quad's third corner must lie up and right of its first, so no quad is flipped or
        // has zero area.
        Assert.All(quads, quad => Assert.True(quad[2].x > quad[0].x && quad[2].y > quad[0].y));
        // Within the halo and within the border, the lower band's top must not rise above the
        // upper band's bottom.
        Assert.True(quads[0][1].y <= quads[1][0].y && quads[2][1].y <= quads[3][0].y);
    }

    private static string _path = "";
    private static ConfigFile _config = null!;

    /// <summary>
    /// The helper writes the saved lines under the drop item's section before the ConfigFile reads
    /// them. _path and _config are kept so a test can later read the file or bind its entries.
    /// </summary>
    private static ActionBinding Binding(string saved, KeyCode keyboard = KeyCode.G)
    {
        _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cfg");
        File.WriteAllText(_path, "[Bindings - Drop item]\n" + saved);
        Keyboard.current = new Keyboard();
        Mouse.current = new Mouse();
        _config = new ConfigFile(_path, true);
        return new ActionBinding(_config, "Drop item", keyboard, ControllerButton.None);
    }

    private static bool Frame(ActionBinding binding, params Key[] held)
    {
        // Skip(1) leaves out Key.None. Every key is updated each frame, so a key counts as pressed
        // only in the frame it goes down. For example, G held in two frames in a row is pressed in
        // the first only.
        foreach (var key in Enum.GetValues<Key>().Skip(1)) Keyboard.current![key].Update(held.Contains(key));
        return binding.Pressed();
    }

    [Fact]
    public void ModifierPressedAfterTheMainKeyDoesNotTrigger()
    {
        var binding = Binding("Keyboard Modifier = LeftShift");
        Assert.False(Frame(binding, Key.G));
        // Shift arrives while G is already down, so G does not go down in this frame and nothing
        // triggers.
        Assert.False(Frame(binding, Key.G, Key.LeftShift));
        Assert.False(Frame(binding, Key.LeftShift));
        // G was released in the previous frame, so it goes down now with the modifier already
        // held.
        Assert.True(Frame(binding, Key.LeftShift, Key.G));
    }

    [Theory]
    [InlineData(KeyCode.Alpha1, Key.Digit1)]
    [InlineData(KeyCode.Keypad5, Key.Numpad5)]
    [InlineData(KeyCode.Return, Key.Enter)]
    [InlineData(KeyCode.LeftControl, Key.LeftCtrl)]
    public void KeyCodesReachTheirInputSystemKeys(KeyCode code, Key key)
    {
        var binding = Binding("", code);
        Assert.True(Frame(binding, key));
    }

    [Fact]
    public void SavedLegacyShortcutSeedsTheSplitEntries()
    {
        var binding = Binding("Keyboard or mouse = H + LeftShift + LeftAlt");
        Assert.False(Frame(binding, Key.H, Key.LeftShift));
        // An empty frame releases every key, so H can go down again in the next frame.
        Frame(binding);
        Assert.True(Frame(binding, Key.H, Key.LeftShift, Key.LeftAlt));
        // The legacy value is split into separate entries and saved, the second modifier under its
        // own key.
        Assert.Contains("Keyboard Modifier 2 = LeftAlt", File.ReadAllText(_path));
    }

    [Fact]
    public void ChangedKeyboardEntryTakesEffectAtOnce()
    {
        var binding = Binding("");
        // Binding the same section and key returns the entry ActionBinding already holds. Setting
        // it saves the file and raises SettingChanged, so no new ActionBinding is needed.
        _config.Bind("Bindings - Drop item", "Keyboard / Mouse Key", KeyCode.G, "").Value = KeyCode.J;
        Assert.True(Frame(binding, Key.J));
    }

    [Fact]
    public void BoundWheelDirectionPulses()
    {
        // The keyboard key is None, so only the wheel can trigger. A positive y scroll is not
        // Down; a negative one is.
        var binding = Binding("Keyboard / Mouse Key = None\nMouse wheel = Down");
        Mouse.current!.scroll.value = new Vector2(0, 1);
        Assert.False(binding.Pressed());
        Mouse.current.scroll.value = new Vector2(0, -1);
        Assert.True(binding.Pressed());
    }
}

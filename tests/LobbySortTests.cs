/*
 * Checks that the LobbySort plug-in, once its Awake has patched the page, puts the page's rooms in
 * the order its settings ask for. Each test hands rooms to a new MenuPageServerList, which
 * shuffles them, then reads the private roomList or the shown page and compares it with a fixed
 * order. The settings are static, so a test may change them but Dispose sets them back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xunit;
using Plugin = LobbySort.LobbySort;

// One class, so the tests, which share the plug-in's static settings, do not run at once.
public class LobbySortTests : IDisposable
{
    /// <summary>
    /// A static constructor runs only once for the class, so Awake patches the page before the
    /// first test and is not called again.
    /// </summary>
    static LobbySortTests()
    {
        // As BepInEx and Unity do: create the plug-in and call its Awake, which patches the page.
        typeof(Plugin).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new Plugin(), null);
    }

    /// <summary>
    /// xUnit calls this after each test, so every test starts from alphabetical order, the normal
    /// direction and the modded keyword turned off.
    /// </summary>
    public void Dispose()
    {
        Plugin.SortByConfig.Value = Plugin.SortType.Alphabetical;
        Plugin.SortDirectionConfig.Value = Plugin.SortDirection.Normal;
        Plugin.ModdedKeywordConfig.Value = false;
    }

    // Hands the rooms to a new page as the network lobby does and reads the page's roomList.
    static List<string> RoomList(params (string, int, int)[] rooms)
    {
        var page = new MenuPageServerList();
        page.OnRoomListUpdate(rooms.ToList());
        // Both the field and its element type are private, so the list is read through IList and
        // reflection. OnRoomListUpdate shuffles it, so a fixed expected order shows that the sort
        // ran after the shuffle.
        IList roomList = (IList)typeof(MenuPageServerList)
            .GetField("roomList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
        return roomList.Cast<object>()
            .Select(room => (string)room.GetType().GetField("displayName").GetValue(room)).ToList();
    }

    [Fact]
    public void RoomListIsSortedByNameIgnoringCase()
    {
        // Case is ignored, so "alpha" comes before "Bravo" even though 'B' sorts before 'a' by
        // code. The empty name comes first.
        Assert.Equal(
            new[] { "", "alpha", "Bravo", "Charlie", "delta", "echo" },
            RoomList(("delta", 1, 4), ("Bravo", 1, 4), ("", 1, 4), ("alpha", 1, 4), ("echo", 1, 4), ("Charlie", 1, 4)));
    }

    [Fact]
    public void LobbySizePutsLargestFirstAndReversedSmallest()
    {
        var rooms = new[] { ("six", 1, 6), ("twelve", 1, 12), ("four", 1, 4), ("ten", 1, 10), ("eight", 1, 8) };
        Plugin.SortByConfig.Value = Plugin.SortType.LobbySize;
        Assert.Equal(new[] { "twelve", "ten", "eight", "six", "four" }, RoomList(rooms));

        Plugin.SortDirectionConfig.Value = Plugin.SortDirection.Reversed;
        Assert.Equal(new[] { "four", "six", "eight", "ten", "twelve" }, RoomList(rooms));
    }

    [Fact]
    public void FillPercentagePutsFullestFirstAndNoMaxPlayersAsEmpty()
    {
        Plugin.SortByConfig.Value = Plugin.SortType.LobbyFillPercentage;
        // Fill is players over max: 5/5 = 1, 3/4 = 0.75, 2/4 = 0.5 and 1/10 = 0.1. The room with a
        // max of 0 is expected last, as if it were empty.
        Assert.Equal(
            new[] { "full", "three quarters", "half", "tenth", "no max" },
            RoomList(("half", 2, 4), ("no max", 3, 0), ("tenth", 1, 10), ("full", 5, 5), ("three quarters", 3, 4)));
    }

    [Fact]
    public void KeywordLobbiesAreKeptApart()
    {
        var rooms = new[] { ("d", 1, 4), ("b [LATEJOINPLUS]", 1, 4), ("c [MODDED]", 1, 4), ("a [late join]", 1, 4) };
        // "[MODDED]" is expected first and both late join tags last, whatever their case. Reversed
        // flips the whole order, and the modded keyword setting moves the modded room to the end.
        Assert.Equal(new[] { "c [MODDED]", "d", "a [late join]", "b [LATEJOINPLUS]" }, RoomList(rooms));

        Plugin.SortDirectionConfig.Value = Plugin.SortDirection.Reversed;
        Assert.Equal(new[] { "b [LATEJOINPLUS]", "a [late join]", "d", "c [MODDED]" }, RoomList(rooms));

        Plugin.SortDirectionConfig.Value = Plugin.SortDirection.Normal;
        Plugin.ModdedKeywordConfig.Value = true;
        Assert.Equal(new[] { "d", "a [late join]", "b [LATEJOINPLUS]", "c [MODDED]" }, RoomList(rooms));
    }

    [Fact]
    public void UpdatePageSortsTheSearchResults()
    {
        var page = new MenuPageServerList();
        page.OnRoomListUpdate(new List<(string, int, int)>
        {
            ("red one", 1, 4), ("Red two", 2, 4), ("blue", 3, 4), ("red three", 1, 6),
            ("RED four", 2, 6), ("red five", 3, 6), ("red six", 1, 8),
        });
        page.SetSearch("red");

        // "blue" drops out of the search while every case of "red" stays. SetSearch shuffles its
        // results, yet they are expected in name order.
        Assert.Equal(
            new[] { "red five 3/6", "RED four 2/6", "red one 1/4", "red six 1/8", "red three 1/6", "Red two 2/4" },
            page.UpdatePage());
    }
}

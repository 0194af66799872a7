// Does the host's part: BepInEx and Unity load the plug-in, the network lobby hands the page its rooms,
// the search box takes the argument, and the page is shown.
using System;
using System.Collections.Generic;
using System.Reflection;

var plugin = new LobbySort.LobbySort();
// Awake is non-public, so it is called by reflection, as Unity would, and its patches apply before
// the page is created.
typeof(LobbySort.LobbySort).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);

var rooms = new List<(string, int, int)>();
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] parts = line.Split('|');
    // Each input line is "name|players|max"; fewer than three fields or a non-number throws.
    rooms.Add((parts[0], int.Parse(parts[1]), int.Parse(parts[2])));
}

var page = new MenuPageServerList();
page.OnRoomListUpdate(rooms);
if (args.Length > 0)
    page.SetSearch(args[0]);

foreach (string shown in page.UpdatePage())
    Console.WriteLine(shown);

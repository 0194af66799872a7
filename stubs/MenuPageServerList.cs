// Plain stand-in for R.E.P.O.'s server list page, which the game holds.
// LobbySort finds the room lists and the room fields by name, so these names are the game's.
using System;
using System.Collections.Generic;
using System.Linq;

public class MenuPageServerList
{
    private class ServerListRoom
    {
        public string displayName;
        public int playerCount;
        public int maxPlayers;
    }

    private List<ServerListRoom> roomList = new List<ServerListRoom>();
    private List<ServerListRoom> roomListSearched = new List<ServerListRoom>();
    private bool searching;
    private readonly Random random = new Random();

    // Called by the game's network lobby with the open rooms.
    public void OnRoomListUpdate(List<(string displayName, int playerCount, int maxPlayers)> rooms)
    {
        roomList.Clear();
        foreach (var room in rooms)
            roomList.Add(new ServerListRoom { displayName = room.displayName, playerCount = room.playerCount, maxPlayers = room.maxPlayers });
        Shuffle(roomList);
    }

    // The search box: shows the rooms whose name holds every term; an empty search shows all rooms again.
    public void SetSearch(string search)
    {
        string[] terms = search.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        searching = terms.Length > 0;
        roomListSearched.Clear();
        roomListSearched.AddRange(roomList.Where(room =>
            terms.All(term => room.displayName.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0)));
        Shuffle(roomListSearched);
    }

    // The page the user sees, a line a room.
    public List<string> UpdatePage()
    {
        return (searching ? roomListSearched : roomList)
            .ConvertAll(room => $"{room.displayName} {room.playerCount}/{room.maxPlayers}");
    }

    private void Shuffle(List<ServerListRoom> rooms)
    {
        for (int i = rooms.Count - 1; i > 0; i--)
        {
            int j = random.Next(i + 1);
            (rooms[i], rooms[j]) = (rooms[j], rooms[i]);
        }
    }
}

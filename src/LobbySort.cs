/*
 * Reorders the server-list page's lobby lists in place whenever the room list updates and before a
 * page is built. Awake binds the sort settings and applies the Harmony patches. Both patch methods
 * call SortLobbys, which reaches the roomList and roomListSearched fields by reflection and
 * bubble-sorts each one with CompareLobbys. That comparison puts null entries last, moves lobbies
 * whose names contain an enabled keyword tag to one end, then orders the rest by name, maximum
 * size or fill ratio. Settings are read from the static config entries on every comparison, so a
 * changed value applies at the next sort.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections;
using System.Reflection;

namespace LobbySort
{
    [BepInPlugin("QuaroRia.LobbySort", "Lobby Sort", "1.0.0")]
    public class LobbySort : BaseUnityPlugin
    {
        /// <summary>
        /// Chooses the key that CompareLobbys uses once keyword grouping has not decided the order.
        /// </summary>
        public enum SortType
        {
            Alphabetical,
            LobbySize,
            LobbyFillPercentage
        }

        /// <summary>
        /// Reversed flips both the keyword grouping and the chosen key's order.
        /// </summary>
        public enum SortDirection
        {
            Normal,
            Reversed
        }

        /// <summary>
        /// These are static so the static Harmony patch methods can read them; they stay null until
        /// Awake has run.
        /// </summary>
        public static ConfigEntry<SortType> SortByConfig;
        public static ConfigEntry<SortDirection> SortDirectionConfig;
        /// <summary>
        /// Each keyword flag makes names containing its tag count as keyword lobbies; by default
        /// the modded tag is off and both late-join tags are on.
        /// </summary>
        public static ConfigEntry<bool> ModdedKeywordConfig;
        public static ConfigEntry<bool> LateJoinKeywordConfig;
        public static ConfigEntry<bool> LateJoinPlusKeywordConfig;

        void Awake()
        {
            SortByConfig = Config.Bind(
                "Lobby Sorting",
                "SortBy",
                SortType.Alphabetical,
                "Choose a sort type, Alphabetical, Lobby Size, or Lobby Fill Percentage (Player count in lobby).");


            SortDirectionConfig = Config.Bind(
                "Lobby Sorting",
                "SortDirection",
                SortDirection.Normal,
                "Choose Normal or Reversed sorting direction.");

            ModdedKeywordConfig = Config.Bind(
            "Lobby Keyword Sorting",
            "SortModdedKeyword",
            false,
            "sorts lobbies containing [MODDED] in the name.");

            LateJoinKeywordConfig = Config.Bind(
            "Lobby Keyword Sorting",
            "SortLateJoinKeyword",
            true,
            "sorts lobbies containing [LATE JOIN] in the name.");

            LateJoinPlusKeywordConfig = Config.Bind(
            "Lobby Keyword Sorting",
            "SortLateJoinPlusKeyword",
            true,
            "sorts lobbies containing [LATEJOINPLUS] in the name.");

            // Registers every HarmonyPatch-attributed method declared in this class, so both
            // patches below start working from here on.
            Harmony.CreateAndPatchAll(typeof(LobbySort));

            Logger.LogInfo("Plugin LobbySort v1.0.0 loaded successfully.");
        }

        /// <summary>
        /// Runs after the page receives a new room list, so the freshly stored list is sorted.
        /// </summary>
        [HarmonyPatch(typeof(MenuPageServerList), "OnRoomListUpdate")]
        [HarmonyPostfix]
        public static void OnRoomListUpdatePostfix(MenuPageServerList __instance)
        {
            SortLobbys(__instance);
        }

        /// <summary>
        /// Runs before the page is rebuilt, so the lists are re-sorted before they are shown.
        /// </summary>
        [HarmonyPatch(typeof(MenuPageServerList), "UpdatePage")]
        [HarmonyPrefix]
        public static void UpdatePagePrefix(MenuPageServerList __instance)
        {
            SortLobbys(__instance);
        }

        static void SortLobbys(MenuPageServerList instance)
        {
            // A null SortByConfig means Awake has not bound the settings yet, and CompareLobbys
            // would fail when it reads SortByConfig.Value.
            if (instance == null || SortByConfig == null)
                return;

            // The full list and the search-filtered list are sorted independently with the same
            // rules.
            SortLobbyList(instance, "roomList");
            SortLobbyList(instance, "roomListSearched");
        }

        static void SortLobbyList(MenuPageServerList instance, string listFieldName)
        {
            // The field may be private, hence the NonPublic flag; if the name is not found, the
            // list is left unsorted.
            FieldInfo listField = typeof(MenuPageServerList).GetField(
                listFieldName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            if (listField == null)
                return;

            IList roomList = listField.GetValue(instance) as IList;

            // Lists with zero or one entry are already in order.
            if (roomList == null || roomList.Count < 2)
                return;

            // The first non-null entry supplies the type whose fields are looked up, and those
            // fields are then read from every entry.
            object sampleLobby = null;
            for (int i = 0; i < roomList.Count; i++)
            {
                if (roomList[i] != null)
                {
                    sampleLobby = roomList[i];
                    break;
                }
            }

            if (sampleLobby == null)
                return;

            Type lobbyType = sampleLobby.GetType();

            FieldInfo lobbyNameField = lobbyType.GetField(
                "displayName",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            FieldInfo playerCountField = lobbyType.GetField(
                "playerCount",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            FieldInfo maxPlayersField = lobbyType.GetField(
                "maxPlayers",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            // Sorting needs all three fields, since any sort type and the keyword check may read
            // them.
            if (lobbyNameField == null ||
                playerCountField == null ||
                maxPlayersField == null)
            {
                return;
            }

            bool sortDescending = SortDirectionConfig != null &&
                                  SortDirectionConfig.Value == SortDirection.Reversed;

            // Bubble sort over the IList in place; entries swap only when the comparison is
            // strictly positive, so entries that compare equal keep their order.
            for (int i = 0; i < roomList.Count - 1; i++)
            {
                for (int j = 0; j < roomList.Count - i - 1; j++)
                {
                    int compareResult = CompareLobbys(
                        roomList[j],
                        roomList[j + 1],
                        lobbyNameField,
                        playerCountField,
                        maxPlayersField,
                        sortDescending);

                    if (compareResult > 0)
                    {
                        object tempLobby = roomList[j];
                        roomList[j] = roomList[j + 1];
                        roomList[j + 1] = tempLobby;
                    }
                }
            }
        }


        /// <summary>
        /// A positive result means lobbyA belongs after lobbyB, which makes SortLobbyList swap
        /// them.
        /// </summary>
        static int CompareLobbys(
            object lobbyA,
            object lobbyB,
            FieldInfo lobbyName,
            FieldInfo lobbyPlayerCount,
            FieldInfo maxPlayersField,
            bool reversed)
        {
            // Nulls sort to the end in either direction: a null A goes after B, and a null B puts
            // A first.
            if (lobbyA == null)
                return lobbyB == null ? 0 : 1;

            if (lobbyB == null)
                return -1;

            bool aIsKeywordLobby = IsKeywordLobby(lobbyA, lobbyName);
            bool bIsKeywordLobby = IsKeywordLobby(lobbyB, lobbyName);

            // In Normal mode keyword lobbies go after all others; in Reversed mode they come
            // first. The chosen sort key only orders lobbies within the same group.
            if (aIsKeywordLobby != bIsKeywordLobby)
            {
                if (reversed)
                    return aIsKeywordLobby ? -1 : 1;

                return aIsKeywordLobby ? 1 : -1;
            }

            int compareResult = 0;

            switch (SortByConfig.Value)
            {
                case SortType.Alphabetical:
                    string aStringName =
                        lobbyName.GetValue(lobbyA) as string ?? string.Empty;

                    string bStringName =
                        lobbyName.GetValue(lobbyB) as string ?? string.Empty;

                    // Ordinal, case-insensitive comparison; a missing or non-string name compares
                    // as empty, so it sorts before any other name.
                    compareResult = string.Compare(
                        aStringName,
                        bStringName,
                        StringComparison.OrdinalIgnoreCase);
                    break;

                case SortType.LobbySize:
                    int aMaxPlayers =
                        Convert.ToInt32(maxPlayersField.GetValue(lobbyA));

                    int bMaxPlayers =
                        Convert.ToInt32(maxPlayersField.GetValue(lobbyB));

                    compareResult = aMaxPlayers.CompareTo(bMaxPlayers);
                    break;

                case SortType.LobbyFillPercentage:
                    double aFillPercentage =
                        GetLobbyFillPercentage(
                            lobbyA,
                            lobbyPlayerCount,
                            maxPlayersField);

                    double bFillPercentage =
                        GetLobbyFillPercentage(
                            lobbyB,
                            lobbyPlayerCount,
                            maxPlayersField);

                    compareResult = aFillPercentage.CompareTo(bFillPercentage);
                    break;
            }

            // Alphabetical keeps the comparer's sign, so Normal means A to Z.
            if (SortByConfig.Value == SortType.Alphabetical)
            {
                return reversed
                    ? -compareResult
                    : compareResult;
            }

            // Size and fill are negated in Normal mode so bigger values come first. For example,
            // max 4 against max 8 gives CompareTo -1, which returns 1, so the 8-player lobby moves
            // ahead.
            return reversed
                ? compareResult
                : -compareResult;
        }

        /// <summary>
        /// Returns the filled share of a lobby as a fraction from 0 upward, not a 0 to 100
        /// percentage.
        /// </summary>
        static double GetLobbyFillPercentage(
            object lobby,
            FieldInfo playerCountField,
            FieldInfo maxPlayersField)
        {
            int maxPlayers =
                Convert.ToInt32(maxPlayersField.GetValue(lobby));

            // A lobby with a maximum of zero or less counts as empty, which avoids dividing by
            // zero.
            if (maxPlayers <= 0)
                return 0;

            int playerCount =
                Convert.ToInt32(playerCountField.GetValue(lobby));

            // For example, 3 players with a maximum of 4 gives 0.75, which sorts ahead of 2 of 4
            // (0.5) in Normal mode.
            return (double)playerCount / maxPlayers;
        }

        /// <summary>
        /// True when the name contains any enabled tag; checks are case-insensitive substring
        /// matches, and the first match returns.
        /// </summary>
        static bool IsKeywordLobby(
            object lobby,
            FieldInfo lobbyNameField)
        {
            string lobbyName = lobbyNameField.GetValue(lobby) as string;

            // A lobby with no name never counts as a keyword lobby.
            if (string.IsNullOrEmpty(lobbyName))
                return false;

            if (ModdedKeywordConfig != null &&
                ModdedKeywordConfig.Value)
            {
                if (lobbyName.IndexOf(
                    "[MODDED]",
                    StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            if (LateJoinKeywordConfig != null &&
                LateJoinKeywordConfig.Value)
            {
                if (lobbyName.IndexOf(
                    "[LATE JOIN]",
                    StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            if (LateJoinPlusKeywordConfig != null &&
                LateJoinPlusKeywordConfig.Value)
            {
                if (lobbyName.IndexOf(
                    "[LATEJOINPLUS]",
                    StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            // Reached when no enabled tag matches, including when all three flags are off.
            return false;
        }
    }
}

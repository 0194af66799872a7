// Stand-in for HarmonyX, BepInEx's Harmony: the one call LobbySort makes that Lib.Harmony lacks,
// handed on to Lib.Harmony, which does the patching.
using System;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        extension(Harmony)
        {
            // Applies the [HarmonyPatch] methods of the type and returns the Harmony that holds them.
            public static Harmony CreateAndPatchAll(Type type)
            {
                var harmony = new Harmony(type.FullName);
                harmony.CreateClassProcessor(type).Patch();
                return harmony;
            }
        }
    }
}

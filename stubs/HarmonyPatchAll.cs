// Adds to the real Harmony package the form PatchAll(Type) of the Harmony build that the mod loader
// ships; it hands on to Harmony's own class processor.
using System;

namespace HarmonyLib
{
    public static class HarmonyPatchAll
    {
        public static void PatchAll(this Harmony harmony, Type type)
        {
            harmony.CreateClassProcessor(type).Patch();
        }
    }
}

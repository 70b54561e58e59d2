// Stand-in for HarmonyX's UnpatchSelf (BepInEx ships HarmonyX; Lib.Harmony lacks it): hands on to Lib.Harmony's UnpatchAll.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}

/*
 * Replaces Fog.MakePlayerCold so that only the local character is affected, and only while its
 * Center is below the fog object's height. Below it, skeletons gain Injury at one eighth of the
 * fog amount and everyone else gains Cold at the full amount, both scaled by Time.deltaTime. The
 * original never runs while the patch is on.
 */
using HarmonyLib;
using UnityEngine;
using PeakOptimizer.Configuration;

namespace PeakOptimizer.Patches
{
    [HarmonyPatch(typeof(Fog))]
    public static class FogPerformancePatch
    {
        private const float SkeletonInjuryDivisor = 8.0f;

        [HarmonyPatch("MakePlayerCold")]
        [HarmonyPrefix]
        public static bool MakePlayerCold_Prefix(Fog __instance)
        {
            if (!OptimizationConfig.MasterEnabled.Value || !OptimizationConfig.OptimizeFogUpdates.Value)
            {
                return true;
            }

            Character local = Character.localCharacter;
            if (local == null)
            {
                // No local character means nobody to affect, and the original is skipped too.
                return false;
            }

            if (local.Center.y >= __instance.transform.position.y)
            {
                return false;
            }

            if (local.data.isSkeleton)
            {
                // Example: amount 0.4 and deltaTime 0.02 give 0.4 / 8 × 0.02 = 0.001 Injury this
                // frame, against 0.008 Cold for a living character.
                float amount = (__instance.amount / SkeletonInjuryDivisor) * Time.deltaTime;
                local.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Injury, amount, false, true, true);
            }
            else
            {
                float amount = __instance.amount * Time.deltaTime;
                local.refs.afflictions.AddStatus(CharacterAfflictions.STATUSTYPE.Cold, amount, false, true, true);
            }

            return false;
        }
    }
}

/*
 * Stops SwingingAxe.Update while the axe is farther from the main camera than
 * CitadelTrapMaxDistance, so distant traps hold still until the camera comes back in range.
 */
using HarmonyLib;
using UnityEngine;
using PeakOptimizer.Configuration;

namespace PeakOptimizer.Patches
{
    [HarmonyPatch(typeof(SwingingAxe))]
    public static class CitadelTrapsOptimizationPatch
    {
        [HarmonyPatch("Update")]
        [HarmonyPrefix]
        public static bool Update_Prefix(SwingingAxe __instance)
        {
            if (!OptimizationConfig.MasterEnabled.Value || !OptimizationConfig.OptimizeCitadelTraps.Value)
            {
                return true;
            }

            // Without a camera there is no reference point, so the trap updates normally.
            if (MainCamera.instance == null)
            {
                return true;
            }

            float maxDist = OptimizationConfig.CitadelTrapMaxDistance.Value;
            float maxDistSqr = maxDist * maxDist;

            Vector3 camPos = MainCamera.instance.transform.position;
            Vector3 trapPos = __instance.transform.position;

            // Example: with 60 m, a trap 70 m away gives 4900 > 3600 and skips its Update.
            if ((camPos - trapPos).sqrMagnitude > maxDistSqr)
            {
                return false;
            }

            return true;
        }
    }
}

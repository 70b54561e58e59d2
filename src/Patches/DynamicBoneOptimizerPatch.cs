/*
 * Caps each DynamicBone's update rate at 30 Hz and skips UpdateDynamicBones for bones whose
 * transform is farther from the main camera than DynamicBoneMaxDistance. Bones with no root, and
 * frames with no main camera, fall through to the original unchanged.
 */
using HarmonyLib;
using UnityEngine;
using PeakOptimizer.Configuration;

namespace PeakOptimizer.Patches
{
    [HarmonyPatch(typeof(DynamicBone))]
    public static class DynamicBoneOptimizerPatch
    {
        private const float NearDistanceThresholdMeters = 15.0f;
        private const float MaxDistanceThresholdMeters = 35.0f;
        private const float OptimizedFoliageUpdateRateHz = 30.0f;

        [HarmonyPatch("UpdateDynamicBones")]
        [HarmonyPrefix]
        public static bool UpdateDynamicBones_Prefix(DynamicBone __instance)
        {
            if (!OptimizationConfig.MasterEnabled.Value || !OptimizationConfig.CullDistantDynamicBones.Value)
            {
                return true;
            }

            if (__instance == null || __instance.m_Root == null)
            {
                return true;
            }

            if (MainCamera.instance == null)
            {
                return true;
            }

            // The cap is written to the component itself before the distance test, so it also
            // applies to bones that are then culled and stays after they return to range; a rate
            // of 60 becomes 30, while 20 stays 20.
            if (__instance.m_UpdateRate > OptimizedFoliageUpdateRateHz)
            {
                __instance.m_UpdateRate = OptimizedFoliageUpdateRateHz;
            }

            float maxDist = OptimizationConfig.DynamicBoneMaxDistance.Value;
            float maxDistSqr = maxDist * maxDist;

            Vector3 camPos = MainCamera.instance.transform.position;
            Vector3 dynBonePos = __instance.transform.position;

            // Uses the component's own transform, not m_Root; with the default 40 m, a bone 45 m
            // away gives 2025 > 1600 and is skipped.
            if ((camPos - dynBonePos).sqrMagnitude > maxDistSqr)
            {
                return false;
            }

            return true;
        }
    }
}

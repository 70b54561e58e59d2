/*
 * Caches the latest LightVolume.SamplePositionAlpha result in static fields and returns it when a
 * new query falls within 0.05 seconds and 0.25 meters of the last real computation. The prefix
 * decides hit or miss and flags a hit through __state, and the postfix stores an entry only after
 * a real run. The single entry is shared by all callers and all light volumes.
 */
using HarmonyLib;
using UnityEngine;
using PeakOptimizer.Configuration;

namespace PeakOptimizer.Patches
{
    [HarmonyPatch(typeof(LightVolume), "SamplePositionAlpha", new[] { typeof(Vector3), typeof(bool) })]
    public static class AmbienceAudioOptimizationPatch
    {
        private static Vector3 s_lastPosition;
        private static float s_lastAlpha;
        private static float s_lastSampleTime;

        private const float CacheTtlSeconds = 0.05f; // 50ms cache TTL
        // Compared against squared distance, 0.0625, to avoid a square root.
        private const float CacheMaxDistanceSqr = 0.25f * 0.25f; // 0.25m cache distance boundary

        [HarmonyPrefix]
        public static bool SamplePositionAlpha_Prefix(Vector3 worldPos, ref float __result, out bool __state)
        {
            __state = false;

            if (!OptimizationConfig.MasterEnabled.Value || !OptimizationConfig.OptimizeVoiceObscurance.Value)
            {
                return true; // Run vanilla method
            }

            // Example: a real sample at t=1.00 is reused for a query at t=1.03 within 0.2 m, but a
            // query at t=1.06, or one 0.3 m away, runs the original.
            float now = Time.time;

            // Check if within cache range and TTL
            if (now - s_lastSampleTime < CacheTtlSeconds)
            {
                float distSqr = (worldPos - s_lastPosition).sqrMagnitude;
                if (distSqr < CacheMaxDistanceSqr)
                {
                    __result = s_lastAlpha;
                    __state = true;
                    return false;
                }
            }

            return true; // Run vanilla method
        }

        [HarmonyPostfix]
        public static void SamplePositionAlpha_Postfix(Vector3 worldPos, float __result, bool __state)
        {
            // Skipping on hits keeps the timestamp at the last real computation, so a run of hits
            // can't stretch one value past 0.05 seconds.
            if (__state)
            {
                return;
            }

            s_lastPosition = worldPos;
            s_lastAlpha = __result;
            s_lastSampleTime = Time.time;
        }
    }
}
